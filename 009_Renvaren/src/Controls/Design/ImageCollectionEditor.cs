/*
 * Creates new images for a collection editor: CreateInstance picks an image editor, shows it, and
 * returns the chosen image as the new item. If the generic editor type can be loaded by its
 * assembly-qualified name, it is closed over ImageEditor. Otherwise the default Image editor is
 * checked by namespace and name, and ImageEditor itself is the last fallback. A null result passes
 * through GetObjectsFromInstance as no items, and removed items are left untouched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Drawing;
namespace Renvaren.Controls.Design
{
	public class ImageCollectionEditor : CollectionEditor
	{
		public ImageCollectionEditor(Type type)
			: base(type)
		{
		}

		protected override object CreateInstance(Type type)
		{
			UITypeEditor clrImageEditor = (UITypeEditor)TypeDescriptor.GetEditor(typeof(Image), typeof(UITypeEditor));

			Type imageEditor = Type.GetType("Renvaren.ImageManager.Design.ImageEditor`1, Renvaren.VSPackage.ImageManager, Version=3.5.0.0, Culture=neutral, PublicKeyToken=7444f602060105f9");
			if (imageEditor != null)
			{
				// GetGenericTypeDefinition gives the open generic form first, so MakeGenericType
				// works even if the loaded type were already closed.
				imageEditor = imageEditor.GetGenericTypeDefinition().MakeGenericType(typeof(ImageEditor));
				if (imageEditor != null)
				{
					clrImageEditor = Activator.CreateInstance(imageEditor) as UITypeEditor;
				}
			}
			else
			{
				Type editorType = clrImageEditor.GetType();
				// The name is compared as namespace plus type name because the default editor may
				// come from an assembly whose identity differs from the one loaded above.
				if (editorType != null && String.Compare(editorType.Namespace + "." + editorType.Name, "Renvaren.ImageManager.Design.ImageEditor`1") == 0)
				{
					imageEditor = editorType.GetGenericTypeDefinition().MakeGenericType(typeof(ImageEditor));
					if (imageEditor != null)
					{
						clrImageEditor = Activator.CreateInstance(imageEditor) as UITypeEditor;
					}
				}
				else
				{
					clrImageEditor = Activator.CreateInstance(typeof(ImageEditor)) as UITypeEditor;
				}
			}
			// Context serves as both the descriptor context and the service provider, and a null
			// starting value opens the editor with no current image.
			return clrImageEditor.EditValue(this.Context, this.Context, null);
		}


		/// <summary>
		/// The body is empty, so removing an item or cancelling the dialog skips the base class's
		/// destroy step.
		/// </summary>
		protected override void DestroyInstance(object instance)
		{
		}

		protected override System.Collections.IList GetObjectsFromInstance(object instance)
		{
			// A null instance yields no list at all, so no null entry is added to the collection.
			if (instance == null)
				return null;

			return base.GetObjectsFromInstance(instance);
		}
	}
}
