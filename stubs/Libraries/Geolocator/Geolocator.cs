// Stand-in for the Geolocator plugin (Geolocator.Plugin, Geolocator.Plugin.Abstractions): the device's
// position is what the phone's `location LAT LON` command sets. While listening, each one raises
// PositionChanged on the phone's UI thread, where Android delivers location updates.
using System;
using Geolocator.Plugin.Abstractions;
using StandIn;

namespace Geolocator.Plugin.Abstractions
{
	public class Position
	{
		public Position (double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
	}

	public class PositionEventArgs : EventArgs
	{
		public PositionEventArgs (Position position) { Position = position; }
		public Position Position { get; private set; }
	}

	public interface IGeolocator
	{
		event EventHandler<PositionEventArgs> PositionChanged;
		bool IsListening { get; }
		void StartListening (int minTime, double minDistance, bool includeHeading);
		void StopListening ();
	}
}

namespace Geolocator.Plugin
{
	public static class CrossGeolocator
	{
		public static IGeolocator Current { get; } = new PhoneGeolocator ();
	}

	class PhoneGeolocator : IGeolocator
	{
		Phone listeningTo;

		public event EventHandler<PositionEventArgs> PositionChanged;

		/// <summary>Listening on the running phone (a phone that was closed since tells nothing).</summary>
		public bool IsListening { get { lock (this) return listeningTo != null && listeningTo == Running; } }

		static Phone Running { get { try { return Phone.Current; } catch (InvalidOperationException) { return null; } } }

		public void StartListening (int minTime, double minDistance, bool includeHeading)
		{
			lock (this) {
				if (listeningTo != null)
					listeningTo.LocationChanged -= OnLocation;
				listeningTo = Phone.Current;
				listeningTo.LocationChanged += OnLocation;
			}
		}

		public void StopListening ()
		{
			lock (this) {
				if (listeningTo != null)
					listeningTo.LocationChanged -= OnLocation;
				listeningTo = null;
			}
		}

		void OnLocation (double latitude, double longitude)
		{
			var position = new Position (latitude, longitude);
			Phone.Current.Ui.Post (() => PositionChanged?.Invoke (this, new PositionEventArgs (position)));
		}
	}
}
