// Stand-in for astuetz's PagerSlidingTabStrip (Xamarin binding, namespace PagerSlidingTabStrip): the tab
// titles of a ViewPager, from its adapter, with the current page marked on the phone's screen; the
// phone's `tab N` selects page N.
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Views;
using StandIn;

namespace PagerSlidingTabStrip
{
	public class PagerSlidingTabStrip : View, ITabs
	{
		ViewPager pager;

		public PagerSlidingTabStrip (Context context) : base (context) { }

		public Color IndicatorColor { get; set; }

		public void SetViewPager (ViewPager pager) { this.pager = pager; }

		/// <summary>With a listener of the pager's page changes (null: none).</summary>
		public void SetViewPager (ViewPager pager, EventHandler<ViewPager.PageSelectedEventArgs> pageSelected)
		{
			SetViewPager (pager);
			if (pageSelected != null)
				pager.PageSelected += pageSelected;
		}

		int Count { get { return pager?.Adapter?.Count ?? 0; } }

		public void SelectTab (int index)
		{
			if (index < 0 || index >= Count)
				throw new ArgumentException ("No tab " + index + " (" + Count + " tabs)");
			pager.CurrentItem = index;
		}

		public override string StandInText ()
		{
			return string.Join (" | ", Enumerable.Range (0, Count).Select (i => {
				var title = pager.Adapter.GetPageTitleFormatted (i)?.ToString () ?? "";
				return i == pager.CurrentItem ? "[" + title + "]" : title;
			}));
		}
	}
}
