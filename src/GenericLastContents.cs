using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MivaTec
{
	/// <summary>
	/// The latest or best rated places (cmd getLastAdded, getBestRated), or those the user added
	/// or rated (getUserContents, getUserRated: user must be set).
	/// </summary>
	public class GenericLastContents : ContentsListFragment
	{
		string cmd;
		User user;

		public static GenericLastContents NewInstance (string title, string cmd, User user)
		{
			return new GenericLastContents { cmd = cmd, user = user };
		}

		/// <summary>
		/// ContentData asks for 10 places at most in a page of the latest and best rated.
		/// </summary>
		protected override int PageSize {
			get { return cmd == AppParams.PostKeys.GET_LAST_ADDED || cmd == AppParams.PostKeys.GET_BEST_RATED ? Math.Min (AppParams.TAILLE_LISTE, 10) : AppParams.TAILLE_LISTE; }
		}

		protected override Task<List<Contenu>> GetContents (int offset)
		{
			if (cmd == AppParams.PostKeys.GET_LAST_ADDED) {
				return ContentControl.GetLastAdded (offset);
			} else if (cmd == AppParams.PostKeys.GET_BEST_RATED) {
				return ContentControl.GetBestRated (offset);
			} else if (cmd == AppParams.PostKeys.GET_USER_CONTENTS) {
				return ContentControl.GetContentsFromUser (user.Id, offset);
			}
			return ContentControl.GetRatedFromUser (user.Id, offset);
		}
	}
}
