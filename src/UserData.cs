using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace MivaTec
{
	/// <summary>
	/// Class regroupant les methodes d'accès à certaines informations utile 
	/// lié à l'utilisateur.
	/// </summary>
	public static class UserData
	{

		/// <summary>
		/// Methode retournant les informations sur la dernier version
		/// de l'apk.
		/// </summary>
		/// <returns>The app version infos.</returns>
		public async static Task<string> GetAppVersionInfos ()
		{ 
			// Each call builds a new HttpClient and does not dispose it; every request in this
			// class follows the same pattern.
			var client = new HttpClient ();
			var values = new List<KeyValuePair<string,string>> { 
				new KeyValuePair<string, string> (AppParams.PostCommandType.COMMAND, AppParams.PostKeys.GET_APP_VERSION_INFOS)
			};
			// Every command posts form-encoded fields to the one endpoint API_URL + API_FILE, and
			// the "cmd" field selects the server action.
			var response = await client.PostAsync (AppParams.API_URL + AppParams.API_FILE, new FormUrlEncodedContent (values));

			// Any non-2xx status throws HttpRequestException here, so callers must catch it; the
			// body is never read on failure.
			response.EnsureSuccessStatusCode ();

			string content = await response.Content.ReadAsStringAsync();

			// The raw response body is returned unparsed; the caller decodes it.
			return content;
		}

		/// <summary>
		/// Methode utilisée lors de l'enregistrement dans GCM d'un device
		/// Cela permet d'enregistrer en BDD l'id d'enregistrement ainsi que l'id du device
		/// </summary>
		/// <returns><c>true</c>, if registration infos was saveded, <c>false</c> otherwise.</returns>
		/// <param name="device">Device.</param>
		/// <param name="registration">Registration.</param>
		public async static Task<bool> SaveRegistrationInfos(string device, string registration) 
		{
			var client = new HttpClient ();
			var values = new List<KeyValuePair<string,string>> {
				new KeyValuePair<string, string> (AppParams.PostCommandType.COMMAND, AppParams.PostKeys.REGISTER),
				new KeyValuePair<string, string> (AppParams.PostCommandType.REGISTRATION_ID, registration),
				new KeyValuePair<string, string> (AppParams.PostCommandType.DEVICE_ID, device),
			};

			var response = await client.PostAsync (AppParams.API_URL + AppParams.API_FILE, new FormUrlEncodedContent (values));

			// The method never returns false: success gives true and failure throws, so a caller
			// testing for false never sees it.
			response.EnsureSuccessStatusCode ();

			return true;
		}

		/// <summary>
		/// Methode permettant l'insertion d'un utilisateur dans laBDD.
		/// </summary>
		/// <returns>La réponse du serveur.</returns>
		/// <param name="login">Login.</param>
		/// <param name="password">Password.</param>
		/// <param name="mail">Mail.</param>
		/// <param name="isFacebookRegistration">Si l'inscription c'est déroulé via Facebook</param>
		/// <param name="device">Device.</param>
		public async static Task<string> InsertUser (string login, string password, string mail, bool isFacebookRegistration, string device)
		{
			var client = new HttpClient ();
			var values = new List<KeyValuePair<string,string>> {
				new KeyValuePair<string, string> (AppParams.PostCommandType.COMMAND, AppParams.PostKeys.ADD_USER),
				new KeyValuePair<string, string> (AppParams.PostCommandType.LOGIN, login),
				new KeyValuePair<string, string> (AppParams.PostCommandType.MAIL, mail),
				new KeyValuePair<string, string> (AppParams.PostCommandType.PASSWORD, password),
				new KeyValuePair<string, string> (AppParams.PostCommandType.DEVICE_ID, device),
				new KeyValuePair<string, string> (AppParams.PostCommandType.IS_FACEBOOK, isFacebookRegistration.ToString()),
			};
			var response = await client.PostAsync (AppParams.API_URL + AppParams.API_FILE, new FormUrlEncodedContent (values));

			response.EnsureSuccessStatusCode ();

			string content = await response.Content.ReadAsStringAsync();

			return content;
		}


		/// <summary>
		/// Vérification de l'existence d'un utilisateur.
		/// </summary>
		/// <returns>The content.</returns>
		/// <param name="mail">Mail.</param>
		public async static Task<string> CheckUser (string mail) {
			var client = new HttpClient ();
			var values = new List<KeyValuePair<string,string>> {
				new KeyValuePair<string, string> (AppParams.PostCommandType.COMMAND, AppParams.PostKeys.CHECK_USER),
				new KeyValuePair<string, string> (AppParams.PostCommandType.MAIL, mail),
			};
			var response = await client.PostAsync (AppParams.API_URL + AppParams.API_FILE, new FormUrlEncodedContent (values));

			response.EnsureSuccessStatusCode ();

			string content = await response.Content.ReadAsStringAsync();

			return content;
		}

		/// <summary>
		/// Permet d'obtenir le nombre d'événement et commerces liés à un utilisateur
		/// </summary>
		/// <returns>The user stats.</returns>
		/// <param name="userId">User identifier.</param>
		public async static Task<string> GetUserStats (int userId) {
			var client = new HttpClient ();
			var values = new List<KeyValuePair<string,string>> {
				new KeyValuePair<string, string> (AppParams.PostCommandType.COMMAND, AppParams.PostKeys.GET_USER_STATS),
				new KeyValuePair<string, string> (AppParams.PostCommandType.USER_ID, userId.ToString()),
			};
			var response = await client.PostAsync (AppParams.API_URL + AppParams.API_FILE, new FormUrlEncodedContent (values));

			response.EnsureSuccessStatusCode ();

			string content = await response.Content.ReadAsStringAsync();

			return content;
		}

		/// <summary>
		/// Gets the user notifications.
		/// </summary>
		/// <returns>The user notifications.</returns>
		/// <param name="userId">User identifier.</param>
		/// <param name="offset">Offset.</param>
		public async static Task<string> GetUserNotifications (int userId, int offset) {
			var client = new HttpClient ();
			// The offset field carries a "start,count" pair rather than a bare offset, e.g. offset
			// 20 with TAILLE_LISTE 10 sends "20,10". TAILLE_LISTE is a settable static, so it must
			// be set before paging; left at 0 the request asks for zero rows.
			var limit = offset + "," + AppParams.TAILLE_LISTE;
			var values = new List<KeyValuePair<string,string>> {
				new KeyValuePair<string, string> (AppParams.PostCommandType.COMMAND, AppParams.PostKeys.GET_USER_NOTIFICATIONS),
				new KeyValuePair<string, string> (AppParams.PostCommandType.OFFSET, limit),
				new KeyValuePair<string, string> (AppParams.PostCommandType.USER_ID, userId.ToString()),
			};
			var response = await client.PostAsync (AppParams.API_URL + AppParams.API_FILE, new FormUrlEncodedContent (values));

			response.EnsureSuccessStatusCode ();

			string content = await response.Content.ReadAsStringAsync();

			return content;
		}


		/// <summary>
		/// Methode retournant les information d'un utilisateur à partir d'un id Facebook.
		/// </summary>
		/// <returns>The user.</returns>
		/// <param name="login">Login.</param>
		public async static Task<string> GetFacebookUser (string login) {
			var client = new HttpClient ();
			var values = new List<KeyValuePair<string,string>> { 
				new KeyValuePair<string, string> (AppParams.PostCommandType.COMMAND, AppParams.PostKeys.GET_USER_WITH_FB),
				new KeyValuePair<string, string> (AppParams.PostCommandType.LOGIN, login),
			};
			var response = await client.PostAsync (AppParams.API_URL + AppParams.API_FILE, new FormUrlEncodedContent (values));

			response.EnsureSuccessStatusCode ();

			string content = await response.Content.ReadAsStringAsync();

			return content;
		}

		/// <summary>
		/// Methode retournant les information d'un utilisateur à partir de son login et son mot de passe.
		/// </summary>
		/// <returns>The user.</returns>
		/// <param name="login">Login.</param>
		/// <param name="mdp">Mdp.</param>
		public async static Task<string> GetUser (string login, string mdp) {
			var client = new HttpClient ();
			var values = new List<KeyValuePair<string,string>> { 
				new KeyValuePair<string, string> (AppParams.PostCommandType.COMMAND, AppParams.PostKeys.GET_USER),
				new KeyValuePair<string, string> (AppParams.PostCommandType.LOGIN, login),
				new KeyValuePair<string, string> (AppParams.PostCommandType.PASSWORD, mdp),
			};
			var response = await client.PostAsync (AppParams.API_URL + AppParams.API_FILE, new FormUrlEncodedContent (values));

			response.EnsureSuccessStatusCode ();

			string content = await response.Content.ReadAsStringAsync();

			return content;
		}

		/// <summary>
		/// Methode retournant les informations d'un utilisateur à partir de son login et d'un token.
		/// </summary>
		/// <returns>The user with token.</returns>
		/// <param name="login">Login.</param>
		/// <param name="token">Token.</param>
		public async static Task<string> GetUserWithToken (string login, string token) {
			var client = new HttpClient ();
			var values = new List<KeyValuePair<string,string>> { 
				new KeyValuePair<string, string> (AppParams.PostCommandType.COMMAND, AppParams.PostKeys.GET_USER_WITH_TOKEN),
				new KeyValuePair<string, string> (AppParams.PostCommandType.LOGIN, login),
				new KeyValuePair<string, string> (AppParams.PostCommandType.TOKEN, token),
			};
			var response = await client.PostAsync (AppParams.API_URL + AppParams.API_FILE, new FormUrlEncodedContent (values));

			response.EnsureSuccessStatusCode ();

			string content = await response.Content.ReadAsStringAsync();

			return content;
		}

		/// <summary>
		/// Methode retournant les informations d'un utilisateur à partir d'une adresse mail.
		/// </summary>
		/// <returns>The user.</returns>
		/// <param name="email">Email.</param>
		public async static Task<string> GetUserFromEmail (string email) {
			var client = new HttpClient ();
			var values = new List<KeyValuePair<string,string>> { 
				new KeyValuePair<string, string> (AppParams.PostCommandType.COMMAND, AppParams.PostKeys.GET_USER),
				new KeyValuePair<string, string> (AppParams.PostCommandType.MAIL, email),
			};
			var response = await client.PostAsync (AppParams.API_URL + AppParams.API_FILE, new FormUrlEncodedContent (values));

			response.EnsureSuccessStatusCode ();

			string content = await response.Content.ReadAsStringAsync();

			return content;
		}

		/// <summary>
		/// Permet de récupérer les contenus ajouté par un utilisateur au sein de l'application.
		/// </summary>
		/// <returns>The user contents.</returns>
		/// <param name="userId">User identifier.</param>
		/// <param name="offset">Offset.</param>
		public async static Task<string> GetUserContents (int userId, int offset) 
		{
			var client = new HttpClient ();
			// Same "start,count" format as the notifications request: offset 0 with TAILLE_LISTE
			// 15 sends "0,15", so the caller advances offset by TAILLE_LISTE per page.
			var limit = offset + "," + AppParams.TAILLE_LISTE;
			var values = new List<KeyValuePair<string,string>> { 
				new KeyValuePair<string, string> (AppParams.PostCommandType.COMMAND, AppParams.PostKeys.GET_USER_CONTENTS),
				new KeyValuePair<string, string> (AppParams.PostCommandType.USER_ID, userId.ToString()),
				new KeyValuePair<string, string> (AppParams.PostCommandType.OFFSET, limit),
			};

			var response = await client.PostAsync (AppParams.API_URL + AppParams.API_FILE, new FormUrlEncodedContent (values));

			response.EnsureSuccessStatusCode ();

			string content = await response.Content.ReadAsStringAsync();

			return content;
		}
			
	}
}
