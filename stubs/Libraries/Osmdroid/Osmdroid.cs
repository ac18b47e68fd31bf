// Stand-in for osmdroid and osmbonuspack (Xamarin bindings: Org.Osmdroid.Views, .Views.Overlay, .Api,
// .Util, .Tileprovider.Tilesource, .Bonuspack.Overlays), a map renderer: plain. The MapView draws no
// tiles; it keeps its tile source, zoom, centre and overlays, shows its centre and markers on the
// phone's screen, takes the phone's `maptap LAT LON` to its MapEventsOverlay receivers, and holds the
// open info windows (the marker's bubble layout with its title) as its children.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Org.Osmdroid.Api;
using Org.Osmdroid.Bonuspack.Overlays;
using Org.Osmdroid.Tileprovider.Tilesource;
using Org.Osmdroid.Util;
using StandIn;

namespace Org.Osmdroid.Util
{
	public class GeoPoint : Java.Lang.Object
	{
		public GeoPoint (double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
		public override string ToString () { return Latitude.ToString (CultureInfo.InvariantCulture) + "," + Longitude.ToString (CultureInfo.InvariantCulture); }
	}
}

namespace Org.Osmdroid.Api
{
	public interface IMapController
	{
		void SetZoom (int zoomLevel);
		void SetCenter (GeoPoint point);
	}
}

namespace Org.Osmdroid.Tileprovider.Tilesource
{
	public interface ITileSource
	{
		string Name ();
	}

	public static class TileSourceFactory
	{
		class TileSource : Java.Lang.Object, ITileSource
		{
			readonly string name;
			public TileSource (string n) { name = n; }
			public string Name () { return name; }
		}

		public static ITileSource DefaultTileSource { get; } = new TileSource ("Mapnik");
	}
}

namespace Org.Osmdroid.Views.Overlay
{
	public abstract class Overlay : Java.Lang.Object { }

	public class OverlayItem : Java.Lang.Object { }
}

namespace Org.Osmdroid.Views
{
	public class MapView : ViewGroup, IMapTap
	{
		internal readonly List<InfoWindow> openWindows = new List<InfoWindow> ();
		GeoPoint centre = new GeoPoint (0, 0);
		internal int Zoom { get; private set; }

		public MapView (Context context) : base (context) { Controller = new MapController (this); }

		public IList<Overlay.Overlay> Overlays { get; } = new List<Overlay.Overlay> ();
		public IMapController Controller { get; private set; }
		internal ITileSource TileSource { get; private set; }
		internal bool ZoomControls { get; private set; }

		public void SetTileSource (ITileSource source) { TileSource = source; }
		public void SetBuiltInZoomControls (bool on) { ZoomControls = on; }

		/// <summary>A tap on the map there: the event overlays' receivers get it, the top one first, until one takes it.</summary>
		public void Tap (double latitude, double longitude)
		{
			foreach (var events in Overlays.OfType<MapEventsOverlay> ().Reverse ().ToList ())
				if (events.Receiver.SingleTapConfirmedHelper (new GeoPoint (latitude, longitude)))
					return;
		}

		public override string StandInText ()
		{
			var markers = Overlays.OfType<Marker> ().Select (m => "\"" + m.Title + "\" " + m.Position).ToList ();
			return "centre " + centre + (markers.Count > 0 ? " markers: " + string.Join ("; ", markers) : "");
		}

		class MapController : Java.Lang.Object, IMapController
		{
			readonly MapView map;
			public MapController (MapView m) { map = m; }
			/// <summary>
			/// The level is kept as given, where osmdroid clamps it between the map's minimum and
			/// maximum zoom.
			/// </summary>
			public void SetZoom (int zoomLevel) { map.Zoom = zoomLevel; }
			public void SetCenter (GeoPoint point) { map.centre = point; }
		}
	}
}

namespace Org.Osmdroid.Bonuspack.Overlays
{
	using Org.Osmdroid.Views;

	public interface IMapEventsReceiver
	{
		bool SingleTapConfirmedHelper (GeoPoint p);
		bool LongPressHelper (GeoPoint p);
	}

	public class MapEventsOverlay : Org.Osmdroid.Views.Overlay.Overlay
	{
		public MapEventsOverlay (Context context, IMapEventsReceiver receiver) { Receiver = receiver; }
		internal IMapEventsReceiver Receiver { get; private set; }
	}

	public class Marker : Org.Osmdroid.Views.Overlay.Overlay
	{
		public const float AnchorCenter = 0.5f, AnchorBottom = 1.0f;
		readonly MapView map;
		MarkerInfoWindow infoWindow;

		public Marker (MapView mapView) { map = mapView; }

		public GeoPoint Position { get; set; }
		public string Title { get; set; }
		internal Drawable Icon { get; private set; }
		internal float AnchorU { get; private set; }
		internal float AnchorV { get; private set; }

		public void SetIcon (Drawable icon) { Icon = icon; }
		public void SetAnchor (float anchorU, float anchorV) { AnchorU = anchorU; AnchorV = anchorV; }
		public void SetInfoWindow (MarkerInfoWindow window) { infoWindow = window; }
		/// <summary>
		/// Without SetInfoWindow no bubble opens, where bonuspack gives each Marker a default info
		/// window.
		/// </summary>
		public void ShowInfoWindow () { infoWindow?.Open (this); }
	}

	/// <summary>A bubble on the map: its layout, inflated once, is a child of the map while open.</summary>
	public abstract class InfoWindow : Java.Lang.Object
	{
		readonly int layoutResId;
		readonly MapView map;
		View view;

		protected InfoWindow (int layoutResId, MapView mapView) { this.layoutResId = layoutResId; map = mapView; }

		internal void Open (Marker marker)
		{
			view = view ?? LayoutInflater.From (map.Context).Inflate (layoutResId, null, false);
			// Only the title is filled in, falling back to the first TextView when no view has the
			// bubble_title id, where bonuspack's MarkerInfoWindow also fills the description,
			// subdescription and image.
			var title = Find (view, v => v is TextView && Phone.Current.R.Name ("Id", v.Id) == "bubble_title") ?? Find (view, v => v is TextView);
			if (title != null)
				((TextView)title).Text = marker.Title;
			// The view is added as a plain child, not laid out at the marker's position on the map
			// as osmdroid's InfoWindow does.
			if (view.Parent == null)
				map.AddView (view);
			if (!map.openWindows.Contains (this))
				map.openWindows.Add (this);
		}

		internal void Close ()
		{
			if (view != null)
				map.RemoveView (view);
			map.openWindows.Remove (this);
		}

		public static void CloseAllInfoWindowsOn (MapView mapView)
		{
			foreach (var w in mapView.openWindows.ToList ())
				w.Close ();
		}

		static View Find (View v, System.Func<View, bool> match)
		{
			if (match (v))
				return v;
			for (int i = 0; v is ViewGroup g && i < g.ChildCount; i++) {
				var f = Find (g.GetChildAt (i), match);
				if (f != null)
					return f;
			}
			return null;
		}
	}

	public class MarkerInfoWindow : InfoWindow
	{
		public MarkerInfoWindow (int layoutResId, MapView mapView) : base (layoutResId, mapView) { }
	}
}
