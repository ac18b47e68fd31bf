using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Newtonsoft.Json;
using Xunit;

namespace MivaTec.Tests
{
	/// <summary>The jobs that run without the web API, on the phone as a user runs them.</summary>
	public class PhoneTests
	{
		/// <summary>MainActivity started by an explicit intent, as `am start` does, the phone offline.</summary>
		static Device MainOffline ()
		{
			var d = new Device ();
			d.Phone.Online = false;
			d.Phone.Launch (new Intent (d.Phone.AppContext, typeof (MainActivity)));
			d.Expect ("Accueil");
			Dismiss (d);
			return d;
		}

		/// <summary>Opens a drawer row; the dialogs that say the phone is offline are closed before and after.</summary>
		static string Open (Device d, int row, string title)
		{
			TapDrawer (d, row);
			d.Expect ("textview_title \"" + title + "\"");
			return Dismiss (d);
		}

		/// <summary>Taps drawer row N once the dialogs are closed; when one comes late, between the
		/// taps, it is closed and the taps are made again.</summary>
		static void TapDrawer (Device d, int row)
		{
			for (int i = 0; ; i++) {
				Dismiss (d);
				try {
					d.Run ("tap menuButton", "item left_drawer " + row);
					return;
				} catch (ArgumentException) when (i < 5) {
				}
			}
		}

		/// <summary>Closes the dialogs that the screen's loads bring as they fail in the background,
		/// until none has come for a second.</summary>
		static string Dismiss (Device d)
		{
			string screen = "";
			for (int quiet = 0; quiet < 2; quiet++)
				if ((screen = d.Run ("wait 500", "screen")).Contains ("dialog:")) {
					d.Run ("back");
					quiet = -1;
				}
			return screen;
		}

		[Fact]
		public void StartedOfflineTheLoaderSaysSo ()
		{
			using (var d = new Device ()) {
				d.Phone.Online = false;
				d.Phone.Launch ();
				var screen = d.Expect ("Oups, plus de connexion internet ?");
				Assert.StartsWith ("LoadActivity", screen);
			}
		}

		/// <summary>Drawer row, title, and the toolbar buttons the screen shows (other, search, add, logout).</summary>
		static readonly (int row, string title, string buttons) [] screens = {
			(9, "Evènements", ""), (2, "Beauté & Bien-être", "OSA"), (3, "Restauration", "OSA"), (4, "Shopping", "OSA"),
			(5, "Séjour", "OSA"), (6, "Services Pro", "OSA"), (7, "Sorties & Loisirs", "OSA"), (8, "Recherche", ""),
			(11, "Favoris", "SA"), (12, "Récemment Consultés", "SA"), (13, "Paramètres", "A"), (1, "Connexion", "SA")
		};

		static void AssertButtons (string screen, string buttons)
		{
			Assert.Equal (buttons.Contains ('O'), screen.Contains ("#menuOtherButton"));
			Assert.Equal (buttons.Contains ('S'), screen.Contains ("#menuSearchBtn"));
			Assert.Equal (buttons.Contains ('A'), screen.Contains ("#menuAddButton"));
			Assert.DoesNotContain ("#menuLogoutButton", screen);
		}

		[Fact]
		public void DrawerOpensEachScreenAndBackReturnsThroughThemToTheRatingPrompt ()
		{
			using (var d = MainOffline ()) {
				foreach (var s in screens)
					AssertButtons (Open (d, s.row, s.title), s.buttons);
				// Restauration chosen again leaves its place for the top; the others keep their order.
				AssertButtons (Open (d, 3, "Restauration"), "OSA");
				foreach (var s in screens.Reverse ().Where (s => s.row != 3).Append ((row: 0, title: "Accueil", buttons: "SA"))) {
					Dismiss (d);
					d.Run ("back");
					d.Expect ("textview_title \"" + s.title + "\"");
					AssertButtons (Dismiss (d), s.buttons);
				}
				d.Run ("back");
				d.Expect ("#later");
				d.Run ("tap later");
				Assert.Contains ("(app closed)", d.Phone.Screen ());
				Assert.Equal ("later", Utils.GetSetting ("rateAppNew"));
			}
		}

		[Fact]
		public void RatingPromptIsNotShownAgainWithinThreeDaysOfLater ()
		{
			using (var d = MainOffline ()) {
				Utils.SaveSetting ("rateAppNew", "later");
				Utils.SaveSetting ("rateLastSeenNew", DateTime.Now.AddDays (-2).ToString (new System.Globalization.CultureInfo ("fr-FR")));
				Dismiss (d);
				d.Run ("back");
				Assert.Contains ("(app closed)", d.Phone.Screen ());
			}
		}

		[Fact]
		public void SettingsAreSavedAndShownAgain ()
		{
			using (var d = MainOffline ()) {
				Open (d, 13, "Paramètres");
				d.Run ("check radioSortName", "check radioTipsNo", "check radioNotifsNo");
				var saved = JsonConvert.DeserializeObject<Dictionary<string, string>> (Utils.GetSetting ("params"));
				Assert.Equal ("title", saved ["contentsSorting"]);
				Assert.Equal ("false", saved ["isTips"]);
				Assert.Equal ("false", saved ["isNotif"]);
				Open (d, 12, "Récemment Consultés");
				var screen = Open (d, 13, "Paramètres");
				Assert.Contains ("RadioButton #radioSortName \"Par nom\" (checked)", screen);
				Assert.Contains ("RadioButton #radioTipsNo \"Non\" (checked)", screen);
				Assert.Contains ("RadioButton #radioSortLocation \"Par proximité\"\n", screen);
			}
		}

		[Fact]
		public void SignInFormRefusesWhatItMust ()
		{
			using (var d = MainOffline ()) {
				Open (d, 1, "Connexion");
				d.Run ("tap login_view_login_button");
				d.Expect ("Les 2 champs sont obligatoires");
				d.Run ("back", "tap login_view_active_creation", "tap login_view_creation_button");
				d.Expect ("Tous les champs sont obligatoires");
				d.Run ("back", "type login_view_new_login ama2", "type login_view_new_mail ama.mail.example", "type login_view_new_pwd 12345678", "type login_view_new_pwd2 12345678", "tap login_view_creation_button");
				d.Expect ("Ce n'est pas une adresse email valide");
				d.Run ("back", "type login_view_new_mail ama2@mail.example", "type login_view_new_pwd 1234567", "type login_view_new_pwd2 1234567", "tap login_view_creation_button");
				d.Expect ("Le mot de passe soit comprendre au moins 8 cacractères");
				d.Run ("back", "type login_view_new_pwd 12345678", "type login_view_new_pwd2 12345679", "tap login_view_creation_button");
				d.Expect ("Les 2 mots de passe ne correspondent pas");
				// Offline, a right form gets the connection message, and the button works again.
				d.Run ("back", "type login_view_new_pwd 12345678", "type login_view_new_pwd2 12345678", "tap login_view_creation_button");
				Assert.DoesNotContain ("CRASH", d.Expect ("Problème de connexion internet"));
				d.Run ("back", "tap login_view_active_connection", "type login_view_login ama", "type login_view_pwd 12345678", "tap login_view_login_button");
				Assert.DoesNotContain ("CRASH", d.Expect ("Problème de connexion internet"));
				Assert.Contains ("Button #login_view_login_button \"Connexion\"\n", d.Run ("back", "screen"));
			}
		}

		[Fact]
		public void SearchOpensWithoutTheCategoriesWhenTheyCannotBeRead ()
		{
			using (var d = MainOffline ()) {
				// The category of the screen the search was asked from, the category list unread.
				Utils.SaveSetting ("SearchCategory", "2");
				TapDrawer (d, 8);
				Assert.DoesNotContain ("CRASH", d.Expect ("impossible de récupérer la liste des catégories") + d.Run ("wait 1000", "screen"));
				Dismiss (d);
				Assert.Contains ("#spinnerCategory \"Tous les contenus\"", d.Run ("tap btnOptions", "screen"));
			}
		}

		[Fact]
		public void AddingWhileSignedOutAsksToSignIn ()
		{
			using (var d = MainOffline ()) {
				d.Run ("tap menuAddButton");
				var screen = d.Expect ("FirstActivity");
				Assert.Contains ("toast: \"Tu dois être connecté pour proposer un établissement\"", screen);
			}
		}

		[Fact]
		public void OutsideLinksOpenTheBrowserOrMail ()
		{
			using (var d = MainOffline ()) {
				TapDrawer (d, 15);
				Assert.Contains ("outside the app: chooser \"Open with\": android.intent.action.VIEW http://citydirectory.example/conditions-utilisation", d.Phone.Screen ());
				TapDrawer (d, 16);
				Assert.Contains ("android.intent.action.SEND type=message/rfc822 EMAIL=contact@citydirectory.example", d.Phone.Screen ());
				TapDrawer (d, 17);
				Assert.Contains ("outside the app: android.intent.action.VIEW https://play.google.com/store/apps/details?id=com.mivatec.app", d.Phone.Screen ());
			}
		}
	}
}
