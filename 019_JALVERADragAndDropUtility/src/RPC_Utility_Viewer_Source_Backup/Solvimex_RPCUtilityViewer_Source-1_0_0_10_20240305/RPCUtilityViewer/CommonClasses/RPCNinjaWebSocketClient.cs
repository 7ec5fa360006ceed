/*
 * Connects to a websocket-sharp endpoint and turns its event-driven messages into blocking, polled
 * reads. The constructor installs certificate validation, hooks the four socket events and
 * connects with TLS 1.2. ws_OnMessage runs on the socket's own thread. It puts binary frames on
 * one queue and ordinary text on another, and it turns text status messages carrying success_code
 * 202 or error_code 404 into changes of isConnected. RecieveDataAsBinary, ReceiveDataForBroker and
 * RecieveDataAsString sleep in loops until their queue has an entry, and give up through
 * isConnected, the socket's ReadyState or a poll count. SendData and CloseConnection work on the
 * socket directly.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using Ninja.WebSockets;

namespace ZalleRix.CommonClasses
{
    public class RPCWebSocketClient
    {
        /// <summary>
        /// Created and connected in the constructor; every send, the ReadyState checks and
        /// CloseConnection go through it.
        /// </summary>
        WebSocketSharp.WebSocket ws;
        /// <summary>
        /// Lock object taken only by the binary branch of ws_OnMessage, so binary frames are
        /// enqueued one at a time.
        /// </summary>
        Object _handle;

        /// <summary>
        /// Binary frames in arrival order, filled by ws_OnMessage and drained by
        /// RecieveDataAsBinary.
        /// </summary>
        ConcurrentQueue<byte[]> _binaryMessageQueue;
        /// <summary>
        /// Text frames other than the 202 and 404 status messages, drained by ReceiveDataForBroker
        /// and RecieveDataAsString.
        /// </summary>
        ConcurrentQueue<string> _textMessageQueue;

        /// <summary>
        /// Becomes true only when a text message with success_code 202 arrives, not when the socket
        /// opens. Close, error, a 404 message or CloseConnection set it back to false, and the
        /// binary receive loops and ReceiveDataForBroker stop on false.
        /// </summary>
        public bool isConnected;
        int index = 0;  // for logging only

        /// <summary>
        /// Raised with a null sender and null args when an error_code 404 message arrives.
        /// </summary>
        public event EventHandler onDisconnected;

        // Added to eliminate the error SSL/TLS secure channel
        public static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when the platform reported no policy error; any error, or
            // an exception while logging, yields false.
            try
            {
                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                {
                    RPCViewerDnDLog.WriteLogFile("Certificate validation success");
                    return true;
                }

                RPCViewerDnDLog.WriteLogFile("Certificate validation error");
                return false;
            }
            catch (Exception ex)
            {
                RPCViewerDnDLog.WriteLogFile("Exception @ ValidateServerCertificate [" + ex.ToString() + "]");
            }
            return false;
        }

        public RPCWebSocketClient(string url, string urlProxy, string usernameProxy, string passwordProxy, Int32 con = 0)
        {
            // for enabling tls 1.2 protocols
            SslProtocols _Tls12 = SslProtocols.Tls12;

            // ServicePointManager's callback is process-wide, so the client constructed last
            // decides the setting for everything that uses it.
            if (!App.bByPassCertificateValidation)
            {
                ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
            }
            else
            {
                // Use the platform's default certificate validation
                ServicePointManager.ServerCertificateValidationCallback = null;
            }

            index = con;
            ws = new WebSocketSharp.WebSocket(url);

            if (ws != null)
            {
                _handle = new Object();
                ws.OnOpen += ws_OnOpen;
                ws.OnMessage += ws_OnMessage;
                ws.OnError += ws_OnError;
                ws.OnClose += ws_OnClose;

                _binaryMessageQueue = new ConcurrentQueue<byte[]>();
                _textMessageQueue = new ConcurrentQueue<string>();

                // Limits the handshake to TLS 1.2 alone.
                ws.SslConfiguration.EnabledSslProtocols = _Tls12;

                // Proxy credentials are applied only together with a proxy URL; a null urlProxy
                // connects directly.
                if (urlProxy != null)
                {
                    ws.SetProxy(urlProxy, usernameProxy, passwordProxy);
                }

                // After Connect returns, isConnected stays false until the server sends its 202
                // status text, so binary reads made before then throw.
                ws.Connect();
            }
            else
            {
                isConnected = false;
            }
        }

        private void ws_OnClose(object sender, WebSocketSharp.CloseEventArgs e)
        {
            try
            {
                // Any close, normal or not, marks the client disconnected, which makes the
                // isConnected-based receive loops throw SocketException on their next check.
                isConnected = false;
                string sReason = string.Empty;
                if (e.Reason != null)
                {
                    sReason = e.Reason.ToString();
                }
                RPCViewerDnDLog.WriteLogFile(index + " -> RPC ws_OnClose code : " + e.Code + ", Reason : " + sReason);
            }
            catch (Exception E)
            {
                RPCViewerDnDLog.WriteLogFile(index + " -> E @ RPC ws_OnClose : " + E.ToString());
            }    
        }

        private void ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
        {
            try
            {
                // Errors are treated like a close: the client counts as disconnected even if the
                // socket stays open.
                isConnected = false;
                string sError = string.Empty;
                if(e.Exception != null)
                {
                    sError = e.Exception.ToString();
                }
                RPCViewerDnDLog.WriteLogFile(index + " -> RPC on error msg : " + e.Message + ", error : " + sError);
            } 
            catch (Exception E1)
            {
                RPCViewerDnDLog.WriteLogFile(index + " -> E @ RPC ws_OnError : " + E1.ToString());
            }
        }

        private void ws_OnMessage(object sender, WebSocketSharp.MessageEventArgs e)
        {
            if (e.IsBinary)
            {
                // Binary frames are enqueued under _handle; the queue itself is concurrent, so
                // readers do not take this lock.
                lock (_handle)
                {
                    try
                    {
                        if (e.RawData != null)
                        {
                            // A null RawData is logged and dropped, so nothing is enqueued for it.
                            _binaryMessageQueue.Enqueue(e.RawData);
                        }
                        else
                        {
                            RPCViewerDnDLog.WriteLogFile(index + " -> RPC e.Rawdata is null");
                        }
                    }
                    catch (ArgumentException e1)
                    {
                        RPCViewerDnDLog.WriteLogFile(index + " -> RPC Raw data len " + e.RawData.Length.ToString() +
                            "_binaryMessageQueue len "+ _binaryMessageQueue.Count.ToString() + " exception: " + e1.ToString());
                        // This is the only exception for which we need to throw the exception out, so the 
                        // calling function can process it appropriately.
                        throw new ArgumentException();
                    }
                    catch (Exception ex)
                    {
                        RPCViewerDnDLog.WriteLogFile(index + " -> RPC Raw data len " + e.RawData.Length.ToString() + " exception: " + ex.ToString());
                    }
                }
                return;
            }

            // to check Authentication success
            if (e.IsText)
            {
                RPCViewerDnDLog.WriteLogFile(index + " -> RPC msg : " + e.Data);

                // Plain substring tests on the raw text, so the status code must appear exactly as
                // "success_code":"202" with quotes. A matching message is consumed here and never
                // queued.
                if (e.Data.Contains("\"success_code\":\"202\""))
                {
                    isConnected = true;
                    return;
                }
                else if (e.Data.Contains("\"error_code\":\"404\""))
                {
                    // Cleared before the handler is raised, so waiting receive loops fail even if
                    // the handler throws.
                    isConnected = false;
                    try
                    {
                        // trigger event to disconnect other end
                        if (onDisconnected != null)
                        {
                            onDisconnected(null, null);
                        }

                    }
                    catch (Exception e1)
                    {
                        RPCViewerDnDLog.WriteLogFile(index + " -> RPC Exception in ws_OnMessage.... "+e1.ToString());
                        // exit from the app if exception happens in dnd or cnp while upload or download
                        if(App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste || App.H2VdragAndDrop)
                        {
                            RPCViewerDnDLog.WriteLogFile(index + " -> RPC Exit after exception");
                            Environment.Exit(0);
                            System.Windows.Application.Current.Shutdown();
                        }
                    }
                    return;
                }
                // All other text, including status messages with other codes, is queued for the
                // string readers.
                _textMessageQueue.Enqueue(e.Data);
            }
        }

        private void ws_OnOpen(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns the oldest queued binary frame. A negative nTimeout skips the timed loop and
        /// waits without limit in the 50 ms loop below. Otherwise the timed loop runs first, and
        /// the second loop then finds the queue non-empty and falls through.
        /// </summary>
        public byte[] RecieveDataAsBinary(int nTimeout = 0)
        {
            byte[] responce = null;

            if (nTimeout > -1)
            {
                int temp = 0;
                // nTimeout becomes a count of 5 ms polls. 10000 gives 2000 polls, about 10 s. Any
                // value up to 2000, including the default 0, gives 4000 polls, about 20 s, so
                // short timeouts are lengthened. Real waits run longer because each Sleep(5) can
                // oversleep.
                nTimeout = (nTimeout > 2000) ? (int)(nTimeout / 5) : 4000;


                while (_binaryMessageQueue.Count <= 0)
                {
                    temp++;
                    System.Threading.Thread.Sleep(5);

                    // Disconnection is checked before the poll count, so a dropped connection
                    // throws at once instead of waiting out the timeout.
                    if (!isConnected)
                    {
                        RPCViewerDnDLog.WriteLogFile(index + " -> websocket disconnected @ RPC RecieveDataAsBinary 1");
                        throw new SocketException();
                    }

                    if (temp > nTimeout)
                    {
                        RPCViewerDnDLog.WriteLogFile(index + " -> RPC timeout exception in RDAB " + temp + " > " + nTimeout);

                        // lets no throw 
                        if (!App.H2VdragAndDrop && !App.dragAndDrop && !App.H2VCopyAndPaste && !App.CopyAndPaste)
                        {
                            throw new SocketException();
                        }
                        else
                        {
                            if (App.H2VdragAndDrop || App.dragAndDrop || App.CopyAndPaste || App.H2VCopyAndPaste)
                            {
                                Environment.Exit(0);
                                System.Windows.Application.Current.Shutdown();
                            }
                        }
                    }
                }
            }

            while (_binaryMessageQueue.Count <= 0)
            {
                System.Threading.Thread.Sleep(50);
                if (!isConnected)
                {
                    RPCViewerDnDLog.WriteLogFile(index + " -> websocket disconnected @ RPC RecieveDataAsBinary 2");
                    throw new SocketException();
                }
            }
            responce = null;
            // If another reader takes the frame between the count check and this call, TryDequeue
            // fails and null is returned.
            _binaryMessageQueue.TryDequeue(out responce);

            return responce;

        }
        /// <summary>
        /// Waits up to 400 polls of 50 ms, about 20 s, for queued text. It returns null as soon as
        /// isConnected is false, which is also the case before the 202 message, and throws
        /// SocketException on timeout.
        /// </summary>
        public string ReceiveDataForBroker()
        {
            string retVal = String.Empty;
            int temp = 0;

            while (_textMessageQueue.Count <= 0)
            {
                temp++;
                if (!isConnected)
                    return null;
                if (temp > 400)
                    throw new SocketException();
                System.Threading.Thread.Sleep(50);

            }
            _textMessageQueue.TryDequeue(out retVal);
            return retVal;
        }
        /// <summary>
        /// Waits without a time limit for queued text. It follows the socket's ReadyState rather
        /// than isConnected, so it can read text that arrives before the 202 message. It throws
        /// only when the socket has left Open and nothing is queued.
        /// </summary>
        public string RecieveDataAsString(int nTimeout = 0)
        {
            string retVal = String.Empty;

            while (_textMessageQueue.Count <= 0)
            {
                System.Threading.Thread.Sleep(50);
                if (ws.ReadyState != WebSocketSharp.WebSocketState.Open && _textMessageQueue.Count <= 0)
                {
                    RPCViewerDnDLog.WriteLogFile(index + " -> websocket disconnected @ RPC RecieveDataAsString");
                    throw new SocketException();
                }
            }

            _textMessageQueue.TryDequeue(out retVal);

            return retVal;
        }
        public Boolean SendData(string strData)
        {

            if (strData == null)
            {
                RPCViewerDnDLog.WriteLogFile(index + " -> RPC Send: strData is null");
                return false;
            }
            // Tries the send twice and throws SocketException when both attempts leave the socket
            // not Open; a null argument returns false without sending.
            if (!Send(strData))
            {
                if (!Send(strData))
                {
                    RPCViewerDnDLog.WriteLogFile(index  + " -> RPC String Send Failed... readyState of socket is " + ws.ReadyState);
                    throw new SocketException();
                }
            }
            return true;
        }
        public Boolean SendData(byte[] byteData)
        {
            if (byteData == null)
            {
                RPCViewerDnDLog.WriteLogFile(index  + " -> RPC Send: byteData is null");
                return false;
            }
            // Same two-attempt rule as the string overload.
            if (!Send(byteData))
            {
                if (!Send(byteData))
                {
                    RPCViewerDnDLog.WriteLogFile(index  + " -> RPC Bytes Send Failed... readyState of socket is "+ws.ReadyState);
                    throw new SocketException();
                }
            }
            return true;
        }
        // websocket-sharp's Send returns nothing: the send counts as done while the socket stays open.
        private bool Send(string strData)
        {
            ws.Send(strData);
            return ws.ReadyState == WebSocketSharp.WebSocketState.Open;
        }
        private bool Send(byte[] byteData)
        {
            ws.Send(byteData);
            return ws.ReadyState == WebSocketSharp.WebSocketState.Open;
        }
        public void CloseConnection()
        {
            // isConnected is cleared here directly rather than left to ws_OnClose, so loops
            // polling this client fail on their next check.
            ws.Close();
            isConnected = false;
            RPCViewerDnDLog.WriteLogFile(index + " -> RPC CloseConnection");
        }

    }
}
