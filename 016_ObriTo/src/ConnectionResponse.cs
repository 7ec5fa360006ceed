/*
 * Wraps a connection reply as status text, a numeric code and a ConnectionMessage payload.
 */
namespace ObriTo
{
    public class ConnectionResponse
    {
        public string status { get; set; }
        public int code { get; set; }
        public ConnectionMessage message { get; set; }
    }
}
