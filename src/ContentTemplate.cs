/*
 * Base Fragment that shows one tab per subcategory of a category in a ViewPager with a sliding tab
 * strip. A subclass supplies LoadCategoryId, which OnCreateView calls before building the tabs
 * because the tab list is filtered on categoryId. The first build reads the "categories" setting
 * on a worker thread, creates one GenericContents fragment per subcategory and attaches the
 * adapter on the UI thread; later builds reuse the same fragment and title lists. Menu and search
 * requests are forwarded to whichever tab fragment is current.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;


namespace MivaTec
{
    /// <summary>
    /// Subclasses must implement LoadCategoryId, which sets categoryId, and UpdateContenu.
    /// </summary>
    public abstract class ContentTemplate : Fragment
    {
        protected List<Contenu> contenus;
        protected Contenu firstOfWeek;
        protected Context context;
        protected ListView listView;
        protected bool isLoading;
        protected Spinner spinner, spinnerPrice, spinnerQuartier;
        protected LinearLayout subCategories;
        protected List<Quartier> quartiersList;
        protected List<Rubrique> subCategoriesList;
        protected Dictionary<int, string> subCategoriesSpinnersDico;
        private List<string> titles;
        protected int categoryId;
        private List<Fragment> fragments;

        public ViewPager viewPager;
        private PagerSlidingTabStrip.PagerSlidingTabStrip tabs;
        public GenericFragmentPageAdapter adapter;

        private TGProgressDialog progressDialog;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            contenus = new List<Contenu>();
            subCategoriesList = new List<Rubrique>();
            subCategoriesSpinnersDico = new Dictionary<int, string>();
            quartiersList = new List<Quartier>();

            progressDialog = TGProgressDialog.ctor(Activity, "Chargement...");
        }

        /// <summary>
        /// fragments stays null until the first successful build, so that null check chooses
        /// between building the tabs and reusing them.
        /// </summary>
        private void constructTabs()
        {
            if (fragments == null)
            {
                System.Threading.Tasks.Task.Run(() => {
                    try
                    {
                        string jsonCategories = Utils.GetSetting("categories");
                        List<Rubrique> listRubriques = JsonConvert.DeserializeObject<List<Rubrique>>(jsonCategories);

                        // Direct children of categoryId, sorted by Titre; titles below uses the
                        // same key, so title i matches fragment i in the adapter.
                        List<Rubrique> subCategories = listRubriques.Where(c => c.ParentId == categoryId).OrderBy(c => c.Titre).ToList();
                        titles = subCategories.Select(s => s.Titre).OrderBy(p => p).ToList();
                        fragments = new List<Fragment>();

                        subCategories.ForEach(sub =>
                        {
                            // Each tab fragment also receives the children of its own subcategory.
                            List<Rubrique> subSubCat = listRubriques.Where(c => c.ParentId == sub.Id).ToList();

                            GenericContents frag = GenericContents.NewInstance(sub.Titre, sub.Id, categoryId, subSubCat);
                            fragments.Add(frag);
                        });

                        // Adapter and tab strip are view objects, so they are set on the UI thread
                        // after the worker has finished building the lists.
                        Activity.RunOnUiThread(() =>
                        {
                            adapter = new GenericFragmentPageAdapter(this.ChildFragmentManager, fragments, titles);
                            viewPager.Adapter = adapter;
                            tabs.SetViewPager(viewPager);
                        });
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including a missing "categories" setting, is turned into a
                        // message shown in a dialog instead of tabs.
                        string strEx = Utils.HandleExceptionMessage(ex);

                        Activity.RunOnUiThread(() => {
                            isLoading = false;
                            new AlertDialog.Builder(context)
                                 .SetMessage(strEx)
                                 .Show();
                        });
                    }
                });
            }
            else
            {
                adapter = new GenericFragmentPageAdapter(this.ChildFragmentManager, fragments, titles);
                viewPager.Adapter = adapter;
                tabs.SetViewPager(viewPager);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.tabLayout, container, false);

            viewPager = view.FindViewById<ViewPager>(Resource.Id.viewpager);
            tabs = view.FindViewById<PagerSlidingTabStrip.PagerSlidingTabStrip>(Resource.Id.tabs);
            tabs.IndicatorColor = Android.Graphics.Color.White;

            LoadCategoryId();

            constructTabs();

            return view;
        }

        /// <summary>
        /// Uses reflection to get the Java class reference of Fragment, then sets its
        /// mChildFragmentManager field to null through JNI on this instance after the base detach
        /// has run.
        /// </summary>
        public override void OnDetach()
        {
            base.OnDetach();

            IntPtr classRef = (IntPtr)typeof(Fragment).GetProperty("class_ref", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(this);
            IntPtr childFragmentManagerField = JNIEnv.GetFieldID(classRef, "mChildFragmentManager", "Landroid/app/FragmentManagerImpl;");
            JNIEnv.SetField(this.Handle, childFragmentManagerField, IntPtr.Zero);
        }

        /// <summary>
        /// Serializes the Contenu at the clicked position to JSON and passes it to ContentDetails
        /// in the "contenu" extra; listView must hold a ContentAdapter or the cast throws.
        /// </summary>
        protected void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            string selectedContenu = JsonConvert.SerializeObject(((ContentAdapter)((AdapterView<IListAdapter>)listView).Adapter).GetContent(e.Position));

            Intent details = new Intent(context, typeof(ContentDetails));
            details.PutExtra("contenu", selectedContenu);
            context.StartActivity(details);
        }

        protected abstract void LoadCategoryId();
        protected abstract void UpdateContenu();

        /// <summary>
        /// Needs adapter to be set, which for a first build only happens once the worker task has
        /// posted back to the UI thread.
        /// </summary>
        public void HandleMenuOther(Button menuOther)
        {
            GenericContents fragment = (GenericContents)adapter.GetItem(viewPager.CurrentItem);
            fragment.HandleMenuOther(menuOther);
        }

        /// <summary>
        /// Reports the parentId and categoryId of the current tab's GenericContents fragment
        /// through the out parameters.
        /// </summary>
        public void HandleSearch(out int parentId, out int categoryId)
        {
            GenericContents fragment = (GenericContents)adapter.GetItem(viewPager.CurrentItem);

            parentId = fragment.parentId;
            categoryId = fragment.categoryId;
        }
    }
}
