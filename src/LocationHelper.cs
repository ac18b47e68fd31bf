/*
 * Keeps one lazily created instance that wraps the shared geolocator. The constructor starts
 * listening before it subscribes to position changes. Each change stores the position and
 * publishes it as a "lat,lon" string to AppParams.CURRENT_LOCATION. OnPause stops updates and
 * OnStart resumes them.
 */
namespace MivaTec
{
	using System;

	using Android.Content;
	using Android.OS;
	using Geolocator.Plugin;
    using Geolocator.Plugin.Abstractions;

	public class LocationHelper
	{
		private static LocationHelper instance;

		private IGeolocator locator;
		private Position position;

		private LocationHelper()
		{
		    this.locator = CrossGeolocator.Current;
		    this.OnStart();
		    this.locator.PositionChanged += this.OnUpdatePosition;
		}

		public static LocationHelper Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LocationHelper ();
				}
				return instance;
			}
		}

	    public string LocationCoordinates
	    {
	        get
	        {
	            if (this.position == null)
	                return string.Empty;
	            
                // Commas become dots so that a comma decimal separator cannot clash with the comma
                // between the values, so 48,1 and 11,5 give "48.1,11.5".
                return this.position.Latitude.ToString().Replace(',', '.') + "," + this.position.Longitude.ToString().Replace(',', '.');
	        }
	    }

	    private void OnUpdatePosition(object sender, PositionEventArgs e)
	    {
	        this.position = e.Position;
            AppParams.CURRENT_LOCATION = this.LocationCoordinates;
	    }

	    public void OnPause()
		{
            this.locator.StopListening();
        }

		public void OnStart()
		{
            // The guard stops a repeated OnStart from restarting a listener that is already
            // running.
            if (!this.locator.IsListening)
            {
                this.locator.StartListening(10000, 10, false);
            }
		}
	}
}
