/*
 * Holds one event, with derived flags for recurrence and for whether it is still active, which
 * list rows use to grey out past events.
 */
using System;

namespace MivaTec
{
    public class Event
    {
        #region Properties

        public int Id { get; set; }

        public string Title { get; set; }

        public string Image { get; set; }

        public string Description { get; set; }

        public string Adresse { get; set; }

        public string Tel { get; set; }

        public string Gps { get; set; }

        public string SiteWeb { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public int IsRecursiveInt { get; set; }

        /// <summary>
        /// Only a stored value of 1 counts as recurring; 0 or any other number gives false.
        /// </summary>
        public bool IsRecursive { get { return IsRecursiveInt == 1; } }

        /// <summary>
        /// False only when both Start and End lie before the current UTC time, so an event that
        /// started yesterday and ends tomorrow is still active.
        /// </summary>
        public bool IsActive
        { 
            get 
            {
                var now = DateTime.UtcNow;

                if (Start < now && End < now) 
                {
                    return false;
                }

                return true;
            }
        }
            
        #endregion

        #region Constructors

        /// <summary>
        /// The arguments are not in property order: tel comes before start, adresse and gps after
        /// end, and site before isRecurs.
        /// </summary>
        public Event(int id, string title, string image, string description, string tel, DateTime start, DateTime end, string adresse, string gps, string site, int isRecurs)
        {
            Id = id;
            Title = title;
            Image = image;
            Description = description;
            Tel = tel;
            Start = start;
            End = end;
            SiteWeb = site;
            Gps = gps;
            IsRecursiveInt = isRecurs;
            Adresse = adresse;
        }

        #endregion

    }
}
