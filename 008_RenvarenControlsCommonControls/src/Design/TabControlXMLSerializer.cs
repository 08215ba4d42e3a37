/*
 * Writes a tab control's design state to XML. Both SaveXml overloads create a fresh serializer and
 * call XmlSerialize, which writes a TabControl element holding the control's own properties. It
 * then writes one TabPage element per entry of the reflected TabPages list, each with a nested
 * TabItem element, and ends with one ImageList element per image list collected along the way.
 * Property values become text through Serialize, and images become Base64 PNG text through
 * SerializeImage. The ImageLists list and the m_ILUnique counter are per-instance state filled by
 * Serialize while properties are written, which is why the ImageList elements can only come after
 * all pages.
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
    internal class TabControlXMLSerializer
    {
		/// <summary>
		/// Image lists met as property values during this serialization, in first-seen order and
		/// without duplicates; read at the end of XmlSerialize to write their ImageList elements.
		/// </summary>
		internal List<ImageList> ImageLists;
		/// <summary>
		/// Serialize the specified control to an XML file.
		/// </summary>
		/// <param name="fileName">XML file to which control should be serialized</param>
		/// <param name="aControl">Control to be serialized</param>
		public static void SaveXml(string fileName, Control aControl)
		{            
			// The file is created or overwritten and written as UTF-8 with indented formatting.
			XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
			// Passing true writes the XML declaration with standalone="yes".
			writer.WriteStartDocument(true);
			writer.WriteStartElement("DSTabControl");
			// Declares the default namespace on the root element, so the TabControl element
			// written by XmlSerialize sits inside it.
			writer.WriteAttributeString("xmlns", null, "http://www.controls.example/schemas/DSTabControl.xsd");
			TabControlXMLSerializer sz = new TabControlXMLSerializer();
			// The whole control is written as a child of the root element opened above.
			sz.XmlSerialize(writer, aControl);
			writer.WriteEndElement();
			writer.Flush();
			// Closing the writer also closes the underlying file.
			writer.Close();
		}
		/// <summary>
		/// Serialize the specified control to an XmlWriter.
		/// </summary>
		/// <param name="writer">XmlWriter to which control should be serialized</param>
		/// <param name="aControl">Control to be serialized</param>
		public static void SaveXml(XmlWriter writer, Control aControl)
		{
            // Writes no document declaration or root element and neither flushes nor closes the
            // writer; the caller owns the writer and its surrounding structure.
            TabControlXMLSerializer sz = new TabControlXMLSerializer();
			sz.XmlSerialize(writer, aControl);
		}
		public TabControlXMLSerializer()
		{
			// Each serializer starts with an empty list, so image list registrations from one save
			// do not carry into another.
			ImageLists = new List<ImageList>();
		}
		// serialize given control into the XmlWriter
        public void XmlSerialize(System.Xml.XmlWriter writer, Control aControl)
        {
			// Localization
			CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// Numbers formatted by ToString in Serialize then ignore the user's culture; for
			// example, a float 9.75 is written as "9.75" rather than "9,75".
			System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

			// The finally block restores the caller's culture even when a property getter or an
			// image save throws part way through.
			try
			{
				writer.WriteStartElement("TabControl");
				// The control's own properties are written first, directly inside the TabControl
				// element.
				SaveMyProperties(writer, aControl);

                // TabPages is read by reflection and cast to IList, so the control must expose
                // such a property or the cast throws.
                foreach (object page in (IList)ReflectionHelper.GetPropertyValue(aControl, "TabPages"))
				{
					writer.WriteStartElement("TabPage");
					SaveTabPageProperties(writer, page);
					writer.WriteEndElement();
				}
                // This runs after every property has passed through Serialize, because
                // ImageList-valued properties add to ImageLists only there; a list that no
                // property refers to is not written.
                foreach (ImageList il in ImageLists)
                {
                    writer.WriteStartElement("ImageList");
                    // Serialize has already given each collected list a site name if it lacked
                    // one, so this Name matches the Value written where the list was referenced.
                    writer.WriteAttributeString("Name", il.Site.Name);
                    // ImageSize goes through the Size branch of Serialize, so a 16x16 size becomes
                    // "16,16".
                    writer.WriteAttributeString("ImageSize", this.Serialize(il.ImageSize));                    
					// Images is read through TypeDescriptor and treated as a plain IList.
					IList images = TypeDescriptor.GetProperties(il)["Images"].GetValue(il) as IList;
                    foreach (object clip in images)
                    {
                        Image im = null;                        
                        // An entry may be a wrapper exposing an Image property, public or not, so
                        // that property is tried through its getter first.
                        PropertyInfo p = clip.GetType().GetProperty("Image", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                        if (p != null)
                            im = p.GetGetMethod(true).Invoke(clip, new object[] { }) as Image;
                        // If no Image property yields an image, the entry itself is taken as the
                        // Image.
                        if (im == null)
                            im = clip as Image;
                        writer.WriteStartElement("Image");
                        // Each image is stored as Base64 PNG text, with no name attribute.
                        writer.WriteAttributeString("Data", SerializeImage(im));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
			}
			finally
			{
				// Restores the culture saved before the try block.
				System.Threading.Thread.CurrentThread.CurrentCulture = currentCulture;
			}
        }
		/// <summary>
		/// Serialize TabPage into XmlWriter.
		/// </summary>
		/// <param name="writer">XmlWriter into which data should be serialized</param>
		/// <param name="data">TabPage to be serialized</param>
		private void SaveTabPageProperties(System.Xml.XmlWriter writer, object data)
		{    
			//Saving Image and String properties
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(data, new Attribute[] {BrowsableAttribute.Yes, DesignerSerializationVisibilityAttribute.Visible});
			// Only browsable, designer-visible properties are considered.
			foreach (PropertyDescriptor p in props)
			{
				// Values are read before the checks below, so a throwing getter still aborts the
				// save.
				object o = p.GetValue(data);
				// this hack is useful when PropertyDescriptor.GetValue return Error value and throw exception
                if (o != null)
                {
                    // Only values differing from their defaults are written, but Name is always
                    // written so each page can be identified when the XML is loaded.
                    if (p.ShouldSerializeValue(data) || p.Name.Equals("Name")) // force to save the tabpage name (serialization is needed by deserialization)
                    {
                        // Image values become Image elements with Base64 data; all other values
                        // become Property elements holding the text from Serialize.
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

			//Saving TabItem
			writer.WriteStartElement("TabItem");
            // The page's TabItem object is read by reflection, and its properties are nested
            // inside the TabItem element.
            SaveTabItemProperties(writer, ReflectionHelper.GetPropertyValue(data, "TabItem"));
			writer.WriteEndElement();
        }
		/// <summary>
		/// Serialize TabItem into XmlWriter.
		/// </summary>
		/// <param name="writer">XmlWriter into which data should be serialized</param>
		/// <param name="data">TabItem to be serialized</param>
		private void SaveTabItemProperties(System.Xml.XmlWriter writer, object data)
		{
            // Uses the same attribute filter as the page and control properties.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(data, new Attribute[] { BrowsableAttribute.Yes, DesignerSerializationVisibilityAttribute.Visible });
			foreach (PropertyDescriptor p in props)
			{
				object o = p.GetValue(data);
				// Values are not checked for null here; Serialize returns null for a null value.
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
			// Only browsable, designer-visible properties of the control are written.
			foreach (PropertyDescriptor p in props)
			{
				// Null values and values at their defaults are both skipped.
				object o = p.GetValue(aControl);
				// this hack is useful when PropertyDescriptor.GetValue return Error value and throw exception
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
			// Null and DBNull produce a null string.
			if (value == null || value == DBNull.Value)
			{
				return null;
			}

			if (value is Color)
			{
				// Known colors give their name, for example "Red"; other colors give their ARGB
				// hex name.
				return ((Color)value).Name;
			}
			else if (value is Font)
			{
				// For example, Tahoma at 9.75 points in bold becomes "Tahoma, 9.75pt, style=Bold".
				return String.Format(CultureInfo.InvariantCulture, "{0}, {1}pt, style={2}", ((Font)value).Name, ((Font)value).SizeInPoints, ((Font)value).Style);
			}
			else if (value is string[])
			{                
				string[] clipsString = (string[])value;
				// For example, {"a", "b"} becomes "a,b".
				return String.Join(",", clipsString);
			}
			else if (value is System.Drawing.Rectangle)
			{
				// Written as "X,Y,Width,Height"; for example, a rectangle at 0,0 of size 100x20
				// becomes "0,0,100,20".
				return String.Format("{0},{1},{2},{3}", ((System.Drawing.Rectangle)value).X, ((System.Drawing.Rectangle)value).Y, ((System.Drawing.Rectangle)value).Width, ((System.Drawing.Rectangle)value).Height);
			}
			else if (value is Point)
			{
				// Written as "X,Y", for example "5,10".
				return String.Format("{0},{1}", ((Point)value).X, ((Point)value).Y);
			}
			else if (value is Size)
			{
				// Written as "Width,Height", for example "16,16".
				return String.Format("{0},{1}", ((Size)value).Width, ((Size)value).Height);
			}
			else if (value is Image)
			{
				// Images inside other values are also Base64 PNG text.
				return SerializeImage((Image)value);
			}
            else if (value is ImageList)
            {
				// An image list is recorded for later output, given a site name if it has none,
				// and referenced by that name.
				ImageList il = value as ImageList;
                ISite s = il.Site;
                // Contains keeps each list once even when several properties refer to it.
                if (!this.ImageLists.Contains(il))
                {
                    this.ImageLists.Add(il);
                }
				
                // Lists with no site, or with a null or empty name, get a generated name of the
                // form "imageListN".
                if (s == null || s.Name == null || s.Name == "")
                {
					// Example: with the counter at 1, the first unnamed list gets "imageList1" and
					// the counter becomes 2; if a collected list is already sited as "imageList1",
					// the loop switches to "imageList2" and the counter becomes 3.
					string ilname = "imageList" + m_ILUnique.ToString();
					this.m_ILUnique += 1;
                    foreach (ImageList il2 in this.ImageLists)
                    {
                        if (il2.Site != null)
                        {
                            if (il2.Site.Name == ilname)
                            {
								ilname = "imageList" + m_ILUnique.ToString();
								this.m_ILUnique++;
							}
						}
					}
					
                    // A list with no site gets an RTImageListSite carrying the name; an existing
                    // site is renamed in place.
                    if (s == null)
                    {
                        s = new RTImageListSite(il, ilname);
                    }
                    else
                    {
						s.Name = ilname;
					}
					
                    // Assigning the site makes the name readable through il.Site.Name when the
                    // ImageList elements are written.
                    il.Site = s;
				}
				
                return (s != null) ? s.Name : null;
			}
			else
			{
				// Other values fall back to ToString, which uses the invariant culture when called
				// through XmlSerialize.
				return value.ToString();
			}
		}
		// serialize given image into a string
		int m_ILUnique = 1;
		/// <summary>
		/// Saves the image as PNG into memory and returns the bytes as Base64 text.
		/// </summary>
		internal static string SerializeImage(Image image)
		{
			MemoryStream ms = new MemoryStream();
			image.Save(ms, ImageFormat.Png);			
			return Convert.ToBase64String(ms.ToArray());
		}
	}
}
