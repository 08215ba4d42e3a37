/*
 * Outcome codes for actions; Unknown is zero, so an unset value reads as Unknown.
 */
namespace CylaLia.WebAPI.Model.Enums
{
    public enum ActionStatus
    {
        Success = 1, Error = 2, Unknown = 0
    }
}
