/*
 * Carries a connection reply's schedule data, connection data, link and download links;
 * download_links starts non-null.
 */
namespace ObriTo
{
    public class ConnectionMessage
    {
        public ScheduledData scheduled_data { get; set; }
        public ScheduleConnectonData connecton_data { get; set; }
        public string con_link { get; set; }
        public DownloadLinks download_links { get; set; } = new DownloadLinks();

    }
}
