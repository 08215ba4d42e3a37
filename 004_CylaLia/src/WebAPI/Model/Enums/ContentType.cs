/*
 * Content categories; None is zero, so default values mean no content type.
 */
namespace CylaLia.WebAPI.Model.Enums
{
    public enum ContentType
    {
        None = 0, workflow = 1, BusinessItem = 2, Message = 3, InputForm = 4
    }
}
