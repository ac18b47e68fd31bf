// Stand-in for the Facebook SDK binding (Xamarin.Facebook, Xamarin.Facebook.Login), a sign-in service:
// plain. Login opens the Facebook app for a result (intent com.facebook.LOGIN, request code 64206),
// which the phone's `answer facebook "NAME" EMAIL` or `answer cancel` answers; the activity hands the
// result to the callback manager, which calls the registered callback. The signed-in account is the
// current access token, kept in the phone's data folder as the SDK keeps it; the Graph "me" request
// answers its name and email.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Org.Json;
using StandIn;

namespace Xamarin.Facebook
{
	public static class FacebookSdk
	{
		public static void SdkInitialize (Context applicationContext) { }
	}

	public class FacebookException : Java.Lang.Exception
	{
		public FacebookException (string message) : base (message) { }
	}

	public class AccessToken : Java.Lang.Object
	{
		internal readonly string Name, Email;
		internal AccessToken (string name, string email) { Name = name; Email = email; }

		static string File { get { return Path.Combine (Phone.Current.DataDir, "facebook", "access_token"); } }

		/// <summary>The account signed in with Facebook on this phone, or null.</summary>
		public static AccessToken CurrentAccessToken {
			get {
				var lines = System.IO.File.Exists (File) ? System.IO.File.ReadAllLines (File) : null;
				return lines != null && lines.Length >= 2 ? new AccessToken (lines [0], lines [1]) : null;
			}
			internal set {
				Directory.CreateDirectory (Path.GetDirectoryName (File));
				System.IO.File.WriteAllLines (File, new [] { value.Name, value.Email });
			}
		}
	}

	public interface IFacebookCallback
	{
		void OnSuccess (Java.Lang.Object result);
		void OnCancel ();
		void OnError (FacebookException error);
	}

	public interface ICallbackManager
	{
		bool OnActivityResult (int requestCode, int resultCode, Intent data);
	}

	public static class CallbackManagerFactory
	{
		public static ICallbackManager Create () { return new CallbackManager (); }
	}

	class CallbackManager : Java.Lang.Object, ICallbackManager
	{
		internal IFacebookCallback Callback;

		/// <summary>The login's result: data carries the "name" and "email" the user signed in with.</summary>
		public bool OnActivityResult (int requestCode, int resultCode, Intent data)
		{
			if (requestCode != Login.LoginManager.RequestCode)
				return false;
			var name = data?.GetStringExtra ("name");
			var email = data?.GetStringExtra ("email");
			if (resultCode == (int)Result.Canceled)
				Callback?.OnCancel ();
			else if (resultCode != (int)Result.Ok || name == null || email == null)
				Callback?.OnError (new FacebookException ("Login failed"));
			else {
				var token = new AccessToken (name, email);
				AccessToken.CurrentAccessToken = token;
				Callback?.OnSuccess (new Login.LoginResult (token));
			}
			return true;
		}
	}

	public class GraphResponse : Java.Lang.Object { }

	public class GraphRequest : Java.Lang.Object
	{
		readonly AccessToken token;
		readonly IGraphJSONObjectCallback callback;
		GraphRequest (AccessToken t, IGraphJSONObjectCallback cb) { token = t; callback = cb; }

		public Bundle Parameters { get; set; }

		public static GraphRequest NewMeRequest (AccessToken accessToken, IGraphJSONObjectCallback callback) { return new GraphRequest (accessToken, callback); }

		/// <summary>The answer comes on the UI thread: the signed-in account's name and email (null without a token).</summary>
		public void ExecuteAsync ()
		{
			var json = token == null ? null : new JSONObject ().Put ("name", token.Name).Put ("email", token.Email);
			Phone.Current.Ui.Post (() => callback.OnCompleted (json, new GraphResponse ()));
		}

		public interface IGraphJSONObjectCallback
		{
			void OnCompleted (JSONObject json, GraphResponse response);
		}
	}
}

namespace Xamarin.Facebook.Login
{
	public class LoginResult : Java.Lang.Object
	{
		internal LoginResult (AccessToken token) { AccessToken = token; }
		public AccessToken AccessToken { get; private set; }
	}

	public class LoginManager : Java.Lang.Object
	{
		internal const int RequestCode = 64206;
		LoginManager () { }
		public static LoginManager Instance { get; } = new LoginManager ();

		public void RegisterCallback (ICallbackManager callbackManager, IFacebookCallback callback) { ((CallbackManager)callbackManager).Callback = callback; }

		/// <summary>Opens the Facebook app for its result; the activity's OnActivityResult gets it.</summary>
		public void LogInWithReadPermissions (Activity activity, ICollection<string> permissions)
		{
			activity.StartActivityForResult (new Intent ("com.facebook.LOGIN").PutExtra ("permissions", permissions.ToArray ()), RequestCode);
		}
	}
}
