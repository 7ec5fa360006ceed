using CalvaBex.Common;
using System.Collections.Generic;

namespace IxvaVan.Common
{
    /// <summary>
    /// The viewer's part of CredentialManager (010 holds encode, encrypt and decrypt): which host versions read personalKeyV2.
    /// </summary>
    public static class CredentialManagerExtensions
    {
        // First host agent versions that read personalKeyV2 (the host's release history is not in the repository);
        // older hosts get the first-generation key.
        private static readonly Dictionary<PlatformType, VersionInfo> personalKeyV2Versions = new Dictionary<PlatformType, VersionInfo>
        {
            { PlatformType.Windows, new VersionInfo("8.0") },
            { PlatformType.Mac, new VersionInfo("8.0") },
            { PlatformType.Linux, new VersionInfo("8.0") }
        };

        public static bool IsLatestRemoteVersion(this CredentialManager manager, VersionInfo version, PlatformType platform)
        {
            VersionInfo minimum;
            return personalKeyV2Versions.TryGetValue(platform, out minimum) && version.CompareTo(minimum) >= 0;
        }
    }
}
