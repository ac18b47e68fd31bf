using System.Collections.Generic;
using Android.Runtime;
using Java.Lang;
using Android.OS;
using Android.App;
using Android.Support.V13.App;

namespace MivaTec
{
	public class GenericFragmentPageAdapter : FragmentPagerAdapter
	{
		readonly List<Fragment> fragments;
		readonly List<string> titles;

		public GenericFragmentPageAdapter (FragmentManager fm, List<Fragment> frags, List<string> t)
			: base (fm)
		{
			fragments = frags;
			titles = t;
		}

		public override ICharSequence GetPageTitleFormatted (int position)
		{
			// Titles and fragments share indexes, so both lists must have the same length.
			return new Java.Lang.String (titles [position]);
		}

		public override int Count {
			get { return fragments.Count; }
		}

		public override Fragment GetItem (int position)
		{
			return fragments [position];
		}

		/// <summary>
		/// Saved state is dropped on purpose; the tabs always come from the current fragments list.
		/// </summary>
		public override void RestoreState (IParcelable state, ClassLoader loader)
		{
			//Stop the error raised when the fragment tries to pass its arguments to the adapter
			// Where no arguments have actually been passed.
		}
	}
}
