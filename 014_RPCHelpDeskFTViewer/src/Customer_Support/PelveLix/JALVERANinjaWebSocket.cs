/*
 * Wraps a WebSocket connection to a server behind a synchronous send and receive API, choosing at
 * each call between a Ninja.WebSockets client and an older RPCWebSocketClient according to
 * App.bUseOldWebsocket. On the Ninja path, the constructor sets process-wide TLS and certificate
 * settings and then starts ConnectAsync, which opens the socket and starts the ReceiveAsync loop.
 * That loop puts each complete binary message in one queue and each text message in another, after
 * screening text for server status codes. The RecieveDataAs methods poll those queues from the
 * caller's thread, and the SendData methods block on the async senders. A single connected flag is
 * shared by all of these: the receive loop, send failures and CloseConnection clear it, a text
 * status message sets it, and the waiting readers throw SocketException once it is cleared.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Net.WebSockets;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Ninja.WebSockets;

namespace ObbeZa
{
    /// <summary>
    /// The Ninja fields below are used only when App.bUseOldWebsocket is false; otherwise every
    /// public method forwards to OldwebSock.
    /// </summary>
    public class RPCNinjaWebSocketClient
    {
        // WebSocketFactory Object
        private readonly WebSocketClientFactory _factory = new WebSocketClientFactory();
        // Websocket Object
        private WebSocket websocket;
        // Semaphore
        private SemaphoreSlim Sendsemaphore = new SemaphoreSlim(1, 1);
        // Queue to hold Recieved Data
        private ConcurrentQueue<byte[]> _binaryMessageQueue = new ConcurrentQueue<byte[]>();
        // Queue to hold Recieved Data
        private ConcurrentQueue<string> _textMessageQueue = new ConcurrentQueue<string>();
        // Token to client cancellation
        CancellationTokenSource token = new CancellationTokenSource();
        // Old WebSocket Object
        public WebSocketClient.RPCWebSocketClient OldwebSock;
        // Boolean Flag Member To Get Client Connection Status 
        private Boolean bIsSocketConnected;
        // Int Member To Get Connection Index 
        private int index;
        // Boolean Property To Maintain Client Connection Status 
        public bool isConnected
        {
            // On the Ninja path this reports the flag that a "202" success message sets, not
            // merely that the socket opened, so it stays false after connecting until the server
            // sends that message.
            get
            {
                if (App.bUseOldWebsocket)
                {
                    return (OldwebSock != null ? OldwebSock.isConnected : false);
                }
                else
                {
                    return bIsSocketConnected;
                }
            }
            // The setter writes only the Ninja flag, even when the old client is in use and the
            // getter ignores that flag.
            set
            {
                bIsSocketConnected = value;
            }
        }

        // Event that will notify the subscriber when disconnection
        public event EventHandler onDisconnected;

        /// <summary>
        /// Used as the ServicePointManager callback: a certificate is accepted only when the
        /// platform found no chain, name or availability errors, and any exception while logging
        /// also rejects it.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                if (sslPolicyErrors == SslPolicyErrors.None)
                {
                    RPCFTLog.WriteLogFile("Certificate validation success");
                    return true;
                }
                else
                {
                    RPCFTLog.WriteLogFile("Certificate validation error");
                    return false;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ ValidateServerCertificate [" + ex.ToString() + "]");
            }

            return false;
        }

        // Constructor
        public RPCNinjaWebSocketClient(string url, string urlProxy, string usernameProxy, string passwordProxy, int con = 0)
        {
            try
            {
                // Kept only to prefix log lines so that several connections can be told apart.
                index = con;

                if (!App.bUseOldWebsocket)
                {
                    // Enable TLS1.2
                    System.Net.ServicePointManager.SecurityProtocol = (SecurityProtocolType)(SslProtocolsHack.Tls12);

                    // Certificate Validation
                    if (!App.bByPassCertificateValidation)
                    {
                        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                    }
                    else
                    {
                        // Clearing the callback removes ValidateServerCertificate, so certificates
                        // are no longer checked by that method.
                        ServicePointManager.ServerCertificateValidationCallback = null;
                    }

                    // Call connect async method
                    ConnectAsync(url);
                }
                else
                {
                    // Connect To Server Old WebSocket
                    OldwebSock = new WebSocketClient.RPCWebSocketClient(url, urlProxy, usernameProxy, passwordProxy, false, index);
                }

            }
            catch (Exception ex)
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ RPCNinjaWebSocketClient : " + ex.ToString());
                }
                else
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ RPCNinjaWebSocketClient");
                }
            }

        }

        // Method to connect Websocket Client Asynchronously 
        public async Task ConnectAsync(string url)
        {
            try
            {
                RPCFTLog.WriteLogFile("ConnectAsync Start");
                // The receive loop is started only after this succeeds, so ReceiveAsync never sees
                // a null socket when it is called from here.
                websocket = await _factory.ConnectAsync(new Uri(url), new WebSocketClientOptions(), token.Token).ConfigureAwait(false);
                RPCFTLog.WriteLogFile("ConnectAsync End");
                // call receive async method
                ReceiveAsync();
            }
            catch (Exception ex)
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ ConnectAsync : " + ex.ToString());
                }
                else
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ ConnectAsync");
                }
            }
        }

        // Method to Sent Bytes To Server From Client Asynchronously 
        public async Task SendBytesAsync(byte[] bytes)
        {
            try
            {
                // lock for send
                await Sendsemaphore.WaitAsync().ConfigureAwait(false);

                await websocket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Binary, true, token.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ SendBytesAsync : " + ex.ToString());
                }
                else
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ SendBytesAsync");
                }
                // Errors are not rethrown; clearing the flag is how a failed send reaches
                // RecieveDataAsBinary and SendData(byte[]).
                bIsSocketConnected = false;
            }
            finally
            {
                // release for send
                Sendsemaphore.Release();
            }
        }

        // Method to Sent String To Server From Client Asynchronously 
        public async Task SendTextAsync(string text)
        {
            try
            {
                // lock for send
                await Sendsemaphore.WaitAsync().ConfigureAwait(false);

                byte[] bytes = Encoding.UTF8.GetBytes(text);

                await websocket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, token.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ SendTextAsync : " + ex.ToString());
                }
                else
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ SendTextAsync");
                }
                // As with binary sends, the failure shows up only through the cleared flag.
                bIsSocketConnected = false;
            }
            finally
            {
                // release for send
                Sendsemaphore.Release();
            }
        }

        // Method to Recieve Data From Server Asynchronously 
        public async Task ReceiveAsync()
        {
            try
            {
                while (true)
                {
                    // A new stream is used for each message, so fragments of one message are
                    // joined but never mixed with the next.
                    using (var memoryStream = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            // A fresh 1 MB buffer is used for each fragment; only result.Count
                            // bytes of it are copied, so a 3-byte frame adds 3 bytes to the
                            // stream.
                            byte[] buffer = new byte[1024 * 1024];
                            result = await websocket.ReceiveAsync(new ArraySegment<byte>(buffer), token.Token).ConfigureAwait(false);

                            if (result.MessageType == WebSocketMessageType.Close)
                            {
                                bIsSocketConnected = false;
                                RPCFTLog.WriteLogFile(index + " -> Close @ ReceiveAsync");
                                // Returning here ends the receive loop for good; the socket does
                                // not receive again after a close frame.
                                return;
                            }

                            await memoryStream.WriteAsync(buffer, 0, result.Count, CancellationToken.None).ConfigureAwait(false);

                        } while (!result.EndOfMessage);

                        // The type of the final fragment decides the queue.
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            this.HandleTextData(memoryStream);
                        }
                        else if (result.MessageType == WebSocketMessageType.Binary)
                        {
                            this.HandleBinaryData(memoryStream);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ ReceiveAsync : " + ex.ToString());
                }
                else
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ ReceiveAsync");
                }
                bIsSocketConnected = false;
            }
        }

        // Method to Store Recieved Data In Queue
        private void HandleBinaryData(MemoryStream memoryStream)
        {
            byte[] bytes = memoryStream.ToArray();
            _binaryMessageQueue.Enqueue(bytes);
        }

        // Method to Store Recieved Data In Queue
        private void HandleTextData(MemoryStream memoryStream)
        {
            string message = Encoding.UTF8.GetString(memoryStream.ToArray());

            //Write Log
            RPCFTLog.WriteLogFileWSstring(index + " -> websock str : " + message);

            // Status messages are matched as raw substrings in this order, so they never reach the
            // text queue; any other text, including JSON without these exact fields, is queued for
            // RecieveDataAsString.
            if (message.Contains("\"success_code\":\"202\""))
            {
                bIsSocketConnected = true;
            }
            else if (message.Contains("\"error_code\":\"404\""))
            {
                bIsSocketConnected = false;
                RPCFTLog.WriteLogFile(index + " -> Inside on msg error 404");

                // Raising Fire Event
                try
                {
                    // Raised with a null sender and null arguments; an exception from a handler,
                    // or from there being no subscriber, is logged here and does not stop the
                    // receive loop.
                    onDisconnected.Invoke(null, null);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile(index + " -> Exception in ws_OnMessage.... " + ex.ToString());
                }
                // End of Raising Fire Event
            }
            else if (message.Contains("\"error_code\":\"403\""))
            {
                //Display Server Is Busy.
                RPCFTLog.WriteLogFile(index + " -> Inside on msg error 403");
            }
            else
            {
                //Add in queue and remove in recievedatasasstring method
                _textMessageQueue.Enqueue(message);
            }
        }

        // Method to Return Oldest Recived Data As Bytes
        public Byte[] RecieveDataAsBinary(int nTimeout = 0)
        {
            Byte[] byteRemoteWSdata = null;

            if (!App.bUseOldWebsocket)
            {
                // Any value of zero or more uses the bounded wait; only a negative timeout waits
                // without limit.
                if (nTimeout > -1)
                {
                    int nCounter = 0;
                    // Converts milliseconds to a count of 5 ms sleeps, with a floor: 10000 gives
                    // 2000 loops, about 10 s, while 0 or anything up to 2000 gives 4000 loops,
                    // about 20 s.
                    nTimeout = nTimeout > 2000 ? nTimeout / 5 : 4000;

                    // wait and check periodically for connection and for timeout
                    while (_binaryMessageQueue.Count <= 0)
                    {
                        nCounter++;
                        System.Threading.Thread.Sleep(5);
                        // The flag is checked on every pass, so a disconnect throws even with a
                        // long timeout, though a message already queued is still returned first.
                        if (!bIsSocketConnected)
                        {
                            RPCFTLog.WriteLogFile(index + " -> websocket disconnected @ RecieveDataAsBinary 1");
                            throw new System.Net.Sockets.SocketException();
                        }
                        if (nCounter > nTimeout)
                        {
                            RPCFTLog.WriteLogFile(index + " -> timeout exception in RDAB " + nCounter + " > " + nTimeout);
                            throw new System.Net.Sockets.SocketException();
                        }
                    }
                }
                else
                {
                    // indefinite wait and check periodically for connection
                    while (_binaryMessageQueue.Count <= 0)
                    {
                        System.Threading.Thread.Sleep(50);

                        if (!bIsSocketConnected)
                        {
                            RPCFTLog.WriteLogFile(index + " -> websocket disconnected @ RecieveDataAsBinary 2");
                            throw new System.Net.Sockets.SocketException();
                        }
                    }
                }
                // The loops exit only when the queue has an item, so this returns the oldest
                // binary message.
                _binaryMessageQueue.TryDequeue(out byteRemoteWSdata);
            }
            else if (OldwebSock != null)
            {
                byteRemoteWSdata = OldwebSock.RecieveDataAsBinary(nTimeout);
            }

            return byteRemoteWSdata;
        }

        // Method to Return Oldest Recived Data As String
        public String RecieveDataAsString(int nTimeout = 0)
        {
            // Stays empty when the old client is selected but OldwebSock is null.
            String strData = string.Empty;

            if (!App.bUseOldWebsocket)
            {
                int nWaited = 0;
                // Here a timeout of zero or less waits without limit, unlike RecieveDataAsBinary;
                // for example 120 throws after three 50 ms sleeps, when nWaited reaches 150.
                while (_textMessageQueue.Count <= 0)
                {
                    System.Threading.Thread.Sleep(50);
                    nWaited += 50;
                    // This reader tests the socket state, not the connected flag, and skips the
                    // test while the socket is still null, so it can wait through a connect that
                    // has not finished.
                    if (websocket != null && websocket.State != WebSocketState.Open)
                    {
                        RPCFTLog.WriteLogFile(index + " -> websocket disconnected @ RecieveDataAsString");
                        throw new System.Net.Sockets.SocketException();
                    }
                    if (nTimeout > 0 && nWaited > nTimeout)
                    {
                        RPCFTLog.WriteLogFile(index + " -> timeout exception in RDAS " + nWaited + " > " + nTimeout);
                        throw new System.Net.Sockets.SocketException();
                    }
                }
                _textMessageQueue.TryDequeue(out strData);
            }
            else if (OldwebSock != null)
            {
                strData = OldwebSock.RecieveDataAsString(nTimeout);
            }

            return strData;
        }

        // Method to Send Data As String To Host
        public Boolean SendData(String strData)
        {
            if (!App.bUseOldWebsocket)
            {
                if (strData == null)
                {
                    return false;
                }

                // Wait for SendTextAsync to finish.
                Task.Run(() => SendTextAsync(strData)).Wait();
            }
            else if (OldwebSock != null)
            {
                OldwebSock.SendData(strData);
            }
            // The string overload does not check the connected flag before sending, unlike the
            // byte overload.
            return true;
        }

        // Method to Send Data As Bytes To Host
        public Boolean SendData(byte[] byteData)
        {
            if (!App.bUseOldWebsocket)
            {
                if (byteData == null)
                {
                    return false;
                }

                // If Connection is not there
                if (!bIsSocketConnected)
                {
                    RPCFTLog.WriteLogFile(index + " -> websocket disconnected @ SendData");
                    throw new System.Net.Sockets.SocketException();
                }

                // Wait for SendBytesAsync to finish.
                Task.Run(() => SendBytesAsync(byteData)).Wait();
            }
            else
            {
                if (OldwebSock != null)
                {
                    OldwebSock.SendData(byteData);
                }
            }

            // Also true when the old client is selected but OldwebSock is null and nothing was
            // sent.
            return true;
        }

        // Method to Close Websocket Connection
        public void CloseConnection()
        {
            try
            {
                if (!App.bUseOldWebsocket)
                {
                    // The flag is cleared before closing so that readers polling the queues throw
                    // instead of waiting on a closing socket.
                    bIsSocketConnected = false;
                    // Wait for Close Socket to finish
                    Task.Run(() => CloseSocket()).Wait();
                    RPCFTLog.WriteLogFile(index + " -> Viewer CloseConnection");
                }
                else if (OldwebSock != null)
                {
                    OldwebSock.CloseConnection();
                }
            }
            catch (Exception ex)
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ CloseConnection : " + ex.ToString());
                }
                else
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ CloseConnection");
                }
            }
        }

        // Method to Close Websocket Client Asynchronously 
        private async Task CloseSocket()
        {
            try
            {
                // Null when ConnectAsync never completed, in which case there is nothing to close.
                if (websocket != null)
                {
                    await websocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Close Connection", CancellationToken.None).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ CloseSocket : " + ex.ToString());
                }
                else
                {
                    RPCFTLog.WriteLogFile(index + " -> E @ CloseSocket");
                }
            }
        }

        /// <summary>
        /// Its values are cast to SecurityProtocolType in the constructor, where only Tls12 is
        /// used.
        /// </summary>
        private enum SslProtocolsHack
        {
            Tls = 192,
            Tls11 = 768,
            Tls12 = 3072
        }
    }
}
