/*
 * Builds the form for proposing a new place, checks it, and sends it. OnCreateView binds the views
 * and starts loading the district and category lists on background tasks, which fill their
 * spinners on the UI thread. Up to three spinners choose the category, and HandleCategoryId
 * resolves the deepest level chosen. OnAddClick validates the form through CheckContent, then
 * AddResult sends the content and any photo off the UI thread. The user stored in the "user"
 * setting is then marked as having pending content, which makes CheckUserState hide the form on
 * later resumes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Java.IO;
using Android.Support.V13.App;
using Android.Net;

namespace MivaTec
{
	/// <summary>
	/// Each spinner's first entry is a placeholder label ("quartier", "catégorie",
	/// "sous-catégorie", or the price with Id 0). Lookups compare against these exact strings, so
	/// they must match the lists built in the Fill methods and the selection handlers.
	/// </summary>
	public class AjoutFragment : Android.App.Fragment
	{
		private TextView addContentTitle;
        private TextView resultText;
        private Context context;
		private Spinner spinnerQuartiers;
		private Spinner spinnerCategories;
		private Spinner spinnerSubCategories;
		private Spinner spinnerSubCategories2;
		private Spinner spinnerPrice;
		private Button addButton;
		private Button ownerButton;
		private TextView name;
        private TextView adresse;
        private TextView indications;
        private TextView tel;
        private TextView site;
        private TextView photo;
        private ImageView photoButton;
        private ImageView gpsButton;
        private EditText editGps;
        private ImageView deleteButton;
        private ImageView photoImage;
        private TextView prendrePhoto;
        private TextView prendrePhotoGallerie;
        /// <summary>
        /// Filled by a background task in HandleQuartiers. It is read by FillQuartiers and by the
        /// district lookup in OnAddClick.
        /// </summary>
        private List<Quartier> quartiers;
		/// <summary>
		/// Filled by a background task in HandleCategories. It holds every level of rubrique, so
		/// the selection handlers can find children through ParentId.
		/// </summary>
		private List<Rubrique> categories;
		private TGProgressDialog progressDialog;
		private LinearLayout addPart;
		private LinearLayout resultPart;
		private Dialog dialog;
        /// <summary>
        /// The photo that AddResult sends with the content. Null means no photo; OnDeletePhotoClick
        /// resets it to null.
        /// </summary>
        private Bitmap photoBitmap;

        /// <summary>
        /// Static holders let the photo file and directory outlive the call that starts the camera,
        /// so HandlePhotoToAdd can find the file when the result comes back.
        /// </summary>
        public static class App
        {
            public static File _file;
            public static File _dir;

            public static Bitmap bitmap;
        }

        /// <summary>
        /// HandlePhotoToAdd uses these codes to tell a camera result (0) from a gallery pick (1).
        /// </summary>
        private static readonly int REQUEST_CAMERA = 0;
        private static readonly int SELECT_FILE = 1;

        private MainActivity mainActivity;
        private string filename;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            context = Activity;

            progressDialog = TGProgressDialog.ctor(context, "Envoi...");

            mainActivity = (MainActivity)Activity;
            // Set before the first OnResume so CheckUserState can redirect a signed-out user once.
            // Later resumes show a message instead.
            isFirstResume = true;
        }

        /// <summary>
        /// Cleared in OnResume only after CheckUserState has run. This is how the first resume
        /// redirects and later resumes show the inline message.
        /// </summary>
        private bool isFirstResume;
        /// <summary>
        /// A "latitude,longitude" string taken from the "new_gps_value" setting in OnResume. It is
        /// sent as the content's Gps value and seeds OnLocateClick.
        /// </summary>
        private string newGpsValue;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate(Resource.Layout.add_content, container, false);
            LoadComponents(rootView);
            LoadSpinners();

            return rootView;
		}

        public override void OnResume()
        {
            base.OnResume();

            // Runs before isFirstResume is cleared, so the redirect branch can only happen on the
            // first resume.
            CheckUserState();
            if(isFirstResume)
            {
                isFirstResume = false;
            }

            // The setting is deleted right after it is read, so a given value is consumed once.
            // Later resumes keep the last value in newGpsValue.
            var tmp = Utils.GetSetting("new_gps_value");
            if(!string.IsNullOrEmpty(tmp))
            {
                newGpsValue = tmp;
                Utils.DeleteSetting("new_gps_value");

                editGps.Hint = "localisation enregistrée";
            }
        }

        /// <summary>
        /// Switches between the form and the message panel. A stored user with pending content or a
        /// pending update sees the waiting message. A stored user with neither sees the form. With
        /// no stored user, the first resume starts FirstActivity, and later resumes show a sign-in
        /// message in place of the form.
        /// </summary>
        private void CheckUserState()
        {
            var json = Utils.GetSetting("user");
            if (json != null)
            {
                var user = JsonConvert.DeserializeObject<User>(json);
                // Either pending field blocks a new proposal. AddContent sets PendingContent after
                // a successful send, which is what locks the form afterwards.
                if (user.PendingUpdate != null || user.PendingContent != null)
                {
                    addPart.Visibility = ViewStates.Gone;
                    resultPart.Visibility = ViewStates.Visible;
                    resultText.Text = "Tu as déjà un contenu en attente de validation, merci pour ton implication ! Pas de panique, une fois ton contenu validé, tu pourras en soumettre un autre. A bientôt!";   
                }
                else
                {
                    addPart.Visibility = ViewStates.Visible;
                    resultPart.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                if (isFirstResume)
                {
                    Toast.MakeText(context, "Tu dois être connecté pour proposer un établissement", ToastLength.Short).Show();
                    var intent = new Intent(context, typeof(FirstActivity));
                    // The extra is passed as the string "true", not a boolean.
                    intent.PutExtra("notStart", "true");
                    context.StartActivity(intent);
                }
                else
                {
                    addPart.Visibility = ViewStates.Gone;
                    resultText.Text = "Tu dois être connecté pour proposer un établissement";
                    resultPart.Visibility = ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// Must run before LoadSpinners and before any resume, because the handlers and
        /// CheckUserState use the views and fields it assigns.
        /// </summary>
        private void LoadComponents(View rootView)
        {
            addContentTitle = rootView.FindViewById<TextView>(Resource.Id.add_unknown_title);
            addContentTitle.Typeface = Typeface.CreateFromAsset(context.Assets, "Fonts/customTitle.ttf");
            addContentTitle.Text = "Il manque un établissement ? Pas de panique, remplis le formulaire et on se charge de tout !";

            resultText = rootView.FindViewById<TextView>(Resource.Id.add_result_text);
            resultText.Typeface = Typeface.CreateFromAsset(context.Assets, "Fonts/customTitle.ttf");

            spinnerQuartiers = rootView.FindViewById<Spinner>(Resource.Id.spinner_quartier);

            spinnerPrice = rootView.FindViewById<Spinner>(Resource.Id.price_add_spinner);

            photo = rootView.FindViewById<TextView>(Resource.Id.photo_add_text);
            photoButton = rootView.FindViewById<ImageView>(Resource.Id.photo_add_add);
            photoButton.Click += OnAddPhotoClick;
            photoImage = rootView.FindViewById<ImageView>(Resource.Id.photo_image);
            deleteButton = rootView.FindViewById<ImageView>(Resource.Id.photo_add_delete);
            deleteButton.Click += OnDeletePhotoClick;

			spinnerCategories = rootView.FindViewById<Spinner>(Resource.Id.spinner_categorie);
			// ItemSelected also fires when an adapter is first set with the placeholder selected.
			// The handlers treat the placeholder as "nothing chosen".
			spinnerCategories.ItemSelected += OnCategoryClick;

			spinnerSubCategories = rootView.FindViewById<Spinner>(Resource.Id.spinner_souscategorie);
			spinnerSubCategories.ItemSelected += OnSubCategoryClick;

			spinnerSubCategories2 = rootView.FindViewById<Spinner>(Resource.Id.spinner_add_souscategorie2);

			addPart = rootView.FindViewById<LinearLayout>(Resource.Id.add_part);
			resultPart = rootView.FindViewById<LinearLayout>(Resource.Id.add_result);

			name = rootView.FindViewById<TextView>(Resource.Id.add_nom);

			adresse = rootView.FindViewById<TextView>(Resource.Id.add_adresse);

			indications = rootView.FindViewById<TextView>(Resource.Id.add_indications);

			tel = rootView.FindViewById<TextView>(Resource.Id.add_tel);

            site = rootView.FindViewById<TextView>(Resource.Id.add_site);

            addButton = rootView.FindViewById<Button>(Resource.Id.button_add_unknown);
			addButton.Click += OnAddClick;

            ownerButton = rootView.FindViewById<Button>(Resource.Id.owner_add_button);
            ownerButton.Click += OnOwnerClick;

            gpsButton = rootView.FindViewById<ImageView>(Resource.Id.button_gps);
            gpsButton.Click += OnLocateClick;

            editGps = rootView.FindViewById<EditText>(Resource.Id.add_gps);
        }

        private void OnOwnerClick(object sender, EventArgs e)
        {
            var uri = Android.Net.Uri.Parse("http://venue-offers.example/#pricing");
            var intent = new Intent(Intent.ActionView);
            intent.SetData(uri);
            var chooserIntent = Intent.CreateChooser(intent, "Open with");
            StartActivity(chooserIntent);
        }

        /// <summary>
        /// Starts the map chooser centred on the saved position, or at "0","0" when none is saved.
        /// For "6.13,1.22", latitude gets "6.13" and longitude gets "1.22", the first two
        /// comma-separated parts.
        /// </summary>
        private void OnLocateClick(object sender, EventArgs e)
        {
            var latitude = "0";
            var longitude = "0";

            if (!string.IsNullOrEmpty(newGpsValue))
            {
                var latlongvalues = newGpsValue.Split(',');
                latitude = latlongvalues[0];
                longitude = latlongvalues[1];
            }

            var intent = new Intent(context, typeof(OSMLocationChooser));
            intent.PutExtra("latitude", latitude);
            intent.PutExtra("longitude", longitude);
            intent.PutExtra("titre", "loclisation");

            StartActivity(intent);
        }

        /// <summary>
        /// Prices are filled at once. Districts and categories load asynchronously, so their
        /// spinners show nothing until the tasks post their Fill methods.
        /// </summary>
        private void LoadSpinners()
        {
            HandleQuartiers();
            HandleCategories();
            HandlePrices();
        }

        private void HandlePrices()
        {
            // The Price with Id 0 is the placeholder. CheckContent rejects it, so the user must
            // pick one of Ids 1 to 3.
            var prices = new List<Price> { new Price(0, "prix", Resource.Drawable.price_icon), new Price(1, "Pas cher", Resource.Drawable.price1), new Price(2, "Prix moyen", Resource.Drawable.price2), new Price(3, "Cher", Resource.Drawable.price3) };
            var priceAdapter = new PriceAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, prices);
            spinnerPrice.Adapter = priceAdapter;
        }

		private void HandleCategories()
		{
			// The network call blocks inside the task, not on the UI thread. FillCategories is
			// posted only after the list is assigned, so it never reads a half-loaded field.
			Task.Run(() =>
			{
				categories = LoadCategories();

                Activity.RunOnUiThread(FillCategories);
			});
		}

		/// <summary>
		/// On failure, it shows an alert on the UI thread and returns the empty list.
		/// FillCategories then still runs and shows only the placeholder.
		/// </summary>
		private List<Rubrique> LoadCategories()
		{
			var categories = new List<Rubrique>();
			try
			{
                // .Result blocks this background thread until the request ends. Failures surface
                // through the catch below.
                categories = ContentControl.GetAllCategories().Result;
			}
			catch (Exception ex)
			{
				var message = Utils.HandleExceptionMessage(ex);

				Activity.RunOnUiThread(() => {
					// Dismisses the shared progress dialog in case a send is showing it.
					progressDialog.Dismiss();

					var alert = new AlertDialog.Builder(context);
					alert.SetMessage(message + " : impossible de récupérer la liste des catégories");
					alert.Show();
				});
			}
			return categories;
		}

		private void FillCategories()
		{
            var categoriesList = new List<string>() { "catégorie" };
			// The top spinner lists only rubriques whose IsUltimate is true, after the placeholder
			// at index 0.
			categoriesList.AddRange((from rubrique in categories where rubrique.IsUltimate select rubrique.Titre).ToList());

            var adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, categoriesList);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinnerCategories.Adapter = adapter;
		}

        private void HandleQuartiers()
        {
            Task.Run(() =>
            {
                quartiers = LoadQuartiers();

                Activity.RunOnUiThread(FillQuartiers);
            });
        }

        private List<Quartier> LoadQuartiers()
        {
            var quartiers = new List<Quartier>();
            try
            {
                // Same pattern as LoadCategories. A failure gives an empty list, an alert, and a
                // spinner with only "quartier".
                quartiers = QuartierControl.GetQuartiers().Result;
            }
            catch (Exception ex)
            {
                var message = Utils.HandleExceptionMessage(ex);

                Activity.RunOnUiThread(() => {
                    progressDialog.Dismiss();

                    var alert = new AlertDialog.Builder(context);
                    alert.SetMessage(message + " : impossible de récupérer la liste des quartiers");
                    alert.Show();
                });
            }
            return quartiers;
        }

        private void FillQuartiers()
        {
            var quartiersList = new List<string>() { "quartier" };
            // District names are matched back to objects by name in OnAddClick. If two districts
            // share a name, the first one wins there.
            quartiersList.AddRange((from quartier in quartiers select quartier.Nom).ToList());

            var adapter = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleSpinnerItem, quartiersList);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinnerQuartiers.Adapter = adapter;
        }


        /// <summary>
        /// Rebuilds the first sub-category spinner from the children of the chosen category. For
        /// example, if the chosen title has Id 4, the entries are "sous-catégorie" followed by the
        /// titles of rubriques whose ParentId is 4. With no children, or with the placeholder
        /// chosen, the spinner is hidden.
        /// </summary>
        private void OnCategoryClick(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			var selected = (string)spinnerCategories.SelectedItem;
			var spinnerSubItems = new List<string>();
			// The sub-levels of the category chosen before are dropped; only a category with
			// sub-categories gets them again below.
			spinnerSubCategories.Adapter = null;
			spinnerSubCategories2.Adapter = null;
			spinnerSubCategories2.Visibility = ViewStates.Gone;

			if (selected != "catégorie")
			{
                // Finds the Id by title. The title came from the same list, so First finds a
                // match. If titles repeat, the first rubrique with that title is used.
                var index = (from rubrique in categories where rubrique.Titre == selected select rubrique.Id).First();
				var subItems = (from rubrique in categories where rubrique.ParentId == index select rubrique.Titre).ToList();

				if (subItems.Any())
				{
					spinnerSubItems.Add("sous-catégorie");
					spinnerSubItems.AddRange(subItems);

					var adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, spinnerSubItems);
					adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
					spinnerSubCategories.Adapter = adapter;
					spinnerSubCategories.Clickable = true;
					spinnerSubCategories.Visibility = ViewStates.Visible;
				}
				else
				{
					spinnerSubCategories.Clickable = false;
					spinnerSubCategories.Visibility = ViewStates.Gone;
				}
			}
			else
			{
				spinnerSubCategories.Clickable = false;
				spinnerSubCategories.Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// Shows or hides the second sub-category spinner by whether the chosen sub-category has
		/// children. It then always replaces that spinner's adapter, with an empty list when the
		/// spinner is hidden.
		/// </summary>
		private void OnSubCategoryClick(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			var selectedSub = (string)spinnerSubCategories.SelectedItem;
			var spinnerSubItems = new List<string>();

			if (selectedSub != "sous-catégorie")
			{
                var index = (from rubrique in categories where rubrique.Titre == selectedSub select rubrique.Id).First();
				var subItems = (from rubrique in categories where rubrique.ParentId == index select rubrique.Titre).ToList();

				if (subItems.Any())
				{
					// The second level uses the same "sous-catégorie" placeholder, which
					// HandleCategoryId checks for in both spinners.
					spinnerSubItems.Add("sous-catégorie");
					spinnerSubItems.AddRange(subItems);

					spinnerSubCategories2.Clickable = true;
					spinnerSubCategories2.Visibility = ViewStates.Visible;
				}
				else
				{
					spinnerSubCategories2.Clickable = false;
					spinnerSubCategories2.Visibility = ViewStates.Gone;
				}
			}
			else
			{
				spinnerSubCategories2.Clickable = false;
				spinnerSubCategories2.Visibility = ViewStates.Gone;
			}

			var adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, spinnerSubItems);
			adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			spinnerSubCategories2.Adapter = adapter;
		}

		/// <summary>
		/// Checks run in a fixed order and only the first failure is returned. An empty string
		/// means the form is valid. An address or indications is enough for location. A phone
		/// number is checked only when one is entered.
		/// </summary>
		private string CheckContent(string title, Rubrique category, Quartier quartier, Price price, string adress, string indicatons, string telN, string site)
		{
            var message = string.Empty;
            if (string.IsNullOrEmpty(title))
			{
                return "Le nom de l'établissement est obligatoire !";
			}

            if(category == null)
            {
                return "Tu dois choisir une catégorie !";
            }

            if (price.Id == 0)
			{
				return "Le prix est obligatoire !";
			}

			if (quartier == null)
			{
				return "Le quartier est obligatoire !";
			}

			if (string.IsNullOrEmpty(adress) && string.IsNullOrEmpty(indicatons))
			{
				return "Tu dois indiquer une adresse ou donner des indications géographiques !";
			}

		    if (!string.IsNullOrEmpty(telN) && !Utils.IsCorrectTogoTel(telN))
			{
				return "Le numéro de téléphone n'est pas au bon format !";
			}

            return message;
		}

        /// <summary>
        /// Resolves the chosen category to a Rubrique. If the second sub-category is chosen, its Id
        /// is used. If only the first sub-category is chosen, its Id is used only when
        /// GetFinalContentsFromParent returns exactly that one Id. Otherwise catId stays 0.
        /// </summary>
        private Rubrique HandleCategoryId()
        {
            var category = (string)spinnerCategories.SelectedItem;
            var subCat = (string)spinnerSubCategories.SelectedItem;
            var subCat2 = (string)spinnerSubCategories2.SelectedItem;

            var catId = 0;

            if (category != "catégorie")
            {
                // The sub-category spinner has a null adapter when it is hidden, which gives a
                // null SelectedItem. The empty check covers that case as well as the placeholder.
                if (!string.IsNullOrEmpty(subCat) && subCat != "sous-catégorie")
                {
                    if (!string.IsNullOrEmpty(subCat2) && subCat2 != "sous-catégorie")
                    {
                        catId = (from rubrique in categories where rubrique.Titre == subCat2 select rubrique.Id).First();
                    }
                    else
                    {
                        var testId = (from rubrique in categories where rubrique.Titre == subCat select rubrique.Id).First();
                        var idsLorList = Utils.GetFinalContentsFromParent(testId, categories);
                        if(idsLorList.Count == 1 && idsLorList.First() == testId)
                        {
                            catId = testId;   
                        }
                    }
                }
            }

            // With catId left at 0, this returns the rubrique with Id 0 if one exists, otherwise
            // null. CheckContent reports null as a missing category.
            return (from r in categories where r.Id == catId select r).FirstOrDefault();
        }

        private void OnAddClick(object sender, EventArgs e)
		{
            Quartier quartier = null;
			Rubrique category = null;
            Price price = null;

            var title = name.Text;
            // Double quotes in the name, address and indications become single quotes before
            // sending. The phone and site fields are sent unchanged.
            title = title.Replace('"', '\'');
            var adress = adresse.Text;
            adress = adress.Replace('"', '\'');
            var indications4 = indications.Text;
            indications4 = indications4.Replace('"', '\'');
            var tel4 = tel.Text;
            var site4 = site.Text;

			var quartierString = (string)spinnerQuartiers.SelectedItem;
            // A placeholder district stays null and is rejected by CheckContent.
            if (quartierString != "quartier")
			{
				quartier = (from q in quartiers where q.Nom == quartierString select q).FirstOrDefault();
			}

            category = HandleCategoryId();

            price = Utils.CustomCast<Price>(spinnerPrice.SelectedItem);

            string error = CheckContent(title, category, quartier, price, adress, indications4, tel4, site4);

			if (string.IsNullOrEmpty(error))
			{
                // Reads the same "user" setting that CheckUserState checked. The Contenu is built
                // with that user.
                var user = JsonConvert.DeserializeObject<User>(Utils.GetSetting("user"));

				var contenu = new Contenu(title, adress, indications4, tel4, site4, category, quartier, price, user);
				if (!string.IsNullOrEmpty(newGpsValue))
				{
					contenu.Gps = newGpsValue;
				}
                // The photo bitmap is read when the background task runs, not when the button is
                // clicked. The button is disabled at once, so a second tap cannot send it again.
                addButton.Enabled = false;
                AddResult(contenu);   
			}
			else
			{
				Toast.MakeText(context, error, ToastLength.Short).Show();
			}
		}

        /// <summary>
        /// Runs the send on a background task. On success, the UI thread replaces the form with the
        /// thank-you text and the owner button. On failure, it re-enables the add button and shows
        /// the error, leaving the form as filled in.
        /// </summary>
        private void AddResult(Contenu contenu)
        {
            Task.Run(() => {
                try
                {
                    // Passes the photoBitmap field as it is when the task runs. A photo removed or
                    // replaced before then changes what is sent.
                    AddContent(contenu, photoBitmap);

                    Activity.RunOnUiThread(() => {
                        addPart.Visibility = ViewStates.Gone;
                        resultText.Text = "Bravo, ta demande d'ajout a bien été envoyée ! Nous la validerons dans les 48h.\n\nIl s'agit de ton établissement ? ";
                        resultText.Text += "Clique ci-dessous si tu es le propriétaire de l'établissement et nous te présenterons nos offres professionnelles (description personnalisée, mise en avant, publicité et bien plus encore!)";
                        resultPart.Visibility = ViewStates.Visible;
                        ownerButton.Visibility = ViewStates.Visible;
                        progressDialog.Dismiss();
                    });
                }
                catch (Exception ex)
                {
                    var message = Utils.HandleExceptionMessage(ex);

                    Activity.RunOnUiThread(() => {
                        progressDialog.Dismiss();
                        addButton.Enabled = true;

                        var alert = new AlertDialog.Builder(context);
                        alert.SetMessage(message);
                        alert.Show();
                    });
                }
            });   
        }

        /// <summary>
        /// Runs on a background thread and blocks until the server call ends. It updates the UI
        /// only through RunOnUiThread. If the call throws, the stored user is not changed and
        /// AddResult's catch handles the error.
        /// </summary>
        private void AddContent(Contenu contenu, Bitmap photoContent)
        {
            Activity.RunOnUiThread(() => {
                progressDialog.Show();
                addButton.Enabled = false;
            });

            var jsonResult = ContentControl.AddContent(contenu, photoContent).Result;
            var json = Utils.GetSetting("user");
            var user = JsonConvert.DeserializeObject<User>(json);
            // Marks the locally stored user as waiting, so CheckUserState shows the waiting
            // message on the next resume even before the server data is fetched again.
            user.IsWaitingContentValidationInt = 1;
            user.PendingContent = contenu;

            json = JsonConvert.SerializeObject(user);
            Utils.SaveSetting("user", json);

            Activity.RunOnUiThread(() => {
                progressDialog.Dismiss();
                // Re-enables the button here too. After a success, AddResult's posted callback
                // then hides the whole form.
                addButton.Enabled = true;
            });
        }

        /// <summary>
        /// The dialog is built once and reused. Its click handlers are attached only on creation,
        /// so repeated taps never add duplicate handlers.
        /// </summary>
        private void OnAddPhotoClick(object sender, EventArgs e)
        {
                                    
                    if (dialog == null)
                    {

                        dialog = new Dialog(context);

                        dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);

                        dialog.SetContentView(Resource.Layout.customize_dialog);

                        dialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.White));

                        prendrePhoto = dialog.FindViewById<TextView>(Resource.Id.customize_partager);

                        prendrePhoto.Click += OnPrendrePhotoClick;

                        prendrePhotoGallerie = dialog.FindViewById<TextView>(Resource.Id.customize_gallerie);

                        prendrePhotoGallerie.Click += OnPrendrePhotoGallerieClick;
                    }


                    dialog.Show();

        }

        /// <summary>
        /// Clears both the preview and photoBitmap, so a later send goes without a photo.
        /// </summary>
        private void OnDeletePhotoClick(object sender, EventArgs e)
        {
            photoImage.SetImageURI(null);
            photoImage.Visibility = ViewStates.Gone;
            photoBitmap = null;
            deleteButton.Visibility = ViewStates.Gone;
            photo.Text = "photo principale";
        }

        /// <summary>
        /// The GUID makes each file name unique, so successive captures do not overwrite each
        /// other. The File is kept in App._file for HandlePhotoToAdd after the camera returns.
        /// </summary>
        private void OnPrendrePhotoClick(object sender, EventArgs e)
        {
            this.dialog.Dismiss();
            CreateDirectoryForPictures();
            filename = string.Format("photo_{0}.jpg", Guid.NewGuid());
            App._file = new File(App._dir, filename);

            mainActivity.TakePhoto(App._file);
        }

        /// <summary>
        /// Mkdirs also creates missing parent folders. The directory is rebuilt on every capture
        /// but created only when absent.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            App._dir = new File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures), "temp");
            if (!App._dir.Exists())
            {
                App._dir.Mkdirs();
            }
        }

        private void OnPrendrePhotoGallerieClick(object sender, EventArgs e)
        {
            this.dialog.Dismiss();
            mainActivity.ChoosePhoto();
        }

        /// <summary>
        /// Called with the result of a camera capture (type 0) or a gallery pick (type 1). In both
        /// cases the image is kept only if IsPhotoWellOriented accepts it. Otherwise the user is
        /// asked for a landscape photo and the current photo is left unchanged.
        /// </summary>
        public void HandlePhotoToAdd(Intent data, int type)
        {
            if (type == REQUEST_CAMERA)
            {
                Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                var contentUri = Android.Net.Uri.FromFile(App._file);
                mediaScanIntent.SetData(contentUri);
                // The broadcast asks the media scanner to index the captured file.
                context.SendBroadcast(mediaScanIntent);

                var targetImageViewHeight = this.Resources.DisplayMetrics.HeightPixels;
                // The bitmap is resized against a width of 450 pixels and the screen height in
                // pixels, not loaded at full size.
                var targetImageViewWidth = 450;

                App.bitmap = Utils.LoadAndResizeBitmap(App._file.Path, targetImageViewWidth, targetImageViewHeight);
                if (App.bitmap != null && Utils.IsPhotoWellOriented(App.bitmap))
                {
                    photoImage.SetImageBitmap(App.bitmap);
                    photo.Text = filename;
                    photoBitmap = App.bitmap;
                    // App.bitmap is cleared once the fragment holds the image in photoBitmap. The
                    // temporary file is deleted only when the photo is accepted.
                    App.bitmap = null;
                    deleteButton.Visibility = ViewStates.Visible;
                    photoImage.Visibility = ViewStates.Visible;
                    App._file.Delete();
                }
                else
                {
                    new AlertDialog.Builder(context).SetMessage("Une photo en format paysage c'est mieux").Show();
                }

                System.GC.Collect();
            }
            else if (type == SELECT_FILE)
            {
                // The gallery image is loaded at full size, unlike the camera path, and is kept
                // only if its orientation passes.
                var bitmapImage = MediaStore.Images.Media.GetBitmap(context.ContentResolver, data.Data);
                if (Utils.IsPhotoWellOriented(bitmapImage))
                {
                    photoImage.SetImageURI(data.Data);
                    photoImage.Visibility = ViewStates.Visible;
                    photoBitmap = bitmapImage;
                    // The label shows the last segment of the picked image's URI in place of a
                    // file name.
                    photo.Text = data.Data.LastPathSegment;
                    deleteButton.Visibility = ViewStates.Visible;
                    photoImage.Visibility = ViewStates.Visible;
                }
                else
                {
                    new AlertDialog.Builder(context).SetMessage("Une photo en format paysage c'est mieux").Show();
                }
            }
        }
	}
}
