using System;
using System.Security.Cryptography;
using System.Text;

namespace CalvaBex.Common
{
    // Protects secrets passed between host, viewer and codec: encode for the codec command line,
    // encrypt/decrypt (AES-256-CBC, base64) for session keys and stored personal keys.
    public class CredentialManager
    {
        public static CredentialManager Instance = new CredentialManager();

        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("CalvaBex.Common.CredentialManager"));

        private CredentialManager()
        {
        }

        public string encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        public string encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                byte[] all = new byte[aes.IV.Length + cipher.Length];
                Array.Copy(aes.IV, all, aes.IV.Length);
                Array.Copy(cipher, 0, all, aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(all);
            }
        }

        public string decrypt(string text)
        {
            try
            {
                byte[] all = Convert.FromBase64String(text);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Key;
                    byte[] iv = new byte[16];
                    Array.Copy(all, iv, 16);
                    aes.IV = iv;
                    return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(all, 16, all.Length - 16));
                }
            }
            catch (Exception ex)
            {
                LogWriter.Error("Exception in decrypting credential: " + ex.Message);
                return string.Empty;
            }
        }
    }
}
