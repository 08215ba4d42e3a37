/*
 * Describes an application's start-up for XML serialization. It lists the actions to run on
 * initialization, the actions bound to the scanner, and the images, each as an array whose XML
 * element names the attributes fix.
 */
using System.Xml.Serialization;
using CylaLia.WebAPI.Model.UI.ApplicationDescription;

namespace CylaLia.WebAPI.Model.UI.AppDescription
{
    public class Initialization
    {
        private ActionDescription[] _initializationActions;
        private ActionDescription[] _scannerActions;
        private ImageDescription[] images;

        [XmlArray("initializationActions"), XmlArrayItem("action")]
        public ActionDescription[] InitializationActions
        {
            get { return _initializationActions; }
            set { _initializationActions = value; }
        }

        /// <summary>
        /// Element names differ in casing: initializationActions starts lowercase, while
        /// ScannerActions and Images start uppercase. XML input must match each name exactly.
        /// </summary>
        [XmlArray("ScannerActions"),XmlArrayItem("action")]
        public ActionDescription[] ScannerActions
        {
            get { return _scannerActions; }
            set { _scannerActions = value; }
        }

        [XmlArray("Images"), XmlArrayItem("Image")]
        public ImageDescription[] Images { get => images; set => images = value; }
    }
}
