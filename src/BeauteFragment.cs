/*
 * Category page built on ContentTemplate that sets category id 1 and leaves the content-update
 * hook empty.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Content;
using Newtonsoft.Json;
using Android.Widget;

namespace MivaTec
{
	public class BeauteFragment : ContentTemplate
	{

		protected override async void UpdateContenu ()
		{
			
			
		}

		protected override void LoadCategoryId ()
		{
			categoryId = 1;
		}

	}
}
