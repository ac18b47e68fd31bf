/*
 * Runs the app against the shared test server of the "server" collection, as a user starts it
 * while online. The first test follows the start through the pub splash to the home tabs and
 * checks the lists that are cached as settings. The second seeds a stored user and saved
 * credentials, then checks whether the user is refreshed.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

namespace MivaTec.Tests
{
	/// <summary>The program started online, as its users start it.</summary>
	[Collection ("server")]
	public class StartTests
	{
		readonly ServerFixture fixture;
		public StartTests (ServerFixture f)
		{
			fixture = f;
			// xUnit makes a new instance for each test, so the server is reset before every fact.
			f.Server.Reset ();
		}

		[Fact]
		public void StartCachesTheListsShowsThePubThenTheHomeTabs ()
		{
			using (var d = Device.Started ()) {
				var pub = d.Expect ("SplashPubActivity");
				Assert.Contains ("RelativeLayout #PubLayout", pub);
				// The featured list loads in the background after the tabs show.
				var home = d.Expect ("\"Chez Tante Ablavi\"");
				Assert.StartsWith ("MainActivity", home);
				Assert.Contains ("[En vedette] | Les + récents | Les mieux notés", home);
				var categories = JsonConvert.DeserializeObject<List<Rubrique>> (Utils.GetSetting ("categories"));
				// Only the top categories are compared, sorted, against ids 1 to 6.
				Assert.Equal (new [] { 1, 2, 3, 4, 5, 6 }, categories.Where (c => c.IsUltimate).Select (c => c.Id).OrderBy (i => i));
				Assert.Contains ("Tokoin", Utils.GetSetting ("quartiers"));
				d.Run ("tab 1");
				// The row's photo is downloaded after its text shows.
				d.Expect ("row 0:\n                ImageView #contImage [bitmap 400x300]\n                TextView #cont_titre \"Ciné Lumière\"");
				d.Run ("tab 2");
				Assert.Contains ("Les + récents | [Les mieux notés]", d.Expect ("[etoile5]"));
			}
		}

		[Fact]
		public void SignedInStartRefreshesTheStoredUserThroughItsToken ()
		{
			// The same start runs with a valid token and then a wrong one: the server call is made
			// both times, but only the valid token replaces the stored points, 7, with 120, while
			// the wrong one leaves the stored user unchanged.
			foreach (var token in new [] { "tok-kofi-7f3a9c", "wrong-token" }) {
				using (var d = new Device ()) {
					var stored = "{\"id\":1,\"login\":\"kofi\",\"mail\":\"kofi.mensah@mail.example\",\"points\":7}";
					Utils.SaveSetting ("user", stored);
					Utils.SaveCredentials (d.Phone.AppContext, "kofi", token);
					d.Phone.Launch ();
					d.Expect ("Les mieux notés");
					Assert.Contains ("getUserWToken", fixture.Server.Received);
					var user = JsonConvert.DeserializeObject<User> (Utils.GetSetting ("user"));
					if (token == "wrong-token")
						Assert.Equal (stored, Utils.GetSetting ("user"));
					else
						Assert.Equal (120, user.Points);
				}
			}
		}
	}
}
