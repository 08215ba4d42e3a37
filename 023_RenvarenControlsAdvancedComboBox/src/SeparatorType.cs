namespace Renvaren.Controls.AdvancedComboBox
{
    /// <summary>
    /// Specifies which type of separator is used.
    /// </summary>
    public enum SeparatorType : int
    {
        /// <summary>
        /// No separator
        /// </summary>
        Empty,

        /// <summary>
        /// Horizontal separator
        /// </summary>
        Horizontal,

        /// <summary>
        /// Vertical separator
        /// </summary>
        Vertical
    }
}
