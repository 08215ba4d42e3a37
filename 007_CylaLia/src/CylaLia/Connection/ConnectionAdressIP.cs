namespace CylaLia.Connection
{
    /// <summary>
    /// Registered as a service beside ConnectionToken and ConnectionUser at each sign-in.
    /// </summary>
    public class ConnectionAdressIP
    {
    }
}
