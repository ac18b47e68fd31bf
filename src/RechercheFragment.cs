/*
 * Runs a content search from a keyword box and filter spinners for category (up to three nested
 * levels), price and quartier, and lists the results. Building the view fills the price spinner at
 * once and starts two background tasks that fetch quartiers and categories, each then filling its
 * spinner on the UI thread. The search button checks the filters with IsSearchEligible, turns
 * labels into ids and queries on a worker thread. The fields categories, quartiersList and
 * contenus are written there and read on the UI thread in posted callbacks. Tapping a result opens
 * ContentDetails with the item as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;

namespace MivaTec
{
    public class RechercheFragment : Fragment
    {
        private Spinner spinnerCategory;
        private Spinner spinnerSubCategory;
        private Spinner spinnerSubCategory2;
        private Spinner spinnerPrice;
        private Spinner spinnerQuartier;
        private ImageButton searchButton;
        private ImageButton optionsButton;
        private EditText searchText;
        private TextView emptyMessage;
        /// <summary>
        /// Flat list of every category, with levels linked through ParentId; only entries with
        /// IsUltimate true appear in the first spinner. Filled by HandleCategories on a worker
        /// thread.
        /// </summary>
        private List<Rubrique> categories;
        /// <summary>
        /// Filled by HandleQuartiers; OnSearchClick looks up a quartier id here by its displayed
        /// name.
        /// </summary>
        private List<Quartier> quartiersList;
        private ListView listView;
		private LinearLayout optionsParts;
		private Context context;
        private TGProgressDialog progressDialog;
		/// <summary>
		/// Result of the last search, written by GetContents on a worker thread and read by
		/// FillContents; null after a failed search.
		/// </summary>
		private List<Contenu> contenus;

		/// <summary>
		/// Any exception while creating is shown in an alert dialog instead of being rethrown.
		/// </summary>
		public override void OnCreate (Bundle savedInstanceState)
		{
			try {
				base.OnCreate (savedInstanceState);
                context = this.Activity;
                progressDialog = TGProgressDialog.ctor(
                    context,
                    "Recherche..."
                );
			}
			catch(Exception e) {
				new AlertDialog.Builder (this.Activity).SetMessage(e.Message).Show();
			}
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate(Resource.Layout.fragmentRechercheLayout, container, false);
			// LoadComponents must run first: LoadSpinners and the tasks it starts use the spinner
			// fields it assigns.
			LoadComponents (rootView);
			LoadSpinners ();
			return rootView;
		}

		private void LoadComponents(View rootView)
		{
			spinnerCategory = rootView.FindViewById <Spinner> (Resource.Id.spinnerCategory);
			spinnerCategory.ItemSelected += OnCategoryClick;
			spinnerSubCategory = rootView.FindViewById <Spinner> (Resource.Id.spinnerSubCategory);
			spinnerSubCategory.ItemSelected += OnSubCategoryClick;
			spinnerSubCategory2 = rootView.FindViewById <Spinner> (Resource.Id.spinnerSubCategory2);
			spinnerPrice = rootView.FindViewById <Spinner> (Resource.Id.spinnerPrice);
			spinnerQuartier = rootView.FindViewById <Spinner> (Resource.Id.spinnerQuartier);
			searchButton = rootView.FindViewById <ImageButton> (Resource.Id.btnSearch);
			searchButton.Click += new EventHandler (OnSearchClick);
			optionsButton = rootView.FindViewById <ImageButton> (Resource.Id.btnOptions);
			optionsButton.Click += new EventHandler (OnOptionsClick);
			searchText = rootView.FindViewById <EditText> (Resource.Id.searchText);
			listView = rootView.FindViewById <ListView> (Resource.Id.listPartners);
            listView.ItemClick += OnItemClick;
			optionsParts = rootView.FindViewById <LinearLayout> (Resource.Id.options);
            emptyMessage = rootView.FindViewById<TextView>(Resource.Id.emptyMessage);
		}

        /// <summary>
        /// Contains no await, so it runs straight through; the quartier and category lists arrive
        /// later from the two background tasks it starts, in no fixed order.
        /// </summary>
        private async void LoadSpinners()
        {
            // Position decides the price code used in OnSearchClick: the "all" entry gives 0, and
            // one to three dollar signs give 1 to 3.
            List<string> prices = new List<string>()
            {
                "Tous les prix",
                "$",
                "$$",
                "$$$"
            };

            ArrayAdapter<string> datasPrices = new ArrayAdapter<string>(
                this.Activity,
                Android.Resource.Layout.SimpleSpinnerItem,
                prices
            );
            datasPrices.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinnerPrice.Adapter = datasPrices;
            HandleQuartiers();
            HandleCategories();
        }

        /// <summary>
        /// Fetches on a pool thread, stores the list in quartiersList, then posts FillQuartiers to
        /// the UI thread, where the adapter must be set. The task is not awaited.
        /// </summary>
        private void HandleQuartiers()
        {
            var task = Task.Run((Action)(() =>
            {
                quartiersList = this.LoadQuartiers();
                this.Activity.RunOnUiThread((() => this.FillQuartiers()));
            }));
        }

        /// <summary>
        /// Blocks its worker thread on the request through Result. If that throws, an empty list is
        /// returned, so the spinner ends up with only the "all" entry, and the error is shown on
        /// the UI thread.
        /// </summary>
        private List<Quartier> LoadQuartiers()
        {
            var quartiers = new List<Quartier>();
            try
            {
                quartiers = QuartierControl.GetQuartiers().Result;
            }
            catch (Exception e)
            {
                string message = Utils.HandleExceptionMessage(e);
                this.Activity.RunOnUiThread(() => 
                    {
                        progressDialog.Dismiss();
                        new AlertDialog.Builder(context).SetMessage(message + " : impossible de récupérer la liste des quartiers").Show();
                    });

            }
            return quartiers;
        }


        private void FillQuartiers()
        {
            // The "all" entry at position 0 is matched by its text elsewhere, so it must stay
            // identical to the strings compared in OnSearchClick and IsSearchEligible.
            List<string> quartiers = new List<string>() {
                "Tous les quartiers"
            };
            quartiers.AddRange((from q in quartiersList select q.Nom).ToList());
            ArrayAdapter<string> datasQuartiers = new ArrayAdapter<string>(
                this.Activity,
                Android.Resource.Layout.SimpleSpinnerItem,
                quartiers
            );
            datasQuartiers.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            this.spinnerQuartier.Adapter = datasQuartiers;
        }

        /// <summary>
        /// Same pattern as HandleQuartiers: categories is assigned on the worker thread before
        /// FillCategories is posted, so it is set when that runs.
        /// </summary>
        private void HandleCategories()
        {
            var task = Task.Run((Action)(() =>
            {
                categories = this.LoadCategories();
                this.Activity.RunOnUiThread((() => this.FillCategories()));
            }));
        }

        /// <summary>
        /// On failure returns an empty list, leaving only "Tous les contenus" in the first spinner.
        /// </summary>
        private List<Rubrique> LoadCategories()
        {
			var categories = new List<Rubrique>();
			try
			{
                categories = ContentControl.GetAllCategories().Result;
			}
			catch(Exception e)
			{
                string message = Utils.HandleExceptionMessage(e);
                this.Activity.RunOnUiThread(() =>
                    {
                        progressDialog.Dismiss();
                        new AlertDialog.Builder(context).SetMessage(message + " : impossible de récupérer la liste des catégories").Show();
                    });

			}
            return categories;
		}

		private void FillCategories()
		{
			List<string> cats = new List<string>() {
				"Tous les contenus"
			};
			cats.AddRange ((from p in categories where p.IsUltimate == true select p.Titre).ToList());
			ArrayAdapter<string> datasCats = new ArrayAdapter<string>(
				this.Activity,
				Android.Resource.Layout.SimpleSpinnerItem,
				cats
			);
			datasCats.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			this.spinnerCategory.Adapter = datasCats;

			// A saved "SearchCategory" id preselects that category once and is then deleted. If no
			// category has that id (or none could be read), nothing is preselected.
			string previousSearch = Utils.GetSetting("SearchCategory");
			if (!string.IsNullOrEmpty (previousSearch)) {
				// A stored value that is not an integer makes int.Parse throw.
				int idCategory = int.Parse (previousSearch);
				string catName = (from p in categories where p.Id == idCategory select p.Titre).FirstOrDefault();
				if (catName != null) {
					// GetPosition finds the first entry with that title, so with duplicate titles
					// the first one is selected.
					int catPosition = datasCats.GetPosition (catName);
					spinnerCategory.SetSelection (catPosition);
				}
				Utils.DeleteSetting ("SearchCategory");
			}

		}


		/// <summary>
		/// Titles are the link back to the data: the selected title is resolved to its first
		/// matching category id, and categories whose ParentId equals that id form the next level.
		/// Example: if the selected category has id 5 and two entries have ParentId 5, the second
		/// spinner shows "Toutes les sous-catégories" followed by those two titles. With no
		/// children, the second spinner is hidden.
		/// </summary>
		private void OnCategoryClick (object sender, AdapterView.ItemSelectedEventArgs e)
		{
			string selected = (string)spinnerCategory.SelectedItem;
			List<string> subsCategories = new List<string> ();
			// The sub-levels of the category chosen before are dropped; only a category with
			// sub-categories gets them again below.
			spinnerSubCategory.Adapter = null;
			spinnerSubCategory2.Adapter = null;
			spinnerSubCategory2.Visibility = ViewStates.Gone;

            if (selected != "Tous les contenus")
            {
                int index = (from p in categories
                             where p.Titre == selected
                             select p.Id).First();
                var subCats = (from p in categories where p.ParentId == index select p.Titre).ToList();
                if (subCats.Any())
                {
                    subsCategories.Add("Toutes les sous-catégories");
                    subsCategories.AddRange(subCats);

                    ArrayAdapter<string> datasCats = new ArrayAdapter<string>(
                        this.Activity,
                        Android.Resource.Layout.SimpleSpinnerItem,
                        subsCategories
                    );
                    datasCats.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    this.spinnerSubCategory.Adapter = datasCats;

                    // A saved "SearchSubCategory" id preselects a sub-category once and is then
                    // deleted, following the same rules as the category preselection.
                    string previousSearchSub = Utils.GetSetting("SearchSubCategory");
                    if (!string.IsNullOrEmpty(previousSearchSub))
                    {
                        int idCategory = int.Parse(previousSearchSub);
                        string catName = (from p in categories where p.Id == idCategory select p.Titre).FirstOrDefault();
                        if (catName != null)
                        {
                            int catPosition = datasCats.GetPosition(catName);
                            spinnerSubCategory.SetSelection(catPosition);
                        }
                        Utils.DeleteSetting("SearchSubCategory");
                    }

                    spinnerSubCategory.Clickable = true;
                    spinnerSubCategory.Visibility = ViewStates.Visible;
                }
                else
                {
                    spinnerSubCategory.Clickable = false;
                    spinnerSubCategory.Visibility = ViewStates.Gone;
                }
            } else {
				spinnerSubCategory.Clickable = false;
				spinnerSubCategory.Visibility = ViewStates.Gone;
			}
		}

		/// <summary>
		/// Builds the third level the same way, from the children of the selected sub-category. The
		/// adapter is replaced in every case, so it is left empty when there is no deeper level,
		/// and HandleCategoryIds then reads null for it.
		/// </summary>
		private void OnSubCategoryClick (object sender, AdapterView.ItemSelectedEventArgs e)
		{
			string selectedSub = (string)spinnerSubCategory.SelectedItem;
			List<string> subsCategories = new List<string> ();

			if (selectedSub != "Toutes les sous-catégories") {

				int indexSub = (from p in categories
				                 where p.Titre == selectedSub
				                 select p.Id).First ();
				var subCats = (from p in categories where p.ParentId == indexSub select p.Titre).ToList ();
				if (subCats.Any ()) {
					subsCategories.Add("Toutes les sous-catégories");
					subsCategories.AddRange (subCats);
					spinnerSubCategory2.Clickable = true;
					spinnerSubCategory2.Visibility = ViewStates.Visible;

				} else {
					spinnerSubCategory2.Clickable = false;
					spinnerSubCategory2.Visibility = ViewStates.Gone;
				}
			} else {
				spinnerSubCategory2.Clickable = false;
				spinnerSubCategory2.Visibility = ViewStates.Gone;
			}
			ArrayAdapter<string> datasSubCats = new ArrayAdapter<string>(
				this.Activity,
				Android.Resource.Layout.SimpleSpinnerItem,
				subsCategories
			);
			datasSubCats.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			this.spinnerSubCategory2.Adapter = datasSubCats;
		}


        /// <summary>
        /// Converts the displayed labels to ids only after IsSearchEligible accepts them, sending
        /// the "all" entries as 0. Example: price "$$" gives prixId 2, and a chosen quartier name
        /// gives the id of the first quartier with that Nom.
        /// </summary>
        private void OnSearchClick(object sender, EventArgs e)
        {
			string word = searchText.Text;
            // A spinner not filled yet (its list still loading) reads as "all".
            string quartier = (string)spinnerQuartier.SelectedItem ?? "Tous les quartiers";
            string prix = (string)spinnerPrice.SelectedItem;
            if (IsSearchEligible())
            {

                List<int> catIds = HandleCategoryIds();
                int quartierId = 0;
                int prixId = 0;
                if (quartier != "Tous les quartiers")
                {
                    quartierId = (from p in quartiersList
                                  where p.Nom == quartier
                                  select p.Id).First();
                }
                if (prix != "Tous les prix")
                {
                    if (prix == "$")
                    {
                        prixId = 1;
                    }
                    else if (prix == "$$")
                    {
                        prixId = 2;
                    }
                    else if (prix == "$$$")
                    {
                        prixId = 3;
                    }
                }

                SearchResult(word, catIds, quartierId, prixId);

            }
            else
            {
                new AlertDialog.Builder(context).SetMessage("Ta recherche n'est pas assez précise").Show();
            }
        }

        private void HideKeyboard()
        {
            InputMethodManager inputManager = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
            inputManager.HideSoftInputFromWindow(searchText.WindowToken, 0);
        }

        /// <summary>
        /// Accepts two cases. With a keyword, a category must be chosen plus at least one of
        /// quartier, sub-category or third level. Without a keyword, both a category and a quartier
        /// must be chosen. Price never counts. Example: keyword "pizza" with only a category chosen
        /// is refused; adding a quartier makes it accepted.
        /// </summary>
        private bool IsSearchEligible()
        {
            string word = searchText.Text;
            string cat = (string)spinnerCategory.SelectedItem ?? "Tous les contenus";
            string subCat = (string)spinnerSubCategory.SelectedItem ?? "Toutes les sous-catégories";
            string subCat2 = (string)spinnerSubCategory2.SelectedItem ?? "Toutes les sous-catégories";
            string quartier = (string)spinnerQuartier.SelectedItem ?? "Tous les quartiers";
            string prix = (string)spinnerPrice.SelectedItem;
            if (!string.IsNullOrEmpty(word) && cat != "Tous les contenus")
            {
                // A spinner without an adapter gives null, read above as "all".
                if (quartier != "Tous les quartiers" || subCat != "Toutes les sous-catégories" || subCat2 != "Toutes les sous-catégories")
                {
                    return true;
                }
            } 
            else if (string.IsNullOrEmpty(word) && quartier != "Tous les quartiers" && cat != "Tous les contenus")
            {
                 return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the deepest level that names a specific category: the first spinner when the
        /// second is null or "all", else the second when the third is null or "all", else the
        /// third. That title is mapped to its first matching id, and the ids returned by
        /// Utils.GetFinalContentsFromParent for it and the whole list are used. IsSearchEligible
        /// has already required a category other than "Tous les contenus", so the first lookup
        /// finds a match.
        /// </summary>
        private List<int> HandleCategoryIds()
        {
            var cat = (string)spinnerCategory.SelectedItem;
            string subCat = (string)spinnerSubCategory.SelectedItem;
            string subCat2 = (string)spinnerSubCategory2.SelectedItem;
            List<int> cfinals = new List<int>{ };
            int catId = 0;
            // Null means the spinner has no adapter, and it is treated the same as "all
            // sub-categories".
            if (string.IsNullOrEmpty(subCat) || subCat == "Toutes les sous-catégories")
            {
                catId = (from p in categories
                         where p.Titre == cat
                         select p.Id).First();
            }
            else if (string.IsNullOrEmpty(subCat2) || subCat2 == "Toutes les sous-catégories")
            {
                catId = (from p in categories
                         where p.Titre == subCat
                         select p.Id).First();
            }
            else
            {
                catId = (from p in categories
                         where p.Titre == subCat2
                         select p.Id).First();
            }

            cfinals.AddRange(Utils.GetFinalContentsFromParent(catId, categories));
            return cfinals;


        }

		/// <summary>
		/// GetContents posts its own dismissal before this callback is posted, so on the UI thread
		/// the dialog closes before FillContents runs. FillContents also runs after a failure,
		/// showing the empty message.
		/// </summary>
		private void SearchResult(string keyWords, List<int> catIds, int quartier, int prix)
		{
			var task = Task.Run(() => {
				GetContents(keyWords, catIds, quartier, prix);
                this.Activity.RunOnUiThread(() =>
                    {
                        this.FillContents();
                        this.HideKeyboard();
                    });
			});
		}

		/// <summary>
		/// Disables the search button while the request runs, so a second search cannot start in
		/// between. The query takes price before quartier, the reverse of this method's parameter
		/// order; "title" and 0 are passed as fixed arguments.
		/// </summary>
		private void GetContents(string keyWords, List<int> catIds, int quartier, int prix)
		{
			try
			{
                this.Activity.RunOnUiThread(() =>
                    {
                        progressDialog.Show();
                        searchButton.Enabled = false;
                    });
                contenus = ContentControl.GetContentsFromCriterias(keyWords, prix, quartier, catIds, "title", 0).Result;
				this.Activity.RunOnUiThread(() =>
				{
					progressDialog.Dismiss();
                    searchButton.Enabled = true;
				});

			}
			catch(Exception e)
			{
				string message = Utils.HandleExceptionMessage(e);
				// The results of an earlier search are not this one's.
				contenus = null;
				this.Activity.RunOnUiThread(() =>
                    {
                        progressDialog.Dismiss();
                        searchButton.Enabled = true;
                        new AlertDialog.Builder(context).SetMessage(message).Show();
                    });

			}
		}

		/// <summary>
		/// Collapses the options panel and shows its toggle button so the results get the space; a
		/// new ContentAdapter is built for each non-empty result.
		/// </summary>
		private void FillContents()
		{
			optionsParts.Visibility = ViewStates.Gone;
			optionsButton.Visibility = ViewStates.Visible;
			// A null result from a failed search is shown the same way as an empty result.
			if (contenus == null || !contenus.Any ()) {
                emptyMessage.Text = "Aucun contenu ne correspond à ta recherche";
                emptyMessage.Visibility = ViewStates.Visible;
				listView.Visibility = ViewStates.Gone;
			} else {
				ContentAdapter adapter = new ContentAdapter (context, contenus);
				listView.Adapter = adapter;
                emptyMessage.Visibility = ViewStates.Gone;
                listView.Visibility = ViewStates.Visible;
			}
		}

		protected void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// The adapter is the ContentAdapter set by FillContents. The tapped item is serialized
			// to JSON and passed under the extra "contenu".
			var adapter = (ContentAdapter) listView.Adapter;
			var content = adapter.GetContent(e.Position);
			string contentStr = JsonConvert.SerializeObject (content);
            var intent = new Intent(context, typeof(ContentDetails));
			intent.PutExtra ("contenu", contentStr);
			context.StartActivity (intent);
		}

		/// <summary>
		/// Toggles the options panel; FillContents hides it again after each search.
		/// </summary>
		private void OnOptionsClick(object sender, EventArgs e)
		{
			if (optionsParts.Visibility == ViewStates.Gone) {
				optionsParts.Visibility = ViewStates.Visible;
			} else {
				optionsParts.Visibility = ViewStates.Gone;
			}

		}
    }
}
