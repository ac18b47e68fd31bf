// Stand-in for Koush's UrlImageViewHelper (Xamarin binding, namespace Koush): SetUrlDrawable(imageView,
// url), also as an ImageView extension. The URL is really downloaded (HttpClient, through the
// process's proxy settings) and decoded on a worker, and set on the phone's UI thread; downloads are
// kept in memory by URL, and a view shows the last URL it was given.
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Widget;
using StandIn;

namespace Koush
{
	public static class UrlImageViewHelper
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds (30) };
		static readonly ConcurrentDictionary<string, byte []> memory = new ConcurrentDictionary<string, byte []> ();
		static readonly ConditionalWeakTable<ImageView, string> latest = new ConditionalWeakTable<ImageView, string> ();

		public static void SetUrlDrawable (this ImageView imageView, string url)
		{
			var phone = Phone.Current;
			latest.AddOrUpdate (imageView, url);
			Task.Run (async () => {
				Bitmap bm = null;
				try {
					if (!memory.TryGetValue (url ?? "", out var data)) {
						if (!phone.Online || !Uri.TryCreate (url, UriKind.Absolute, out var uri))
							throw new InvalidOperationException ("Cannot load " + url);
						data = memory [url] = await http.GetByteArrayAsync (uri);
					}
					bm = BitmapFactory.DecodeByteArray (data, 0, data.Length);
				} catch (Exception e) {
					Console.Error.WriteLine ("UrlImageViewHelper: " + url + ": " + e.Message);
				}
				phone.Ui.Post (() => {
					if (bm != null && latest.TryGetValue (imageView, out var last) && last == url)
						imageView.SetImageBitmap (bm);
				});
			});
		}
	}
}
