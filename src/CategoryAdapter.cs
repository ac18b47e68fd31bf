/*
 * Supplies the rows of a category drop-down: each Rubrique in the list is drawn with its title and
 * an icon, while the closed spinner is left to the base ArrayAdapter built from the given row
 * resource.
 */
using System.Collections.Generic;
 
using Android.Widget;
using Android.Views;
using Android.App;
using Android.Content;

namespace MivaTec
{
	public class CategoryAdapter : ArrayAdapter<Rubrique>
	{

		Activity context;
		List<Rubrique> data;

		public CategoryAdapter(Activity context, int resource, List<Rubrique> data) : base(context, resource, data){
		
			this.context = context;
			this.data = data;
		}

		public override View GetDropDownView (int position, View convertView, ViewGroup parent)
		{
			var view = convertView;
			if(view == null){
				view = context.LayoutInflater.Inflate(Resource.Layout.CategorySpinnerItem, parent, false);
			}
			var formation = this.data [position];
			if (formation != null) {

				var name = view.FindViewById<TextView>(Resource.Id.textView1);
				var icon = view.FindViewById<ImageView> (Resource.Id.icone);

				name.Text = formation.Titre;

				// Id 0 always gets the mi drawable, even when an icon is set; any other id loads
				// its icon from the HTML-decoded URL, or falls back to the reply drawable when the
				// icon is empty.
				if (!string.IsNullOrEmpty (formation.Icon) && formation.Id != 0) {
					string iconmage = Android.Text.Html.FromHtml (formation.Icon).ToString ();
					Koush.UrlImageViewHelper.SetUrlDrawable (icon, iconmage);
				} else if(formation.Id == 0){
					icon.SetImageResource (Resource.Drawable.mi);
				}
				else {
					icon.SetImageResource (Resource.Drawable.reply);
				}

			} 
			return view;
		}
	}
}
