namespace Renvaren.Controls
{
    /// <summary>Provide a information to the custom renderer item about the format. </summary>
    public interface IFormattingProvider
    {
        /// <summary>Gets or sets the format string of field..</summary>
        string FormatString { get; }
        /// <summary>Gets or sets the text, for the null value.</summary>
        string NullText { get; }
    }
}
