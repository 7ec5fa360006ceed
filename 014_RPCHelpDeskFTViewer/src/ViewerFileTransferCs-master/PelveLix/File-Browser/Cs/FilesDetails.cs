/*
 * Plain holder for one transfer record, with every field, sizes included, kept as a string.
 */
namespace ObbeZa
{
    public class FileDetails
    {
        public string file_name { get; set; }

        public string viewer_ip { get; set; }

        /// <summary>
        /// Both sizes are text, so comparing them as numbers needs parsing first.
        /// </summary>
        public string file_size { get; set; }

        public string transferred_size { get; set; }

        public string transfer_type { get; set; }

        public string transfer_status { get; set; }

        public string viewer_type { get; set; }

        public string machine_id { get; set; }

        public string host_name { get; set; }

        public string host_ip { get; set; }

        public string viewer_name { get; set; }
    }
}
