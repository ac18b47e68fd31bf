/*
 * Checks what the app shows while browsing, against the shared test server's seeded places, and
 * counts the requests the server received. Helpers turn the phone's text screen into data: Titles
 * pulls the list titles in order, Row cuts out one list row, Settled waits until the loading image
 * is gone, and Eventually polls for changes the app sends in the background. Some tests add places
 * to the server before the phone starts; others rewrite the app's stored settings partway through
 * and then reopen a screen so the app reads them again. Every constructor resets the server and
 * the app's saved location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ApiServer;
using Newtonsoft.Json;
using Xunit;

namespace MivaTec.Tests
{
	/// <summary>Browsing on the phone, online: home tabs, category screens, search, place details, map,
	/// favourites, recently viewed places, distances.</summary>
	[Collection ("server")]
	public class BrowsingTests
	{
		readonly Server server;

		/// <summary>
		/// xUnit builds one instance per test, so the server reset and the cleared location give
		/// every test the same start. A location set by an earlier test would otherwise show
		/// distances where RowsShowTheDistanceFromTheDevice expects none.
		/// </summary>
		public BrowsingTests (ServerFixture fixture)
		{
			server = fixture.Server;
			server.Reset ();
			// The device's position is kept by the app for the whole process.
			AppParams.CURRENT_LOCATION = null;
		}

		/// <summary>The screen once no list is loading (no progress dialog left).</summary>
		static string Settled (Device d)
		{
			// Polls up to 100 times with 200 ms between reads, about 20 s; if the image is still
			// there, the screen is returned as it is and the caller's assertion fails.
			var s = d.Run ("screen");
			for (int i = 0; i < 100 && s.Contains ("#buldingAnimatedImage"); i++) {
				Thread.Sleep (200);
				s = d.Run ("screen");
			}
			return s;
		}

		/// <summary>Waits up to 10 s for what the app sends in the background.</summary>
		static void Eventually (Func<bool> ok)
		{
			// Up to 50 tries of 200 ms; the final assertion calls ok once more, so a change that
			// lands during the last sleep still passes.
			for (int i = 0; i < 50 && !ok (); i++)
				Thread.Sleep (200);
			Assert.True (ok ());
		}

		/// <summary>A phone on the home screen, the featured places shown.</summary>
		static Device Home ()
		{
			var d = Device.Started ();
			d.Expect ("Chez Tante Ablavi");
			return d;
		}

		/// <summary>
		/// Captures the quoted text after each #cont_titre in screen order, so the list's order is
		/// kept.
		/// </summary>
		static List<string> Titles (string screen)
		{
			return Regex.Matches (screen, "#cont_titre \"([^\"]*)\"").Select (m => m.Groups [1].Value).ToList ();
		}

		/// <summary>The lines of the list row that shows this title.</summary>
		static string Row (string screen, string title)
		{
			// Matches lazily from the title to the next "row N:" header, the next line starting
			// without indentation, or the end, so the match holds only the lines of that title's
			// row.
			var m = Regex.Match (screen, "#cont_titre \"" + Regex.Escape (title) + "\"(.|\n)*?(?=row \\d+:|\n\\S|$)");
			Assert.True (m.Success, title + " is not on screen:\n" + screen);
			return m.Value;
		}

		/// <summary>Opens drawer row N and waits for TEXT.</summary>
		static string Drawer (Device d, int row, string text)
		{
			// Row numbers are drawer positions: 0 is home, 13 the settings, and 2, 3, 5 and 7 are
			// category screens.
			d.Run ("tap menuButton", "item left_drawer " + row);
			return d.Expect (text);
		}

		int Count (string cmd)
		{
			// Counts under a lock on Received, since requests can be recorded while the test reads
			// the list.
			lock (server.Received)
				return server.Received.Count (c => c == cmd);
		}

		[Fact]
		public void HomeTabsListFeaturedNewestAndBestRatedAndOpenDetails ()
		{
			using (var d = Home ()) {
				var featured = d.Run ("screen");
				Assert.Equal (new [] { "Chez Tante Ablavi", "Hôtel du Golfe", "Le Patio", "Zen Spa Lomé" }, Titles (featured));
				var row = Row (featured, "Hôtel du Golfe");
				// Each line checks one field of the row: the star image, the review count, the
				// address, the quartier and whether the place is open.
				foreach (var line in new [] { "#cont_note [etoile4]", "#cont_avis \"3 avis\"", "#cont_adresse \"Boulevard du Mono\"", "#cont_quartier \"Nyékonakpoè\"", "#cont_ouvert \"ouvert\"" })
					Assert.Contains (line, row);
				d.Run ("tab 1");
				var newest = d.Expect ("Burger Palace");
				Assert.Equal (new [] { "Ciné Lumière", "Supermarché Le Panier", "Résidence Les Cocotiers" }, Titles (newest).Take (3));
				// A long address is cut short and ends with "...".
				Assert.Contains ("#cont_adresse \"Boulevard du 13 Janvier, Hédzranawo...\"", newest);
				d.Run ("tab 2");
				Assert.Equal (new [] { "Chez Tante Ablavi", "Zen Spa Lomé", "Pâtisserie La Royale" }, Titles (d.Expect ("Pâtisserie La Royale")).Take (3));
				// The item is taken from the list of the current tab, here the second best-rated
				// place.
				d.Run ("item listview 1");
				Assert.Contains ("ContentDetails", d.Expect ("#detailsTitleText \"Zen Spa Lomé\""));
			}
		}

		[Fact]
		public void LatestPlacesLoadPagesOfTenUntilAShortOne ()
		{
			using (var d = Home ()) {
				d.Run ("tab 1");
				d.Expect ("Burger Palace");
				// Each scroll to the end asks for the next page; Settled waits for it before the
				// next scroll.
				d.Run ("scroll listview");
				Settled (d);
				d.Run ("scroll listview");
				Assert.Equal ("Le Patio", Titles (Settled (d)).Last ());
				// 24 approved places: pages of 10, 10 and 4; the short one ends the paging.
				d.Run ("scroll listview");
				Assert.Equal ("Maquis Le Zénith", Titles (Settled (d)).Last ());
				// The initial load and the first two scrolls each make one request; the third
				// scroll makes none, because the short page ended the paging.
				Assert.Equal (3, Count ("getLastAdded"));
			}
		}

		[Fact]
		public void CategoryScreenTabsFiltersAndSearch ()
		{
			using (var d = Home ()) {
				var sejour = Drawer (d, 5, "Auberge Le Voyageur");
				Assert.Contains ("#textview_title \"Séjour\"", sejour);
				// Brackets mark the selected tab, the first one.
				Assert.Contains ("#tabs [Auberges] | Hôtels | Résidences meublées", sejour);
				d.Run ("tab 1");
				d.Expect ("Hôtel du Golfe");
				// The quartiers are read in the background.
				d.Run ("tap menuOtherButton");
				var filters = d.Expect ("#filterQuartier \"Tous les quartiers\"");
				Assert.Contains ("#filterPrice \"Tous les prix\"", filters);
				// The search options open preset to this screen's category and to the sub-category
				// of the selected tab.
				d.Run ("tap menuSearchBtn", "tap btnOptions");
				var search = d.Expect ("#spinnerSubCategory \"Hôtels\"");
				Assert.Contains ("#spinnerCategory \"Séjour\"", search);
			}
		}

		[Fact]
		public void CategoryTabListsItsLeavesAndReloadsOnEachFilter ()
		{
			using (var d = Home ()) {
				Assert.Contains ("[Coiffure] | Esthétique | Spa & Massage", Drawer (d, 2, "Salon Belle Tresse"));
				// Settled waits for the list; each pick below reloads it from the server.
				Assert.Equal (new [] { "Barbier du Boulevard", "Salon Belle Tresse" }, Titles (Settled (d)));
				d.Run ("tap menuOtherButton");
				d.Expect ("#filterQuartier \"Tous les quartiers\"");
				d.Run ("pick filterSubCategory \"Barbier\"");
				Assert.Equal (new [] { "Barbier du Boulevard" }, Titles (Settled (d)));
				d.Run ("pick filterSubCategory \"Toutes les sous-catégories\"");
				// Waits for the reload before the next pick, so two loads do not overlap.
				Settled (d);
				d.Run ("pick filterQuartier \"Adidogomé\"");
				Assert.Equal (new [] { "Salon Belle Tresse" }, Titles (Settled (d)));
				d.Run ("pick filterPrice \"Cher\"");
				// No place in that quartier has that price, so the empty message shows.
				Assert.Contains ("Aucun établissement pour le moment", Settled (d));
			}
		}

		[Fact]
		public void CategoryTabPagesUntilAShortPageAndRefreshes ()
		{
			// 25 added places in one category and one quartier, each created on a different day,
			// with two-digit numbers so that they sort by name in number order.
			for (int i = 1; i <= 25; i++)
				server.Data.Places.Add (new Place { Id = 100 + i, Titre = "Club " + i.ToString ("00"), Adresse = "Rue " + i, Approuved = 1, QuartierId = 2, RubriqueId = 63, Prix = 1, Creation = new DateTime (2026, 1, i) });
			using (var d = Home ()) {
				Drawer (d, 7, "Ciné Lumière");
				d.Run ("tab 2");
				d.Expect ("Club 01");
				// Read after the first page loads, so only requests made from here on are
				// compared.
				int asked = Count ("getClosest");
				d.Run ("scroll listview");
				Assert.Equal ("Club 20", Titles (Settled (d)).Last ());
				Assert.Equal (asked + 1, Count ("getClosest"));
				// 26 places: pages of 20 and 6; the short one ends the paging.
				d.Run ("scroll listview");
				Assert.Equal ("Salle de Sport Énergie", Titles (Settled (d)).Last ());
				// The count stays the same: no request is made after the short page.
				Assert.Equal (asked + 1, Count ("getClosest"));
				// Once renamed, the first place sorts after the others, so after the refresh,
				// which starts again from the first page with one more request, the list begins
				// with the next one.
				server.Data.Places.First (p => p.Id == 101).Titre = "Club Zumba";
				d.Run ("refresh swipeRefreshLayout");
				Assert.Equal ("Club 02", Titles (Settled (d)).First ());
				Assert.Equal (asked + 2, Count ("getClosest"));
			}
		}

		[Fact]
		public void CategoryListFollowsTheSortingSetting ()
		{
			using (var d = Home ()) {
				d.Run ("location 6.1289 1.2071");
				// The location is set before the screen opens, so the default order is computed
				// with it.
				Drawer (d, 3, "Maquis Le Baobab");
				d.Run ("tab 2");
				Assert.Equal (new [] { "Le Patio", "Chez Tante Ablavi", "Burger Palace" }, Titles (d.Expect ("Burger Palace")));
				var orders = new Dictionary<string, string []> {
					{ "radioSortDate", new [] { "Burger Palace", "Le Patio", "Chez Tante Ablavi" } },
					{ "radioSortRate", new [] { "Chez Tante Ablavi", "Le Patio", "Burger Palace" } },
					{ "radioSortName", new [] { "Burger Palace", "Chez Tante Ablavi", "Le Patio" } }
				};
				// Each pass opens the settings, waiting for "Par nom" to know they are shown,
				// checks one sort option, reopens the category and refreshes, so the list is read
				// again in the new order.
				foreach (var o in orders) {
					Drawer (d, 13, "Par nom");
					d.Run ("check " + o.Key);
					Drawer (d, 3, "Restauration");
					d.Run ("tab 2", "refresh swipeRefreshLayout");
					Assert.Equal (o.Value, Titles (Settled (d)));
				}
			}
		}

		[Fact]
		public void SearchNeedsPrecisionThenListsMatchesOrSaysNone ()
		{
			// A category with no sub-categories, added before the phone starts so the search
			// screen offers it.
			server.Data.Categories.Add (new Category { Id = 7, Titre = "Artisanat" });
			using (var d = Home ()) {
				Drawer (d, 8, "searchText");
				d.Run ("tap btnOptions");
				d.Expect ("Tous les contenus");
				d.Expect ("Tous les quartiers");
				// An empty search is refused.
				d.Run ("tap btnSearch");
				d.Expect ("Ta recherche n'est pas assez précise");
				// A keyword with the category alone is refused; with a quartier it searches.
				d.Run ("back", "type searchText cuisine", "pick spinnerCategory \"Restauration\"", "tap btnSearch");
				d.Expect ("Ta recherche n'est pas assez précise");
				// A category without sub-categories leaves none of the one chosen before.
				d.Run ("back", "pick spinnerSubCategory \"Restaurants\"", "pick spinnerCategory \"Artisanat\"", "tap btnSearch");
				Assert.DoesNotContain ("#spinnerSubCategory", d.Expect ("Ta recherche n'est pas assez précise"));
				d.Run ("back", "pick spinnerCategory \"Restauration\"", "pick spinnerQuartier \"Bè\"", "tap btnSearch");
				// Only one restaurant matches in that quartier.
				Assert.Equal (new [] { "Chez Tante Ablavi" }, Titles (d.Expect ("Chez Tante Ablavi")));
				d.Run ("tap btnOptions", "pick spinnerQuartier \"Agoè\"", "tap btnSearch");
				d.Expect ("Aucun contenu ne correspond à ta recherche");
				d.Run ("tap btnOptions", "pick spinnerQuartier \"Nyékonakpoè\"", "tap btnSearch");
				d.Expect ("Le Patio");
				// A search result opens the same details screen as the lists do.
				d.Run ("item listPartners 0");
				Assert.Contains ("ContentDetails", d.Expect ("#detailsTitleText \"Le Patio\""));
			}
		}

		[Fact]
		public void PlaceDetailsShowAllAndTheMenuActs ()
		{
			// Points one photo of place 2 to a URL that the later steps expect not to load.
			server.Data.Places.First (p => p.Id == 2).Photos [0].Url = "http://www.api-server.example/photos/absente.jpg";
			using (var d = Home ()) {
				d.Run ("item listview 0");
				// The description marks that the details have loaded.
				var s = d.Expect ("Comme à la maison.");
				foreach (var line in new [] { "#detailsRubrique \"Cuisine togolaise\"", "#detailsNote [listec]", "#iconPrice [money_1]",
					"#detailsAdresse \"Bè - 12 rue du Marché de Bè - À côté de la pharmacie du marché\"", "#detailsDescription \"Cuisine togolaise familiale",
					"#phoneText \"(+228) 22 21 23 45 \"", "#siteText \"www.tante-ablavi.example\"",
					"#hours \"Lundi, Mardi, Mercredi, Jeudi, Vendredi, Samedi : 11h00 à 22h00 \nDimanche : 12h00 à 16h00 \n\"",
					"#detailsUserLogin \"afi\"" })
					Assert.Contains (line, s);
				Assert.Matches ("#openClose \"(OUVERT|FERMÉ)\"", s);
				// Counts the loaded images between the two galleries: three photos.
				Assert.Equal (3, Regex.Matches (s.Substring (s.IndexOf ("#galleryLayout"), s.IndexOf ("#galleryEventLayout") - s.IndexOf ("#galleryLayout")), "bitmap").Count);
				Assert.DoesNotContain ("#editMessage", s);
				// No tips banner, and the place is not yet a favourite.
				Assert.DoesNotContain ("#favoriLayout", s);

				d.Run ("tap menuButton", "menu \"Ajouter aux favoris\"");
				s = d.Run ("screen");
				Assert.Contains ("toast: \"L'établissement a été ajouté à vos favoris\"", s);
				Assert.Contains ("#favoriLayout", s);
				// Each action opens something outside the app, recorded on the screen as an
				// intent.
				d.Run ("tap menuButton", "menu \"Partager\"", "tap shareSms", "tap menuButton", "menu \"Partager\"", "tap shareMail",
					"tap menuButton", "menu \"Ajouter aux contacts\"", "tap menuButton", "menu \"Appeler\"", "tap phoneImage", "tap imageSite");
				s = d.Run ("screen");
				Assert.Contains ("type=vnd.android-dir/mms-sms sms_body=Cet établissement pourrait vous intéresser : \nChez Tante Ablavi (Cuisine togolaise)", s);
				Assert.Contains ("chooser \"Send mail...\": android.intent.action.SEND type=message/rfc822 SUBJECT=Etablissement - Chez Tante Ablavi - Cuisine togolaise", s);
				Assert.Contains ("android.intent.action.INSERT content://contacts/people name=Chez Tante Ablavi phone=+22822212345", s);
				// Two calls: one from the menu, one from the phone icon; both dial the number with
				// a 00 prefix.
				Assert.Equal (2, Regex.Matches (s, "android.intent.action.CALL tel:0022822212345").Count);
				Assert.Contains ("chooser \"Open with\": android.intent.action.VIEW http://www.tante-ablavi.example", s);
				d.Run ("tap menuButton", "menu \"Supprimer des favoris\"");
				s = d.Run ("screen");
				Assert.Contains ("toast: \"L'établissement a été retiré de vos favoris\"", s);
				Assert.DoesNotContain ("#favoriLayout", s);

				// Le Patio averages 4 stars (3.5); its latest review gives 3.
				d.Run ("back", "item listview 2");
				Assert.Contains ("#detailsNote [listeq]", d.Expect ("#detailsLNote [listetr]"));
				// Its second photo cannot be had: tapping its empty thumbnail opens nothing.
				d.Phone.Ui.Call (() => ((Android.Views.ViewGroup)d.Phone.Top.FindViewById (Resource.Id.galleryLayout)).GetChildAt (1).PerformClick ());
				s = d.Run ("screen");
				Assert.DoesNotContain ("CRASH", s);
				Assert.DoesNotContain ("#picture_full_size", s);
			}
		}

		[Fact]
		public void TipsBannerOnlyForAnIncompletePlaceUnlessTurnedOffAndViewsCountOnceADay ()
		{
			using (var d = Home ()) {
				Drawer (d, 2, "Salon Belle Tresse");
				d.Run ("item listview 1");
				var s = d.Expect ("Aucun évènement");
				// The place has no photo and no GPS position, so the banner invites the user to
				// earn points.
				Assert.Contains ("#editMessageText \"Tu peux gagner des points", s);
				Assert.Contains ("#noPhoto \"Aucune photo\"", s);
				Assert.Contains ("#imagePin [localisationGris]", s);
				// No GPS: the pin opens nothing.
				Assert.StartsWith ("ContentDetails", d.Run ("tap maplayout", "back", "item listview 1", "screen"));
				d.Run ("back");
				// Opening the details counts one view on the server, sent in the background.
				Eventually (() => server.Data.PlaceOf (6).Views == 1);
				// Backdating the stored view of place 6 by 25 hours lets the next opening count
				// again, since views count once a day.
				Utils.SaveSetting ("contentsViews", JsonConvert.SerializeObject (new Dictionary<int, DateTime> { { 6, DateTime.UtcNow.AddHours (-25) } }));
				Drawer (d, 13, "Par nom");
				// With tips turned off, the banner is gone even though the place is still
				// incomplete.
				d.Run ("check radioTipsNo");
				Drawer (d, 2, "Salon Belle Tresse");
				d.Run ("item listview 1");
				Assert.DoesNotContain ("#editMessage", d.Expect ("Aucun évènement"));
				Eventually (() => server.Data.PlaceOf (6).Views == 2);
				// Offline, the view that cannot be sent is not a crash.
				d.Run ("back", "offline", "item listview 0");
				// The message and a screen read one second later are checked together, so a late
				// failure is caught as well.
				Assert.DoesNotContain ("CRASH", d.Expect ("Problème de connexion internet") + d.Run ("wait 1000", "screen"));
			}
		}

		[Fact]
		public void MapPinOpensTheMapWithThePlaceMarker ()
		{
			using (var d = Home ()) {
				d.Run ("item listview 2");
				d.Expect ("#detailsTitleText \"Le Patio\"");
				d.Run ("tap maplayout");
				// The map is centred on the place and shows one marker with its title.
				Assert.Contains ("MapView #osm_map centre 6.1289,1.2071 markers: \"Le Patio\" 6.1289,1.2071", d.Expect ("OSMActivity"));
			}
		}

		[Fact]
		public void FavouritesAreFiledUnderTheirTopCategoryAndLeaveWhenRemoved ()
		{
			using (var d = Home ()) {
				// Featured rows 0 and 3 become favourites; the wait lets the details load before
				// the menu is used.
				foreach (var row in new [] { "0", "3" }) {
					d.Run ("item listview " + row, "wait 500", "tap menuButton", "menu \"Ajouter aux favoris\"", "back");
				}
				// Favourites are grouped under tabs named after top categories, with the first tab
				// selected.
				var s = Drawer (d, 11, "Zen Spa Lomé");
				Assert.Contains ("#tabs [Beauté & Bien-être] | Restauration", s);
				Assert.Contains ("ImageView #contentFavorite", s);
				d.Run ("tab 1");
				d.Expect ("Chez Tante Ablavi");
				d.Run ("item listview 0", "wait 500", "tap menuButton", "menu \"Supprimer des favoris\"", "back");
				s = d.Expect ("Favoris");
				// The line ends right after the bracket, so only one tab is left.
				Assert.Contains ("#tabs [Beauté & Bien-être]\n", s);
				Assert.Equal (new [] { "Zen Spa Lomé" }, Titles (s));
				d.Run ("item listview 0", "wait 500", "tap menuButton", "menu \"Supprimer des favoris\"", "back");
				s = d.Expect ("Favoris");
				// With no favourites left, no tabs are shown.
				Assert.DoesNotContain ("#tabs [", s);
				Assert.Empty (Titles (s));
			}
		}

		[Fact]
		public void RecentlyViewedListsOpenedPlacesOrSaysThereAreNone ()
		{
			using (var d = Home ()) {
				Drawer (d, 12, "Aucun établissement consulté récemment");
				Drawer (d, 0, "Le Patio");
				// The wait lets the details load, so the visit is recorded before going back.
				d.Run ("item listview 2", "wait 500", "back");
				var s = Drawer (d, 12, "Le Patio");
				Assert.DoesNotContain ("Aucun établissement consulté", s);
				Assert.Equal (new [] { "Le Patio" }, Titles (s));

				// At 11 places the one viewed longest ago leaves, even on the same day.
				var seen = new Dictionary<int, DateTime> { { 2, DateTime.Now } };
				foreach (var id in new [] { 3, 4, 5, 6, 8, 9, 11, 12 })
					seen [id] = DateTime.Now.AddTicks (-id);
				seen [10] = DateTime.Today;
				Utils.SaveSetting ("lastSeen", JsonConvert.SerializeObject (seen));
				Drawer (d, 0, "Chez Tante Ablavi");
				d.Run ("item listview 0");
				d.Expect ("#detailsTitleText \"Chez Tante Ablavi\"");
				d.Run ("back");
				var kept = JsonConvert.DeserializeObject<Dictionary<int, DateTime>> (Utils.GetSetting ("lastSeen")).Keys;
				// Place 10 is gone, and place 1 was added.
				Assert.Equal (new [] { 1, 2, 3, 4, 5, 6, 8, 9, 11, 12 }, kept.OrderBy (k => k));
				d.Run ("offline");
				// Offline, the recent list shows a connection error rather than crashing.
				Assert.DoesNotContain ("CRASH", Drawer (d, 12, "Problème de connexion internet"));
			}
		}

		[Fact]
		public void RowsShowTheDistanceFromTheDevice ()
		{
			using (var d = Home ()) {
				d.Run ("tab 1");
				// Without a location, the distance field is empty: the line ends right after its
				// id.
				Assert.Contains ("TextView #cont_distance\n", Row (d.Expect ("Zen Spa Lomé"), "Zen Spa Lomé"));
				// The refresh reads the list again, now with a position to measure from.
				d.Run ("location 6.1289 1.2071", "refresh swipeRefreshLayout");
				Assert.Contains ("TextView #cont_distance \"4 km\"", Row (d.Expect (" km\""), "Zen Spa Lomé"));
			}
		}
	}
}
