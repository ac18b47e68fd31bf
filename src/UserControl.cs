/*
 * Turns UserData string replies into User and other model objects and handles the credentials of
 * the signed-in user. The sign-in methods save login and token through Utils and then clear Token
 * and Password on the returned User. An empty reply string means no user, and the method returns
 * null. CreateUser checks first that the mail is not already registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;


namespace MivaTec
{
    public static class UserControl
    {
        public async static System.Threading.Tasks.Task<AppVersion> GetAppLastVersion()
        {
            string jsonAppVersion = await UserData.GetAppVersionInfos();
            return JsonConvert.DeserializeObject<AppVersion>(jsonAppVersion);
        }

        /// <summary>
        /// The reply is parsed as a list of users; any entry at all counts as an existing account
        /// for that mail.
        /// </summary>
        private async static System.Threading.Tasks.Task<bool> CheckIfUserExist(string mail)
        {
            string userString = await UserData.CheckUser(mail);
            List<User> userList = JsonConvert.DeserializeObject<List<User>>(userString);

            return userList.Any();
        }

        /// <summary>
        /// Returns null without inserting when the mail is already taken, so callers cannot tell
        /// that case apart from other null replies by the result alone.
        /// </summary>
        public async static System.Threading.Tasks.Task<User> CreateUser(string login, string mail, string pwd, bool isFacebookRegistration, string device)
        {
            if (!(await CheckIfUserExist(mail)))
            {
                string userString = await UserData.InsertUser(login, pwd, mail, isFacebookRegistration, device);
                return JsonConvert.DeserializeObject<User>(userString);
            }
            return null;
        }

        /// <summary>
        /// Only an exactly empty reply string gives null; any other string is parsed as a User.
        /// </summary>
        public async static System.Threading.Tasks.Task<User> GetUser(string login, string mdp)
        {
            string userString = await UserData.GetUser(login, mdp);

            if (userString != string.Empty)
            {
                return JsonConvert.DeserializeObject<User>(userString);
            }

            return null;
        }

        /// <summary>
        /// Credentials are saved before Token and Password are nulled, so the saved values come
        /// from the server reply while the returned object no longer carries them.
        /// </summary>
        public async static System.Threading.Tasks.Task<User> GetUserWithToken(Context ctx, string login, string token)
        {
            string userString = await UserData.GetUserWithToken(login, token);

            if (userString != string.Empty)
            {
                User user = JsonConvert.DeserializeObject<User>(userString);

                Utils.SaveCredentials(ctx, user.Login, user.Token);
                user.Token = null;
                user.Password = null;

                return user;
            }

            return null;
        }

        public async static System.Threading.Tasks.Task<User> GetFacebookUser(Context ctx, string login)
        {
            string userString = await UserData.GetFacebookUser(login);

            if (userString != string.Empty)
            {
                User user = JsonConvert.DeserializeObject<User>(userString);

                // The stored account is removed before the Facebook user's credentials are saved.
                Utils.DeleteAccount(ctx);
                Utils.SaveCredentials(ctx, user.Login, user.Token);
                user.Token = null;
                user.Password = null;

                return user;
            }

            return null;
        }

        /// <summary>
        /// Returns two numbers in a fixed order: index 0 from the "ajouts" key and index 1 from the
        /// "notes" key. A null parse gives [0, 0]; a reply without either key throws
        /// KeyNotFoundException.
        /// </summary>
        public async static System.Threading.Tasks.Task<List<int>> GetUserStats(int userId)
        {
            string ajouts = await UserData.GetUserStats(userId);

            Dictionary<string, int> stats = JsonConvert.DeserializeObject<Dictionary<string, int>>(ajouts);
            List<int> s = new List<int>();

            if (stats != null)
            {
                s.Add(stats["ajouts"]);
                s.Add(stats["notes"]);
            }
            else
            {
                s.Add(0);
                s.Add(0);
            }

            return s;
        }

        public async static System.Threading.Tasks.Task<List<Notif>> GetUserNotifications(int userId, int offset)
        {
            string notifListString = await UserData.GetUserNotifications(userId, offset);
            return JsonConvert.DeserializeObject<List<Notif>>(notifListString);
        }

        /// <summary>
        /// Shares GetUser's rule that an empty reply means failure, and then handles credentials
        /// the same way GetUserWithToken does.
        /// </summary>
        public async static System.Threading.Tasks.Task<User> ConnectUser(Context ctx, string login, string mdp)
        {
            User user = await GetUser(login, mdp);

            if (user != null)
            {
                Utils.SaveCredentials(ctx, user.Login, user.Token);
                user.Token = null;
                user.Password = null;

                return user;
            }

            return null;

        }

        /// <summary>
        /// With .Result, a faulted task throws an AggregateException wrapping the original error.
        /// </summary>
        public static bool SaveRegistrationInfos(string device, string registration)
        {
            // Blocks until the server answered, so a failure reaches the caller as an exception.
            return UserData.SaveRegistrationInfos(device, registration).Result;
        }
    }
}
