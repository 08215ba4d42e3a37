namespace Renvaren.Controls.MessageBox
{
    /// <summary>
    /// One choice of a <see cref="MessageBoxEx"/> menu: the text on its button and the tag the
    /// menu returns when it is chosen.
    /// </summary>
    public class MenuItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MenuItem"/> class.
        /// </summary>
        /// <param name="text">Text of the button.</param>
        /// <param name="tag">Value returned when the item is chosen.</param>
        public MenuItem(string text, object tag)
        {
            Text = text;
            Tag = tag;
            Height = 30;
        }

        /// <summary>
        /// Gets or sets the text of the button.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the value returned when the item is chosen.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Gets or sets the height of the item's button in pixels.
        /// </summary>
        public int Height { get; set; }
    }
}
