/*
 * Supplies the list of quartiers, reading a locally stored JSON copy first and asking the server
 * only when none is stored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MivaTec
{
	public class Quartier
	{
		public int Id { get; set; }

		public string Nom { get; set; }

		/// <summary>
		/// Json.NET builds each Quartier through this constructor, matching the id and nom
		/// parameters to the JSON properties by name.
		/// </summary>
		public Quartier (int id, string nom)
		{
			this.Id = id;
			this.Nom = nom;
		}
	}

	public static class QuartierControl
	{
		public async static Task<List<Quartier>> GetQuartiers()
		{
			List<Quartier> quartiers = new List<Quartier>();

			string quartiersLocal = Utils.GetSetting("quartiers");

			if(!string.IsNullOrEmpty(quartiersLocal)){
				quartiers = JsonConvert.DeserializeObject<List<Quartier>>(quartiersLocal);
			}else{
				// The list fetched here is returned but not written to the "quartiers" setting.
				string json = await QuartierData.GetQuartiers();
				quartiers = JsonConvert.DeserializeObject<List<Quartier>>(json);
			}

			return quartiers;
		}
			
	}
}
