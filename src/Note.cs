/*
 * Holds one user rating of a place: a value, a comment, the creation date, an optional update date
 * and the author.
 */
using System;
using Newtonsoft.Json;

namespace MivaTec {
	public class Note {
		public int Valeur { get; set; }
		public string Commentaire { get; set; }
		public DateTime CreationDate { get; set; }
		public DateTime? UpdateDate { get; set; }
		public User User { get; set; }

		/// <summary>
		/// The JSON key comment fills Commentaire, because Newtonsoft matches the parameter names.
		/// </summary>
		[JsonConstructor]
		public Note(int valeur, string comment, DateTime creationDate, DateTime? updateDate, User user) {
			this.Valeur = valeur;
			this.Commentaire = comment;
			this.CreationDate = creationDate;
			this.UpdateDate = updateDate;
			this.User = user;
		}

		public Note() {
		}
	}
}
