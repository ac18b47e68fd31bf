/*
 * Holds a user account as exchanged in JSON: login, mail, password, token, points, the creation
 * date and any place or update waiting for validation. Integer flags from the server are exposed
 * as booleans that are true only for the value 1 and are kept out of serialized JSON. Newtonsoft
 * uses the long constructor, and the short one builds a user from only a login and id.
 */
using System;
using Newtonsoft.Json;

namespace MivaTec {
	public class User {
		public int Id { get; set; }

		public string Login { get; set; }
		public string Mail { get; set; }
		public string Password { get; set; }
		public string Token { get; set; }

		public int IsWaitingContentValidationInt { get; set; }
		public int IsWaitingContentUpdateValidationInt { get; set; }
		public int IsFacebookInt { get; set; }
		public long Points { get; set; }

		public DateTime CreationDate { get; set; } 

		public Contenu PendingContent { get; set; }
		public PendingUpdate PendingUpdate { get; set; }

		[JsonIgnore]
		public bool IsWaitingContentValidation {
			get {
				return this.IsWaitingContentValidationInt == 1;
			}
		}

		[JsonIgnore]
		public bool IsWaitingContentUpdateValidation {
			get {
				return this.IsWaitingContentUpdateValidationInt == 1;
			}
		}

		[JsonIgnore]
		public bool IsFacebook {
			get {
				return this.IsFacebookInt == 1;
			}
		}

		[JsonConstructor]
		public User(int id, string login, string mail, string pwd, string token, DateTime creationDate, int isWaitingContentValid, int isWaitingContentUpdateValid, int isFacebook, Contenu pendingContent, PendingUpdate pendingUpdate, long points) {
			this.Id = id;
			this.Login = login;
			this.Password = pwd;
			this.Token = token;
			this.Mail = mail;
			this.Points = points;

			this.CreationDate = creationDate;

			this.IsWaitingContentValidationInt = isWaitingContentValid;
			this.IsWaitingContentUpdateValidationInt = isWaitingContentUpdateValid;
			this.IsFacebookInt = isFacebook;
			this.PendingContent = pendingContent;
			this.PendingUpdate = pendingUpdate;
		}

		/// <summary>
		/// Leaves every other field at its default, so IsFacebook and both validation flags read as
		/// false.
		/// </summary>
		public User(string login, int id) {
			this.Login = login;
			this.Id = id;
		}
	}
}
