/*
 * Reads a JSON server response, takes out the SAP user name and encrypted password, and returns
 * them as a pair of user name and plain password. Callers reach one shared instance through
 * Manager, which creates it on first use. ExtractSAPCredentials parses and cleans the two fields,
 * then passes the ciphertext to DecryptSAPCredentials. That method Base64-decodes the ciphertext
 * and decrypts it with Triple DES, using a key derived from a fixed string.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System;

namespace CylaLia.Controls.Tools
{
    public class LoginTools
    {
        private static LoginTools _manager;
        public static LoginTools Manager
        {
            get
            {
                if (_manager == null)
                {
                    _manager = new LoginTools();
                }
                return _manager;
            }
        }
        #region Methods
        /// <summary>
        /// extracts sap credentials from string
        /// </summary>
        /// <param name="serverResponse"></param>
        /// <returns></returns>
        public KeyValuePair<string, string> ExtractSAPCredentials(string serverResponse)
        {
            if (serverResponse == null)
            {
                // Null input gives the default pair, whose key and value are both null. When a
                // field is missing, the code below returns a pair of empty strings instead.
                return new KeyValuePair<string, string>();
            }
            string cleanedUsername = string.Empty;
            string cipheredPassword = string.Empty;
            JObject jObject = JObject.Parse(serverResponse);
            // Keys are matched ignoring case, so if the object holds both sapusername and
            // SAPUSERNAME, the one that comes later wins.
            foreach (KeyValuePair<string, JToken> item in jObject)
            {
                if (item.Key.Equals("sapusername", StringComparison.InvariantCultureIgnoreCase))
                {
                    cleanedUsername = item.Value.ToString().Trim('"').Replace("\\\\", "\\");
                }
                if (item.Key.Equals("SapPasswordCrypt", StringComparison.InvariantCultureIgnoreCase))
                {
                    cipheredPassword = item.Value.ToString().Trim('"');
                }
            }
            // No decryption is tried unless both fields are non-empty.
            if (string.IsNullOrEmpty(cleanedUsername) || string.IsNullOrEmpty(cipheredPassword))
            {
                return new KeyValuePair<string, string>("","");
            }

            // Errors such as invalid Base64 or bad padding are not caught here and go on to the
            // caller.
            cipheredPassword = DecryptSAPCredentials(cipheredPassword, true);

            var sapcredentials = new KeyValuePair<string, string>(cleanedUsername, cipheredPassword);

            return sapcredentials;
        }
        /// <summary>
        /// Decrypts password stored in token
        /// </summary>
        /// <param name="cipherString">password</param>
        /// <param name="useHashing">can change depending on implementation</param>
        /// <returns></returns>
        private string DecryptSAPCredentials(string cipherString, bool useHashing)
        {
            byte[] keyArray;
            byte[] toDecryptArray = Convert.FromBase64String(cipherString);

            string key = "SECURITY_KEY_PLACEHOLDER"; //SecurityKey

            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                // MD5 gives a 16-byte hash, which Triple DES accepts as a two-part key.
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();
            }
            else
            {
                // The raw UTF-8 bytes become the key, so the string must encode to 16 or 24 bytes
                // or the Key setter throws.
                keyArray = Encoding.UTF8.GetBytes(key);
            }

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();

            tdes.Key = keyArray;
            // ECB mode and PKCS7 padding must match the settings used to encrypt; otherwise
            // decryption throws or gives wrong text.
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
            tdes.Clear();

            // The decrypted bytes are read as UTF-8 text.
            string plainText = Encoding.UTF8.GetString(resultArray, 0, resultArray.Length);

            return plainText;
        }

        #endregion
    }
}
