/*
 * Carries a protocol number, a text payload in information, and a con value.
 */
namespace ObbeZa
{
    public class WebSockDataString
    {
        public int protocol { get; set; }

        public string information { get; set; }

        public int con { get; set; }
    }
}
