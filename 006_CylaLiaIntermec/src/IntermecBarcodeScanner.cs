/*
 * Adapts an Intermec barcode reader to the program's BarcodeScanner abstraction, with a factory
 * that hands out the adapter. The scanner creates one reader on first need, hooks its BarcodeRead
 * event in Initialize, and forwards each non-empty scan as a char array through OnBarcodeScan,
 * while Start and Stop switch threaded reading on and off. IntermecScannerSettings holds a fixed
 * XML template of symbology fields. GetEnabledScanners sends that template to the device through
 * ITCSSApi and maps each returned field value to a bool. EnableDecoders copies the template with 1
 * or 0 per field, taken from a semicolon-separated app setting, writes it to a file and applies it
 * with ConfigFromFile. Start and Stop use the reader field directly, so Initialize must run first,
 * and Terminate must run before Initialize can hook the event again.
 */
using CylaLia.Scanner;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Intermec.DataCollection;
using NLog;
using Intermec.DeviceManagement.SmartSystem;
using System.IO;
using System.Xml;

namespace CylaLia.Intermec
{
    class IntermecBarcodeScannerFactory : BarcodeScannerFactory
    {
        /// <summary>
        /// Each call builds a new, separate scanner, so callers that want one shared reader must
        /// keep the returned instance.
        /// </summary>
        public override BarcodeScanner GetBarcodeScanner()
        {
            return new IntermecBarcodeScanner();
        }
    }
    public class IntermecBarcodeScanner : BarcodeScanner
    {

        /// <summary>
        /// Null until Initialize or the Reader property creates it, and null again after Terminate;
        /// Initialize, Reader and Terminate all read and write this same field.
        /// </summary>
        private global::Intermec.DataCollection.BarcodeReader reader;
        /// <summary>
        /// Set only by Initialize and cleared only by Terminate; it keeps the BarcodeRead handler
        /// from being attached twice to the same reader.
        /// </summary>
        private bool readerHooked;
        /// <summary>
        /// Returns false and changes nothing if an initialized reader already exists, so a second call cannot
        /// attach a second BarcodeRead handler. Decoders are set each time a new reader is created.
        /// </summary>
        public override bool Initialize()
        {
            
            if (reader != null && readerHooked)
                return false;
            if (reader == null)
                reader = new global::Intermec.DataCollection.BarcodeReader();
            reader.BarcodeRead += new BarcodeReadEventHandler(reader_BarcodeRead);
            readerHooked = true;
       
            // This runs after the handler is attached and readerHooked is set, so an exception
            // from the settings write leaves Initialize half done, and a later call returns false
            // instead of retrying.
            IntermecScannerSettings.EnableDecoders();


           return true;
        }

        private void reader_BarcodeRead(object sender, global::Intermec.DataCollection.BarcodeReadEventArgs bre)
        {
            // Null or empty buffers are dropped, so subscribers never get a zero-length scan.
            if (!string.IsNullOrEmpty(bre.strDataBuffer))
            {
                OnBarcodeScan(new BarcodeScannerEventArgs(bre.strDataBuffer.ToCharArray()));
            }
        }


        public override void Start()
        {
            // This uses reader directly, so calling it before Initialize or after Terminate
            // dereferences null.
            reader.ThreadedRead(true);

        }

        public override void Stop()
        {
            // This has the same precondition as Start: the reader must exist.
            reader.ThreadedRead(false);
        }

        /// <summary>
        /// reader is disposed and set to null, so a later Initialize creates a new one.
        /// </summary>
        public override void Terminate()
        {
            // The null check lets Terminate run more than once, for example from Dispose after an
            // explicit Terminate.
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
                readerHooked = false;
            }
        }

        /// <summary>
        /// When disposing is false nothing is released; only the managed path ends up in Terminate.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Terminate();
            }
        }


        /// <summary>
        /// Creates a reader without hooking BarcodeRead, which lets device queries work before
        /// Initialize. If it runs first, Initialize reuses that reader and hooks BarcodeRead.
        /// </summary>
        private global::Intermec.DataCollection.BarcodeReader Reader
        {
            get
            {
                if (reader == null)
                    reader = new global::Intermec.DataCollection.BarcodeReader();
                return reader;
            }
        }
        /// <summary>
        /// Keys are port names and values are friendly names; Add throws if two devices report the
        /// same port name. Reading this property creates a reader through Reader when none exists,
        /// without hooking BarcodeRead.
        /// </summary>
        public override Dictionary<string, string> AvailableDevices
        {
            get
            {
                Dictionary<string, string> devices = new Dictionary<string, string>();

                if (Reader.Devices != null)
                {
                    foreach (global::Intermec.DataCollection.Device device in Reader.Devices)
                    {
                        devices.Add(device.PortName, device.FriendlyName);
                    }
                }
                else
                {
                    // With no device list, callers still get exactly one entry, "default" mapped
                    // to "default".
                    devices.Add("default", "default");
                }

                return devices;
            }
        }

        public override Dictionary<string, bool> SupportedDecoders
        {
            // Each read asks the device again through ITCSSApi; nothing is cached, and a failed
            // query gives an empty dictionary.
            get { return  IntermecScannerSettings.GetEnabledScanners();}
        }
    }




    public class IntermecScannerSettings
    {

        /// <summary>
        /// The template nests one Group per symbology under Scanners instance 0 and Symbologies,
        /// each with empty Field elements. The Field Name values are the keys of
        /// GetEnabledScanners' result and the names that the scannerDecoders setting must match.
        /// </summary>
        public  const string GetIntermecScannerInfoXML = @" <Subsystem Name=""Data Collection"">
	<Group Name=""Scanners"" Instance=""0"">
		<Group Name=""Symbologies"">
			<Group Name=""Code 39"">
				<Field Name=""Enable Code 39"" />
			</Group>
			<Group Name=""UPC/EAN"">
				<Field Name=""Enable UPC A"" />
				<Field Name=""Enable UPC E"" />
				<Field Name=""Enable EAN 8"" />
				<Field Name=""Enable EAN 13"" />
				<Field Name=""Enable UPC-E1"" />
			</Group>
			<Group Name=""Code 128"">
				<Field Name=""Enable Code 128"" />
                <Field Name=""EAN 128"" />
				<Field Name=""ISBT 128"" />
			</Group>
			<Group Name=""Interleaved 2 of 5"">
				<Field Name=""Enable I 2 of 5"" />
			</Group>
			<Group Name=""Code 93"">
				<Field Name=""Enable Code 93"" />
			</Group>
			<Group Name=""Codabar"">
				<Field Name=""Enable Codabar"" />
			</Group>
			<Group Name=""Code 2 of 5"">
				<Field Name=""Enable Code 2 of 5"" />
			</Group>
			<Group Name=""MSI"">
				<Field Name=""Enable MSI"" />
			</Group>
			<Group Name=""Plessey"">
				<Field Name=""Enable Plessey"" />
			</Group>
			<Group Name=""Code 11"">
				<Field Name=""Enable Code 11"" />
			</Group>
			<Group Name=""Matrix 2 of 5"">
				<Field Name=""Enable Matrix 2 of 5"" />
			</Group>
			<Group Name=""Telepen"">
				<Field Name=""Enable Telepen"" />
			</Group>
			<Group Name=""PDF417"">
				<Field Name=""Enable PDF417"" />
			</Group>
			<Group Name=""Micro PDF417"">
				<Field Name=""Enable Micro PDF417"" />
			</Group>
			<Group Name=""Maxicode"">
				<Field Name=""Enable Maxicode"" />
			</Group>
			<Group Name=""DataMatrix"">
				<Field Name=""Enable DataMatrix"" />
			</Group>
			<Group Name=""QR Code"">
				<Field Name=""Enable QR Code"" />
			</Group>
			<Group Name=""RSS 14"">
				<Field Name=""Enable RSS 14"" />
			</Group>
			<Group Name=""RSS Limited"">
				<Field Name=""Enable RSS Limited"" />
			</Group>
			<Group Name=""RSS Expanded"">
				<Field Name=""Enable RSS Expanded"" />
			</Group>
			<Group Name=""Codablock A"">
				<Field Name=""Enable Codablock A"" />
			</Group>
			<Group Name=""Codablock F"">
				<Field Name=""Enable Codablock F"" />
			</Group>
			<Group Name=""EAN.UCC Composite"">
				<Field Name=""Enable EAN.UCC Composite A/B"" />
				<Field Name=""Enable EAN.UCC Composite C"" />
			</Group>
			<Group Name=""Postnet"">
				<Field Name=""Enable Postnet"" />
			</Group>
			<Group Name=""Planet"">
				<Field Name=""Enable Planet"" />
			</Group>
			<Group Name=""BPO"">
				<Field Name=""Enable BPO"" />
			</Group>
			<Group Name=""CanadaPost"">
				<Field Name=""Enable CanadaPost"" />
			</Group>
			<Group Name=""AustraliaPost"">
				<Field Name=""Enable AustraliaPost"" />
			</Group>
			<Group Name=""JapanPost"">
				<Field Name=""Enable JapanPost"" />
			</Group>
			<Group Name=""DutchPost"">
				<Field Name=""Enable DutchPost"" />
			</Group>
			<Group Name=""ChinaPost"">
				<Field Name=""Enable ChinaPost"" />
			</Group>
			<Group Name=""KoreanPost"">
				<Field Name=""Enable KoreanPost"" />
			</Group>
			<Group Name=""SwedenPost"">
				<Field Name=""Enable SwedenPost"" />
			</Group>
			<Group Name=""Infomail"">
				<Field Name=""Enable Infomail"" />
			</Group>
			<Group Name=""Aztec"">
				<Field Name=""Enable Aztec"" />
			</Group>
			<Group Name=""TLC 39"">
				<Field Name=""Enable TLC 39"" />
			</Group>
		</Group>
	</Group>
</Subsystem>";

        /// <summary>
        /// The result stays empty when the call fails or returns any non-success code; exceptions
        /// are logged and not rethrown.
        /// </summary>
        public static Dictionary<string, bool> GetEnabledScanners()
        {
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            try
            {
                using (ITCSSApi api = new ITCSSApi())
                {
                    // The capacity and the size both equal 1,024,000 characters; size is passed by
                    // ref, so the API can report back through it.
                    StringBuilder buffer = new StringBuilder(1024 * 1000); // max size of buffer
                    int size = 1024 * 1000;

                    uint ret = api.Get(GetIntermecScannerInfoXML, buffer, ref size, 0);

                    // Any other return code leaves the result empty and logs nothing.
                    if (ret == ITCSSErrors.E_SS_SUCCESS)
                    {
                        using (StringReader sw = new StringReader(buffer.ToString()))
                        {
                            using (XmlReader r = XmlReader.Create(sw))
                            {
                                while (r.Read())
                                {
                                    if (r.NodeType == XmlNodeType.Element)
                                    {
                                        // ReadElementContentAsString leaves the reader on the node
                                        // after the Field's end tag. This while loop lets a Field
                                        // that follows directly be handled at once, so the outer
                                        // Read does not skip past it. When the next node is
                                        // whitespace, the loop ends and the outer Read moves on.
                                        while (r.NodeType == XmlNodeType.Element && r.LocalName == "Field")
                                        {
                                            string fieldName = r.GetAttribute("Name");
                                            string fieldValue = r.ReadElementContentAsString();

                                            // Only "1" and "Y" map to true; empty, "0", "N" and
                                            // any other text map to false. A repeated field name
                                            // overwrites its earlier value. Example: a Field named
                                            // "Enable Code 39" with content 1 becomes true.
                                            if (string.IsNullOrEmpty(fieldValue) || fieldValue == "0" || fieldValue == "N")
                                                result[fieldName] = false;
                                            else if (fieldValue == "1")
                                                result[fieldName] = true;
                                            else if (fieldValue == "Y")
                                                result[fieldName] = true;
                                            else
                                                result[fieldName] = false;
                                        }

                                    }

                                }
                            }

                        }
                    }

                }
            }
            catch (Exception exc)
            {
                var log = LogManager.GetLogger("intermec");
                log.ErrorException("errro when reading intermec configuration", exc);
            }
            return result;


        }

        /// <summary>
        /// Example: a setting of "Enable Code 39;Enable QR Code" writes 1 into those two fields and
        /// 0 into every other Field in the template.
        /// </summary>
        public static void EnableDecoders()
        {
            var conf = new PelvoTec.ConfigurationManager();

            var decodersSetting = conf.GetAppSetting("scannerDecoders");
            // Split does no trimming, and Contains matches exactly, so in "Enable Code 39; Enable
            // QR Code" the second entry keeps its leading space and matches no field.
            var decoders = decodersSetting.Split(';');
            var settings = new XmlWriterSettings();
            settings.Indent = true;
            // With CloseOutput set, disposing the XmlWriter also closes the StreamWriter before
            // its own using block ends.
            settings.CloseOutput = true;

            // This relative path resolves against the current directory, and each call overwrites
            // the file.
            using (StreamWriter w = new StreamWriter("terefere.txt"))
            {
                using (XmlWriter writer = XmlWriter.Create(w, settings))
                {
                    writer.WriteStartDocument();
                    // The root DevInfo element with Action="Set" wraps the copied Subsystem tree.
                    writer.WriteStartElement("DevInfo");
                    writer.WriteAttributeString("Action", "Set");
                    using (StringReader sw = new StringReader(GetIntermecScannerInfoXML))
                    {
                        using (XmlReader r = XmlReader.Create(sw))
                        {
                            while (r.Read())
                            {
                                switch (r.NodeType)
                                {
                                    case XmlNodeType.Element:
                                        if (r.LocalName == "Field")
                                        {
                                            writer.WriteStartElement(r.Prefix, r.Name, r.NamespaceURI);
                                            // The Name attribute is read before
                                            // ReadElementContentAsString because that call moves
                                            // the reader off the element. It also consumes the
                                            // Field's end, so the EndElement case never sees it.
                                            string fieldName = r.GetAttribute("Name");
                                            r.ReadElementContentAsString();
                                            // Only Name is carried over to the written Field; its
                                            // value is then replaced by 1 or 0.
                                            writer.WriteAttributeString("Name", fieldName);
                                            if (decoders.Contains(fieldName))
                                                writer.WriteString("1");
                                            else
                                                writer.WriteString("0");
                                            writer.WriteEndElement();
                                        }
                                        else
                                        {
                                            writer.WriteStartElement(r.Prefix, r.Name, r.NamespaceURI);
                                            writer.WriteAttributes(r, true);
                                            // An empty element has no EndElement node on the
                                            // reader, so it is closed here; other elements are
                                            // closed by the EndElement case.
                                            if (r.IsEmptyElement)
                                                writer.WriteEndElement();
                                        }

                                        break;
                                    case XmlNodeType.EndElement:
                                        // WriteFullEndElement always writes an explicit closing
                                        // tag, never a self-closing form.
                                        writer.WriteFullEndElement();
                                        break;
                                    case XmlNodeType.ProcessingInstruction:
                                    case XmlNodeType.XmlDeclaration:
                                        writer.WriteProcessingInstruction(r.Name, r.Value);
                                        break;
                                    case XmlNodeType.Whitespace:
                                        writer.WriteWhitespace(r.Value);
                                        break;
                                    // Text, comments and other node kinds are not copied.
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                    // This closes DevInfo, the one element not opened from the template.
                    writer.WriteEndElement();
                }
            }

            // The return value of ConfigFromFile is discarded and every exception is swallowed, so
            // Initialize gets no sign of whether the decoders were applied.
            try
            {
                using (var api = new ITCSSApi())
                {
                    StringBuilder buffer = new StringBuilder(1024 * 1000); // max size of buffer
                    int size = 1024 * 1000;


                    // The file just written is passed as the first argument, together with a
                    // second file name and a buffer sized like the one in GetEnabledScanners.
                    api.ConfigFromFile("terefere.txt", "terefere1.txt", buffer, ref size, 0);
                }
            }
            catch { }

        }

    }

}
