namespace IxvaVan.Common
{
    public enum PlatformType
    {
        Unknown,
        Windows,
        Mac,
        Linux
    }

    /// <summary>
    /// The platform of a host from the broker's host_os ("1" Windows, "2" Mac, "3" Linux).
    /// </summary>
    public static class PlatformInfo
    {
        public static string GetPlatformType(string hostOs)
        {
            switch (hostOs)
            {
                case "1":
                    return PlatformType.Windows.ToString();
                case "2":
                    return PlatformType.Mac.ToString();
                case "3":
                    return PlatformType.Linux.ToString();
                default:
                    return PlatformType.Unknown.ToString();
            }
        }
    }
}
