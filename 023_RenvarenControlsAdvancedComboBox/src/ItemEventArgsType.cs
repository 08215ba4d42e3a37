using System.Windows.Forms;

namespace Renvaren.Controls.AdvancedComboBox
{
	/// <summary>
    /// Defines types of ItemEvent.
	/// </summary>
	public enum ItemEventArgsType : int
	{
		/// <summary>
		/// Nothing.
		/// </summary>
		Empty,
		/// <summary>
		/// Selection.
		/// </summary>
		Selection,
		/// <summary>
		/// TemplateIndex.
		/// </summary>
		TemplateIndex,
		/// <summary>
		/// ActiveItem.
		/// </summary>
		ActiveItem,
	}
}
