/*
 * Reads a JSON list of places from the "contenus" extra and opens an osmdroid map at zoom 15. It
 * adds a marker with an opened info window for each place that has coordinates, and centres on the
 * first of them. Any failure, such as a missing extra or a malformed Gps value, is shown in an
 * alert and keeps the markers already added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Android.App;
using Android.OS;

using Newtonsoft.Json;

using Org.Osmdroid.Api;
using Org.Osmdroid.Bonuspack.Overlays;
using Org.Osmdroid.Tileprovider.Tilesource;
using Org.Osmdroid.Util;
using Org.Osmdroid.Views;

namespace MivaTec
{
	/// <summary>
	/// A map with a marker (its title) for each place of the "contenus" JSON list that has Gps
	/// "lat,lon", centred on the first one.
	/// </summary>
	[Activity (Label = "MivaTec", Theme = "@android:style/Theme.NoTitleBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class OSMActivity : Activity
	{
		MapView mapView;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.OSMActivityLayout);

			try {
				List<Contenu> contenus = JsonConvert.DeserializeObject<List<Contenu>> (Intent.GetStringExtra ("contenus"));

				mapView = FindViewById<MapView> (Resource.Id.osm_map);
				mapView.SetTileSource (TileSourceFactory.DefaultTileSource);
				mapView.SetBuiltInZoomControls (true);
				IMapController mapController = mapView.Controller;
				mapController.SetZoom (15);

				GeoPoint center = null;
				foreach (Contenu contenu in contenus.Where (c => !string.IsNullOrEmpty (c.Gps))) {
					// Gps "1.5,2.5" gives latitude 1.5 and longitude 2.5. The invariant culture
					// keeps the dot as the decimal separator whatever the device's locale, and a
					// value without a comma throws, which is caught below.
					string[] latLon = contenu.Gps.Split (',');
					GeoPoint point = new GeoPoint (double.Parse (latLon [0], CultureInfo.InvariantCulture), double.Parse (latLon [1], CultureInfo.InvariantCulture));

					Marker marker = new Marker (mapView);
					marker.SetIcon (Resources.GetDrawable (Resource.Drawable.markeryellow));
					marker.Position = point;
					marker.SetAnchor (Marker.AnchorCenter, Marker.AnchorBottom);
					marker.Title = contenu.Titre;
					marker.SetInfoWindow (new MarkerInfoWindow (Resource.Layout.OSMLocationChooserInfoWindow, mapView));
					marker.ShowInfoWindow ();
					mapView.Overlays.Add (marker);

					// Only the first point sets the centre. If no place has coordinates, the map
					// keeps its default centre.
					if (center == null) {
						center = point;
						mapController.SetCenter (center);
					}
				}
			} catch (Exception e) {
				string msg = Utils.HandleExceptionMessage (e);
				new AlertDialog.Builder (this).SetMessage (msg).Show ();
			}
		}
	}
}
