/*
 * Static helpers: one returns the folder holding the first module of the running assembly. Two
 * overloads return a SHA-1 digest as Base64 text, one hashing a string's UTF-8 bytes and one
 * hashing a stream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Reflection;
namespace BrileRia
{
    public class Utils
    {
        public static string GetApplicationDirectory()
        {
            return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }

        public static string ComputeHashSha1(string data)
        {
            SHA1CryptoServiceProvider sha1Managed = new SHA1CryptoServiceProvider();

            byte[] buffer = Encoding.UTF8.GetBytes(data);

            // SHA-1 always gives 20 bytes, so the Base64 result is always 28 characters ending in
            // a single '='.
            byte[] hash = sha1Managed.ComputeHash(buffer);

            string encoded = Convert.ToBase64String(hash);

            return encoded;
        }
        public static string ComputeHashSha1(Stream data)
        {
            SHA1CryptoServiceProvider sha1Managed = new SHA1CryptoServiceProvider();

            byte[] hash = sha1Managed.ComputeHash(data);

            string encoded = Convert.ToBase64String(hash);

            return encoded;
        }
    }
}
