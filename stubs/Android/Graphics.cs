// Stand-in for Android.Graphics(.Drawables) of Mono.Android: colours, typefaces, and bitmaps that
// are really decoded, scaled and encoded with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public struct Color
	{
		public byte A, R, G, B;
		public Color (int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
		public static Color White { get { return new Color (255, 255, 255); } }
		public static Color Black { get { return new Color (0, 0, 0); } }
		public static Color Gray { get { return new Color (0x88, 0x88, 0x88); } }
		public static Color Red { get { return new Color (255, 0, 0); } }
		public static Color Green { get { return new Color (0, 255, 0); } }
		public static Color DarkGreen { get { return new Color (0, 0x64, 0); } }
		public static Color Transparent { get { return new Color (0, 0, 0, 0); } }
		public static Color ParseColor (string s)
		{
			// Only hex is read, with or without the #. Android's ParseColor also takes colour
			// names such as red, and on bad text it throws IllegalArgumentException, where this
			// throws FormatException.
			uint v = Convert.ToUInt32 (s.TrimStart ('#'), 16);
			return new Color ((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, s.Length > 7 ? (int)(v >> 24) : 255);
		}
		public override string ToString () { return A == 0 ? "transparent" : string.Format ("#{0:X2}{1:X2}{2:X2}", R, G, B); }
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2 }

	/// <summary>No font file is read: the phone draws no text.</summary>
	public class Typeface : Java.Lang.Object
	{
		public static Typeface CreateFromAsset (Android.Content.Res.AssetManager mgr, string path) { return new Typeface (); }
		public static Typeface Default { get { return new Typeface (); } }
	}

	public class Bitmap : Java.Lang.Object
	{
		internal SKBitmap Skia { get; private set; }
		internal Bitmap (SKBitmap b) { Skia = b; }
		public int Width { get { return Skia.Width; } }
		public int Height { get { return Skia.Height; } }

		public bool Compress (CompressFormat format, int quality, Stream stream)
		{
			using (var data = Skia.Encode (format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality))
				data.SaveTo (stream);
			return true;
		}

		public static Bitmap CreateScaledBitmap (Bitmap src, int width, int height, bool filter)
		{
			// filter is ignored, so scaling is always linear; Android filters only when it is
			// true.
			return new Bitmap (src.Skia.Resize (new SKImageInfo (width, height), new SKSamplingOptions (SKFilterMode.Linear)));
		}

		public void Recycle () { }
		public override string ToString () { return "bitmap " + Width + "x" + Height; }

		public enum CompressFormat { Jpeg, Png }
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds;
			public int InSampleSize = 1;
			public int OutWidth, OutHeight;
		}

		public static Bitmap DecodeFile (string path) { return DecodeFile (path, null); }
		public static Bitmap DecodeFile (string path, Options opts) { return File.Exists (path) ? Decode (File.ReadAllBytes (path), opts) : null; }
		public static Bitmap DecodeByteArray (byte [] data, int offset, int length) { return Decode (data [offset..(offset + length)], null); }
		public static Bitmap DecodeStream (Stream s) { var m = new MemoryStream (); s.CopyTo (m); return Decode (m.ToArray (), null); }

		static Bitmap Decode (byte [] data, Options opts)
		{
			using (var codec = SKCodec.Create (new MemoryStream (data))) {
				if (codec == null)
					return null;
				if (opts != null) {
					opts.OutWidth = codec.Info.Width;
					opts.OutHeight = codec.Info.Height;
					if (opts.InJustDecodeBounds)
						return null;
				}
				var bm = SKBitmap.Decode (codec);
				// Any sample size divides as it is, so 3 turns 900x600 into 300x200. Android
				// rounds it down to a power of two, giving 450x300, and sets OutWidth and
				// OutHeight to the scaled size, which stay unscaled here.
				int sample = Math.Max (1, opts?.InSampleSize ?? 1);
				if (sample > 1)
					bm = bm.Resize (new SKImageInfo (Math.Max (1, bm.Width / sample), Math.Max (1, bm.Height / sample)), new SKSamplingOptions (SKFilterMode.Linear));
				return new Bitmap (bm);
			}
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public int Alpha { get; set; } = 255;
		public void SetAlpha (int alpha) { Alpha = alpha; }
		public virtual int IntrinsicWidth { get { return -1; } }
		public virtual int IntrinsicHeight { get { return -1; } }
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable (Color c) { Color = c; }
		public Color Color { get; private set; }
		public override string ToString () { return Color.ToString (); }
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable (Bitmap b) { Bitmap = b; }
		public BitmapDrawable (Android.Content.Res.Resources res, Bitmap b) { Bitmap = b; }
		public Bitmap Bitmap { get; private set; }
		public override int IntrinsicWidth { get { return Bitmap.Width; } }
		public override int IntrinsicHeight { get { return Bitmap.Height; } }
		public override string ToString () { return Bitmap?.ToString (); }
	}

	/// <summary>A drawable resource of the app, known by its name.</summary>
	public class ResourceDrawable : Drawable
	{
		public ResourceDrawable (string name) { Name = name; }
		public string Name { get; private set; }
		public override string ToString () { return Name; }
	}

	/// <summary>An animation-list resource: its frames, and whether it runs.</summary>
	public class AnimationDrawable : ResourceDrawable
	{
		public AnimationDrawable (string name, string [] frames) : base (name) { Frames = frames; }
		public string [] Frames { get; private set; }
		public bool IsRunning { get; private set; }
		public void Start () { IsRunning = true; }
		public void Stop () { IsRunning = false; }
	}
}
