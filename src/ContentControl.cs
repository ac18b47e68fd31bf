/*
 * Turns the string replies of the ContentData methods into model objects with Json.NET, mostly as
 * lists of contents, events, marks, photos or categories. Each method awaits one ContentData call
 * and either parses its reply or ignores it. Two methods check local settings through Utils first:
 * categories under "categories", and the points list under "points" with its save time in
 * "pointsDate". The add and update methods read the stored "user" setting for the user id. No
 * state is kept in the class itself.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Android.Graphics;

namespace MivaTec
{
    public static class ContentControl
    {
        /// <summary>
        /// Awaits the reply for one category id and parses it as a JSON array of Contenu; no checks
        /// are made on the string before parsing.
        /// </summary>
        public async static System.Threading.Tasks.Task<List<Contenu>> GetContentsFromCategory(int categoryId) 
        {
            string contentsListString = await ContentData.GetContentsFomCategory(categoryId);
            return JsonConvert.DeserializeObject<List<Contenu>>(contentsListString);
        }

        /// <summary>
        /// Passes every search criterion through unchanged; offset is handed to the data layer as
        /// given, so paging is decided by ContentData.
        /// </summary>
        public async static System.Threading.Tasks.Task<List<Contenu>> GetContentsFromCriterias(string keyWords, int price, int quartier, List<int> subCat, string orderBy, int offset)
        {
            string contentsListString = await ContentData.GetContentsFomCriterias(keyWords, price, quartier, subCat, orderBy, offset);
            return JsonConvert.DeserializeObject<List<Contenu>>(contentsListString);
        }

        public async static System.Threading.Tasks.Task<List<Contenu>> GetClosestContents(List<int> subCat, int price, int quartier, int offset)
        {
            string contentsListString = await ContentData.GetClosestContents(subCat, price, quartier, offset);
            return JsonConvert.DeserializeObject<List<Contenu>>(contentsListString);
        }

        public async static System.Threading.Tasks.Task<List<Contenu>> GetContentsFromIds(List<int> ids)
        {
            string contentsListString = await ContentData.GetContentsFromIds(ids);
            return JsonConvert.DeserializeObject<List<Contenu>>(contentsListString);
        }

        public async static System.Threading.Tasks.Task<List<Contenu>> GetContentsFromUser(int userId, int offset)
        {
            string contentsListString = await ContentData.GetUserContents(userId, offset);
            return JsonConvert.DeserializeObject<List<Contenu>>(contentsListString);
        }

        public async static System.Threading.Tasks.Task<List<Contenu>> GetRatedFromUser(int userId, int offset)
        {
            string contentsListString = await ContentData.GetRatedFromUser(userId, offset);
            return JsonConvert.DeserializeObject<List<Contenu>>(contentsListString);
        }

        public async static System.Threading.Tasks.Task<List<Note>> GetMarksFromContent(int contentId, int offset)
        {
            string marksListString = await ContentData.GetMarksFromContent(contentId, offset);
            return JsonConvert.DeserializeObject<List<Note>>(marksListString);
        }

        public async static System.Threading.Tasks.Task<List<Photo>> GetPhotosFromContent(int contentId)
        {
            string photosListString = await ContentData.GetPhotosFromContent(contentId);
            return JsonConvert.DeserializeObject<List<Photo>>(photosListString);
        }

        /// <summary>
        /// Prefers the "categories" setting when it holds any text; only a null or empty setting
        /// leads to the ContentData call. Nothing is written back to settings here.
        /// </summary>
        public async static System.Threading.Tasks.Task<List<Rubrique>> GetAllCategories()
        {
            // This initial empty list is always replaced in one of the two branches below.
            List<Rubrique> listRubriques = new List<Rubrique>();
            string jsonCategories = Utils.GetSetting("categories");

            if (!string.IsNullOrEmpty(jsonCategories))
            {
                listRubriques = JsonConvert.DeserializeObject<List<Rubrique>>(jsonCategories);
            }
            else
            {
                string rubriquesListString = await ContentData.GetAllCategories();
                listRubriques = JsonConvert.DeserializeObject<List<Rubrique>>(rubriquesListString);
            }

            return listRubriques;
        }

        /// <summary>
        /// The returned true only means the awaited call finished without throwing; any exception
        /// from ContentData.AddMark reaches the caller instead.
        /// </summary>
        public async static System.Threading.Tasks.Task<bool> AddMark(int userId, int contentId, int rate, string comment)
        {
            await ContentData.AddMark(userId, contentId, rate, comment);
            return true;
        }

        /// <summary>
        /// Needs a "user" setting holding a serialized User; the stored user's Id, not a parameter,
        /// becomes the owner passed to ContentData.
        /// </summary>
        public async static System.Threading.Tasks.Task<bool> AddContent(Contenu contenu, Bitmap photo)
        {
            // If the setting deserializes to null, the user.Id access below throws before any data
            // call is made.
            User user = Newtonsoft.Json.JsonConvert.DeserializeObject<User>(Utils.GetSetting("user"));

            await ContentData.AddContent(user.Id, contenu, photo);
            return true;
        }

        /// <summary>
        /// Like AddContent, the user id comes from the "user" setting; field and newValue are
        /// forwarded without interpretation, together with the optional photo.
        /// </summary>
        public async static System.Threading.Tasks.Task<bool> UpdateContent(int contentId, string contentTitle, int field, string newValue, Bitmap photo)
        {
            User user = Newtonsoft.Json.JsonConvert.DeserializeObject<User>(Utils.GetSetting("user"));

            await ContentData.UpdateContent(user.Id, contentId, contentTitle, field, newValue, photo);
            return true;
        }

        /// <summary>
        /// Returns true once the awaited call completes; failures surface as exceptions rather than
        /// false.
        /// </summary>
        public async static System.Threading.Tasks.Task<bool> AddContentView(int contentId)
        {
            await ContentData.AddContentView(contentId);
            return true;
        }

        public async static System.Threading.Tasks.Task<bool> AddEventView(int eventId)
        {
            await ContentData.AddEventView(eventId);
            return true;
        }

        public async static System.Threading.Tasks.Task<List<Contenu>> GetAllFirst()
        {
            string contentsListString = await ContentData.GetAllFirst();
            return JsonConvert.DeserializeObject<List<Contenu>>(contentsListString);
        }

        public async static System.Threading.Tasks.Task<List<Contenu>> GetLastAdded(int offset)
        {
            string contentsListString = await ContentData.GetLastAdded(offset);
            return JsonConvert.DeserializeObject<List<Contenu>>(contentsListString);
        }

        public async static System.Threading.Tasks.Task<List<Contenu>> GetBestRated(int offset)
        {
            string contentsListString = await ContentData.GetBestRated(offset);
            return JsonConvert.DeserializeObject<List<Contenu>>(contentsListString);
        }

        public async static System.Threading.Tasks.Task<List<Event>> GetAllEvents(int offset)
        {
            string contentsListString = await ContentData.GetAllEvents(offset);
            return JsonConvert.DeserializeObject<List<Event>>(contentsListString);
        }

        public async static System.Threading.Tasks.Task<List<Event>> GetEventsFromContent(int offset, int contentId)
        {
            string contentsListString = await ContentData.GetEventsFromContent(offset, contentId);
            return JsonConvert.DeserializeObject<List<Event>>(contentsListString);
        }

        public async static System.Threading.Tasks.Task<List<Event>> GetNextEvents()
        {
            string contentsListString = await ContentData.GetNextEvents();
            return JsonConvert.DeserializeObject<List<Event>>(contentsListString);
        }

        /// <summary>
        /// Parses a single JSON object rather than a list, since the reply is for one event id.
        /// </summary>
        public async static System.Threading.Tasks.Task<Event> GetEventFromId(int id)
        {
            string eventString = await ContentData.GetEventFromId(id);
            return JsonConvert.DeserializeObject<Event>(eventString);
        }

        /// <summary>
        /// Serves the points list from settings while it is less than one day old, and otherwise
        /// reloads it and refreshes both settings.
        /// </summary>
        public async static System.Threading.Tasks.Task<List<PointsDetails>> GetPoints()
        {
            List<PointsDetails> pointsList = new List<PointsDetails>();

            string jsonPoints = Utils.GetSetting("points");
            string jsonPointsDate = Utils.GetSetting("pointsDate");

            // The && chain short-circuits, so DateTime.Parse only runs when "pointsDate" is
            // non-empty. Example: saved at 10:00 yesterday and read at 09:00 today gives about
            // 0.96 days, so the cached list is used; at 10:30 it is 1.02 days and a reload
            // happens.
            if(!string.IsNullOrEmpty(jsonPoints) && !string.IsNullOrEmpty(jsonPointsDate) && DateTime.Now.Subtract(DateTime.Parse(jsonPointsDate)).TotalDays < 1)
            {
                pointsList = JsonConvert.DeserializeObject<List<PointsDetails>>(jsonPoints);
            }
            else
            {
                string pointsListString = await ContentData.GetPoints();
                pointsList = JsonConvert.DeserializeObject<List<PointsDetails>>(pointsListString);

                // The list is re-serialized here, so the cache holds Json.NET's output for the
                // parsed objects rather than the raw reply.
                Utils.SaveSetting("points", JsonConvert.SerializeObject(pointsList));
                // Stored with the default DateTime.ToString format and read back with
                // DateTime.Parse, so both use the current culture.
                Utils.SaveSetting("pointsDate", System.DateTime.Now.ToString());
            }

            return pointsList;
        }

        public async static System.Threading.Tasks.Task<SplashPub> GetSplashPub()
        {
            string splashPubListString = await ContentData.GetSplashPub();
            return JsonConvert.DeserializeObject<SplashPub>(splashPubListString);
        }

    }
}
