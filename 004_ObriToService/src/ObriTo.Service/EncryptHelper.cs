/*
 * Turns a string into Base64 ciphertext in two stages. First, EncodeString rewrites the text into
 * a padded, rotated form with a length prefix and Base64-encodes it. Then the private Encrypt runs
 * AES-256 in CBC mode with PKCS7 padding over that result. The key comes from the KEY constant and
 * the IV from the viewer machine ID via GetInitVector, so the same input gives the same output on
 * one machine.
 */
using CalvaBex.Common;
using System;
using System.Security.Cryptography;
using System.Text;

namespace ObriTo.Service
{
    public class EncryptHelper
    {        
        private const string KEY = "YOUR_32_CHARACTER_ENCRYPTION_KEY";
        private const int KEY_NO = 4;
        /// <summary>
        /// Any failure is written to the console and reported as an empty string instead of being
        /// thrown.
        /// </summary>
        public string Encrypt(string input)
        {            
            string initVector = GetInitVector();
            try
            {
                return Convert.ToBase64String(Encrypt(input, KEY, initVector));
            }            
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return string.Empty;
        }

        private string AddHash(string input, int hashCount)
        {
            int totalLength = input.Length + hashCount;
            return input.PadRight(totalLength, '#');
        }

        /// <summary>
        /// The zero count is chosen so that the zeros plus the decimal length take ten characters
        /// for inputs shorter than 1000: 9 zeros for lengths 0 to 9, 8 for 10 to 99 and 7 from 100
        /// up.
        /// </summary>
        private string AppendZero(string originalInput)
        {
            string returnStr = string.Empty;
            int length;
            if (originalInput.Length > 99)
            {
                length = 7;
            }
            else if (originalInput.Length > 9)
            {
                length = 8;
            }
            else
            {
                length = 9;
            }
            return returnStr.PadRight(length, '0');
        }

        /// <summary>
        /// Rotates each 4-character block in turn. The input length must be a multiple of 4, which
        /// EncodeString ensures by padding with '#'.
        /// </summary>
        private string SwapText(string swapInput)
        {
            int swapCount = 0;
            string encStr = string.Empty;
            for (; swapCount < swapInput.Length; swapCount += 4)
            {
                string tempStr = Swap(swapInput.Substring(swapCount, 4));
                encStr += tempStr;
            }
            return encStr;
        }

        /// <summary>
        /// Moves the last character to the front, so "abcd" becomes "dabc".
        /// </summary>
        private string Swap(string inputText)
        {
            int strLength = inputText.Length;
            if (inputText.Length <= 1)
            {
                return inputText;
            }
            return inputText.Substring(strLength - 1) + inputText.Substring(0, strLength - 1);
        }

        private string EncodeString(string inputText)
        {
            int strLegth = inputText.Length;
            // For "abcdef", hashCount is 2 and the padded text is "abcdef##". The zeros are
            // "000000000", and the blocks become "dabc" and "#ef#", giving "20000000006dabc#ef#"
            // before Base64. A length already divisible by 4 gives 4 here, which is reset to 0
            // with no padding.
            int hashCount = 4 - strLegth % 4;
            string hashStr;
            if (hashCount >= 4)
            {
                hashCount = 0;
                hashStr = inputText;
            }
            else
            {
                hashStr = AddHash(inputText, hashCount);
            }
            string zeroStr = AppendZero(inputText);
            string swapStr = SwapText(hashStr);
            inputText = hashCount + zeroStr + inputText.Length + swapStr;
            inputText = Convert.ToBase64String(Encoding.UTF8.GetBytes(inputText));
            return inputText;
        }

        private byte[] Encrypt(string plainText, string key, string IV)
        {
            using (AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider())
            {
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;
                aesAlg.BlockSize = 128;
                aesAlg.KeySize = 256;
                // Key and IV bytes are copied into fixed 32-byte and 16-byte arrays. Longer values
                // are cut, and shorter ones leave trailing zero bytes.
                byte[] realKey = new byte[32];
                byte[] _IV = new byte[aesAlg.BlockSize / 8];
                string strParam = EncodeString(plainText);
                byte[] keyBytes = Encoding.UTF8.GetBytes(key);
                byte[] ivBytes = Encoding.UTF8.GetBytes(IV);
                int keyLength = keyBytes.Length;
                if (keyLength > realKey.Length)
                {
                    keyLength = realKey.Length;
                }
                int ivLength = ivBytes.Length;
                if (ivLength > _IV.Length)
                {
                    ivLength = _IV.Length;
                }
                Array.Copy(keyBytes, realKey, keyLength);
                Array.Copy(ivBytes, _IV, ivLength);
                aesAlg.Key = realKey;
                aesAlg.IV = _IV;
                using (ICryptoTransform ct = aesAlg.CreateEncryptor())
                {
                    return ct.TransformFinalBlock(Encoding.UTF8.GetBytes(strParam), 0, strParam.Length);
                }
            }
        }
             
        private string GetInitVector()
        {
            string strMid = SystemUtils.GetViewerLoginMachineID();
            // Machine IDs longer than 16 characters are cut to the first 16; shorter ones are
            // padded with '0' up to 16.
            if (!string.IsNullOrEmpty(strMid) 
                && strMid.Length > 16)
            {
                return strMid.Substring(0, 16);
            }
            return strMid.PadRight(16, '0');
        }
    }    
}
