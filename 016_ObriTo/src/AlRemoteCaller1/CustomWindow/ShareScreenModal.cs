/*
 * Models share-screen replies, a plain status reply and string codes for operating systems.
 */
namespace ObriTo {
    public class ShareScreenMessage {
        public string host_key { get; set; }
        public int remote_type { get; set; }
        public string connectionID { get; set; }
        public string shareID { get; set; }
        public string message { get; set; }
        public string con_link { get; set; }
        /// <summary>
        /// Starts as an empty DownloadLinks, so readers can reach its fields without a null check
        /// unless it is replaced with null.
        /// </summary>
        public DownloadLinks download_links { get; set; } = new DownloadLinks();
    }

    public class ShareScreenModal {
        public string status { get; set; }
        public int code { get; set; }
        public ShareScreenMessage message { get; set; }
    }
    public class SuccessResponseModal {
        public string status { get; set; }
        public int code { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Codes are string constants, not an enum, so compare them as strings.
    /// </summary>
    public class OSType {
        public const string Windows = "1";
        public const string Mac = "2";
        public const string Linux = "6";
        public const string Android = "4";
        public const string IOS = "3";
        public const string Web = "7";
    }
}
