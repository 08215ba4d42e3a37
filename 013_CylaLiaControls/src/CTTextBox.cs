/*
 * Extends the touch text box with a right-aligned keyboard button that alternately shows and hides
 * the on-screen input panel through SipShowIM.
 */
using System;
using System.Drawing;
using Renvaren.Controls.CommonControls;

namespace CylaLia.Controls
{
    public class CTTextBox : Renvaren.Controls.CommonControls.TouchTextBox
    {
        /// <summary>
        /// Tracks only this button's clicks: true means the next click shows the panel, and closing
        /// the panel any other way does not update it.
        /// </summary>
        private bool _showKeyboard = true;

        public CTTextBox()
        {
            _showKeyboard = true;
            this.ButtonSpace = 1;
            this.ButtonTextSpace = 0;
            this.ContentMargin = new Rectangle(0, 0, 0, 0);

            TouchTextBoxButton m_btnKeyboard = new TouchTextBoxButton();
            m_btnKeyboard.Image = CylaLia.Controls.Properties.Resources._16_keyboard;
            m_btnKeyboard.ImagePushed = CylaLia.Controls.Properties.Resources._16_keyboard_grey;
            m_btnKeyboard.AutoTransparent = true;
            m_btnKeyboard.Alignment = TouchTextBoxButtonAlignment.Right;
            m_btnKeyboard.Click += new EventHandler(btn_Click);
            this.Buttons.Add(m_btnKeyboard);
            this.BorderStyle = Renvaren.Controls.RenvarenBorderStyle.Standard;
        }

        private void btn_Click(object sender, EventArgs e)
        {

            if (_showKeyboard)
            {

                CylaLia.Tools.CF.Windows.SipShowIM(CylaLia.Tools.CF.Windows.SIPFlags.Show);
            }  
            else
            {
                CylaLia.Tools.CF.Windows.SipShowIM(CylaLia.Tools.CF.Windows.SIPFlags.Hide);
            }
            // Flipped after every click, so starting from true the clicks go show, hide, show, and
            // so on.
            _showKeyboard = !_showKeyboard;
            
        }
    }
}
