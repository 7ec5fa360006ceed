using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using ObbeZa;
using WebSocketClient;

internal class CFTSubSet : CFTBase
{
    public CFTSubSet(Browser BrowserInstance, ref Stopwatch stopwatch, string strSource_parent_path, string strDest_parent_path, ft_type nCommandType,
        ref List<string> fileList, Socket sock, RPCWebSocketClient WebSock, WebSocketClient_Con2.RPCWebSocketClient_Con2 WebSock2)
    {
    }
    public void UpdateSocketAfterReconnection(Socket sock, RPCWebSocketClient WebSock, WebSocketClient_Con2.RPCWebSocketClient_Con2 WebSock2) { }
    public void DoUpload() { }
    public void DoUploadForCopyAndPaste() { }
    public void DoUploadForDragAndDrop() { }
}
