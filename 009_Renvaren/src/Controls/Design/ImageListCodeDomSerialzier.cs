/*
 * Serializes an image list as a cast of its owner. Serialize reads the DefaultValueAttribute
 * attached to the list, serializes the attribute's value, and wraps that expression in a cast to
 * ImageList. Without the attribute it returns null.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using System.Resources;
using System.CodeDom;
using System.CodeDom.Compiler;

namespace Renvaren.Controls.Design
{
    public class ImageListCodeDomSerialzier : CodeDomSerializer
    {
        public override object Serialize(IDesignerSerializationManager manager, object value)
        {
            DefaultValueAttribute attr = TypeDescriptor.GetAttributes(value)[typeof(DefaultValueAttribute)] as DefaultValueAttribute;
            if (attr != null && attr.Value != null)
            {
                CodeExpression exp = SerializeToExpression(manager, attr.Value);
                return new CodeCastExpression(typeof(ImageList), exp);
            }
            return null;
        }

    }
}
