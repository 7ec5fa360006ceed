namespace ZalleRix.CommonClasses
{
    // The name the 015 engine uses for the websocket-sharp client.
    public class JALVERAWebSocketClient : RPCWebSocketClient
    {
        public JALVERAWebSocketClient(string url, string urlProxy, string usernameProxy, string passwordProxy, int con = 0)
            : base(url, urlProxy, usernameProxy, passwordProxy, con)
        {
        }
    }
}
