/*
 * Code-behind for a message box view. Message and Title pass straight through to the named text
 * elements. Assigning Buttons builds one Button per label and tags it with its index. A click
 * stores that index in Result before raising ButtonClicked, so handlers can read Result.
 * DefaultButton is read only inside the Buttons setter, so it must be set before Buttons for the
 * highlight to appear.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;

namespace Renvaren.Controls.Internal
{
    public partial class MessageBoxControl : UserControl
    {
        public MessageBoxControl()
        {
            // -1 means no button is highlighted as the default.
            DefaultButton = -1;
            InitializeComponent();
        }

        public string Message
        {
            get { return messageText.Text; }
            set { messageText.Text = value; }
        }

        public string Title
        {
            get { return titleText.Text; }
            set { titleText.Text = value; }
        }

        public System.Collections.Generic.IEnumerable<string> Buttons
        {
            get
            {
                if (buttonList.ItemsSource != null)
                {
                    // This reads the labels back from the generated buttons, and it relies on
                    // ItemsSource still being the List<Button> built by the setter.
                    return ((System.Collections.Generic.IEnumerable<Button>)buttonList.ItemsSource).Select((button) => (string)button.Content);
                }
                return System.Linq.Enumerable.Empty<string>();
            }
            set
            {
                // ToList creates each Button only once, so the ForEach below and ItemsSource share
                // the same instances.
                var buttons = value.Select((text, index) => 
                        {
                            Button button = new Button();
                            button.Content = text;
                            button.Tag = index;
                            return button;
                        }).ToList();
                // Two or fewer buttons sit side by side at a minimum width of 226, and three or
                // more are stacked at 400.
                bool isHorizontal = buttons.Count <= 2;
                buttons.ForEach(btn => 
                    {
                        btn.HorizontalAlignment = HorizontalAlignment.Stretch;
                        btn.MinWidth = isHorizontal? 226: 400;
                        btn.Click += new RoutedEventHandler(button_Click);
                    });

                // A DefaultButton outside 0..Count-1, including the initial -1, leaves every
                // button unhighlighted.
                if (DefaultButton >= 0 && DefaultButton < buttons.Count)
                {
                    buttons[DefaultButton].Background = (Brush)Resources["PhoneAccentBrush"];
                }

                buttonList.ItemsPanel = (ItemsPanelTemplate)Resources[isHorizontal?"horizontalPanelTemplate":"verticalPanelTemplate"];
                buttonList.ItemsSource = buttons;
            }
        }

        event EventHandler m_ButtonClicked;
        public event EventHandler ButtonClicked
        {
            add { m_ButtonClicked += value; }
            remove { m_ButtonClicked -= value; }
        }

        /// <summary>
        /// Null until a button is clicked; after a click it holds that button's zero-based index.
        /// </summary>
        public int? Result
        {
            get;
            set;
        }

        void button_Click(object sender, RoutedEventArgs e)
        {
            // The Tag holds the boxed index set in the Buttons setter, so the unboxing cast to int
            // matches it.
            Result = (int)((Button)sender).Tag;
            if (m_ButtonClicked != null)
            {
                m_ButtonClicked(this, EventArgs.Empty);
            }
        }

        public int DefaultButton
        {
            get;
            set;
        }
    }
}
