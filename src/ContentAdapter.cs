/*
 * Binds a list of Contenu places to list rows. GetView inflates the Content layout only when no
 * row can be reused, caches its child views in a ViewHolder stored in the row's Tag, then fills in
 * the title, review count, district, distance, rating stars, shortened address, picture, open
 * status and the favourite, phone, website and GPS markers. Items are read through GetContent
 * rather than GetItem, and the row count follows the list passed to the constructor, which is kept
 * by reference.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;


namespace MivaTec
{
	public class ContentAdapter : BaseAdapter
	{

		private List<Contenu> mListC;
		private Context mContext;
		private LayoutInflater mInflater;

		public ContentAdapter(Context context, List<Contenu> aListP)
		{
			mListC = aListP;
			mContext = context;
			mInflater = LayoutInflater.From(mContext);
		}

		/// <summary>
		/// Returns no Java object for any row; callers such as the favourites item-click handler
		/// read the Contenu through GetContent instead.
		/// </summary>
		public override Java.Lang.Object GetItem (int position)
		{
			return null;
		}

		/// <summary>
		/// Row ids are the positions themselves, so position 3 has id 3.
		/// </summary>
		public override long GetItemId (int position)
		{
			return position;
		}

		public Contenu GetContent(int position){
			return mListC [position];
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			View v = convertView;
			ViewHolder viewHolder;

			// A null convertView means there is no row to reuse: the layout is inflated and its
			// views are looked up once, and later calls take them back from the Tag.
			if (v == null) {
				v = mInflater.Inflate (Resource.Layout.Content, parent, false);
				viewHolder = new ViewHolder ();
				viewHolder.tv_titre = v.FindViewById<TextView> (Resource.Id.cont_titre);
				viewHolder.tv_note = v.FindViewById<ImageView> (Resource.Id.cont_note);
				viewHolder.tv_adresse = v.FindViewById<TextView> (Resource.Id.cont_adresse);
				viewHolder.tv_quartier = v.FindViewById<TextView> (Resource.Id.cont_quartier);
				viewHolder.tv_image = v.FindViewById<ImageView> (Resource.Id.contImage);
				viewHolder.tv_favorite = v.FindViewById<ImageView> (Resource.Id.contentFavorite);
				viewHolder.tv_avis = v.FindViewById<TextView> (Resource.Id.cont_avis);
				viewHolder.tv_distance = v.FindViewById<TextView> (Resource.Id.cont_distance);
				viewHolder.tv_site = v.FindViewById<ImageView> (Resource.Id.webImage);
				viewHolder.tv_tel = v.FindViewById<ImageView> (Resource.Id.telImage);
				viewHolder.tv_gps = v.FindViewById<ImageView> (Resource.Id.gpsImage);
				viewHolder.tv_ouvert = v.FindViewById<TextView> (Resource.Id.cont_ouvert);

				v.Tag = viewHolder;
			} else {
				viewHolder = (ViewHolder)v.Tag;
			}

			var contenu = GetContent (position);
			if( contenu != null){
				viewHolder.tv_titre.Text = contenu.Titre;
				viewHolder.tv_avis.Text = contenu.NbAvis + " avis";
				viewHolder.tv_quartier.Text = contenu.Quartier.Nom;
				viewHolder.tv_distance.Text = contenu.Distance;

				if (Utils.IsFavorite (contenu.Id)) {
					viewHolder.tv_favorite.Visibility = ViewStates.Visible;
				} else {
					viewHolder.tv_favorite.Visibility = ViewStates.Gone;
				}

				// Averages 0 to 5 map to etoile0 through etoile5; any other value sets nothing, so
				// a recycled row keeps the stars of the place it showed before.
				var note = contenu.NoteMoyenne;
				if(note == 1){
					viewHolder.tv_note.SetImageResource (Resource.Drawable.etoile1);
				}
				else if(note == 2){
					viewHolder.tv_note.SetImageResource (Resource.Drawable.etoile2);
				}
				else if(note == 3){
					viewHolder.tv_note.SetImageResource (Resource.Drawable.etoile3);
				}
				else if(note == 4){
					viewHolder.tv_note.SetImageResource (Resource.Drawable.etoile4);
				}
				else if(note == 5){
					viewHolder.tv_note.SetImageResource (Resource.Drawable.etoile5);
				}
				else if(note == 0){
					viewHolder.tv_note.SetImageResource (Resource.Drawable.etoile0);
				}

				// Addresses longer than 35 characters are cut to their first 35 plus an ellipsis,
				// so a 50-character address shows as 38 characters; one of exactly 35 shows whole.
				if (contenu.Adresse.Length > 35) {
					viewHolder.tv_adresse.Text = contenu.Adresse.Substring (0, 35) + "...";
				} else {
					viewHolder.tv_adresse.Text = contenu.Adresse;
				}


				// The main photo takes precedence over the category icon; the chosen string is
				// HTML-decoded before it is used as an image URL, and with neither set the reply
				// drawable is shown.
				if (!string.IsNullOrEmpty (contenu.Rubrique.Icon) || !string.IsNullOrEmpty (contenu.PhotoPrincipale)) {
					var c = !string.IsNullOrEmpty (contenu.PhotoPrincipale) ? contenu.PhotoPrincipale : contenu.Rubrique.Icon;
					string imageUrl = Android.Text.Html.FromHtml(c).ToString ();
					Koush.UrlImageViewHelper.SetUrlDrawable (viewHolder.tv_image, imageUrl);
				} else {
					viewHolder.tv_image.SetImageResource (Resource.Drawable.reply);
				}

				if (!string.IsNullOrEmpty (contenu.Gps)) {
					viewHolder.tv_gps.Visibility = ViewStates.Visible;
				} else {
					viewHolder.tv_gps.Visibility = ViewStates.Gone;
				}
				if (!string.IsNullOrEmpty (contenu.Telephone)) {
					viewHolder.tv_tel.Visibility = ViewStates.Visible;
				} else {
					viewHolder.tv_tel.Visibility = ViewStates.Gone;
				}
				if (!string.IsNullOrEmpty (contenu.SiteWeb)) {
					viewHolder.tv_site.Visibility = ViewStates.Visible;
				} else {
					viewHolder.tv_site.Visibility = ViewStates.Gone;
				}
				// IsOpen has three states: unknown hides the label, true shows ouvert in green,
				// and false shows fermé in red.
				if (!contenu.IsOpen.HasValue) {
					viewHolder.tv_ouvert.Visibility = ViewStates.Gone;
				} else if (contenu.IsOpen.Value) {
					viewHolder.tv_ouvert.Visibility = ViewStates.Visible;
					viewHolder.tv_ouvert.SetTextColor (Android.Graphics.Color.Green);
					viewHolder.tv_ouvert.Text = "ouvert";
				} else if (!contenu.IsOpen.Value) {
					viewHolder.tv_ouvert.Visibility = ViewStates.Visible;
					viewHolder.tv_ouvert.SetTextColor (Android.Graphics.Color.Red);
					viewHolder.tv_ouvert.Text = "fermé";
				}
			}
				

			return v;
		}

		public override int Count {
			get
			{
				return mListC.Count;
			}
		}

		/// <summary>
		/// Extends Java.Lang.Object so an instance can be stored in View.Tag.
		/// </summary>
		private class ViewHolder:Java.Lang.Object
		{
			public TextView tv_titre { get; set; }
			public ImageView tv_note { get; set; }
			public TextView tv_adresse { get; set; }
			public TextView tv_quartier { get; set; }
			public TextView tv_ouvert { get; set; }
			public ImageView tv_image { get; set; }
			public TextView tv_avis { get; set; }
			public TextView tv_distance { get; set; }
			public ImageView tv_favorite { get; set; }
			public ImageView tv_site { get; set; }
			public ImageView tv_tel { get; set; }
			public ImageView tv_gps { get; set; }

		}
	}
}
