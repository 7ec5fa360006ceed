/*
 * Persists login and host settings to RPCSettings.ini and writes one registry policy value.
 * StoreUserData picks a section by the instant-access flag and writes the user fields. It stores
 * the host key AES-encrypted and Base64-encoded through AesHostKeyEncrypt, which AesHostKeyDecrypt
 * reverses with the same key and IV. It then recomputes ServiceType and ServiceStarted in General
 * Settings from their current values, so its result depends on what earlier calls stored.
 * SetCADPermission works on its own against the current user's registry hive.
 */
using System;
// using ini;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;
// using RPCFTViewer.UtilityClasses;

namespace ObbeZa
{
    class RPCRegitryAPIs
    {
        /// <summary>
        /// All reads and writes go through this IniFile; calls pass key, value, then section.
        /// </summary>
        IniFile ini = new IniFile("RPCSettings.ini");
        /// <summary>
        /// Base64-encodes the UTF-8 bytes and returns the text through the ref parameter; for
        /// example, "ab" becomes "YWI=".
        /// </summary>
        private void EncryptPasswords(string plainPwd, ref string encPwd)
        {
            byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(plainPwd);
            encPwd = System.Convert.ToBase64String(toEncodeAsBytes, 0);
        }

        /// <summary>
        /// Null or empty input returns an empty string without touching the cipher. Any exception
        /// is logged and also yields an empty string, so callers cannot tell a failure from empty
        /// input.
        /// </summary>
        public static string AesHostKeyEncrypt(string plainText)
        {
            string complexEncryptedText = string.Empty;
            if (!string.IsNullOrEmpty(plainText))
            {
                try
                {
                    byte[] originatorKeyBytes = System.Text.Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_32_BYTES________");
                    byte[] originatorVectorBytes = System.Text.Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");

                    using (AesCryptoServiceProvider csp = new AesCryptoServiceProvider())
                    {
                        // With AesCryptoServiceProvider's default CBC mode and PKCS7 padding,
                        // output is a whole number of 16-byte blocks.
                        var encryptor = csp.CreateEncryptor(originatorKeyBytes, originatorVectorBytes);
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            using (var streamWriter = new StreamWriter(cryptoStream))
                            {
                                // The writer and crypto stream are disposed before the buffer is
                                // read because disposal flushes the final padded block; reading
                                // inside the using would lose it.
                                streamWriter.Write(plainText);
                            }

                            // MemoryStream.ToArray still works after the stream is closed by the
                            // CryptoStream.
                            var encrypted = memoryStream.ToArray();
                            complexEncryptedText = Convert.ToBase64String(encrypted);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception @ AesHostKeyEncrypt [" + ex.ToString() + "]");
                }
            }
            return complexEncryptedText;
        }

        /// <summary>
        /// Null or empty input returns an empty string; bad Base64, a wrong key or corrupt padding
        /// throws, and that exception is logged before an empty string is returned.
        /// </summary>
        public static string AesHostKeyDecrypt(string encryptedHostkey)
        {
            string plainText = string.Empty;
            if (!string.IsNullOrEmpty(encryptedHostkey))
            {
                try
                {
                    byte[] cipherTextBytes = Convert.FromBase64String(encryptedHostkey);
                    byte[] originatorKeyBytes = System.Text.Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_32_BYTES________");
                    byte[] originatorVectorBytes = System.Text.Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");

                    using (AesCryptoServiceProvider csp = new AesCryptoServiceProvider())
                    {
                        var decryptor = csp.CreateDecryptor(originatorKeyBytes, originatorVectorBytes);
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // The buffer is sized to the ciphertext, which is never shorter
                                // than the unpadded plaintext.
                                var cleanedBytes = new byte[cipherTextBytes.Length];
                                cryptoStream.Read(cleanedBytes, 0, cleanedBytes.Length);

                                var decrypted = System.Linq.Enumerable.ToArray(cleanedBytes);
                                // Buffer bytes beyond the decrypted length stay zero and are
                                // trimmed. For example, a 5-byte key gives 16 cipher bytes, of
                                // which 5 are filled and 11 trailing zeros are removed.
                                plainText = System.Text.Encoding.UTF8.GetString(decrypted, 0, decrypted.Length).TrimEnd('\0');
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception @ AesHostKeyDecrypt [" + ex.ToString() + "]");
                }
            }
            return plainText;
        }

        public string AesHostKeyEncryption(string plainPwd)
        {
            return string.Empty;

        }

        /// <summary>
        /// password, hostKey and scriptHostDesc feed calls that need non-null strings (GetBytes,
        /// the cipher's null check, Trim).
        /// </summary>
        public void StoreUserData(string username, string password, string hostdesc, string hostKey, string hostID, Boolean rememberMe, bool isNewUser, string scriptHostDesc, bool bInstantAccess, bool disable = false, string client_signature = "")
        {
            string nameSection = "RegSettings";
            // Instant access writes to its own section, so regular and instant settings are kept
            // apart.
            if (bInstantAccess)
            {
                nameSection = "RegSettings Instant";
            }
            ini.Write("Username", username, nameSection);
            // The signature is stored only for instant access with a non-empty value; otherwise
            // any earlier Sig is left as it was.
            if (bInstantAccess && client_signature != string.Empty) { ini.Write("Sig", client_signature, nameSection); }

            string strpassWord = "";
            EncryptPasswords(password, ref strpassWord);

            // A blank script description is skipped, so an existing ScriptHostDesc is not cleared.
            if (scriptHostDesc.Trim() != string.Empty)
            {
                ini.Write("ScriptHostDesc", scriptHostDesc, nameSection);
            }

            // The password is encoded on every call but stored only in the instant section.
            if (bInstantAccess)
                ini.Write("Password", strpassWord, nameSection);
            ini.Write("Host Description", hostdesc, nameSection);

            string encHostKey = "";
            encHostKey = AesHostKeyEncrypt(hostKey);
            // If encryption fails, an empty string is written here while AesEncrypted is still set
            // to 1.
            ini.Write("Access Password", encHostKey, nameSection);
            ini.Write("AesEncrypted", "1", "General Settings");

            if (isNewUser)
                ini.Write("DynamicExchangeRequired", "true", nameSection);
            else
                ini.Write("DynamicExchangeRequired", "false", nameSection);

            try
            {
                // Errors from removing the old Remember Me entry are ignored.
                ini.DeleteKey("Remember Me", nameSection);
            }
            catch (System.Exception ex) { }

            if (bInstantAccess)
            {
                ini.Write("HostId", hostID, "RegSettings Instant");
            }
            else
            {
                // In regular mode the section name is read from the Username key of section
                // DesktopIconClick, not taken from nameSection.
                ini.Write("HostId", hostID, ini.Read("Username", "DesktopIconClick"));
            }

            // Enabling instant access turns a started ServiceType of 2 or 3 into 3 and anything
            // else into 1. Disabling turns 3 into 2, and any other value into 0 while also
            // clearing ServiceStarted.
            if (bInstantAccess)
            {
                if (disable == false)
                {
                    if (ini.Read("ServiceStarted", "General Settings") == "1")
                    {
                        if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                        {
                            ini.Write("ServiceType", "3", "General Settings");
                        }
                        else
                        {
                            ini.Write("ServiceType", "1", "General Settings");
                        }
                    }
                    else
                    { ini.Write("ServiceType", "1", "General Settings"); }
                }
                else
                {
                    if (ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        ini.Write("ServiceType", "2", "General Settings");
                    }
                    else
                    {
                        ini.Write("ServiceType", "0", "General Settings");
                        ini.Write("ServiceStarted", "0", "General Settings");
                        RPCFTLog.WriteLogFile("@@@@@@ Stopping Service 1");
                    }
                }
            }
            else
            {
                // The regular path mirrors that logic: enabling turns a started 1 or 3 into 3 and
                // anything else into 2, while disabling turns 3 into 1 and anything else into 0
                // with ServiceStarted cleared.
                if (disable == false)
                {
                    if (ini.Read("ServiceStarted", "General Settings") == "1")
                    {
                        if (ini.Read("ServiceType", "General Settings").Trim() == "1" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                        {
                            ini.Write("ServiceType", "3", "General Settings");
                        }
                        else
                        { ini.Write("ServiceType", "2", "General Settings"); }
                    }
                    else
                    { ini.Write("ServiceType", "2", "General Settings"); }
                }
                else
                {
                    if (ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        ini.Write("ServiceType", "1", "General Settings");
                    }
                    else
                    {
                        ini.Write("ServiceType", "0", "General Settings");
                        ini.Write("ServiceStarted", "0", "General Settings");
                        RPCFTLog.WriteLogFile("@@@@@@ Stopping Service 2");
                    }
                }

            }
        }

        /// <summary>
        /// Opens the current user's Policies\System key for writing. If the key is missing, nothing
        /// is written, and every exception is swallowed.
        /// </summary>
        public void SetCADPermission()
        {
            try
            {
                RegistryKey myKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (myKey != null)
                {
                    // Creates a subkey named SoftwareSASGeneration and also sets a value of the
                    // same name on the parent key.
                    myKey.CreateSubKey("SoftwareSASGeneration", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    // An int argument is stored as a REG_DWORD.
                    myKey.SetValue("SoftwareSASGeneration", 1);
                }
            }
            catch (System.Exception ex) {
            }
        }

    }
}
