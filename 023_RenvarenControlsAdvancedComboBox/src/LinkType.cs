/*
 * Three link states; NotVisited is zero, so it is the default value.
 */
namespace Renvaren.Controls.AdvancedComboBox
{
    internal enum LinkType
    {
        NotVisited = 0,
        Active,
        Visited,
    }
}
