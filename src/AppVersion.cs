/*
 * Carries a version string, a news text and an update date, built by Json.NET through the marked
 * constructor, whose parameter names match the JSON properties version, news and updateDate.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;

using Newtonsoft.Json;

namespace MivaTec
{
    public class AppVersion
    {
        public string Version { get; set; }

        public string News { get; set; }

        public DateTime UpdateDate { get; set; }

        [JsonConstructor]
        public AppVersion(string version, string news, DateTime updateDate)
        {
            Version = version;
            News = news;
            UpdateDate = updateDate;
        }
    }
}
