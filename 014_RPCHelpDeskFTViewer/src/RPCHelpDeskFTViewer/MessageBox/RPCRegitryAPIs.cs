/*
 * Encrypts and decrypts strings with AES, using a fixed key and IV built from ASCII literals, and
 * carries the ciphertext as Base64 text. AesHostKeyDecrypt reverses AesHostKeyEncrypt only while
 * both use the same key and IV literals. Both methods return an empty string for null or empty
 * input and, after logging, for any exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace ObbeZa
{
    class RPCRegitryAPIs
    {
        public static string AesHostKeyEncrypt(string plainText)
        {
            string value = string.Empty;
            if (!string.IsNullOrEmpty(plainText))
            {
                try
                {
                    // The ASCII byte count of the key must be a valid AES size (16, 24 or 32
                    // bytes), and the IV must be 16 bytes; otherwise CreateEncryptor throws and
                    // the method returns an empty string.
                    byte[] encKey = System.Text.Encoding.ASCII.GetBytes("AES_HOST_KEY_PLACEHOLDER_32BYTES");
                    byte[] encIV = System.Text.Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");
                    // Default provider settings are CBC mode with PKCS7 padding, so the ciphertext
                    // length is the plaintext byte count rounded up to the next multiple of 16;
                    // for example, 5 bytes become 16 and 16 bytes become 32.
                    using (AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider())
                    {
                        ICryptoTransform transform = aesProvider.CreateEncryptor(encKey, encIV);

                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write))
                            {
                                // StreamWriter writes UTF-8 without a byte order mark; disposing
                                // it also disposes the CryptoStream, which flushes the final
                                // padded block.
                                using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                                {
                                    streamWriter.Write(plainText);
                                }
                                // ToArray runs only after the writer is disposed so the last block
                                // is included; MemoryStream.ToArray still works after the stream
                                // is closed.
                                var encryptedText = memoryStream.ToArray();
                                value = Convert.ToBase64String(encryptedText);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception @ AesHostKeyEncrypt [" + ex.ToString() + "]");
                }
            }
            return value;
        }

        public static string AesHostKeyDecrypt(string encryptedHostkey)
        {
            string value = string.Empty;
            if (!string.IsNullOrEmpty(encryptedHostkey))
            {
                try
                {
                    // Input that is not valid Base64 throws here and ends in the logged empty
                    // result.
                    byte[] cipherBytes = Convert.FromBase64String(encryptedHostkey);
                    byte[] decKey = System.Text.Encoding.ASCII.GetBytes("AES_HOST_KEY_PLACEHOLDER_32BYTES");
                    byte[] decIV = System.Text.Encoding.ASCII.GetBytes("IV_PLACEHOLDER16");

                    using (AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider())
                    {
                        ICryptoTransform transform = aesProvider.CreateDecryptor(decKey, decIV);

                        using (MemoryStream memoryStream = new MemoryStream(cipherBytes))
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
                        {
                            // Padding only adds bytes, so the ciphertext length bounds the
                            // plaintext length and this buffer is large enough; unused bytes stay
                            // zero.
                            byte[] plainBytes = new byte[cipherBytes.Length];
                            cryptoStream.Read(plainBytes, 0, plainBytes.Length);

                            var decryptedText = plainBytes.ToArray();
                            // Trailing zero bytes left in the buffer are trimmed; for example, a
                            // 5-byte plaintext from 16 cipher bytes leaves 11 NULs that TrimEnd
                            // removes.
                            value = System.Text.Encoding.ASCII.GetString(decryptedText, 0, decryptedText.Length).TrimEnd('\0');
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception @ AesHostKeyDecrypt [" + ex.ToString() + "]");
                }
            }
            return value;
        }
    }
}
