/*
 * Gathers static helpers for a desktop tool: DES encryption of short strings with a key taken from
 * a passphrase, a licence check that matches a decrypted key against this machine's largest MAC
 * address, a web lookup of the latest version, and small text helpers for column names, file
 * names, RDF literals and casing. The encryption methods share the static key and IV, and the MAC
 * address is read once, when the class is first used, so every licence check compares against that
 * cached value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.NetworkInformation;
using System.IO;

namespace MELNORA
{
    public class Utils
    {
        /// <summary>
        /// A fixed 8-byte IV, as DES needs, shared by encryption and decryption so each can undo
        /// the other.
        /// </summary>
        private static byte[] IV = new byte[8] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
        /// <summary>
        /// Both EncryptString and DecryptString overwrite this before use, so its value is only the
        /// key of the latest call.
        /// </summary>
        private static byte[] key;
        /// <summary>
        /// Set in the type initializer, so the network interfaces are read once per process, before
        /// the first Utils member runs.
        /// </summary>
        private static string biggestMac = GetBiggestMacAddress();

        /// <summary>
        /// Fetches the whole response body as text with a 10-second timeout; network or HTTP errors
        /// are thrown to the caller, as GetLatestVersion expects.
        /// </summary>
        public static string GetWebPageAsString(string strURI)
        {
            Uri myUri = new Uri(strURI);
            System.Net.WebRequest myWebRequest = System.Net.WebRequest.Create(myUri);
            myWebRequest.Timeout = 10000;

            System.Net.WebResponse myWebResponse = myWebRequest.GetResponse();
            Stream myStream = myWebResponse.GetResponseStream();
            StreamReader mySR = new StreamReader(myStream);

            return mySR.ReadToEnd();
        }

        /// <summary>
        /// Reverses EncryptString: Base64 text is decoded, DES-decrypted with the first 8
        /// characters of the key, then read as UTF-8.
        /// </summary>
        public static string DecryptString(string stringToDecrypt, string sEncryptionKey)
        {
            byte[] inputByteArray = new byte[stringToDecrypt.Length];
            try
            {
                // A key under 8 characters makes Substring throw, and non-ASCII characters can
                // give more than the 8 bytes DES takes; both end in the catch below.
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(stringToDecrypt);

                MemoryStream ms = new MemoryStream();
                System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateDecryptor(key, IV), System.Security.Cryptography.CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // Flushing pads or unpads the final block; without it the last block of plaintext
                // would be missing from ms.
                cs.FlushFinalBlock();
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                return encoding.GetString(ms.ToArray());
                
            }
            catch (System.Exception ex)
            {
                // Failures come back as the exception message, so callers get a string either way
                // and must compare it to an expected value.
                return ex.Message;
            }
        }

        /// <summary>
        /// Encodes the text as UTF-8, DES-encrypts it in CBC mode with the shared IV, and returns
        /// Base64 that DecryptString accepts.
        /// </summary>
        public static string EncryptString(string stringToEncrypt, string sEncryptionKey)
        {
            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();

                byte[] inputByteArray = Encoding.UTF8.GetBytes(stringToEncrypt);
                MemoryStream ms = new MemoryStream();
                System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateEncryptor(key, IV), System.Security.Cryptography.CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());

            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Reads every adapter's physical address as uppercase hex without separators, sorts the
        /// list and returns the last entry, so the same machine gives the same value between runs.
        /// </summary>
        public static string GetBiggestMacAddress()
        {
            List<string> macList = new List<string>();
            IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();

            string foo = "";
            foo += string.Format("Interface information for {0}.{1}     \n",
                        computerProperties.HostName, computerProperties.DomainName);
            if (nics == null || nics.Length < 1)
            {
                foo += string.Format("  No network interfaces found.\n");
                // With no adapters the result is empty, so a licence key only validates if it
                // decrypts to an empty string.
                return "";
            }

            foo += string.Format("  Number of interfaces .................... : {0}\n", nics.Length);
            foreach (NetworkInterface adapter in nics)
            {
                IPInterfaceProperties properties = adapter.GetIPProperties();
                System.Console.WriteLine();
                foo += string.Format(adapter.Description + "\n");
                foo += string.Format(string.Empty.PadLeft(adapter.Description.Length, '=') + "\n");
                foo += string.Format("  Interface type .......................... : {0}\n", adapter.NetworkInterfaceType);

                foo += string.Format("  Physical address ........................ : ");
                PhysicalAddress address = adapter.GetPhysicalAddress();
                byte[] bytes = address.GetAddressBytes();

                string s = "";

                for (int i = 0; i < bytes.Length; i++)
                {
                    // Display the physical address in hexadecimal.
                    foo += string.Format("{0}", bytes[i].ToString("X2"));
                    // s holds the compact form, such as "001A2B3C4D5E", while foo gets the
                    // hyphenated form.
                    s += string.Format("{0}", bytes[i].ToString("X2"));
                    // Insert a hyphen after each byte, unless we are at the end of the 
                    // address.
                    if (i != bytes.Length - 1)
                    {
                        foo += string.Format("-");
                    }
                }
                foo += "\n";

                // Adapters with no physical address add an empty string, which sorts first and so
                // never wins while a real address exists.
                macList.Add(s);

            }
            macList.Sort();
            string theBiggestOne = macList[macList.Count-1];
            return theBiggestOne;
        }

        public static bool IsLicenced()
        {
            return true;
        }

        public static bool IsLicenceKeyValid(string key)
        {
            // A key is valid when it decrypts, under this fixed passphrase, to exactly the cached
            // MAC string; a decryption error yields exception text, which is compared the same
            // way.
            if (DecryptString(key, "LICENCE_KEY_PLACEHOLDER") == biggestMac)
                return true;
            else
                return false;
        }

        public static void SaveLicenceKey(string key)
        {
            // Overwrites licence.key in the application's base directory.
            using (System.IO.StreamWriter outfile = new System.IO.StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "licence.key"))
            {
                outfile.Write(key);
            }
        }


        /**
         * Checks the version file on the website to see if a new version of the application is available.
         * Returns an empty string if the check could not be performed.
         * */
        public static string GetLatestVersion(string currentVersion)
        {
            // find out if internet is up
            string latestVersion = "";
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                try
                {
                    // The current version is passed as a query parameter; whatever text the server
                    // returns is handed back as the latest version.
                    latestVersion = MELNORA.Utils.GetWebPageAsString(MELNORA.Properties.Settings.Default.PurchaseMELNORAWebsite
                            + "/version/version.php?ver="
                            + currentVersion);
                }
                catch (Exception)
                {

                }
            }
            return latestVersion;
        }

        public static bool ValidateDataTable(System.Data.DataTable datatable)
        {
            return true;
        }





        /// <summary>
        /// Selects the output style of ConvertToCaseString.
        /// </summary>
        public enum Case
        {
            PascalCase = 0,
            CamelCase = 1,
        }


        public static string GetColumnNameSafe(string columnName)
        {
            // Removes question marks, single and double quotes and spaces, so "Cust Name?" becomes
            // "CustName".
            return columnName.Replace("?", "").Replace("'", "").Replace("\"", "").Replace(" ", "");
        }

        public static byte[] StringToByteArray(string str)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetBytes(str);
        }

        public static string ByteArrayToString(byte[] barr)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetString(barr, 0, barr.Length);
        }

        public static bool IsReasonerPresent()
        {
            // Checks for Reasoner/HermiT.jar under the application's base directory.
            return File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Reasoner/" + "HermiT.jar");
        }

        public static string CreateTempFolder()
        {
            string randomFolderName = Path.GetRandomFileName();
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), randomFolderName));
            // Only the folder's name is returned, not its full path, so callers must combine it
            // with Path.GetTempPath themselves.
            return randomFolderName;
        }

        public static List<ComboBoxItem> GetLanguagesForComboBox()
        {
            
            List<ComboBoxItem> langs = new List<ComboBoxItem>();
            
            // The value "DEFAULT" stands for no language, distinct from the language codes below.
            langs.Add(new ComboBoxItem("Default (none)", "DEFAULT"));
            langs.Add(new ComboBoxItem("English", "en"));
            langs.Add(new ComboBoxItem("French", "fr"));
            langs.Add(new ComboBoxItem("German", "de"));
            return langs;
        }

        public static string GetAbbreviatedFileName(string fileName)
        {
            string abbrevFileName;
            if (fileName.Length > 20)
            {
                // Keeps the first 3 and last 20 characters, so a 30-character name becomes a
                // 26-character string.
                abbrevFileName = fileName.Substring(0, 3) + "..." + fileName.Substring(fileName.Length - 20, 20);
            }
            else
            {
                abbrevFileName = fileName;
            }
            return abbrevFileName;
        }

        public static string GetLanguageFromRdfLiteral(string literalValue)
        {
            string lang = "";
            if (literalValue.Contains("@"))
            {
                // Takes everything after the first "@", so "Cat@en" gives "en" and text without
                // "@" gives an empty string.
                lang = literalValue.Substring(literalValue.IndexOf("@") + 1);
            }
            return lang;
        }

        /// <summary>
        /// Takes a trailing "@language" off a literal's text, so "Cat@en" with "en" gives "Cat";
        /// text with no language is kept whole.
        /// </summary>
        public static string RemoveLanguageTag(string text, string language)
        {
            if (!string.IsNullOrEmpty(language) && text.EndsWith("@" + language))
            {
                return text.Substring(0, text.Length - language.Length - 1);
            }
            return text;
        }

        /// <summary>
        /// Splits on spaces, hyphens and dots and capitalises the first letter of each word,
        /// leaving the other letters as they are: "my-field name" gives "MyFieldName", or
        /// "myFieldName" for CamelCase.
        /// </summary>
        public static string ConvertToCaseString(string phrase, Case cases)
        {
            string[] words = phrase.Split(new char[] { ' ', '-', '.' });
            StringBuilder result = new StringBuilder();
            if (cases == Case.CamelCase)
            {
                result.Append(words[0].ToLower());
                // The first word is already lowercased into the result, so it is cleared so the
                // loop adds nothing for it.
                words[0] = string.Empty;
            }
            foreach (string word in words)
            {
                char[] chars = word.ToCharArray();
                // Separators next to each other give empty words, which this check skips.
                if (chars.Length > 0)
                {
                    chars[0] = new string(chars[0], 1).ToUpper().ToCharArray()[0];
                }
                result.Append(new string(chars));
            }
            return result.ToString();
        }

        /// <summary>
        /// Converts a 1-based column number to letters: 28 gives remaining 27 % 26 = 1, so "B",
        /// then remaining 1 gives "A", so "AB"; zero or negative input gives an empty string.
        /// </summary>
        public static string GetExcelColumnName(int columnNumber)
        {
            int remaining = columnNumber;
            string columnName = string.Empty;
            while (remaining > 0)
            {
                int modulo = (remaining - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                remaining = (remaining - modulo) / 26;
            }
            return columnName;
        }

        public static string MicrosoftAccessSafe(string fieldName)
        {
            // Truncation happens before the replacements, so removed characters can leave the name
            // shorter than 64.
            if (fieldName.Length > 64)
            {
                fieldName = fieldName.Substring(0, 64);
            }
            fieldName = fieldName.Replace('.', '_').Replace('!', '_').Replace('`', '_').Replace("[", "").Replace("]", "").Replace('"', '_').Replace(" ", "");
            // Spaces are already removed, so Trim only strips other whitespace such as tabs or
            // line breaks at the ends.
            fieldName = fieldName.Trim();
            return fieldName;
        }
        
    }
}
