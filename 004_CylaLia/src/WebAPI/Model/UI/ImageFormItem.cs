using System.Drawing;

namespace CylaLia.WebAPI.Model.UI
{
    /// <summary>
    /// klasa opisuj¹ca kontrolkê graficzn¹ wyœwietlaj¹c¹ obrazek na formie 
    /// </summary>
    public class ImageFormItem:FormItem
    {
        /// <summary>
        /// obrazek
        /// </summary>
        public Image Image { get; set; }
    }
}
