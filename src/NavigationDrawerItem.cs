/*
 * Holds one navigation drawer entry: its label, an image resource id, and whether it is drawn as a
 * separator instead of a normal item.
 */
using Android.Widget;
using Android.Views;
using Android.App;
using Android.Util;

namespace MivaTec {
	public class NavigationDrawerItem {
		public string ItemName { get; set; }
		public int ImageResourceId { get; set; }
		public bool IsSeparator { get; set; }

		public NavigationDrawerItem(string itemName, int imageResourceId, bool isSep) {
			this.ItemName = itemName;
			this.ImageResourceId = imageResourceId;
			this.IsSeparator = isSep;
		}
	}
}
