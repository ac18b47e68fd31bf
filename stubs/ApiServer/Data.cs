// Stand-in for the app's web API: its database. The seed comes from data.json; every write the
// app makes (accounts, marks, submissions, views, registrations, uploaded photos) is kept here, in
// memory. Tests reach this object through Server.Data to set up a case.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace ApiServer
{
	public class Category
	{
		public int Id { get; set; }
		public string Titre { get; set; }
		public int ParentId { get; set; }
		public string Icon { get; set; }
	}

	public class District
	{
		public int Id { get; set; }
		public string Nom { get; set; }
	}

	public class Hours
	{
		public string Start { get; set; }	// "08:00"
		public string End { get; set; }	// "18:30"
		public List<string> Days { get; set; } = new List<string> ();	// "Monday" ... "Sunday"
	}

	public class PlacePhoto
	{
		public string Url { get; set; }
		public DateTime CreationDate { get; set; }
	}

	public class Place
	{
		public int Id { get; set; }
		public string Titre { get; set; }
		public string Adresse { get; set; }
		public string Gps { get; set; }
		public string Indications { get; set; }
		public string Description { get; set; }
		public string Telephone { get; set; }
		public string SiteWeb { get; set; }
		public string PhotoPrincipale { get; set; }
		/// <summary>0 pending, 1 approved, 2 rejected (the app's EApproval).</summary>
		public int Approuved { get; set; }
		public DateTime Creation { get; set; }
		public int QuartierId { get; set; }
		public int RubriqueId { get; set; }
		public int Prix { get; set; }
		/// <summary>Listed by getAllFirstContent.</summary>
		public bool Featured { get; set; }
		public int AuthorId { get; set; }
		public int Views { get; set; }
		public List<PlacePhoto> Photos { get; set; } = new List<PlacePhoto> ();
		public List<Hours> Horaires { get; set; } = new List<Hours> ();
	}

	public class Mark
	{
		public int ContentId { get; set; }
		public int UserId { get; set; }
		public int Valeur { get; set; }
		public string Comment { get; set; }
		public DateTime CreationDate { get; set; }
		public DateTime? UpdateDate { get; set; }
	}

	public class Happening
	{
		public int Id { get; set; }
		public string Title { get; set; }
		public string Image { get; set; }
		public string Description { get; set; }
		public string Adresse { get; set; }
		public string Tel { get; set; }
		public string Gps { get; set; }
		public string Site { get; set; }
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public int IsRecurs { get; set; }
		/// <summary>The place it is held at, 0 for none.</summary>
		public int ContentId { get; set; }
		public int Views { get; set; }
	}

	public class Account
	{
		public int Id { get; set; }
		public string Login { get; set; }
		public string Mail { get; set; }
		public string Pwd { get; set; }
		public string Token { get; set; }
		public DateTime CreationDate { get; set; }
		public bool IsFacebook { get; set; }
		public long Points { get; set; }
		public List<string> Devices { get; set; } = new List<string> ();
	}

	/// <summary>A change of one field of a place, proposed by a user (updateContent, addPhoto).</summary>
	public class Proposal
	{
		public int UserId { get; set; }
		public int ContentId { get; set; }
		public string Field { get; set; }	// AppParams.Enums.FieldFromInt: "TELEPHONE", "PHOTO_SECONDAIRE"...
		public string NewValue { get; set; }
		public DateTime CreationDate { get; set; }
	}

	public class Notification
	{
		public int Id { get; set; }
		public int UserId { get; set; }
		public string Type { get; set; }	// CREATION, UPDATE, EVENT, EVENT_DETAILS, CONTENT_DETAILS, PROMOTION
		public string Message { get; set; }
		public int? ContentId { get; set; }
		public int? EventId { get; set; }
		public DateTime CreationDate { get; set; }
	}

	public class PointRule
	{
		public string Type { get; set; }
		public int Points { get; set; }
	}

	public class Pub
	{
		public int Id { get; set; }
		public string Titre { get; set; }
		public string Image { get; set; }
		public string Site { get; set; }
	}

	public class VersionInfo
	{
		public string Version { get; set; }
		public string News { get; set; }
		public DateTime UpdateDate { get; set; }
	}

	public class Registration
	{
		public string RegistrationId { get; set; }
		public string DeviceId { get; set; }
		public DateTime Date { get; set; }
	}

	public class Data
	{
		/// <summary>Top categories have ParentId 0 (they are the "ultimate" ones).</summary>
		public List<Category> Categories { get; set; } = new List<Category> ();
		public List<District> Quartiers { get; set; } = new List<District> ();
		public List<Place> Places { get; set; } = new List<Place> ();
		public List<Mark> Marks { get; set; } = new List<Mark> ();
		public List<Happening> Events { get; set; } = new List<Happening> ();
		public List<Account> Users { get; set; } = new List<Account> ();
		public List<Proposal> Proposals { get; set; } = new List<Proposal> ();
		public List<Notification> Notifications { get; set; } = new List<Notification> ();
		public List<PointRule> Points { get; set; } = new List<PointRule> ();
		public Pub SplashPub { get; set; }
		public VersionInfo LastVersion { get; set; }
		public List<Registration> Registrations { get; set; } = new List<Registration> ();
		/// <summary>Photos the app uploaded, by file name; GET /images/NAME serves them.</summary>
		[JsonIgnore]
		public Dictionary<string, byte[]> Images { get; set; } = new Dictionary<string, byte[]> ();
		/// <summary>The server's clock (upcoming events, dates of writes); null: the machine's.</summary>
		public DateTime? Now { get; set; }

		[JsonIgnore]
		public DateTime Clock {
			get {
				var n = Now ?? DateTime.Now;
				return new DateTime (n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second, DateTimeKind.Unspecified);
			}
		}

		public static Data Load (string path)
		{
			return JsonConvert.DeserializeObject<Data> (File.ReadAllText (path));
		}

		/// <summary>data.json next to this assembly.</summary>
		public static string DefaultPath {
			get { return Path.Combine (Path.GetDirectoryName (typeof(Data).Assembly.Location), "data.json"); }
		}

		public Category CategoryOf (int id)
		{
			return Categories.FirstOrDefault (c => c.Id == id);
		}

		/// <summary>The category and all the categories under it.</summary>
		public List<int> WithDescendants (int id)
		{
			var res = new List<int> { id };
			foreach (var c in Categories.Where (c => c.ParentId == id && c.Id != id))
				res.AddRange (WithDescendants (c.Id));
			return res;
		}

		public Account UserOf (int id)
		{
			return Users.FirstOrDefault (u => u.Id == id);
		}

		public Place PlaceOf (int id)
		{
			return Places.FirstOrDefault (p => p.Id == id);
		}

		public IEnumerable<Mark> MarksOf (int placeId)
		{
			return Marks.Where (m => m.ContentId == placeId);
		}

		/// <summary>The place's average mark, rounded (the app's NoteMoyenne); 0 when unrated.</summary>
		public int NoteOf (Place p)
		{
			var marks = MarksOf (p.Id).ToList ();
			return marks.Count == 0 ? 0 : (int)Math.Round (marks.Average (m => m.Valeur), MidpointRounding.AwayFromZero);
		}

		/// <summary>Number of reviews (the app's NbAvis).</summary>
		public int AvisOf (Place p)
		{
			return MarksOf (p.Id).Count ();
		}
	}
}
