// Stand-in for the Google Play services bindings (Android.Gms.Common, Android.Gms.Maps(.Model),
// Android.Gms.Gcm(.Iid), Android.Gms.Analytics), services of the phone: plain. The headless phone has
// Play services; the map of a MapFragment draws nothing but shows its camera and markers; the push
// token is made once per phone and kept in its data folder; analytics records nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Gms.Maps.Model;
using StandIn;

namespace Android.Gms.Common
{
	public class ConnectionResult : Java.Lang.Object
	{
		public const int Success = 0;
	}

	public class GoogleApiAvailability : Java.Lang.Object
	{
		GoogleApiAvailability () { }
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability ();
		/// <summary>
		/// Success is answered for any context, where the real call reports whether Play services
		/// are installed and current on the device.
		/// </summary>
		public int IsGooglePlayServicesAvailable (Context context) { return ConnectionResult.Success; }
	}
}

namespace Android.Gms.Maps.Model
{
	public class LatLng : Java.Lang.Object
	{
		internal readonly double Latitude, Longitude;
		public LatLng (double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
		public override string ToString () { return Latitude.ToString (CultureInfo.InvariantCulture) + "," + Longitude.ToString (CultureInfo.InvariantCulture); }
	}

	public class CameraPosition : Java.Lang.Object
	{
		internal LatLng Target;
		internal float Zoom;

		public static Builder InvokeBuilder () { return new Builder (); }

		public class Builder : Java.Lang.Object
		{
			readonly CameraPosition position = new CameraPosition ();
			public Builder Target (LatLng location) { position.Target = location; return this; }
			public Builder Zoom (float zoom) { position.Zoom = zoom; return this; }
			public CameraPosition Build () { return new CameraPosition { Target = position.Target, Zoom = position.Zoom }; }
		}
	}

	public class MarkerOptions : Java.Lang.Object
	{
		internal LatLng Position;
		internal string Title;
		public MarkerOptions SetPosition (LatLng position) { Position = position; return this; }
		public MarkerOptions SetTitle (string title) { Title = title; return this; }
	}
}

namespace Android.Gms.Maps
{
	public class CameraUpdate : Java.Lang.Object
	{
		internal CameraPosition Position;
	}

	public static class CameraUpdateFactory
	{
		public static CameraUpdate NewCameraPosition (CameraPosition position) { return new CameraUpdate { Position = position }; }
	}

	public class UiSettings : Java.Lang.Object
	{
		public bool ZoomControlsEnabled { get; set; }
	}

	public class GoogleMap : Java.Lang.Object
	{
		public const int MapTypeNormal = 1;
		internal readonly List<MarkerOptions> Markers = new List<MarkerOptions> ();
		internal CameraPosition Camera = new CameraPosition { Target = new LatLng (0, 0) };

		public int MapType { get; set; } = MapTypeNormal;
		public UiSettings UiSettings { get; } = new UiSettings ();

		public void MoveCamera (CameraUpdate update) { Camera = update.Position; }
		/// <summary>
		/// Nothing is returned, where the real AddMarker returns the Marker it placed; the options
		/// are copied, so later changes to them leave the kept marker alone.
		/// </summary>
		public void AddMarker (MarkerOptions options) { Markers.Add (new MarkerOptions { Position = options.Position, Title = options.Title }); }
	}

	/// <summary>The fragment of a layout's &lt;fragment class="com.google.android.gms.maps.MapFragment"&gt;.</summary>
	public class MapFragment : Fragment
	{
		public MapFragment () { }
		public GoogleMap Map { get; } = new GoogleMap ();

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return new GoogleMapView (Activity, Map);
		}
	}

	/// <summary>The map on the phone's screen: its camera and markers.</summary>
	class GoogleMapView : View
	{
		readonly GoogleMap map;
		public GoogleMapView (Context context, GoogleMap map) : base (context) { this.map = map; }

		public override string StandInText ()
		{
			var markers = map.Markers.Select (m => "\"" + m.Title + "\" " + m.Position).ToList ();
			return "centre " + map.Camera.Target + " zoom " + map.Camera.Zoom.ToString (CultureInfo.InvariantCulture) + (markers.Count > 0 ? " markers: " + string.Join ("; ", markers) : "");
		}
	}
}

namespace Android.Gms.Gcm
{
	public static class GoogleCloudMessaging
	{
		public const string InstanceIdScope = "GCM";
	}

	/// <summary>The app's subclass gets the phone's `push` messages, on a worker thread.</summary>
	public class GcmListenerService : Service
	{
		public virtual void OnMessageReceived (string from, Bundle data) { }
	}
}

namespace Android.Gms.Gcm.Iid
{
	public class InstanceID : Java.Lang.Object
	{
		static readonly object gate = new object ();
		InstanceID () { }

		public static InstanceID GetInstance (Context context) { return new InstanceID (); }

		/// <summary>The phone's push token: made once (online) and kept in the phone's data folder.</summary>
		public string GetToken (string authorizedEntity, string scope, Bundle extras)
		{
			var phone = Phone.Current;
			var file = Path.Combine (phone.DataDir, "gcm", "token");
			lock (gate) {
				if (File.Exists (file))
					return File.ReadAllText (file);
				if (!phone.Online)
					throw new IOException ("SERVICE_NOT_AVAILABLE");
				var token = Convert.ToHexString (RandomNumberGenerator.GetBytes (32)).ToLowerInvariant ();
				Directory.CreateDirectory (Path.GetDirectoryName (file));
				File.WriteAllText (file, token);
				return token;
			}
		}
	}
}

namespace Android.Gms.Analytics
{
	public class GoogleAnalytics : Java.Lang.Object
	{
		static readonly GoogleAnalytics instance = new GoogleAnalytics ();
		GoogleAnalytics () { }
		public static GoogleAnalytics GetInstance (Context context) { return instance; }
		public Tracker NewTracker (string trackingId) { return new Tracker (trackingId); }
	}

	public class Tracker : Java.Lang.Object
	{
		internal readonly string TrackingId;
		internal Tracker (string trackingId) { TrackingId = trackingId; }
	}
}
