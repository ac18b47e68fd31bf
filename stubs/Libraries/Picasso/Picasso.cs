// Stand-in for Square's Picasso (Xamarin binding, namespace Square.Picasso): With(context).Load(url or
// drawable id).Resize(w, h).CenterCrop().Into(ImageView or ITarget). A URL is really downloaded
// (HttpClient, through the process's proxy settings), decoded, cropped and resized; the ImageView or
// the target gets it on the phone's UI thread. Downloads are kept in memory by URL. Drawables are ids
// only on the phone: an ImageView gets the resource, a target a blank bitmap of the Resize size.
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using SkiaSharp;
using StandIn;

namespace Square.Picasso
{
	public interface ITarget
	{
		void OnBitmapLoaded (Bitmap bitmap, Picasso.LoadedFrom from);
		void OnBitmapFailed (Drawable errorDrawable);
		void OnPrepareLoad (Drawable placeHolderDrawable);
	}

	public class Picasso : Java.Lang.Object
	{
		static readonly Picasso instance = new Picasso ();
		internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds (30) };
		internal static readonly ConcurrentDictionary<string, byte []> Memory = new ConcurrentDictionary<string, byte []> ();

		Picasso () { }

		public static Picasso With (Context context) { return instance; }
		public RequestCreator Load (string path) { return new RequestCreator (path, 0); }
		public RequestCreator Load (int resourceId) { return new RequestCreator (null, resourceId); }

		public enum LoadedFrom { Memory, Disk, Network }
	}

	public class RequestCreator : Java.Lang.Object
	{
		static readonly ConditionalWeakTable<ImageView, RequestCreator> latest = new ConditionalWeakTable<ImageView, RequestCreator> ();
		readonly string url;
		readonly int resourceId;
		int width, height;
		bool centerCrop;

		internal RequestCreator (string url, int resourceId) { this.url = url; this.resourceId = resourceId; }

		public RequestCreator Resize (int targetWidth, int targetHeight) { width = targetWidth; height = targetHeight; return this; }
		public RequestCreator CenterCrop () { centerCrop = true; return this; }

		public void Into (ImageView view)
		{
			var phone = Phone.Current;
			latest.AddOrUpdate (view, this);
			if (resourceId != 0) {
				phone.Ui.Run (() => view.SetImageResource (resourceId));
				return;
			}
			Fetch (phone, (bm, from) => { if (latest.TryGetValue (view, out var r) && r == this && bm != null) view.SetImageBitmap (bm); });
		}

		public void Into (ITarget target)
		{
			var phone = Phone.Current;
			target.OnPrepareLoad (null);
			if (resourceId != 0) {
				phone.Ui.Post (() => {
					if (width > 0 && height > 0)
						target.OnBitmapLoaded (Blank (width, height), Picasso.LoadedFrom.Disk);
					else
						target.OnBitmapFailed (null);
				});
				return;
			}
			Fetch (phone, (bm, from) => { if (bm != null) target.OnBitmapLoaded (bm, from); else target.OnBitmapFailed (null); });
		}

		/// <summary>Downloads (or takes from memory), decodes and sizes on a worker; then calls done on the UI thread, with null on failure.</summary>
		void Fetch (Phone phone, Action<Bitmap, Picasso.LoadedFrom> done)
		{
			Task.Run (async () => {
				Bitmap bm = null;
				var from = Picasso.LoadedFrom.Memory;
				try {
					if (!Picasso.Memory.TryGetValue (url ?? "", out var data)) {
						from = Picasso.LoadedFrom.Network;
						if (!phone.Online || !Uri.TryCreate (url, UriKind.Absolute, out var uri))
							throw new InvalidOperationException ("Cannot load " + url);
						data = Picasso.Memory [url] = await Picasso.Http.GetByteArrayAsync (uri);
					}
					bm = Decode (data);
				} catch (Exception e) {
					Console.Error.WriteLine ("Picasso: " + url + ": " + e.Message);
				}
				phone.Ui.Post (() => done (bm, from));
			});
		}

		Bitmap Decode (byte [] data)
		{
			if (centerCrop && width > 0 && height > 0)
				data = Crop (data, width, height);
			var bm = BitmapFactory.DecodeByteArray (data, 0, data.Length);
			return bm != null && width > 0 && height > 0 ? Bitmap.CreateScaledBitmap (bm, width, height, true) : bm;
		}

		/// <summary>The centred part of the image with the ratio w:h (what CenterCrop keeps), encoded again.</summary>
		static byte [] Crop (byte [] data, int w, int h)
		{
			using (var image = SKImage.FromEncodedData (data)) {
				if (image == null)
					return data;
				int cw = image.Width, ch = (int)Math.Round ((double)image.Width * h / w);
				if (ch > image.Height) {
					ch = image.Height;
					cw = (int)Math.Round ((double)image.Height * w / h);
				}
				using (var part = image.Subset (SKRectI.Create ((image.Width - cw) / 2, (image.Height - ch) / 2, Math.Max (1, cw), Math.Max (1, ch))))
				using (var png = part.Encode (SKEncodedImageFormat.Png, 100))
					return png.ToArray ();
			}
		}

		static Bitmap Blank (int w, int h)
		{
			using (var sk = new SKBitmap (w, h)) {
				sk.Erase (SKColors.White);
				using (var image = SKImage.FromBitmap (sk))
				using (var png = image.Encode (SKEncodedImageFormat.Png, 100)) {
					var bytes = png.ToArray ();
					return BitmapFactory.DecodeByteArray (bytes, 0, bytes.Length);
				}
			}
		}
	}
}
