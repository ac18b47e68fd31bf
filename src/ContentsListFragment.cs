using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;

namespace MivaTec
{
	/// <summary>
	/// Base of the paged lists (the places lists and NotificationsFragment): pages of PageSize
	/// items loaded when the last row is visible, a pull reloads from the first page.
	/// </summary>
	public abstract class PagedListFragment<T> : Fragment
	{
		protected Context context;
		protected ListView listView;
		/// <summary>
		/// Shown instead of an empty list; only GenericContents' layout has one.
		/// </summary>
		protected TextView emptyText;
		protected SwipeRefreshLayout swipeRefresh;
		protected TGProgressDialog progressDialog;
		protected List<T> items;
		/// <summary>
		/// False for a list the server sends whole (VedetteFragment).
		/// </summary>
		protected bool isPaged = true;
		int offset;
		bool isLoading;
		/// <summary>
		/// Set once a page comes back smaller than the page size, which stops the paging.
		/// </summary>
		bool isTotalReached;

		protected abstract Task<List<T>> GetContents (int offset);
		protected abstract BaseAdapter NewAdapter (List<T> items);
		protected abstract void OnItemClick (T item);

		/// <summary>
		/// Whether a resume fetches the first page again rather than rebinding the list.
		/// </summary>
		protected virtual bool ReloadOnResume {
			get { return false; }
		}

		/// <summary>
		/// The number of places the server sends in a page for this list.
		/// </summary>
		protected virtual int PageSize {
			get { return AppParams.TAILLE_LISTE; }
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
			LoadComponents (rootView);
			return rootView;
		}

		/// <summary>
		/// The first page is fetched on the first resume; later resumes rebind the same list.
		/// </summary>
		public override void OnResume ()
		{
			base.OnResume ();
			HandleContents (ReloadOnResume);
		}

		protected void LoadComponents (View rootView)
		{
			listView = rootView.FindViewById<ListView> (Resource.Id.listview);
			listView.ItemClick += OnItemClick;
			listView.ScrollStateChanged += OnScrollStateChanged;
			swipeRefresh = rootView.FindViewById<SwipeRefreshLayout> (Resource.Id.swipeRefreshLayout);
			swipeRefresh.Refresh += OnRefresh;
		}

		void OnRefresh (object sender, EventArgs e)
		{
			// The progress dialog shows the loading, so the pull's own spinner is hidden at once.
			swipeRefresh.Refreshing = false;
			HandleContents (true);
		}

		void OnScrollStateChanged (object sender, AbsListView.ScrollStateChangedEventArgs e)
		{
			if (isPaged && listView.Adapter != null && listView.LastVisiblePosition == listView.Adapter.Count - 1 && !isLoading && !isTotalReached) {
				HandleNextContents ();
			}
		}

		protected async void HandleContents (bool isRefresh)
		{
			try {
				if (items == null || isRefresh) {
					isLoading = true;
					offset = 0;
					progressDialog.Show ();
					items = await GetContents (0);
					isTotalReached = items.Count < PageSize;
					progressDialog.Dismiss ();
					isLoading = false;
				}

				FillContents (isRefresh);
			} catch (Exception e) {
				isLoading = false;
				string msg = Utils.HandleExceptionMessage (e);
				progressDialog.Dismiss ();
				new AlertDialog.Builder (context).SetMessage (msg).Show ();
			}
		}

		async void HandleNextContents ()
		{
			try {
				isLoading = true;
				offset += PageSize;
				progressDialog.Show ();
				List<T> moreContents = await GetContents (offset);
				if (moreContents.Count < PageSize) {
					isTotalReached = true;
				}
				// Added to the list the adapter holds, so notifying it shows the new rows.
				items.AddRange (moreContents);
				progressDialog.Dismiss ();
				FillContents (false);
				isLoading = false;
			} catch (Exception e) {
				isLoading = false;
				string msg = Utils.HandleExceptionMessage (e);
				progressDialog.Dismiss ();
				new AlertDialog.Builder (context).SetMessage (msg).Show ();
			}
		}

		void FillContents (bool isRefresh)
		{
			if (listView.Adapter == null || isRefresh) {
				listView.Adapter = NewAdapter (items);
			} else {
				((BaseAdapter)listView.Adapter).NotifyDataSetChanged ();
			}

			if (emptyText != null) {
				emptyText.Visibility = items.Any () ? ViewStates.Gone : ViewStates.Visible;
			}
		}

		void OnItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			OnItemClick (items [e.Position]);
		}
	}

	/// <summary>
	/// Base of the places lists (GenericContents, GenericLastContents, VedetteFragment): a tap opens
	/// ContentDetails.
	/// </summary>
	public abstract class ContentsListFragment : PagedListFragment<Contenu>
	{
		protected override BaseAdapter NewAdapter (List<Contenu> contenus)
		{
			return new ContentAdapter (context, contenus);
		}

		protected override void OnItemClick (Contenu contenu)
		{
			string contenuJson = JsonConvert.SerializeObject (contenu);
			Intent intent = new Intent (context, typeof(ContentDetails));
			intent.PutExtra ("contenu", contenuJson);
			context.StartActivity (intent);
		}
	}
}
