/*
 * Wraps calls to one remote API endpoint as static async methods that post form fields and hand
 * back the server's reply. Each method creates its own HttpClient. It builds a "cmd" field naming
 * the server operation, adds that operation's parameters, and posts them. A non-success status
 * raises an exception through EnsureSuccessStatusCode. Read methods return the response body as an
 * unparsed string, and write methods return nothing. Paged queries send an "offset" field of the
 * form "start,count", and several also attach AppParams.CURRENT_LOCATION, while the two upload
 * methods switch to multipart form data when a Bitmap is supplied.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.IO;

namespace MivaTec
{
    /// <summary>
    /// The class holds no fields, and AppParams values are read at call time, so a change to
    /// CURRENT_LOCATION or TAILLE_LISTE applies to the next request without any reset. Calls are
    /// independent of each other and need no particular order.
    /// </summary>
    public static class ContentData
    {
        /// <summary>
        /// Posts the given pairs url-encoded and ignores the body; a non-2xx status surfaces as an
        /// HttpRequestException to the awaiting caller.
        /// </summary>
        private static async Task ExecuteRequest(List<KeyValuePair<string, string>> values)
        {
            var httpClient = new HttpClient();

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Same request path as ExecuteRequest, but after the status check the body is read in full
        /// and returned as a raw string.
        /// </summary>
        private static async Task<string> ExecuteRequestWithResult(List<KeyValuePair<string, string>> values)
        {
            var httpClient = new HttpClient();

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Sends the same "categoryContents" command as GetContentsFomCriterias, but with a single
        /// category id and no offset, ordering or location fields.
        /// </summary>
        public static async Task<string> GetContentsFomCategory(int categoryId)
        {
            var httpClient = new HttpClient();

            List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "categoryContents"),
                new KeyValuePair<string, string>("category_id", categoryId.ToString())
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// A price or quartier of 0 leaves that filter out of the request entirely. The category
        /// list is flattened into one field, and the page window starts at offset.
        /// </summary>
        public static async Task<string> GetClosestContents(List<int> subCat,
            int price,
            int quartier,
            int offset)
        {
            var httpClient = new HttpClient();

            // A null location becomes an empty string, so user_location is always present in the
            // request, possibly blank.
            string user_Location = AppParams.CURRENT_LOCATION == null ? string.Empty : AppParams.CURRENT_LOCATION;

            // The page window is start then size; with offset 20 and TAILLE_LISTE 15 the field
            // becomes "20,15".
            string tailleListe = offset + "," + AppParams.TAILLE_LISTE;

            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("cmd", "getClosest"),
                new KeyValuePair<string, string>("category_id", Utils.ListToWhereClause(subCat)),
                new KeyValuePair<string, string>("offset", tailleListe),
                new KeyValuePair<string, string>("user_location", user_Location)
            };

            // Only exactly 0 suppresses the field; any other value, negative included, is sent as
            // its decimal text.
            if (price != 0)
            {
                values.Add(new KeyValuePair<string, string>("price_id", price.ToString()));
            }

            if (quartier != 0)
            {
                values.Add(new KeyValuePair<string, string>("quartier_id", quartier.ToString()));
            }

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Shares the "categoryContents" command with GetContentsFomCategory; the extra fields
        /// (list of categories, paging, order_by, filters, keywords) select the richer query.
        /// orderBy is always sent as given, even when null.
        /// </summary>
        public static async Task<string> GetContentsFomCriterias(string keyWords,
            int price,
            int quartier,
            List<int> subCat,
            string orderBy,
            int offset
            )
        {
            var httpClient = new HttpClient();

            string user_Location = AppParams.CURRENT_LOCATION == null ? string.Empty : AppParams.CURRENT_LOCATION;

            string tailleListe = offset + "," + AppParams.TAILLE_LISTE;

            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("cmd", "categoryContents"),
                new KeyValuePair<string, string>("category_id", Utils.ListToWhereClause(subCat)),
                new KeyValuePair<string, string>("offset", tailleListe),
                new KeyValuePair<string, string>("order_by", orderBy),
                new KeyValuePair<string, string>("user_location", user_Location)
            };

            // As in GetClosestContents, 0 means "no price filter" and the field is omitted.
            if (price != 0)
            {
                values.Add(new KeyValuePair<string, string>("price_id", price.ToString()));
            }

            // 0 means "no quartier filter"; the field is omitted rather than sent as "0".
            if (quartier != 0)
            {
                values.Add(new KeyValuePair<string, string>("quartier_id", quartier.ToString()));
            }

            // Only null omits keywords; an empty string is still sent as an empty keyWords field.
            if (keyWords != null)
            {
                values.Add(new KeyValuePair<string, string>("keyWords", keyWords));
            }

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Fetches all requested ids in one request with no paging window, so the reply size grows
        /// with the list passed in.
        /// </summary>
        public static async Task<string> GetContentsFromIds(List<int> ids)
        {
            var httpClient = new HttpClient();

            string user_Location = AppParams.CURRENT_LOCATION == null ? string.Empty : AppParams.CURRENT_LOCATION;

            // The id list is flattened the same way as the category lists, through
            // Utils.ListToWhereClause.
            string _ids = Utils.ListToWhereClause(ids);

            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("cmd", "contentsFromIds"),
                new KeyValuePair<string, string>("ids", _ids),
                new KeyValuePair<string, string>("user_location", user_Location)
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Pages through one user's contents, with the window built from offset and TAILLE_LISTE
        /// plus the current location.
        /// </summary>
        public static async Task<string> GetUserContents(int userId, int offset)
        {
            var httpClient = new HttpClient();

            string user_Location = AppParams.CURRENT_LOCATION == null ? string.Empty : AppParams.CURRENT_LOCATION;

            string tailleListe = offset + "," + AppParams.TAILLE_LISTE;

            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("cmd", "getUserContents"),
                new KeyValuePair<string, string>("user_id", userId.ToString()),
                new KeyValuePair<string, string>("offset", tailleListe),
                new KeyValuePair<string, string>("user_location", user_Location)
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Same request shape as GetUserContents; only the command differs ("getUserRated").
        /// </summary>
        public static async Task<string> GetRatedFromUser(int userId, int offset)
        {
            var httpClient = new HttpClient();

            string user_Location = AppParams.CURRENT_LOCATION == null ? string.Empty : AppParams.CURRENT_LOCATION;

            string tailleListe = offset + "," + AppParams.TAILLE_LISTE;

            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("cmd", "getUserRated"),
                new KeyValuePair<string, string>("user_id", userId.ToString()),
                new KeyValuePair<string, string>("offset", tailleListe),
                new KeyValuePair<string, string>("user_location", user_Location)
            };
            
            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Pages the marks of one content item; unlike the content queries it sends no
        /// user_location.
        /// </summary>
        public static async Task<string> GetMarksFromContent(int contentId, int offset)
        {
            var httpClient = new HttpClient();

            // With offset 0 and TAILLE_LISTE 10 the field is "0,10"; callers advance offset
            // themselves to reach the next page.
            string tailleListe = offset + "," + AppParams.TAILLE_LISTE;

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "contentMarks"),
                new KeyValuePair<string, string>("content_id", contentId.ToString()),
                new KeyValuePair<string, string>("offset", tailleListe)
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Returns all photos for a content item in one reply; no paging fields are sent.
        /// </summary>
        public static async Task<string> GetPhotosFromContent(int contentId)
        {
            var httpClient = new HttpClient();

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "contentPhotos"),
                new KeyValuePair<string, string>("content_id", contentId.ToString())
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Takes no parameters; the command alone selects the full category list.
        /// </summary>
        public static async Task<string> GetAllCategories()
        {
            var httpClient = new HttpClient();

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "getAllCategories")
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// rate and comment are passed through unchanged; no range or null check happens here, so
        /// validation is left to callers or the server.
        /// </summary>
        public static async Task AddMark(int userId, int contentId, int rate, string comment)
        {
            var httpClient = new HttpClient();

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "addMark"),
                new KeyValuePair<string, string>("user_id", userId.ToString()),
                new KeyValuePair<string, string>("content_id", contentId.ToString()),
                new KeyValuePair<string, string>("rate", rate.ToString()),
                new KeyValuePair<string, string>("comment", comment)
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Fire-and-forget style counter update: nothing is returned, but a failed status still
        /// throws when awaited.
        /// </summary>
        public static async Task AddContentView(int contentId)
        {
            var httpClient = new HttpClient();

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "addContentView"),
                new KeyValuePair<string, string>("content_id", contentId.ToString())
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Event counterpart of AddContentView, keyed by event_id instead of content_id.
        /// </summary>
        public static async Task AddEventView(int eventId)
        {
            var httpClient = new HttpClient();

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "addEventView"),
                new KeyValuePair<string, string>("event_id", eventId.ToString())
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Sends the content object as a JSON string in one "content" field. With a photo it
        /// switches to a multipart upload; otherwise it uses a plain url-encoded post.
        /// </summary>
        public static async Task AddContent(int userId, Contenu contenu, Bitmap photo)
        {
            var httpClient = new HttpClient();
            
            // Newtonsoft serialises the object's public members, so the field names the server
            // reads follow Contenu's property names.
            string ct = JsonConvert.SerializeObject(contenu);
            
            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "addContent"),
                new KeyValuePair<string, string>("user_id", userId.ToString()),
                new KeyValuePair<string, string>("content", ct)
            };

            // The url-encoded values list is used only when there is no photo. The multipart
            // branch rebuilds the same three fields as separate parts, so a new field must be
            // added in both places.
            if (photo != null)
            {
                MemoryStream stream = new MemoryStream();
                // JPEG at quality 100 keeps the most detail but gives the largest upload; the
                // whole encoded image is held in memory.
                photo.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                // ToArray copies the full buffer regardless of the stream's position, so no rewind
                // is needed after Compress.
                ByteArrayContent byteContent = new ByteArrayContent(stream.ToArray());
                byteContent.Headers.ContentType = MediaTypeHeaderValue.Parse("image/jpeg");

                // A fresh Guid makes each uploaded file name unique, e.g. "photo_<guid>.jpg", even
                // when the same bitmap is sent twice.
                var photoName = string.Format("photo_{0}.jpg", Guid.NewGuid());

                var formData = new MultipartFormDataContent();
                formData.Add(new StringContent("addContent"), "cmd");
                formData.Add(new StringContent(userId.ToString()), "user_id");
                formData.Add(new StringContent(ct), "content");
                // The image travels in a part named "file" carrying the generated file name and
                // the image/jpeg content type set above.
                formData.Add(byteContent, "file", photoName);

                HttpResponseMessage response2 = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", formData);

                response2.EnsureSuccessStatusCode();
            } else 
            {
                // Without a photo, the three fields go as an ordinary url-encoded form.
                HttpResponseMessage response1 = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

                response1.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Updates one field of a content item: field is sent as its integer text and newValue as
        /// given, and an optional photo switches the request to multipart. contentTitle travels
        /// with every update.
        /// </summary>
        public static async Task UpdateContent(int userId, int contentId, string contentTitle, int field, string newValue, Bitmap photo)
        {
            var httpClient = new HttpClient();

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "updateContent"),
                new KeyValuePair<string, string>("user_id", userId.ToString()),
                new KeyValuePair<string, string>("content_id", contentId.ToString()),
                new KeyValuePair<string, string>("content_title", contentTitle),
                new KeyValuePair<string, string>("field", field.ToString()),
                new KeyValuePair<string, string>("new_value", newValue)
            };

            // With a photo, every text field is rebuilt as a StringContent part. StringContent
            // rejects null, so contentTitle and newValue must be non-null on this path.
            if (photo != null)
            {
                MemoryStream stream = new MemoryStream();
                // Same encoding as AddContent: full-quality JPEG written into an in-memory stream.
                photo.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                ByteArrayContent byteContent = new ByteArrayContent(stream.ToArray());
                byteContent.Headers.ContentType = MediaTypeHeaderValue.Parse("image/jpeg");

                // The Guid-based name keeps repeated uploads for the same content from sharing a
                // file name.
                var photoName = string.Format("photo_{0}.jpg", Guid.NewGuid());

                var formData = new MultipartFormDataContent();
                formData.Add(new StringContent("updateContent"), "cmd");
                formData.Add(new StringContent(userId.ToString()), "user_id");
                formData.Add(new StringContent(contentId.ToString()), "content_id");
                formData.Add(new StringContent(contentTitle), "content_title");
                formData.Add(new StringContent(field.ToString()), "field");
                formData.Add(new StringContent(newValue), "new_value");
                // Part order mirrors the url-encoded list, with the image appended last under
                // "file".
                formData.Add(byteContent, "file", photoName);

                HttpResponseMessage response2 = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", formData);

                response2.EnsureSuccessStatusCode();
            }
            else
            {
                // Without a photo, the prepared values list is posted url-encoded.
                HttpResponseMessage response1 = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

                response1.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// No parameters, location or paging; the reply is whatever the server returns for
        /// "getAllFirstContent".
        /// </summary>
        public static async Task<string> GetAllFirst()
        {
            var httpClient = new HttpClient();

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "getAllFirstContent")
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Unlike the other paged queries, the page size here is capped at 10 whatever TAILLE_LISTE
        /// holds.
        /// </summary>
        public static async Task<string> GetLastAdded(int offset)
        {
            var httpClient = new HttpClient();

            string user_Location = AppParams.CURRENT_LOCATION == null ? string.Empty : AppParams.CURRENT_LOCATION;

            int tailleListeEntier = AppParams.TAILLE_LISTE;
            // With TAILLE_LISTE 25 and offset 0 the field becomes "0,10"; with TAILLE_LISTE 6 it
            // stays "0,6".
            if (tailleListeEntier > 10)
                tailleListeEntier = 10;

            string tailleListe = offset + "," + tailleListeEntier;

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "getLastAdded"),
                new KeyValuePair<string, string>("offset", tailleListe),
                new KeyValuePair<string, string>("user_location", user_Location)
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Same cap and request shape as GetLastAdded; only the command differs.
        /// </summary>
        public static async Task<string> GetBestRated(int offset)
        {
            var httpClient = new HttpClient();

            string user_Location = AppParams.CURRENT_LOCATION == null ? string.Empty : AppParams.CURRENT_LOCATION;

            int tailleListeEntier = AppParams.TAILLE_LISTE;
            // The size is capped at 10, so for example a TAILLE_LISTE of 30 at offset 10 gives
            // "10,10".
            if (tailleListeEntier > 10)
                tailleListeEntier = 10;

            string tailleListe = offset + "," + tailleListeEntier;

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "getBestRated"),
                new KeyValuePair<string, string>("offset", tailleListe),
                new KeyValuePair<string, string>("user_location", user_Location)
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Events are paged with the uncapped TAILLE_LISTE and sent without a user location.
        /// </summary>
        public static async Task<string> GetAllEvents(int offset)
        {
            var httpClient = new HttpClient();

            int tailleListeEntier = AppParams.TAILLE_LISTE;
            string tailleListe = offset + "," + tailleListeEntier;

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "getAllEvents"),
                new KeyValuePair<string, string>("offset", tailleListe)
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// offset comes before contentId in the parameter list, the reverse of GetMarksFromContent,
        /// so positional callers must take care not to swap them.
        /// </summary>
        public static async Task<string> GetEventsFromContent(int offset, int contentId)
        {
            var httpClient = new HttpClient();

            int tailleListeEntier = AppParams.TAILLE_LISTE;
            string tailleListe = offset + "," + tailleListeEntier;

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "getEventsFromContent"),
                new KeyValuePair<string, string>("content_id", contentId.ToString()),
                new KeyValuePair<string, string>("offset", tailleListe)
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Sends only the command, with no paging; the server decides which and how many events
        /// come back.
        /// </summary>
        public static async Task<string> GetNextEvents()
        {
            var httpClient = new HttpClient();

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "getNextEvents")
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Fetches a single event by id; a non-success status throws before any body is read.
        /// </summary>
        public static async Task<string> GetEventFromId(int eventId)
        {
            var httpClient = new HttpClient();

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "eventFromId"),
                new KeyValuePair<string, string>("event_id", eventId.ToString())
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Takes no parameters; the raw reply of "getPoints" is returned to the caller for parsing.
        /// </summary>
        public static async Task<string> GetPoints()
        {
            var httpClient = new HttpClient();

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "getPoints")
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Takes no parameters and returns the raw body of the "getSplashPub" command for the
        /// caller to parse.
        /// </summary>
        public static async Task<string> GetSplashPub()
        {
            var httpClient = new HttpClient();

            var values = new List<KeyValuePair<string, string>> {
                new KeyValuePair<string, string>("cmd", "getSplashPub")
            };

            HttpResponseMessage response = await httpClient.PostAsync("https://www.api-server.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }
    }
}
