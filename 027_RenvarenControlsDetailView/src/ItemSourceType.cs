/*
 * Enumerates three item source kinds, each with a distinct power-of-two value.
 */
namespace Renvaren.Controls.DetailView
{
	public enum ItemSourceType
	{
		Constant = 1,
		ColumnIndex = 2,
		ColumnName = 4
	}
}
