/*
 * Draws the navigation drawer rows: each NavigationDrawerItem shows its name and icon, and its
 * separator view is shown only when the item is flagged as a separator. The views of a newly
 * inflated row are kept in a DrawerItemHolder so that recycled rows skip the lookups.
 */
using System.Collections.Generic;

using Android.Widget;
using Android.Views;
using Android.App;
using Android.Content;

namespace MivaTec
{
	public class NavigationDrawerAdapter : ArrayAdapter<NavigationDrawerItem>
	{
		Context context;
		IList<NavigationDrawerItem> drawerItemList;
		int layoutResourceId;

		public NavigationDrawerAdapter (Context context, int textViewResourceId, IList<NavigationDrawerItem> objects)
			: base (context, textViewResourceId, objects)
		{

			this.context = context;
			drawerItemList = objects;
			this.layoutResourceId = textViewResourceId;

		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var view = convertView;
			DrawerItemHolder drawerHolder;

			if (view == null) {
				var inflater = LayoutInflater.From (context);
				view = inflater.Inflate (layoutResourceId, parent, false);

				drawerHolder = new DrawerItemHolder ();

				drawerHolder.ItemName = (TextView)view.FindViewById (Resource.Id.drawer_list_item);
				drawerHolder.Icon = (ImageView)view.FindViewById (Resource.Id.drawer_list_icon);
				drawerHolder.Separator = view.FindViewById(Resource.Id.separator);

				// The holder is stored with the layout's id as the tag key; Android requires such
				// keys to be resource ids, and the read-back below uses the same key.
				view.SetTag (layoutResourceId, drawerHolder);
			} else {
				drawerHolder = (DrawerItemHolder)view.GetTag (layoutResourceId);
			}

			var dItem = this.drawerItemList[position];
			drawerHolder.ItemName.SetText (dItem.ItemName, TextView.BufferType.Normal);
			drawerHolder.Icon.SetImageResource (dItem.ImageResourceId);

			// Visibility is set in both branches because a recycled row may come from a separator
			// item.
			if (dItem.IsSeparator) {
				drawerHolder.Separator.Visibility = ViewStates.Visible;
			} else {
				drawerHolder.Separator.Visibility = ViewStates.Gone;
			}

			return view;
		}

		public class DrawerItemHolder : Java.Lang.Object
		{
			public TextView ItemName { get; set; }
			public ImageView Icon { get; set; }
			public View Separator { get; set; }
		}

	}
}
