using CalvaBex.Common;
using System;
using System.Collections.Generic;

namespace IxvaVan.Common
{
    /// <summary>
    /// The viewer's part of CredentialManager (010 holds encode): encryption of personal keys, Windows credentials and
    /// session keys exchanged with the host, in the settings.json format the host-key popup (017) also writes
    /// (CryptLib.PKencrypt: AES-256-CBC, SHA-256 key, zero IV, base64); and which host versions read personalKeyV2.
    /// </summary>
    public static class CredentialManagerExtensions
    {
        // Shared with the host, whose code is not in the repository.
        private const string credentialKey = "HelpDesk Performance";

        // First host agent versions that read personalKeyV2; older hosts get the first-generation key.
        private static readonly Dictionary<PlatformType, VersionInfo> personalKeyV2Versions = new Dictionary<PlatformType, VersionInfo>
        {
            { PlatformType.Windows, new VersionInfo("8.0") },
            { PlatformType.Mac, new VersionInfo("8.0") },
            { PlatformType.Linux, new VersionInfo("8.0") }
        };

        public static string encrypt(this CredentialManager manager, string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            return new global::CryptLib.CryptLib().PKencrypt(text, credentialKey, string.Empty);
        }

        public static string decrypt(this CredentialManager manager, string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            try
            {
                return new global::CryptLib.CryptLib().decrypt(text, global::CryptLib.CryptLib.getHashSha256(credentialKey, 32), string.Empty);
            }
            catch (Exception e)
            {
                LogWriter.Error("Exception in decrypting credential: " + e.Message);
                return string.Empty;
            }
        }

        public static bool IsLatestRemoteVersion(this CredentialManager manager, VersionInfo version, PlatformType platform)
        {
            VersionInfo minimum;
            return personalKeyV2Versions.TryGetValue(platform, out minimum) && version.CompareTo(minimum) >= 0;
        }
    }
}
