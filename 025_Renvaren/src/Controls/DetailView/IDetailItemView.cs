/*
 * Contract for a view that exposes a settable DetailItem and offers RemoveItem.
 */
namespace Renvaren.Controls.DetailView
{
	public interface IDetailItemView
	{
		DetailItem Item { get; set; }
		void RemoveItem();
	}
}
