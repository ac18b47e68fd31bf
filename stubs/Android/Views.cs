// Stand-in for Android.Views of Mono.Android: views keep their state (text, visibility, images,
// colours, tags, children) for the headless phone, which prints them and taps them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using StandIn;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	[Flags]
	public enum GravityFlags { Left = 3, Start = 8388611, Center = 17, CenterHorizontal = 1, CenterVertical = 16 }

	public enum WindowFeatures { NoTitle = 1 }

	[Flags]
	public enum SoftInput { StateHidden = 2, AdjustResize = 16, AdjustPan = 32 }

	public interface IViewParent { }

	public class View : Java.Lang.Object
	{
		Dictionary<int, Java.Lang.Object> tags;
		ViewStates visibility;

		public View (Context context) { Context = context; Enabled = true; Alpha = 1; }

		public Context Context { get; private set; }
		public int Id { get; set; }
		public ViewStates Visibility { get { return visibility; } set { visibility = value; } }
		public bool Enabled { get; set; }
		public bool Clickable { get; set; }
		public float Alpha { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public IViewParent Parent { get; internal set; }
		internal ViewGroup ParentGroup { get { return Parent as ViewGroup; } }
		public Drawable Background { get; set; }
		public View RootView { get { View v = this; while (v.ParentGroup != null) v = v.ParentGroup; return v; } }
		/// <summary>
		/// The view itself serves as the token here, unlike Android, which gives its window's
		/// binder, or null when the view is detached.
		/// </summary>
		public Java.Lang.Object WindowToken { get { return this; } }

		public virtual int Width { get { return LayoutParameters != null && LayoutParameters.Width > 0 ? LayoutParameters.Width : ParentGroup != null ? ParentGroup.Width : Phone.ScreenWidth; } }
		/// <summary>
		/// Without a set height a fixed 100 is given here, unlike Android, which gives the laid-out
		/// height.
		/// </summary>
		public virtual int Height { get { return LayoutParameters != null && LayoutParameters.Height > 0 ? LayoutParameters.Height : 100; } }
		public int MeasuredWidth { get { return Width; } }
		public int MeasuredHeight { get { return Height; } }
		public int Top { get { return ParentGroup is Android.Widget.ListView ? ParentGroup.IndexOfChild (this) * Height : 0; } }
		public int Bottom { get { return Top + Height; } }

		public void SetTag (int key, Java.Lang.Object tag) { (tags = tags ?? new Dictionary<int, Java.Lang.Object> ()) [key] = tag; }
		public Java.Lang.Object GetTag (int key) { return tags != null && tags.TryGetValue (key, out var t) ? t : null; }

		public void SetBackgroundColor (Color color) { Background = new ColorDrawable (color); }
		public void SetBackgroundResource (int resId) { Background = Phone.Current.LoadDrawable (resId); }
		public void SetBackgroundDrawable (Drawable d) { Background = d; }

		public event EventHandler Click;
		public event EventHandler<TouchEventArgs> Touch;

		public virtual bool PerformClick ()
		{
			if (Click == null)
				return false;
			Click (this, EventArgs.Empty);
			return true;
		}

		internal bool HasClick { get { return Click != null; } }

		public View FindViewById (int id) { return Find (v => v.Id == id); }
		public T FindViewById<T> (int id) where T : View { return (T)FindViewById (id); }

		internal virtual View Find (Func<View, bool> match) { return match (this) ? this : null; }
		internal virtual IEnumerable<View> Children { get { return Enumerable.Empty<View> (); } }

		public bool Post (Action action) { Phone.Current.Ui.Post (action); return true; }
		/// <summary>
		/// This always returns true here without moving focus, unlike Android, which returns false
		/// for a view that cannot take focus.
		/// </summary>
		public bool RequestFocus () { return true; }
		public void ClearFocus () { }
		public void Invalidate () { }

		/// <summary>How the phone's screen shows this view, after its type and id.</summary>
		public virtual string StandInText ()
		{
			return Background is ColorDrawable c ? "{bg " + c.Color + "}" : Background is BitmapDrawable b ? "{bg " + b + (b.Alpha != 255 ? " alpha " + b.Alpha : "") + "}" : null;
		}

		/// <summary>Whether the screen shows this view's children (a ViewPager shows its current page only).</summary>
		public virtual IEnumerable<View> StandInVisibleChildren () { return Children; }

		public class TouchEventArgs : EventArgs { public bool Handled { get; set; } }
	}

	public class ViewGroup : View, IViewParent
	{
		internal readonly List<View> children = new List<View> ();

		public ViewGroup (Context context) : base (context) { }

		public int ChildCount { get { return children.Count; } }
		public View GetChildAt (int index) { return index >= 0 && index < children.Count ? children [index] : null; }
		public int IndexOfChild (View v) { return children.IndexOf (v); }

		public virtual void AddView (View child)
		{
			// A child that already has a parent is moved without complaint here, unlike Android,
			// which throws.
			if (child.ParentGroup != null)
				child.ParentGroup.RemoveView (child);
			children.Add (child);
			child.Parent = this;
			child.LayoutParameters = child.LayoutParameters ?? new LayoutParams (LayoutParams.WrapContent, LayoutParams.WrapContent);
		}

		public void AddView (View child, LayoutParams p) { child.LayoutParameters = p; AddView (child); }
		/// <summary>
		/// An index past the end is clamped to the end here, unlike Android, which throws.
		/// </summary>
		public void AddView (View child, int index) { AddView (child); children.Remove (child); children.Insert (Math.Min (index, children.Count), child); }

		public virtual void RemoveView (View child)
		{
			if (children.Remove (child))
				child.Parent = null;
		}

		public virtual void RemoveAllViews ()
		{
			foreach (var c in children)
				c.Parent = null;
			children.Clear ();
		}

		internal override View Find (Func<View, bool> match)
		{
			if (match (this))
				return this;
			foreach (var c in children.ToList ()) {
				var f = c.Find (match);
				if (f != null)
					return f;
			}
			return null;
		}

		internal override IEnumerable<View> Children { get { return children.ToList (); } }

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, WrapContent = -2, FillParent = -1;
			public int Width { get; set; }
			public int Height { get; set; }
			public LayoutParams (int width, int height) { Width = width; Height = height; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public int LeftMargin, TopMargin, RightMargin, BottomMargin;
			public MarginLayoutParams (int width, int height) : base (width, height) { }
			public void SetMargins (int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;
		LayoutInflater (Context c) { context = c; }

		public static LayoutInflater From (Context context) { return new LayoutInflater (context); }

		public View Inflate (int resource, ViewGroup root) { return Inflate (resource, root, root != null); }

		public View Inflate (int resource, ViewGroup root, bool attachToRoot)
		{
			var view = Layouts.Inflate (context, resource);
			if (root != null && attachToRoot) {
				root.AddView (view);
				return root;
			}
			return view;
		}
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		string TitleFormatted { get; }
		IMenuItem SetVisible (bool visible);
		IMenuItem SetTitle (string title);
		IMenuItem SetIcon (int iconRes);
	}

	public interface IMenu
	{
		IMenuItem GetItem (int index);
		IMenuItem FindItem (int id);
		int Size ();
	}

	public class MenuInflater : Java.Lang.Object
	{
		public void Inflate (int menuRes, IMenu menu) { Layouts.InflateMenu (menuRes, (StandIn.Menu)menu); }
	}

	public class Display : Java.Lang.Object
	{
		public int Width { get { return Phone.ScreenWidth; } }
		public int Height { get { return Phone.ScreenHeight; } }
		/// <summary>
		/// Nothing is filled in here, unlike Android; this stub's DisplayMetrics reads the screen
		/// size itself.
		/// </summary>
		public void GetMetrics (Android.Util.DisplayMetrics metrics) { }
	}

	public interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	public class Window : Java.Lang.Object
	{
		public Drawable BackgroundDrawable { get; private set; }
		public void SetBackgroundDrawable (Drawable d) { BackgroundDrawable = d; }
		public void SetSoftInputMode (SoftInput mode) { }
		public void RequestFeature (WindowFeatures f) { }
		public void SetLayout (int width, int height) { }
	}
}

namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get { return StandIn.Phone.ScreenWidth; } }
		public int HeightPixels { get { return StandIn.Phone.ScreenHeight; } }
		/// <summary>
		/// Fixed at 2 here whatever the screen, unlike Android, which reports the device's density.
		/// </summary>
		public float Density { get { return 2; } }
	}
}
