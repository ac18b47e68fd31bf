// Stand-in for the app's web API: its image folder. Photos the app uploaded are served as sent;
// any other name gets placeholder art, a plain 400 x 300 (landscape) JPEG drawn here, one tint a name.
using System.Collections.Concurrent;
using SkiaSharp;

namespace ApiServer
{
	public static class Images
	{
		static readonly ConcurrentDictionary<string, byte[]> made = new ConcurrentDictionary<string, byte[]> ();

		public static byte[] Placeholder (string name)
		{
			return made.GetOrAdd (name ?? string.Empty, n => {
				uint h = 2166136261;
				foreach (char c in n)
					h = (h ^ c) * 16777619;
				using (var bitmap = new SKBitmap (400, 300))
				using (var canvas = new SKCanvas (bitmap)) {
					canvas.Clear (new SKColor ((byte)(160 + h % 80), (byte)(160 + (h >> 8) % 80), (byte)(160 + (h >> 16) % 80)));
					canvas.Flush ();
					using (var image = SKImage.FromBitmap (bitmap))
					using (var jpeg = image.Encode (SKEncodedImageFormat.Jpeg, 80))
						return jpeg.ToArray ();
				}
			});
		}
	}
}
