/*
 * Holds an opening-hours slot as a time-of-day range plus the English day names it applies to, and
 * renders those days as a comma-separated French list.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace MivaTec
{
    public class Horaire
    {
        public TimeSpan Start { get; set; }

        public TimeSpan End { get; set; }

        public List<string> Days { get; set; }

        [JsonConstructor]
        public Horaire(DateTime start, DateTime end, List<string> days)
        {
            // Only the hour, minute and second are kept, so a start of 08:30:15.5 on any date
            // becomes a TimeSpan of 08:30:15.
            Start = new TimeSpan(start.Hour, start.Minute, start.Second);
            End = new TimeSpan(end.Hour, end.Minute, end.Second);
            Days = days;
        }

        public string DaysString
        {
            get
            {
                // Monday and Friday build "Lundi, Vendredi, ", which the two trims reduce to
                // "Lundi, Vendredi"; an empty list gives an empty string.
                var result = string.Empty;
                Days.ForEach(d => result += daysFrench(d) + ", ");
                result = result.Trim(' ');
                result = result.Trim(',');
                return result;
            }
        }

        /// <summary>
        /// Spaces are removed before comparing, so " Monday " matches; any unmatched name,
        /// including a lowercase one, maps to "Lundi".
        /// </summary>
        private string daysFrench(string d)
        {
            if (d.Replace(" ", "") == "Monday")
                return "Lundi";
            if (d.Replace(" ", "") == "Tuesday")
                return "Mardi";
            if (d.Replace(" ", "") == "Wednesday")
                return "Mercredi";
            if (d.Replace(" ", "") == "Thursday")
                return "Jeudi";
            if (d.Replace(" ", "") == "Friday")
                return "Vendredi";
            if (d.Replace(" ", "") == "Saturday")
                return "Samedi";
            if (d.Replace(" ", "") == "Sunday")
                return "Dimanche";
            return "Lundi";
        }
    }
}
