using System.Collections.Generic;
using System.Threading.Tasks;

using Android.Content;
using Android.Views;
using Android.Widget;

namespace MivaTec
{
	/// <summary>
	/// The user's notifications in pages of AppParams.TAILLE_LISTE, fetched again on resume when
	/// AppParams.updateNotificationPage is set. A tap opens the place or the event it is about.
	/// </summary>
	public class NotificationsFragment : PagedListFragment<Notif>
	{
		User user;

		public NotificationsFragment (User user)
		{
			this.user = user;
		}

		/// <summary>
		/// A push about a creation or an update sets updateNotificationPage: the list is then
		/// fetched again when shown.
		/// </summary>
		protected override bool ReloadOnResume {
			get { return AppParams.updateNotificationPage; }
		}

		protected override async Task<List<Notif>> GetContents (int offset)
		{
			List<Notif> notifs = await UserControl.GetUserNotifications (user.Id, offset);
			// Cleared only after a fetch that succeeds, so a failed one is tried again on the next
			// resume.
			AppParams.updateNotificationPage = false;
			return notifs;
		}

		protected override BaseAdapter NewAdapter (List<Notif> notifs)
		{
			return new NotificationAdapter (context, notifs);
		}

		/// <summary>
		/// The detail screens fetch the item from the id given as a string extra.
		/// </summary>
		protected override void OnItemClick (Notif notif)
		{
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
