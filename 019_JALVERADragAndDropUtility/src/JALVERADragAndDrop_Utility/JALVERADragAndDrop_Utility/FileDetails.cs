/*
 * Plain data holder describing one file transfer: the file's name, total and transferred size,
 * transfer type and status, plus the viewer and host it runs between. Every field is a string, so
 * sizes are held as text rather than numbers.
 */
using System;
using System.Security.Principal;// For opening a file in secured manner
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using ZalleRix;
using MessageBox = System.Windows.MessageBox;

namespace ZalleRix
{
    public class FileDetails
    {
        public String file_name { get; set; }
        public String viewer_ip { get; set; }
        public String file_size { get; set; }
        public String transferred_size { get; set; }
        public String transfer_type { get; set; }
        public String transfer_status { get; set; }
        public String viewer_type { get; set; }
        public String machine_id { get; set; }
        public String host_name { get; set; }
        public String host_ip { get; set; }
        public String viewer_name { get; set; }
    }
}
