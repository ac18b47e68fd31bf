/*
 * Describes a category with a parent id and an icon; IsUltimate is true only when the integer flag
 * is 1.
 */
using Newtonsoft.Json;

namespace MivaTec {
	public class Rubrique {
		public int Id { get; set; }
		public string Titre { get; set; }
		public int IsUltimateInt { get; set; }
		public int ParentId { get; set; }
		public string Icon { get; set; }

		[JsonIgnore]
		public bool IsUltimate {
			get {
				return this.IsUltimateInt == 1;
			}
		}

		public Rubrique(int id, string titre, int ultimateInt, int parentId, string icon) {
			this.Id = id;
			this.Titre = titre;
			this.IsUltimateInt = ultimateInt;
			this.ParentId = parentId;
			this.Icon = icon;
		}

		/// <summary>
		/// Returns the title, so any view that shows a category through ToString shows its name.
		/// </summary>
		public override string ToString() {
			return Titre;
		}
	}
}
