/*
 * Drives the app on a simulated phone through its contribution screens and checks both what the
 * screen shows and what the shared API server recorded. The screens covered are reviews, the
 * new-place form, photos, the map location chooser and suggested updates. Each test starts from
 * Home, which can plant a saved user and credentials before launch. It then sends text commands
 * through Device.Run and waits on Device.Expect for screen text. After a submission, the test
 * reads server.Data to find the stored place, mark or proposal. Helpers open and fill the add
 * form, write JPEGs of a chosen size, and decode uploaded images back from the server's image
 * store.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using Xunit;

namespace MivaTec.Tests
{
	/// <summary>Contributions, online: reviews, a new place, photos, the location chooser, suggested updates.</summary>
	[Collection ("server")]
	public class ContributionTests
	{
		/// <summary>
		/// The collection's single API server; its Data is read after each submission to confirm
		/// what the app sent.
		/// </summary>
		readonly ApiServer.Server server;

		public ContributionTests (ServerFixture fixture)
		{
			server = fixture.Server;
			// xunit builds a new instance of this class for every test, so the reset runs before
			// each one. Places.Last, Proposals.Last and the Marks checks then see only what the
			// current test wrote.
			server.Reset ();
		}

		/// <summary>The app launched and on its home screen; signed in as kofi (user 1) unless told otherwise.</summary>
		static Device Home (bool signedIn = true)
		{
			var d = new Device ();
			// Signed-in state is planted as a saved user setting and stored credentials before
			// Launch, so the app starts logged in without going through the login form.
			if (signedIn) {
				Utils.SaveSetting ("user", "{\"id\":1,\"login\":\"kofi\",\"mail\":\"kofi.mensah@mail.example\"}");
				Utils.SaveCredentials (d.Phone.AppContext, "kofi", "tok-kofi-7f3a9c");
			}
			d.Phone.Launch ();
			// Waits up to 30 seconds for a place name from the home list, which shows that the
			// first load from the server has finished.
			d.Expect ("Chez Tante Ablavi", 30);
			return d;
		}

		static void OpenForm (Device d)
		{
			d.Run ("tap menuAddButton");
			// Both spinners showing their placeholder text prove the form itself opened, not a
			// sign-in or pending-content message.
			d.Expect ("#spinner_categorie \"catégorie\"");
			d.Expect ("#spinner_quartier \"quartier\"");
		}

		static void FillForm (Device d, string name)
		{
			// Fills every field the form requires. The category picks go top-down because each
			// spinner's choices follow the one above it. The phone number, photo and location are
			// left to the caller.
			d.Run ("type add_nom \"" + name + "\"", "pick spinner_categorie \"Restauration\"", "pick spinner_souscategorie \"Restaurants\"",
				"pick spinner_add_souscategorie2 \"Cuisine togolaise\"", "pick price_add_spinner \"Pas cher\"", "pick spinner_quartier \"Tokoin\"",
				"type add_adresse \"Rue 12, Tokoin\"");
		}

		/// <summary>"Salon Belle Tresse" (place 6: an address, no phone, site, GPS nor photo), from the latest places.</summary>
		static void OpenSalon (Device d)
		{
			// Tab 1 lists the latest places; the test waits for the name before tapping so the tap
			// lands on a loaded row.
			d.Run ("tab 1");
			d.Expect ("Salon Belle Tresse");
			d.Run ("tap \"Salon Belle Tresse\"");
			d.Expect ("Aucun avis");
		}

		/// <summary>A plain JPEG of that size in the phone's data folder.</summary>
		static string Photo (Device d, int width, int height)
		{
			// The file name carries the size, so a gallery pick shows as photo_800x600.jpg. The
			// orientation checks depend only on width against height.
			string path = Path.Combine (d.Phone.DataDir, "photo_" + width + "x" + height + ".jpg");
			using (var bitmap = new SKBitmap (width, height)) {
				// The bitmap is filled with one colour so it has defined pixels before being
				// encoded as a JPEG at quality 90.
				bitmap.Erase (SKColors.Orange);
				using (var jpeg = bitmap.Encode (SKEncodedImageFormat.Jpeg, 90))
					File.WriteAllBytes (path, jpeg.ToArray ());
			}
			return path;
		}

		/// <summary>The uploaded photo behind the image URL the server stored.</summary>
		SKBitmap Uploaded (string url)
		{
			Assert.StartsWith ("http://www.api-server.example/images/", url);
			// The server keys images by file name, so the key is the text after the URL's last
			// slash: a URL ending in /abc.jpg gives abc.jpg. The prefix check fails first if the
			// app stored an image elsewhere.
			return SKBitmap.Decode (server.Data.Images [url.Substring (url.LastIndexOf ('/') + 1)]);
		}

		static void Alert (Device d, string message)
		{
			// Expect returns the screen once the message appears. Matching the message in quotes
			// requires it as a whole text value, not part of a longer one. Back then closes the
			// alert.
			Assert.Contains ("\"" + message + "\"", d.Expect (message));
			d.Run ("back");
		}

		[Fact]
		public void ReviewsPageOnScrollAndANewOneIsSentOnceSignedIn ()
		{
			using (var d = Home (signedIn: false)) {
				d.Run ("tap menuButton", "tap \"Restauration\"");
				d.Expect ("Maquis Le Zénith");
				d.Run ("tap \"Maquis Le Zénith\"");
				d.Expect ("Voir les autres avis");
				d.Run ("tap \"Voir les autres avis\"");
				var first = d.Expect ("esinam");
				// Reviews are listed newest first, so the newer reviewer's login must come before
				// the older one in the screen dump.
				Assert.True (first.IndexOf ("esinam") < first.IndexOf ("koffi"), "newest first");
				// 21 reviews: a page of 20, then the last one comes below them
				d.Run ("scroll listViewMarks", "scroll listViewMarks");
				// Row 20 is the 21st review and exists only after the second page loaded. Carriage
				// returns are stripped so the match against a newline does not depend on the line
				// endings.
				Assert.Contains ("row 20:\n        TextView #tv_login \"yawo\"", d.Run ("screen").Replace ("\r", ""));

				d.Run ("back", "tap \"Ecrire un avis\"", "type addMarkRating 4", "type addMarkUserComment \"Ambiance du tonnerre\"", "tap \"Envoyer\"");
				// Sending while signed out opens FirstActivity with a login prompt, and no mark
				// for place 27 by user 1 may reach the server.
				d.Expect ("Tu dois être connecté pour noter");
				Assert.StartsWith ("FirstActivity", d.Run ("screen"));
				Assert.DoesNotContain (server.Data.Marks, m => m.ContentId == 27 && m.UserId == 1);
				// After signing in there, the review form still holds the rating and comment, so
				// one more tap on Envoyer sends them without retyping.
				d.Run ("type login kofi", "type mdp Akwaba2026", "tap connect");
				d.Expect ("Tu es connecté");
				d.Run ("tap \"Envoyer\"");
				d.Expect ("Ton avis a bien été ajouté");
				// Single fails if the review was stored twice or not at all.
				var mark = server.Data.Marks.Single (m => m.ContentId == 27 && m.UserId == 1);
				Assert.Equal ((4, "Ambiance du tonnerre"), (mark.Valeur, mark.Comment));

				// The new review then shows on the details screen under the signed-in user's
				// login.
				Assert.Contains ("#detailsAvis \"Ambiance du tonnerre\"", d.Expect ("#detailsUserLogin \"kofi\""));
			}
		}

		[Fact]
		public void NewPlaceIsSentThenTheFormStaysHidden ()
		{
			using (var d = Home ()) {
				OpenForm (d);
				FillForm (d, "Chez Mama Afi");
				d.Run ("type add_tel 90112244", "tap button_add_unknown");
				var result = d.Expect ("Bravo, ta demande d'ajout a bien été envoyée");
				// On success the result screen offers the owner button and hides the form part.
				Assert.Contains ("#owner_add_button \"Voir les offres\"", result);
				Assert.DoesNotContain ("#add_part", result);
				var place = server.Data.Places.Last ();
				// The stored place must hold the form's values as the server recorded them: author
				// 1 and an approval flag of 0.
				Assert.Equal (("Chez Mama Afi", 211, 1, 2, "Rue 12, Tokoin", "90112244", 1, 0), (place.Titre, place.RubriqueId, place.Prix, place.QuartierId, place.Adresse, place.Telephone, place.AuthorId, place.Approuved));
				Assert.Null (place.PhotoPrincipale);

				// A second attempt while the first place is still pending shows the pending
				// message instead of the form.
				d.Run ("back", "tap menuAddButton");
				Assert.DoesNotContain ("#add_part", d.Expect ("Tu as déjà un contenu en attente de validation"));
			}
		}

		[Fact]
		public void FormChecksEachFieldAndSpinnersFollowTheCategory ()
		{
			// A top category with no sub-categories is added before launch, for the check further
			// down.
			server.Data.Categories.Add (new ApiServer.Category { Id = 7, Titre = "Artisanat" });
			using (var d = Home ()) {
				OpenForm (d);
				int places = server.Data.Places.Count;
				// Send taps submit and returns the screen, so each assert sees the error the form
				// raised for its first invalid field.
				string Send () { d.Run ("tap button_add_unknown"); return d.Run ("screen"); }
				Assert.Contains ("Le nom de l'établissement est obligatoire !", Send ());
				d.Run ("type add_nom \"Bar Akwaba\"", "pick spinner_categorie \"Restauration\"");
				// A top category that has sub-categories is not enough on its own: the form still
				// asks for a category.
				Assert.Contains ("Tu dois choisir une catégorie !", Send ());
				// a sub-category with sub-categories of its own needs one of them
				d.Run ("pick spinner_souscategorie \"Restaurants\"");
				var screen = Send ();
				Assert.Contains ("#spinner_add_souscategorie2 \"sous-catégorie\"", screen);
				Assert.Contains ("Tu dois choisir une catégorie !", screen);
				// Picking all three levels of another category and then returning to Restauration
				// must drop the second-level spinner, so no stale choice carries over.
				d.Run ("pick spinner_categorie \"Beauté\"", "pick spinner_souscategorie \"Coiffure\"", "pick spinner_add_souscategorie2 \"Barbier\"",
					"pick spinner_categorie \"Restauration\"");
				Assert.DoesNotContain ("#spinner_add_souscategorie2", d.Run ("screen"));
				// a leaf sub-category is the category
				d.Run ("pick spinner_souscategorie \"Maquis & Bars\"");
				screen = Send ();
				Assert.DoesNotContain ("#spinner_add_souscategorie2", screen);
				Assert.Contains ("Le prix est obligatoire !", screen);
				// a top category without sub-categories keeps none of the one chosen before
				d.Run ("pick spinner_categorie \"Artisanat\"");
				Assert.Contains ("Tu dois choisir une catégorie !", Send ());
				d.Run ("pick spinner_categorie \"Restauration\"", "pick spinner_souscategorie \"Maquis & Bars\"");
				d.Run ("pick price_add_spinner \"Prix moyen\"");
				Assert.Contains ("Le quartier est obligatoire !", Send ());
				d.Run ("pick spinner_quartier \"Bè\"");
				Assert.Contains ("Tu dois indiquer une adresse ou donner des indications géographiques !", Send ());
				d.Run ("type add_indications \"Derrière le stade\"");
				// Seven digits, an international prefix and spaced digits are each rejected; the
				// other test sends eight plain digits and succeeds.
				foreach (var tel in new [] { "9011223", "+22890112233", "90 11 22 33" }) {
					d.Run ("type add_tel \"" + tel + "\"");
					Assert.Contains ("Le numéro de téléphone n'est pas au bon format !", Send ());
				}
				// None of the refused sends reached the server.
				Assert.Equal (places, server.Data.Places.Count);
				// no phone is fine, and indications stand for the address
				d.Run ("type add_tel \"\"", "tap button_add_unknown");
				d.Expect ("Bravo, ta demande d'ajout a bien été envoyée");
				var place = server.Data.Places.Last ();
				// The address is stored empty because indications were given in its place.
				Assert.Equal (("Bar Akwaba", 22, 2, 1, "Derrière le stade", ""), (place.Titre, place.RubriqueId, place.Prix, place.QuartierId, place.Indications, place.Adresse));
			}
		}

		[Fact]
		public void GalleryPhotoIsSentAsTheFile ()
		{
			using (var d = Home ()) {
				OpenForm (d);
				d.Run ("tap photo_add_add");
				d.Expect ("Choisir dans la galerie");
				// The gallery answer hands the app a file path, and the form then shows that
				// file's own name.
				d.Run ("tap \"Choisir dans la galerie\"", "answer gallery " + Photo (d, 800, 600));
				var screen = d.Run ("screen");
				Assert.Contains ("#photo_add_text \"photo_800x600.jpg\"", screen);
				Assert.Contains ("#photo_add_delete", screen);
				FillForm (d, "Studio Photo Lumière");
				d.Run ("tap button_add_unknown");
				d.Expect ("Bravo, ta demande d'ajout a bien été envoyée");
				var photo = Uploaded (server.Data.Places.Last ().PhotoPrincipale);
				// The uploaded image decodes at the chosen 800 by 600 size.
				Assert.Equal ((800, 600), (photo.Width, photo.Height));
			}
		}

		[Fact]
		public void OnlyLandscapePhotosAreKept ()
		{
			using (var d = Home ()) {
				OpenForm (d);
				// Take picks camera or gallery from the dialog label and answers the matching
				// picker with the file.
				void Take (string how, string file) { d.Run ("tap photo_add_add", "tap \"" + how + "\"", "answer " + (how == "Prendre une photo" ? "camera " : "gallery ") + file); }
				// A portrait photo, 600 wide and 800 high, is refused with an alert, and the
				// placeholder text stays.
				Take ("Prendre une photo", Photo (d, 600, 800));
				Alert (d, "Une photo en format paysage c'est mieux");
				Assert.Contains ("#photo_add_text \"photo principale\"", d.Run ("screen"));
				Take ("Prendre une photo", Photo (d, 800, 600));
				var screen = d.Run ("screen");
				// A camera photo is kept under a new name: photo_ followed by 36 hex digits and
				// dashes, the length of a GUID string, not the source file name.
				Assert.Matches ("#photo_add_text \"photo_[0-9a-f-]{36}\\.jpg\"", screen);
				Assert.Contains ("#photo_image [bitmap", screen);
				// Deleting restores the placeholder and removes the preview image.
				d.Run ("tap photo_add_delete");
				screen = d.Run ("screen");
				Assert.Contains ("#photo_add_text \"photo principale\"", screen);
				Assert.DoesNotContain ("#photo_image", screen);
				Take ("Choisir dans la galerie", Photo (d, 600, 800));
				Alert (d, "Une photo en format paysage c'est mieux");
				// A refused gallery photo leaves no photo set, so no delete button is shown.
				Assert.DoesNotContain ("#photo_add_delete", d.Run ("screen"));
			}
		}

		[Fact]
		public void ChosenLocationIsSent ()
		{
			using (var d = Home ()) {
				OpenForm (d);
				d.Run ("tap button_gps");
				// With no location chosen yet, the chooser opens centred on a fixed point.
				Assert.Contains ("MapView #map centre 6.1391,1.2205", d.Expect ("OSMLocationChooser"));
				// Saving without tapping the map is refused with a message.
				d.Run ("back", "tap osm_activity_save_location");
				d.Expect ("Tu n'as pas indiqué de localisation");
				// A map tap sets the location, and reopening the chooser then centres on it.
				d.Run ("maptap 6.1701 1.2155", "tap osm_activity_save_location");
				d.Expect ("#add_gps (localisation enregistrée)");
				d.Run ("tap button_gps");
				Assert.Contains ("centre 6.1701,1.2155", d.Expect ("OSMLocationChooser"));
				d.Run ("back", "back");
				FillForm (d, "Maquis du Rail");
				d.Run ("tap button_add_unknown");
				d.Expect ("Bravo, ta demande d'ajout a bien été envoyée");
				// The server receives latitude and longitude as one comma-separated string, in the
				// order of the map tap.
				Assert.Equal ("6.1701,1.2155", server.Data.Places.Last ().Gps);
			}
		}

		[Fact]
		public void SuggestedUpdateIsSentThenThePlaceWaits ()
		{
			using (var d = Home ()) {
				OpenSalon (d);
				d.Run ("tap menuButton", "menu \"Suggérer une modif\"");
				var screen = d.Expect ("UpdateContentActivity");
				// The update screen preselects Adresse and shows the place's current address as
				// the old value.
				Assert.Contains ("#spinnerUpdate \"Adresse\"", screen);
				Assert.Contains ("#editUpdateOld \"Près du carrefour d'Adidogomé\"", screen);
				// Pick throws when the option is absent, and the message lists the available
				// options after a colon. Here the update spinner offers only Adresse, the one
				// field place 6 has filled.
				var filled = Assert.Throws<ArgumentException> (() => d.Run ("pick spinnerUpdate \"Photo\""));
				Assert.EndsWith ("\"Photo\": Adresse", filled.Message);
				d.Run ("check checkAdd");
				// The add spinner lists only fields the place lacks, so Adresse is missing from
				// it.
				var missing = Assert.Throws<ArgumentException> (() => d.Run ("pick spinnerAdd \"Adresse\""));
				Assert.EndsWith (": Indications géographiques | Coordonnées géographiques | Photo Principale | Photo | Site Web | Téléphone", missing.Message);

				d.Run ("check checkUpdate", "type editUpdate \"Carrefour d'Adidogomé, 2e rue\"", "tap updateButton");
				d.Expect ("Bravo, ta demande de mise à jour a bien été envoyée");
				var p = server.Data.Proposals.Last ();
				// The proposal holds user 1, place 6, the field key in upper case, and the new
				// text.
				Assert.Equal ((1, 6, "ADRESSE", "Carrefour d'Adidogomé, 2e rue"), (p.UserId, p.ContentId, p.Field, p.NewValue));

				d.Run ("back", "tap menuButton", "menu \"Suggérer une modif\"");
				// A second suggestion while one is pending shows the pending message in place of
				// the update part.
				Assert.DoesNotContain ("#updatePart", d.Expect ("Tu as déjà une mise à jour en attente de validation"));
			}
		}

		[Fact]
		public void UpdateChecksThenAPhotoFromTheAddPhotoRow ()
		{
			using (var d = Home ()) {
				OpenSalon (d);
				d.Run ("tap \"Ajouter une photo\"");
				d.Expect ("UpdateContentActivity");
				// Each tap runs the check that fits what is selected at that moment, so each alert
				// names a different missing value.
				d.Run ("tap updateButton");
				Alert (d, "Tu dois cocher l'une des deux options");
				d.Run ("check checkAdd", "tap updateButton");
				Alert (d, "Tu n'a pas sélectionné de photo pour l'ajout");
				d.Run ("pick spinnerAdd \"Coordonnées géographiques\"", "tap updateButton");
				Alert (d, "Tu n'a pas localisé l'établissement sur la carte");
				d.Run ("pick spinnerAdd \"Site Web\"", "tap updateButton");
				Alert (d, "Tu n'a pas rempli de valeur pour l'ajout");
				d.Run ("check checkUpdate", "tap updateButton");
				Alert (d, "Tu n'a pas rempli de nouvelle valeur pour la modification");
				// None of these refused sends created a proposal for user 1.
				Assert.DoesNotContain (server.Data.Proposals, x => x.UserId == 1);

				// With checkAdd and Photo selected, photoButton leads to the camera, which is
				// answered with a landscape file.
				d.Run ("check checkAdd", "pick spinnerAdd \"Photo\"", "tap photoButton", "tap \"Prendre une photo\"", "answer camera " + Photo (d, 800, 600));
				Assert.Matches ("#editAddPhoto \"photo_[0-9a-f-]{36}\\.jpg\"", d.Run ("screen"));
				d.Run ("tap updateButton");
				d.Expect ("Bravo, ta demande de mise à jour a bien été envoyée");
				var p = server.Data.Proposals.Last ();
				// A photo added this way is stored as a secondary photo, and the uploaded file
				// keeps its landscape shape.
				Assert.Equal ((1, 6, "PHOTO_SECONDAIRE"), (p.UserId, p.ContentId, p.Field));
				var photo = Uploaded (p.NewValue);
				Assert.True (photo.Width > photo.Height);
			}
		}

		[Fact]
		public void SignedOutContributionsAskToSignIn ()
		{
			using (var d = Home (signedIn: false)) {
				d.Run ("tap menuAddButton");
				// Signed out, the add button leads to FirstActivity; going back shows the add
				// screen with the sign-in message in place of the form.
				Assert.StartsWith ("FirstActivity", d.Expect ("Tu dois être connecté pour proposer un établissement"));
				d.Run ("back");
				Assert.Contains ("#add_result_text \"Tu dois être connecté pour proposer un établissement\"", d.Expect ("Ajout Contenu"));
				d.Run ("back");
				OpenSalon (d);
				d.Run ("tap menuButton", "menu \"Suggérer une modif\"");
				// Suggesting an update while signed out likewise asks for sign-in first.
				Assert.StartsWith ("FirstActivity", d.Expect ("Tu dois être connecté pour pouvoir proposer une mise à jour"));
			}
		}
	}
}
