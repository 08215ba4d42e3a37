using System;

namespace Renvaren.Controls.AdvancedList
{
	/// <summary>
	/// Chooses the row template for each item, so different items can render differently.
	/// </summary>
	public interface IDataTemplateSelector
	{
		/// <summary>
		/// Returns a <see cref="RowTemplate">template</see> to use for displaying of an <em>item</em> from specified <see cref="TemplateSet">set</see> and state (i.e. <em>selected</em> / <em>normal</em>).
		/// </summary>
		/// <param name="templates">set of available templates</param>
		/// <param name="item">data item</param>
		/// <param name="forSelectedState">state of rendered <em>item</em></param>
		RowTemplate SelectTemplate(TemplateSet templates, Object item, bool forSelectedState);
	}
}
