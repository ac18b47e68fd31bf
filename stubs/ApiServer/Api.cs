// Stand-in for the app's web API: api.php, one form post per action, "cmd" naming it
// (AppParams.PostKeys). Answers are JSON in the shapes of the app's model classes (constructor
// parameter names where the class has one); an unknown user is the empty string.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
	public static class Api
	{
		public const long UnknownDistance = 999999999999;
		const string ImagesUrl = "http://www.api-server.example/images/";

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
			NullValueHandling = NullValueHandling.Ignore,
			DateFormatString = "yyyy-MM-dd'T'HH:mm:ss"
		};
		static readonly CultureInfo fr = new CultureInfo ("fr-FR");

		/// <summary>A file posted with the form (multipart "file").</summary>
		public class Upload
		{
			public string Name;
			public byte[] Bytes;
		}

		public class UnknownCommandException : Exception
		{
			public UnknownCommandException (string cmd) : base ("unknown cmd: " + cmd) { }
		}

		/// <summary>Runs one command on the data and gives the body of the answer.</summary>
		public static string Handle (Data d, IDictionary<string, string> form, Upload file)
		{
			Func<string, string> f = k => form.TryGetValue (k, out var v) ? v : null;
			Func<string, int> n = k => int.TryParse (f (k), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0;
			string cmd = f ("cmd") ?? string.Empty;
			string loc = f ("user_location");

			switch (cmd) {
			case "getLastVersionInfos":
				return Json (new { version = d.LastVersion.Version, news = d.LastVersion.News, updateDate = d.LastVersion.UpdateDate });
			case "getAllCategories":
				return Json (d.Categories.Select (c => Rubrique (c)));
			case "getQuartiers":
				return Json (d.Quartiers.Select (q => new { id = q.Id, nom = q.Nom }));
			case "getSplashPub":
				return d.SplashPub == null ? string.Empty : Json (new { id = d.SplashPub.Id, titre = d.SplashPub.Titre, image = d.SplashPub.Image, site = d.SplashPub.Site });
			case "getPoints":
				return Json (d.Points.Select (p => new { type = p.Type, points = p.Points }));

			case "categoryContents": {
				var list = Filter (d, Listed (d), f, loc);
				string order = f ("order_by");
				if (order == "date")
					list = list.OrderByDescending (p => p.Creation);
				else if (order == "note")
					list = list.OrderByDescending (p => d.NoteOf (p)).ThenByDescending (p => d.AvisOf (p)).ThenBy (p => p.Titre, fr.CompareInfo.GetStringComparer (CompareOptions.IgnoreCase));
				else if (order == "location")
					list = list.OrderBy (p => Distance (p.Gps, loc)).ThenBy (p => p.Titre, fr.CompareInfo.GetStringComparer (CompareOptions.IgnoreCase));
				else
					list = list.OrderBy (p => p.Titre, fr.CompareInfo.GetStringComparer (CompareOptions.IgnoreCase));
				return Contents (d, Page (list, f ("offset")), loc);
			}
			case "getClosest": {
				var list = Filter (d, Listed (d), f, loc).OrderBy (p => Distance (p.Gps, loc)).ThenBy (p => p.Titre, fr.CompareInfo.GetStringComparer (CompareOptions.IgnoreCase));
				return Contents (d, Page (list, f ("offset")), loc);
			}
			case "getLastAdded":
				return Contents (d, Page (Listed (d).OrderByDescending (p => p.Creation), f ("offset")), loc);
			case "getBestRated":
				return Contents (d, Page (Listed (d).Where (p => d.AvisOf (p) > 0).OrderByDescending (p => d.NoteOf (p)).ThenByDescending (p => d.AvisOf (p)).ThenByDescending (p => p.Creation), f ("offset")), loc);
			case "getAllFirstContent":
				return Contents (d, Listed (d).Where (p => p.Featured).OrderBy (p => p.Titre, fr.CompareInfo.GetStringComparer (CompareOptions.IgnoreCase)), loc);
			case "contentsFromIds": {
				var ids = Ids (f ("ids"));
				return Contents (d, ids.Select (i => Listed (d).FirstOrDefault (p => p.Id == i)).Where (p => p != null), loc);
			}
			case "getUserContents":
				return Contents (d, Page (Listed (d).Where (p => p.AuthorId == n ("user_id")).OrderByDescending (p => p.Creation), f ("offset")), loc);
			case "getUserRated": {
				var rated = d.Marks.Where (m => m.UserId == n ("user_id")).OrderByDescending (m => m.UpdateDate ?? m.CreationDate)
					.Select (m => Listed (d).FirstOrDefault (p => p.Id == m.ContentId)).Where (p => p != null).Distinct ();
				return Contents (d, Page (rated, f ("offset")), loc);
			}
			case "contentMarks": {
				var marks = d.MarksOf (n ("content_id")).OrderByDescending (m => m.UpdateDate ?? m.CreationDate);
				return Json (Page (marks, f ("offset")).Select (m => new {
					valeur = m.Valeur, comment = m.Comment, creationDate = m.CreationDate, updateDate = m.UpdateDate,
					user = d.UserOf (m.UserId) == null ? null : new { id = m.UserId, login = d.UserOf (m.UserId).Login }
				}));
			}
			case "contentPhotos": {
				var place = d.PlaceOf (n ("content_id"));
				return Json (place == null ? new object[0] : place.Photos.OrderBy (p => p.CreationDate).Select (p => (object)new { url = p.Url, creationDate = p.CreationDate }));
			}
			case "addMark": {
				var place = d.PlaceOf (n ("content_id"));
				var user = d.UserOf (n ("user_id"));
				int rate = n ("rate");
				if (place == null || user == null || rate < 0 || rate > 5)
					return string.Empty;
				var mark = d.Marks.FirstOrDefault (m => m.ContentId == place.Id && m.UserId == user.Id);
				if (mark == null) {
					mark = new Mark { ContentId = place.Id, UserId = user.Id, CreationDate = d.Clock };
					d.Marks.Add (mark);
				} else {
					mark.UpdateDate = d.Clock;
				}
				mark.Valeur = rate;
				mark.Comment = f ("comment") ?? string.Empty;
				return Json (new { note = d.NoteOf (place), avis = d.AvisOf (place) });
			}
			case "addContentView": {
				var place = d.PlaceOf (n ("content_id"));
				if (place != null)
					place.Views++;
				return place == null ? string.Empty : Json (new { views = place.Views });
			}
			case "addEventView": {
				var ev = d.Events.FirstOrDefault (e => e.Id == n ("event_id"));
				if (ev != null)
					ev.Views++;
				return ev == null ? string.Empty : Json (new { views = ev.Views });
			}

			case "getAllEvents":
				return Json (Page (EventOrder (d, d.Events), f ("offset")).Select (e => EventJson (e)));
			case "getNextEvents":
				return Json (d.Events.Where (e => e.End >= d.Clock).OrderBy (e => e.Start).ThenBy (e => e.Id).Select (e => EventJson (e)));
			case "getEventsFromContent":
				return Json (Page (EventOrder (d, d.Events.Where (e => e.ContentId != 0 && e.ContentId == n ("content_id"))), f ("offset")).Select (e => EventJson (e)));
			case "eventFromId": {
				var ev = d.Events.FirstOrDefault (e => e.Id == n ("event_id"));
				return ev == null ? string.Empty : Json (EventJson (ev));
			}

			case "checkUser":
				return Json (d.Users.Where (u => Same (u.Mail, f ("mail"))).Select (u => new { id = u.Id, login = u.Login, mail = u.Mail }));
			case "getUser": {
				var user = d.Users.FirstOrDefault (u => (Same (u.Login, f ("login")) || Same (u.Mail, f ("login")) || Same (u.Mail, f ("mail")))
					&& f ("password") != null && u.Pwd == f ("password"));
				return user == null ? string.Empty : UserJson (d, user);
			}
			case "getUserWToken": {
				var user = d.Users.FirstOrDefault (u => (Same (u.Login, f ("login")) || Same (u.Mail, f ("login")))
					&& !string.IsNullOrEmpty (f ("token")) && u.Token == f ("token"));
				return user == null ? string.Empty : UserJson (d, user);
			}
			case "getUserWFB":
			case "getFacebookUser": {
				var user = d.Users.FirstOrDefault (u => u.IsFacebook && (Same (u.Mail, f ("login")) || Same (u.Login, f ("login"))));
				return user == null ? string.Empty : UserJson (d, user);
			}
			case "addUser": {
				string login = (f ("login") ?? string.Empty).Trim (), mail = (f ("mail") ?? string.Empty).Trim ();
				if (login == string.Empty || mail == string.Empty || string.IsNullOrEmpty (f ("password"))
					|| d.Users.Any (u => Same (u.Login, login) || Same (u.Mail, mail)))
					return string.Empty;
				var user = new Account {
					Id = d.Users.Count == 0 ? 1 : d.Users.Max (u => u.Id) + 1, Login = login, Mail = mail, Pwd = f ("password"),
					Token = Guid.NewGuid ().ToString ("N"), CreationDate = d.Clock,
					IsFacebook = string.Equals (f ("is_facebook"), "true", StringComparison.OrdinalIgnoreCase) || f ("is_facebook") == "1"
				};
				if (!string.IsNullOrEmpty (f ("device_id")))
					user.Devices.Add (f ("device_id"));
				d.Users.Add (user);
				return UserJson (d, user);
			}
			case "getUserStats": {
				int id = n ("user_id");
				return Json (new Dictionary<string, int> {
					{ "ajouts", Listed (d).Count (p => p.AuthorId == id) },
					{ "notes", d.Marks.Count (m => m.UserId == id) }
				});
			}
			case "getUserNotifications": {
				var list = d.Notifications.Where (x => x.UserId == n ("user_id")).OrderByDescending (x => x.CreationDate).ThenByDescending (x => x.Id);
				return Json (Page (list, f ("offset")).Select (x => new {
					id = x.Id, type = x.Type, message = x.Message, contentId = x.ContentId, eventId = x.EventId, creationDate = x.CreationDate
				}));
			}
			case "registrationAndroid": {
				string device = f ("device_id") ?? string.Empty;
				var reg = d.Registrations.FirstOrDefault (r => r.DeviceId == device);
				if (reg == null) {
					reg = new Registration { DeviceId = device };
					d.Registrations.Add (reg);
				}
				reg.RegistrationId = f ("registration_id");
				reg.Date = d.Clock;
				return string.Empty;
			}

			case "addContent": {
				var user = d.UserOf (n ("user_id"));
				var c = string.IsNullOrEmpty (f ("content")) ? null : JObject.Parse (f ("content"));
				if (user == null || c == null)
					return string.Empty;
				var place = new Place {
					Id = d.Places.Count == 0 ? 1 : d.Places.Max (p => p.Id) + 1, Approuved = 0, AuthorId = user.Id, Creation = d.Clock,
					Titre = Str (c, "Titre"), Adresse = Str (c, "Adresse"), Indications = Str (c, "Indications"), Gps = Str (c, "Gps"),
					Description = Str (c, "Description"), Telephone = Str (c, "Telephone"), SiteWeb = Str (c, "SiteWeb"),
					Prix = (int?)Prop (c, "Prix") ?? 0,
					QuartierId = (int?)Prop (Prop (c, "Quartier") as JObject, "Id") ?? 0,
					RubriqueId = (int?)Prop (Prop (c, "Rubrique") as JObject, "Id") ?? 0
				};
				if (file != null)
					place.PhotoPrincipale = Store (d, file);
				d.Places.Add (place);
				return ContentJson (d, place, null);
			}
			case "updateContent":
			case "addPhoto": {
				var user = d.UserOf (n ("user_id"));
				var place = d.PlaceOf (n ("content_id"));
				if (user == null || place == null)
					return string.Empty;
				var p = new Proposal {
					UserId = user.Id, ContentId = place.Id, CreationDate = d.Clock,
					Field = cmd == "addPhoto" ? "PHOTO_SECONDAIRE" : FieldFromInt (n ("field")), NewValue = f ("new_value")
				};
				if (file != null)
					p.NewValue = Store (d, file);
				d.Proposals.Add (p);
				return Json (new { field = p.Field, newValue = p.NewValue, creationDate = p.CreationDate });
			}
			}
			throw new UnknownCommandException (cmd);
		}

		static string Json (object o)
		{
			return JsonConvert.SerializeObject (o, settings);
		}

		static bool Same (string a, string b)
		{
			return !string.IsNullOrEmpty (a) && !string.IsNullOrEmpty (b) && string.Equals (a.Trim (), b.Trim (), StringComparison.OrdinalIgnoreCase);
		}

		static JToken Prop (JObject o, string name)
		{
			return o == null ? null : o.GetValue (name, StringComparison.OrdinalIgnoreCase);
		}

		static string Str (JObject o, string name)
		{
			var t = Prop (o, name);
			return t == null || t.Type == JTokenType.Null ? null : (string)t;
		}

		/// <summary>The app's AppParams.Enums.FieldFromInt.</summary>
		static string FieldFromInt (int i)
		{
			switch (i) {
			case 2: return "INDICATIONS";
			case 3: return "TELEPHONE";
			case 4: return "SITE";
			case 5: return "PHOTO_PRINCIPALE";
			case 6: return "PHOTO_SECONDAIRE";
			case 7: return "GPS";
			case 8: return "ADRESSE";
			}
			return string.Empty;
		}

		static string Store (Data d, Upload file)
		{
			string name = string.IsNullOrEmpty (file.Name) ? "photo_" + Guid.NewGuid () + ".jpg" : System.IO.Path.GetFileName (file.Name);
			d.Images [name] = file.Bytes;
			return ImagesUrl + name;
		}

		/// <summary>Approved places: the only ones any list shows.</summary>
		static IEnumerable<Place> Listed (Data d)
		{
			return d.Places.Where (p => p.Approuved == 1);
		}

		static List<int> Ids (string list)
		{
			var res = new List<int> ();
			foreach (var s in (list ?? string.Empty).Split (',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
				if (int.TryParse (s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
					res.Add (i);
			return res;
		}

		/// <summary>category_id (a category stands for itself and all under it), price_id, quartier_id, keyWords.</summary>
		static IEnumerable<Place> Filter (Data d, IEnumerable<Place> list, Func<string, string> f, string loc)
		{
			var cats = Ids (f ("category_id"));
			if (cats.Any ()) {
				var all = new HashSet<int> (cats.SelectMany (c => d.WithDescendants (c)));
				list = list.Where (p => all.Contains (p.RubriqueId));
			}
			if (int.TryParse (f ("price_id"), out var price) && price != 0)
				list = list.Where (p => p.Prix == price);
			if (int.TryParse (f ("quartier_id"), out var quartier) && quartier != 0)
				list = list.Where (p => p.QuartierId == quartier);
			var words = (f ("keyWords") ?? string.Empty).Split (new[] { ' ', ',', '\'', '-' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Any ()) {
				list = list.Where (p => {
					string text = string.Join (" ", p.Titre, p.Description, p.Adresse, p.Indications,
						d.CategoryOf (p.RubriqueId)?.Titre, d.Quartiers.FirstOrDefault (q => q.Id == p.QuartierId)?.Nom);
					return words.All (w => fr.CompareInfo.IndexOf (text, w, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0);
				});
			}
			return list.ToList ();
		}

		/// <summary>offset is "start,count"; without it, everything.</summary>
		static IEnumerable<T> Page<T> (IEnumerable<T> list, string offset)
		{
			var parts = Ids (offset);
			if (parts.Count == 0)
				return list;
			var res = list.Skip (Math.Max (0, parts [0]));
			return parts.Count > 1 ? res.Take (Math.Max (0, parts [1])) : res;
		}

		/// <summary>Coming and running events, soonest first, then past ones, latest first.</summary>
		static IEnumerable<Happening> EventOrder (Data d, IEnumerable<Happening> events)
		{
			var now = d.Clock;
			return events.Where (e => e.End >= now).OrderBy (e => e.Start).ThenBy (e => e.Id)
				.Concat (events.Where (e => e.End < now).OrderByDescending (e => e.Start).ThenBy (e => e.Id));
		}

		static object EventJson (Happening e)
		{
			return new {
				id = e.Id, title = e.Title, image = e.Image, description = e.Description, tel = e.Tel, start = e.Start, end = e.End,
				adresse = e.Adresse, gps = e.Gps, site = e.Site, isRecurs = e.IsRecurs
			};
		}

		static object Rubrique (Category c)
		{
			if (c == null)
				return null;
			return new { id = c.Id, titre = c.Titre, ultimateInt = c.ParentId == 0 ? 1 : 0, parentId = c.ParentId, icon = c.Icon };
		}

		static bool TryGps (string gps, out double lat, out double lon)
		{
			lat = lon = 0;
			var parts = (gps ?? string.Empty).Split (',');
			return parts.Length == 2
				&& double.TryParse (parts [0].Trim (), NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
				&& double.TryParse (parts [1].Trim (), NumberStyles.Float, CultureInfo.InvariantCulture, out lon);
		}

		/// <summary>Great-circle distance in whole km, rounded; UnknownDistance when either end is unknown.</summary>
		public static long Distance (string gps, string userLocation)
		{
			if (!TryGps (gps, out var lat1, out var lon1) || !TryGps (userLocation, out var lat2, out var lon2))
				return UnknownDistance;
			double r = Math.PI / 180;
			double a = Math.Pow (Math.Sin ((lat2 - lat1) * r / 2), 2)
				+ Math.Cos (lat1 * r) * Math.Cos (lat2 * r) * Math.Pow (Math.Sin ((lon2 - lon1) * r / 2), 2);
			return (long)Math.Round (6371 * 2 * Math.Atan2 (Math.Sqrt (a), Math.Sqrt (1 - a)), MidpointRounding.AwayFromZero);
		}

		static string Contents (Data d, IEnumerable<Place> list, string loc)
		{
			return "[" + string.Join (",", list.Select (p => ContentJson (d, p, loc))) + "]";
		}

		static JObject ContentObject (Data d, Place p, string loc)
		{
			var q = d.Quartiers.FirstOrDefault (x => x.Id == p.QuartierId);
			return JObject.FromObject (new {
				id = p.Id, titre = p.Titre, adresse = p.Adresse ?? string.Empty, photoPrincipale = p.PhotoPrincipale, gps = p.Gps,
				indications = p.Indications, description = p.Description, telephone = p.Telephone, siteWeb = p.SiteWeb,
				approuved = p.Approuved, note = d.NoteOf (p), avis = d.AvisOf (p), creation = p.Creation,
				quartier = q == null ? null : new { id = q.Id, nom = q.Nom }, prix = p.Prix,
				rubrique = Rubrique (d.CategoryOf (p.RubriqueId)), distanceMeters = Distance (p.Gps, loc),
				horaires = p.Horaires.Select (h => new { start = "1970-01-01T" + h.Start + ":00", end = "1970-01-01T" + h.End + ":00", days = h.Days })
			}, JsonSerializer.Create (settings));
		}

		static string ContentJson (Data d, Place p, string loc)
		{
			return ContentObject (d, p, loc).ToString (Formatting.None);
		}

		/// <summary>The app's User, with its pending place and pending update (Stats screen).</summary>
		static string UserJson (Data d, Account u)
		{
			var pending = d.Places.Where (p => p.AuthorId == u.Id && p.Approuved == 0).OrderBy (p => p.Creation).LastOrDefault ();
			var update = d.Proposals.Where (p => p.UserId == u.Id).OrderBy (p => p.CreationDate).LastOrDefault ();
			var updated = update == null ? null : d.PlaceOf (update.ContentId);
			return Json (new {
				id = u.Id, login = u.Login, mail = u.Mail, token = u.Token, creationDate = u.CreationDate,
				isWaitingContentValid = pending != null ? 1 : 0, isWaitingContentUpdateValid = update != null ? 1 : 0,
				isFacebook = u.IsFacebook ? 1 : 0, points = u.Points,
				pendingContent = pending == null ? null : ContentObject (d, pending, null),
				pendingUpdate = update == null ? null : new {
					field = update.Field, newValue = update.NewValue, creationDate = update.CreationDate,
					contenu = updated == null ? null : ContentObject (d, updated, null)
				}
			});
		}
	}
}
