/*
 * Does symmetric AES encryption of short secrets to and from Base64 text through one lazily
 * created shared instance. The V2 path reads its key from an ini setting on every call and
 * swallows any failure, returning an empty string. A second path takes the key as an argument and
 * keeps its cipher, key and IV buffers in instance fields. A separate pair of methods only
 * Base64-encodes UTF-16 text and uses no key.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace ViewerHostKeyPopup
{
    public class PerformanceV2
    {
        private static PerformanceV2 _singletonInstance = null;
        private static object _lockObject = new object();

        /// <summary>
        /// These are fixed-size buffers, 32 bytes of key for AES-256 and 16 bytes of IV, and
        /// PKencryptDecrypt copies into them on each call.
        /// </summary>
        private byte[] _key;
        private byte[] _pwd;
        private byte[] _ivBytes;
        private byte[] _iv;
        private AesCryptoServiceProvider _rcipher;
        private UTF8Encoding _enc;

        private enum EncryptMode
        {
            ENCRYPT,
            DECRYPT,
        }

        private PerformanceV2()
        {
            _enc = new UTF8Encoding();
            _rcipher = new AesCryptoServiceProvider();
            _rcipher.Mode = CipherMode.CBC;
            _rcipher.Padding = PaddingMode.PKCS7;
            _rcipher.KeySize = 256;
            _rcipher.BlockSize = 128;
            this._key = new byte[32];
            // BlockSize 128 bits divided by 8 gives a 16-byte IV.
            this._iv = new byte[_rcipher.BlockSize / 8];
            this._ivBytes = new byte[16];
        }

        public static PerformanceV2 Instance
        {
            get
            {
                //Complete singleton design pattern implementation
                if (_singletonInstance == null)
                {
                    //IMP: ensures that lock statement is executed atomically
                    lock (_lockObject)
                    {
                        // Checked again inside the lock so two threads that both saw null before
                        // locking create only one instance.
                        if (_singletonInstance == null)
                        {
                            _singletonInstance = new PerformanceV2();
                        }
                    }
                }
                return _singletonInstance;
            }
        }
        #region PEPFunctions

        public string encryptV2(string secret)
        {
            // Null or empty input returns an empty string without touching the cipher.
            if (secret != null && secret.Length != 0)
            {
                return this.PKencryptDecryptV2(secret, PerformanceV2.EncryptMode.ENCRYPT);
            }
            return string.Empty;
        }

        public string decrypt(string encryptedSecret)
        {
            return decryptV2(encryptedSecret);
        }

        public string decryptV2(string encryptedSecret)
        {
            // There is no empty-input check here; any decoding or decryption error is caught in
            // PKencryptDecryptV2, which then returns an empty string.
            return this.PKencryptDecryptV2(encryptedSecret, PerformanceV2.EncryptMode.DECRYPT);
        }

        /// <summary>
        /// Key bytes are the UTF-8 encoding of the given key, cut to 32, so a 40-byte key uses only
        /// its first 32 bytes. These buffers belong to the single shared instance, so every
        /// caller's key and IV pass through the same fields.
        /// </summary>
        private string PKencryptDecrypt(string _inputText, string _encryptionKey, PerformanceV2.EncryptMode _mode)
        {
            string result = "";
            this._pwd = Encoding.UTF8.GetBytes(_encryptionKey);
            this._ivBytes = new byte[]
		{
			17,
			34,
			51,
			68,
			85,
			102,
			119,
			136,
			17,
			34,
			51,
			68,
			85,
			102,
			119,
			136
		};
            int keyLength = this._pwd.Length;
            if (keyLength > this._key.Length)
            {
                keyLength = this._key.Length;
            }
            int ivLength = this._ivBytes.Length;
            if (ivLength > this._iv.Length)
            {
                ivLength = this._iv.Length;
            }
            Array.Copy(_pwd, _key, keyLength);
            Array.Copy(_ivBytes, _iv, ivLength);
            this._rcipher.Key = this._key;
            this._rcipher.IV = this._iv;
            if (_mode.Equals(PerformanceV2.EncryptMode.ENCRYPT))
            {
                byte[] plainBytes = this._enc.GetBytes(_inputText);
                result = Convert.ToBase64String(this._rcipher.CreateEncryptor().TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
            if (_mode.Equals(PerformanceV2.EncryptMode.DECRYPT))
            {
                // Decryption expects Base64 input; a malformed string throws FormatException,
                // which this method does not catch.
                byte[] bytes = this._rcipher.CreateDecryptor().TransformFinalBlock(Convert.FromBase64String(_inputText), 0, Convert.FromBase64String(_inputText).Length);
                result = this._enc.GetString(bytes);
            }
            return result;
        }

        private string PKencryptDecryptV2(string _inputText, PerformanceV2.EncryptMode _mode)
        {
            string text = string.Empty;
            try
            {
                using (Aes aes = Aes.Create())
                {
                    IniFile iniFile = new IniFile("RPCSettings.ini");
                    // The key setting is read and Base64-decoded on each call, and its ASCII text
                    // becomes the key bytes. Aes accepts only 16, 24 or 32 bytes, so any other
                    // length throws when assigned and the method returns an empty string.
                    byte[] bytes = Convert.FromBase64String(iniFile.Read("SeaPerformance", "General Settings"));
                    string @string = System.Text.Encoding.ASCII.GetString(bytes);
                    aes.Key = Encoding.UTF8.GetBytes(@string);
                    aes.IV = new byte[]
                    {
                    17,
                    34,
                    51,
                    68,
                    85,
                    102,
                    119,
                    136,
                    17,
                    34,
                    51,
                    68,
                    85,
                    102,
                    119,
                    136
                    };
                    if (_mode.Equals(PerformanceV2.EncryptMode.ENCRYPT))
                    {
                        ICryptoTransform cryptoTransform = aes.CreateEncryptor(aes.Key, aes.IV);
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
                            {
                                // Disposing the writer closes the CryptoStream, which writes the
                                // final padded block; reading the MemoryStream before this would
                                // miss that block.
                                using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                                {
                                    streamWriter.Write(_inputText);
                                }
                                text = Convert.ToBase64String(memoryStream.ToArray());
                            }
                        }
                    }
                    else
                    {
                        byte[] array = Convert.FromBase64String(_inputText);
                        ICryptoTransform cryptoTransform2 = aes.CreateDecryptor(aes.Key, aes.IV);
                        using (MemoryStream memoryStream2 = new MemoryStream(array))
                        {
                            using (CryptoStream cryptoStream2 = new CryptoStream(memoryStream2, cryptoTransform2, CryptoStreamMode.Read))
                            {
                                using (StreamReader streamReader = new StreamReader(cryptoStream2))
                                {
                                    // Reads the decrypted bytes back as text; a wrong key or
                                    // damaged input usually fails the PKCS7 padding check and
                                    // lands in the catch.
                                    text = streamReader.ReadToEnd();
                                }
                            }
                        }
                    }
                }
                return text;
            }
            catch
            {

            }
            // Reached only when the try block threw, returning whatever text held at that point.
            return text;
        }
        #endregion

        /// <summary>
        /// Encodes a value using Base64 algorithm.
        /// </summary>
        /// <param name="secret">Raw secret to be encoded</param>
        /// <returns>Encoded secret</returns>
        public string encode(string secret)
        {
            // Uses UTF-16 (Encoding.Unicode), not UTF-8, so "A" becomes bytes 41 00 and encodes to
            // "QQA="; only decode reverses it correctly.
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(secret));
        }

        /// <summary>
        /// Decodes a value using Base64 algorithm.
        /// </summary>
        /// <param name="encodedSecret">Encoded secret to be decoded</param>
        /// <returns>Raw secret</returns>
        public string decode(string encodedSecret)
        {
            // Throws FormatException on input that is not valid Base64 and ArgumentNullException
            // on null, and nothing here catches either.
            byte[] raw = Convert.FromBase64String(encodedSecret);
            return Encoding.Unicode.GetString(raw);
        }
    }
}
