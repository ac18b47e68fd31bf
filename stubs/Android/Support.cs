// Stand-in for the Android support libraries (Android.Support.V4.Widget DrawerLayout and
// SwipeRefreshLayout, Android.Support.V4.View ViewPager, Android.Support.V13.App
// FragmentPagerAdapter) and for Android.Resource, the framework's own layouts and ids.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using StandIn;

namespace Android.Support.V4.Widget
{
	public class DrawerLayout : ViewGroup
	{
		bool open;
		public DrawerLayout (Context c) : base (c) { }
		/// <summary>
		/// The gravity is ignored here and one flag stands for every drawer, unlike Android, which
		/// tracks each drawer by its gravity.
		/// </summary>
		public void OpenDrawer (int gravity) { open = true; }
		public void CloseDrawer (int gravity) { open = false; }
		public void CloseDrawers () { open = false; }
		public bool IsDrawerOpen (int gravity) { return open; }
		public void SetDrawerShadow (int resId, int gravity) { }
		/// <summary>The first child is the content; the others are drawers, shown while open.</summary>
		public override IEnumerable<Android.Views.View> StandInVisibleChildren () { return open ? Children : Children.Take (1); }
	}

	public class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout (Context c) : base (c) { }
		public bool Refreshing { get; set; }
		public event EventHandler Refresh;
		internal void Pull ()
		{
			if (!Enabled)
				return;
			Refreshing = true;
			Refresh?.Invoke (this, EventArgs.Empty);
		}
	}
}

namespace Android.Support.V4.View
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		internal event Action Changed;
		public abstract int Count { get; }
		public virtual Java.Lang.ICharSequence GetPageTitleFormatted (int position) { return null; }
		public virtual void RestoreState (Android.Runtime.IParcelable state, Java.Lang.ClassLoader loader) { }
		public void NotifyDataSetChanged () { Changed?.Invoke (); }
		internal abstract Android.Views.View Page (ViewPager pager, int position);
	}

	public class ViewPager : ViewGroup
	{
		PagerAdapter adapter;
		int current;
		public ViewPager (Context c) : base (c) { }

		public PagerAdapter Adapter {
			get { return adapter; }
			set {
				if (adapter != null)
					adapter.Changed -= Populate;
				adapter = value;
				current = 0;
				RemoveAllViews ();
				if (adapter != null)
					adapter.Changed += Populate;
				Post (Populate);
			}
		}

		public int CurrentItem {
			get { return current; }
			set {
				current = value;
				Post (Populate);
				// PageSelected fires here even when the page is unchanged, unlike Android, which
				// fires it only when the page changes.
				PageSelected?.Invoke (this, new PageSelectedEventArgs (value));
			}
		}

		public int OffscreenPageLimit { get; set; } = 1;
		public event EventHandler<PageSelectedEventArgs> PageSelected;

		/// <summary>The current page and its neighbours are made, as Android keeps them.</summary>
		void Populate ()
		{
			if (adapter == null)
				return;
			// Pages outside the range are never removed here, while Android's ViewPager destroys
			// the pages beyond the offscreen limit.
			for (int i = Math.Max (0, current - OffscreenPageLimit); i <= Math.Min (adapter.Count - 1, current + OffscreenPageLimit); i++)
				adapter.Page (this, i);
		}

		public override IEnumerable<Android.Views.View> StandInVisibleChildren ()
		{
			var page = adapter != null && current < adapter.Count ? adapter.Page (this, current) : null;
			return page == null ? Enumerable.Empty<Android.Views.View> () : new [] { page };
		}

		public class PageSelectedEventArgs : EventArgs
		{
			public PageSelectedEventArgs (int position) { Position = position; }
			public int Position { get; private set; }
		}
	}
}

namespace Android.Support.V13.App
{
	public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
	{
		readonly FragmentManager manager;
		protected FragmentPagerAdapter (FragmentManager fm) { manager = fm; }
		public abstract Fragment GetItem (int position);

		internal override Android.Views.View Page (Android.Support.V4.View.ViewPager pager, int position)
		{
			var f = GetItem (position);
			if (!f.IsAdded)
				manager.Add (pager.Id, f, "android:switcher:" + pager.Id + ":" + position, pager);
			return f.View;
		}
	}
}

namespace Android
{
	/// <summary>The framework's resources the app names.</summary>
	public static class Resource
	{
		public static class Layout
		{
			public const int SimpleSpinnerItem = 0x01090008, SimpleSpinnerDropDownItem = 0x01090009, SimpleListItem1 = 0x01090003;
		}

		public static class Id
		{
			public const int Text1 = 0x01020014, Content = 0x01020002;
		}
	}
}
