/*
 * Lists one group of favourite places. NewInstance stores the group as JSON in the fragment
 * arguments, OnCreate reads it back into this fragment's own list, and every resume binds a new
 * ContentAdapter to the list view. Scrolling records the first visible row and each resume posts a
 * jump back to it; tapping a row opens ContentDetails with that place passed as JSON.
 */
using System;
using Android.OS;
using Android.Views;
 
using Android.Widget;
using Android.App;
using Android.Content;
using System.Collections.Generic;
using Newtonsoft.Json;
using Android.Support.V4.Widget;

namespace MivaTec
{
	public class GenericFavoris : Fragment
	{
		List<Contenu> favoris;
		ListView listView;
		SwipeRefreshLayout swipeRefresh;
		Context context;
		int position;

		public static GenericFavoris NewInstance (List<Contenu> favs)
		{
			var newFav = new GenericFavoris();
			var b = new Bundle (1);
			b.PutString ("favoris", JsonConvert.SerializeObject(favs));

			newFav.Arguments = b;

			return newFav;
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			context = Activity;

			var fav = Arguments.GetString ("favoris");
			favoris = JsonConvert.DeserializeObject<List<Contenu>> (fav);
		}

		public override void OnResume ()
		{
			base.OnResume ();
			ContentAdapter contenuAdapter = new ContentAdapter (context, favoris);
			listView.Adapter = contenuAdapter;
			// Posted rather than called directly, so the selection runs on a later pass of the UI
			// thread, after the new adapter has been set.
			listView.Post (Action);
			listView.Visibility = ViewStates.Visible;
		}

		public override void OnSaveInstanceState (Bundle outState)
		{
			// Adds an entry to the saved state before the base call; nothing in this fragment
			// reads it back.
			outState.PutString ("fix", "workaround");
			base.OnSaveInstanceState (outState);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate (Resource.Layout.ContentList, container, false);
			listView = rootView.FindViewById<ListView> (Resource.Id.listview);
			listView.ItemClick += OnItemClick;
			listView.ScrollStateChanged += OnScrollStateChanged;
			swipeRefresh = rootView.FindViewById<SwipeRefreshLayout> (Resource.Id.swipeRefreshLayout);
			//hide the refresher as we don't need refreshing here
			swipeRefresh.Enabled = false;

			return rootView;
		}

		protected void OnItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			var jsonObject = JsonConvert.SerializeObject((listView.Adapter as ContentAdapter).GetContent (e.Position));
			Intent i = new Intent (context, typeof(ContentDetails));
			i.PutExtra ("contenu", jsonObject);
			context.StartActivity (i);
		}

		public void OnScrollStateChanged (object sender, AbsListView.ScrollStateChangedEventArgs e)
		{
			//save the current position
			var lastPosition = listView.LastVisiblePosition;
			var count = listView.Adapter.Count;

			// Only the first visible row is kept, and Action restores it on the next resume.
			position = listView.FirstVisiblePosition;
		}

		void Action ()
		{
			listView.SetSelection (position);
		}
	}
}
