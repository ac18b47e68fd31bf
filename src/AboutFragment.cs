/*
 * Fragment that only defers creation and view creation to the base Fragment, whose default
 * OnCreateView returns null, so it shows no view of its own.
 */
using Android.OS;
using Android.App;
using Android.Views;

namespace MivaTec
{
	public class AboutFragment : Fragment
	{



		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container,
		                                   Bundle savedInstanceState)
		{
			return base.OnCreateView (inflater, container, savedInstanceState);
		}

	}
}
