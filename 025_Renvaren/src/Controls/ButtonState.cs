namespace Renvaren.Controls
{
    /// <summary>
    /// The state of a Button.
    /// </summary>
    public enum ButtonState
    {
        /// <summary>
        /// The button is in normal state.
        /// </summary>
        Normal,
        /// <summary>
        /// The button pressed.
        /// </summary>
        Pressed,
        /// <summary>
        /// The button is disabled.
        /// </summary>
        Disabled
    }
}
