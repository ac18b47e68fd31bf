/*
 * Runs the app from launch against the shared API server to check the events list and event
 * details, the splash ad, the new-version screen, the rating prompt, and the settings that change
 * what the app fetches and shows. Each test edits server data first, because the phone reads it
 * once started. The constructor resets that data and clears the splash ad, so a normal start goes
 * straight to the home screen. Home saves key and value settings and then launches. Settled waits
 * for a given text and for any loading dialog to close before a screen is inspected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.OS;
using Android.Provider;
using Newtonsoft.Json;
using Xunit;

namespace MivaTec.Tests
{
	/// <summary>Events and their details, the splash ad, the new version and rating prompts, and
	/// the settings used online: driven on the phone from the app's start.</summary>
	[Collection ("server")]
	public class EventsAndNavigationTests
	{
		/// <summary>
		/// A French culture, so that expected dates and saved date settings come out in the same
		/// format the app uses, such as dd/MM/yyyy.
		/// </summary>
		static readonly CultureInfo fr = new CultureInfo ("fr-FR");
		readonly ApiServer.Data data;

		public EventsAndNavigationTests (ServerFixture fixture)
		{
			fixture.Server.Reset ();
			data = fixture.Server.Data;
			// With no splash ad, Home reaches the main screen directly; the splash ad test sets
			// one itself.
			data.SplashPub = null;
		}

		/// <summary>A phone with these settings saved, the app started and its home screen shown.</summary>
		static Device Home (params string [] settings)
		{
			var d = new Device ();
			// Settings come in key and value pairs. An odd last key with no value is skipped:
			// three strings save only the first pair.
			for (int i = 0; i + 1 < settings.Length; i += 2)
				Utils.SaveSetting (settings [i], settings [i + 1]);
			d.Phone.Launch ();
			Settled (d, "Les + récents");
			return d;
		}

		/// <summary>Runs the commands, then gives the screen once TEXT is on it and no loading dialog is left.</summary>
		static string Settled (Device d, string text, params string [] commands)
		{
			d.Run (commands);
			var s = d.Expect (text, 30);
			// Polls up to 100 times, 100 ms apart, for about ten seconds while the loading text
			// shows. After that the last screen is returned anyway and the asserts decide.
			for (int i = 0; i < 100 && s.Contains ("\"Chargement...\""); i++) {
				Thread.Sleep (100);
				s = d.Run ("screen");
			}
			return s;
		}

		static ApiServer.Happening Ev (int id, DateTime start, string description = "Concert en plein air.")
		{
			// Each event lasts three hours and is titled by its id, so rows can be found as
			// "Concert N".
			return new ApiServer.Happening { Id = id, Title = "Concert " + id, Description = description, Adresse = "Bè", Start = start, End = start.AddHours (3) };
		}

		static string Rows (string screen, string id)
		{
			// Keeps the trimmed lines that hold the id followed by a space and joins them with
			// "|", so one assert can check row order. The space keeps an id from matching a longer
			// id that starts the same way.
			return string.Join ("|", screen.Split ('\n').Where (l => l.Contains ("#" + id + " ")).Select (l => l.Trim ()));
		}

		[Fact]
		public void EventsListPagesGreysPastOnesAndReloads ()
		{
			// Events 1 to 24 start at 20:00 on each of the following days, so the first is
			// tomorrow at 20:00; event 25 was three days ago.
			var now = DateTime.Now.Date.AddHours (20);
			data.Events = Enumerable.Range (1, 24).Select (i => Ev (i, now.AddDays (i))).ToList ();
			data.Events [0].Description = "Soixante musiciens de Lomé et d'Accra jouent sur la plage toute la nuit.";
			data.Events [1].Description = null;
			data.Events.Add (Ev (25, now.AddDays (-3)));
			using (var d = Home ()) {
				var s = Settled (d, "\"Concert 1\"", "tap menuButton", "item left_drawer 9");
				Assert.Contains ("#tv_state \"Le " + now.AddDays (1).ToString ("dd/MM/yyyy", fr) + " à 20:00\"", s);
				// A long description is shortened and ended with "...".
				Assert.Contains ("#tv_age \"Soixante musiciens de Lomé et d'Accra jouent sur l...\"", s);
				// The second event's description is null; its row still shows, and nothing
				// crashes.
				Assert.Contains ("#tv_comment \"Concert 2\"", s);
				Assert.DoesNotContain ("CRASH", s);
				// Only the first page, events 1 to 20, is listed before any scroll.
				Assert.DoesNotContain ("Concert 21", s);
				// A next page that fails is asked for again, not skipped.
				Settled (d, "Problème de connexion internet", "offline", "scroll lv_events");
				d.Run ("back", "online");
				Settled (d, "lv_events", "scroll lv_events");
				s = Settled (d, "Concert 24", "scroll lv_events");
				Assert.Contains ("\"Concert 20\"", s);
				// Upcoming events use one title colour, and the past event is greyed.
				Assert.Contains ("#tv_comment \"Concert 24\" {#183152}", s);
				Assert.Contains ("{bg #F5F5F5}", s);
				Assert.Contains ("#tv_comment \"Concert 25\" {#888888}", s);
				// Refreshing returns to the first page only.
				s = Settled (d, "\"Concert 1\"", "refresh swipe_events");
				Assert.DoesNotContain ("Concert 21", s);
				// Offline, the view that cannot be sent is not a crash.
				s = d.Run ("offline", "item lv_events 1", "wait 1000", "screen");
				Assert.StartsWith ("EventDetails", s);
				Assert.Contains ("#title \"Concert 2\"", s);
				Assert.DoesNotContain ("CRASH", s);
			}
		}

		[Fact]
		public void EventsListEmptyOrFailing ()
		{
			data.Events.Clear ();
			using (var d = Home ()) {
				var s = Settled (d, "#tv_empty_message \"Aucun évènement pour le moment\"", "tap menuButton", "item left_drawer 9");
				Assert.DoesNotContain ("lv_events", s);
				data.Events.Add (Ev (1, DateTime.Now.AddDays (1)));
				Settled (d, "\"Concert 1\"", "refresh swipe_events");
				// A null event list on the server makes the fetch fail, shown as a connection
				// problem.
				data.Events = null;
				Settled (d, "Problème de connexion internet", "refresh swipe_events");
			}
		}

		[Fact]
		public void EventDetailsShowsTheEventAndItsActions ()
		{
			data.Events.RemoveAll (e => e.Id != 1);
			// The seed's event is on 19 December 2026: the server lists it as upcoming whatever the day.
			data.Now = new DateTime (2026, 12, 13, 12, 0, 0);
			// Stored under eventsViews as a JSON map from event id to the UTC time of the last
			// counted view; 25 hours back puts it more than a day ago.
			var yesterday = JsonConvert.SerializeObject (new Dictionary<int, DateTime> { { 1, DateTime.UtcNow.AddHours (-25) } });
			using (var d = Home ("eventsViews", yesterday)) {
				Settled (d, "Soirée Jazz", "tap menuButton", "item left_drawer 9");
				var s = d.Run ("item lv_events 0", "screen");
				Assert.Contains ("#title \"Soirée Jazz au Patio\"", s);
				Assert.Contains ("#description \"Quartet de jazz en terrasse, réservation conseillée.\"", s);
				Assert.Contains ("#startDate \"Samedi 19 décembre 2026 de 20:00 à 23:30\"", s);
				Assert.Contains ("#adresse \"45 boulevard de la République\"", s);
				Assert.Contains ("#tel \"(+228) 22 20 10 20 \"", s);
				// The map shows one marker, titled with the event, at its coordinates.
				Assert.Contains ("markers: \"Soirée Jazz au Patio\" 6.1289,1.2071", d.Run ("tap imageMap", "screen"));
				// The call number comes from the displayed one: "(+228) 22 20 10 20" becomes
				// 0022822201020, with + turned into 00 and brackets and spaces dropped.
				Assert.Contains ("android.intent.action.CALL tel:0022822201020", d.Run ("back", "tap imageTel", "screen"));
				Assert.Contains ("android.intent.action.VIEW www.lepatio-lome.example", d.Run ("tap imageSite", "screen"));

				d.Run ("tap menuButton", "menu \"Ajouter à l'agenda\"");
				d.Expect ("\"L'évènement a bien été enregistré dans ton agenda\"");
				d.Run ("back", "tap imageAgenda");
				d.Expect ("\"L'évènement a bien été enregistré dans ton agenda\"");
				var calendar = CalendarContract.Instances.Query (d.Phone.Resolver, new [] { "title" }, 0, long.MaxValue);
				// Both the menu item and the agenda button were used, yet the calendar holds one
				// instance.
				Assert.Equal (1, calendar.Count);

				s = d.Run ("back", "tap menuButton", "menu \"Partager\"", "screen");
				Assert.Contains ("#shareSms", s);
				Assert.Contains ("#shareMail", s);
				Assert.DoesNotContain ("#shareWhatsapp", s);
				Assert.Contains ("sms_body=Cet évènement pourrait vous intéresser : Soirée Jazz au Patio", d.Run ("tap shareSms", "screen"));
				s = d.Run ("tap menuButton", "menu \"Partager\"", "tap shareMail", "screen");
				Assert.Contains ("message/rfc822 SUBJECT=Evènement - Soirée Jazz au Patio", s);

				// The view of yesterday has expired: this one counts, the next one today does not.
				Settled (d, "EventDetails", "back", "item lv_events 0");
				Assert.Equal (1, data.Events [0].Views);
			}
		}

		[Fact]
		public void LongEventFromANotificationShowsBothDatesWithoutPhoneOrMap ()
		{
			// Index 1 is event 2, the one the push opens; without its GPS point the map action is
			// greyed.
			data.Events [1].Gps = null;
			using (var d = Home ()) {
				var push = new Bundle ();
				push.PutString ("type", "EVENT_DETAILS");
				push.PutString ("message", "Le marché de Noël ouvre bientôt");
				push.PutString ("id", "2");
				d.Phone.Push (push);
				var s = Settled (d, "#startDate", "notification 1");
				// An event spanning several days shows start and end in one "Du ... au ..."
				// sentence.
				Assert.Contains ("#startDate \"Du Dimanche 20 décembre 2026 à 09:00 au jeudi 24 décembre 2026 à 20:00\"", s);
				Assert.Contains ("#telTxt \"Appeler\" {#888888}", s);
				Assert.DoesNotContain ("#tel ", s);
				Assert.Contains ("#carteTxt \"Carte\" {#888888}", s);
				Assert.Contains ("#adresse \"Place de l'Indépendance\"", s);
				// With no coordinates, tapping the map stays on the details screen.
				Assert.StartsWith ("EventDetails", d.Run ("tap imageMap", "screen"));
				// Offline, the event cannot be read: its buttons do nothing.
				d.Phone.Push (push);
				Settled (d, "Problème de connexion internet", "back", "offline", "notification 1");
				s = d.Run ("back", "tap imageSite", "tap menuButton", "menu \"Partager\"", "screen");
				Assert.StartsWith ("EventDetails", s);
				Assert.DoesNotContain ("CRASH", s);
			}
		}

		[Fact]
		public void SplashAdShowsItsImageOpensItsSiteThenTheApp ()
		{
			data.SplashPub = new ApiServer.Pub { Id = 1, Titre = "Festival", Image = "http://www.api-server.example/images/pub.jpg", Site = "www.festival-saveurs.example" };
			using (var d = Device.Started ()) {
				// The ad layout's background is the downloaded image, 720 by 1280.
				var s = d.Expect ("#PubLayout {bg bitmap 720x1280}");
				Assert.StartsWith ("SplashPubActivity", s);
				Assert.Contains ("VIEW http://www.festival-saveurs.example", d.Run ("tap PubLayout", "screen"));
				Assert.StartsWith ("MainActivity", d.Expect ("Les + récents", 20));
			}
			// An ad whose image cannot be had still leads to the app.
			data.SplashPub.Image = "http://www.api-server.example/pubs/absente.jpg";
			using (var d = Device.Started ())
				Assert.StartsWith ("MainActivity", d.Expect ("Les + récents", 20));
		}

		[Fact]
		public void WithoutAdOrNewVersionTheStartGoesStraightToTheApp ()
		{
			using (var d = Device.Started ()) {
				string s = "";
				// Up to 100 polls, 200 ms apart, each asserting that the ad screen has not
				// appeared before MainActivity does.
				for (int i = 0; i < 100 && !s.StartsWith ("MainActivity"); i++) {
					Assert.DoesNotContain ("SplashPubActivity", s = d.Run ("screen"));
					Thread.Sleep (200);
				}
				// Two more seconds pass with no new-version banner either.
				Assert.DoesNotContain ("Encore plus", d.Run ("wait 2000", "screen"));
			}
		}

		[Fact]
		public void NewVersionOpensTheStoreInTheBrowser ()
		{
			// A server last version of 1.0.1 makes the app show its new-version screen on start.
			data.LastVersion.Version = "1.0.1";
			using (var d = Device.Started ()) {
				d.Expect ("#newTxt \"Encore plus de nouveautés !\"");
				var s = d.Run ("tap updateButton", "screen");
				Assert.Contains ("VIEW https://play.google.com/store/apps/details?id=com.mivatec.app", s);
				Assert.DoesNotContain ("Encore plus", s);
			}
		}

		[Fact]
		public void RatingYesOpensTheStoreAndClosesTheApp ()
		{
			using (var d = Home ()) {
				// On a plain start, back from home shows the rating prompt instead of closing the
				// app.
				Assert.Contains ("#rateButton \"Noter\"", d.Run ("back", "screen"));
				var s = d.Run ("tap rateButton", "screen");
				Assert.Contains ("VIEW https://play.google.com/store/apps/details?id=com.mivatec.app", s);
				Assert.Contains ("(app closed)", s);
			}
		}

		[Fact]
		public void RatingPromptWaitsThreeDaysAfterLaterAndNeverComesAfterNever ()
		{
			// "later" was saved three days ago, so the prompt returns and choosing later again
			// closes the app.
			using (var d = Home ("rateAppNew", "later", "rateLastSeenNew", DateTime.Now.AddDays (-3).ToString (fr))) {
				Assert.Contains ("(app closed)", d.Run ("back", "tap later", "screen"));
				d.Phone.Launch ();
				Settled (d, "Les + récents");
				// The later choice just made restarts the wait, so back now closes the app with no
				// prompt.
				Assert.Contains ("(app closed)", d.Run ("back", "screen"));
			}
			// After "never", back closes the app at once.
			using (var d = Home ("rateAppNew", "never"))
				Assert.Contains ("(app closed)", d.Run ("back", "screen"));
		}

		[Fact]
		public void SettingsSortTheListHideTipsAndStopNotifications ()
		{
			var push = new Bundle ();
			push.PutString ("type", "CONTENT_DETAILS");
			push.PutString ("message", "Découvre le Maquis Le Baobab");
			push.PutString ("id", "3");
			using (var d = Home ()) {
				d.Phone.Push (push);
				Settled (d, "Marché d'Agbalépédo", "tap menuButton", "item left_drawer 4", "tab 0");
				var s = Settled (d, "#detailsTitleText", "item listview 0");
				// With default settings the push becomes notification 1, and the details show the
				// points tip.
				Assert.Contains ("notification 1: \"MivaTec\" \"Découvre le Maquis Le Baobab\"", s);
				Assert.Contains ("#editMessageText \"Tu peux gagner des points", s);
				// Drawer item 13 opens the settings: sort by rating, hide tips, and turn
				// notifications off.
				d.Run ("back", "tap menuButton", "item left_drawer 13", "check radioSortRate", "check radioTipsNo", "check radioNotifsNo");
				d.Phone.Push (push);

				s = Settled (d, "Burger Palace", "tap menuButton", "item left_drawer 3", "tab 2");
				// The list now follows the rating order, compared row by row through Rows.
				Assert.Equal ("TextView #cont_titre \"Chez Tante Ablavi\"|TextView #cont_titre \"Le Patio\"|TextView #cont_titre \"Burger Palace\"", Rows (s, "cont_titre"));
				// The second push shows no notification once notifications are off.
				Assert.DoesNotContain ("notification 2", s);
				Settled (d, "Marché d'Agbalépédo", "tap menuButton", "item left_drawer 4", "tab 0");
				s = Settled (d, "#detailsTitleText", "item listview 0");
				Assert.Contains ("#detailsTitleText \"Marché d'Agbalépédo\"", s);
				Assert.DoesNotContain ("editMessage", s);
			}
		}
	}
}
