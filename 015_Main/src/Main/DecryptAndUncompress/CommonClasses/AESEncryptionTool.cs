/*
 * Encrypts and decrypts byte arrays with CryptLib. On each call it builds the key by hashing a
 * fixed passphrase to 32 bytes with CryptLib.getHashSha256 and pairs it with a fixed IV. Both
 * methods build the same key and IV, so DecryptData reverses EncryptData. The class also exposes a
 * key and an IV through two properties, and has a PropertyChanged event.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace ZalleRix.CommonClasses
{
    using CryptLib = global::CryptLib.CryptLib;
    public class AESEncryptionTool
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string _key;
        public string _iv;
        
        private void NotifyPropertyChanged(String propertyName)
        {
            // The event is raised only when a handler is attached, because invoking a null
            // delegate would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string EncryptionKey
        {
            get { return _key; }
            set { _key = value; }
        }

        public string EncryptionIV
        {
            get { return _iv; }
            set { _iv = value; }
        }

        public byte[] EncryptData(byte[] plainBytes)
        {
            CryptLib _crypt = new CryptLib();

            string iv = "IV_PLACEHOLDER16";
            string key = CryptLib.getHashSha256("my secret key", 32); //32 bytes

            byte[] encryptedBytes= _crypt.encrypt(plainBytes, key, iv);
            return encryptedBytes;
        }

        public byte[] DecryptData(byte[] encryptedData)
        {
            CryptLib _crypt = new CryptLib();

            string iv = "IV_PLACEHOLDER16";
            string key = CryptLib.getHashSha256("my secret key", 32); //32 bytes

            byte[] decryptedBytes = _crypt.decrypt(encryptedData, key, iv);

            return decryptedBytes;
        }
    }
}
