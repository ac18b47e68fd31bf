using System.Collections.Generic;
using System.Threading.Tasks;

namespace MivaTec
{
	/// <summary>
	/// The featured places, sent whole by the server (no paging).
	/// </summary>
	public class VedetteFragment : ContentsListFragment
	{
		public VedetteFragment ()
		{
			isPaged = false;
		}

		protected override Task<List<Contenu>> GetContents (int offset)
		{
			return ContentControl.GetAllFirst ();
		}
	}
}
