namespace CylaLia.Tools.CF
{
    public class WebUtility
    {
        /// <summary>
        /// Encodes a value for a URL (a space becomes "+", other reserved characters %XX).
        /// </summary>
        public static string UrlEncode(string value)
        {
            return System.Net.WebUtility.UrlEncode(value);
        }
    }
}
