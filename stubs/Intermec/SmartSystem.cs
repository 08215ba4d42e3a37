// Stand-in for the Intermec SmartSystem configuration API (namespace Intermec.DeviceManagement.SmartSystem),
// with only the members the program calls. It keeps the terminal's settings (the scanner's symbology
// fields) for the running process: Get fills the fields of a query document with their values, and
// ConfigFromFile applies the fields of a DevInfo Action="Set" file and writes the applied document out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Intermec.DeviceManagement.SmartSystem
{
    public static class ITCSSErrors
    {
        public const uint E_SS_SUCCESS = 0;
        internal const uint E_SS_BUFFER_TOO_SMALL = 0xC1400008;
        internal const uint E_SS_INVALID_XML = 0xC1400002;
    }

    public class ITCSSApi : IDisposable
    {
        /// <summary>
        /// The fields a terminal has switched on when nothing has been set.
        /// </summary>
        private static readonly string[] s_enabledByDefault =
        {
            "Enable Code 39", "Enable UPC A", "Enable UPC E", "Enable EAN 8", "Enable EAN 13", "Enable Code 128", "Enable I 2 of 5"
        };

        /// <summary>
        /// Field values by path (the Name attributes from the subsystem down to the field).
        /// </summary>
        private static readonly Dictionary<string, string> s_settings = new Dictionary<string, string>();

        /// <summary>
        /// Fills each Field of the query with its value; the result goes to the buffer when it fits in size.
        /// </summary>
        public uint Get(string xml, StringBuilder result, ref int size, int timeout)
        {
            XDocument query;
            try
            {
                query = XDocument.Parse(xml);
            }
            catch (XmlException)
            {
                return ITCSSErrors.E_SS_INVALID_XML;
            }
            lock (s_settings)
            {
                foreach (XElement field in query.Descendants("Field"))
                {
                    string value;
                    if (!s_settings.TryGetValue(PathOf(field), out value))
                        value = s_enabledByDefault.Contains((string)field.Attribute("Name")) ? "1" : "0";
                    field.Value = value;
                }
            }
            string answer = query.ToString();
            if (answer.Length > size)
            {
                size = answer.Length;
                return ITCSSErrors.E_SS_BUFFER_TOO_SMALL;
            }
            result.Length = 0;
            result.Append(answer);
            size = answer.Length;
            return ITCSSErrors.E_SS_SUCCESS;
        }

        /// <summary>
        /// Applies the Field values of the file and writes the applied document to the output file.
        /// </summary>
        public uint ConfigFromFile(string inputFile, string outputFile, StringBuilder result, ref int size, int timeout)
        {
            XDocument document;
            try
            {
                document = XDocument.Load(inputFile);
            }
            catch (XmlException)
            {
                return ITCSSErrors.E_SS_INVALID_XML;
            }
            lock (s_settings)
            {
                foreach (XElement field in document.Descendants("Field"))
                    s_settings[PathOf(field)] = field.Value;
            }
            document.Save(outputFile);
            result.Length = 0;
            size = 0;
            return ITCSSErrors.E_SS_SUCCESS;
        }

        public void Dispose()
        {
        }

        private static string PathOf(XElement field)
        {
            return string.Join("/", field.AncestorsAndSelf().Reverse()
                .Where(e => e.Attribute("Name") != null)
                .Select(e => (string)e.Attribute("Name")).ToArray());
        }
    }
}
