/*
 * Posts the command getQuartiers as a form field to the API and returns the raw JSON body.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MivaTec
{
	public static class QuartierData
	{
		public async static Task<string> GetQuartiers()
		{
			HttpClient client = new HttpClient ();

			var values = new List<KeyValuePair<string, string>>();
			values.Add(new KeyValuePair<string, string>("cmd","getQuartiers"));

			var response = await client.PostAsync ("http://www.maker.example/MivaTec_api/api/api.php", new FormUrlEncodedContent(values));

			// A non-success status throws HttpRequestException here, so callers get an exception
			// rather than an error body.
			response.EnsureSuccessStatusCode ();
			var json = await response.Content.ReadAsStringAsync ();

			return json;

		}
	}
}
