namespace CylaLia.WebAPI.Model.UI.AppDescription.Forms
{
    /// <summary>
    /// One form of the application description: its title, the size its layout was made for and
    /// its items.
    /// </summary>
    public class Form
    {
        public bool Startup { get; set; }

        public string Title { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public Item[] Items { get; set; }
    }
}
