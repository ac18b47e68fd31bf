/*
 * Shows a rating form for one content item passed in as JSON, then sends the user's mark and
 * comment to the server. OnCreate hands the intent to FillContent, which fills the header views
 * and wires the add button. A click goes through OnAddClick. If no user is stored it redirects to
 * FirstActivity; otherwise it passes the ids, rating and comment to AddResult. AddResult runs Add
 * on a worker thread and comes back to the UI thread to report success or failure.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Views;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace MivaTec
{
	[Activity (Label = "MivaTec", Theme = "@android:style/Theme.NoTitleBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class AddMark : Activity
	{
		TextView title;
		ImageView mark;
		TextView avis;
		ImageView prix;
		TextView adresse;
		TextView category;
		EditText userComment;
		RatingBar ratingBar;
		RelativeLayout addMark;
		Contenu contenu;
		TGProgressDialog progressDialog;

		protected override void OnCreate (Bundle bundle)
		{

			base.OnCreate (bundle);
			SetContentView (Resource.Layout.AddMark);

			// The dialog is built here but shown only from Add, once the request starts.
			progressDialog = TGProgressDialog.ctor(this,"Enregistrement...");

			Intent myIntent = Intent;

			FillContent (myIntent);
		}

		void FillContent(Intent myIntent)
		{
			var contenuString = myIntent.GetStringExtra("contenu");
			// The "contenu" extra is the JSON that MarksDetails puts on the intent; contenu is
			// kept for its Id when the mark is sent.
			contenu = JsonConvert.DeserializeObject<Contenu> (contenuString);

			title = FindViewById<TextView>(Resource.Id.addMarkTitle);
			mark = FindViewById<ImageView>(Resource.Id.addMarkNote);
			avis = FindViewById<TextView>(Resource.Id.addMarkAvis);
			prix = FindViewById<ImageView>(Resource.Id.addMarkPrice);
			adresse = FindViewById<TextView>(Resource.Id.addMarkAdresse);
			category = FindViewById<TextView>(Resource.Id.addMarkCategory);
			userComment = FindViewById<EditText> (Resource.Id.addMarkUserComment);
			ratingBar = FindViewById<RatingBar> (Resource.Id.addMarkRating);
			addMark = FindViewById<RelativeLayout> (Resource.Id.AddMark);

			addMark.Click += OnAddClick;

			title.Text = contenu.Titre;
			adresse.Text = contenu.Quartier.Nom + " - " + contenu.Adresse;
			category.Text = contenu.Rubrique.Titre;
			avis.Text = contenu.NbAvis + " avis";

			// NoteMoyenne picks one of six star images; any value outside 0 to 5 leaves the image
			// the layout defines.
			if (contenu.NoteMoyenne == 1) {
				mark.SetImageResource (Resource.Drawable.mark_1);
			} else if (contenu.NoteMoyenne == 2) {
				mark.SetImageResource (Resource.Drawable.mark_2);
			} else if (contenu.NoteMoyenne == 3) {
				mark.SetImageResource (Resource.Drawable.mark_3);
			} else if (contenu.NoteMoyenne == 4) {
				mark.SetImageResource (Resource.Drawable.mark_4);
			} else if (contenu.NoteMoyenne == 5) {
				mark.SetImageResource (Resource.Drawable.mark_5);
			} else if (contenu.NoteMoyenne == 0) {
				mark.SetImageResource (Resource.Drawable.mark_0);
			} 

			// Price levels 1 to 3 map to images; other values, including 0, leave the layout's
			// image in place.
			if (contenu.Prix == 1) {
				prix.SetImageResource (Resource.Drawable.price_1);
			} else if (contenu.Prix == 2) {
				prix.SetImageResource (Resource.Drawable.price_2);
			} else if (contenu.Prix == 3) {
				prix.SetImageResource (Resource.Drawable.price_3);
			}  
		}

		void OnAddClick(object sender, EventArgs e){
			// The "user" setting is the JSON that ConnectActivity saves after login or sign-up; an
			// empty or missing value sends the user to FirstActivity instead.
			string user = Utils.GetSetting("user");

			if (!string.IsNullOrEmpty (user)) {

				var userObj = JsonConvert.DeserializeObject<User> (user);

				int userId = userObj.Id;
				string comment = userComment.Text;
				// The float rating is truncated, so 3.5 stars is sent as 3.
				int rate = (int)ratingBar.Rating;
				int contentId = contenu.Id;

				AddResult (userId, contentId, rate, comment);

			} else {
				Toast.MakeText (this, "Tu dois être connecté pour noter", ToastLength.Long).Show ();
				Intent myIntent = new Intent (this, typeof(FirstActivity));
				// notStart is passed to FirstActivity as the string "true".
				myIntent.PutExtra ("notStart", "true");
				StartActivity (myIntent);
			}
		}


		void AddResult(int userId, int contentId, int rate, string comment){
			Task.Run(() =>
				{
					try
					{
						Add(userId, contentId, rate, comment);
						// Dismissing the dialog, showing the toast and going back must happen on
						// the main thread, so they are posted from the worker thread.
						RunOnUiThread(() =>
							{
								progressDialog.Dismiss();
								Toast.MakeText (this, "Ton avis a bien été ajouté", ToastLength.Long).Show ();
								OnBackPressed ();
							});
					}
					catch (Exception e)
					{
						// Exceptions thrown through Task.Result in Add arrive wrapped in an
						// AggregateException before reaching HandleExceptionMessage.
						string message = Utils.HandleExceptionMessage(e);

						RunOnUiThread(() =>
							{
								progressDialog.Dismiss();
								var dlg = new AlertDialog.Builder(this);
								dlg.SetMessage(message);
								dlg.Show();
							});
					}
				});
		}

		void Add(int userId, int contentId, int rate, string comment){
			RunOnUiThread(() => progressDialog.Show ());
			// This blocks the Task.Run thread started by AddResult, not the UI thread. Only an
			// exception sends control to the error branch in AddResult; the returned bool does
			// not.
			bool result = ContentControl.AddMark (userId, contentId, rate, comment).Result;
			// The "newMarks" flag is set only after the request returns without throwing.
			Utils.SaveSetting ("newMarks", "true");
		}
	}
}
