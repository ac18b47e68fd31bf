using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Telephony;

using Newtonsoft.Json;

namespace MivaTec
{
	/// <summary>
	/// Helpers shared by the whole app: the settings (one SharedPreferences file), the stored
	/// account, error messages for the user, form checks, categories and pictures.
	/// </summary>
	public static class Utils
	{
		#region settings

		static ISharedPreferences Preferences {
			get { return Application.Context.GetSharedPreferences ("MivaTec", FileCreationMode.Private); }
		}

		/// <summary>
		/// Returns null when the key was never saved (callers test for null or empty).
		/// </summary>
		public static string GetSetting (string key)
		{
			return Preferences.GetString (key, null);
		}

		public static void SaveSetting (string key, string value)
		{
			ISharedPreferencesEditor editor = Preferences.Edit ();
			editor.PutString (key, value);
			editor.Commit ();
		}

		public static void DeleteSetting (string key)
		{
			ISharedPreferencesEditor editor = Preferences.Edit ();
			editor.Remove (key);
			editor.Commit ();
		}

		#endregion

		#region account

		static ISharedPreferences Account (Context ctx)
		{
			return ctx.GetSharedPreferences ("MivaTecAccount", FileCreationMode.Private);
		}

		public static void SaveCredentials (Context ctx, string login, string token)
		{
			ISharedPreferencesEditor editor = Account (ctx).Edit ();
			editor.PutString ("login", login);
			editor.PutString ("token", token);
			editor.Commit ();
		}

		public static string GetToken (Context ctx)
		{
			return Account (ctx).GetString ("token", null);
		}

		public static void DeleteAccount (Context ctx)
		{
			ISharedPreferencesEditor editor = Account (ctx).Edit ();
			editor.Remove ("login");
			editor.Remove ("token");
			editor.Commit ();
		}

		#endregion

		#region errors

		/// <summary>
		/// A network failure (also when wrapped by .Result or a Task) gives the connection message,
		/// anything else the generic one.
		/// </summary>
		public static string HandleExceptionMessage (Exception ex)
		{
			while (ex is AggregateException && ex.InnerException != null) {
				ex = ex.InnerException;
			}
			if (ex is HttpRequestException || ex is WebException || ex is System.Net.Sockets.SocketException || ex is TaskCanceledException) {
				return "Problème de connexion internet, vérifie ta connexion et réessaie";
			}
			return "Une erreur est survenue, veuillez réessayer plus tard";
		}

		public static string HandleAndroidException (object sender, UnhandledExceptionEventArgs e)
		{
			return HandleExceptionMessage (e.ExceptionObject as Exception);
		}

		#endregion

		#region checks

		public static bool IsValidEmail (string mail)
		{
			return !string.IsNullOrEmpty (mail) && Regex.IsMatch (mail, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		/// <summary>
		/// 8 characters at least, as the app's message says.
		/// </summary>
		public static bool IsPwdValid (string pwd)
		{
			return !string.IsNullOrEmpty (pwd) && pwd.Length >= 8;
		}

		/// <summary>
		/// A Togo number is 8 digits, e.g. "90123456" (shown as "(+228) 90 12 34 56").
		/// </summary>
		public static bool IsCorrectTogoTel (string tel)
		{
			return Regex.IsMatch (tel, @"^\d{8}$");
		}

		public static bool IsFavorite (int contentId)
		{
			string favString = GetSetting ("favoris");
			if (string.IsNullOrEmpty (favString)) {
				return false;
			}
			return JsonConvert.DeserializeObject<List<Contenu>> (favString).Any (c => c.Id == contentId);
		}

		#endregion

		#region lists and categories

		/// <summary>
		/// [1, 2, 3] gives "1,2,3".
		/// </summary>
		public static string ListToWhereClause (List<int> ids)
		{
			return string.Join (",", ids);
		}

		/// <summary>
		/// The page size stored in AppParams.TAILLE_LISTE: 20 on wifi and on 3G/4G, 10 on the 2G
		/// networks.
		/// </summary>
		public static int ListLengthIsConnectionFast (ConnectivityType connectivityType, NetworkType networkType)
		{
			if (connectivityType == ConnectivityType.Wifi) {
				return 20;
			}
			if (networkType == NetworkType.Gprs || networkType == NetworkType.Edge || networkType == NetworkType.Cdma || networkType == NetworkType.OneXrtt || networkType == NetworkType.Iden) {
				return 10;
			}
			return 20;
		}

		/// <summary>
		/// The id of the top category (IsUltimate) above id, 0 when id is unknown.
		/// </summary>
		public static int GetUltimateParentCategory (int id, List<Rubrique> categories)
		{
			Rubrique category = categories.FirstOrDefault (c => c.Id == id);
			while (category != null && !category.IsUltimate) {
				int parentId = category.ParentId;
				category = categories.FirstOrDefault (c => c.Id == parentId);
			}
			return category != null ? category.Id : 0;
		}

		/// <summary>
		/// The ids of the leaf categories under id; a leaf gives [id] itself.
		/// </summary>
		public static List<int> GetFinalContentsFromParent (int id, List<Rubrique> categories)
		{
			List<Rubrique> children = categories.Where (c => c.ParentId == id).ToList ();
			if (!children.Any ()) {
				return new List<int> { id };
			}
			return children.SelectMany (c => GetFinalContentsFromParent (c.Id, categories)).ToList ();
		}

		/// <summary>
		/// A spinner's SelectedItem wraps a C# item in an object whose Instance property holds it.
		/// </summary>
		public static T CustomCast<T> (Java.Lang.Object obj) where T : class
		{
			var propertyInfo = obj.GetType ().GetProperty ("Instance");
			return propertyInfo == null ? null : propertyInfo.GetValue (obj, null) as T;
		}

		#endregion

		#region pictures

		/// <summary>
		/// Reads the picture's size first, then decodes it sampled down to about width x height.
		/// </summary>
		public static Bitmap LoadAndResizeBitmap (string fileName, int width, int height)
		{
			BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
			BitmapFactory.DecodeFile (fileName, options);

			int outHeight = options.OutHeight;
			int outWidth = options.OutWidth;
			int inSampleSize = 1;
			if (outHeight > height || outWidth > width) {
				inSampleSize = outWidth > outHeight ? outHeight / height : outWidth / width;
			}

			options.InSampleSize = Math.Max (1, inSampleSize);
			options.InJustDecodeBounds = false;
			return BitmapFactory.DecodeFile (fileName, options);
		}

		/// <summary>
		/// Landscape: wider than high.
		/// </summary>
		public static bool IsPhotoWellOriented (Bitmap bitmap)
		{
			return bitmap.Width > bitmap.Height;
		}

		/// <summary>
		/// Blocks until the download ends, so it runs off the UI thread (EventDetails calls it in
		/// Task.Run).
		/// </summary>
		public static Bitmap GetImageBitmapFromUrl (string url)
		{
			Bitmap imageBitmap = null;
			using (HttpClient httpClient = new HttpClient ()) {
				byte[] imageBytes = httpClient.GetByteArrayAsync (url).Result;
				if (imageBytes != null && imageBytes.Length > 0) {
					imageBitmap = BitmapFactory.DecodeByteArray (imageBytes, 0, imageBytes.Length);
				}
			}
			return imageBitmap;
		}

		#endregion

		#region texts and dates

		public static string UpperCaseFirst (string s)
		{
			if (string.IsNullOrEmpty (s)) {
				return s;
			}
			return char.ToUpper (s [0]) + s.Substring (1);
		}

		/// <summary>
		/// Milliseconds since 1970 of a local date, the month from 0 to 11 as in java.util.Calendar.
		/// </summary>
		public static long GetDateTimeMS (int year, int month, int day, int hour, int minute)
		{
			DateTime date = new DateTime (year, month + 1, day, hour, minute, 0, DateTimeKind.Local);
			return new DateTimeOffset (date).ToUnixTimeMilliseconds ();
		}

		#endregion
	}
}
