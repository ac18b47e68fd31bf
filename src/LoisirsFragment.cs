/*
 * Category page built on ContentTemplate that sets category id 6 and leaves the content-update
 * hook empty.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Content;
using Newtonsoft.Json;
using Android.Widget;
using Android.Graphics;
using Android.Preferences;

namespace MivaTec
{
	public class LoisirsFragment : ContentTemplate
	{

		protected async override void UpdateContenu ()
		{


		}

		protected override void LoadCategoryId ()
		{
			categoryId = 6;
		}
	}
}
