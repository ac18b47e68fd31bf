/*
 * Home screen for the signed-in user, with four tabs (profile stats, notifications, recent
 * additions, recent ratings) in a ViewPager with a sliding tab strip. OnCreate restores the user
 * from the JSON stored under the "user" setting. ConstrubTabs builds the user-specific fragments
 * on a background task, then binds them on the UI thread through a page adapter over the child
 * fragment manager. OnDetach clears the Java child fragment manager field through JNI.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using System.Collections.Generic;
using Newtonsoft.Json;
using PagerSlidingTabStrip;
using Android.Support.V4.View;
using System.Threading.Tasks;
using Android.Widget;
using Android.Runtime;
using System.Reflection;

namespace MivaTec
{
	public class HomeFragment : Android.App.Fragment
	{
		User user;

		StatsFragments stats;
		GenericLastContents lastAddedFrag;
		GenericLastContents lastRatedFrag;
		NotificationsFragment notifsFrag;
		List<String> titles;
		public ViewPager viewPager;
		PagerSlidingTabStrip.PagerSlidingTabStrip tabs;
		public GenericFragmentPageAdapter adapter;

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			string userString = Utils.GetSetting ("user");
			// The "user" setting is written by the sign-in screen after a successful login or
			// registration.
			this.user = JsonConvert.DeserializeObject<User> (userString);
			// Titles pair with the four fragments by position, so both lists must keep the same
			// order.
			titles = new List<string>() {"Mon profil", "Mes Notifications", "Mes derniers ajouts", "Mes derniers avis"};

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

		public void ConstrubTabs ()
		{
			// notifsFrag is not checked because it is only created together with the other three
			// in the task below.
			if (stats == null || lastAddedFrag == null || lastRatedFrag == null) {

				Task.Run (() => {

					// Built off the UI thread; only the adapter binding below is posted back to
					// it.
					stats = new StatsFragments (user, (MainActivity)Activity);
					notifsFrag = new NotificationsFragment (user);
					lastAddedFrag = GenericLastContents.NewInstance("Mes derniers ajouts","getUserContents",user);
					lastRatedFrag = GenericLastContents.NewInstance("Mes derniers avis","getUserRated",user);

					List<Android.App.Fragment> fragments = new List<Android.App.Fragment> () {
					(Android.App.Fragment)stats,
					(Android.App.Fragment)notifsFrag,
					(Android.App.Fragment)lastAddedFrag,
					(Android.App.Fragment)lastRatedFrag

				};

					Activity.RunOnUiThread (() => {

						adapter = new GenericFragmentPageAdapter (ChildFragmentManager, fragments, titles);
						viewPager.Adapter = adapter;
						tabs.SetViewPager (viewPager);

					});

				});

			} else {

				// Cached fragments are reused when the view is recreated, and binding happens
				// synchronously.
				List<Android.App.Fragment> fragments = new List<Android.App.Fragment> () {
				(Android.App.Fragment)stats,
				(Android.App.Fragment)notifsFrag,
				(Android.App.Fragment)lastAddedFrag,
				(Android.App.Fragment)lastRatedFrag

			};

				adapter = new GenericFragmentPageAdapter (ChildFragmentManager, fragments, titles);
				viewPager.Adapter = adapter;
				tabs.SetViewPager (viewPager);

			}

		}

		public override void OnDetach ()
		{
			base.OnDetach ();
			// GetType().BaseType is Android.App.Fragment only while this class derives from it
			// directly; its static class_ref gives the Java class handle.
			var childFragmentManager = this.GetType ().BaseType.GetProperty ("class_ref", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue (this);

			IntPtr f = JNIEnv.GetFieldID ((IntPtr)childFragmentManager, "mChildFragmentManager", "Landroid/app/FragmentManagerImpl;");  
			// Nulls mChildFragmentManager so a later attach does not reuse the child manager from
			// this attachment.
			JNIEnv.SetField (Handle, f, IntPtr.Zero);



		}

	}
}
