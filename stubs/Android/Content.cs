// Stand-in for Android.Content(.PM, .Res), Android.OS, Android.Net, Android.Telephony,
// Android.Provider, Android.Database, Android.Text and Android.Preferences of Mono.Android:
// contexts, intents and extras, settings stored in a file of the phone's data folder, the package
// read from the app's manifest, connectivity, an in-memory calendar provider.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Android.App;
using Android.Views;
using Android.OS;
using StandIn;

namespace Android.Content
{
	public enum FileCreationMode { Private = 0 }

	public class Context : Java.Lang.Object
	{
		public const string ConnectivityService = "connectivity", TelephonyService = "phone", InputMethodService = "input_method",
			NotificationService = "notification", WindowService = "window", LayoutInflaterService = "layout_inflater";

		public virtual Context ApplicationContext { get { return Application.Context; } }
		public string PackageName { get { return Phone.Current.Package; } }
		public PM.PackageManager PackageManager { get { return new PM.PackageManager (); } }
		public Res.Resources Resources { get { return new Res.Resources (); } }
		public Res.AssetManager Assets { get { return new Res.AssetManager (); } }
		public ContentResolver ContentResolver { get { return Phone.Current.Resolver; } }
		public Java.IO.File FilesDir { get { return new Java.IO.File (Phone.Current.DataDir); } }

		public ISharedPreferences GetSharedPreferences (string name, FileCreationMode mode) { return Phone.Current.Preferences (name); }

		public virtual Java.Lang.Object GetSystemService (string name)
		{
			switch (name) {
			case ConnectivityService: return new Android.Net.ConnectivityManager ();
			case TelephonyService: return new Android.Telephony.TelephonyManager ();
			case InputMethodService: return new Android.Views.InputMethods.InputMethodManager ();
			case NotificationService: return new NotificationManager ();
			}
			// This stub gives null for WindowService and LayoutInflaterService, though their names
			// are defined; Android returns the window manager and layout inflater for them.
			return null;
		}

		public virtual void StartActivity (Intent intent) { Phone.Current.StartActivity (this, intent, -1); }
		public void StartActivity (Type activity) { StartActivity (new Intent (this, activity)); }
		/// <summary>
		/// Always gives null in this stub; Android returns the name of the started service.
		/// </summary>
		public ComponentName StartService (Intent service) { Phone.Current.StartService (this, service); return null; }
		public void SendBroadcast (Intent intent) { Phone.Current.Outside ("broadcast", intent); }
	}

	public class ContextWrapper : Context { }

	public class ComponentName : Java.Lang.Object { }

	public class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException (string message) : base (message) { }
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW", ActionSend = "android.intent.action.SEND",
			ActionCall = "android.intent.action.CALL", ActionPick = "android.intent.action.PICK", ActionInsert = "android.intent.action.INSERT",
			ActionChooser = "android.intent.action.CHOOSER", ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE",
			ExtraText = "android.intent.extra.TEXT", ExtraSubject = "android.intent.extra.SUBJECT", ExtraEmail = "android.intent.extra.EMAIL",
			ExtraIntent = "android.intent.extra.INTENT", ExtraTitle = "android.intent.extra.TITLE";

		public Intent () { Extras = new Bundle (); }
		public Intent (string action) : this () { Action = action; }
		public Intent (string action, Android.Net.Uri uri) : this (action) { Data = uri; }
		public Intent (Context context, Type type) : this () { Component = type; }

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; private set; }
		public string Package { get; private set; }
		/// <summary>The app's activity or service this intent names, when explicit.</summary>
		public Type Component { get; private set; }
		public Bundle Extras { get; private set; }
		public ActivityFlags Flags { get; private set; }

		public Intent SetData (Android.Net.Uri uri) { Data = uri; return this; }
		/// <summary>
		/// This stub keeps any Data already set, and SetData keeps Type. Android's setType clears
		/// the data, and setData clears the type.
		/// </summary>
		public Intent SetType (string type) { Type = type; return this; }
		public Intent SetPackage (string package) { Package = package; return this; }
		public Intent AddFlags (ActivityFlags f) { Flags |= f; return this; }
		public Intent SetFlags (ActivityFlags f) { Flags = f; return this; }
		public Intent PutExtra (string name, string value) { Extras.Put (name, value); return this; }
		public Intent PutExtra (string name, string [] value) { Extras.Put (name, value); return this; }
		public Intent PutExtra (string name, int value) { Extras.Put (name, value); return this; }
		public Intent PutExtra (string name, long value) { Extras.Put (name, value); return this; }
		public Intent PutExtra (string name, bool value) { Extras.Put (name, value); return this; }
		public Intent PutExtra (string name, Android.Net.Uri value) { Extras.Put (name, value); return this; }
		public Intent PutExtras (Bundle extras) { foreach (var k in extras.KeySet ()) Extras.Put (k, extras.Get (k)); return this; }
		public string GetStringExtra (string name) { return Extras.GetString (name); }
		/// <summary>
		/// In this stub, an extra of another type throws InvalidCastException; Android returns
		/// defaultValue when the stored value has another type.
		/// </summary>
		public int GetIntExtra (string name, int defaultValue) { return Extras.ContainsKey (name) ? (int)Extras.Get (name) : defaultValue; }
		public bool GetBooleanExtra (string name, bool defaultValue) { return Extras.ContainsKey (name) ? (bool)Extras.Get (name) : defaultValue; }

		public static Intent CreateChooser (Intent target, string title)
		{
			var chooser = new Intent (ActionChooser);
			chooser.Extras.Put (ExtraIntent, target);
			chooser.Extras.Put (ExtraTitle, title);
			return chooser;
		}

		public override string ToString ()
		{
			var parts = new List<string> { Action ?? Component?.Name };
			if (Data != null) parts.Add (Data.ToString ());
			if (Type != null) parts.Add ("type=" + Type);
			if (Package != null) parts.Add ("package=" + Package);
			foreach (var k in Extras.KeySet ().Where (k => k != ExtraIntent))
				parts.Add (k.Replace ("android.intent.extra.", "") + "=" + Bundle.Show (Extras.Get (k)));
			return string.Join (" ", parts.Where (p => p != null));
		}
	}

	[Flags]
	public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, SingleTop = 0x20000000 }

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString (string key, string value);
		ISharedPreferencesEditor Remove (string key);
		ISharedPreferencesEditor Clear ();
		bool Commit ();
		void Apply ();
	}

	public interface ISharedPreferences
	{
		string GetString (string key, string defValue);
		bool Contains (string key);
		ISharedPreferencesEditor Edit ();
	}

	public class ContentValues : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object> ();
		public void Put (string key, string value) { Values [key] = value; }
		public void Put (string key, int value) { Values [key] = value; }
		public void Put (string key, long value) { Values [key] = value; }
	}

	/// <summary>Holds the phone's calendar: the rows inserted into CalendarContract.Events.</summary>
	public class ContentResolver : Java.Lang.Object
	{
		internal readonly List<ContentValues> CalendarEvents = new List<ContentValues> ();

		public Android.Net.Uri Insert (Android.Net.Uri uri, ContentValues values)
		{
			if (uri.ToString () != Android.Provider.CalendarContract.Events.ContentUri.ToString ())
				throw new ArgumentException ("Unknown URI " + uri);
			lock (CalendarEvents) {
				CalendarEvents.Add (values);
				values.Values [Android.Provider.CalendarContract.Events.InterfaceConsts.Id] = (long)CalendarEvents.Count;
				return Android.Net.Uri.Parse (uri + "/" + CalendarEvents.Count);
			}
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
	[Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024, KeyboardHidden = 32 }
	[Flags] public enum PackageInfoFlags { MetaData = 128 }

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; internal set; }
		public string VersionName { get; internal set; }
		public int VersionCode { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		/// <summary>Only the app itself is installed on the phone.</summary>
		public PackageInfo GetPackageInfo (string packageName, PackageInfoFlags flags)
		{
			if (packageName != Phone.Current.Package)
				throw new NameNotFoundException (packageName);
			return new PackageInfo { PackageName = packageName, VersionName = Phone.Current.VersionName, VersionCode = Phone.Current.VersionCode };
		}

		public class NameNotFoundException : Exception
		{
			public NameNotFoundException (string name) : base (name) { }
		}
	}
}

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object { }
	public class AssetManager : Java.Lang.Object { }

	public class Resources : Java.Lang.Object
	{
		public Android.Util.DisplayMetrics DisplayMetrics { get { return new Android.Util.DisplayMetrics (); } }
		public Android.Graphics.Drawables.Drawable GetDrawable (int id) { return Phone.Current.LoadDrawable (id); }
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object> ();
		public Bundle () { }
		public Bundle (int capacity) { }
		public void Put (string key, object value) { lock (values) values [key] = value; }
		public void PutString (string key, string value) { Put (key, value); }
		public void PutInt (string key, int value) { Put (key, value); }
		public void PutBoolean (string key, bool value) { Put (key, value); }
		public string GetString (string key) { return Get (key) as string; }
		public int GetInt (string key) { return Get (key) is int i ? i : 0; }
		public bool GetBoolean (string key) { return Get (key) is bool b && b; }
		public bool ContainsKey (string key) { lock (values) return values.ContainsKey (key); }
		public ICollection<string> KeySet () { lock (values) return values.Keys.ToList (); }
		public object Get (string key) { lock (values) return values.TryGetValue (key, out var v) ? v : null; }
		public bool IsEmpty { get { return values.Count == 0; } }
		internal static string Show (object v) { return v is string [] a ? string.Join (",", a) : v?.ToString (); }
	}

	public static class Environment
	{
		public const string DirectoryPictures = "Pictures";
		public static Java.IO.File GetExternalStoragePublicDirectory (string type)
		{
			return new Java.IO.File (Path.Combine (Phone.Current.DataDir, "sdcard", type));
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;
		Uri (string s) { text = s; }
		public static Uri Parse (string s) { return new Uri (s); }
		public static Uri FromFile (Java.IO.File f) { return new Uri ("file://" + f.AbsolutePath); }
		public string LastPathSegment { get { return Path.TrimEnd ('/').Split ('/').Last (); } }
		public string Scheme { get { int i = text.IndexOf (':'); return i < 0 ? null : text.Substring (0, i); } }
		public string Path {
			get {
				if (text.StartsWith ("file://"))
					return text.Substring (7);
				return System.Uri.TryCreate (text, UriKind.Absolute, out var u) ? u.AbsolutePath : text;
			}
		}
		public override string ToString () { return text; }
	}

	public enum ConnectivityType { Mobile = 0, Wifi = 1 }

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected { get { return true; } }
		public bool IsConnectedOrConnecting { get { return true; } }
		/// <summary>
		/// Always Wifi in this stub, unlike Android, which reports the network actually in use.
		/// </summary>
		public ConnectivityType Type { get { return ConnectivityType.Wifi; } }
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		/// <summary>Null while the phone is offline, as Android gives when no network is up.</summary>
		public NetworkInfo ActiveNetworkInfo { get { return Phone.Current.Online ? new NetworkInfo () : null; } }
	}
}

namespace Android.Telephony
{
	public enum NetworkType { Unknown = 0, Gprs = 1, Edge = 2, Umts = 3, Cdma = 4, Evdo0 = 5, EvdoA = 6, OneXrtt = 7, Hsdpa = 8, Hsupa = 9, Hspa = 10, Iden = 11, EvdoB = 12, Lte = 13, Ehrpd = 14, Hspap = 15 }

	public class TelephonyManager : Java.Lang.Object
	{
		public static TelephonyManager FromContext (Android.Content.Context context) { return new TelephonyManager (); }
		/// <summary>
		/// Always Lte in this stub; Android reports the current mobile network type.
		/// </summary>
		public NetworkType NetworkType { get { return NetworkType.Lte; } }
	}
}

namespace Android.Views.InputMethods
{
	public class InputMethodManager : Java.Lang.Object
	{
		/// <summary>
		/// Does nothing and gives true in this stub; Android asks the input method to hide the soft
		/// keyboard.
		/// </summary>
		public bool HideSoftInputFromWindow (Java.Lang.Object windowToken, HideSoftInputFlags flags) { return true; }
		public bool HideSoftInputFromWindow (Java.Lang.Object windowToken, int flags) { return true; }
	}

	public enum HideSoftInputFlags { None = 0 }
}

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		bool MoveToNext ();
		string GetString (int column);
		long GetLong (int column);
		int Count { get; }
		void Close ();
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE", ExtraOutput = "output";
		public static class Images
		{
			public static class Media
			{
				public static Android.Net.Uri ExternalContentUri { get { return Android.Net.Uri.Parse ("content://media/external/images/media"); } }
				public static Android.Graphics.Bitmap GetBitmap (Android.Content.ContentResolver cr, Android.Net.Uri uri)
				{
					// This stub decodes the URI's path as a file on disk and ignores the resolver;
					// Android opens the URI through the resolver, so content URIs load there.
					return Android.Graphics.BitmapFactory.DecodeFile (uri.Path) ?? throw new FileNotFoundException (uri.ToString ());
				}
			}
		}
	}

	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";
			/// <summary>The phone's id: a number made from its data folder, stable for that phone.</summary>
			public static string GetString (Android.Content.ContentResolver resolver, string name)
			{
				return name == AndroidId ? Convert.ToHexString (System.Security.Cryptography.SHA256.HashData (System.Text.Encoding.UTF8.GetBytes (StandIn.Phone.Current.DataDir))).Substring (0, 16).ToLowerInvariant () : null;
			}
		}
	}

	public static class Contacts
	{
		public static class People
		{
			public static Android.Net.Uri ContentUri { get { return Android.Net.Uri.Parse ("content://contacts/people"); } }
		}
	}

	public static class CalendarContract
	{
		public static class Events
		{
			public static Android.Net.Uri ContentUri { get { return Android.Net.Uri.Parse ("content://com.android.calendar/events"); } }
			public static class InterfaceConsts
			{
				public const string Id = "_id", CalendarId = "calendar_id", Title = "title", Description = "description",
					Dtstart = "dtstart", Dtend = "dtend", EventTimezone = "eventTimezone", EventEndTimezone = "eventEndTimezone";
			}
		}

		public static class Instances
		{
			/// <summary>The events that overlap the window [begin, end] (epoch ms), with the projection's columns.</summary>
			public static Android.Database.ICursor Query (Android.Content.ContentResolver cr, string [] projection, long begin, long end)
			{
				lock (cr.CalendarEvents) {
					// This stub returns the stored event rows without expanding recurring events,
					// unlike Android's Instances table, which lists each occurrence.
					var rows = cr.CalendarEvents.Where (e => Convert.ToInt64 (e.Values [Events.InterfaceConsts.Dtstart]) <= end && Convert.ToInt64 (e.Values [Events.InterfaceConsts.Dtend]) >= begin)
						.Select (e => projection.Select (c => e.Values.TryGetValue (c, out var v) ? v : null).ToArray ()).ToList ();
					return new ListCursor (rows);
				}
			}
		}

		class ListCursor : Java.Lang.Object, Android.Database.ICursor
		{
			readonly List<object []> rows;
			int position = -1;
			public ListCursor (List<object []> r) { rows = r; }
			public bool MoveToNext () { return ++position < rows.Count; }
			public string GetString (int column) { return rows [position] [column]?.ToString (); }
			public long GetLong (int column) { return Convert.ToInt64 (rows [position] [column]); }
			public int Count { get { return rows.Count; } }
			public void Close () { }
			public new void Dispose () { }
		}
	}
}

namespace Android.Text
{
	public interface ISpanned : Java.Lang.ICharSequence { }

	public static class Html
	{
		class Spanned : Java.Lang.Object, ISpanned
		{
			readonly string text;
			public Spanned (string t) { text = t; }
			public override string ToString () { return text; }
		}

		/// <summary>Tags are dropped (a line break becomes a new line) and entities decoded.</summary>
		public static ISpanned FromHtml (string source)
		{
			var s = System.Text.RegularExpressions.Regex.Replace (source ?? "", "<br\\s*/?>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			s = System.Text.RegularExpressions.Regex.Replace (s, "<[^>]+>", "");
			return new Spanned (WebUtility.HtmlDecode (s));
		}
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static Android.Content.ISharedPreferences GetDefaultSharedPreferences (Android.Content.Context context)
		{
			return Phone.Current.Preferences (Phone.Current.Package + "_preferences");
		}
	}
}
