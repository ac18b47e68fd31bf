using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;

namespace MivaTec
{
	/// <summary>
	/// One tab of a category screen: the places of a sub-category, sorted as the "params"
	/// setting says, with filters (sub-sub-category, price, quartier) shown by the "other" button.
	/// </summary>
	public class GenericContents : ContentsListFragment
	{
		/// <summary>
		/// The top category and the sub-category of this tab, read by ContentTemplate.HandleSearch.
		/// </summary>
		public int parentId;
		public int categoryId;
		List<Rubrique> subCategories;
		List<Price> prices;
		List<Quartier> quartiersList;
		LinearLayout filters;
		Spinner spinnerSubCategory, spinnerPrice, spinnerQuartier;
		/// <summary>
		/// The filters chosen; 0 is "all".
		/// </summary>
		int chosenCategoryId, chosenPriceId, chosenQuartierId;

		public static GenericContents NewInstance (string title, int subCategoryId, int parentCategoryId, List<Rubrique> subSubCategories)
		{
			GenericContents frag = new GenericContents ();
			frag.categoryId = subCategoryId;
			frag.parentId = parentCategoryId;
			// Id 0 stands for all of them (CategoryAdapter gives it the app's icon).
			frag.subCategories = new List<Rubrique> { new Rubrique (0, "Toutes les sous-catégories", 0, subCategoryId, null) };
			frag.subCategories.AddRange (subSubCategories);
			return frag;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate (Resource.Layout.GenericContentsLayout, container, false);
			LoadComponents (rootView);
			emptyText = rootView.FindViewById<TextView> (Resource.Id.emptyText);
			emptyText.Text = "Aucun établissement pour le moment";
			filters = rootView.FindViewById<LinearLayout> (Resource.Id.filters);
			spinnerSubCategory = rootView.FindViewById<Spinner> (Resource.Id.filterSubCategory);
			spinnerSubCategory.ItemSelected += OnSubCategorySelected;
			spinnerPrice = rootView.FindViewById<Spinner> (Resource.Id.filterPrice);
			spinnerPrice.ItemSelected += OnPriceSelected;
			spinnerQuartier = rootView.FindViewById<Spinner> (Resource.Id.filterQuartier);
			spinnerQuartier.ItemSelected += OnQuartierSelected;
			LoadFilters ();
			return rootView;
		}

		public void HandleMenuOther (Button menuOther)
		{
			if (filters.Visibility == ViewStates.Gone) {
				filters.Visibility = ViewStates.Visible;
			} else {
				filters.Visibility = ViewStates.Gone;
			}
		}

		void LoadFilters ()
		{
			spinnerSubCategory.Adapter = new CategoryAdapter (Activity, Android.Resource.Layout.SimpleSpinnerItem, subCategories);
			if (subCategories.Count == 1) {
				spinnerSubCategory.Visibility = ViewStates.Gone;
			}

			prices = new List<Price> { new Price (0, "Tous les prix", Resource.Drawable.price_icon), new Price (1, "Pas cher", Resource.Drawable.price1), new Price (2, "Prix moyen", Resource.Drawable.price2), new Price (3, "Cher", Resource.Drawable.price3) };
			spinnerPrice.Adapter = new PriceAdapter (Activity, Android.Resource.Layout.SimpleSpinnerItem, prices);

			// As in RechercheFragment: the quartiers are read on a worker, the spinner is filled on
			// the UI thread.
			Task.Run (() => {
				try {
					quartiersList = QuartierControl.GetQuartiers ().Result;
				} catch (Exception e) {
					quartiersList = new List<Quartier> ();
					string message = Utils.HandleExceptionMessage (e);
					Activity.RunOnUiThread (() => new AlertDialog.Builder (context).SetMessage (message + " : impossible de récupérer la liste des quartiers").Show ());
				}
				Activity.RunOnUiThread (FillQuartiers);
			});
		}

		void FillQuartiers ()
		{
			List<string> quartiers = new List<string> () { "Tous les quartiers" };
			quartiers.AddRange ((from q in quartiersList select q.Nom).ToList ());
			ArrayAdapter<string> datasQuartiers = new ArrayAdapter<string> (Activity, Android.Resource.Layout.SimpleSpinnerItem, quartiers);
			datasQuartiers.SetDropDownViewResource (Android.Resource.Layout.SimpleSpinnerDropDownItem);
			spinnerQuartier.Adapter = datasQuartiers;
		}

		void OnSubCategorySelected (object sender, AdapterView.ItemSelectedEventArgs e)
		{
			ChangeFilter (ref chosenCategoryId, subCategories [e.Position].Id);
		}

		void OnPriceSelected (object sender, AdapterView.ItemSelectedEventArgs e)
		{
			ChangeFilter (ref chosenPriceId, prices [e.Position].Id);
		}

		void OnQuartierSelected (object sender, AdapterView.ItemSelectedEventArgs e)
		{
			ChangeFilter (ref chosenQuartierId, e.Position == 0 ? 0 : quartiersList [e.Position - 1].Id);
		}

		/// <summary>
		/// A new choice reloads the list from its first page; the selection a spinner reports when
		/// its adapter is set ("all") changes nothing.
		/// </summary>
		void ChangeFilter (ref int filter, int value)
		{
			if (filter != value) {
				filter = value;
				HandleContents (true);
			}
		}

		/// <summary>
		/// All the leaf categories under the sub-category, or under the chosen sub-sub-category.
		/// Sorting "location" asks for the closest places, the others (date, note, title) are the
		/// order_by of categoryContents.
		/// </summary>
		protected override Task<List<Contenu>> GetContents (int offset)
		{
			List<Rubrique> categories = JsonConvert.DeserializeObject<List<Rubrique>> (Utils.GetSetting ("categories"));
			List<int> ids = Utils.GetFinalContentsFromParent (chosenCategoryId != 0 ? chosenCategoryId : categoryId, categories);

			string sort = AppParams.PostKeys.ORDER_BY_LOCATION;
			string paramJson = Utils.GetSetting ("params");
			if (!string.IsNullOrEmpty (paramJson)) {
				Dictionary<string, string> param = JsonConvert.DeserializeObject<Dictionary<string, string>> (paramJson);
				if (param.ContainsKey ("contentsSorting")) {
					sort = param ["contentsSorting"];
				}
			}

			if (sort == AppParams.PostKeys.ORDER_BY_LOCATION) {
				return ContentControl.GetClosestContents (ids, chosenPriceId, chosenQuartierId, offset);
			}
			return ContentControl.GetContentsFromCriterias (null, chosenPriceId, chosenQuartierId, ids, sort, offset);
		}
	}
}
