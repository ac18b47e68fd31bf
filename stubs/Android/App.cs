// Stand-in for Android.App of Mono.Android: activities, fragments and their managers, dialogs,
// services and notifications, run by the headless phone (StandIn.Phone) on its UI thread with
// Android's lifecycle order.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	[AttributeUsage (AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public string Label { get; set; }
		public string Theme { get; set; }
		public string Icon { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
	}

	[AttributeUsage (AttributeTargets.Class)]
	public class ServiceAttribute : Attribute
	{
		public bool Exported { get; set; }
		public string Name { get; set; }
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	public class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute (string [] actions) { Actions = actions; }
		public string [] Actions { get; private set; }
		public string [] Categories { get; set; }
	}

	public class Application : Context
	{
		public static Context Context { get { return Phone.Current.AppContext; } }
	}

	public class Activity : ContextWrapper
	{
		internal FrameLayout root;
		internal FragmentManager fragments;
		internal Intent startedBy;
		internal int requestCode = -1;
		internal Activity caller;
		internal Result result = Result.Canceled;
		internal Intent resultData;
		internal bool started, resumed, finishing;

		public Intent Intent { get { return startedBy; } set { startedBy = value; } }
		public Window Window { get; } = new Window ();
		public IWindowManager WindowManager { get { return new WindowManagerImpl (); } }
		public LayoutInflater LayoutInflater { get { return LayoutInflater.From (this); } }
		public MenuInflater MenuInflater { get { return new MenuInflater (); } }
		public FragmentManager FragmentManager { get { return fragments = fragments ?? new FragmentManager (this, null); } }
		public bool IsFinishing { get { return finishing; } }

		internal View Content { get { return root = root ?? new FrameLayout (this) { Id = Android.Resource.Id.Content }; } }

		protected virtual void OnCreate (Bundle savedInstanceState) { }
		protected virtual void OnStart () { }
		protected virtual void OnRestart () { }
		protected virtual void OnResume () { }
		protected virtual void OnPause () { }
		protected virtual void OnStop () { }
		protected virtual void OnDestroy () { }
		protected virtual void OnSaveInstanceState (Bundle outState) { }
		protected virtual void OnActivityResult (int requestCode, Result resultCode, Intent data) { }
		public virtual void OnWindowFocusChanged (bool hasFocus) { }
		public virtual void OnConfigurationChanged (Android.Content.Res.Configuration newConfig) { }
		public virtual void OnBackPressed () { Finish (); }

		internal void Create () { OnCreate (null); }
		internal void Start () { started = true; OnStart (); FragmentManager.Each (f => f.DoStart ()); }
		internal void Restart () { OnRestart (); }
		internal void Resume () { resumed = true; OnResume (); FragmentManager.Each (f => f.DoResume ()); }
		internal void Pause () { resumed = false; FragmentManager.Each (f => f.DoPause ()); OnPause (); }
		internal void Stop () { started = false; FragmentManager.Each (f => f.DoStop ()); OnStop (); }
		internal void Destroy () { OnDestroy (); }
		internal void FocusChanged (bool focus) { OnWindowFocusChanged (focus); }
		internal void DeliverResult (int code, Result res, Intent data) { OnActivityResult (code, res, data); }

		public void SetContentView (int layoutResId)
		{
			((ViewGroup)Content).RemoveAllViews ();
			((ViewGroup)Content).AddView (LayoutInflater.Inflate (layoutResId, null, false));
			Layouts.AddDeclaredFragments (this, FragmentManager, Content);
		}

		public void SetContentView (View view) { ((ViewGroup)Content).RemoveAllViews (); ((ViewGroup)Content).AddView (view); }
		public View FindViewById (int id) { return Content.FindViewById (id); }
		public T FindViewById<T> (int id) where T : View { return (T)FindViewById (id); }
		/// <summary>
		/// Always gives true and changes nothing in this stub, unlike Android, which applies the
		/// feature and returns whether the window supports it.
		/// </summary>
		public bool RequestWindowFeature (WindowFeatures f) { return true; }

		public void RunOnUiThread (Action action) { Phone.Current.Ui.Run (action); }
		public override void StartActivity (Intent intent) { Phone.Current.StartActivity (this, intent, -1); }
		public void StartActivityForResult (Intent intent, int requestCode) { Phone.Current.StartActivity (this, intent, requestCode); }
		public void SetResult (Result resultCode) { result = resultCode; }
		public void SetResult (Result resultCode, Intent data) { result = resultCode; resultData = data; }
		public virtual void Finish () { Phone.Current.Finish (this); }

		class WindowManagerImpl : Java.Lang.Object, IWindowManager
		{
			public Display DefaultDisplay { get { return new Display (); } }
		}
	}

	public class Fragment : Java.Lang.Object
	{
		FragmentManager mChildFragmentManager;
		internal FragmentManager manager;
		internal int containerId;
		internal bool added, started, resumed, hidden;

		static IntPtr class_ref { get { return Java.Lang.Class.Of (typeof (Fragment)).Handle; } }

		public Activity Activity { get; internal set; }
		public Context Context { get { return Activity; } }
		public View View { get; internal set; }
		public Bundle Arguments { get; set; }
		public string Tag { get; internal set; }
		public int Id { get { return containerId; } }
		public bool IsAdded { get { return added; } }
		public bool IsVisible { get { return added && !hidden && View != null && View.Parent != null; } }
		public Android.Content.Res.Resources Resources { get { return Activity.Resources; } }
		public FragmentManager FragmentManager { get { return manager; } }
		public FragmentManager ChildFragmentManager { get { return mChildFragmentManager = mChildFragmentManager ?? new FragmentManager (Activity, this); } }
		internal FragmentManager ChildManagerIfAny { get { return mChildFragmentManager; } }

		public virtual void OnAttach (Activity activity) { }
		public virtual void OnCreate (Bundle savedInstanceState) { }
		public virtual View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
		public virtual void OnViewCreated (View view, Bundle savedInstanceState) { }
		public virtual void OnActivityCreated (Bundle savedInstanceState) { }
		public virtual void OnStart () { }
		public virtual void OnResume () { }
		public virtual void OnPause () { }
		public virtual void OnStop () { }
		public virtual void OnDestroyView () { }
		public virtual void OnDestroy () { }
		public virtual void OnDetach () { }
		public virtual void OnSaveInstanceState (Bundle outState) { }
		public virtual void OnActivityResult (int requestCode, Result resultCode, Intent data) { }

		public void StartActivity (Intent intent) { Activity.StartActivity (intent); }
		public void StartActivityForResult (Intent intent, int requestCode) { Activity.StartActivityForResult (intent, requestCode); }

		internal void DoStart () { if (started) return; started = true; OnStart (); ChildManagerIfAny?.Each (f => f.DoStart ()); }
		internal void DoResume () { if (resumed) return; resumed = true; OnResume (); ChildManagerIfAny?.Each (f => f.DoResume ()); }
		internal void DoPause () { if (!resumed) return; resumed = false; ChildManagerIfAny?.Each (f => f.DoPause ()); OnPause (); }
		internal void DoStop () { if (!started) return; started = false; ChildManagerIfAny?.Each (f => f.DoStop ()); OnStop (); }
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly Activity activity;
		readonly Fragment parent;
		internal readonly List<Fragment> added = new List<Fragment> ();

		internal FragmentManager (Activity activity, Fragment parent) { this.activity = activity; this.parent = parent; }

		public FragmentTransaction BeginTransaction () { return new FragmentTransaction (this); }
		public Fragment FindFragmentById (int id) { return added.LastOrDefault (f => f.containerId == id); }
		public Fragment FindFragmentByTag (string tag) { return added.LastOrDefault (f => f.Tag == tag); }
		/// <summary>
		/// Runs nothing and gives false in this stub, so transactions still wait for the UI
		/// thread's next turn; Android runs pending transactions at once and returns true if there
		/// were any.
		/// </summary>
		public bool ExecutePendingTransactions () { return false; }

		internal void Each (Action<Fragment> a) { foreach (var f in added.ToList ()) a (f); }
		View Host { get { return parent != null ? parent.View : activity.Content; } }

		internal void Add (int containerId, Fragment f, string tag, View container = null)
		{
			if (added.Contains (f))
				return;
			container = container ?? Host?.FindViewById (containerId);
			f.manager = this;
			f.containerId = containerId;
			f.Tag = tag;
			f.Activity = activity;
			f.added = true;
			added.Add (f);
			f.OnAttach (activity);
			f.OnCreate (null);
			f.View = f.OnCreateView (activity.LayoutInflater, container as ViewGroup, null);
			if (f.View != null) {
				if (container is ViewGroup g && f.View.Parent == null)
					g.AddView (f.View);
				f.OnViewCreated (f.View, null);
			}
			f.OnActivityCreated (null);
			if (activity.started)
				f.DoStart ();
			if (activity.resumed)
				f.DoResume ();
		}

		internal void Remove (Fragment f)
		{
			if (!added.Remove (f))
				return;
			f.DoPause ();
			f.DoStop ();
			var child = f.ChildManagerIfAny;
			child?.Each (c => child.Remove (c));
			(f.View?.Parent as ViewGroup)?.RemoveView (f.View);
			f.OnDestroyView ();
			f.OnDestroy ();
			f.added = false;
			f.OnDetach ();
			f.View = null;
		}

		internal void Replace (int containerId, Fragment f, string tag)
		{
			foreach (var old in added.Where (o => o.containerId == containerId && o != f).ToList ())
				Remove (old);
			Add (containerId, f, tag);
		}
	}

	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager manager;
		readonly List<Action> ops = new List<Action> ();
		internal FragmentTransaction (FragmentManager m) { manager = m; }

		public FragmentTransaction Replace (int containerId, Fragment f) { return Replace (containerId, f, null); }
		public FragmentTransaction Replace (int containerId, Fragment f, string tag) { ops.Add (() => manager.Replace (containerId, f, tag)); return this; }
		public FragmentTransaction Add (int containerId, Fragment f) { return Add (containerId, f, null); }
		public FragmentTransaction Add (int containerId, Fragment f, string tag) { ops.Add (() => manager.Add (containerId, f, tag)); return this; }
		public FragmentTransaction Remove (Fragment f) { ops.Add (() => manager.Remove (f)); return this; }
		/// <summary>
		/// Ignored in this stub, so Back does not undo the transaction; Android records it on the
		/// back stack and pops it on Back.
		/// </summary>
		public FragmentTransaction AddToBackStack (string name) { return this; }

		/// <summary>Runs on the UI thread's next turn, as Android runs a committed transaction.</summary>
		public int Commit () { Phone.Current.Ui.Post (() => ops.ForEach (o => o ())); return 0; }
		public int CommitAllowingStateLoss () { return Commit (); }
	}

	public class Dialog : Java.Lang.Object
	{
		internal FrameLayout root;
		internal bool created;
		public Dialog (Context context) { Context = context; }
		public Dialog (Context context, int theme) : this (context) { }
		public Context Context { get; private set; }
		public Window Window { get; } = new Window ();
		public bool IsShowing { get; internal set; }
		internal View Content { get { return root = root ?? new FrameLayout (Context); } }

		protected virtual void OnCreate (Bundle savedInstanceState) { }
		/// <summary>
		/// Always gives true and changes nothing here, unlike Android, which applies the feature
		/// and reports whether it is supported.
		/// </summary>
		public bool RequestWindowFeature (int featureId) { return true; }
		public void SetContentView (int layoutResId) { var g = (ViewGroup)Content; g.RemoveAllViews (); g.AddView (LayoutInflater.From (Context).Inflate (layoutResId, null, false)); }
		public void SetContentView (View v) { var g = (ViewGroup)Content; g.RemoveAllViews (); g.AddView (v); }
		public View FindViewById (int id) { return Content.FindViewById (id); }
		public T FindViewById<T> (int id) where T : View { return (T)FindViewById (id); }
		public void SetCancelable (bool flag) { Cancelable = flag; }
		/// <summary>
		/// Ignored in this stub; on Android it decides whether a touch outside the dialog cancels
		/// it.
		/// </summary>
		public void SetCanceledOnTouchOutside (bool flag) { }
		public void SetTitle (string title) { Title = title; }
		internal string Title;
		internal bool Cancelable = true;

		public virtual void Show ()
		{
			Phone.Current.Ui.Run (() => {
				if (!created) {
					created = true;
					OnCreate (null);
				}
				Phone.Current.ShowDialog (this);
			});
		}

		public virtual void Dismiss () { Phone.Current.Ui.Run (() => Phone.Current.CloseDialog (this)); }
		public void Cancel () { Dismiss (); }
		/// <summary>
		/// Dismisses the dialog in this stub, unlike Android, where Hide only hides it and Show can
		/// bring the same dialog back.
		/// </summary>
		public void Hide () { Dismiss (); }
	}

	public class AlertDialog : Dialog
	{
		internal string Message;
		internal readonly List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> Buttons = new List<KeyValuePair<string, EventHandler<DialogClickEventArgs>>> ();
		protected AlertDialog (Context c) : base (c) { }

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;
			public Builder (Context context) { dialog = new AlertDialog (context); }
			public Builder SetMessage (string message) { dialog.Message = message; return this; }
			public Builder SetTitle (string title) { dialog.Title = title; return this; }
			public Builder SetCancelable (bool c) { dialog.Cancelable = c; return this; }
			public Builder SetPositiveButton (string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons.Add (new KeyValuePair<string, EventHandler<DialogClickEventArgs>> (text, handler)); return this; }
			/// <summary>
			/// In this stub the negative button goes into the same list as positive ones, unlike
			/// Android, which keeps it as a separate button with its own `which` value.
			/// </summary>
			public Builder SetNegativeButton (string text, EventHandler<DialogClickEventArgs> handler) { return SetPositiveButton (text, handler); }
			public AlertDialog Create () { return dialog; }
			public AlertDialog Show () { dialog.Show (); return dialog; }
		}
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs (int which) { Which = which; }
		public int Which { get; private set; }
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog (Context context) : base (context) { }
		public ProgressDialog (Context context, int theme) : base (context) { }
		public bool Indeterminate { get; set; }
		public void SetMessage (string message) { Message = message; }

		public static ProgressDialog Show (Context context, string title, string message, bool indeterminate)
		{
			var d = new ProgressDialog (context) { Indeterminate = indeterminate };
			d.SetTitle (title);
			d.SetMessage (message);
			d.Show ();
			return d;
		}
	}

	public class Service : ContextWrapper
	{
		public virtual void OnCreate () { }
		public virtual void OnDestroy () { }
	}

	public abstract class IntentService : Service
	{
		protected IntentService () { }
		protected IntentService (string name) { }
		protected abstract void OnHandleIntent (Intent intent);
		internal void Handle (Intent intent) { OnHandleIntent (intent); }
	}

	[Flags]
	public enum PendingIntentFlags { OneShot = 1073741824, UpdateCurrent = 134217728, CancelCurrent = 268435456 }

	public class PendingIntent : Java.Lang.Object
	{
		internal Intent Intent;
		/// <summary>
		/// The request code and flags are ignored in this stub; Android uses them to match, update
		/// or cancel an existing PendingIntent.
		/// </summary>
		public static PendingIntent GetActivity (Context context, int requestCode, Intent intent, PendingIntentFlags flags) { return new PendingIntent { Intent = intent }; }
	}

	public class Notification : Java.Lang.Object
	{
		internal string Title, Text;
		internal PendingIntent ContentIntent;
		internal bool AutoCancel;

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification ();
			public Builder (Context context) { }
			/// <summary>
			/// The icon is ignored in this stub; Android shows it in the status bar.
			/// </summary>
			public Builder SetSmallIcon (int icon) { return this; }
			public Builder SetContentTitle (string title) { n.Title = title; return this; }
			public Builder SetContentText (string text) { n.Text = text; return this; }
			public Builder SetAutoCancel (bool autoCancel) { n.AutoCancel = autoCancel; return this; }
			public Builder SetContentIntent (PendingIntent intent) { n.ContentIntent = intent; return this; }
			/// <summary>
			/// The sound is ignored in this stub; Android plays it when the notification is posted.
			/// </summary>
			public Builder SetSound (Android.Net.Uri sound) { return this; }
			public Notification Build () { return n; }
		}
	}

	public class NotificationManager : Java.Lang.Object
	{
		public void Notify (int id, Notification notification) { Phone.Current.PostNotification (id, notification); }
		public void Cancel (int id) { Phone.Current.CancelNotification (id); }
	}
}
