using System;
using System.Threading;
using System.Net.Http;

using Android.Net;
using Android.Telephony;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace MivaTec
{
	/// <summary>
	/// Classe regourpant de nombreux paramètres, qu'ils soient constants.
	/// Mais aussi de variables globales accessible au sein de l'application.
	/// </summary>
	public static class AppParams
	{
		#region variables globales

		/// <summary>
		/// Gets the current location de l'utilisateur de l'application, transmise par le téléphone.
		/// </summary>
		/// <value>The current location.</value>
		public static string CURRENT_LOCATION { get; set; }
		/// <summary>
		/// Gets the type of the connectivity.
		/// </summary>
		/// <value>The type of the connectivity.</value>
		public static ConnectivityType CONNECTIVITY_TYPE { get; set; }
		/// <summary>
		/// Gets the type of the network.
		/// </summary>
		/// <value>The type of the network.</value>
		public static NetworkType NETWORK_TYPE { get; set; }

		/// <summary>
		/// Le contexte de synchronisation partagé.
		/// </summary>
		public static SynchronizationContext synchroContext { get; set; }

		/// <summary>
		/// Taille de la liste à charger dans les listes défilantes.
		/// </summary>
		/// <value>La taille de la liste.</value>
		public static int TAILLE_LISTE { get; set; }

		/// <summary>
		/// The UI sync context utilisé par GCM.
		/// </summary>
		public static System.Threading.Tasks.TaskScheduler UISyncContext;

		/// <summary>
		/// The is from notif, si l'application est ouverte suite à un click sur une notification.
		/// </summary>
		public static bool isFromNotif;
		/// <summary>
		/// L'index du fragment actif.
		/// </summary>
		public static int fragmentIndex;
		/// <summary>
		/// If the user has just created an account or a content
		/// then we want to reload the list.
		/// </summary>
		public static bool updateProfilePage;
		/// <summary>
		/// If the activity has been opened from a notif,
		/// so we want to reload the notification list.
		/// </summary>
		public static bool updateNotificationPage;
		/// <summary>
		/// A l'ouverture de la page "Recemment ajoutés"
		/// si aucun changement n'a été fait afin de 
		/// conserver les anciens index.
		/// </summary>
		public static bool updateLastAdded;
		/// <summary>
		/// A l'ouverture de la page "Mieux notés" afin de 
		/// conserver les anciens index si aucune modification n'a été apporter.
		/// </summary>
		public static bool updateLastMarksPage;

		#endregion variables globales

		#region constantes

		public const string COMPANIES_WEBSITE = "http://milalor.example/#pricing";
		public const string GENERAL_TERMS = "http://milalor.example/conditions-utilisation";
		public const string CONTACT_EMAIL = "contact@milalor.example";
		/// <summary>
		/// API_URL has no trailing slash and API_FILE starts with one, so joining them gives a
		/// single slash.
		/// </summary>
		public const string API_URL = "https://www.milalor.example";
		/// <summary>
		/// The password recovery page is on the same host as the API.
		/// </summary>
		public const string PWD_RECOVERY_URL = "https://www.milalor.example/Recovery";
		public const string API_FILE = "/MivaTec_api/api/api.php";

		/// <summary>
		/// Class regroupantles paramètres des bases de données.
		/// </summary>
		public static class Enums 
		{
			/// <summary>
			/// Methode transformant un int en un nom de champ.
			/// </summary>
			/// <returns>The from int.</returns>
			/// <param name="i">The index.</param>
			public static string FieldFromInt (int i) {
				// Any int not in FieldsNameEnum, including 0 and 1, gives an empty string rather
				// than an error.
				string res = string.Empty;

				// Each branch returns the enum member's own name, so this matches
				// FieldsNameEnum.ToString() for defined values; a new enum member needs a branch
				// here too.
				if (i == (int) FieldsNameEnum.INDICATIONS) {
					res = "INDICATIONS";
				}else if (i == (int) FieldsNameEnum.TELEPHONE) {
					res = "TELEPHONE";
				}else if (i == (int) FieldsNameEnum.SITE) {
					res = "SITE";
				}else if (i == (int) FieldsNameEnum.PHOTO_PRINCIPALE) {
					res = "PHOTO_PRINCIPALE";
				}else if (i == (int) FieldsNameEnum.PHOTO_SECONDAIRE) {
					res = "PHOTO_SECONDAIRE";
				}else if (i == (int) FieldsNameEnum.GPS) {
					res = "GPS";
				}else if (i == (int) FieldsNameEnum.ADRESSE) {
					res = "ADRESSE";
				}

				return res;
			}

			/// <summary>
			/// Enum indiquant l'état de l'approbation d'un événement ou d'un contenu.
			/// </summary>
			public enum EApproval {
				/// <summary>
				/// The numbers are stored and compared as ints, so reordering the members would
				/// change their meaning.
				/// </summary>
				PENDING = 0,
				APPROVED = 1,
				REJECTED = 2,
			}

			/// <summary>
			/// Nom des champs des formulaires utilisateur que l'on peut donner à l'administration.
			/// </summary>
			public enum FieldsNameEnum 
			{
				/// <summary>
				/// The values start at 2 and are sent to the server as field identifiers, so
				/// changing a number would change which field the server updates.
				/// </summary>
				INDICATIONS = 2,
				TELEPHONE = 3,
				SITE = 4,
				PHOTO_PRINCIPALE = 5,
				PHOTO_SECONDAIRE = 6,
				GPS = 7,
				ADRESSE = 8
			}


		}

		/// <summary>
		/// Class regroupant les différents types de notification.
		/// </summary>
		public static class NotificationType 
		{
			public const string CREATION = "CREATION";
			public const string UPDATE = "UPDATE";
			public const string EVENT = "EVENT";
			public const string EVENT_DETAILS = "EVENT_DETAILS";
			public const string CONTENT_DETAILS = "CONTENT_DETAILS";
			public const string PROMOTION = "PROMOTION";
		}

		/// <summary>
		/// The post command type utilisé pour les IO.
		/// </summary>
		public static class PostCommandType 
		{
			/// <summary>
			/// These strings are the form field names the server reads, so renaming one breaks that
			/// parameter for every request that uses it.
			/// </summary>
			public const string COMMAND = "cmd";
			public const string CATEGORY_ID = "category_id";
			public const string CONTENT_ID = "content_id";
			public const string EVENT_ID = "event_id";
			public const string CONTENT_TITLE = "content_title";
			public const string USER_ID = "user_id";
			public const string DEVICE_ID = "device_id";
			public const string FIELD = "field";
			public const string NEW_VALUE = "new_value";
			public const string REGISTRATION_ID = "registration_id";
			public const string IS_FACEBOOK = "is_facebook";
			public const string USER_LOCATION = "user_location";
			public const string RATE = "rate";
			public const string COMMENT = "comment";
			public const string LOGIN = "login";
			public const string CONTENT = "content";
			public const string MAIL = "mail";
			public const string PASSWORD = "password";
			public const string TOKEN = "token";
			/// <summary>
			/// Despite the name, this field carries "start,count", built from an offset and
			/// TAILLE_LISTE.
			/// </summary>
			public const string OFFSET = "offset";
			public const string IDS = "ids";
			public const string PRICE_ID = "price_id";
			public const string QUARTIER_ID = "quartier_id";
			public const string ORDER_BY = "order_by";
			/// <summary>
			/// This is the only key in camel case; it must match the server's spelling exactly.
			/// </summary>
			public const string KEYWORDS = "keyWords";
		}

		/// <summary>
		/// The type des reqêtes POST.
		/// </summary>
		public static class PostKeys
		{
			/// <summary>
			/// These values go in the "cmd" field and must match the server's action names exactly.
			/// </summary>
			public const string GET_APP_VERSION_INFOS = "getLastVersionInfos";
			public const string GET_ALL_CATEGORIES = "getAllCategories";
			public const string GET_ALL_EVENTS = "getAllEvents";
			public const string GET_NEXT_EVENTS = "getNextEvents";
			public const string GET_EVENTS_FROM_CONTENT = "getEventsFromContent";
			public const string GET_LAST_ADDED = "getLastAdded";
			public const string GET_BEST_RATED = "getBestRated";
			public const string GET_ALL_FIRST = "getAllFirstContent";
			public const string GET_RUBRIQUE_CONTENTS = "categoryContents";
			public const string GET_CONTENT_MARKS = "contentMarks";
			public const string GET_CONTENT_PHOTOS = "contentPhotos";
			public const string GET_CONTENT_FROM_IDS = "contentsFromIds";
			public const string CHECK_USER = "checkUser";
			public const string GET_USER = "getUser";
			/// <summary>
			/// GET_USER_WITH_FB and GET_FACEBOOK_USER are different server commands, and
			/// GetFacebookUser sends the first one.
			/// </summary>
			public const string GET_USER_WITH_TOKEN = "getUserWToken";
			public const string GET_USER_WITH_FB = "getUserWFB";
			public const string GET_FACEBOOK_USER = "getFacebookUser";
			public const string GET_USER_CONTENTS = "getUserContents";
			public const string GET_USER_NOTIFICATIONS = "getUserNotifications";
			public const string GET_USER_RATED = "getUserRated";
			public const string GET_USER_STATS = "getUserStats";
			public const string ADD_USER = "addUser";
			public const string ADD_MARK = "addMark";
			public const string REGISTER = "registrationAndroid";
			public const string ADD_CONTENT = "addContent";
			public const string UPDATE_CONTENT = "updateContent";
			public const string GET_QUARTIERS = "getQuartiers";
			/// <summary>
			/// The rubrique ids are not in numeric order in this list; each one must match the
			/// server's category id.
			/// </summary>
			public const int RUBRIQUE_BEAUTE = 1;
			public const int RUBRIQUE_SEJOUR = 3;
			public const int RUBRIQUE_LOCAUX = 4;
			public const int RUBRIQUE_LOISIRS = 6;
			public const int RUBRIQUE_RESTAURATION = 2;
			public const int RUBRIQUE_SHOPPING = 5;
			/// <summary>
			/// ORDER_BY_MARK sends "note", the server's name for the rating column.
			/// </summary>
			public const string ORDER_BY_DATE = "date";
			public const string ORDER_BY_MARK = "note";
			public const string ORDER_BY_TITLE = "title";
			public const string ORDER_BY_LOCATION = "location";
			public const string GET_CLOSEST = "getClosest";
			public const string ADD_PHOTO = "addPhoto";
			public const string ADD_CONTENT_VIEW = "addContentView";
			public const string ADD_EVENT_VIEW = "addEventView";
			public const string GET_EVENT_FROM_ID = "eventFromId";
			public const string GET_POINTS = "getPoints";
			public const string GET_SPLASH_PUB = "getSplashPub";
		}
		#endregion constantes
	}
}
