namespace CylaLia.Connection.DTO
{
    /// <summary>
    /// Reply of api/Identity/Identify. On success Token is set and ErrorMessage is null; on a
    /// wrong user, password or badge Token is null and ErrorMessage says why.
    /// </summary>
    public class IdentityModel
    {
        public string Token { get; set; }

        public string UserNameWMS { get; set; }

        public string UserNameSAP { get; set; }

        public string ErrorMessage { get; set; }
    }
}
