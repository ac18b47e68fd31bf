/*
 * Map screen for picking one location. OnCreate reads the start coordinates and a title from the
 * intent, sets up an osmdroid map with zoom controls and a tap-event overlay, and centers it on a
 * fixed point. It also marks the given location when both coordinates are nonzero. Each confirmed
 * tap replaces the marker and the stored location. The save button writes that location to the
 * "new_gps_value" setting as "lat,lon" and leaves the screen.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Org.Osmdroid.Tileprovider.Tilesource;
using Org.Osmdroid.Views.Overlay;
using Org.Osmdroid.Bonuspack.Overlays;
using Org.Osmdroid.Util;
using Org.Osmdroid.Api;
using Org.Osmdroid.Views;
using Android.Content;
using System.Diagnostics;
using Android.Net;
using System.Globalization;

namespace MivaTec
{
	[Activity(Label="MivaTec",Theme = "@android:style/Theme.NoTitleBar",ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait)]
	public class OSMLocationChooser : Android.App.Activity,IMapEventsReceiver
	{
		private IMapController _mapController;
		private MapView _mapView;
		private Button save;
		private String titre;

		private List<OverlayItem> overlayItemArray;
		private GeoPoint location;
		private Marker startMarker;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);


			SetContentView (Resource.Layout.OSMLocationChooser);


			var intent = Intent;

			// Both extras must be present and use a dot decimal separator, such as "6.5", because
			// parsing runs before the try block.
			var latitude = double.Parse (intent.GetStringExtra ("latitude"), CultureInfo.InvariantCulture );

			var longitude = double.Parse (intent.GetStringExtra ("longitude"), CultureInfo.InvariantCulture);


			titre = intent.GetStringExtra ("titre");


			try{

				overlayItemArray = new List<OverlayItem> ();

				save = FindViewById<Button>(Resource.Id.osm_activity_save_location);

				save.Click += OnSaveClick;

				_mapView = FindViewById<MapView> (Resource.Id.map);


				_mapView.SetTileSource (TileSourceFactory.DefaultTileSource);

				_mapView.SetBuiltInZoomControls (true);

				// Routes map taps to this activity's IMapEventsReceiver methods below.
				var overlay = new MapEventsOverlay (this, this);

				this._mapView.Overlays.Add (overlay);

				this._mapController = _mapView.Controller;

				this._mapController.SetZoom (15);

				// Fixed fallback center, which is replaced below when a location was passed in.
				var centerMap = new GeoPoint(6.1391,1.2205);

				this._mapController.SetCenter (centerMap);


				// A zero latitude or longitude counts as no location: for example, 0 and 5 show no
				// marker and leave location null.
				if (latitude != 0 && longitude != 0) {

					this.location = new GeoPoint (latitude, longitude);

					startMarker = new Marker (_mapView);
					startMarker.SetIcon (this.Resources.GetDrawable (Resource.Drawable.markeryellow));
					startMarker.Position = location;
					startMarker.SetAnchor(Marker.AnchorCenter, Marker.AnchorBottom);
					startMarker.Title = titre;
					startMarker.SetInfoWindow (new MarkerInfoWindow (Resource.Layout.OSMLocationChooserInfoWindow, _mapView));
					startMarker.ShowInfoWindow ();


					this._mapView.Overlays.Add (startMarker);

					this._mapController.SetCenter (location);



				}

				new AlertDialog.Builder (this).SetMessage ("Clique sur la carte pour définir la localisation et valide avec le bouton en haut à droite. Tu peux zoomer avec les boutons en bas et déplacer la carte").Show ();

			}catch(Exception e){

				string msg = Utils.HandleExceptionMessage( e );
				new AlertDialog.Builder (this).SetMessage (msg).Show ();
			}

		}



		void OnSaveClick (object sender, EventArgs e)
		{
			// Nothing is saved until a tap or a nonzero start location has set location.
			if (location == null) {
				Toast.MakeText (this, "Tu n'as pas indiqué de localisation", ToastLength.Long).Show ();
				return;
			}



			// ToString follows the current culture, so commas are turned into dots: 6,5 and 1,25
			// become "6.5,1.25".
			Utils.SaveSetting ("new_gps_value", location.Latitude.ToString().Replace(',', '.') + "," + location.Longitude.ToString().Replace(',', '.'));

			// After saving, leaves the screen the same way the back button does.
			OnBackPressed ();
		}

		#region IMapEventsReceiver implementation

		/// <summary>
		/// Returning false leaves long presses unhandled.
		/// </summary>
		public bool LongPressHelper (GeoPoint p0)
		{
			//ignore

			return false;
		}

		public bool SingleTapConfirmedHelper (GeoPoint p0)
		{
			this.location = p0;

			// Closes every open info window and drops the previous marker so only one marker stays
			// on the map.
			if (_mapView.Overlays.Contains (startMarker)) {
				InfoWindow.CloseAllInfoWindowsOn (_mapView);
				_mapView.Overlays.Remove (startMarker);
			}

			startMarker = new Marker (_mapView);
			startMarker.SetIcon (this.Resources.GetDrawable (Resource.Drawable.markeryellowshadow));
			startMarker.Position = p0;
			startMarker.SetAnchor(Marker.AnchorCenter, Marker.AnchorBottom);
			startMarker.Title = titre;
			startMarker.SetInfoWindow (new MarkerInfoWindow(Resource.Layout.OSMLocationChooserInfoWindow,_mapView));
			startMarker.ShowInfoWindow ();

			_mapView.Overlays.Add (startMarker);



			// True marks the tap as handled.
			return true; 
		}

		#endregion



	}





}
