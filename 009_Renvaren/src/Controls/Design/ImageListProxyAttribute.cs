/*
 * Marker attribute with no members or data.
 */
using System;

namespace Renvaren.Controls.Design
{
	public class ImageListProxyAttribute : Attribute
	{
		public ImageListProxyAttribute()
		{
		}
	}
}
