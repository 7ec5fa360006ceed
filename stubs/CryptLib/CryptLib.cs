// Stand-in for the outside CryptLib library (AES-256-CBC helper), which no registry serves.
// Written from its callers: byte and text encrypt/decrypt with a key and IV, a SHA-256 key hash, and PKencrypt.
using System;
using System.Security.Cryptography;
using System.Text;

namespace CryptLib
{
    public class CryptLib
    {
        public byte[] encrypt(byte[] plainBytes, string key, string iv)
        {
            return Transform(plainBytes, key, iv, true);
        }

        public byte[] decrypt(byte[] encryptedBytes, string key, string iv)
        {
            return Transform(encryptedBytes, key, iv, false);
        }

        public string encrypt(string plainText, string key, string iv)
        {
            return Convert.ToBase64String(encrypt(Encoding.UTF8.GetBytes(plainText), key, iv));
        }

        public string decrypt(string encryptedText, string key, string iv)
        {
            return Encoding.UTF8.GetString(decrypt(Convert.FromBase64String(encryptedText), key, iv));
        }

        // Encrypts text with a key of any length: the key is hashed to 32 bytes, an empty IV means sixteen zero bytes.
        public string PKencrypt(string plainText, string key, string iv)
        {
            return encrypt(plainText, getHashSha256(key, 32), iv);
        }

        // Hex SHA-256 of the text, cut to length characters.
        public static string getHashSha256(string text, int length)
        {
            using (SHA256 sha = SHA256.Create())
            {
                StringBuilder hex = new StringBuilder();
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    hex.Append(b.ToString("x2"));
                string hash = hex.ToString();
                return hash.Length > length ? hash.Substring(0, length) : hash;
            }
        }

        private static byte[] Transform(byte[] data, string key, string iv, bool encrypting)
        {
            using (RijndaelManaged aes = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, KeySize = 256, BlockSize = 128 })
            {
                aes.Key = Fit(key, 32);
                aes.IV = Fit(iv, 16);
                using (ICryptoTransform transform = encrypting ? aes.CreateEncryptor() : aes.CreateDecryptor())
                    return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        private static byte[] Fit(string text, int size)
        {
            byte[] result = new byte[size];
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? "");
            Array.Copy(bytes, result, Math.Min(bytes.Length, size));
            return result;
        }
    }
}
