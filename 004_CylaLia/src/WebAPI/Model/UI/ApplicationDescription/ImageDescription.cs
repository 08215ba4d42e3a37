namespace CylaLia.WebAPI.Model.UI.ApplicationDescription
{
    /// <summary>
    /// An image the client needs; Title is its file name in the client's Images folder, fetched
    /// from api/Resources/Images/png/{name without extension} when missing.
    /// </summary>
    public class ImageDescription
    {
        public string Title { get; set; }
    }
}
