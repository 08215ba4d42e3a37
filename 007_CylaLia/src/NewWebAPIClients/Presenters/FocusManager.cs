/*
 * Extracts the field name from a binding string of the form "{Binding BindField=Name}", and
 * returns an empty string for anything else.
 */
using System;
using System.Windows.Forms;

namespace NewWebAPIClients.Presenters
{
    internal class FocusManager
    {
        private string bind_;

        public FocusManager(string bind)
        {
            this.bind_ = bind;
        }

        public string GetByBindField()
        {
            if (string.IsNullOrEmpty(this.bind_))
            {
                return string.Empty;
            }
            string str = this.bind_.TrimStart(new char[] { '{' });
            string[] strArray = str.TrimEnd(new char[] { '}' }).Split(new char[] { '=' });
            // For example, "{Binding BindField = Qty}" splits into "Binding BindField " and "
            // Qty", which returns "Qty". A second '=' gives three parts, which returns an empty
            // string.
            if ((strArray.Length == 2) && strArray[0].Trim().Equals("Binding BindField", StringComparison.InvariantCultureIgnoreCase))
            {
                return strArray[1].Trim();
            }
            return string.Empty;
        }
    }
}
