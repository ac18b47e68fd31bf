using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;

namespace MivaTec
{
	/// <summary>
	/// The user's notifications in pages of AppParams.TAILLE_LISTE, fetched again on resume when
	/// AppParams.updateNotificationPage is set. A tap opens the place or the event it is about.
	/// </summary>
	public class NotificationsFragment : Fragment
	{
		User user;
		List<Notif> notifs;
		Context context;
		ListView listView;
		SwipeRefreshLayout swipeRefresh;
		TGProgressDialog progressDialog;
		int offset;
		bool isLoading;
		bool isTotalReached;

		/// <summary>
		/// Like StatsFragments, it is built in code with the user (no parameterless constructor).
		/// </summary>
		public NotificationsFragment (User user)
		{
			this.user = user;
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			context = Activity;
			progressDialog = TGProgressDialog.ctor (context, "Chargement...");
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate (Resource.Layout.ContentList, container, false);
			listView = rootView.FindViewById<ListView> (Resource.Id.listview);
			listView.ItemClick += OnItemClick;
			listView.ScrollStateChanged += OnScrollStateChanged;
			swipeRefresh = rootView.FindViewById<SwipeRefreshLayout> (Resource.Id.swipeRefreshLayout);
			swipeRefresh.Refresh += OnRefresh;
			return rootView;
		}

		public override void OnResume ()
		{
			base.OnResume ();
			HandleNotifs (AppParams.updateNotificationPage);
		}

		void OnRefresh (object sender, EventArgs e)
		{
			swipeRefresh.Refreshing = false;
			HandleNotifs (true);
		}

		void OnScrollStateChanged (object sender, AbsListView.ScrollStateChangedEventArgs e)
		{
			if (listView.Adapter != null && listView.LastVisiblePosition == listView.Adapter.Count - 1 && !isLoading && !isTotalReached) {
				HandleNextNotifs ();
			}
		}

		async void HandleNotifs (bool isRefresh)
		{
			try {
				if (notifs == null || isRefresh) {
					isLoading = true;
					offset = 0;
					progressDialog.Show ();
					notifs = await UserControl.GetUserNotifications (user.Id, 0);
					// Cleared only after a fetch that succeeds, so a failed one is tried again on
					// the next resume.
					AppParams.updateNotificationPage = false;
					isTotalReached = notifs.Count < AppParams.TAILLE_LISTE;
					progressDialog.Dismiss ();
					isLoading = false;
				}

				FillNotifs (isRefresh);
			} catch (Exception e) {
				isLoading = false;
				string msg = Utils.HandleExceptionMessage (e);
				progressDialog.Dismiss ();
				new AlertDialog.Builder (context).SetMessage (msg).Show ();
			}
		}

		async void HandleNextNotifs ()
		{
			try {
				isLoading = true;
				offset += AppParams.TAILLE_LISTE;
				progressDialog.Show ();
				List<Notif> moreNotifs = await UserControl.GetUserNotifications (user.Id, offset);
				if (moreNotifs.Count < AppParams.TAILLE_LISTE) {
					isTotalReached = true;
				}
				notifs.AddRange (moreNotifs);
				progressDialog.Dismiss ();
				FillNotifs (false);
				isLoading = false;
			} catch (Exception e) {
				isLoading = false;
				string msg = Utils.HandleExceptionMessage (e);
				progressDialog.Dismiss ();
				new AlertDialog.Builder (context).SetMessage (msg).Show ();
			}
		}

		void FillNotifs (bool isRefresh)
		{
			if (listView.Adapter == null || isRefresh) {
				listView.Adapter = new NotificationAdapter (context, notifs);
			} else {
				((NotificationAdapter)listView.Adapter).NotifyDataSetChanged ();
			}
		}

		/// <summary>
		/// The detail screens fetch the item from the id given as a string extra.
		/// </summary>
		void OnItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			Notif notif = ((NotificationAdapter)listView.Adapter).GetNotif (e.Position);
			if (notif.Type == AppParams.NotificationType.EVENT_DETAILS && notif.EventId > 0) {
				Intent intent = new Intent (context, typeof(EventDetails));
				intent.PutExtra ("eventId", notif.EventId.ToString ());
				context.StartActivity (intent);
			} else if (notif.ContentId > 0) {
				Intent intent = new Intent (context, typeof(ContentDetails));
				intent.PutExtra ("contenuId", notif.ContentId.ToString ());
				context.StartActivity (intent);
			}
		}
	}

	/// <summary>
	/// Rows of NotificationsFragment: the message and its date.
	/// </summary>
	public class NotificationAdapter : BaseAdapter
	{
		List<Notif> notifs;
		LayoutInflater inflater;

		public NotificationAdapter (Context context, List<Notif> notifs)
		{
			this.notifs = notifs;
			inflater = LayoutInflater.From (context);
		}

		/// <summary>
		/// Returns null like ContentAdapter; rows are read through GetNotif.
		/// </summary>
		public override Java.Lang.Object GetItem (int position)
		{
			return null;
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override int Count {
			get { return notifs.Count; }
		}

		public Notif GetNotif (int position)
		{
			return notifs [position];
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View v = convertView ?? inflater.Inflate (Resource.Layout.notification_row, parent, false);
			Notif notif = notifs [position];
			v.FindViewById<TextView> (Resource.Id.notif_message).Text = notif.Message;
			v.FindViewById<TextView> (Resource.Id.notif_date).Text = notif.CreationDate.ToShortDateString ();
			return v;
		}
	}
}
