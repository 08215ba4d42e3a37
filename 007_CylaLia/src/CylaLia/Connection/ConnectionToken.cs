namespace CylaLia.Connection
{
    /// <summary>
    /// The session token from sign-in. While it is registered as a service, every request sends
    /// it in the "token" header.
    /// </summary>
    public class ConnectionToken
    {
        public ConnectionToken(string token)
        {
            Token = token;
        }

        public string Token { get; private set; }
    }
}
