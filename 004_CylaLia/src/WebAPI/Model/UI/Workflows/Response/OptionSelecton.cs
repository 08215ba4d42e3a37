using System.Collections.Generic;

namespace CylaLia.WebAPI.Model.UI.Workflows.Response
{
    /// <summary>
    /// Reply of kind "Options": the user picks one option, and the request is sent again with
    /// the option's Key under the parameter name KeyName.
    /// </summary>
    public class OptionSelecton
    {
        public OptionSelecton()
        {
            Options = new List<KeyValuePair<string, string>>();
        }

        public string Title { get; set; }

        public string KeyName { get; set; }

        /// <summary>
        /// Key is sent back, Value is shown.
        /// </summary>
        public List<KeyValuePair<string, string>> Options { get; set; }
    }
}
