// The headless phone's screen (plain text) and its commands, as README.md lists them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace StandIn
{
	public partial class Phone
	{
		/// <summary>The screen as text; what was shown once (toasts, what went outside, crashes) is then cleared.</summary>
		public string Screen () { return Ui.Call (() => Render (true)); }

		string Render (bool consume)
		{
			var sb = new StringBuilder ();
			var top = stack.LastOrDefault ();
			if (top == null)
				sb.AppendLine ("(app closed)");
			else {
				sb.AppendLine (top.GetType ().Name);
				Tree (top.Content, 1, sb);
			}
			foreach (var d in Dialogs (top)) {
				sb.AppendLine ("dialog:");
				if (d is AlertDialog a && ((ViewGroup)d.Content).ChildCount == 0) {
					if (a.Title != null)
						sb.AppendLine ("  \"" + a.Title + "\"");
					if (a.Message != null)
						sb.AppendLine ("  \"" + a.Message + "\"");
					foreach (var b in a.Buttons)
						sb.AppendLine ("  Button \"" + b.Key + "\"");
				} else
					Tree (d.Content, 1, sb);
			}
			if (OpenMenu != null) {
				sb.AppendLine ("menu:");
				foreach (var i in ((Menu)OpenMenu.Menu).Items.Where (i => i.Visible))
					sb.AppendLine ("  \"" + i.Title + "\"");
			}
			Once (sb, toasts, "toast: \"{0}\"", consume);
			lock (notifications) {
				int n = 1;
				foreach (var kv in notifications)
					sb.AppendLine ("notification " + n++ + ": \"" + kv.Value.Title + "\" \"" + kv.Value.Text + "\"");
			}
			Once (sb, outside, "outside the app: {0}", consume);
			Once (sb, crashes, "CRASH: {0}", consume);
			if (pending != null)
				sb.AppendLine ("waiting for the app outside: " + pending.Intent);
			return sb.ToString ();
		}

		static void Once (StringBuilder sb, List<string> list, string format, bool consume)
		{
			lock (list) {
				foreach (var s in list)
					sb.AppendLine (string.Format (format, s));
				if (consume)
					list.Clear ();
			}
		}

		/// <summary>
		/// A dialog whose context is not an Activity shows over every activity here. Android shows
		/// a dialog only in an activity's window and throws BadTokenException for one made with the
		/// application context.
		/// </summary>
		IEnumerable<Dialog> Dialogs (Activity top) { return dialogs.Where (d => d.Context == top || !(d.Context is Activity)).ToList (); }

		void Tree (View v, int depth, StringBuilder sb)
		{
			if (v.Visibility != ViewStates.Visible)
				return;
			var id = v.Id != 0 ? R.Name ("Id", v.Id) : null;
			var text = v.StandInText ();
			if (id != null || !string.IsNullOrEmpty (text)) {
				sb.Append (new string (' ', 2 * depth)).Append (v.GetType ().Name);
				if (id != null)
					sb.Append (" #").Append (id);
				if (!string.IsNullOrEmpty (text))
					sb.Append (' ').Append (text);
				if (!v.Enabled)
					sb.Append (" (disabled)");
				sb.AppendLine ();
				depth++;
			}
			var list = v as AbsListView;
			int row = list?.FirstVisiblePosition ?? 0;
			foreach (var c in v.StandInVisibleChildren ()) {
				if (list != null) {
					sb.Append (new string (' ', 2 * depth)).AppendLine ("row " + row++ + ":");
					Tree (c, depth + 1, sb);
				} else
					Tree (c, depth, sb);
			}
		}

		/// <summary>The views the user can reach: the top dialog's (dialogs are modal), else the activity's.</summary>
		IEnumerable<View> Visible ()
		{
			var top = stack.LastOrDefault ();
			var root = Dialogs (top).LastOrDefault ()?.Content ?? top?.Content;
			return root == null ? Enumerable.Empty<View> () : Walk (root);
		}

		static IEnumerable<View> Walk (View v)
		{
			if (v.Visibility != ViewStates.Visible)
				yield break;
			yield return v;
			foreach (var c in v.StandInVisibleChildren ())
				foreach (var x in Walk (c))
					yield return x;
		}

		View Target (string spec)
		{
			if (spec.StartsWith ("\"")) {
				var text = spec.Trim ('"');
				return Visible ().FirstOrDefault (v => v is TextView t && t.Text == text) ?? throw new ArgumentException ("Nothing on screen shows \"" + text + "\"");
			}
			int id = R.Id ("Id", spec);
			return Visible ().FirstOrDefault (v => v.Id == id) ?? throw new ArgumentException ("No visible view #" + spec + " on this screen:\n" + Render (false));
		}

		void Tap (View v)
		{
			// A tap on a disabled view fails the command here; Android simply ignores it.
			if (!v.Enabled)
				throw new InvalidOperationException ("#" + R.Name ("Id", v.Id) + " is disabled");
			if (v is CompoundButton) {
				v.PerformClick ();
				return;
			}
			for (var x = v; x != null; x = x.Parent as View) {
				if (x.HasClick) {
					x.PerformClick ();
					return;
				}
				if (x.Parent is AbsListView list) {
					list.RaiseItemClick (list.FirstVisiblePosition + list.IndexOfChild (x));
					return;
				}
			}
		}

		static List<string> Split (string line)
		{
			return Regex.Matches (line, "[^\\s\"]*\"[^\"]*\"|\\S+").Select (m => m.Value).ToList ();
		}

		/// <summary>Runs one command line; returns what it prints (the screen for screen and expect).</summary>
		public string Run (string line)
		{
			var args = Split (line);
			if (args.Count == 0)
				return "";
			string Arg (int i) { return args [i].Trim ('"'); }
			double Num (int i) { return double.Parse (args [i], CultureInfo.InvariantCulture); }
			string output = "";
			if (args [0] != "screen" && args [0] != "expect" && args [0] != "wait" && args [0] != "back")
				WaitWhileLoading ();
			switch (args [0]) {
			case "screen":
				WaitIdle ();
				return Screen ();
			case "tap":
				Ui.Call (() => { Tap (Target (args [1])); return 0; });
				break;
			case "type":
				Ui.Call (() => {
					var v = Target (args [1]);
					var value = string.Join (" ", args.Skip (2).Select ((a, i) => a.Trim ('"')));
					if (v is RatingBar r)
						r.Rating = float.Parse (value, CultureInfo.InvariantCulture);
					else
						((TextView)v).Text = value;
					return 0;
				});
				break;
			case "pick":
				Ui.Call (() => {
					var s = (Spinner)Target (args [1]);
					int i = s.Items ().IndexOf (Arg (2));
					if (i < 0)
						throw new ArgumentException ("#" + args [1] + " has no item \"" + Arg (2) + "\": " + string.Join (" | ", s.Items ()));
					s.SetSelection (i);
					return 0;
				});
				break;
			case "item":
				Ui.Call (() => { ((AbsListView)Target (args [1])).RaiseItemClick (int.Parse (args [2])); return 0; });
				break;
			case "scroll":
				Ui.Call (() => { ((AbsListView)Target (args [1])).ScrollToEnd (); return 0; });
				break;
			case "refresh":
				Ui.Call (() => { ((Android.Support.V4.Widget.SwipeRefreshLayout)Target (args [1])).Pull (); return 0; });
				break;
			case "check":
				Ui.Call (() => { ((CompoundButton)Target (args [1])).Checked = true; return 0; });
				break;
			case "tab":
				Ui.Call (() => {
					var tabs = Visible ().OfType<ITabs> ().FirstOrDefault () ?? throw new ArgumentException ("No tabs on screen");
					tabs.SelectTab (int.Parse (args [1]));
					return 0;
				});
				break;
			case "menu":
				Ui.Call (() => {
					var menu = OpenMenu ?? throw new InvalidOperationException ("No menu is open");
					var item = ((Menu)menu.Menu).Items.FirstOrDefault (i => i.Visible && i.Title == Arg (1)) ?? throw new ArgumentException ("The menu has no item \"" + Arg (1) + "\"");
					menu.Click (item);
					return 0;
				});
				break;
			case "back":
				Ui.Call (() => { Back (); return 0; });
				break;
			case "answer":
				Answer (args [1], args.Skip (2).Select (a => a.Trim ('"')).ToArray ());
				break;
			case "maptap":
				Ui.Call (() => {
					var map = Visible ().OfType<IMapTap> ().FirstOrDefault () ?? throw new ArgumentException ("No map on screen");
					map.Tap (Num (1), Num (2));
					return 0;
				});
				break;
			case "location":
				SetLocation (Num (1), Num (2));
				break;
			case "push":
				var data = new Bundle ();
				foreach (var kv in args.Skip (1)) {
					int eq = kv.IndexOf ('=');
					data.PutString (kv.Substring (0, eq), kv.Substring (eq + 1).Trim ('"'));
				}
				Push (data);
				break;
			case "notification":
				TapNotification (int.Parse (args [1]));
				break;
			case "offline":
				Online = false;
				break;
			case "online":
				Online = true;
				break;
			case "wait":
				Thread.Sleep (int.Parse (args [1]));
				break;
			case "expect":
				return Expect (Arg (1), args.Count > 2 ? int.Parse (args [2]) : 15);
			default:
				throw new ArgumentException ("Unknown command " + args [0]);
			}
			WaitIdle ();
			return output;
		}

		/// <summary>Waits until the text is on screen, then returns the screen; throws with the screen when it does not come.</summary>
		public string Expect (string text, int seconds = 15)
		{
			var sw = System.Diagnostics.Stopwatch.StartNew ();
			while (true) {
				WaitIdle (100);
				var seen = Ui.Call (() => Render (false));
				if (seen.Contains (text))
					return Screen ();
				if (sw.Elapsed.TotalSeconds > seconds)
					throw new TimeoutException ("\"" + text + "\" did not come on screen in " + seconds + " s:\n" + Screen ());
				Thread.Sleep (100);
			}
		}

		/// <summary>The user waits while a progress dialog shows (up to 20 s): nothing can be tapped under it.</summary>
		void WaitWhileLoading ()
		{
			var sw = System.Diagnostics.Stopwatch.StartNew ();
			while (Ui.Call (() => Dialogs (stack.LastOrDefault ()).LastOrDefault () is ProgressDialog) && sw.Elapsed.TotalSeconds < 20) {
				Thread.Sleep (100);
				WaitIdle (100);
			}
		}

		void Back ()
		{
			var top = stack.LastOrDefault ();
			if (OpenMenu != null) {
				OpenMenu = null;
				return;
			}
			var d = Dialogs (top).LastOrDefault ();
			if (d != null) {
				if (d.Cancelable)
					CloseDialog (d);
				return;
			}
			if (pending != null) {
				Answer ("cancel");
				return;
			}
			top?.OnBackPressed ();
		}
	}
}

namespace StandIn
{
	public static class ViewText
	{
		/// <summary>The texts a view shows, its own and its children's, as one line.</summary>
		public static string Of (View v)
		{
			if (v == null || v.Visibility != ViewStates.Visible)
				return "";
			var parts = new List<string> ();
			if (v is TextView t && !string.IsNullOrEmpty (t.Text))
				parts.Add (t.Text);
			parts.AddRange (v.StandInVisibleChildren ().Select (Of).Where (s => s != ""));
			return string.Join (" ", parts);
		}
	}
}
