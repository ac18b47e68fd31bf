/*
 * Checks the helpers in Utils and the rules held by the model classes, mostly as plain calls with
 * no device. A shared category tree of parent ids feeds the tree test, and small helpers build
 * opening hours. Only the favourites test opens a Device, around the saved settings it writes and
 * reads. The opening-hours test changes the process time zone through TZ and puts it back in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Xunit;

namespace MivaTec.Tests
{
	/// <summary>The rules the jobs rest on: the category tree, the account checks, favourites, error
	/// messages, and the model's own rules.</summary>
	public class RulesTests
	{
		// 1 Beauté (top) > 10 Coiffure > 100 Tresses, 101 Barbier; 1 > 11 Spa (a leaf); 2 Restauration (top) > 20 Maquis
		static readonly List<Rubrique> tree = new List<Rubrique> {
			new Rubrique (1, "Beauté", 1, 0, null), new Rubrique (10, "Coiffure", 0, 1, null), new Rubrique (100, "Tresses", 0, 10, null),
			new Rubrique (101, "Barbier", 0, 10, null), new Rubrique (11, "Spa", 0, 1, null), new Rubrique (2, "Restauration", 1, 0, null),
			new Rubrique (20, "Maquis", 0, 2, null)
		};

		[Fact]
		public void CategoryTreeGivesLeavesAndTopCategory ()
		{
			// Only leaves are returned: 10 has children, so it is left out, and its leaves 100 and
			// 101 come before 11.
			Assert.Equal (new List<int> { 100, 101, 11 }, Utils.GetFinalContentsFromParent (1, tree));
			Assert.Equal (new List<int> { 100, 101 }, Utils.GetFinalContentsFromParent (10, tree));
			// A leaf asked for by its own id gives a list of just itself.
			Assert.Equal (new List<int> { 11 }, Utils.GetFinalContentsFromParent (11, tree));
			Assert.Equal (1, Utils.GetUltimateParentCategory (100, tree));
			Assert.Equal (2, Utils.GetUltimateParentCategory (20, tree));
			// A top category, whose parent is 0, is its own top parent.
			Assert.Equal (2, Utils.GetUltimateParentCategory (2, tree));
			// Ids are joined with commas and no spaces.
			Assert.Equal ("100,101,11", Utils.ListToWhereClause (Utils.GetFinalContentsFromParent (1, tree)));
		}

		[Fact]
		public void AccountChecks ()
		{
			Assert.True (Utils.IsValidEmail ("kofi@mail.example"));
			Assert.False (Utils.IsValidEmail ("kofi.mail.example"));
			Assert.False (Utils.IsValidEmail ("kofi@mail"));
			Assert.False (Utils.IsValidEmail (""));
			Assert.True (Utils.IsPwdValid ("12345678"));
			Assert.False (Utils.IsPwdValid ("1234567"));
			// A valid number here is exactly eight digits, with no spaces and no +228 prefix.
			Assert.True (Utils.IsCorrectTogoTel ("90123456"));
			Assert.False (Utils.IsCorrectTogoTel ("9012345"));
			Assert.False (Utils.IsCorrectTogoTel ("90 12 34 56"));
			Assert.False (Utils.IsCorrectTogoTel ("+22890123456"));
		}

		[Fact]
		public void FavouriteIsReadFromTheFavorisSetting ()
		{
			// The Device is held open only while the favoris setting is written and read.
			using (new Device ()) {
				Assert.False (Utils.IsFavorite (3));
				var favourites = new List<Contenu> { new Contenu { Id = 3, Titre = "Le Patio" }, new Contenu { Id = 7 } };
				// A match is by Id alone: entry 7 has no title and still makes up the list.
				Utils.SaveSetting ("favoris", JsonConvert.SerializeObject (favourites));
				Assert.True (Utils.IsFavorite (3));
				Assert.False (Utils.IsFavorite (4));
			}
		}

		[Fact]
		public void NetworkFailureWrappedByATaskGivesTheConnectionMessage ()
		{
			// A failed task wraps its error in an AggregateException, and the inner
			// HttpRequestException must still give the connection message.
			var network = Utils.HandleExceptionMessage (new AggregateException (new HttpRequestException ("unreachable")));
			var other = Utils.HandleExceptionMessage (new AggregateException (new InvalidOperationException ()));
			Assert.Contains ("connexion", network);
			Assert.NotEqual (network, other);
		}

		/// <summary>
		/// Builds hours as offsets from today's midnight, with English day names, e.g. Hours (8,
		/// 18, Monday) is 08:00 to 18:00 on "Monday".
		/// </summary>
		static Horaire Hours (int from, int to, params DayOfWeek [] days)
		{
			return new Horaire (DateTime.Today.AddHours (from), DateTime.Today.AddHours (to), new List<string> (Array.ConvertAll (days, d => d.ToString ())));
		}

		[Fact]
		public void PlaceIsOpenOnlyInItsHoursOfToday ()
		{
			// Hours of a whole day, so that no window crosses midnight whenever the test runs.
			var utc = DateTime.UtcNow;
			var place = new Contenu ();
			// With no hours at all, IsOpen is null rather than false.
			Assert.Null (place.IsOpen);
			place.Horaires = new List<Horaire> { new Horaire (utc.Date, utc.Date.AddDays (1).AddSeconds (-1), new List<string> { utc.DayOfWeek.ToString () }) };
			Assert.True (place.IsOpen);
			// The same whole-day window, listed only for tomorrow's name, reads as closed.
			place.Horaires = new List<Horaire> { new Horaire (utc.Date, utc.Date.AddDays (1).AddSeconds (-1), new List<string> { utc.AddDays (1).DayOfWeek.ToString () }) };
			Assert.False (place.IsOpen);

			// Lomé's hours are UTC: a phone set to a zone where the day is already another one still
			// reads them on Lomé's day.
			var zone = Environment.GetEnvironmentVariable ("TZ");
			// Before noon UTC, Etc/GMT+12 (UTC−12) puts local time on the day before; from noon
			// on, Kiritimati (UTC+14) puts it on the day after, e.g. 10:00 UTC Monday is 22:00
			// Sunday.
			Environment.SetEnvironmentVariable ("TZ", utc.Hour < 12 ? "Etc/GMT+12" : "Pacific/Kiritimati");
			// Clears the cached zone data so that DateTime.Now uses the new TZ.
			TimeZoneInfo.ClearCachedData ();
			try {
				// Makes sure the local day really differs, so the next check covers the case it is
				// meant for.
				Assert.NotEqual (utc.DayOfWeek, DateTime.Now.DayOfWeek);
				place.Horaires = new List<Horaire> { new Horaire (utc.Date, utc.Date.AddDays (1).AddSeconds (-1), new List<string> { utc.DayOfWeek.ToString () }) };
				Assert.True (place.IsOpen);
			} finally {
				// Puts TZ back even on failure, so later tests run in the original zone.
				Environment.SetEnvironmentVariable ("TZ", zone);
				TimeZoneInfo.ClearCachedData ();
			}
		}

		[Fact]
		public void DistanceAndCompleteness ()
		{
			var place = new Contenu { DistanceMeters = 0 };
			// Both zero and an outsized value show as an empty string.
			Assert.Equal ("", place.Distance);
			place.DistanceMeters = 999999999999;
			Assert.Equal ("", place.Distance);
			place.DistanceMeters = 3;
			Assert.Equal ("3 km", place.Distance);

			var complete = new Contenu { Indications = "Face au marché", Gps = "6.13,1.22", PhotoPrincipale = "p.jpg", Telephone = "90123456" };
			Assert.True (complete.IsContentComplete);
			complete.Telephone = null;
			// A place is complete only with indications, GPS, main photo and phone all set.
			Assert.False (complete.IsContentComplete);
			var noAddress = new Contenu { Gps = "6.13,1.22", PhotoPrincipale = "p.jpg", Telephone = "90123456" };
			Assert.False (noAddress.IsContentComplete);
		}

		[Fact]
		public void DaysAreListedInFrench ()
		{
			// Days come out in French, in the order given, joined by ", ".
			Assert.Equal ("Lundi, Mardi, Dimanche", Hours (8, 18, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Sunday).DaysString);
		}

		[Fact]
		public void EventIsActiveUntilItEnds ()
		{
			var now = DateTime.UtcNow;
			// An event that has not started yet still counts as active; only one that has already
			// ended does not.
			Assert.True (new Event (1, "Jazz", null, null, null, now.AddDays (1), now.AddDays (2), null, null, null, 0).IsActive);
			Assert.True (new Event (2, "Expo", null, null, null, now.AddDays (-1), now.AddDays (1), null, null, null, 0).IsActive);
			Assert.False (new Event (3, "Fête", null, null, null, now.AddDays (-2), now.AddDays (-1), null, null, null, 0).IsActive);
		}

		[Fact]
		public void FieldNumbersGiveTheirNames ()
		{
			foreach (AppParams.Enums.FieldsNameEnum f in Enum.GetValues (typeof (AppParams.Enums.FieldsNameEnum)))
				Assert.Equal (f.ToString (), AppParams.Enums.FieldFromInt ((int)f));
			// 1 and 9 are not enum values, so they give an empty name.
			Assert.Equal ("", AppParams.Enums.FieldFromInt (1));
			Assert.Equal ("", AppParams.Enums.FieldFromInt (9));
		}
	}
}
