/*
 * Encrypts and decrypts byte arrays through CryptLib using a key and IV read from App on every
 * call. The key is rebuilt each time by passing App.LanDatayek to CryptLib.getHashSha256 with a
 * length of 32. Both methods derive the key and IV the same way, so data from EncryptData only
 * decrypts with DecryptData while those App values are unchanged.
 */
using System.ComponentModel;

namespace ObbeZa
{
    using CryptLib = global::CryptLib.CryptLib;
    public class AESEncryptionTool
    {
        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion


        public string _key;
        public string _iv;
        public string EncryptionKey
        {
            get { return _key; }
            set
            {
                _key = value;
            }
        }

        public string EncryptionIV
        {
            get { return _iv; }
            set
            {
                _iv = value;
            }
        }
       
        /// <summary>
        /// Uses a fresh CryptLib per call, so no cipher state is kept between calls.
        /// </summary>
        public byte[] EncryptData(byte[] plainBytes)
        {
            CryptLib ecryptTool = new CryptLib();

            var iv = App.LanDataIV;
            var key = CryptLib.getHashSha256(App.LanDatayek, 32);

            return ecryptTool.encrypt(plainBytes, key, iv);
            
        }

        public byte[] DecryptData(byte[] encryptedData)
        {
            CryptLib ecryptTool = new CryptLib();

            var iv = App.LanDataIV;
            var key = CryptLib.getHashSha256(App.LanDatayek, 32);

            return ecryptTool.decrypt(encryptedData, key, iv);
        }
    }
}
