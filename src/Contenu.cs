/*
 * Models one listed place as read from and written to JSON: location text and coordinates, contact
 * details, district, category, price tier, ratings, photos, opening hours and events. Integer
 * codes from the server become display values through read-only properties marked JsonIgnore, so
 * those derived values never go back into serialized JSON. IsOpen compares the hour list with the
 * current UTC time, Distance formats the stored distance, and Price maps the tier code to a label
 * and drawable. Newtonsoft uses one constructor to deserialize; another builds a new place from
 * user-entered fields and an author.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Android.Gms.Maps.Model;

namespace MivaTec {
	public class Contenu {
		public int Id { get; set; }
		public string Titre { get; set; }

		public string Adresse { get; set; }
		public string Gps { get; set; }
		public string Indications { get; set; }
		public string Description { get; set; }

		public string Telephone { get; set; }
		public string SiteWeb { get; set; }
		
		public Quartier Quartier { get; set; }

		public int Approuved { get; set; }
		public DateTime CreationDate { get; set; }

		public string PhotoPrincipale { get; set; }
		public List<Photo> Photos { get; set; }
		public User Auteur { get; set; }
		public List<Note> Notes { get; set; }
		public int NoteMoyenne { get; set; }
		public int NbAvis { get; set; }
		public int Prix { get; set; }
		/// <summary>
		/// Only the value 1 makes IsCategoryFirst or IsAllFirst true; any other value reads as
		/// false.
		/// </summary>
		public int IsCategoryFirstInt { get; set; }
		public int IsAllFirstInt { get; set; }

		public Rubrique Rubrique { get; set; }
		/// <summary>
		/// Distance treats 0 and 999999999999 here as having no distance to show.
		/// </summary>
		public long DistanceMeters { get; set; }

		public List<Horaire> Horaires { get; set; }
		public List<Event> Events { get; set; }

		[JsonIgnore]
		public bool? IsOpen {
			// Returns null rather than false when there is no hour list or it is empty, so callers
			// can tell "unknown" from "closed".
			get {
				if (Horaires == null || (Horaires != null && !Horaires.Any())) {
					return null;
				}
				var now = DateTime.Now;
				var nowTime = now.ToUniversalTime().TimeOfDay;
				// Lomé's hours are in UTC, so the day is UTC's too.
				var nowDay = now.ToUniversalTime().DayOfWeek;
				// An entry matches when Start is at or before the UTC time of day, End is strictly
				// after it, and Days contains the English day name; for example, an entry of 08:00
				// to 18:00 with "Monday" matches at 12:00 UTC on Monday but not at 18:00. An entry
				// whose End is not after its Start matches no time.
				var quantityInTime = (from p in Horaires
									  where p.Start <= nowTime &&
									  p.End > nowTime &&
									  p.Days.Contains(nowDay.ToString())
									  select p).Count();
				if (quantityInTime > 0) {
					return true;
				}
				return false;
			}
		}

		[JsonIgnore]
		public string Distance {
			get {
				// Both values give an empty string, so the label can simply be left blank.
				if (DistanceMeters == 0 || DistanceMeters == 999999999999) {
					return string.Empty;
				}
				if (DistanceMeters < 1) {
					return (DistanceMeters * 1000) + " m";
				} else if (DistanceMeters >= 1) {
					// Any value of 1 or more is printed as a whole number followed by " km"; 5
					// gives "5 km".
					return DistanceMeters + " km";
				}
				return string.Empty;
			}
		}

		[JsonIgnore]
		public Price Price {
			// Codes 1, 2 and 3 map to their tiers; any other code, such as 0, falls back to the
			// first tier, "Pas Cher".
			get {
				if (Prix == 1) {
					return new Price(1, "Pas Cher", Resource.Drawable.money_1);
				} else if (Prix == 2) {
					return new Price(2, "Moyen", Resource.Drawable.money_2);
				} else if (Prix == 3) {
					return new Price(3, "Cher", Resource.Drawable.money_3);
				}
				return new Price(1, "Pas Cher", Resource.Drawable.money_1);
			}
		}

		[JsonIgnore]
		public bool IsCategoryFirst {
			get {
				if (IsCategoryFirstInt == 1) {
					return true;
				}
				return false;
			}
		}

		[JsonIgnore]
		public bool IsAllFirst {
			get {
				if (IsAllFirstInt == 1) {
					return true;
				}
				return false;
			}
		}

		[JsonIgnore]
		public bool IsContentComplete {
			get {
				// Needs an address or directions, plus coordinates, a main photo and a phone
				// number; Description and SiteWeb are not checked.
				if ((!string.IsNullOrEmpty(Adresse) || !string.IsNullOrEmpty(Indications)) &&
					!string.IsNullOrEmpty(Gps) &&
					!string.IsNullOrEmpty(PhotoPrincipale) && !string.IsNullOrEmpty(Telephone)) {
					return true;
				}
				return false;
			}
		}


		/// <summary>
		/// Newtonsoft matches these parameters to JSON keys by name, so the keys note, avis and
		/// creation fill NoteMoyenne, NbAvis and CreationDate.
		/// </summary>
		[JsonConstructor]
		public Contenu(List<Horaire> horaires, int id, string titre, string adresse, string photoPrincipale, string gps, string indications, string description, string telephone, string siteWeb, int approuved, int note, int avis, DateTime creation,
							 Quartier quartier, int prix, Rubrique rubrique, long distanceMeters) {
			this.Id = id;
			this.Titre = titre;
			this.Adresse = adresse;
			this.Gps = gps;
			this.Indications = indications;
			this.Description = description;
			this.Telephone = telephone;
			this.SiteWeb = siteWeb;
			this.Approuved = approuved;
			this.NoteMoyenne = note;
			this.CreationDate = creation;
			this.NbAvis = avis;
			this.Quartier = quartier;
			this.Prix = prix;

			this.Rubrique = rubrique;
			this.DistanceMeters = distanceMeters;

			this.PhotoPrincipale = photoPrincipale;

			this.Horaires = horaires;
		}

		public Contenu() {
		}

		/// <summary>
		/// Leaves Id, Gps, photos and ratings unset, and reads only price.Id, so a null price
		/// throws before Auteur is assigned.
		/// </summary>
		public Contenu(string contentName, string contentAddress, string contentIndications, string tel, string site, Rubrique rubrique, Quartier quartier, Price price, User user) {
			this.Titre = contentName;
			this.Quartier = quartier;
			this.Adresse = contentAddress;
			this.Indications = contentIndications;
			this.SiteWeb = site;
			this.Telephone = tel;
			this.Rubrique = rubrique;
			this.Prix = price.Id;
			this.Auteur = user;
		}

	}
}
