namespace CylaLia.WebAPI.Model.UI
{
    /// <summary>
    /// Base of the controls a form description shows (see ImageFormItem).
    /// </summary>
    public class FormItem
    {
    }
}
