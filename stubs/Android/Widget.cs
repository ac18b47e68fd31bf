// Stand-in for Android.Widget of Mono.Android: widgets keep their state; lists and spinners build
// their rows through the app's own adapters, as Android does, for the headless phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using StandIn;

namespace Android.Widget
{
	public enum ToastLength { Short = 0, Long = 1 }
	public enum Orientation { Horizontal = 0, Vertical = 1 }
	public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

	public class TextView : View
	{
		public TextView (Context context) : base (context) { }
		public virtual string Text { get; set; }
		public string Hint { get; set; }
		public Color? TextColor { get; private set; }
		public float TextSize { get; set; }
		public Typeface Typeface { get; set; }
		public GravityFlags Gravity { get; set; }
		public void SetText (string text, BufferType type) { Text = text; }
		public void SetTextColor (Color color) { TextColor = color; }
		public void SetTypeface (Typeface tf, TypefaceStyle style) { Typeface = tf; }
		public override string StandInText ()
		{
			var s = string.IsNullOrEmpty (Text) ? (string.IsNullOrEmpty (Hint) ? "" : "(" + Hint + ")") : "\"" + Text + "\"";
			var colours = new List<string> ();
			if (TextColor.HasValue)
				colours.Add (TextColor.Value.ToString ());
			if (Background is ColorDrawable c)
				colours.Add ("bg " + c.Color);
			return s + (colours.Count > 0 ? " {" + string.Join (", ", colours) + "}" : "");
		}
		public enum BufferType { Normal = 0 }
	}

	public class EditText : TextView { public EditText (Context c) : base (c) { } }
	public class Button : TextView { public Button (Context c) : base (c) { } }

	public class CompoundButton : Button
	{
		bool isChecked;
		public CompoundButton (Context c) : base (c) { }
		public bool Checked {
			get { return isChecked; }
			set {
				if (isChecked == value)
					return;
				isChecked = value;
				CheckedChange?.Invoke (this, new CheckedChangeEventArgs (value));
				(ParentGroup as RadioGroup)?.ChildChecked (this);
			}
		}
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
		public override bool PerformClick ()
		{
			if (this is RadioButton)
				Checked = true;
			else
				Checked = !Checked;
			base.PerformClick ();
			return true;
		}
		public override string StandInText () { return base.StandInText () + (Checked ? " (checked)" : ""); }
		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs (bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; private set; }
		}
	}

	public class CheckBox : CompoundButton { public CheckBox (Context c) : base (c) { } }
	public class RadioButton : CompoundButton { public RadioButton (Context c) : base (c) { } }

	public class ImageView : View
	{
		public ImageView (Context context) : base (context) { }
		public Drawable Drawable { get; private set; }
		public ScaleType Scale { get; set; }
		public void SetImageResource (int resId) { Drawable = Phone.Current.LoadDrawable (resId); }
		public void SetImageBitmap (Bitmap bm) { Drawable = bm == null ? null : new BitmapDrawable (bm); }
		public void SetImageDrawable (Drawable d) { Drawable = d; }
		public void SetImageURI (Android.Net.Uri uri) { Drawable = uri == null ? null : new BitmapDrawable (BitmapFactory.DecodeFile (uri.Path)); }
		public void SetAdjustViewBounds (bool adjust) { }
		public void SetScaleType (ScaleType type) { Scale = type; }
		public override string StandInText ()
		{
			var s = Drawable == null ? null : "[" + Drawable + "]";
			var b = base.StandInText ();
			return b == null ? s : s + " " + b;
		}
		public enum ScaleType { CenterCrop, FitXy, FitCenter, Center }
	}

	public class ImageButton : ImageView { public ImageButton (Context c) : base (c) { } }

	public class LinearLayout : ViewGroup
	{
		public LinearLayout (Context c) : base (c) { }
		public Orientation Orientation { get; set; }
		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height) { }
			public float Weight;
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout (Context c) : base (c) { }
		public new class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height) { }
			public void AddRule (int verb) { }
		}
	}

	public class FrameLayout : ViewGroup { public FrameLayout (Context c) : base (c) { } }
	public class ScrollView : FrameLayout { public ScrollView (Context c) : base (c) { } }

	public class RadioGroup : LinearLayout
	{
		public RadioGroup (Context c) : base (c) { }
		public int CheckedRadioButtonId { get { return children.OfType<RadioButton> ().FirstOrDefault (r => r.Checked)?.Id ?? -1; } }
		public void Check (int id) { var r = FindViewById<RadioButton> (id); if (r != null) r.Checked = true; }
		internal void ChildChecked (CompoundButton b)
		{
			if (!b.Checked)
				return;
			foreach (var r in children.OfType<RadioButton> ().Where (r => r != b))
				r.Checked = false;
			CheckedChange?.Invoke (this, new CheckedChangeEventArgs (b.Id));
		}
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;
		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs (int id) { CheckedId = id; }
			public int CheckedId { get; private set; }
		}
	}

	public class RatingBar : View
	{
		public RatingBar (Context c) : base (c) { NumStars = 5; }
		public float Rating { get; set; }
		public int NumStars { get; set; }
		public override string StandInText () { return "(" + Rating + "/" + NumStars + ")"; }
	}

	public class ProgressBar : View { public ProgressBar (Context c) : base (c) { } }

	public interface IAdapter
	{
		int Count { get; }
		Java.Lang.Object GetItem (int position);
		long GetItemId (int position);
		View GetView (int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter { }
	public interface ISpinnerAdapter : IAdapter
	{
		View GetDropDownView (int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		internal event Action Changed;
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem (int position);
		public abstract long GetItemId (int position);
		public abstract View GetView (int position, View convertView, ViewGroup parent);
		public virtual View GetDropDownView (int position, View convertView, ViewGroup parent) { return GetView (position, convertView, parent); }
		public virtual void NotifyDataSetChanged () { Changed?.Invoke (); }
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this [int position] { get; }
		public override Java.Lang.Object GetItem (int position) { return Android.Runtime.JavaObject.Wrap (this [position]); }
	}

	public class ArrayAdapter<T> : BaseAdapter
	{
		readonly Context context;
		readonly int resource;
		int dropDownResource;
		readonly List<T> items;

		public ArrayAdapter (Context context, int resource, IList<T> objects)
		{
			this.context = context;
			this.resource = dropDownResource = resource;
			items = objects.ToList ();
		}

		public ArrayAdapter (Context context, int resource, T [] objects) : this (context, resource, (IList<T>)objects) { }
		public ArrayAdapter (Context context, int resource) : this (context, resource, new List<T> ()) { }

		public Context Context { get { return context; } }
		public override int Count { get { return items.Count; } }
		public override Java.Lang.Object GetItem (int position) { return Android.Runtime.JavaObject.Wrap (items [position]); }
		public override long GetItemId (int position) { return position; }
		public void SetDropDownViewResource (int res) { dropDownResource = res; }
		public int GetPosition (T item) { return items.IndexOf (item); }
		public void Add (T item) { items.Add (item); NotifyDataSetChanged (); }
		public void AddAll (ICollection<T> c) { items.AddRange (c); NotifyDataSetChanged (); }
		public void Clear () { items.Clear (); NotifyDataSetChanged (); }

		public override View GetView (int position, View convertView, ViewGroup parent) { return Row (resource, position, convertView); }
		public override View GetDropDownView (int position, View convertView, ViewGroup parent) { return Row (dropDownResource, position, convertView); }

		View Row (int res, int position, View convertView)
		{
			var view = convertView ?? LayoutInflater.From (context).Inflate (res, null, false);
			var text = view as TextView ?? view.Find (v => v is TextView) as TextView;
			text.Text = items [position]?.ToString ();
			return view;
		}
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView (Context c) : base (c) { }

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs (AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}

		public class ItemSelectedEventArgs : ItemClickEventArgs
		{
			public ItemSelectedEventArgs (AdapterView parent, View view, int position, long id) : base (parent, view, position, id) { }
		}
	}

	public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
	{
		T adapter;
		protected AdapterView (Context c) : base (c) { }

		public T Adapter {
			get { return adapter; }
			set {
				if (adapter is BaseAdapter old)
					old.Changed -= OnChanged;
				adapter = value;
				if (adapter is BaseAdapter b)
					b.Changed += OnChanged;
				OnAdapterSet ();
			}
		}

		void OnChanged () { Post (Layout); }
		protected virtual void OnAdapterSet () { Post (Layout); }
		internal abstract void Layout ();

		public event EventHandler<ItemClickEventArgs> ItemClick;

		internal void RaiseItemClick (int position)
		{
			var view = position >= 0 && position < Adapter.Count ? Adapter.GetView (position, null, this) : null;
			ItemClick?.Invoke (this, new ItemClickEventArgs (this, view, position, position));
		}
	}

	public class AbsListView : AdapterView<IListAdapter>
	{
		public AbsListView (Context c) : base (c) { }

		public int FirstVisiblePosition { get; private set; }
		public int LastVisiblePosition { get { return Adapter == null ? -1 : Math.Min (Adapter.Count, FirstVisiblePosition + Phone.ListRows) - 1; } }
		public override int Height { get { return Phone.ListRows * 100; } }
		internal readonly Dictionary<int, bool> checkedItems = new Dictionary<int, bool> ();

		public void SetSelection (int position) { FirstVisiblePosition = Math.Max (0, position); Post (Layout); }
		/// <summary>A new adapter shows its list from the top.</summary>
		protected override void OnAdapterSet () { FirstVisiblePosition = 0; base.OnAdapterSet (); }
		public void SetItemChecked (int position, bool value) { checkedItems [position] = value; }

		internal override void Layout ()
		{
			RemoveAllViews ();
			if (Adapter == null)
				return;
			FirstVisiblePosition = Math.Max (0, Math.Min (FirstVisiblePosition, Adapter.Count - 1));
			for (int i = FirstVisiblePosition; i <= LastVisiblePosition; i++)
				AddView (Adapter.GetView (i, null, this));
		}

		/// <summary>The user flings to the end of the list, and it comes to rest there.</summary>
		internal void ScrollToEnd ()
		{
			if (Adapter != null)
				FirstVisiblePosition = Math.Max (0, Adapter.Count - Phone.ListRows);
			Layout ();
			ScrollStateChanged?.Invoke (this, new ScrollStateChangedEventArgs (this, ScrollState.TouchScroll));
			ScrollStateChanged?.Invoke (this, new ScrollStateChangedEventArgs (this, ScrollState.Idle));
		}

		public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

		public class ScrollStateChangedEventArgs : EventArgs
		{
			public ScrollStateChangedEventArgs (AbsListView view, ScrollState state) { View = view; ScrollState = state; }
			public AbsListView View { get; private set; }
			public ScrollState ScrollState { get; private set; }
		}
	}

	public class ListView : AbsListView { public ListView (Context c) : base (c) { } }

	public class Spinner : AdapterView<ISpinnerAdapter>
	{
		int selected, reported = -1;
		bool pending;

		public Spinner (Context c) : base (c) { }

		public int SelectedItemPosition { get { return Adapter == null || Adapter.Count == 0 ? -1 : selected; } }
		public Java.Lang.Object SelectedItem { get { return SelectedItemPosition < 0 ? null : Adapter.GetItem (selected); } }
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		protected override void OnAdapterSet () { selected = 0; reported = -1; base.OnAdapterSet (); Notify (); }

		public void SetSelection (int position)
		{
			if (position == selected)
				return;
			selected = position;
			Notify ();
		}

		void Notify ()
		{
			if (pending)
				return;
			pending = true;
			Post (() => {
				pending = false;
				if (SelectedItemPosition < 0 || selected == reported)
					return;
				reported = selected;
				Layout ();
				ItemSelected?.Invoke (this, new ItemSelectedEventArgs (this, GetChildAt (0), selected, selected));
			});
		}

		internal override void Layout ()
		{
			RemoveAllViews ();
			if (SelectedItemPosition >= 0)
				AddView (Adapter.GetView (selected, null, this));
		}

		/// <summary>The texts of the drop-down rows, as the user sees them when the spinner opens.</summary>
		internal List<string> Items ()
		{
			var list = new List<string> ();
			for (int i = 0; Adapter != null && i < Adapter.Count; i++)
				list.Add (ViewText.Of (Adapter.GetDropDownView (i, null, this)));
			return list;
		}

		public override string StandInText () { return "\"" + ViewText.Of (GetChildAt (0)) + "\""; }
		public override IEnumerable<View> StandInVisibleChildren () { return Enumerable.Empty<View> (); }
	}

	public class Toast : Java.Lang.Object
	{
		readonly string text;
		Toast (string t) { text = t; }
		public static Toast MakeText (Context context, string text, ToastLength duration) { return new Toast (text); }
		public void Show () { Phone.Current.ShowToast (text); }
	}

	public class PopupMenu : Java.Lang.Object
	{
		readonly Context context;
		public PopupMenu (Context context, View anchor) { this.context = context; Menu = new StandIn.Menu (); MenuInflater = new MenuInflater (); }
		public IMenu Menu { get; private set; }
		public MenuInflater MenuInflater { get; private set; }
		public void Show () { Phone.Current.Ui.Run (() => Phone.Current.OpenMenu = this); }
		public void Dismiss () { if (Phone.Current.OpenMenu == this) Phone.Current.OpenMenu = null; }
		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
		internal void Click (IMenuItem item) { Dismiss (); MenuItemClick?.Invoke (this, new MenuItemClickEventArgs (item)); }
		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs (IMenuItem item) { Item = item; }
			public IMenuItem Item { get; private set; }
			public bool Handled { get; set; }
		}
	}
}

namespace Android.Runtime
{
	/// <summary>A .NET value handed to Java code (a spinner's item); Instance is the value.</summary>
	public class JavaObject : Java.Lang.Object
	{
		public object Instance { get; private set; }
		public static Java.Lang.Object Wrap (object o)
		{
			return o == null ? null : o is Java.Lang.Object j ? j : o is string s ? new Java.Lang.String (s) : new JavaObject { Instance = o };
		}
		public override string ToString () { return Instance.ToString (); }
	}
}
