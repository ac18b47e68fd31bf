/*
 * Drives the app on a headless phone against the shared test server, then checks both the phone's
 * screen and the server's data. Each test starts from a freshly reset server whose seeded users,
 * places, marks, notifications and events supply the expected texts. Device.Run sends text
 * commands in the order a user would act, and Expect waits for text that appears after background
 * work. The Home and SignedIn helpers bring a device to the drawer's first account row, which is
 * the sign-in form when signed out and the profile when signed in. The "server" collection keeps
 * these tests from running in parallel with others that share the server.
 */
using System.Linq;
using Android.App;
using Newtonsoft.Json;
using StandIn;
using Xunit;

namespace MivaTec.Tests
{
	/// <summary>Accounts on the phone, online: sign in, create an account, Facebook, profile,
	/// notifications, sign out, push.</summary>
	[Collection ("server")]
	public class AccountTests
	{
		/// <summary>
		/// The server's data, read and changed in place: a value set here, such as a user's points,
		/// is what the server returns next.
		/// </summary>
		readonly ApiServer.Data data;

		/// <summary>
		/// xUnit builds a new instance for each test, so this reset gives every test the seeded
		/// data again; data is taken after the reset so it refers to the data this test runs
		/// against.
		/// </summary>
		public AccountTests (ServerFixture fixture)
		{
			fixture.Server.Reset ();
			data = fixture.Server.Data;
		}

		/// <summary>
		/// Waits longer than usual for the home list, because the first screen loads from the
		/// server, then opens drawer row 1. It returns the same device so calls can be chained.
		/// </summary>
		static Device Home (Device d)
		{
			d.Expect ("Les + récents", 30);
			d.Run ("tap menuButton", "item left_drawer 1");
			return d;
		}

		/// <summary>A phone whose stored user and account are those of a known user: LoadActivity
		/// refreshes the user from the account at start.</summary>
		Device SignedIn (string login)
		{
			// Single throws if the login is missing from the seed or appears twice, which stops
			// the test before the phone starts.
			var account = data.Users.Single (u => u.Login == login);
			var d = new Device ();
			// The stored user is built from the server's account so its login, id and mail match
			// the server's; no other fields are set.
			Utils.SaveSetting ("user", JsonConvert.SerializeObject (new User (account.Login, account.Id) { Mail = account.Mail }));
			Utils.SaveCredentials (Application.Context, account.Login, account.Token);
			// Launch comes after both writes, so the app finds the stored user and token when it
			// starts.
			d.Phone.Launch ();
			return Home (d);
		}

		[Fact]
		public void SignInFromTheDrawerAndTheNextStartRefreshesTheUser ()
		{
			using (var d = Device.Started ()) {
				d.Expect ("Les + récents", 30);
				// Opening two category screens before the sign-in screen puts them underneath it,
				// which the later back steps depend on.
				d.Run ("tap menuButton", "item left_drawer 3", "tap menuButton", "item left_drawer 4", "tap menuButton", "item left_drawer 1");
				// The first password differs from the right one only in case, so the refusal also
				// shows that the check is case-sensitive; back then closes the message before the
				// retry.
				d.Run ("type login_view_login kofi.mensah@mail.example", "type login_view_pwd akwaba2026", "tap login_view_login_button");
				d.Expect ("Le login et/ou le mot de passe sont incorrects");
				d.Run ("back", "type login_view_pwd Akwaba2026", "tap login_view_login_button");
				d.Expect ("\"Accueil\"");
				// Back leaves the sign-in screen out and goes down the screens opened before it.
				d.Run ("back");
				d.Expect ("textview_title \"Shopping\"");
				d.Run ("back");
				d.Expect ("textview_title \"Restauration\"");
				// Once signed in, the drawer offers Home where it offered sign-in.
				Assert.Contains ("\"Home\"", d.Run ("tap menuButton", "screen"));

				// The first phone is disposed before a second one opens the same data folder, so
				// the second start runs as a new process with the stored user.
				d.Phone.Dispose ();
				// The points change on the server only after sign-in, so 999 on the profile can
				// only come from the user being fetched again at start, not from the stored copy.
				data.Users.Single (u => u.Login == "kofi").Points = 999;
				var phone = new Phone (typeof (MainActivity).Assembly, d.Phone.DataDir);
				// The finally block disposes the second phone even when an Expect fails; the using
				// block then disposes the device, whose phone has already been disposed.
				try {
					phone.Launch ();
					phone.Expect ("Les + récents", 30);
					phone.Run ("tap menuButton");
					phone.Run ("item left_drawer 1");
					phone.Expect ("Tu as 999 points !");
				} finally {
					phone.Dispose ();
				}
			}
		}

		[Fact]
		public void NewAccountOnFirstActivityGoesBackToAddingAPlace ()
		{
			using (var d = Device.Started ()) {
				d.Expect ("Les + récents", 30);
				// Adding a place while signed out shows a notice with an account form instead of
				// the add screen.
				Assert.Contains ("Tu dois être connecté pour proposer un établissement", d.Run ("tap menuAddButton", "screen"));
				d.Run ("tap activeCreation", "type newLogin kwame", "type newMail kwame@mail.example", "type newMdp Kwame2026", "type newMdp2 Kwame2026", "tap create");
				// After the account is created, the app returns to adding a place rather than
				// going home.
				var screen = d.Expect ("Tu es connecté");
				Assert.Contains ("\"Ajout Contenu\"", screen);
				Assert.Contains ("#add_part", screen);
				// The device id saved at start must be the only device the server records for the
				// new account.
				var deviceId = Utils.GetSetting ("deviceid");
				Assert.NotNull (deviceId);
				Assert.Equal (new [] { deviceId }, data.Users.Single (u => u.Login == "kwame").Devices);
			}
		}

		[Fact]
		public void AccountCreationChecksEachFieldAndRefusesAUsedMail ()
		{
			using (var d = Home (Device.Started ())) {
				d.Run ("tap login_view_active_creation", "tap login_view_creation_button");
				d.Expect ("Tous les champs sont obligatoires");
				// Each back closes the error message before the next attempt; the fields keep what
				// was typed, so only the fields named are retyped.
				d.Run ("back", "type login_view_new_login kwame", "type login_view_new_mail kwame.mail.example", "type login_view_new_pwd Kwame2026", "type login_view_new_pwd2 Kwame2026", "tap login_view_creation_button");
				d.Expect ("Ce n'est pas une adresse email valide");
				d.Run ("back", "type login_view_new_mail kwame@mail.example", "type login_view_new_pwd Kwame26", "type login_view_new_pwd2 Kwame26", "tap login_view_creation_button");
				d.Expect ("au moins 8");
				d.Run ("back", "type login_view_new_pwd Kwame2026", "type login_view_new_pwd2 Kwame2027", "tap login_view_creation_button");
				d.Expect ("Les 2 mots de passe ne correspondent pas");
				// The account count is read before trying a mail that belongs to a seeded account;
				// the count must stay the same, and nothing may be stored as the user.
				int accounts = data.Users.Count;
				d.Run ("back", "type login_view_new_mail Ama.Dossou@mail.example", "type login_view_new_pwd Kwame2026", "type login_view_new_pwd2 Kwame2026", "tap login_view_creation_button");
				d.Expect ("sont déjà utilisés pour un compte existant");
				Assert.Equal (accounts, data.Users.Count);
				Assert.Null (Utils.GetSetting ("user"));
				d.Run ("back", "type login_view_new_login kwame", "type login_view_new_mail kwame@mail.example", "type login_view_new_pwd Kwame2026", "type login_view_new_pwd2 Kwame2026", "tap login_view_creation_button");
				d.Expect ("\"Accueil\"");
				Assert.Contains ("\"Home\"", d.Run ("tap menuButton", "screen"));
				Assert.Equal ("kwame@mail.example", data.Users.Single (u => u.Login == "kwame").Mail);
			}
		}

		[Fact]
		public void FacebookCreationFillsTheFormAndCreatesTheAccount ()
		{
			using (var d = Home (Device.Started ())) {
				// The Facebook answer supplies a name and a mail; the account's login becomes that
				// name.
				d.Run ("tap login_view_creation_facebook", "answer facebook \"Kossi Ade\" kossi.ade@mail.example");
				d.Expect ("\"Accueil\"");
				var account = data.Users.Single (u => u.Mail == "kossi.ade@mail.example");
				Assert.Equal ("Kossi Ade", account.Login);
				Assert.True (account.IsFacebook);
				var screen = d.Run ("tap menuButton", "item left_drawer 1", "expect \"Kossi Ade\"");
				// A Facebook account's profile has no edit button.
				Assert.DoesNotContain ("#editButton", screen);
			}
		}

		[Fact]
		public void FacebookSignInKnowsOnlyRegisteredUsersAndCancelGivesTheButtonsBack ()
		{
			using (var d = Home (Device.Started ())) {
				d.Run ("tap login_view_forgot_pwd");
				// Forgotten password leaves the app through a browser chooser.
				Assert.Contains ("outside the app: chooser \"Open with\": android.intent.action.VIEW http://www.accountrecovery.example/Recovery", d.Run ("screen"));
				d.Run ("tap login_view_creation_facebook");
				// While the Facebook answer is pending, its button is disabled; cancelling enables
				// it again.
				Assert.Contains ("\"Inscription avec Facebook\" (disabled)", d.Run ("screen"));
				d.Run ("answer cancel");
				Assert.DoesNotContain ("(disabled)", d.Run ("screen"));
				// A Facebook sign-in with a mail the server does not know is refused, and the
				// buttons come back after the message.
				d.Run ("tap login_view_login_facebook", "answer facebook \"Kossi Ade\" kossi.ade@mail.example");
				d.Expect ("Tu n'es pas encore inscrit(e)");
				Assert.DoesNotContain ("(disabled)", d.Run ("back", "screen"));
				d.Run ("tap login_view_login_facebook", "answer facebook \"Yao Agbeko\" yao.agbeko@mail.example");
				d.Expect ("\"Accueil\"");
				Assert.Contains ("Yao Agbeko", Utils.GetSetting ("user"));
			}
		}

		[Fact]
		public void ProfileShowsTheUserHisCountsAndThePointsEachActionEarns ()
		{
			var kofi = data.Users.Single (u => u.Login == "kofi");
			using (var d = SignedIn ("kofi")) {
				var screen = d.Expect ("Tu as " + kofi.Points + " points !");
				Assert.Contains ("\"kofi.mensah@mail.example\"", screen);
				// The counts are computed from the seed, so the test follows it: only approved
				// places (Approuved == 1) count as the user's additions.
				Assert.Contains ("Mes ajouts : " + data.Places.Count (p => p.AuthorId == kofi.Id && p.Approuved == 1), screen);
				Assert.Contains ("Mes avis : " + data.Marks.Count (m => m.UserId == kofi.Id), screen);
				d.Run ("tap infoImage");
				screen = d.Expect ("Proposition d'un établissement : 50 points");
				Assert.Contains ("Coordonnées GPS : 20 points", screen);
				d.Run ("back", "tap button1");
				d.Expect ("\"Ajout Contenu\"");
			}
		}

		[Fact]
		public void PendingPlaceOrUpdateHidesTheAddButton ()
		{
			using (var d = SignedIn ("ama")) {
				var screen = d.Expect ("En attente de validation d'un contenu");
				// A place with Approuved == 0 by this author is pending, so the add button is
				// hidden.
				Assert.Contains (data.Places.Single (p => p.AuthorId == 2 && p.Approuved == 0).Titre, screen);
				Assert.DoesNotContain ("#button1", screen);
			}
			using (var d = SignedIn ("afi")) {
				var screen = d.Expect ("En attente de validation d'une mise à jour");
				// For a pending update, the profile names the place the proposal is about.
				Assert.Contains ("\"" + data.PlaceOf (data.Proposals.Single (p => p.UserId == 4).ContentId).Titre + "\"", screen);
				Assert.DoesNotContain ("#button1", screen);
			}
		}

		[Fact]
		public void NotificationsOpenWhatTheyAreAboutAndTheUsersPlacesAreListed ()
		{
			// Sorted newest first, the way the list shows notifications, so the indexes found
			// below are list rows.
			var notifs = data.Notifications.Where (n => n.UserId == 1).OrderByDescending (n => n.CreationDate).ToList ();
			// Three rows are picked: one about an event, one about a place update, and one tied to
			// neither.
			int eventRow = notifs.FindIndex (n => n.Type == "EVENT_DETAILS"), placeRow = notifs.FindIndex (n => n.Type == "UPDATE"), plainRow = notifs.FindIndex (n => n.ContentId == null && n.EventId == null);
			using (var d = SignedIn ("kofi")) {
				d.Run ("tab 1");
				d.Expect (notifs [0].Message);
				d.Run ("item listview " + eventRow);
				d.Expect ("\"" + data.Events.Single (e => e.Id == notifs [eventRow].EventId).Title + "\"");
				d.Run ("back", "item listview " + placeRow);
				var screen = d.Expect ("#detailsTitleText \"" + data.PlaceOf (notifs [placeRow].ContentId.Value).Titre + "\"");
				Assert.StartsWith ("ContentDetails", screen);
				d.Run ("back", "item listview " + plainRow);
				// A notification with no place or event opens nothing, so the main screen stays.
				Assert.StartsWith ("MainActivity", d.Run ("screen"));

				d.Run ("tab 2");
				// Tab 2 lists the user's approved places, newest first.
				d.Expect (data.Places.Where (p => p.AuthorId == 1 && p.Approuved == 1).OrderByDescending (p => p.Creation).First ().Titre);
				d.Run ("tab 3");
				// Tab 3 orders rated places by their last update, or by creation when never
				// updated.
				var rated = data.Marks.Where (m => m.UserId == 1).OrderByDescending (m => m.UpdateDate ?? m.CreationDate).First ();
				d.Expect (data.PlaceOf (rated.ContentId).Titre);
			}
		}

		[Fact]
		public void SignOutForgetsTheUserAndTheAccount ()
		{
			using (var d = SignedIn ("kofi")) {
				// Waits for the profile before signing out.
				d.Expect ("Mes avis");
				d.Run ("tap menuLogoutButton");
				var screen = d.Expect ("Tu a été déconnecté(e)");
				Assert.Contains ("#textview_title \"Accueil\"", screen);
				Assert.Null (Utils.GetSetting ("user"));
				Assert.Null (Utils.GetToken (Application.Context));
				Assert.Contains ("\"Connexion\"", d.Run ("tap menuButton", "screen"));
			}
		}

		[Fact]
		public void StartRegistersForPushAndAnEventPushOpensTheUpcomingEvents ()
		{
			using (var d = Device.Started ()) {
				d.Expect ("Les + récents", 30);
				var token = Utils.GetSetting ("deviceid");
				// The token != null check keeps a missing device id from matching a registration
				// that also has none.
				Assert.Contains (data.Registrations, r => r.RegistrationId == token && token != null);
				d.Run ("push type=EVENT message=\"De nouveaux évènements\"");
				Assert.Contains ("notification 1: \"MivaTec\" \"De nouveaux évènements\"", d.Run ("screen"));
				d.Run ("notification 1");
				// The expected first event is the one with the earliest start among those ending
				// at or after the server's clock.
				var screen = d.Expect (data.Events.Where (e => e.End >= data.Clock).OrderBy (e => e.Start).First ().Title);
				Assert.Contains ("\"Prochains évènements\"", screen);
				// The events screen opened from a notification has no menu button.
				Assert.DoesNotContain ("#menuButton", screen);
			}
		}

		[Fact]
		public void PushOpensThePlaceOrTheEventAndIsSilentWithNotificationsOff ()
		{
			using (var d = Device.Started ()) {
				d.Expect ("Les + récents", 30);
				d.Run ("push type=CONTENT_DETAILS message=\"Un lieu\" id=1", "notification 1");
				Assert.StartsWith ("ContentDetails", d.Expect ("\"" + data.PlaceOf (1).Titre + "\""));
				d.Run ("back", "push type=EVENT_DETAILS message=\"Un évènement\" id=1", "notification 1");
				Assert.StartsWith ("EventDetails", d.Expect ("\"" + data.Events.Single (e => e.Id == 1).Title + "\""));
				// Drawer row 13 holds the settings; radioNotifsNo turns notifications off, so the
				// following push must show none.
				d.Run ("back", "tap menuButton", "item left_drawer 13", "check radioNotifsNo", "push type=EVENT message=\"Rien\"");
				Assert.DoesNotContain ("notification", d.Run ("screen"));
			}
		}
	}
}
