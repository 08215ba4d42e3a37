using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Renvaren.Controls.MessageBox
{
    /// <summary>
    /// Modal message boxes for touch screens: a text with buttons, a Yes/Cancel question or a menu
    /// of choices. Each call blocks until the user chooses or closes the box.
    /// </summary>
    public static class MessageBoxEx
    {
        /// <summary>
        /// Shows a text with an OK button.
        /// </summary>
        public static DialogResult Show(string text)
        {
            return Show(text, "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Shows a text and a caption with an OK button.
        /// </summary>
        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Shows a text and a caption with the given buttons and icon; returns the button chosen.
        /// Closing the box counts as Cancel (as OK when OK is the only button).
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            DialogResult[] results = GetResults(buttons);
            using (MessageBoxForm form = new MessageBoxForm(caption, text, icon, false))
            {
                foreach (DialogResult result in results)
                {
                    form.AddButton(GetText(result), 0);
                }
                int defaultIndex = defaultButton == MessageBoxDefaultButton.Button3 ? 2 : (defaultButton == MessageBoxDefaultButton.Button2 ? 1 : 0);
                form.DefaultIndex = Math.Min(defaultIndex, results.Length - 1);
                int chosen = form.ShowChoice();
                if (chosen >= 0)
                {
                    return results[chosen];
                }
                return Array.IndexOf(results, DialogResult.Cancel) >= 0 || results.Length > 1 ? DialogResult.Cancel : results[0];
            }
        }

        /// <summary>
        /// Shows a menu of choices and returns the tag of the chosen item, or
        /// <paramref name="cancelValue"/> when the box is closed without a choice.
        /// </summary>
        /// <param name="icon">Icon shown beside the title.</param>
        /// <param name="fullScreen">Whether the box fills the screen.</param>
        /// <param name="title">Title of the menu.</param>
        /// <param name="cancelValue">Value returned when nothing is chosen.</param>
        /// <param name="items">The choices, top to bottom.</param>
        public static T Show<T>(MessageBoxIcon icon, bool fullScreen, string title, T cancelValue, params MenuItem[] items)
        {
            using (MessageBoxForm form = new MessageBoxForm(title, null, icon, fullScreen))
            {
                form.Vertical = true;
                foreach (MenuItem item in items)
                {
                    form.AddButton(item.Text, item.Height);
                }
                int chosen = form.ShowChoice();
                if (chosen < 0)
                {
                    return cancelValue;
                }
                return (T)items[chosen].Tag;
            }
        }

        /// <summary>
        /// Asks a question with an approve and a deny button; true when approved, false when
        /// denied or closed.
        /// </summary>
        public static bool ShowYesCancel(string message, bool fullScreen, string approveText, string denialText)
        {
            using (MessageBoxForm form = new MessageBoxForm("", message, MessageBoxIcon.Question, fullScreen))
            {
                form.AddButton(string.IsNullOrEmpty(approveText) ? GetText(DialogResult.Yes) : approveText, 0);
                form.AddButton(string.IsNullOrEmpty(denialText) ? GetText(DialogResult.Cancel) : denialText, 0);
                return form.ShowChoice() == 0;
            }
        }

        /// <summary>
        /// Asks a question with the approve and deny texts given as an array (approve first).
        /// </summary>
        public static bool ShowYesCancel(string message, bool fullScreen, string[] buttonTexts)
        {
            string approveText = (buttonTexts != null && buttonTexts.Length > 0) ? buttonTexts[0] : null;
            string denialText = (buttonTexts != null && buttonTexts.Length > 1) ? buttonTexts[1] : null;
            return ShowYesCancel(message, fullScreen, approveText, denialText);
        }

        private static DialogResult[] GetResults(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new DialogResult[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new DialogResult[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel:
                    return new DialogResult[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new DialogResult[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel:
                    return new DialogResult[] { DialogResult.Retry, DialogResult.Cancel };
                default:
                    return new DialogResult[] { DialogResult.OK };
            }
        }

        private static string GetText(DialogResult result)
        {
            return result.ToString();
        }
    }

    /// <summary>
    /// The modal form behind <see cref="MessageBoxEx"/>: title, optional icon and text, and a row
    /// (or a column, for menus) of buttons. <see cref="ShowChoice"/> returns the index of the
    /// button pressed, or -1 when the form was closed.
    /// </summary>
    internal class MessageBoxForm : Form
    {
        private const int Gap = 8;

        private readonly string m_text;
        private readonly MessageBoxIcon m_icon;
        private readonly bool m_fullScreen;
        private readonly List<Button> m_buttons = new List<Button>();
        private readonly List<int> m_heights = new List<int>();
        private int m_chosen = -1;

        public MessageBoxForm(string title, string text, MessageBoxIcon icon, bool fullScreen)
        {
            m_text = text;
            m_icon = icon;
            m_fullScreen = fullScreen;
            Text = title ?? "";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            KeyPreview = true;
            StartPosition = FormStartPosition.CenterScreen;
            DefaultIndex = -1;
        }

        /// <summary>
        /// Gets or sets whether the buttons are stacked top to bottom (a menu).
        /// </summary>
        public bool Vertical { get; set; }

        /// <summary>
        /// Gets or sets the index of the button that has the focus first, or -1.
        /// </summary>
        public int DefaultIndex { get; set; }

        /// <summary>
        /// Adds a button; a height of 0 uses the default.
        /// </summary>
        public void AddButton(string text, int height)
        {
            Button button = new Button();
            button.Text = text ?? "";
            button.FlatStyle = FlatStyle.Flat;
            button.BackColor = SystemColors.Control;
            int index = m_buttons.Count;
            button.Click += (sender, e) => Choose(index);
            m_buttons.Add(button);
            m_heights.Add(height > 0 ? height : 30);
        }

        /// <summary>
        /// Picks the button at the index (as a tap on it does) and closes the form.
        /// </summary>
        public void Choose(int index)
        {
            if (index < 0 || index >= m_buttons.Count)
            {
                return;
            }
            m_chosen = index;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Shows the form modally and returns the index of the chosen button, or -1.
        /// </summary>
        public int ShowChoice()
        {
            m_chosen = -1;
            BuildLayout();
            Form owner = Form.ActiveForm;
            if (owner != null && owner != this && owner.Visible)
            {
                StartPosition = FormStartPosition.CenterParent;
                ShowDialog(owner);
            }
            else
            {
                ShowDialog();
            }
            return m_chosen;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                Close();
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (DefaultIndex >= 0 && DefaultIndex < m_buttons.Count)
            {
                m_buttons[DefaultIndex].Focus();
            }
        }

        private void BuildLayout()
        {
            SuspendLayout();
            Rectangle screen = Screen.PrimaryScreen.WorkingArea;
            int width = m_fullScreen ? screen.Width : Math.Min(screen.Width - 2 * Gap, 360);
            int inner = width - 2 * Gap;
            int y = Gap;
            int x = Gap;

            // The title is shown inside the box as well, since a handheld shell (or no window
            // manager) may not draw the caption.
            if (!string.IsNullOrEmpty(Text))
            {
                Label title = new Label();
                title.Text = Text;
                title.Font = new Font(Font, FontStyle.Bold);
                title.Location = new Point(Gap, y);
                title.Size = new Size(inner, title.PreferredHeight);
                Controls.Add(title);
                y = title.Bottom + Gap;
            }

            Icon icon = GetIcon(m_icon);
            if (icon != null)
            {
                PictureBox picture = new PictureBox();
                picture.Image = icon.ToBitmap();
                picture.SizeMode = PictureBoxSizeMode.AutoSize;
                picture.Location = new Point(Gap, y);
                Controls.Add(picture);
                x = picture.Right + Gap;
            }

            if (!string.IsNullOrEmpty(m_text))
            {
                Label label = new Label();
                label.Text = m_text;
                label.Location = new Point(x, y);
                int labelWidth = width - x - Gap;
                using (Bitmap bitmap = new Bitmap(1, 1))
                using (Graphics gr = Graphics.FromImage(bitmap))
                {
                    Size size = Size.Ceiling(gr.MeasureString(m_text, Font, labelWidth));
                    label.Size = new Size(labelWidth, Math.Max(size.Height + 4, icon != null ? 32 : 0));
                }
                Controls.Add(label);
                y = label.Bottom + Gap;
            }
            else if (icon != null)
            {
                y += 32 + Gap;
            }

            if (Vertical)
            {
                for (int i = 0; i < m_buttons.Count; i++)
                {
                    m_buttons[i].Bounds = new Rectangle(Gap, y, inner, m_heights[i]);
                    y += m_heights[i] + Gap / 2;
                }
                y += Gap / 2;
            }
            else if (m_buttons.Count > 0)
            {
                int buttonWidth = (inner - (m_buttons.Count - 1) * Gap) / m_buttons.Count;
                int height = 0;
                for (int i = 0; i < m_buttons.Count; i++)
                {
                    m_buttons[i].Bounds = new Rectangle(Gap + i * (buttonWidth + Gap), y, buttonWidth, m_heights[i]);
                    height = Math.Max(height, m_heights[i]);
                }
                y += height + Gap;
            }
            Controls.AddRange(m_buttons.ToArray());

            ClientSize = new Size(width, y);
            if (m_fullScreen)
            {
                StartPosition = FormStartPosition.Manual;
                Bounds = screen;
            }
            ResumeLayout();
        }

        private static Icon GetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    return SystemIcons.Error;
                case MessageBoxIcon.Question:
                    return SystemIcons.Question;
                case MessageBoxIcon.Warning:
                    return SystemIcons.Warning;
                case MessageBoxIcon.Information:
                    return SystemIcons.Information;
                default:
                    return null;
            }
        }
    }
}
