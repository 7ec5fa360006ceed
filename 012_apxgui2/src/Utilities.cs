/*
 * Provides a WPF helper that climbs from an element to its nearest ancestor of a requested type,
 * and a class that encrypts and decrypts byte arrays through CryptLib. The helper is an extension
 * method on DependencyObject that calls itself once per level until it finds a match or runs out
 * of parents. Both crypto methods build the key and IV the same way on every call, so DecryptData
 * can read back the output of EncryptData.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using CryptLib;

namespace ObbeZa
{
    public static class VisualHelperClass
    {
        /// <summary>
        /// Each step tries the visual parent first and falls back to the logical Parent when none
        /// exists; the fallback requires the element to be a FrameworkElement. A match is the exact
        /// type or any subclass of it. Null comes back for a null element or when the top of the
        /// tree is reached.
        /// </summary>
        public static T GetParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            Type type = typeof(T);
            if (element == null) return null;

            var parent = VisualTreeHelper.GetParent(element);

            if (parent == null && ((FrameworkElement)element).Parent != null)
            {
                parent = ((FrameworkElement)element).Parent;
            }

            if (parent == null) return null;

            if (parent.GetType() == type || parent.GetType().IsSubclassOf(type))
                return parent as T;

            return parent.GetParentOfType<T>();
        }
    }

    public class AESEncryptionTool
    {
        public string _key = null;
        public string _iv = null;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string EncryptionKey
        {
            get
            { 
                return _key; 
            }
            set
            { 
                _key = value; 
            }
        }

        public string EncryptionIV
        {
            get
            { 
                return _iv; 
            }
            set
            { 
                _iv = value; 
            }
        } 

        public byte[] EncryptData(byte[] plainBytes)
        {
            // A new CryptLib instance is created on each call. The key is a SHA-256-derived string
            // of length 32, and DecryptData derives the same key from the same inputs.
            CryptLib.CryptLib crypt = new CryptLib.CryptLib();
            string iv = "YOUR_16_CHAR_IV_";
            string key = CryptLib.CryptLib.getHashSha256("YOUR_SECRET_KEY", 32); //256 hash

            // encrypt
            byte[] encryptedData = crypt.encrypt(plainBytes, key, iv);

            return encryptedData;
        }

        public byte[] DecryptData(byte[] encryptedData)
        {
            CryptLib.CryptLib crypt = new CryptLib.CryptLib();
            string iv = "YOUR_16_CHAR_IV_";
            string key = CryptLib.CryptLib.getHashSha256("YOUR_SECRET_KEY", 32); //256 hash

            //decrypt
            byte[] decryptedData = crypt.decrypt(encryptedData, key, iv);

            return decryptedData;
        }
    }
}
