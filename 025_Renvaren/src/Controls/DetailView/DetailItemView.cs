/*
 * Declares the kinds of detail view change and the delegate signatures for detail view, item and
 * validation events.
 */
using System;

namespace Renvaren.Controls.DetailView
{
	public enum DetailViewEventArgsType { ItemAdd, ItemRemove, Groups }
	public delegate void DetailViewEventHandler(Object sender, DetailViewEventArgsType e);

	public delegate void ItemEventHandler(object sender, ItemEventArgs e);

	public delegate void ItemValidatingEventHandler(object sender, ValidatingEventArgs e);
}
