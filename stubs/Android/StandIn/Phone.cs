// The headless phone: it loads the app, launches its MainLauncher activity, keeps the back stack,
// dialogs, toasts, notifications and what was sent outside the app, and runs the commands of
// README.md (also as a C# API for the tests), printing the screen as plain text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace StandIn
{
	/// <summary>A view that the `tab N` command reaches (the tab strip).</summary>
	public interface ITabs { void SelectTab (int index); }

	/// <summary>A view that the `maptap LAT LON` command reaches (the map).</summary>
	public interface IMapTap { void Tap (double latitude, double longitude); }

	public partial class Phone : IDisposable
	{
		public const int ScreenWidth = 720, ScreenHeight = 1280, ListRows = 10;
		static Phone current;
		public static Phone Current { get { return current ?? throw new InvalidOperationException ("No phone is running"); } }

		public readonly UiLoop Ui;
		public readonly Assembly App;
		public readonly ResourceTable R;
		public readonly string DataDir;
		public readonly string Package, VersionName;
		public readonly int VersionCode;
		public readonly Context AppContext = new Application ();
		public readonly ContentResolver Resolver = new ContentResolver ();
		bool online = true;
		System.Net.IWebProxy proxy;

		/// <summary>Offline, the connectivity service says so and the app's web requests fail at once, as in airplane mode.</summary>
		public bool Online {
			get { return online; }
			set {
				proxy = proxy ?? System.Net.Http.HttpClient.DefaultProxy;
				System.Net.Http.HttpClient.DefaultProxy = value ? proxy : new System.Net.WebProxy ("http://127.0.0.1:9");
				online = value;
			}
		}

		readonly List<Activity> stack = new List<Activity> ();
		readonly List<Dialog> dialogs = new List<Dialog> ();
		readonly List<string> toasts = new List<string> (), outside = new List<string> (), crashes = new List<string> ();
		readonly SortedDictionary<int, Notification> notifications = new SortedDictionary<int, Notification> ();
		readonly Dictionary<string, Preferences> preferences = new Dictionary<string, Preferences> ();
		PendingResult pending;
		internal PopupMenu OpenMenu;

		/// <summary>Raised by the `location` command: the device's position.</summary>
		public event Action<double, double> LocationChanged;

		class PendingResult { public Activity Requester; public int Code; public Intent Intent; }

		public Phone (Assembly app, string dataDir = null)
		{
			current = this;
			App = app;
			DataDir = dataDir ?? Directory.CreateTempSubdirectory ("phone").FullName;
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo ("fr-FR");
			foreach (var name in app.GetReferencedAssemblies ())
				Assembly.Load (name);
			R = new ResourceTable (app);
			var manifest = XDocument.Load (Path.Combine (Path.GetDirectoryName (app.Location), "Properties", "AndroidManifest.xml")).Root;
			XNamespace android = "http://schemas.android.com/apk/res/android";
			Package = (string)manifest.Attribute ("package");
			VersionName = (string)manifest.Attribute (android + "versionName");
			VersionCode = (int?)manifest.Attribute (android + "versionCode") ?? 1;
			Ui = new UiLoop (Crash);
		}

		public void Dispose ()
		{
			Online = true;
			Ui.Stop ();
			if (current == this)
				current = null;
		}

		void Crash (Exception e)
		{
			lock (crashes)
				crashes.Add (e.GetType ().Name + ": " + e.Message);
			Console.Error.WriteLine ("CRASH on the UI thread: " + e);
		}

		// ---- activities ----

		/// <summary>Starts the activity marked MainLauncher, as the launcher does.</summary>
		public void Launch ()
		{
			var main = App.GetTypes ().First (t => t.GetCustomAttribute<ActivityAttribute> ()?.MainLauncher == true);
			Launch (new Intent (AppContext, main));
		}

		/// <summary>Starts an activity by an explicit intent, as `am start` does.</summary>
		public void Launch (Intent intent) { StartActivity (AppContext, intent, -1); WaitIdle (); }

		public Activity Top { get { return Ui.Call (() => stack.LastOrDefault ()); } }

		internal void StartActivity (Context from, Intent intent, int requestCode)
		{
			if (intent.Component != null && typeof (Activity).IsAssignableFrom (intent.Component)) {
				Ui.Post (() => Open (from as Activity, intent, requestCode));
				return;
			}
			var target = intent.Action == Intent.ActionChooser ? (Intent)intent.Extras.Get (Intent.ExtraIntent) : intent;
			// A market: link or another package's intent fails as on a phone without an app for
			// it. Any other intent that reaches here is only recorded as sent outside, with no
			// check that something handles it.
			if (target.Data?.Scheme == "market" || (target.Package != null && target.Package != Package))
				throw new ActivityNotFoundException ("No Activity found to handle " + target);
			Outside (intent.Action == Intent.ActionChooser ? "chooser \"" + intent.Extras.GetString (Intent.ExtraTitle) + "\": " + target : target.ToString (), null);
			if (requestCode >= 0 && from is Activity requester)
				Ui.Post (() => {
					pending = new PendingResult { Requester = requester, Code = requestCode, Intent = target };
					requester.Pause ();
					requester.Stop ();
				});
		}

		void Open (Activity from, Intent intent, int requestCode)
		{
			var previous = stack.LastOrDefault ();
			// Launch modes and intent flags such as ClearTop are not read: each start puts a new
			// activity on top, even one of the same class as the top.
			var activity = (Activity)Activator.CreateInstance (intent.Component);
			activity.Intent = intent;
			if (requestCode >= 0) {
				activity.caller = from;
				activity.requestCode = requestCode;
			}
			if (previous != null && previous.resumed)
				previous.Pause ();
			stack.Add (activity);
			activity.Create ();
			if (activity.finishing)
				return;
			activity.Start ();
			activity.Resume ();
			activity.FocusChanged (true);
			if (previous != null && previous.started) {
				previous.FocusChanged (false);
				previous.Stop ();
				if (previous.GetType ().GetCustomAttribute<ActivityAttribute> ()?.NoHistory == true)
					Finish (previous);
			}
		}

		internal void Finish (Activity activity)
		{
			Ui.Run (() => {
				if (activity.finishing)
					return;
				activity.finishing = true;
				bool wasTop = stack.LastOrDefault () == activity;
				stack.Remove (activity);
				foreach (var d in dialogs.Where (d => d.Context == activity).ToList ())
					dialogs.Remove (d);
				if (activity.resumed)
					activity.Pause ();
				var top = stack.LastOrDefault ();
				if (activity.caller != null && stack.Contains (activity.caller))
					activity.caller.DeliverResult (activity.requestCode, activity.result, activity.resultData);
				if (wasTop && top != null && !top.resumed && pending?.Requester != top) {
					top.Restart ();
					top.Start ();
					top.Resume ();
					top.FocusChanged (true);
				}
				if (activity.started)
					activity.Stop ();
				activity.Destroy ();
			});
		}

		internal void StartService (Context from, Intent intent)
		{
			// Each start makes a new service object and calls its OnCreate; Android calls onCreate
			// only once while the service keeps running.
			var service = (Service)Activator.CreateInstance (intent.Component);
			service.OnCreate ();
			if (service is IntentService s)
				Task.Run (() => s.Handle (intent));
		}

		/// <summary>The answer of the app outside (camera, gallery, Facebook) that the app waits for.</summary>
		public void Answer (string kind, params string [] args)
		{
			Ui.Call (() => {
				var p = pending ?? throw new InvalidOperationException ("No app outside waits for an answer");
				pending = null;
				Intent data = null;
				var result = Result.Ok;
				switch (kind) {
				case "camera":
					var output = (Android.Net.Uri)p.Intent.Extras.Get (Android.Provider.MediaStore.ExtraOutput);
					Directory.CreateDirectory (Path.GetDirectoryName (output.Path));
					File.Copy (Path.GetFullPath (args [0]), output.Path, true);
					break;
				case "gallery":
					data = new Intent ().SetData (Android.Net.Uri.FromFile (new Java.IO.File (Path.GetFullPath (args [0]))));
					break;
				case "facebook":
					data = new Intent ().PutExtra ("name", args [0]).PutExtra ("email", args [1]);
					break;
				case "cancel":
					result = Result.Canceled;
					break;
				default:
					throw new ArgumentException ("answer camera|gallery|facebook|cancel");
				}
				p.Requester.DeliverResult (p.Code, result, data);
				if (stack.LastOrDefault () == p.Requester) {
					p.Requester.Restart ();
					p.Requester.Start ();
					p.Requester.Resume ();
				}
				return 0;
			});
		}

		// ---- what the phone shows besides activities ----

		internal void ShowDialog (Dialog d) { if (!dialogs.Contains (d)) dialogs.Add (d); d.IsShowing = true; }
		internal void CloseDialog (Dialog d) { dialogs.Remove (d); d.IsShowing = false; }
		internal void ShowToast (string text) { lock (toasts) toasts.Add (text); }

		internal void Outside (string what, Intent intent)
		{
			lock (outside)
				outside.Add (intent == null ? what : what + ": " + intent);
		}

		internal void PostNotification (int id, Notification n) { lock (notifications) notifications [id] = n; }
		internal void CancelNotification (int id) { lock (notifications) notifications.Remove (id); }

		internal Drawable LoadDrawable (int id) { return Layouts.LoadDrawable (id); }

		internal Preferences Preferences (string name)
		{
			lock (preferences) {
				if (!preferences.TryGetValue (name, out var p))
					preferences [name] = p = new Preferences (Path.Combine (DataDir, "shared_prefs", name + ".json"));
				return p;
			}
		}

		/// <summary>A push message reaches the app's GcmListenerService, on a worker thread.</summary>
		public void Push (Bundle data)
		{
			var type = App.GetTypes ().First (t => Ancestors (t).Any (b => b.Name == "GcmListenerService"));
			var service = Activator.CreateInstance (type);
			var receive = type.GetMethod ("OnMessageReceived", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			// The service gets no OnCreate call, and its sender is always the text gcm; Android
			// creates the service first and passes the sender ID or topic.
			Task.Run (() => receive.Invoke (service, new object [] { "gcm", data })).Wait ();
		}

		static IEnumerable<Type> Ancestors (Type t) { for (var b = t.BaseType; b != null; b = b.BaseType) yield return b; }

		public void TapNotification (int number)
		{
			KeyValuePair<int, Notification> n;
			lock (notifications) {
				n = notifications.ElementAt (number - 1);
				if (n.Value.AutoCancel)
					notifications.Remove (n.Key);
			}
			StartActivity (AppContext, n.Value.ContentIntent.Intent, -1);
		}

		public void SetLocation (double latitude, double longitude) { LocationChanged?.Invoke (latitude, longitude); }

		/// <summary>Waits until the UI thread has been idle for a moment.</summary>
		public void WaitIdle (int quietMs = 300, int maxMs = 20000)
		{
			var sw = System.Diagnostics.Stopwatch.StartNew ();
			while (!Ui.IdleFor (quietMs) && sw.ElapsedMilliseconds < maxMs)
				Thread.Sleep (20);
		}
	}

	/// <summary>SharedPreferences kept in a JSON file of the phone's data folder.</summary>
	public class Preferences : Java.Lang.Object, ISharedPreferences
	{
		readonly string file;
		readonly Dictionary<string, string> values;

		public Preferences (string path)
		{
			file = path;
			values = File.Exists (path) ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>> (File.ReadAllText (path)) : new Dictionary<string, string> ();
		}

		public string GetString (string key, string defValue) { lock (values) return values.TryGetValue (key, out var v) ? v : defValue; }
		public bool Contains (string key) { lock (values) return values.ContainsKey (key); }
		public ISharedPreferencesEditor Edit () { return new Editor (this); }

		class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly Preferences prefs;
			readonly List<Action<Dictionary<string, string>>> changes = new List<Action<Dictionary<string, string>>> ();
			public Editor (Preferences p) { prefs = p; }
			public ISharedPreferencesEditor PutString (string key, string value) { changes.Add (d => d [key] = value); return this; }
			public ISharedPreferencesEditor Remove (string key) { changes.Add (d => d.Remove (key)); return this; }
			public ISharedPreferencesEditor Clear () { changes.Add (d => d.Clear ()); return this; }
			/// <summary>
			/// Writes at once, as Commit does; Android's apply returns before the file is written.
			/// </summary>
			public void Apply () { Commit (); }
			public bool Commit ()
			{
				lock (prefs.values) {
					// Changes run in call order, so PutString a=1 then Clear leaves no keys;
					// Android clears first whatever the order and would keep a=1.
					changes.ForEach (c => c (prefs.values));
					Directory.CreateDirectory (Path.GetDirectoryName (prefs.file));
					File.WriteAllText (prefs.file, System.Text.Json.JsonSerializer.Serialize (prefs.values));
				}
				return true;
			}
		}
	}
}
