/*
 * Shows three tabbed pages (a featured list and two generic content lists) in a ViewPager with a
 * sliding tab strip. OnCreateView inflates the layout and finds the pager and tab strip, then
 * calls ConstrubTabs. ConstrubTabs builds the three child fragments once on a background task and
 * binds them on the UI thread through a page adapter over the child fragment manager. Later view
 * creations reuse the cached fragments, and OnDetach clears the Java-side child fragment manager
 * field through JNI.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using System.Collections.Generic;
using Android.Content;
using Newtonsoft.Json;
using Android.Widget;
using Android.Graphics;
using Android.Preferences;
using PagerSlidingTabStrip;
using Android.Support.V4.View;
using Android.Text;
using System.Threading.Tasks;
using Android.Content.Res;
using System.Reflection;
using Android.Runtime;

namespace MivaTec
{

	[Preserve(AllMembers = true)]
	public class AccueilFragment : Android.App.Fragment
	{

		VedetteFragment vedetteFrag;
		GenericLastContents lastAddedFrag;
		GenericLastContents bestRatedFrag;
		List<String> titles;
		public ViewPager viewPager;
		PagerSlidingTabStrip.PagerSlidingTabStrip tabs;
		public GenericFragmentPageAdapter adapter;

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			// Tab titles must stay in the same order as the fragment list built in ConstrubTabs,
			// because the adapter pairs them by position.
			titles = new List<string>() {"En vedette", "Les + récents", "Les mieux notés"};

		}
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var rootView = inflater.Inflate (Resource.Layout.HomeFragment, container, false);

			viewPager = rootView.FindViewById<ViewPager> (Resource.Id.pager);
			tabs = rootView.FindViewById<PagerSlidingTabStrip.PagerSlidingTabStrip> (Resource.Id.tabs);
			tabs.IndicatorColor = Android.Graphics.Color.White;

			ConstrubTabs ();
			return rootView;
		}
		
		public override void OnDetach ()
		{
			base.OnDetach ();
			typeof(Android.App.Fragment).GetProperties ();
			// Reads the static class_ref property of Android.App.Fragment, which is the Java class
			// handle, so the field below can be looked up by name.
			var childFragmentManager = typeof(Android.App.Fragment).GetProperty ("class_ref", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue (this);

			IntPtr f = JNIEnv.GetFieldID ((IntPtr)childFragmentManager, "mChildFragmentManager", "Landroid/app/FragmentManagerImpl;");  
			// Nulls mChildFragmentManager on this instance so a later attach does not keep using
			// the child manager from the previous attachment.
			JNIEnv.SetField (Handle, f, IntPtr.Zero);

		}

		public void ConstrubTabs ()
		{
			if (vedetteFrag == null || lastAddedFrag == null || bestRatedFrag == null) {

				// Fragment creation runs on the thread pool, while the adapter and view changes
				// are posted back to the UI thread below.
				Task.Run (() => {

					try{

						vedetteFrag = new VedetteFragment ();
						lastAddedFrag = GenericLastContents.NewInstance ("Les + récents","getLastAdded", null);
						bestRatedFrag = GenericLastContents.NewInstance ("Les mieux notés", "getBestRated", null);

						List<Android.App.Fragment> fragments = new List<Android.App.Fragment> () {
							(Android.App.Fragment)vedetteFrag,
							(Android.App.Fragment)lastAddedFrag,
							(Android.App.Fragment)bestRatedFrag
						};


						Activity.RunOnUiThread (() => {

							adapter = new GenericFragmentPageAdapter (ChildFragmentManager, fragments, titles);
							viewPager.Adapter = adapter;
							tabs.SetViewPager (viewPager);

						});

					}catch(Exception e){

						// Any failure while building the fragments is turned into a message and
						// shown in a dialog on the UI thread.
						string errorMsg = Utils.HandleExceptionMessage(e);
						Activity.RunOnUiThread(()=>{
							new AlertDialog.Builder(Activity).SetMessage(errorMsg).Show();
						});

					}
								
				});
			} else {

				// The fragments already exist, for example when the view is recreated, so only a
				// new adapter is bound, synchronously.
				List<Android.App.Fragment> fragments = new List<Android.App.Fragment> () {
					(Android.App.Fragment)vedetteFrag,
					(Android.App.Fragment)lastAddedFrag,
					(Android.App.Fragment)bestRatedFrag
				};

				adapter = new GenericFragmentPageAdapter (ChildFragmentManager, fragments, titles);
				viewPager.Adapter = adapter;
				tabs.SetViewPager (viewPager);

			}


		}

	}
}
