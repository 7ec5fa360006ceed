/*
 * Wraps a websocket-sharp WebSocket as a blocking, polled client. The constructor sets TLS 1.2,
 * certificate checking and an optional proxy, then connects. Incoming frames arrive on
 * websocket-sharp's event callbacks. Those callbacks sort frames into a binary queue and a text
 * queue and update the shared isConnected flag. The receive methods poll those queues with
 * Thread.Sleep until a message arrives, a timeout passes or a disconnect is seen. isConnected
 * starts false and becomes true only when a text frame with a 202 success_code arrives, so binary
 * and broker reads that find their queue empty before then give up at once.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using WebSocketSharp;

namespace WebSocketClient
{
    public class RPCWebSocketClient
    {
        #region Clss vriables
        /// <summary>
        /// Stays null if the WebSocket constructor throws, because the constructor's catch only
        /// logs.
        /// </summary>
        private WebSocketSharp.WebSocket ws;
        /// <summary>
        /// Lock held while ws_OnMessage enqueues binary frames and logs the queue's Count; it is
        /// created only after the WebSocket is built.
        /// </summary>
        private object _handle;
        /// <summary>
        /// Filled by ws_OnMessage on websocket-sharp's callback thread and drained by the receive
        /// methods on the caller's thread; ConcurrentQueue lets both sides run without further
        /// locking.
        /// </summary>
        private ConcurrentQueue<byte[]> _binaryMessageQueue;
        /// <summary>
        /// Holds every text frame except the 202 and 404 status frames, which ws_OnMessage consumes
        /// instead of queuing.
        /// </summary>
        private ConcurrentQueue<string> _textMessageQueue;
        /// <summary>
        /// Cleared by ws_OnClose, ws_OnError, a 404 frame and CloseConnection, and set true only by
        /// a text frame containing the 202 success_code. RecieveDataAsBinary and
        /// ReceiveDataForBroker read it to stop waiting.
        /// </summary>
        public bool isConnected;
        /// <summary>
        /// Copied from the con argument and used only as a prefix in log lines.
        /// </summary>
        int index;
        /// <summary>
        /// Raised with a null sender and null args when a text frame carries the 404 error_code;
        /// exceptions from handlers are caught and logged.
        /// </summary>
        public event EventHandler onDisconnected;
        #endregion

        /// <summary>
        /// This function is used to check certificate validation
        /// </summary>
        ///<param name= "sender">object</param> 
        /// <param name= "certificate">object</param>
        ///<param name= "chain">object</param>
        /// <param name= "sslPolicyErrors">object</param>
        /// <returns>true=success, false=failed</returns>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                // Accepts the certificate only when the platform reported no policy errors at all;
                // a chain error, a name mismatch or a missing certificate rejects it.
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    ObbeZa.RPCFTLog.WriteLogFile("RPC Certificate validation success");
                    return true;
                }
                else
                {
                    ObbeZa.RPCFTLog.WriteLogFile("RPC Certificate validation error");

                    return false;
                }
            }
            catch (Exception e)
            {
                ObbeZa.RPCFTLog.WriteLogFile("Exception @ RPC ValidateServerCertificate [" + e.ToString() + "]");
            }
            // Reached only when logging throws inside the try, and it rejects the certificate.
            return false;


        }

        /// <summary>
        /// Any exception during setup or Connect is logged and swallowed. The caller gets an
        /// instance whether or not the socket opened and must rely on isConnected or the receive
        /// methods to find out.
        /// </summary>
        public RPCWebSocketClient(string url, string urlProxy, string usernameProxy, string passwordProxy, bool broker = false, int con = 0)
        {
            SslProtocols tls = SslProtocols.Tls12;
            // ServicePointManager's callback applies to the whole process, not just this socket.
            // When bypass is set it is cleared, while the socket's own SslConfiguration callback
            // below is assigned in both cases.
            if (!ObbeZa.App.bByPassCertificateValidation)
            {
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
            }
            else
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
            }
            index = con;
            try
            {
                ws = new WebSocketSharp.WebSocket(url);

                if (ws != null)
                {
                    _handle = new object();
                    ws.OnOpen += ws_OnOpen;
                    ws.OnMessage += ws_OnMessage;
                    ws.OnError += ws_OnError;
                    ws.OnClose += ws_OnClose;
                    _binaryMessageQueue = new ConcurrentQueue<byte[]>();
                    _textMessageQueue = new ConcurrentQueue<string>();
                    // Set before Connect because the TLS handshake for a wss URL happens inside
                    // Connect.
                    ws.SslConfiguration.EnabledSslProtocols = tls;
                    ws.SslConfiguration.ServerCertificateValidationCallback = ValidateServerCertificate;
                    // A null urlProxy means a direct connection; any non-null value, even an empty
                    // string, goes to SetProxy.
                    if (urlProxy != null)
                    {
                        ws.SetProxy(urlProxy, usernameProxy, passwordProxy);
                    }
                    // Connect returns after the opening handshake succeeds or fails. It does not
                    // set isConnected, which waits for the server's 202 text frame.
                    ws.Connect();
                    ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPCWebSocketClient() is connected true");
                }
                else
                {
                    this.isConnected = false;
                    ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPCWebSocketClient() is connected false");
                }
            }
            catch (Exception e)
            {
                ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPCWebSocketClient() ex : " + e.Message);
            }
        }


        /// <summary>
        /// Clearing isConnected makes the isConnected-polling receive loops throw on their next
        /// pass; the close code and any reason are only logged.
        /// </summary>
        private void ws_OnClose(object sender, CloseEventArgs e)
        {
            try
            {
                this.isConnected = false;

                string Reason = String.Empty;
                if (e.Reason != null)
                {
                    Reason = e.Reason.ToString();
                }

                ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC ws_OnClose code : " + e.Code.ToString() + ", Reason : " + Reason);
            }
            catch (Exception e_)
            {
                ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> E @ RPC ws_OnClose : " + e_.ToString());
            }

        }

        /// <summary>
        /// Clears isConnected on any reported error, so the binary and broker receive loops stop
        /// waiting; the message and any exception are only logged.
        /// </summary>
        private void ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            try
            {
                this.isConnected = false;
                string ex = string.Empty;
                if (e.Exception != null)
                {
                    ex = e.Exception.ToString();
                }

                ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC on error msg : " + e.Message + ", error : " + ex);

            }
            catch (Exception ex)
            {
                ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> E @ RPC ws_OnError : " + ex.ToString());
            }

        }

        /// <summary>
        /// Routes each frame. Binary frames go to the binary queue, and text frames are logged and
        /// then either change isConnected (202 success, 404 error) or go to the text queue. Frames
        /// that are neither binary nor text fall through both branches and are dropped.
        /// </summary>
        private void ws_OnMessage(object sender, MessageEventArgs e)
        {
            if (e.IsBinary)
            {
                lock (_handle)
                {
                    try
                    {
                        // A null RawData is logged and dropped, so a null frame is never queued.
                        if (e.RawData != null)
                            _binaryMessageQueue.Enqueue(e.RawData);
                        else
                            ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC e.Rawdata is null");
                        return;
                    }
                    catch (ArgumentException e1)
                    {
                        ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC Raw data len " + e.RawData.Length.ToString() + "_binaryMessageQueue len " + _binaryMessageQueue.Count.ToString() + " exception: " + e1.ToString());
                        // Throws a new, empty ArgumentException back into websocket-sharp's
                        // callback after the original has been logged.
                        throw new ArgumentException();
                    }
                    catch (Exception e1)
                    {
                        ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC Raw data len " + e.RawData.Length.ToString() + " exception: " + e1.ToString());
                        return;
                    }
                }
            }
            else if (e.IsText)
            {
                ObbeZa.RPCFTLog.WriteLogFileWSstring(index.ToString() + " -> RPC websock 1 str : " + e.Data);

                // Plain substring match on the raw text, so spacing must be exact:
                // {"success_code":"202"} matches, but {"success_code": "202"} with a space does
                // not.
                if (e.Data.Contains("\"success_code\":\"202\""))
                {
                    // The 202 frame is the only thing that sets isConnected true, and it is
                    // consumed here, never queued.
                    this.isConnected = true;
                    ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC websock 1 : " + e.Data);
                }
                else if (e.Data.Contains("\"error_code\":\"404\""))
                {
                    // A 404 frame is consumed, clears isConnected and fires onDisconnected, ending
                    // the session from the client's side.
                    this.isConnected = false;
                    ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC websock 1 : " + e.Data);
                    ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC Inside on msg error 404");
                    try
                    {
                        if (onDisconnected != null)
                        {
                            onDisconnected(null, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> Exception in RPC onDisconnected ws_OnMessage.... " + ex.ToString());
                    }

                }
                else
                {
                    // All other text frames wait here for RecieveDataAsString or
                    // ReceiveDataForBroker.
                    _textMessageQueue.Enqueue(e.Data);
                    return;
                }
            }


        }

        /// <summary>
        /// Does nothing, so an open socket alone does not set isConnected.
        /// </summary>
        private void ws_OnOpen(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Polls the binary queue. An nTimeout of zero or more sets a limit, and a negative one
        /// waits until data arrives or isConnected turns false. Throws SocketException on timeout
        /// or disconnect, and returns null if another caller dequeued the frame first.
        /// </summary>
        public byte[] RecieveDataAsBinary(int nTimeout = 0)
        {
            if (nTimeout > -1)
            {
                int tTimeout = 0;
                // Turns the timeout into a count of 5 ms sleeps. Above 2000 the count is
                // nTimeout/5, so 10000 gives 2000 passes, about 10 s. At 2000 or below, including
                // the default 0, the count is a fixed 4000 passes, about 20 s. Sleep granularity
                // can make the real wait longer.
                nTimeout = nTimeout > 2000 ? nTimeout / 5 : 4000;
                while (_binaryMessageQueue.Count <= 0)
                {
                    tTimeout++;
                    Thread.Sleep(5);
                    // Checked only while the queue is empty, so frames already queued are still
                    // returned after a disconnect.
                    if (!isConnected)
                    {
                        ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> websocket disconnected @ RPC RecieveDataAsBinary 1");
                        throw new SocketException();
                    }
                    if (tTimeout > nTimeout)
                    {
                        ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC timeout exception in RDAB " + tTimeout.ToString() + " > " + nTimeout.ToString());
                        throw new SocketException();
                    }
                }
            }
            else
            {
                // A negative timeout has no limit: it polls every 50 ms and ends only on data or
                // on isConnected going false.
                while (_binaryMessageQueue.Count <= 0)
                {
                    Thread.Sleep(50);
                    if (!isConnected)
                    {
                        ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> websocket disconnected @ RPC RecieveDataAsBinary 2");
                        throw new SocketException();
                    }
                }
            }
            byte[] data = null;
            _binaryMessageQueue.TryDequeue(out data);
            return data;

        }

        // Used for Broker Connection
        public string ReceiveDataForBroker()
        {
            // Waits up to 400 polls of 50 ms, about 20 s, for a text frame. If the queue is empty
            // and isConnected is false, it returns null at once instead of throwing. It throws
            // SocketException on timeout.
            String result = string.Empty;
            int toptimeout = 0;
            while (_textMessageQueue.Count <= 0)
            {
                toptimeout++;
                if (!isConnected)
                {
                    return null;
                }
                if (toptimeout > 400)
                {
                    throw new SocketException();
                }
                Thread.Sleep(50);
            }
            _textMessageQueue.TryDequeue(out result);

            return result;

        }

        /// <summary>
        /// nTimeout is in milliseconds, and 0 or a negative value waits without limit. Disconnect
        /// is detected from the socket's ReadyState, not isConnected, so a 404 frame does not end
        /// this wait while the socket stays open. Example: nTimeout 1000 throws after 20 sleeps,
        /// when waited reaches 1000.
        /// </summary>
        public string RecieveDataAsString(int nTimeout = 0)
        {
            String result = string.Empty;
            int waited = 0;
            while (_textMessageQueue.Count <= 0)
            {
                if (ws.ReadyState != WebSocketState.Open)
                {
                    ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> websocket disconnected @ RPC RecieveDataAsString");
                    throw new SocketException();
                }
                if (nTimeout > 0 && waited >= nTimeout)
                {
                    ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC timeout exception in RDAS " + waited.ToString() + " >= " + nTimeout.ToString());
                    throw new SocketException();
                }
                Thread.Sleep(50);
                waited += 50;
            }
            _textMessageQueue.TryDequeue(out result);

            return result;

        }

        /// <summary>
        /// Null input returns false without sending. A failed attempt is retried once after 10 ms,
        /// and a second failure logs the ReadyState and throws SocketException. true means
        /// websocket-sharp accepted the frame while the socket was open.
        /// </summary>
        public bool SendData(string strData)
        {
            
            
            if(strData == null){
              
                ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC Send: strData is null");
                return false;
            }
           
            if (!TrySend(() => ws.Send(strData)))
            {
                Thread.Sleep(10);
                if (!TrySend(() => ws.Send(strData)))
                {
                    ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC Send Failed... readyState of socket is " + ws.ReadyState.ToString());
                    throw new SocketException();
                }

            }

            return true;
        }

        // websocket-sharp's Send returns nothing: a send counts as done when it throws nothing and the socket stays open.
        private bool TrySend(Action send)
        {
            // Any exception from the send counts as failure, including one caused by ws never
            // having been created.
            try
            {
                send();
                // A send that returns normally still counts as failed if the socket is no longer
                // Open afterwards.
                return ws.ReadyState == WebSocketState.Open;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Binary counterpart of SendData(string), with the same null, retry and exception rules.
        /// </summary>
        public bool SendData(byte[] byteData)
        {
           
           
           
            if (byteData == null)
            {
                ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC Send: byteData is null");
                return false;
            }
            if (!TrySend(() => ws.Send(byteData)))
            {
                Thread.Sleep(10);
                if (!TrySend(() => ws.Send(byteData)))
                {
                    ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC Send Failed... readyState of socket is " + ws.ReadyState.ToString());
                    throw new SocketException();
                }
                
            }

            return true;
        }

        /// <summary>
        /// Closing normally raises ws_OnClose, which also clears isConnected. The flag is cleared
        /// here as well, so it is false once this returns, whenever the close event runs.
        /// </summary>
        public void CloseConnection()
        {
            ws.Close();
            this.isConnected = false;
            ObbeZa.RPCFTLog.WriteLogFile(index.ToString() + " -> RPC CloseConnection");

        }
    }
}
