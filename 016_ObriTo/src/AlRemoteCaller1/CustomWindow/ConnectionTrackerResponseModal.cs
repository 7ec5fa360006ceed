/*
 * Holds two string settings for Windows host downloads, nested in share-screen replies.
 */
namespace ObriTo {
    public class DownloadLinks {
        public string windows_host_installer { get; set; }
        public string windows_host { get; set; }
    }
}
