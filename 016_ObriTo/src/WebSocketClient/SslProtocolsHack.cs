/*
 * TLS versions as distinct bit values that can be combined with OR.
 */
namespace WebSocketClient
{
    enum SslProtocolsHack
    {
        Tls = 192,
        Tls11 = 768,
        Tls12 = 3072
    }
}
