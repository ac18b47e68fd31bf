/*
 * Lets a signed-in user propose one addition or one correction to a single content item, which
 * arrives as JSON in the "contenu" intent extra. LoadInfosStatut sorts the item's fields into
 * labels for missing and filled values, and these two lists back the add and update spinners. The
 * two checkboxes switch between the add form and the update form. A photo comes back from the
 * camera or the gallery through OnActivityResult, and a map position is read in OnResume from the
 * "new_gps_value" setting. OnUpdateClick validates the form and maps the chosen label to a field
 * number. UpdateResult then sends the request on a background task and records it as the user's
 * pending update, so CheckUserState hides the form on later visits.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Content.Res;
using Android.Util;

using Android.Provider;
using System.Linq;

using System.IO;
using Java.IO;
using Newtonsoft.Json;
using App = MivaTec.AjoutFragment.App;

namespace MivaTec
{
	[Activity (Label = "MivaTec", Theme="@android:style/Theme.NoTitleBar", ScreenOrientation=global::Android.Content.PM.ScreenOrientation.Portrait,ConfigurationChanges=global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation,WindowSoftInputMode=SoftInput.AdjustPan)]			
	public class UpdateContentActivity : Activity
	{
		/// <summary>
		/// Content being edited: its Id and Titre go into each request, and its text fields fill
		/// the old-value view of the update form.
		/// </summary>
		private Contenu contenu;

		// Views
		private TextView updateText;
		private TextView resultText;
		private TextView prendrePhoto;
		private TextView prendrePhotoGallerie;
		private TextView oldValue;

		// Parts
		private LinearLayout updatePart;
		private LinearLayout addSubPart;
		private LinearLayout updateSubPart;
		private LinearLayout resultPart;
		private LinearLayout photoPart;
		private LinearLayout gpsPart;

		// Checkbox
		private CheckBox checkAdd;
		private CheckBox checkUpdate;

		//Spinners
		private Spinner spinnerAdd;
		private Spinner spinnerUpdate;

		// EditTexts
		private EditText editAdd;
		private EditText editUpdate;
		private EditText editPhoto;
		private EditText editGps;

		// Buttons
		private Button updateButton;
		private ImageView photoButton;
		private ImageView gpsButton;
		private ImageView photoImage;
		private ImageView deleteButton;


		private TGProgressDialog progressDialog;

		/// <summary>
		/// The spinner adapters are built on these same list instances, so a spinner position is
		/// also an index into them.
		/// </summary>
		private List<string> infosRemplies;
		private List<string> infosManquantes;

		/// <summary>
		/// Photo chosen for the request, or null when there is none; OnUpdateClick refuses a photo
		/// label while this is null, and it is sent along with every request whatever field was
		/// chosen.
		/// </summary>
		private Bitmap photoBitmap;
		private string filename;
		/// <summary>
		/// Built on the first tap of the photo button and reused afterwards.
		/// </summary>
		private Dialog dialog;

		/// <summary>
		/// True until the first OnResume has run; CheckUserState uses it to redirect a signed-out
		/// user only once.
		/// </summary>
		private bool isFirstResume;
		private bool isPhoto;
		/// <summary>
		/// Position from the map chooser as "latitude,longitude"; OnLocateClick splits it on the
		/// comma.
		/// </summary>
		private string newGpsValue;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			progressDialog = TGProgressDialog.ctor (this, "Envoi...");
			Intent intent = this.Intent;
			if (intent.GetStringExtra ("orign") == "photo") {
				this.isPhoto = true;
			}
			string contenuJson = intent.GetStringExtra ("contenu");
			contenu = JsonConvert.DeserializeObject<Contenu> (contenuJson);
			infosRemplies = new List<string> ();
			infosManquantes = new List<string> ();
			isFirstResume = true;
			SetContentView (Resource.Layout.UpdateContentPage);

			// Components load
			LoadComponents ();
			LoadInfosStatut ();
			LoadSpinners ();

		}

		/// <summary>
		/// ScreenSize and Orientation are declared in ConfigurationChanges, so rotation lands here
		/// instead of recreating the activity and losing the form.
		/// </summary>
		public override void OnConfigurationChanged (Configuration newConfig)
		{			
			base.OnConfigurationChanged (newConfig);
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			// Runs before the flag is cleared, so that on the very first resume CheckUserState
			// still sees isFirstResume as true.
			CheckUserState ();
			if (isFirstResume) {
				isFirstResume = false;
			}

			// get gps if there
			string gpsValue = Utils.GetSetting ("new_gps_value");
			// The value is taken once and the setting is deleted, so a later resume does not pick
			// up the same position again.
			if (!string.IsNullOrEmpty (gpsValue)) {
				newGpsValue = gpsValue;
				Utils.DeleteSetting ("new_gps_value");
				editGps.Hint = "localisation enregistrée";
			}
		}

		private void LoadComponents ()
		{
			// TextViews
			this.oldValue = this.FindViewById<TextView> (Resource.Id.editUpdateOld);

			// Buttons			

			// Add photo button
			this.photoButton = this.FindViewById<ImageView> (Resource.Id.photoButton);
			this.photoButton.Click += OnAddPhotoClick;

			// Gps button
			this.gpsButton = this.FindViewById<ImageView> (Resource.Id.gpsButton);
			this.gpsButton.Click += OnLocateClick;

			// Photo preview and delete button
			this.photoImage = this.FindViewById<ImageView> (Resource.Id.photoImage);

			this.deleteButton = this.FindViewById<ImageView> (Resource.Id.imageDeleter);
			this.deleteButton.Click += OnDeletePhotoClick;

			// Button of part validation
			this.updateButton = this.FindViewById<Button> (Resource.Id.updateButton);
			this.updateButton.Click += OnUpdateClick;

			//Spinners
			this.spinnerAdd = this.FindViewById<Spinner> (Resource.Id.spinnerAdd);
			this.spinnerAdd.ItemSelected += SpinnerAddSelected;

			this.spinnerUpdate = this.FindViewById<Spinner> (Resource.Id.spinnerUpdate);
			this.spinnerUpdate.ItemSelected += SpinnerUpdateSelected;
			// Update controls stay disabled until checkUpdate is ticked.
			spinnerUpdate.Enabled = false;

			// EditTexts
			this.editAdd = this.FindViewById<EditText> (Resource.Id.editAdd);
			this.editPhoto = this.FindViewById<EditText> (Resource.Id.editAddPhoto);
			this.editGps = this.FindViewById<EditText> (Resource.Id.editAddGps);
			this.editUpdate = this.FindViewById<EditText> (Resource.Id.editUpdate);
			this.editUpdate.Enabled = false;

			// Checkboxes
			this.checkAdd = this.FindViewById<CheckBox> (Resource.Id.checkAdd);
			this.checkAdd.CheckedChange += OnCheckAddChanged;

			this.checkUpdate = this.FindViewById<CheckBox> (Resource.Id.checkUpdate);
			this.checkUpdate.CheckedChange += OnCheckUpdateChanged;

			// Text views
			this.updateText = this.FindViewById<TextView> (Resource.Id.textUpdate);
			Typeface fonte;
			fonte = Typeface.CreateFromAsset (this.Assets, "Fonts/customTitle.ttf");
			this.updateText.Typeface = fonte;
			updateText.Text = "Il manque une info ? Il y a des infos à mettre à jour ? Pas de panique, remplis le formulaire et on se charge de tout !";

			// parts
			this.updatePart = this.FindViewById<LinearLayout> (Resource.Id.updatePart);
			this.addSubPart = this.FindViewById<LinearLayout> (Resource.Id.addPart);
			this.updateSubPart = this.FindViewById<LinearLayout> (Resource.Id.updateSubPart);
			this.resultPart = this.FindViewById<LinearLayout> (Resource.Id.resultPart);
			this.photoPart = this.FindViewById<LinearLayout> (Resource.Id.photoPart);
			this.gpsPart = this.FindViewById<LinearLayout> (Resource.Id.gpsPart);

			this.resultText = this.FindViewById<TextView> (Resource.Id.textResult);
			this.resultText.Typeface = fonte;
		}

		private void OnLocateClick(object sender,EventArgs e){
			// "0","0" is sent when no position was chosen yet; with newGpsValue "45.1,3.2" the
			// split gives lat "45.1" and lon "3.2".
			string lat = "0";
			string lon = "0";
			// get coordinates of gps if there
			if (!string.IsNullOrEmpty (newGpsValue)) {
				string[] latLon = newGpsValue.Split (',');
				lat = latLon [0];
				lon = latLon [1];
			}
			// start location activity
			Intent locationIntent = new Intent(this,typeof(OSMLocationChooser));
			locationIntent.PutExtra ("latitude", lat);
			locationIntent.PutExtra("longitude",lon);
			locationIntent.PutExtra ("titre", contenu.Titre);
			this.StartActivity (locationIntent);
		}

		private void SpinnerAddSelected (object sender, AdapterView.ItemSelectedEventArgs e){
			int position = e.Position;
			// The position indexes infosManquantes, the list behind spinnerAdd's adapter.
			var cat = infosManquantes.ElementAt (position);
			// Photo labels show the photo picker, the GPS label shows the map button, and every
			// other label shows the free-text field.
			if ((cat).ToString () == "Photo Principale" || (cat).ToString () == "Photo") {
				editAdd.Visibility = ViewStates.Gone;
				photoPart.Visibility = ViewStates.Visible;
				gpsPart.Visibility = ViewStates.Gone;
			} else if ((cat).ToString () == "Coordonnées géographiques") {
				editAdd.Visibility = ViewStates.Gone;
				photoPart.Visibility = ViewStates.Gone;
				gpsPart.Visibility = ViewStates.Visible;
			} else {
				editAdd.Visibility = ViewStates.Visible;
				photoPart.Visibility = ViewStates.Gone;
				gpsPart.Visibility = ViewStates.Gone;
			}
		}

		private void OnAddPhotoClick(object sender, EventArgs e)
		{
			if (dialog == null) {
				dialog = new Dialog (this);
				dialog.RequestWindowFeature (1);
				dialog.SetContentView (Resource.Layout.PreferencesPopup);
				dialog.Window.SetBackgroundDrawable (new ColorDrawable (Color.White));				
				// The PreferencesPopup layout is reused here: the preferencesAlerts view starts
				// the camera and preferencesFollow opens the gallery.
				prendrePhoto = dialog.FindViewById<TextView> (Resource.Id.preferencesAlerts);
				prendrePhoto.Click += OnPrendrePhotoClick;
				prendrePhotoGallerie = dialog.FindViewById <TextView> (Resource.Id.preferencesFollow);
				prendrePhotoGallerie.Click += OnPrendrePhotoGallerieClick;
			}
			dialog.Show ();
		}

		private void OnDeletePhotoClick(object sender, EventArgs e)
		{
			// Clearing photoBitmap makes OnUpdateClick ask for a photo again if a photo label is
			// still selected.
			photoImage.SetImageURI (null);
			photoImage.Visibility = ViewStates.Gone;
			photoBitmap = null;
			deleteButton.Visibility = ViewStates.Gone;
			editPhoto.Text = string.Empty;
		}

		// From phone gallery
		private void OnPrendrePhotoGallerieClick(object sender , EventArgs e) {
			dialog.Dismiss ();
			Intent galeryIntent = new Intent (Intent.ActionPick,Android.Provider.MediaStore.Images.Media.ExternalContentUri);
			galeryIntent.SetType ("image/*");
			// Request code 1 marks a gallery pick; OnActivityResult passes it on as the type for
			// HandlePhotoToAdd.
			StartActivityForResult (Intent.CreateChooser (galeryIntent, "Select Picture"), 1);
		}

		// From camera
		private void OnPrendrePhotoClick(object sender,EventArgs e) {
			dialog.Dismiss ();			
			CreateDirectoryForPictures();
			// A new Guid in each name keeps successive captures from overwriting each other.
			filename = string.Format ("photo_{0}.jpg", Guid.NewGuid());
			App._file = new Java.IO.File(App._dir,filename);
			Intent intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
			// With ExtraOutput, the camera writes the picture into App._file and returns no bitmap
			// in the result intent, so case 0 reads the file instead.
			intent.PutExtra(Android.Provider.MediaStore.ExtraOutput,Android.Net.Uri.FromFile(App._file));
			StartActivityForResult(intent, 0);
		}

		private void CreateDirectoryForPictures(){
			// Captures go into a "temp" folder under the public Pictures directory, which is
			// created if absent.
			App._dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures),"temp");
			if (!App._dir.Exists()){
				App._dir.Mkdirs();
			}
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);
			// Cancelled or failed picks and captures are ignored, and any earlier photo is left in
			// place.
			if (resultCode == Result.Ok) {
				switch (requestCode) {
				case 0:
					HandlePhotoToAdd (data, requestCode);
					break;
				case 1:
					HandlePhotoToAdd (data, requestCode);
					break;
				}
			}
		}

		public void HandlePhotoToAdd (Intent data, int type)
		{
			// 0 : from camera
			if (type == 0) {
				// update the image gallery
				Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
				// Broadcasting a media scan for the new file makes it visible to the gallery.
				global::Android.Net.Uri contentUri = global::Android.Net.Uri.FromFile(App._file);
				mediaScanIntent.SetData(contentUri);
				this.SendBroadcast(mediaScanIntent);
				// The bitmap is decoded to a width of 450 with the screen height as the height
				// bound before it is shown and stored.
				int height = this.Resources.DisplayMetrics.HeightPixels;
				int width = 450;
				App.bitmap = Utils.LoadAndResizeBitmap (App._file.Path,width,height);
				// A photo that cannot be loaded or fails the orientation check is refused with a
				// message asking for landscape, and the file is kept.
				if (App.bitmap!=null && Utils.IsPhotoWellOriented(App.bitmap)) {
					photoImage.SetImageBitmap (App.bitmap);
					editPhoto.Text = filename;
					this.photoBitmap = App.bitmap;
					// The shared App.bitmap is cleared once this activity owns the image, and the
					// temporary file is deleted after it is loaded.
					App.bitmap = null;
					this.deleteButton.Visibility = ViewStates.Visible;
					this.photoImage.Visibility = ViewStates.Visible;
					App._file.Delete ();
				} else {
					new AlertDialog.Builder(this).SetMessage("Une photo en format paysage c'est mieux").Show();
				}
				GC.Collect ();
			} else if (type == 1) { // from gallery
				// The full-size image is read through the content resolver; the preview uses the
				// URI, and the photo field shows the URI's last path segment.
				Bitmap bitmap = MediaStore.Images.Media.GetBitmap (this.ContentResolver, data.Data);
				if (Utils.IsPhotoWellOriented (bitmap)) {
					this.photoImage.SetImageURI (data.Data);
					this.photoImage.Visibility = ViewStates.Visible;
					this.photoBitmap = bitmap;
					this.editPhoto.Text = data.Data.LastPathSegment;
					this.deleteButton.Visibility = ViewStates.Visible;
					this.photoImage.Visibility = ViewStates.Visible;
				} else {
					new AlertDialog.Builder(this).SetMessage("Une photo en format paysage c'est mieux").Show();

				}
			}
		}

		private void OnUpdateClick(object sender,EventArgs e) {
			int field = 0;
			string fieldValue = string.Empty;
			string newValue = string.Empty;
			// The checkbox handlers untick each other, so at most one of the two branches below
			// applies.
			if (!checkAdd.Checked && !checkUpdate.Checked) {
				new AlertDialog.Builder(this).SetMessage("Tu dois cocher l'une des deux options").Show();
				return;
			} else if (checkAdd.Checked) {
				// Free text is required only for labels other than the photo and GPS ones; those
				// labels are checked against photoBitmap and newGpsValue instead.
				if (((Spinner)spinnerAdd).SelectedItem.ToString () != "Photo Principale" && ((Spinner)spinnerAdd).SelectedItem.ToString () != "Photo" && ((Spinner)spinnerAdd).SelectedItem.ToString () != "Coordonnées géographiques" && string.IsNullOrEmpty (editAdd.Text)) {
					new AlertDialog.Builder (this).SetMessage ("Tu n'a pas rempli de valeur pour l'ajout").Show ();
					return;
				} else if ((((Spinner)spinnerAdd).SelectedItem.ToString () == "Photo Principale" || ((Spinner)spinnerAdd).SelectedItem.ToString () == "Photo") && photoBitmap == null) {
					new AlertDialog.Builder (this).SetMessage ("Tu n'a pas sélectionné de photo pour l'ajout").Show ();
					return;
				} else if (((Spinner)spinnerAdd).SelectedItem.ToString () == "Coordonnées géographiques" && string.IsNullOrEmpty(newGpsValue)) {
					new AlertDialog.Builder (this).SetMessage ("Tu n'a pas localisé l'établissement sur la carte").Show ();
					return;
				} else {
					// For photo labels newValue is the hidden text field, so it may be empty; for
					// the GPS label it is replaced by the stored position.
					fieldValue = (string)((Spinner)spinnerAdd).SelectedItem;
					newValue = editAdd.Text;
					if (fieldValue == "Coordonnées géographiques") {
						newValue = newGpsValue;
					}
				}				
			} else if (checkUpdate.Checked) {
				if (string.IsNullOrEmpty (editUpdate.Text)) {
					new AlertDialog.Builder(this).SetMessage("Tu n'a pas rempli de nouvelle valeur pour la modification").Show();
					return;
				} else {
					fieldValue = (string)((Spinner)spinnerUpdate).SelectedItem;
					newValue = editUpdate.Text;
				}
			}
			// Label to field number, e.g. "Site Web" gives 4 and "Photo" gives 6; a label matching
			// none of these leaves field at 0.
			if (!string.IsNullOrEmpty (fieldValue)) {
				if (fieldValue == "Indications géographiques") {
					field = 2;
				} else if (fieldValue == "Adresse") {
					field = 8;
				} else if(fieldValue == "Téléphone"){
					field = 3;
				} else if (fieldValue == "Site Web") {
					field = 4;
				} else if (fieldValue == "Coordonnées géographiques") {
					field = 7;
				} else if (fieldValue == "Photo Principale") {
					field = 5;
				} else if (fieldValue == "Photo") {
					field = 6;
				}
				this.UpdateResult (contenu.Id, contenu.Titre, field, newValue, photoBitmap);
			}
		}

		private void UpdateResult(int contentId,string contentTitle,int field,string newValue,Bitmap photoBitmap){
			// The request runs off the UI thread; every view change goes back through
			// RunOnUiThread.
			System.Threading.Tasks.Task.Run (() => {

				// On success the form is replaced by the confirmation; on any exception the dialog
				// closes, the button is enabled again and Utils supplies the message shown.
				try {
					this.UpdateContent (contentId, contentTitle, field, newValue, photoBitmap);
					RunOnUiThread (() => {
						updatePart.Visibility = ViewStates.Gone;
						resultText.Text = "Bravo, ta demande de mise à jour a bien été envoyée ! Nous la validerons dans les 48h.";
						resultPart.Visibility = ViewStates.Visible;
						progressDialog.Dismiss ();
					});	
				} catch (Exception ex) {

					// catch error
					string message = Utils.HandleExceptionMessage (ex);
					RunOnUiThread (() => {
						progressDialog.Dismiss ();
						updateButton.Enabled = true;
						new AlertDialog.Builder(this).SetMessage(message).Show();
					});
				}

			});
		}

		private void UpdateContent (int contentId,string contentTtile, int field, string newValue,Bitmap photoContent)
		{
			RunOnUiThread (() => {
				progressDialog.Show ();
				updateButton.Enabled = false;
			});
			// .Result blocks this background thread until the request finishes, and a failure is
			// rethrown here wrapped by the task and reaches the catch in UpdateResult.
			bool hasBeenUpdated = ContentControl.UpdateContent (contentId, contentTtile, field, newValue, photoContent).Result;
			// update user
			UpdateUser (AppParams.Enums.FieldFromInt(field), newValue, this.contenu);

			RunOnUiThread (() => {
				progressDialog.Dismiss ();
				updateButton.Enabled = true;
			});
		}

		private void SpinnerUpdateSelected(object sender, AdapterView.ItemSelectedEventArgs e){
			int position = e.Position;
			var cat = infosRemplies.ElementAt (position);
			// Only four labels can be in infosRemplies, and each shows the content's current value
			// for comparison.
			if ((cat).ToString () == "Indications géographiques") {
				oldValue.Text = contenu.Indications;
			} else if ((cat).ToString () == "Adresse") {
				oldValue.Text = contenu.Adresse;
			} else if ((cat).ToString () == "Téléphone") {
				oldValue.Text = contenu.Telephone;
			} else if ((cat).ToString () == "Site Web") {
				oldValue.Text = contenu.SiteWeb;
			}
		}

		private void OnCheckUpdateChanged(object sender, CheckBox.CheckedChangeEventArgs e){
			if (e.IsChecked) {
				// Unticking the other box fires its own handler, which disables that box's
				// controls.
				checkAdd.Checked = false;
				editUpdate.Enabled = true;
				spinnerUpdate.Enabled = true;
			} else {
				editUpdate.Enabled = false;
				spinnerUpdate.Enabled = false;
			} 
		}

		private void OnCheckAddChanged(object sender,CheckBox.CheckedChangeEventArgs e){
			if (e.IsChecked) {
				checkUpdate.Checked = false;
				editAdd.Enabled = true;
				spinnerAdd.Enabled = true;
				// Unticking add shows the update section again, even though its controls stay
				// disabled until checkUpdate is ticked.
				this.updateSubPart.Visibility = ViewStates.Gone;
				this.addSubPart.Visibility = ViewStates.Visible;
			} else {
				editAdd.Enabled = false;
				spinnerAdd.Enabled = false;
				this.updateSubPart.Visibility = ViewStates.Visible;
				this.addSubPart.Visibility = ViewStates.Gone;
			}
		}

		// spinners infos
		private void LoadSpinners ()
		{			
			var adapter = new ArrayAdapter<string> (this, Android.Resource.Layout.SimpleSpinnerItem, infosManquantes);
			adapter.SetDropDownViewResource (Android.Resource.Layout.SimpleSpinnerDropDownItem);
			this.spinnerAdd.Adapter = adapter;
			// "Photo" is always in infosManquantes, so this preselection always finds an item.
			spinnerAdd.SetSelection (adapter.GetPosition ("Photo"));
				
			adapter = new ArrayAdapter<string> (this, Android.Resource.Layout.SimpleSpinnerItem, infosRemplies);
			adapter.SetDropDownViewResource (Android.Resource.Layout.SimpleSpinnerDropDownItem);
			this.spinnerUpdate.Adapter = adapter;
		}

		private void LoadEditTexts ()
		{
		}

		// user state : update pending or not
		private void CheckUserState ()
		{
			// A missing "user" setting means nobody is signed in.
			string json = Utils.GetSetting ("user");
			if (json != null) {
				User user = JsonConvert.DeserializeObject<User> (json);
				// if user is waiting for a pending category request
				if (user.PendingContent != null || user.PendingUpdate != null) {
					this.updatePart.Visibility = ViewStates.Gone;
					this.resultPart.Visibility = ViewStates.Visible;
					this.resultText.Text = "Tu as déjà une mise à jour en attente de validation, merci pour ton implication ! Pas de panique, une fois validée, tu pourras en soumettre une autre. A bientôt!";

				} else { // normal
					this.updatePart.Visibility = ViewStates.Visible;
					this.resultPart.Visibility = ViewStates.Gone;
				}
			} else {
				// The first resume sends the user to FirstActivity with "notStart" set; when they
				// come back still signed out, only a message is shown in the result part.
				if (isFirstResume) {
					Toast.MakeText (this, "Tu dois être connecté pour pouvoir proposer une mise à jour", ToastLength.Long).Show ();
					Intent intent = new Intent (this, typeof(FirstActivity));
					intent.PutExtra ("notStart", "true");
					this.StartActivity (intent);
				} else {
					this.resultText.Text = "Tu dois être connecté pour pouvoir proposer une mise à jour";
					this.resultPart.Visibility = ViewStates.Visible;
				}
			}
		}

		// update user
		private void UpdateUser (string field, string newValue, Contenu contenu)
		{
			// Reads the stored user again, records field, value, content and the current time as
			// the pending update, sets the waiting flag to 1 and saves it back.
			string json = Utils.GetSetting ("user");
			User user = JsonConvert.DeserializeObject<User> (json);
			user.PendingUpdate = new PendingUpdate (field, newValue, contenu, DateTime.Now);
			user.IsWaitingContentUpdateValidationInt = 1;
			json = JsonConvert.SerializeObject (user);
			Utils.SaveSetting ("user", json);
		}

		/// <summary>
		/// Label order here is the spinner order. GPS and the main photo can only be added, and
		/// "Photo" is always addable. For example, content with only an address and phone gives
		/// missing: Indications, Coordonnées, Photo Principale, Photo, Site Web, and filled:
		/// Adresse, Téléphone.
		/// </summary>
		private void LoadInfosStatut ()
		{
			if (string.IsNullOrEmpty (contenu.Indications)) {
				infosManquantes.Add ("Indications géographiques");
			} else {
				infosRemplies.Add ("Indications géographiques");
			}
			if (string.IsNullOrEmpty (contenu.Adresse)) {
				infosManquantes.Add ("Adresse");
			} else {
				infosRemplies.Add ("Adresse");
			}
			if (string.IsNullOrEmpty (contenu.Gps)) {
				infosManquantes.Add ("Coordonnées géographiques");
			}
			if (string.IsNullOrEmpty (contenu.PhotoPrincipale)) {
				infosManquantes.Add ("Photo Principale");
			} 
			infosManquantes.Add ("Photo");
			if (string.IsNullOrEmpty (contenu.SiteWeb)) {
				infosManquantes.Add ("Site Web");
			} else {
				infosRemplies.Add ("Site Web");
			}
			if (string.IsNullOrEmpty (contenu.Telephone)) {
				infosManquantes.Add ("Téléphone");
			} else {
				infosRemplies.Add ("Téléphone");
			}			
		}
	}
}
