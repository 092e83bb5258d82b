/*
 * Gathers short codes from license entries under HKEY_CLASSES_ROOT\Licenses. GetDesignTimeInfo
 * reads value "0" from each subkey and passes it to Decrypt, which Base64-decodes it and decrypts
 * it with Rijndael. Plaintexts long enough are cut down to a few fixed character positions and
 * joined with commas. GetDesignTimeInfoString builds a throwaway instance and calls
 * GetDesignTimeInfo. The instance caches its key bytes in _iv, so every entry it scans is
 * decrypted with the same bytes.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Microsoft.Win32;

namespace PrinoNex
{
    public class DesignTimeInfo
    {
        public static string GetDesignTimeInfoString()
        {
            DesignTimeInfo info = new DesignTimeInfo();
            return info.GetDesignTimeInfo();
        }

        /// <summary>
        /// Returns the comma-separated codes, or null when no subkey yields a usable value,
        /// including when the Licenses key is absent.
        /// </summary>
        public string GetDesignTimeInfo()
        {
            // Licenses list not provide GetValueKind method. So readed value type always be reg_sz and 
            // registry dword(4bytes) or qword(8bytes) decoding works wrong, because ASCII decoding safely is impossible in this case.
            StringBuilder sb = new StringBuilder();
            try
            {
                using (RegistryKey regKey = Registry.ClassesRoot.OpenSubKey("Licenses"))
                {
                    if (regKey != null)
                    {
                        string[] keyNameArray = regKey.GetSubKeyNames();
                        if (keyNameArray != null)
                        {
                            foreach (string keyName in keyNameArray)
                            {
                                // An exception from any subkey (for example, one that cannot be
                                // opened) ends the whole scan in the catch below, but codes
                                // already appended are still returned.
                                using (RegistryKey lkey = regKey.OpenSubKey(keyName))
                                {
                                    string c1val = lkey.GetValue("0") as string;

                                    if (c1val != null && c1val.Length > 0)
                                    {
                                        // Decrypt returns null rather than throwing for values it
                                        // cannot decode, so such entries are skipped.
                                        string decodedVal = this.Decrypt(c1val);

                                        // More than 21 characters guarantees that index 21, the
                                        // last position read below, exists.
                                        if (decodedVal != null && decodedVal.Length > 21) //  "c1091-1080-13-3221" = 18[Product ID] + 1[Delimiter Char] + 2[YY Year] + 1[ShiftCode Char]
                                        {
                                            // Only the text before the first tab is kept, and it
                                            // may be shorter than the whole, which is why the
                                            // length is checked again.
                                            decodedVal = decodedVal.Split(new char[] { '\t' })[0]; //  "c1091-1080-13-3221" ; Slice OtherProductListPuffer(after TAB delimiter)

                                            if (decodedVal.Length > 21)//  "c1091-1080-13-3221" delimitered with TAB char
                                            {
                                                if (sb.Length > 0) sb.Append(',');
                                                // The code is characters 0–4, then 18–19, then 21 of
                                                // the kept text, so a text of 22 characters gives an
                                                // 8-character code.
                                                sb.Append(decodedVal.Substring(0, 5) + decodedVal.Substring(18, 2) + decodedVal.Substring(21, 1)); //  "c10913" append to String result
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is written to the log through CommonOps before whatever was
                // collected is returned.
                string logInfoStr = GrapeCity.Installers.Ultimate.Operations.CommonOps.GetResourceString("LineLog"); //line
                var lineNum = 57;
                GrapeCity.Installers.Ultimate.Operations.CommonOps.AddToLog(logInfoStr, lineNum.ToString());
                GrapeCity.Installers.Ultimate.Operations.CommonOps.AddToLog(GrapeCity.Installers.Ultimate.Operations.CommonOps.GetResourceString("ExceptionLog"), ex.Message); //Exception
                GrapeCity.Installers.Ultimate.Operations.CommonOps.AddToLog(GrapeCity.Installers.Ultimate.Operations.CommonOps.GetResourceString("TargetsiteLog"), ex.TargetSite.ToString()); //Targetsite
            }

            if (sb.Length <= 0)
                return null;
            return sb.ToString();
        }

        /// <summary>
        /// Returns the decrypted plaintext, or null for null input, skipped input, or any decoding
        /// or decryption failure.
        /// </summary>
        string Decrypt(string cypher)
        {
            string result = null;
            if (cypher != null)
            {
                // Values longer than five characters that start with "c1v01" are not decrypted and
                // give null.
                if (cypher.Length <= 5 || !cypher.StartsWith("c1v01"))
                {
                    try
                    {
                        byte[] data = Convert.FromBase64String(cypher);
                        // The bytes from GetIV are passed as both the key and the IV.
                        using (Rijndael rj = Rijndael.Create())
                        {
                            using (ICryptoTransform t = rj.CreateDecryptor(GetIV(), GetIV()))
                            {
                                using (MemoryStream ms = new MemoryStream(data))
                                {
                                    using (CryptoStream cs = new CryptoStream(ms, t, CryptoStreamMode.Read))
                                    {
                                        using (StreamReader sr = new StreamReader(cs))
                                        {
                                            // StreamReader turns the decrypted bytes into a string
                                            // and returns it directly from inside the using
                                            // blocks.
                                            return sr.ReadToEnd();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Invalid Base64 and padding or key errors from the CryptoStream end up
                        // here.
                        result = null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Filled on the first call to GetIV and reused for every later decryption by this
        /// instance.
        /// </summary>
        byte[] _iv;

        byte[] GetIV()
        {
            if (_iv == null)
                _iv = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_");
            return _iv;
        }
    }
}
