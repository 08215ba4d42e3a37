/*
 * Writes a toolbar control's design state to XML. Both SaveXml overloads create a fresh serializer
 * and call XmlSerialize, which writes a ToolbarControl element with the control's own properties,
 * then one ToolbarItem element per entry of the reflected Items list. After those come ImageList
 * elements for every image list met as a property value. Serialize turns values into text and, for
 * image lists, records the list and gives it a site name, so the per-instance ImageLists and
 * m_ILUnique state is complete only after all items are written.
 */
namespace Renvaren.Controls.CommonControls.Design
{
    using System.Collections;
    using System;
	using System.Globalization;
	using System.Windows.Forms;
	using System.Xml;
	using System.Drawing;
	using System.ComponentModel;
	using System.IO;
	using System.Collections.Generic;
    using System.Reflection;
    using System.Drawing.Imaging;
	
	/// <summary>
	/// Serializer class to save control to XML.
	/// </summary>
    internal class ToolbarXMLSerializer
    {
		/// <summary>
		/// Image lists referenced by properties, in first-seen order without duplicates; filled by
		/// Serialize and read last by XmlSerialize.
		/// </summary>
		internal List<ImageList> ImageLists;
		/// <summary>
		/// Serialize the specified control to an XML file.
		/// </summary>
		/// <param name="fileName">XML file to which control should be serialized</param>
		/// <param name="aControl">Control to be serialized</param>
		public static void SaveXml(string fileName, Control aControl)
		{            
			// Creates or overwrites the file, written as UTF-8 with indented formatting.
			XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
			// The true argument adds standalone="yes" to the XML declaration.
			writer.WriteStartDocument(true);
			writer.WriteStartElement("DSToolbarControl");
			// Sets the default namespace on the root element that wraps the ToolbarControl
			// element.
			writer.WriteAttributeString("xmlns", null, "http://www.controls.example/schemas/DSToolbarControl.xsd");
			ToolbarXMLSerializer sz = new ToolbarXMLSerializer();
			sz.XmlSerialize(writer, aControl);
			writer.WriteEndElement();
			writer.Flush();
			// Closing the writer also closes the file.
			writer.Close();
		}
		/// <summary>
		/// Serialize the specified control to an XmlWriter.
		/// </summary>
		/// <param name="writer">XmlWriter to which control should be serialized</param>
		/// <param name="aControl">Control to be serialized</param>
		public static void SaveXml(XmlWriter writer, Control aControl)
		{
            // Only the ToolbarControl element is written; the caller supplies any enclosing
            // element and flushes and closes the writer.
            ToolbarXMLSerializer sz = new ToolbarXMLSerializer();
			sz.XmlSerialize(writer, aControl);
		}
		public ToolbarXMLSerializer()
		{
			ImageLists = new List<ImageList>();
		}
		// serialize given control into the XmlWriter
        public void XmlSerialize(System.Xml.XmlWriter writer, Control aControl)
        {
			// Localization
			CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// The invariant culture keeps number text stable, so a float 1.5 is written as "1.5"
			// whatever the user's locale.
			System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // The culture is put back in the finally block even if writing fails.
            try
            {
				writer.WriteStartElement("ToolbarControl");
				SaveMyProperties(writer, aControl);
                // Items is read by reflection and must be an IList; each entry gets its own
                // ToolbarItem element.
                foreach (object item in (IList)ReflectionHelper.GetPropertyValue(aControl, "Items"))
                {
                    writer.WriteStartElement("ToolbarItem");
                    SaveLayoutProperties(writer, item);                    
                    writer.WriteEndElement();
                }
                // Written last, because only now has every ImageList-valued property passed
                // through Serialize.
                foreach (ImageList il in ImageLists)
                {
                    writer.WriteStartElement("ImageList");
                    // The name here was set or confirmed by Serialize, matching the Value written
                    // where the list was referenced.
                    writer.WriteAttributeString("Name", il.Site.Name);
                    writer.WriteAttributeString("ImageSize", this.Serialize(il.ImageSize));                    
					IList images = TypeDescriptor.GetProperties(il)["Images"].GetValue(il) as IList;
                    foreach (object clip in images)
                    {
                        Image im = null;                        
                        // An entry may wrap its image behind an Image property, public or not;
                        // otherwise the entry itself is cast to Image.
                        PropertyInfo p = clip.GetType().GetProperty("Image", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                        if (p != null)
                            im = p.GetGetMethod(true).Invoke(clip, new object[] { }) as Image;
                        if (im == null)
                            im = clip as Image;
                        writer.WriteStartElement("Image");
                        // Stored as Base64 PNG text.
                        writer.WriteAttributeString("Data", SerializeImage(im));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }            
            finally
            {
				System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
			}
        }
        private void SaveLayoutProperties(System.Xml.XmlWriter writer, object data)
        {
            // Only browsable, designer-visible properties of the item are written.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(data, new Attribute[] {BrowsableAttribute.Yes, DesignerSerializationVisibilityAttribute.Visible});
            foreach(PropertyDescriptor p in props)
            {
                object o = p.GetValue(data);
                // Values at their defaults are skipped, and no property is forced in; null values
                // reach Serialize, which returns null for them.
                if (p.ShouldSerializeValue(data))
                {
                    if (o is Image)
                    {
                        writer.WriteStartElement("Image");
                        writer.WriteAttributeString("Name", p.Name);
                        writer.WriteAttributeString("Data", SerializeImage((Image)o));
                        writer.WriteEndElement();
                    }
                    else

                    {
                        writer.WriteStartElement("Property");
                        writer.WriteAttributeString("Name", p.Name);
                        writer.WriteAttributeString("Value", this.Serialize(o));
                        writer.WriteEndElement();
                    }
                }
            }
        }

		/// <summary>
		/// Serialize control into XmlWriter.
		/// </summary>
		/// <param name="writer">XmlWriter into which data should be serialized</param>
		/// <param name="aControl">control to be serialized</param>
		private void SaveMyProperties(System.Xml.XmlWriter writer, Control aControl)
		{
			//Saving Image and String properties
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(aControl, new Attribute[] { BrowsableAttribute.Yes, DesignerSerializationVisibilityAttribute.Visible });
			foreach (PropertyDescriptor p in props)
			{
				// Values that are null or at their defaults are not written.
				object o = p.GetValue(aControl);
				// this hack is usefull when PropertyDescriptor.GetValue return Error value and throw exception
				if (o != null && p.ShouldSerializeValue(aControl))
				{
					if (o is Image)
					{
						writer.WriteStartElement("Image");
						writer.WriteAttributeString("Name", p.Name);
						writer.WriteAttributeString("Data", SerializeImage((Image)o));
						writer.WriteEndElement();
					}
					else
					{
						writer.WriteStartElement("Property");
						writer.WriteAttributeString("Name", p.Name);
						writer.WriteAttributeString("Value", this.Serialize(o));
						writer.WriteEndElement();
					}
				}
			}			
		}
		/// <summary>
		/// Serialize given object into a string.
		/// </summary>
		/// <param name="value">Object to be serialized</param>
		/// <returns>Serialized object as a string</returns>
		public string Serialize(object value)
		{
			// Null and DBNull both produce a null string.
			if (value == null || value == DBNull.Value)
			{
				return null;
			}

			if (value is Color)
			{
				return ((Color)value).Name;
			}
			else if (value is Font)
			{
				// For example, Arial at 8 points and regular style becomes "Arial, 8pt,
				// style=Regular".
				return String.Format(CultureInfo.InvariantCulture, "{0}, {1}pt, style={2}", ((Font)value).Name, ((Font)value).SizeInPoints, ((Font)value).Style);
			}
			else if (value is string[])
			{                
				string[] clipsString = (string[])value;
				return String.Join(",", clipsString);
			}
			else if (value is System.Drawing.Rectangle)
			{
				// For example, a rectangle at 2,3 of size 40x20 becomes "2,3,40,20".
				return String.Format("{0},{1},{2},{3}", ((System.Drawing.Rectangle)value).X, ((System.Drawing.Rectangle)value).Y, ((System.Drawing.Rectangle)value).Width, ((System.Drawing.Rectangle)value).Height);
			}
			else if (value is Point)
			{
				return String.Format("{0},{1}", ((Point)value).X, ((Point)value).Y);
			}
			else if (value is Size)
			{
				return String.Format("{0},{1}", ((Size)value).Width, ((Size)value).Height);
			}
			else if (value is Image)
			{
				return SerializeImage((Image)value);
			}
            else if (value is ImageList)
            {
				// The list is registered once, named if needed, and referenced by its site name.
				ImageList il = value as ImageList;
                ISite s = il.Site;
                if (!this.ImageLists.Contains(il))
                {
                    this.ImageLists.Add(il);
                }
				
                // A missing site or an empty name triggers a generated "imageListN" name drawn
                // from m_ILUnique.
                if (s == null || s.Name == null || s.Name == "")
                {
					string ilname = "imageList" + m_ILUnique.ToString();
					this.m_ILUnique += 1;
                    foreach (ImageList il2 in this.ImageLists)
                    {
                        if (il2.Site != null)
                        {
                            // If an already collected list carries the candidate name, the counter
                            // moves on; for example, "imageList1" becomes "imageList2".
                            if (il2.Site.Name == ilname)
                            {
								ilname = "imageList" + m_ILUnique.ToString();
								this.m_ILUnique++;
							}
						}
					}
					
                    // An unsited list gets an RTImageListSite; a sited list with no name has its
                    // site renamed.
                    if (s == null)
                    {
                        s = new RTImageListSite(il, ilname);
                    }
                    else
                    {
						s.Name = ilname;
					}
					
                    il.Site = s;
				}
				
                return (s != null) ? s.Name : null;
			}
			else
			{
				// Any other value uses ToString, under the invariant culture when reached through
				// XmlSerialize.
				return value.ToString();
			}
		}
		// serialize given image into a string
		int m_ILUnique = 1;
		/// <summary>
		/// Encodes the image as PNG and returns the bytes as Base64 text.
		/// </summary>
		internal static string SerializeImage(Image image)
		{
			MemoryStream ms = new MemoryStream();
			image.Save(ms, ImageFormat.Png);			
			return Convert.ToBase64String(ms.ToArray());
		}
	}
}
