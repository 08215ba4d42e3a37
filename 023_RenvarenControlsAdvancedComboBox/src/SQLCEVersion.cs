namespace Renvaren.Controls.AdvancedComboBox
{
    /// <summary>
    /// Specifies which version of Sql Server Compact Edition is used.
    /// </summary>
    public enum SqlCeVersion
    {
        /// <summary>
        /// Uses Sql Server Compact Edition version 3.0
        /// </summary>
        SqlCe30,
        /// <summary>
        /// Uses Sql Server Compact Edition version 3.5
        /// </summary>
        SqlCe35,
    }
}
