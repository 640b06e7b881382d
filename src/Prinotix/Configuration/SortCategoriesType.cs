/*
 * Ways to order categories: none, alphabetical, by use, selection, or checked.
 */
namespace Prinotix.Configuration
{
	public enum SortCategoriesType
	{
		None,
		Alphabetical,
		MostUsed,
		Selection,
		Checked
	}
}
