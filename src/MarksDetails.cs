/*
 * Lists the marks left on one content item, one page at a time, and leads to AddMark. OnCreate
 * reads the item, then HandleMarks fetches the first page at offset 0. A scroll event may call
 * HandleNextMarks, which fetches the next page, appends it to the shared notes list and refreshes
 * the adapter through FillMarks. isLoading and isTotalReached block a second request while one
 * runs and after the last page.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Geolocator.Plugin.Abstractions;

namespace MivaTec
{
	[Activity (Label = "MivaTec", Theme = "@android:style/Theme.NoTitleBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class MarksDetails : Activity
	{
		ListView listView;
		TextView title;
		Button addMark;
		List<Note> notes;
		Contenu contenu;
		bool isLoading;
		int offset;
		bool isTotalReached;
		/// <summary>
		/// position holds the first visible row at the last scroll event; Action scrolls back to
		/// it.
		/// </summary>
		int position;
		ProgressDialog progressDialog;


		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.MarkDetails);


			Intent myIntent = Intent;

			isLoading = false;
			progressDialog = new ProgressDialog (this);

			offset =0;
			LoadComponents ();
			FillContent (myIntent);
			HandleMarks ();
		}

		void LoadComponents(){
			listView = FindViewById<ListView> (Resource.Id.listViewMarks);
			listView.ScrollStateChanged += OnScrollStateChanged;
			title = FindViewById<TextView>(Resource.Id.markTitle);
			addMark = FindViewById<Button>(Resource.Id.addMark);

			addMark.Click += OnAddClick;

		}

		public void OnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
		{

			int lastPos = listView.LastVisiblePosition;
			int count = listView.Adapter.Count;

			position = listView.FirstVisiblePosition;


			// A new page is requested only when the last row is visible and its bottom fits within
			// the list, meaning the user has reached the end.
			if (lastPos == count - 1) {
				if (listView.GetChildAt(listView.ChildCount - 1).Bottom <= listView.Height) {
					if (isLoading == false && isTotalReached == false) {
						HandleNextMarks ();
					}
				}

			}

		}

		void Action(){
			listView.SetSelection (position);
		}

		public void FillMarks(List<Note> notes){

			// The adapter is created once with the first list; later calls only notify it, so new
			// rows appear only if it reads the same notes list that HandleNextMarks extends.
			if (listView.Adapter == null) {
				var adapter = new MarkAdapter(this, notes);
				listView.Adapter = adapter;
			} else {
				var adapter = (MarkAdapter)listView.Adapter;
				adapter.NotifyDataSetChanged ();
			}
		}

		async void HandleMarks(){
			try {
				
				progressDialog = ProgressDialog.Show (this,"","Chargement...",false);

				notes = await ContentControl.GetMarksFromContent (contenu.Id,offset);
				progressDialog.Dismiss ();
				FillMarks (notes);

			} catch (Exception e) {

				string error = Utils.HandleExceptionMessage (e);

				progressDialog.Dismiss ();
				var dlg = new AlertDialog.Builder(this);
				dlg.SetMessage(error);
				dlg.Show();

			}
		}


		async void HandleNextMarks(){
			try {

				isLoading = true;

				progressDialog = ProgressDialog.Show (this,"","Chargement...",false);

				// The request asks for offset plus one page, and offset advances only after it
				// succeeds, so a failed fetch is retried from the same place.
				var nextNotes = await ContentControl.GetMarksFromContent (contenu.Id,offset + AppParams.TAILLE_LISTE);
				offset += AppParams.TAILLE_LISTE;
				// A short page marks the end: with a page size of 10, receiving 7 notes sets
				// isTotalReached and stops further loads.
				isTotalReached = nextNotes.Count < AppParams.TAILLE_LISTE;
				notes.AddRange (nextNotes);
				progressDialog.Dismiss ();
				FillMarks (notes);

				isLoading = false;

			} catch (Exception e) {

				// isLoading is cleared on failure too, or no later scroll could load more.
				isLoading = false;
				string error = Utils.HandleExceptionMessage (e);

				progressDialog.Dismiss ();
				var dlg = new AlertDialog.Builder(this);
				dlg.SetMessage(error);
				dlg.Show();

			}
		}

		void FillContent(Intent myIntent)
		{
			var contenuString = myIntent.GetStringExtra("contenu");
			contenu = JsonConvert.DeserializeObject<Contenu> (contenuString);

			title.Text = contenu.Titre;
		}


		void OnAddClick(object sender, EventArgs e){

			// The same content JSON is passed on, so AddMark can show the header and send the mark
			// for this Id.
			var contentString = JsonConvert.SerializeObject (contenu);

			Intent myIntent = new Intent (this, typeof(AddMark));

			myIntent.PutExtra ("contenu", contentString);

			this.StartActivity (myIntent);
		}
	}
}
