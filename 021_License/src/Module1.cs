/*
 * Checks whether a license file on this machine grants use of a named product. ValidateLicenseKey
 * finds an install folder through a per-user registry key, picks one of three license file
 * formats, and returns 0 or 12. Each format's Check method reads the whole file into the caller's
 * licenseKey and passes the text to a matching IsKeyValid method, which compares it against
 * LicenseValidator.GetProductKey's value. GetProductKey here builds a machine key by MD5-hashing
 * the baseboard serial number and formatting the bytes as grouped hex. Signed formats are verified
 * with an RSA public key over SHA-1; the oldest format is decoded by modular exponentiation of
 * 64-bit blocks.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Management;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.Collections.Generic;
using Microsoft.Win32;

internal class Module1 {
    /// <summary>
    /// Turns a Base64 string into uppercase hex with two digits per byte, high nibble first. For
    /// ComputeHash output (16 MD5 bytes plus 4 salt bytes, 20 in all) this gives 40 characters,
    /// split as 8-8-8-8-8 by dashes.
    /// </summary>
    internal static string ComputeKey(string hash) {
        string[] hexDigits = new string[] {
            "0", "1", "2", "3", "4", "5", "6", "7", "8", "9",
            "A", "B", "C", "D", "E", "F"
        };
        string text = "";
        byte[] ba = Convert.FromBase64String(hash);

        for (int index = 0; index < ba.Length; index++)
        {
            byte numByte = ba[index];
            // Example: 0x3C gives byte0 = 3 and byte1 = 12, which appends "3C".
            byte byte0 = (byte) (((int) (numByte & 0xF0)) >> 4);
            byte byte1 = (byte) (numByte & 15u);
            text = text + (hexDigits[(int) byte0] + hexDigits[(int) byte1]);
        }

        // Inserts run from the highest position down so each earlier offset still points into the
        // undashed text. Input shorter than 16 bytes gives fewer than 32 hex characters, and
        // Insert(0x20, ...) then throws ArgumentOutOfRangeException.
        text = text.Insert(0x20, "-").Insert(0x18, "-").Insert(0x10, "-").Insert(8, "-");
        return text;
    }
    /// <summary>
    /// Result layout is MD5(UTF-8 text followed by salt), then the salt itself, all Base64-encoded.
    /// The same text and salt always give the same string.
    /// </summary>
    internal static string ComputeHash(string plainText, byte[] saltBytes) {
        byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
        byte[] saltedBytes = new byte[plainBytes.Length + saltBytes.Length];

        for (int i = 0; i < plainBytes.Length; i++)
        {
            saltedBytes[i] = plainBytes[i];
        }

        for (int i = 0; i < saltBytes.Length; i++)
        {
            saltedBytes[plainBytes.Length + i] = saltBytes[i];
        }

        HashAlgorithm hashAlgorithm = new MD5CryptoServiceProvider();
        byte[] hashBytes = hashAlgorithm.ComputeHash(saltedBytes);
        byte[] resultBytes = new byte[hashBytes.Length + saltBytes.Length];

        for (int i = 0; i < hashBytes.Length; i++)
        {
            resultBytes[i] = hashBytes[i];
        }

        for (int i = 0; i < saltBytes.Length; i++)
        {
            resultBytes[hashBytes.Length + i] = saltBytes[i];
        }

        return Convert.ToBase64String(resultBytes);
    }
    /// <summary>
    /// Builds the machine key from the motherboard serial, so the key changes only when the board
    /// or its reported serial changes.
    /// </summary>
    internal static string GetProductKey() {
        string serialNumber = string.Empty;
        ManagementObjectSearcher searcher = null;
        ManagementObjectCollection.ManagementObjectEnumerator enumerator = null;

        try 
        {
            searcher = new ManagementObjectSearcher("Select * From Win32_BaseBoard");
            enumerator = searcher.Get().GetEnumerator();

            try
            {
                // When WMI returns several baseboard objects, each overwrites serialNumber, so the
                // last one's serial is used. A null property becomes an empty string through
                // Convert.ToString.
                while (enumerator.MoveNext())
                {
                    ManagementObject managementObject = (ManagementObject) enumerator.Current;
                    serialNumber = Convert.ToString(managementObject["SerialNumber"]);
                }
            }
            finally
            {
                IDisposable disposable = enumerator;

                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }
        catch (Exception)
        {
            // Any failure of the WMI query switches to the helper program's stdout, which is an
            // empty string if that fails too.
            serialNumber = GetProductKeyProcess();
        }

        if (string.IsNullOrEmpty(serialNumber))
        {
            // A fixed placeholder keeps hashing deterministic when no serial is found, so such
            // machines all get the same key.
            serialNumber = "SERIALNUMBER";
        }

        byte[] ba = new byte[4];
        ba[0] = 0x00;
        ba[1] = 0x00;
        ba[2] = 0x00;
        ba[3] = 0x00;
        // The fixed four-byte salt is appended after the 16-byte hash, which yields the 20 bytes
        // that ComputeKey expects.
        string text2 = ComputeHash(serialNumber, ba);
        string text = ComputeKey(text2);
        return text;
    }
    /// <summary>
    /// Writes the embedded resource to a fresh temp file, runs it with no window, and returns its
    /// stdout. It returns an empty string on any exception, on a timeout or on a non-zero exit
    /// code.
    /// </summary>
    internal static string GetProductKeyProcess() {
        string tempFile = Path.GetTempFileName();
        Stream resourceStream = null;
        string output = string.Empty;

        try 
        {
            try
            {
                resourceStream = typeof(Renvaren.License.RenvarenLicenseMessage).Assembly.GetManifestResourceStream("LicenseInfo.dat");
                byte[] data = new byte[(int) resourceStream.Length];
                resourceStream.Read(data, 0, data.Length);
                FileStream fileStream = null;

                try 
                {
                    fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
                    fileStream.Write(data, 0, data.Length);
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }

                    fileStream = null;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(tempFile);
                startInfo.RedirectStandardOutput = true;
                startInfo.UseShellExecute = false;
                startInfo.CreateNoWindow = true;
                Process process = Process.Start(startInfo);

                // Output is read only if the process ends within 60 seconds and exits with code 0.
                if (process.WaitForExit(60000) && (process.ExitCode == 0))
                {
                    StreamReader reader = process.StandardOutput;
                    output = reader.ReadToEnd();
                }
                process.Close();
            }
            catch (Exception)
            {
            }
        }
        finally
        {
            if (resourceStream != null)
            {
                resourceStream.Close();
            }

            resourceStream = null;

            // The temp file is deleted in the finally block, so it is removed whether or not the
            // run succeeded.
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }
        }

        return output;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsKeyValid(string productName, string licenseKey) {
        ASCIIEncoding aSCIIEncoding = new ASCIIEncoding();
        string productKey = Renvaren.License.LicenseValidator.GetProductKey();
        RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider();
        ((RSA) rSACryptoServiceProvider).FromXmlString(Renvaren.License.RenvarenLicenseMessage.MsgPublicKey);
        // The signed text uses the caller's productName and the computed key, not the line's own
        // fields. A line that differs only in letter case therefore still needs a signature over
        // the caller's casing.
        string text4 = string.Format("{0};{1}", productName, productKey);
        byte[] data = aSCIIEncoding.GetBytes(text4);
        StringReader reader = null;

        try 
        {
            try
            {
                reader = new StringReader(licenseKey);
                string line = null;

                while (true)
                {
                    line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    string[] parts = line.Split(new char[] { ';' });
                    
                    // Lines without exactly two semicolons are skipped rather than rejected.
                    if (parts.Length != 3)
                    {
                        continue;
                    }

                    if (string.Compare(productName, parts[0], true) != 0)
                    {
                        continue;
                    }

                    if (string.Compare(productKey, parts[1], true) != 0)
                    {
                        continue;
                    }

                    // Invalid Base64 on a matching line throws instead of moving to the next line,
                    // and the catch below wraps that error.
                    byte[] signature = Convert.FromBase64String(parts[2]);
                    
                    if (rSACryptoServiceProvider.VerifyData(data, new SHA1CryptoServiceProvider(), signature))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(Renvaren.License.RenvarenLicenseMessage.MsgLicense, ex);
            }
        }
        finally
        {
            if (reader != null)
            {
                reader.Close();
            }

            reader = null;
        }

        return false;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool CheckLicenseKey(string productName, string licenseFile, ref string licenseKey) {
        StreamReader reader = null;
        bool flag = false;

        try 
        {
            try
            {
                if (!File.Exists(licenseFile))
                {
                    return false;
                }

                reader = new StreamReader(licenseFile);

                if (reader != null)
                {
                    licenseKey = reader.ReadToEnd();
                    flag = IsKeyValid(productName, licenseKey);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(Renvaren.License.RenvarenLicenseMessage.MsgLicense, ex);
            }
        }
        finally
        {
            if (reader != null)
            {
                reader.Close();
            }

            reader = null;
        }

        return flag;
    }
    /// <summary>
    /// Returns 0 when the chosen license file validates and 12 when it does not. It throws when no
    /// registry key is found. MsgProductMFT2010 is treated as MsgProductMFT.
    /// </summary>
    internal static uint ValidateLicenseKey(string productName, ref string licenseKey) {
        if (string.Compare(productName, Renvaren.License.RenvarenLicenseMessage.MsgProductMFT2010, true) == 0)
        {
            productName = Renvaren.License.RenvarenLicenseMessage.MsgProductMFT;
        }

        string text8 = string.Format("{0}{1}", Renvaren.License.RenvarenLicenseMessage.MsgKeyName, productName);
        RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(text8);
        if (registryKey == null)
        {
            if (string.Compare(productName, Renvaren.License.RenvarenLicenseMessage.MsgProductMFT, true) == 0)
            {
                // Only the MsgProductMFT name gets a second registry lookup, under
                // MsgKeyNameMFT2010. Every other product fails straight away.
                text8 = string.Format("{0}{1}", Renvaren.License.RenvarenLicenseMessage.MsgKeyName, Renvaren.License.RenvarenLicenseMessage.MsgKeyNameMFT2010);
                registryKey = Registry.CurrentUser.OpenSubKey(text8);
            }

            if (registryKey == null)
            {
                throw new Exception(string.Format(Renvaren.License.RenvarenLicenseMessage.MsgRegistryNotFound, productName));
            }
        }

        try 
        {
            // A missing Path value becomes an empty string, so the license file name is then
            // resolved against the current directory.
            string text9 = Convert.ToString(registryKey.GetValue("Path"));
            text9 = Path.Combine(text9, Renvaren.License.RenvarenLicenseMessage.MsgLicenseFile);

            // The old-format file is used when the standard file is absent for MsgProductMFT, or
            // whenever productName equals MsgKeyNameMFT2010, even if the standard file exists.
            if ((!File.Exists(text9) && string.Compare(productName, Renvaren.License.RenvarenLicenseMessage.MsgProductMFT, true) == 0) || string.Compare(productName, Renvaren.License.RenvarenLicenseMessage.MsgKeyNameMFT2010, true) == 0)
            {
                text9 = Convert.ToString(registryKey.GetValue("Path"));
                text9 = Path.Combine(text9, Renvaren.License.RenvarenLicenseMessage.MsgLicenseFileMFTOld);

                if (CheckLicenseKey_MFTOld(text9, ref licenseKey))
                {
                    return 0;
                }
                return 12;
            }

            // For MsgProductMapNavigation, a missing standard file switches to that product's own
            // file and signature format.
            if (!File.Exists(text9) && string.Compare(productName, Renvaren.License.RenvarenLicenseMessage.MsgProductMapNavigation, true) == 0)
            {
                text9 = Convert.ToString(registryKey.GetValue("Path"));
                text9 = Path.Combine(text9, Renvaren.License.RenvarenLicenseMessage.MsgLicenseFileMapNavigation);

                if (CheckLicenseKey_MapNav(text9, ref licenseKey))
                {
                    return 0;
                }
                return 12;
            }

            if (CheckLicenseKey(productName, text9, ref licenseKey))
            {
                return 0;
            }
            return 12;
        }
        finally
        {
            // The registry key is closed on every return path and on exceptions, because all the
            // checks run inside this try block.
            registryKey.Close();
        }
    }
    /// <summary>
    /// Returns the binary digits of no, most significant first, with leading zeros dropped.
    /// Example: no = 6 with noOfBits = 4 gives the digits 0,1,1,0 least significant first. Cutting
    /// after the last '1' leaves "011", and reversing gives "110". A value of 0 gives an empty
    /// array.
    /// </summary>
    internal static char[] D_to_B(int no, int noOfBits) {
        StringBuilder sb = new StringBuilder();

        for (int index = 0; index < noOfBits; index++)
        {
            int num1 = no % 2;
            no = no / 2;
            sb.Append(Convert.ToString(num1));
        }

        string text10 = sb.ToString();
        int lastIndex = text10.LastIndexOf('1');
        text10 = text10.Substring(0, lastIndex + 1);
        char[] bits = text10.ToCharArray();
        Array.Reverse(bits);
        return bits;
    }
    /// <summary>
    /// Decodes the old-format license: each 8-byte block is read as an Int64 in the machine's byte
    /// order. The block is raised to the power given by D_to_B(12248087) modulo 63176429, and the
    /// low byte of the result becomes one character. Empty input yields an empty string. A length
    /// that is not a multiple of 8 also returns an empty string.
    /// </summary>
    internal static string DecodeKey(string licValue) {
        int blockIndex = 0;
        long num1 = 63176429L;
        StringBuilder builder = new StringBuilder();
        List<long> lst = new List<long>();
        byte[] data = Convert.FromBase64String(licValue);
        
        if ((data == null) || ((data.Length % 8) != 0))
        {
            return "";
        }

        for (int index = 0; index < data.Length; index += 8)
        {
            lst.Add(BitConverter.ToInt64(data, index));
        }

        char[] bits = D_to_B(12248087, 64);
        int num4 = bits.Length - 1;
    
        while (blockIndex < lst.Count)
        {
            long item = lst[blockIndex];
            blockIndex = blockIndex + 1;
            long num3 = 1L;

            // Left-to-right square-and-multiply: bits[num4 - index] walks the exponent from its
            // most significant bit. Example with exponent bits "110" and item 2: 1 becomes 2, then
            // 4 becomes 8, then 64, which is 2^6.
            for (int index = num4; index >= 0; index--)
            {
                num3 = (num3 * num3) % num1;
                if (bits[num4 - index] == '1')
                {
                    num3 = (item * num3) % num1;
                }
            }

            // The sbyte cast keeps the low 8 bits. Values 0–127 become the matching ASCII
            // character, while 128–255 become U+FF80–U+FFFF through sign extension.
            builder.Append((char) (sbyte) (int) num3);
        }

        return builder.ToString();
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsKeyValid_MFTOld(string licenseKey) {
        bool result;
        string str = Renvaren.License.LicenseValidator.GetProductKey();
        string text11 = DecodeKey(licenseKey);

        if (str == text11)
        {
            result = true;
        }
        else
        {
            result = false;
        }

        return result;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool CheckLicenseKey_MFTOld(string licenseFile, ref string licenseKey) {
        StreamReader reader = null;
        bool flag = false;

        try 
        {
            try
            {
                if (!File.Exists(licenseFile))
                {
                    return false;
                }

                reader = new StreamReader(licenseFile);

                if (reader != null)
                {
                    licenseKey = reader.ReadToEnd();
                    flag = IsKeyValid_MFTOld(licenseKey);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Renvaren License", ex);
            }
        }
        finally
        {
            if (reader != null)
            {
                reader.Close();
            }

            reader = null;
        }

        return flag;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsKeyValid_MapNav(string licenseKey) {
        string productKey = Renvaren.License.LicenseValidator.GetProductKey();
        byte[] signature = Convert.FromBase64String(licenseKey);
        RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider();
        ((RSA) rSACryptoServiceProvider).FromXmlString(Renvaren.License.RenvarenLicenseMessage.MsgPublicKey);
        ASCIIEncoding aSCIIEncoding = new ASCIIEncoding();
        byte[] data = aSCIIEncoding.GetBytes(productKey);
        return rSACryptoServiceProvider.VerifyData(data, new SHA1CryptoServiceProvider(), signature);
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool CheckLicenseKey_MapNav(string licenseFile, ref string licenseKey) {
        StreamReader reader = null;
        bool flag = false;

        try 
        {
            try
            {
                if (!File.Exists(licenseFile))
                {
                    return false;
                }

                reader = new StreamReader(licenseFile);

                if (reader != null)
                {
                    licenseKey = reader.ReadToEnd();
                    flag = IsKeyValid_MapNav(licenseKey);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(Renvaren.License.RenvarenLicenseMessage.MsgLicense, ex);
            }
        }
        finally
        {
            if (reader != null)
            {
                reader.Close();
            }

            reader = null;
        }

        return flag;
    }
}
