/*
 * Fragment listing the contents the user has recently viewed, using ids stored locally. OnCreate
 * reads the ids from the "lastSeen" setting. OnCreateView inflates the list and either loads the
 * contents or shows the empty-state text. A tap opens ContentDetails for that item.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

namespace MivaTec
{
	public class LastSeen : Fragment
	{
		List<int> lastSeenIds;
		List<Contenu> lastSeen;
		ListView listView;
		TextView noSeen;

		protected Context context;
		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			string dicts = Utils.GetSetting ("lastSeen");
			if (!string.IsNullOrEmpty (dicts)) {
				// The setting holds a JSON map from content id to a time; only the ids are kept,
				// in the map's enumeration order, and the times are not used.
				var lastSeenLocal = JsonConvert.DeserializeObject<Dictionary<int, DateTime>>(dicts);
				lastSeenIds = lastSeenLocal.Select(d=>d.Key).ToList();
			}
		}

		public override View OnCreateView (Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
		{
			context = Activity;
			View view = inflater.Inflate (Resource.Layout.LastSeen, container, false);

			listView = view.FindViewById<ListView> (Resource.Id.listViewLastSeen);
			listView.ItemClick += OnItemClick;
			noSeen = view.FindViewById<TextView>(Resource.Id.noSeen);

			if (lastSeenIds != null) {
				LoadContents ();

			} else {
				noSeen.Visibility = ViewStates.Visible;
			}
				
			return view;
		}


		async void LoadContents(){

			if (lastSeenIds != null) {
				try {
					// One call turns the ids into full contents; a failure shows the error text in
					// a dialog and leaves the list without an adapter.
					lastSeen = await ContentControl.GetContentsFromIds (lastSeenIds);

					var adapter = new ContentAdapter(Activity, lastSeen);
					listView.Adapter = adapter;
				} catch (Exception e) {
					new AlertDialog.Builder (context).SetMessage (Utils.HandleExceptionMessage (e)).Show ();
				}
			} else {
				noSeen.Visibility = ViewStates.Visible;
			}
		}
			

		private void OnItemClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
		{
			var adapter = (ContentAdapter)listView.Adapter;
			Contenu contenu = adapter.GetContent (e.Position);

			var contenuString = JsonConvert.SerializeObject (contenu);

			Intent myIntent = new Intent (context, typeof(ContentDetails));

			// The item travels as JSON under "contenu", the key the detail screens read.
			myIntent.PutExtra("contenu",contenuString);

			context.StartActivity (myIntent);
		}

	}
}
