using System;

namespace IxvaVan.Common
{
    /// <summary>
    /// A host agent version ("major.minor.build.revision", missing parts are 0) as the broker reports it in flag10.
    /// </summary>
    public class VersionInfo : IComparable<VersionInfo>
    {
        private readonly Version version;

        public VersionInfo(string text)
        {
            Version parsed;
            string value = (text ?? string.Empty).Trim();
            if (!value.Contains("."))
                value += ".0";
            version = Version.TryParse(value, out parsed) ? parsed : new Version(0, 0);
        }

        public int CompareTo(VersionInfo other)
        {
            return version.CompareTo(other.version);
        }
    }
}
