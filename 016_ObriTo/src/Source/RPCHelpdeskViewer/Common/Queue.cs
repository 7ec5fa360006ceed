/*
 * A value-type record pairing a host string with a JSON string.
 */
namespace ObriTo
{
    public struct _Jqueue
    {
        public string m_host;
        public string m_json;
    }
}
