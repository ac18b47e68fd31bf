using System.Collections.Generic;
using System.Threading.Tasks;

namespace MivaTec
{
	public partial class StatsFragments
	{
		/// <summary>
		/// The user's stats as HandleContents gets them (additions, then reviews). Waits for the
		/// answer; the request runs on a worker so the wait cannot block its own continuation.
		/// </summary>
		List<int> GetStats ()
		{
			return Task.Run (() => UserControl.GetUserStats (user.Id)).Result;
		}
	}
}
