using System;
using System.Text;

namespace CalvaBex.Common
{
    // Encodes secrets for the codec command line.
    public class CredentialManager
    {
        public static CredentialManager Instance = new CredentialManager();

        private CredentialManager()
        {
        }

        public string encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }
    }
}
