/*
 * A ContentTemplate whose category id is RUBRIQUE_SEJOUR and whose UpdateContenu does nothing.
 */
namespace MivaTec
{
	public class SejourFragment : ContentTemplate
	{

		protected override void UpdateContenu ()
		{
		}

		protected override void LoadCategoryId ()
		{
			categoryId = AppParams.PostKeys.RUBRIQUE_SEJOUR;
		}

	}
}
