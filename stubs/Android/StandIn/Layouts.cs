// The headless phone's resources: the app's R (found through ResourceDesignerAttribute), layouts
// read from Resources/layout/NAME.axml next to the app's dll, menus and drawables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

namespace StandIn
{
	public class ResourceTable
	{
		readonly Dictionary<string, Dictionary<string, int>> byName = new Dictionary<string, Dictionary<string, int>> ();
		readonly Dictionary<string, Dictionary<int, string>> byId = new Dictionary<string, Dictionary<int, string>> ();
		public string Folder { get; private set; }

		public ResourceTable (Assembly app)
		{
			Folder = Path.Combine (Path.GetDirectoryName (app.Location), "Resources");
			var attr = app.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute> ();
			var r = app.GetType (attr.FullName, true);
			Add ("Id", typeof (Android.Resource.Id));
			Add ("Layout", typeof (Android.Resource.Layout));
			foreach (var kind in r.GetNestedTypes ())
				Add (kind.Name, kind);
		}

		void Add (string kind, Type t)
		{
			if (!byName.ContainsKey (kind)) {
				byName [kind] = new Dictionary<string, int> ();
				byId [kind] = new Dictionary<int, string> ();
			}
			foreach (var f in t.GetFields (BindingFlags.Public | BindingFlags.Static).Where (f => f.FieldType == typeof (int))) {
				var name = t.DeclaringType == typeof (Android.Resource) ? char.ToLower (f.Name [0]) + f.Name.Substring (1) : f.Name;
				byName [kind] [name] = (int)f.GetValue (null);
				byId [kind] [(int)f.GetValue (null)] = name;
			}
		}

		public string Name (string kind, int id) { return byId.TryGetValue (kind, out var d) && d.TryGetValue (id, out var n) ? n : null; }
		public int Id (string kind, string name)
		{
			if (byName.TryGetValue (kind, out var d) && d.TryGetValue (name, out var id))
				return id;
			throw new ArgumentException ("No " + kind + " named " + name);
		}
	}

	public static class Layouts
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
		static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type> ();

		static Type ViewType (string element)
		{
			var name = element.Substring (element.LastIndexOf ('.') + 1);
			lock (viewTypes) {
				if (!viewTypes.TryGetValue (name, out var t)) {
					t = AppDomain.CurrentDomain.GetAssemblies ().SelectMany (a => { try { return a.GetTypes (); } catch (ReflectionTypeLoadException e) { return e.Types.Where (x => x != null).ToArray (); } })
						.FirstOrDefault (x => x.Name == name && typeof (View).IsAssignableFrom (x) && !x.IsAbstract)
						?? throw new InvalidOperationException ("No view class " + element);
					viewTypes [name] = t;
				}
				return t;
			}
		}

		public static View Inflate (Context context, int layoutId)
		{
			var phone = Phone.Current;
			if (layoutId == Android.Resource.Layout.SimpleSpinnerItem || layoutId == Android.Resource.Layout.SimpleSpinnerDropDownItem || layoutId == Android.Resource.Layout.SimpleListItem1)
				return new TextView (context) { Id = Android.Resource.Id.Text1 };
			var name = phone.R.Name ("Layout", layoutId) ?? throw new ArgumentException ("No layout " + layoutId);
			var doc = XDocument.Load (Path.Combine (phone.R.Folder, "layout", name + ".axml"));
			return Build (context, doc.Root);
		}

		static View Build (Context context, XElement e)
		{
			var phone = Phone.Current;
			View v;
			if (e.Name.LocalName == "fragment")
				v = new FragmentPlace (context, (string)e.Attribute ("class") ?? (string)e.Attribute (android + "name"));
			else
				v = (View)Activator.CreateInstance (ViewType (e.Name.LocalName), context);
			foreach (var a in e.Attributes ().Where (a => a.Name.Namespace == android)) {
				var value = a.Value;
				// Only these android: attributes are read, so sizes, margins, styles, onClick and
				// the rest have no effect. Text and hint are kept as written, so @string/name
				// shows as that text, where Android looks the string up.
				switch (a.Name.LocalName) {
				case "id":
					v.Id = phone.R.Id ("Id", value.Substring (value.IndexOf ('/') + 1));
					break;
				case "text":
					((TextView)v).Text = value;
					break;
				case "hint":
					((TextView)v).Hint = value;
					break;
				case "visibility":
					v.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
					break;
				case "checked":
					((CompoundButton)v).Checked = value == "true";
					break;
				case "orientation":
					((LinearLayout)v).Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
					break;
				case "background":
					// @color/name is looked up among the drawables here and throws when none has
					// that name; Android resolves colour resources too.
					v.Background = value.StartsWith ("#") ? new ColorDrawable (Android.Graphics.Color.ParseColor (value)) : phone.LoadDrawable (phone.R.Id ("Drawable", value.Substring (value.IndexOf ('/') + 1)));
					break;
				}
			}
			foreach (var child in e.Elements ())
				((ViewGroup)v).AddView (Build (context, child));
			return v;
		}

		/// <summary>A &lt;fragment class="..."&gt; of a layout: the fragment is added in its place.</summary>
		public class FragmentPlace : FrameLayout
		{
			public FragmentPlace (Context c, string javaClass) : base (c) { JavaClass = javaClass; }
			public string JavaClass { get; private set; }
		}

		public static void AddDeclaredFragments (Activity activity, FragmentManager manager, View root)
		{
			var places = new List<FragmentPlace> ();
			Collect (root, places);
			foreach (var p in places) {
				var name = p.JavaClass.Substring (p.JavaClass.LastIndexOf ('.') + 1);
				var type = AppDomain.CurrentDomain.GetAssemblies ().SelectMany (a => a.GetTypes ()).First (t => t.Name == name && typeof (Fragment).IsAssignableFrom (t));
				manager.Add (p.Id, (Fragment)Activator.CreateInstance (type), null, p);
			}
		}

		static void Collect (View v, List<FragmentPlace> places)
		{
			if (v is FragmentPlace p)
				places.Add (p);
			foreach (var c in v.Children)
				Collect (c, places);
		}

		public static void InflateMenu (int menuId, Menu menu)
		{
			var phone = Phone.Current;
			var doc = XDocument.Load (Path.Combine (phone.R.Folder, "menu", phone.R.Name ("Menu", menuId) + ".xml"));
			// Only the id and title of each top-level item are read. android:visible, icons,
			// groups and sub-menus are dropped, so every item starts visible.
			foreach (var item in doc.Root.Elements ("item")) {
				var id = (string)item.Attribute (android + "id");
				menu.Items.Add (new MenuItem (id == null ? 0 : phone.R.Id ("Id", id.Substring (id.IndexOf ('/') + 1)), (string)item.Attribute (android + "title")));
			}
		}

		public static Drawable LoadDrawable (int id)
		{
			var phone = Phone.Current;
			var name = phone.R.Name ("Drawable", id) ?? throw new ArgumentException ("No drawable " + id);
			var file = Path.Combine (phone.R.Folder, "drawable", name + ".xml");
			if (File.Exists (file)) {
				var doc = XDocument.Load (file);
				if (doc.Root.Name.LocalName == "animation-list")
					return new AnimationDrawable (name, doc.Root.Elements ("item").Select (i => ((string)i.Attribute (android + "drawable")).Split ('/').Last ()).ToArray ());
			}
			// An image file or any other drawable XML is only its name here, with nothing decoded;
			// Android builds a BitmapDrawable, a shape or whatever the file describes.
			return new ResourceDrawable (name);
		}
	}

	public class MenuItem : Java.Lang.Object, IMenuItem
	{
		public MenuItem (int id, string title) { ItemId = id; Title = title; Visible = true; }
		public int ItemId { get; private set; }
		public string Title { get; private set; }
		public bool Visible { get; private set; }
		public string TitleFormatted { get { return Title; } }
		public IMenuItem SetVisible (bool visible) { Visible = visible; return this; }
		public IMenuItem SetTitle (string title) { Title = title; return this; }
		public IMenuItem SetIcon (int iconRes) { return this; }
		public override string ToString () { return Title; }
	}

	public class Menu : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem> ();
		public IMenuItem GetItem (int index) { return Items [index]; }
		public IMenuItem FindItem (int id) { return Items.FirstOrDefault (i => i.ItemId == id); }
		public int Size () { return Items.Count; }
	}
}
