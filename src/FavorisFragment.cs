/*
 * Shows the saved favourite places as swipeable tabs, one per top-level category. Each resume
 * calls ConstructTabs, which rebuilds the groups from the favoris and categories settings when no
 * tabs exist yet or the newFavori setting is true; otherwise it attaches a fresh pager adapter to
 * the fragments built earlier. The view pager and tab strip come from OnCreateView, so they must
 * exist before OnResume runs.
 */
using System;
using Android.OS;
using Android.Views;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.View;
using Newtonsoft.Json;

namespace MivaTec
{
	public class FavorisFragment : Fragment
	{
		List<Fragment> fragments;
		List<string> titles;
		List<Contenu> favoris;
		GenericFragmentPageAdapter adapter;
		ViewPager viewPager;
		PagerSlidingTabStrip.PagerSlidingTabStrip tabs;

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate (Resource.Layout.TabbedFavoris, container, false);
			viewPager = rootView.FindViewById<ViewPager> (Resource.Id.pager);
			tabs = rootView.FindViewById<PagerSlidingTabStrip.PagerSlidingTabStrip> (Resource.Id.tabs);

			tabs.IndicatorColor = Color.White;

			return rootView;
		}

		public override void OnResume ()
		{
			base.OnResume ();
			ConstructTabs ();
		}

		/// <summary>
		/// After detaching, clears the native mChildFragmentManager field of this Java fragment
		/// through JNI, using Fragment's class reference, read by reflection, to look the field up.
		/// </summary>
		public override void OnDetach ()
		{
			base.OnDetach ();
			IntPtr classRef = (IntPtr)typeof(Android.App.Fragment)
				.GetProperty ("class_ref",
					System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
				.GetValue (this);
			IntPtr childFragmentManagerField = JNIEnv.GetFieldID (classRef, "mChildFragmentManager", "Landroid/app/FragmentManagerImpl;");
			JNIEnv.SetField (Handle, childFragmentManagerField, IntPtr.Zero);
		}

		void ConstructTabs ()
		{
			var newFavori = Utils.GetSetting ("newFavori");

			// A rebuild needs either no tabs yet or the newFavori setting equal to exactly true;
			// any other value reuses the tabs already built.
			if (fragments == null || (!string.IsNullOrEmpty (newFavori) && newFavori == "true")) {
				var savedFavoris = Utils.GetSetting ("favoris");
				if (!string.IsNullOrEmpty (savedFavoris)) {
					favoris = JsonConvert.DeserializeObject<List<Contenu>> (savedFavoris);
				}

				// With no saved favourites, nothing is built and the flag is not reset, so
				// fragments stays null and the next resume tries again. Once all are removed,
				// the tabs are rebuilt empty.
				if (favoris != null) {

					fragments = new List<Fragment> ();
					titles = new List<string> ();

					var beauty = new List<Contenu> ();
					var restauration = new List<Contenu> ();
					var shopping = new List<Contenu> ();
					var pro = new List<Contenu> ();
					var loisirs = new List<Contenu> ();

					var rubriquesJson = Utils.GetSetting ("categories");
					var categories = JsonConvert.DeserializeObject<List<Rubrique>> (rubriquesJson);

					// Each favourite is grouped by the top ancestor of its category: 1 beauty, 2
					// restaurants, 5 shopping, 4 professional services, 6 leisure; a favourite
					// under any other top category, such as 3, appears in no tab.
					favoris.ForEach (f => {
						if (Utils.GetUltimateParentCategory (f.Rubrique.Id, categories) == 1) {
							beauty.Add (f);
						} else if (Utils.GetUltimateParentCategory (f.Rubrique.Id, categories) == 2) {
							restauration.Add (f);
						} else if (Utils.GetUltimateParentCategory (f.Rubrique.Id, categories) == 5) {
							shopping.Add (f);
						} else if (Utils.GetUltimateParentCategory (f.Rubrique.Id, categories) == 4) {
							pro.Add (f);
						} else if (Utils.GetUltimateParentCategory (f.Rubrique.Id, categories) == 6) {
							loisirs.Add (f);
						}
					});

					// Only non-empty groups get a tab, and fragments and titles are added in pairs
					// so that index i of each matches; with only restaurant and leisure
					// favourites, the tabs are Restauration then Sorties & Loisirs.
					if (beauty.Any ()) {
						fragments.Add (GenericFavoris.NewInstance (beauty));
						titles.Add ("Beauté & Bien-être");
					}

					if (restauration.Any ()) {
						fragments.Add (GenericFavoris.NewInstance (restauration));
						titles.Add ("Restauration");
					}

					if (shopping.Any ()) {
						fragments.Add (GenericFavoris.NewInstance (shopping));
						titles.Add ("Shopping");
					}

					if (pro.Any ()) {
						fragments.Add (GenericFavoris.NewInstance (pro));
						titles.Add ("Services Professionnels");
					}

					if (loisirs.Any ()) {
						fragments.Add (GenericFavoris.NewInstance (loisirs));
						titles.Add ("Sorties & Loisirs");
					}

					adapter = new GenericFragmentPageAdapter (ChildFragmentManager, fragments, titles);
					viewPager.Adapter = adapter;
					tabs.SetViewPager (viewPager, null);

					// Clearing the flag makes later resumes take the reuse branch until something
					// sets it to true again.
					Utils.SaveSetting ("newFavori", "false");
				}
			} else {
				adapter = new GenericFragmentPageAdapter (ChildFragmentManager, fragments, titles);
				viewPager.Adapter = adapter;
				tabs.SetViewPager (viewPager, null);
			}
		}
	}
}
