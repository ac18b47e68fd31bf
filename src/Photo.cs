/*
 * Pairs an image URL with its creation date.
 */
using System;

namespace MivaTec
{
    public class Photo
    {
        public string Url { get; set; }

        public DateTime CreationDate { get; set; }

        public Photo(string url, DateTime creationDate)
        {
            Url = url;
            CreationDate = creationDate;
        }
    }
}
