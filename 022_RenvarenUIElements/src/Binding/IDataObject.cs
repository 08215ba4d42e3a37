/*
 * Exposes a list with its count, current item and a settable position.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Renvaren.UIElements.Binding
{
	internal interface IDataObject
	{
		int Count { get; }
		object Current { get; }
		IList List { get; }
		int Position { get; set; }
	}
}
