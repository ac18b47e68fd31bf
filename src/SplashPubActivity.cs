using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Net;
using Square.Picasso;
using Android.Graphics;
using Android.Graphics.Drawables;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Threading;

namespace MivaTec
{
    /// <summary>
    /// Full-screen sponsored image that advances to MainActivity four seconds after the image has
    /// loaded, or after it failed to load.
    /// </summary>
    [Activity(Theme="@android:style/Theme.NoTitleBar", ScreenOrientation=global::Android.Content.PM.ScreenOrientation.Portrait)]			
	public class SplashPubActivity : Activity
	{
		private SplashPub splashPub;
		private LoaderTarget loaderTarget;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			SetContentView (Resource.Layout.Pub);
			string spubJson = Intent.GetStringExtra ("splashPub");
			// The intent must carry a "splashPub" JSON extra; the image URL and the site link both
			// come from it.
			splashPub = JsonConvert.DeserializeObject<SplashPub> (spubJson);
			var layout = FindViewById<RelativeLayout> (Resource.Id.PubLayout);
			layout.Click+=OnPubClick;
			// Picasso holds its targets weakly, so the field keeps this target alive until the
			// image has come.
			loaderTarget = new LoaderTarget (layout, WhenLoaded);
			Display display = WindowManager.DefaultDisplay;

			// load the image from the url
			int width = display.Width;
			int height = display.Height;
			string imgURL = splashPub.Image;
			// The image is resized to the exact display size in pixels, so its aspect ratio is not
			// preserved.
			Picasso.With (this).Load (imgURL).Resize (width, height).Into (loaderTarget);
		}

		private class LoaderTarget : Java.Lang.Object, ITarget { 

			public RelativeLayout layout; 
			Action whenLoaded;

			public LoaderTarget (RelativeLayout lyt,Action whLoaded) {
				this.layout = lyt;
				whenLoaded = whLoaded;
			}

			/// <summary>
			/// Without its image, the ad still moves on to the app.
			/// </summary>
			public void OnBitmapFailed (Android.Graphics.Drawables.Drawable p0)
			{
				whenLoaded ();
			}

			public void OnBitmapLoaded (Android.Graphics.Bitmap p0, Picasso.LoadedFrom p1)
			{
				layout.SetBackgroundDrawable (new BitmapDrawable (p0)); 
				whenLoaded ();
			}

			public void OnPrepareLoad (Android.Graphics.Drawables.Drawable p0)
			{
			}
		}

		private void OnPubClick(object sender,EventArgs e)
		{
			// open browser with link of pub
			string url = splashPub.Site;
			if (!url.StartsWith ("http")) {
				url = "http://" + url;
			}
			// open url
			Android.Net.Uri address = Android.Net.Uri.Parse(url);
			Intent openlink = new Intent(Intent.ActionView);
			openlink.SetData (address);
			// A chooser is always shown, even when a default browser is set.
			Intent shareIntent = Intent.CreateChooser (openlink, "Open with");
			StartActivity (shareIntent);
		}

		public void WhenLoaded() {
			// The delay runs on a worker thread so the UI thread stays free while the image is on
			// screen.
			Task.Run (() => {

				Thread.Sleep (4000);
				// StartActivity and Finish are called from the worker thread rather than through
				// RunOnUiThread.
				this.StartActivity(typeof(MainActivity));

				// finish
				this.Finish();
			});
		}
	}
}
