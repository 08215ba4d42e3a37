using CylaLia.WebAPI.Model.UI.AppDescription.Forms;

namespace CylaLia.WebAPI.Model.UI.AppDescription
{
    /// <summary>
    /// The application description the server sends from api/Initializations: its forms (the
    /// first is the main menu), what runs at start-up and the formats the client shows data in.
    /// </summary>
    public class CT_Application
    {
        public CT_Application()
        {
            // The factors are computed by the client from the screen size; until then the layout
            // is used as the server sends it.
            WidthFactor = 1;
            HeightFactor = 1;
        }

        /// <summary>
        /// Timeout of every request to the server, in seconds.
        /// </summary>
        public int ClientTimeOutSecond { get; set; }

        public Form[] Forms { get; set; }

        public Initialization Initialization { get; set; }

        /// <summary>
        /// Screen width divided by the width the layout was made for.
        /// </summary>
        public double WidthFactor { get; set; }

        /// <summary>
        /// Screen height divided by the height the layout was made for.
        /// </summary>
        public double HeightFactor { get; set; }

        /// <summary>
        /// Date format with '-' as its separator, e.g. "dd-MM-yyyy"; DateSeparator replaces the
        /// '-' on screen (see DateTimeParser).
        /// </summary>
        public string DateFormat { get; set; }

        public string DateSeparator { get; set; }

        public int QuantityPrecision { get; set; }

        /// <summary>
        /// Format for quantities, e.g. "{0:N2}".
        /// </summary>
        public string QuantityPrecisionFormat { get; set; }

        /// <summary>
        /// Last year a two-digit year is read as, as in Calendar.TwoDigitYearMax.
        /// </summary>
        public int TwoDigitYearMax { get; set; }
    }
}
