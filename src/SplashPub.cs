/*
 * Holds an id, title, image and site, filled by Json.NET through the marked constructor; Title
 * comes from the parameter titre, so the JSON property read is titre.
 */
using Newtonsoft.Json;

namespace MivaTec
{
    public class SplashPub
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public string Image { get; set; }

        public string Site { get; set; }

        #region Constructors

        [JsonConstructor]
        public SplashPub(int id, string titre, string image, string site)
        {
            Id = id;
            Title = titre;
            Image = image;
            Site = site;
        }

        #endregion
    }
}
