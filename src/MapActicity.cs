/*
 * Opens a map centred on one place given through the intent, with a marker titled by the place
 * name. OnCreate parses the coordinates and passes them to FillMap, which sets the camera and adds
 * the marker.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using System.Globalization;

namespace MivaTec
{
	[Activity (Label = "MivaTec", Theme = "@android:style/Theme.NoTitleBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class MapActicity : Activity
	{
		MapFragment map;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.MapPage);

			Intent myIntent = Intent;

			// Coordinates arrive as strings and are parsed with the invariant culture, so "48.85"
			// reads with a dot as the decimal separator whatever the device locale.
			double latitude = double.Parse(myIntent.GetStringExtra("latitude"), CultureInfo.InvariantCulture);
			double longitude = double.Parse(myIntent.GetStringExtra("longitude"), CultureInfo.InvariantCulture);
			string titre = myIntent.GetStringExtra ("titre");

			FillMap (latitude, longitude,titre);
		}

		void FillMap(double latitude, double longitude, string titre){
			map = (MapFragment)FragmentManager.FindFragmentById (Resource.Id.map);
			GoogleMap googleMap = map.Map;
			map.View.Visibility = ViewStates.Visible;

			// If the fragment has no map object, the fragment is still made visible, but no camera
			// move or marker is applied.
			if (googleMap != null) {

				LatLng position = new LatLng (latitude, longitude);
				CameraPosition.Builder builder = CameraPosition.InvokeBuilder ();
				builder.Target (position);
				// Zoom 15 is only the starting view; the zoom controls enabled below let the user
				// change it.
				builder.Zoom (15);
				CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition (builder.Build ());

				// setting map type
				googleMap.MapType = GoogleMap.MapTypeNormal;
				googleMap.MoveCamera (cameraUpdate);

				MarkerOptions marker = new MarkerOptions();
				marker.SetPosition(new LatLng(latitude, longitude));
				marker.SetTitle(titre);
				googleMap.AddMarker(marker);

				googleMap.UiSettings.ZoomControlsEnabled = true;
			}
		}
	}
}
