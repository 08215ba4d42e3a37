using System.Collections.Generic;using System.Linq;using System.Text;namespace CylaLia.WebAPI.Client.Model
{
    /// <summary>
    /// Value to send with ClientException to specify error so that ming my handle it.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// Defaul value
        /// </summary>
        None = 0,
        /// <summary>
        /// SBO come back as error
        /// </summary>
        ServerError = 1,
        /// <summary>
        /// Something wrong on client side
        /// </summary>
        clientError = 2,
        /// <summary>
        /// Flow is beprocess to be broken
        /// </summary>
        Break = 3
    }
}
