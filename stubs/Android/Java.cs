// Stand-in for the Java side of Mono.Android: Java.Lang (Object, String, Class), Java.IO.File,
// Org.Json.JSONObject and Android.Runtime (JNIEnv, attributes). Objects live in .NET only; a
// handle is a number that finds its object again, and JNIEnv sets the object's .NET field.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace Java.Lang
{
	public interface ICharSequence
	{
		string ToString ();
	}

	public class Object : IDisposable
	{
		static long nextHandle;
		static readonly Dictionary<IntPtr, WeakReference<Object>> handles = new Dictionary<IntPtr, WeakReference<Object>> ();
		IntPtr handle;

		public IntPtr Handle {
			get {
				if (handle == IntPtr.Zero) {
					handle = new IntPtr (Interlocked.Increment (ref nextHandle));
					lock (handles)
						handles [handle] = new WeakReference<Object> (this);
				}
				return handle;
			}
		}

		public Class Class { get { return Class.Of (GetType ()); } }

		internal static Object FromHandle (IntPtr h)
		{
			lock (handles)
				return handles.TryGetValue (h, out var w) && w.TryGetTarget (out var o) ? o : null;
		}

		/// <summary>
		/// Does nothing here: Handle stays and FromHandle still finds the object. Mono.Android
		/// releases the Java peer and sets Handle to zero.
		/// </summary>
		public void Dispose () { }

		public static explicit operator string (Object o) { return o?.ToString (); }
		public static implicit operator Object (string s) { return s == null ? null : new String (s); }
		public static implicit operator Object (int i) { return Android.Runtime.JavaObject.Wrap (i); }
	}

	public sealed class Class : Object
	{
		static readonly Dictionary<Type, Class> classes = new Dictionary<Type, Class> ();
		public Type Type { get; private set; }

		public static Class Of (Type t)
		{
			lock (classes) {
				if (!classes.TryGetValue (t, out var c))
					classes [t] = c = new Class { Type = t };
				return c;
			}
		}

		public string Name { get { return Type.FullName; } }
	}

	public sealed class String : Object, ICharSequence
	{
		readonly string value;
		public String (string s) { value = s; }
		public override string ToString () { return value; }
	}

	public class ClassLoader : Object { }

	public class Short : Object
	{
		public short Value;
		public Short (short v) { Value = v; }
		public override string ToString () { return Value.ToString (); }
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public string Path { get; private set; }
		public File (string path) { Path = path; }
		public File (File dir, string name) { Path = System.IO.Path.Combine (dir.Path, name); }
		public File (string dir, string name) { Path = System.IO.Path.Combine (dir, name); }
		public string AbsolutePath { get { return System.IO.Path.GetFullPath (Path); } }
		public string Name { get { return System.IO.Path.GetFileName (Path); } }
		public bool Exists () { return System.IO.File.Exists (Path) || System.IO.Directory.Exists (Path); }
		/// <summary>
		/// Always true; Java's mkdirs gives false when the folder already exists.
		/// </summary>
		public bool Mkdirs () { System.IO.Directory.CreateDirectory (Path); return true; }
		public bool Delete ()
		{
			// Only files are deleted; Java's delete also removes an empty folder.
			if (!System.IO.File.Exists (Path))
				return false;
			System.IO.File.Delete (Path);
			return true;
		}
		public override string ToString () { return Path; }
	}
}

namespace Org.Json
{
	public class JSONObject : Java.Lang.Object
	{
		readonly Dictionary<string, string> values = new Dictionary<string, string> ();
		public JSONObject () { }
		public JSONObject (IDictionary<string, string> v) { values = new Dictionary<string, string> (v); }
		public JSONObject Put (string name, string value) { values [name] = value; return this; }
		public string GetString (string name)
		{
			if (!values.TryGetValue (name, out var v))
				throw new Java.Lang.Exception ("No value for " + name);
			return v;
		}
	}
}

namespace Java.Lang
{
	public class Exception : System.Exception
	{
		public Exception () { }
		public Exception (string message) : base (message) { }
	}
}

namespace Android.Runtime
{
	[AttributeUsage (AttributeTargets.Assembly)]
	public class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute (string fullName) { FullName = fullName; }
		public string FullName { get; }
		public bool IsApplication { get; set; }
	}

	[AttributeUsage (AttributeTargets.All)]
	public class PreserveAttribute : Attribute
	{
		public bool AllMembers { get; set; }
	}

	public interface IParcelable { }

	public enum GCHandleType { }

	/// <summary>Fields are found by name among the .NET fields of the object's class and its bases.</summary>
	public static class JNIEnv
	{
		static readonly List<string> fieldNames = new List<string> ();

		public static IntPtr GetFieldID (IntPtr classRef, string name, string signature)
		{
			// classRef and signature are not read, so a field name gets one ID in every class: its
			// place in the list plus one.
			lock (fieldNames) {
				if (!fieldNames.Contains (name))
					fieldNames.Add (name);
				return new IntPtr (fieldNames.IndexOf (name) + 1);
			}
		}

		public static void SetField (IntPtr handle, IntPtr fieldId, IntPtr value)
		{
			var obj = Java.Lang.Object.FromHandle (handle);
			string name;
			lock (fieldNames)
				name = fieldNames [(int)fieldId - 1];
			for (var t = obj.GetType (); t != null; t = t.BaseType) {
				var f = t.GetField (name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) {
					f.SetValue (obj, value == IntPtr.Zero ? null : Java.Lang.Object.FromHandle (value));
					return;
				}
			}
			throw new MissingFieldException (obj.GetType ().Name, name);
		}
	}
}
