/*
 * Builds the viewer side of the file-transfer window's networking and list interaction. The proxy
 * check reads proxy latencies from the settings ini, pings, and trades a speed figure with the
 * peer to decide whether to use TCP only and which proxy to prefer. LAN setup exchanges a command
 * byte and length-prefixed JSON over the shared SocketCommunication channel, then acts as client
 * or listener. Polling loops on the calling thread watch the shared IsLanConnSuccess and LANFailed
 * flags, which listener threads update. The mouse-down handlers on the left and right grids set
 * the drag-direction flags that Drop reads to start the transfer.
 */
namespace ObbeZa
{
    using Ninja.WebSockets;
    using Newtonsoft.Json;
    using GongSolutions.Wpf.DragDrop;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Net.WebSockets;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for FileTransferMainUI.xaml
    /// </summary>
    /// 
    public partial class FileTransferMainUI : Window, System.ComponentModel.INotifyPropertyChanged, IDragSource, IDropTarget
    {
        #region Local-Remote GetBestProxy for File Transfer

        /// <summary>
        /// Does nothing unless IsViewerAndHostLongDistance returns true. In that case it sends the
        /// peer a command byte and runs the local download test. It then reads the peer's 4-byte
        /// figure and may replace App.BestViewerAndHostProxy with the viewer's lowest-latency
        /// proxy. Any exception is logged, and whatever flags were already set stay as they are.
        /// </summary>
        private void GetLocalRemoteBestProxy()
        {
            try
            {
                string viewerBestProxy = string.Empty;
                // viewerBestProxy is filled by reference, so the proxy to prefer later comes from
                // the same ini lookup that made the distance decision.
                if (IsViewerAndHostLongDistance(ref viewerBestProxy))
                {
                    // The command byte goes out before the local test. The peer's 4-byte reply is
                    // therefore only read after the five local downloads have finished.
                    SocketCommunication.GetInstance.Send(new byte[1] { 73/*'I'*/ }, 1, 0, false);

                    int intLocalLatency = GetLocalInternetSpeed();
                    byte[] byRemoteLatency = new byte[4];
                    // The reply is taken as a 4-byte integer in BitConverter byte order, so both
                    // ends must encode it the same way.
                    SocketCommunication.GetInstance.Receive(ref byRemoteLatency, 4, 60, 0, false);
                    int intRemoteLatency = BitConverter.ToInt32(byRemoteLatency, 0);

                    RPCFTLog.WriteLogFile("Local Speed : " + intLocalLatency.ToString() + ", Remote Speed : " + intRemoteLatency.ToString());
                    // Both figures are KB/s download rates from GetLocalInternetSpeed-style tests,
                    // and zero means the test failed. The viewer's proxy is chosen only when the
                    // remote rate is over 1.25 times the local rate. Example: local 800 and remote
                    // 1100 gives 1100 > 1000, so the proxy is switched. With remote 950 it is not.
                    if (intLocalLatency > 0 && intRemoteLatency > 0 && intRemoteLatency > 1.25 * intLocalLatency)
                    {
                        App.BestViewerAndHostProxy = viewerBestProxy;
                        RPCFTLog.WriteLogFile("Viewer Best Proxy");
                    }

                    // bLongRangeConnection is set for every long-distance case, whether or not the
                    // proxy was switched.
                    RPCFTLog.WriteLogFile("Long Range Machine Connection - Only TCP");
                    bLongRangeConnection = true;

                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetLocalRemoteBestProxy : " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true when the host's proxy is far slower to reach than the viewer's own best
        /// proxy, or cannot be pinged at all. It returns false when the viewer has no usable proxy
        /// list, and exceptions also give false. sViewerBestProxy is filled even when the answer is
        /// false.
        /// </summary>
        private bool IsViewerAndHostLongDistance(ref string sViewerBestProxy)
        {
            bool bLongDistance = false;
            try
            {
                int iViewerLatency = 0;
                int iHostLatency = 0;

                //Getting Viewer Best Proxy and Latency

                if (GetViewerBestProxy(ref sViewerBestProxy, ref iViewerLatency)
                    && !string.IsNullOrEmpty(sViewerBestProxy) && iViewerLatency > 0)
                {
                    bool bPingHostProxy = false;
                    // The threshold is five times the viewer's best latency. Example: viewer 20 ms
                    // gives 100 ms, so a host latency of 130 is long distance and 90 is not.
                    int iLatencyThreshold = 5 * iViewerLatency;

                    //To Latency of Host's IP configured in viewer end
                    if (GetHostProxyLatencyFromViewer(ref iHostLatency))
                    {
                        bPingHostProxy = true;
                    }
                    else//Host IP not configured in viewerend, so check by pinging
                    {
                        RPCFTLog.WriteLogFile("Host Proxy Doesn't exists in list");
                        // The ping timeout is the threshold itself, so a host proxy that does not
                        // answer within 5× the viewer latency counts as long distance.
                        if (PingProxyAndGetRTT(App.proxy, iLatencyThreshold, ref iHostLatency))
                        {
                            bPingHostProxy = true;
                        }
                        else
                        {
                            RPCFTLog.WriteLogFile("Ping Host Proxy Failed");
                            bLongDistance = true;
                        }
                    }

                    // Only a measured latency is compared here. The ping-failure branch has
                    // already set the result.
                    if (bPingHostProxy && iHostLatency > iLatencyThreshold)
                    {
                        bLongDistance = true;
                    }
                }
                RPCFTLog.WriteLogFile("HostProxy : " + App.proxy + " : " + iHostLatency.ToString() + ", ViewerProxy : " + sViewerBestProxy + " : " + iViewerLatency.ToString());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ IsViewerAndHostLongDistance : " + ex.ToString());
            }
            return bLongDistance;
        }

        /// <summary>
        /// Reads the "pno" value as comma-separated name:latency pairs and returns the entry with
        /// the smallest latency. Pairs with an empty or quote-only name or latency are dropped. A
        /// non-numeric latency, a duplicate name or an entry without a colon throws, and the catch
        /// turns that into false with the ref values unchanged.
        /// </summary>
        private bool GetViewerBestProxy(ref string bestproxy, ref int latency)
        {
            bool bViewerBestProxyFound = false;

            try
            {
                IniFile ini = new IniFile("JALVERASettings.ini");

                string sProxyFull = ini.Read("pno", "RegSettings");
                // Example: "a:120,b:80" is sorted into b→80 then a→120, so bestproxy becomes b and
                // latency 80.
                if (!string.IsNullOrEmpty(sProxyFull))
                {
                    //To read proxy with its latency from local viewer ini
                    Dictionary<string, int> dictViewerProxyAndLatency = sProxyFull.Split(',')
                            .Select(pair => pair.Split(':'))
                            .Where(keyValue =>
                                !string.IsNullOrEmpty(keyValue[0])
                                && !string.IsNullOrEmpty(keyValue[1])
                                && !string.IsNullOrEmpty(keyValue[0].Trim(new char[] { '"' }))
                                && !string.IsNullOrEmpty(keyValue[1].Trim(new char[] { '"' }))
                            )
                            .ToDictionary(
                                keyValue => keyValue[0].Trim(new char[] { '"' }),
                                keyValue => keyValue[1].Trim(new char[] { '"' })
                            )
                            .Select(pair => new { Key = pair.Key, Value = int.Parse(pair.Value) })
                            .OrderBy(kvp => kvp.Value)
                            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

                    // First() is used as the minimum because the final dictionary is filled from
                    // the sequence already ordered by latency.
                    if (dictViewerProxyAndLatency.Count > 0)
                    {
                        //The first element will be with least latency
                        bestproxy = dictViewerProxyAndLatency.First().Key;
                        latency = dictViewerProxyAndLatency.First().Value;
                        bViewerBestProxyFound = true;
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetViewerBestProxy : " + ex.ToString());
            }
            return bViewerBestProxyFound;
        }

        /// <summary>
        /// Joins two ini lists in two steps. Each ProxyFull entry maps a proxy to a second key, and
        /// that second key is looked up in ProxyRtt to get the latency. Only App.proxy is then
        /// checked in the joined result. It returns false when App.proxy is absent, and also on any
        /// parse error or exception.
        /// </summary>
        private bool GetHostProxyLatencyFromViewer(ref int latency)
        {
            bool bGettingHostProxyLatency = false;

            try
            {
                IniFile ini = new IniFile("JALVERASettings.ini");

                string ProxyFull = ini.ReadLarge("ProxyFull", "General Settings");
                string ProxyRtt = ini.ReadLarge("ProxyRtt", "General Settings");

                // Pairs with an empty key or value, whether empty as written or empty after
                // stripping quotes, are skipped. A duplicate key makes ToDictionary throw, which
                // ends the lookup with false.
                Dictionary<string, string> dictProxyAndRegion = ProxyFull.Split(',')
                    .Select(pair => pair.Split(':'))
                    .Where(keyValue => 
                        !string.IsNullOrEmpty(keyValue[0]) 
                        && !string.IsNullOrEmpty(keyValue[1])
                        && !string.IsNullOrEmpty(keyValue[0].Trim(new char[] { '"' }))
                        && !string.IsNullOrEmpty(keyValue[1].Trim(new char[] { '"' }))
                    ) //removing empty and null keys/values
                    .ToDictionary(
                        keyValue => keyValue[0].Trim(new char[] { '"' }),
                        keyValue => keyValue[1].Trim(new char[] { '"' })
                    );

                Dictionary<string, string> dictProxyAndLatency = ProxyRtt.Split(',')
                    .Select(pair => pair.Split(':'))
                    .Where(keyValue => 
                        !string.IsNullOrEmpty(keyValue[0])
                        && !string.IsNullOrEmpty(keyValue[1])                                                
                        && !string.IsNullOrEmpty(keyValue[0].Trim(new char[] { '"' }))
                        && !string.IsNullOrEmpty(keyValue[1].Trim(new char[] { '"' }))
                    ) //removing empty and null keys/values
                    .ToDictionary(
                        keyValue => keyValue[0].Trim(new char[] { '"' }),
                        keyValue => keyValue[1].Trim(new char[] { '"' })
                     );

                Dictionary<string, string> dictFinalRegProxyLatency = new Dictionary<string, string>();
                // Example: ProxyFull "p1:r1,p2:r9" and ProxyRtt "r1:40" give only p1→"40". p2 is
                // dropped because r9 has no latency entry.
                foreach (KeyValuePair<string, string> kvp in dictProxyAndRegion)
                {
                    if (dictProxyAndLatency.ContainsKey(kvp.Value))
                    {
                        dictFinalRegProxyLatency.Add(kvp.Key, dictProxyAndLatency[kvp.Value]);
                    }
                }

                // The latency is parsed only for the host's proxy, so bad numbers on other entries
                // do not matter.
                if (dictFinalRegProxyLatency.ContainsKey(App.proxy))
                {
                    bGettingHostProxyLatency = true;
                    latency = int.Parse(dictFinalRegProxyLatency[App.proxy]);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetHostProxyLatencyFromViewer : " + ex.ToString());
            }
            return bGettingHostProxyLatency;
        }

        /// <summary>
        /// Measures download throughput rather than delay. It downloads a test file five times,
        /// times each download, and keeps the highest KB/s as an int. An exception stops the
        /// remaining rounds but keeps the best rate so far. A return of 0 means no round produced a
        /// positive rate.
        /// </summary>
        private int GetLocalInternetSpeed()
        {
            int iInternetLatency = 0;
            try
            {
                for (int i = 0; i < 5; i++)
                {
                    string url = "https://download.example/downloads/speedtest.txt";
                    string savetopath = App.dataPath;
                    // A trailing backslash is added so the file name is appended inside
                    // App.dataPath rather than glued onto the folder name.
                    if (!savetopath.EndsWith("\\"))
                    { 
                        savetopath = savetopath + "\\";
                    }
                    // The file name includes App.hostMacID, and the file is deleted at the end of
                    // each round.
                    savetopath = savetopath + @"FileTransferViewerTestFile_" + App.hostMacID + ".txt";

                    Stopwatch timer = new Stopwatch();
                    timer.Start();

                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(url, savetopath);
                    }
                    timer.Stop();

                    //FileSize
                    long fileSize = 0;
                    string sErrorInfo = string.Empty;
                    ExtendedFileInfo ext;
                    // The size comes from the file on disk after the download. If the size lookup
                    // fails, fileSize stays 0 and the round gives a rate of 0, which is never
                    // kept.
                    if (LongFilePathHandler.GetLongFileItemDetailsFileInfo(savetopath, out ext, out sErrorInfo))
                    {
                        fileSize = ext.Size;
                    }
                    else
                    {
                        RPCFTLog.WriteLogFile("E @ FileSizeRetrieval: Failed to get file size for path: " + savetopath + " Error: " + sErrorInfo);
                    }
                    // Rate = bytes / seconds / 1024. Example: 512000 bytes in 0.5 s gives 1000
                    // KB/s.
                    double downloadTimeSeconds = timer.Elapsed.TotalSeconds;

                    //Byte/s to KB/s
                    double downloadSpeed = fileSize / downloadTimeSeconds / 1024;

                    // Only a higher positive rate replaces the stored value, so the result is the
                    // best of the five rounds.
                    if (downloadSpeed > 0 && downloadSpeed > iInternetLatency)
                    {
                        iInternetLatency = (int)downloadSpeed;
                    }
                    File.Delete(savetopath);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ GetLocalInternetSpeed : " + ex.ToString());
            }
            return iInternetLatency;
        }
        #endregion Local-Remote GetBestProxy for File Transfer

        #region LAN Connection

        /// <summary>
        /// Sets up a direct LAN link in one of two ways, depending on whether the host's stored LAN
        /// IP answers a 50 ms ping. If it answers, the viewer asks the host for a port and connects
        /// to it as client. If not, the viewer offers its own IP and a free port and listens if the
        /// host agrees. Failures are only logged.
        /// </summary>
        private void SendLanConnectionRequest()
        {
            try
            {
                IniFile iniremote = new IniFile("JALVERASettings.ini");
                string HostIP = iniremote.Read("FTHostIPAddress", App.hostMacID);
                // HostIP is read from the ini section named by App.hostMacID. An empty value makes
                // the ping return false, so the listen branch is taken.
                if (PingHostLanIP(HostIP))
                {
                    RPCFTLog.WriteLogFile("Ping to Host Success : " + App.connType.ToString());
                    // Both branches send the same command byte before the JSON. The peer tells
                    // them apart by the server and ping fields.
                    SocketCommunication.GetInstance.Send(new byte[1] { 72/*'H'*/ }, 1, 0, false);

                    string sendjson = JsonConvert.SerializeObject(new LanRequestStruct()
                    {
                        ping = true,
                        server = true
                    });

                    // The send and the reply both use the 4-byte length-prefix framing, so the
                    // receive blocks until the whole reply has arrived.
                    SendTextJsonData(sendjson);
                    string receivejson = GetTextJsonData();
                    LanRequestStruct lansocket = null;
                    lansocket = JsonConvert.DeserializeObject<LanRequestStruct>(receivejson);
                    if (lansocket != null)
                    {
                        // The port in the host's reply is the one the client socket connects to at
                        // HostIP.
                        InitializeDynamicClientSocketForLan(HostIP, lansocket.port);
                    }
                }
                else
                {
                    RPCFTLog.WriteLogFile("Ping to Host Failed : " + App.connType.ToString());
                    // The local IP and the free port are fixed here and sent to the host, so the
                    // same port must be used when the listener starts.
                    string localIp = GetLocalIPAddress();
                    int freePortForLAN = GetOpenPort();


                    SocketCommunication.GetInstance.Send(new byte[1] { 72/*'H'*/ }, 1, 0, false);

                    string sendjson = JsonConvert.SerializeObject(new LanRequestStruct()
                    {
                        server = false,
                        IP = localIp,
                        port = freePortForLAN
                    });

                    SendTextJsonData(sendjson);
                    RPCFTLog.WriteLogFile("sendjson : " + sendjson);
                    string receivejson = GetTextJsonData();
                    RPCFTLog.WriteLogFile("receivejson : " + receivejson);
                    LanRequestStruct lansocket = JsonConvert.DeserializeObject<LanRequestStruct>(receivejson);

                    // A true ping in the reply means the host reached the viewer. Only then does
                    // the viewer listen on freePortForLAN, with its own 3-second wait.
                    if (lansocket.ping)
                    {
                         InitializeDynamicServerSocketForLan(freePortForLAN);                        
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SendLanConnectionRequest : " + ex.ToString());
            }
        }
        #endregion

        #region Other Helper methods
        /// <summary>
        /// Compares the viewer's public IP with the host's stored public IP. Any ":port" suffix is
        /// removed from the host value, and both values are trimmed before comparing. An empty
        /// value on either side, or an exception, gives false.
        /// </summary>
        private bool IsViewerAndHostSameNetwork()
        {
            bool bIsSameNetwork = false;

            try
            {
                IniFile viewerini = new IniFile("JALVERASettings.ini");
                string sViewerPublicIp = viewerini.Read("IP", "General Settings");

                //host
                string sHostPublicIp = viewerini.Read("hostpublicIP", App.hostMacID);
                string sHostPublicOnlyIp = string.Empty;
                if (!string.IsNullOrEmpty(sHostPublicIp))
                {
                    // Only the text before the first colon is kept. For example "host:1234"
                    // becomes "host".
                    if (sHostPublicIp.Contains(':'))
                    {
                        sHostPublicOnlyIp = sHostPublicIp.Substring(0, sHostPublicIp.IndexOf(':'));
                    }
                    else
                    {
                        sHostPublicOnlyIp = sHostPublicIp;
                    }

                    if (!string.IsNullOrEmpty(sViewerPublicIp) && !string.IsNullOrEmpty(sHostPublicOnlyIp) && sViewerPublicIp.Trim() == sHostPublicOnlyIp.Trim())
                    {
                        bIsSameNetwork = true;
                    }
                }
                RPCFTLog.WriteLogFile("ViewerPublic : " + sViewerPublicIp + ", HostPublicIP : " + sHostPublicOnlyIp + " -> " + bIsSameNetwork.ToString());

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ IsViewerAndHostSameNetwork : " + ex.ToString());
            }
            return bIsSameNetwork;
        }

        /// <summary>
        /// Writes a 4-byte length in BitConverter's machine byte order, then the UTF-8 bytes.
        /// GetTextJsonData reads the same framing, and the length counts bytes, not characters.
        /// </summary>
        private void SendTextJsonData(string json)
        {
            byte[] ndata = Encoding.UTF8.GetBytes(json);
            int length = ndata.Length;
            byte[] lengthbyte = BitConverter.GetBytes(length);
            SocketCommunication.GetInstance.Send(lengthbyte, 4, 0, false);
            SocketCommunication.GetInstance.Send(ndata, length, 0, false);
        }

        /// <summary>
        /// Reads the 4-byte length first and then exactly that many bytes. This relies on the peer
        /// using SendTextJsonData's framing. A length of 0 gives an empty string.
        /// </summary>
        private string GetTextJsonData()
        {
            byte[] lengthbyte = new byte[4];
            SocketCommunication.GetInstance.Receive(ref lengthbyte, 4, 0, 0, false);
            int length = BitConverter.ToInt32(lengthbyte, 0);
            // The buffer is sized from the received length, so a wrong prefix from the peer
            // changes how much is read.
            byte[] ndata = new byte[length];
            SocketCommunication.GetInstance.Receive(ref ndata, length, 0, 0, false);
            return Encoding.UTF8.GetString(ndata, 0, length);
        }
        #endregion Other Helper methods

        #region Pinging
        /// <summary>
        /// Returns true only for a successful echo within 50 ms. An empty name, a timeout, an
        /// unreachable host or an exception all give false.
        /// </summary>
        public bool PingHostLanIP(string nameOrAddress)
        {
            try
            {
                if (!string.IsNullOrEmpty(nameOrAddress))
                {
                    using (Ping pinger = new Ping())
                    {
                        PingReply reply = pinger.Send(nameOrAddress, 50);
                        if (reply.Status == IPStatus.Success)
                        {
                            RPCFTLog.WriteLogFile("PingHostLanIP Success");
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PingHostLanIP : " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// maxwaittime is the ping timeout in milliseconds. pingtime is written only on success, so
        /// on false the caller's value is left as it was.
        /// </summary>
        public bool PingProxyAndGetRTT(string nameOrAddress, int maxwaittime, ref int pingtime)
        {
            try
            {
                if (!string.IsNullOrEmpty(nameOrAddress))
                {
                    using (Ping pinger = new Ping())
                    {
                        PingReply reply = pinger.Send(nameOrAddress, maxwaittime);
                        if (reply.Status == IPStatus.Success)
                        {
                            RPCFTLog.WriteLogFile("Ping Proxy Success");
                            // RoundtripTime is a long in milliseconds, cast to int for the latency
                            // comparisons.
                            pingtime = (int)reply.RoundtripTime;
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ PingProxyAndGetRTT : " + ex.ToString());
            }
            return false;
        }
        #endregion Pinging

        #region Column Resising
        /// <summary>
        /// Keeps the icon column at least 30 wide. A drag to 30 or below marks the event handled
        /// and sets the column back to 30.
        /// </summary>
        private void GridViewIconColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.NewSize.Width <= 30)
                {
                    e.Handled = true; // stop the resizing
                    ((GridViewColumnHeader)sender).Column.Width = 30; // manually set width to minimum
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ GridViewIconColumnHeader_SizeChanged [" + ex.ToString() + "]");
            }
        }
        private void GridViewNameColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Same rule as the icon column, with a floor of 80.
        /// </summary>
        private void GridViewSizeColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.NewSize.Width <= 80)
                {
                    e.Handled = true; // stop the resizing
                    ((GridViewColumnHeader)sender).Column.Width = 80; // manually set width to minimum
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ GridViewSizeColumnHeader_SizeChanged [" + ex.ToString() + "]");
            }
        }

        /// <summary>
        /// The snap triggers at 145 or below but sets 150. For example, dragging to 140 yields 150,
        /// while widths from 146 to 149 are left as they are.
        /// </summary>
        private void GridViewLMDColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.NewSize.Width <= 145)
                {
                    e.Handled = true; // stop the resizing
                    ((GridViewColumnHeader)sender).Column.Width = 150; // manually set width to minimum
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ GridViewLMDColumnHeader_SizeChanged [" + ex.ToString() + "]");
            }
        }
        /// <summary>
        /// The override cursor applies to the whole application. It is skipped while the window
        /// shows the Wait cursor, so the busy indicator is not replaced by the resize cursor.
        /// </summary>
        private void UIElement_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.SizeWE;
            }
        }

        private void UIElement_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (this.Cursor != Cursors.Wait)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Only a text box that holds keyboard focus clears IsFolderAndFileInEditMode. The left
        /// grid's mouse-down handler reads this flag.
        /// </summary>
        private void OnMouseLeaveOnTextBox(object sender, MouseEventArgs e)
        {
            TextBox text = (TextBox)sender;
            if (text != null)
            {
                if (text.IsKeyboardFocusWithin)
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    IsFolderAndFileInEditMode = false;
                }
            }

        }

        /// <summary>
        /// Sets the I-beam cursor and the edit-mode flag only for a focused text box, so hovering
        /// over a text box that is not being edited changes nothing.
        /// </summary>
        private void OnMouseEnterOnTextBox(object sender, MouseEventArgs e)
        {
            TextBox text = (TextBox)sender;
            if (text != null)
            {
               if (text.IsKeyboardFocusWithin)
                {
                    Mouse.OverrideCursor = Cursors.IBeam;
                    IsFolderAndFileInEditMode = true;
                }
            }
        }
        #endregion

        #region Drag and Drop between Local and Remote machine

        /// <summary>
        /// Name of the visual the drag last passed over. DragOver sets it, Drop needs it to be
        /// non-empty, and Drop always clears it afterwards.
        /// </summary>
        public string _dragoverListing { get; set; }

        /// <summary>
        /// Set together with _IsRightGroupDrag by the grids' mouse-down handlers. Exactly one is
        /// true after a handled click, and StartDrag and Drop use them to choose source and
        /// direction.
        /// </summary>
        public bool _IsLeftGroupDrag
        {
            get; set;
        }

        public bool goforDrag
        {
            get;set;
        }

        public bool _IsRightGroupDrag
        {
            get; set;
        }

        /// <summary>
        /// DragOver is called when the dragging is moved over the control where the DragHandler is registered
        /// dropInfo is defined as DragDrop.IDropInfo
        /// </summary>
        /// <param name="dropInfo"></param>
        void IDropTarget.DragOver(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            try
            {
                // Without drag info there is no source to move from, so the drop is refused.
                if (dropInfo == null || dropInfo.DragInfo == null)
                {
                    if (dropInfo != null)
                        dropInfo.Effects = DragDropEffects.None;
                    return;
                }

                // Every valid hover is shown as a move, and the same-grid check is left to Drop.
                dropInfo.Effects = System.Windows.DragDropEffects.Move;

                _dragoverListing = ((System.Windows.FrameworkElement)dropInfo.VisualTarget).Name;
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Error in " + System.Reflection.MethodBase.GetCurrentMethod().Name + ",Error : " + ex?.ToString());
            }
        }

        /// <summary>
        /// Start drag is called when the drag begins
        /// dragInfo is defined as DragDrop.IDragInfo
        /// </summary>
        /// <param name="dragInfo"></param>
        void IDragSource.StartDrag(GongSolutions.Wpf.DragDrop.IDragInfo dragInfo)
        {
            // A drag is not set up while IsCtlPressed is true. Otherwise the whole grid named by
            // the direction flags becomes the drag data, not the selected rows.
            try
            {
                if (dragInfo == null)
                {
                    dragInfo.Effects = System.Windows.DragDropEffects.None;
                    return;
                }
              
                 if (!IsCtlPressed)
                {
                    //For the ctrl key for using shortcut keys to perform some actions
                    dragInfo.Effects = DragDropEffects.Move;

                    // If neither flag is set, Data is left as the library provided it.
                    if (_IsLeftGroupDrag)
                        dragInfo.Data = LeftFolderListing;
                    else if (_IsRightGroupDrag)
                        dragInfo.Data = RightFolderListing;
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Drop is called when something is dropped on the control where the DropHandler is registered
        /// dropInfo is defined as DragDrop.IDropInfo
        /// </summary>
        /// <param name="dropInfo"></param>
        void IDropTarget.Drop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            // Works in two guarded steps. The first rejects a drop onto the same visual it came
            // from. The second starts the transfer in the direction given by the drag flags and
            // then clears _dragoverListing. An exception in the first step returns before any
            // transfer.
            try
            {
                if (dropInfo == null || dropInfo.DragInfo == null)
                {
                    if (dropInfo != null)
                        dropInfo.Effects = DragDropEffects.None;
                    return;
                }
                string dragtype = ((System.Windows.FrameworkElement)dropInfo.DragInfo.VisualSource).Name;
                string droptype = ((System.Windows.FrameworkElement)dropInfo.VisualTarget).Name;

                // Source and target are compared by element name, so dropping back onto the grid
                // the drag started from does nothing.
                if (dragtype == droptype)
                {
                    dropInfo.Effects = DragDropEffects.None;
                    return;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Error in " + System.Reflection.MethodBase.GetCurrentMethod().Name + ",Error : " + ex?.ToString());
                return;
            }

            try
            {
                if (!String.IsNullOrEmpty(_dragoverListing))
                {
                    // Left-to-right calls ViewerToHost_Click and right-to-left calls
                    // HostToViewer_Click, each with null sender and args. If both flags or neither
                    // are set, nothing is transferred.
                    if (_IsLeftGroupDrag && !_IsRightGroupDrag)
                        ViewerToHost_Click(null, null);
                    else if (!_IsLeftGroupDrag && _IsRightGroupDrag)
                        HostToViewer_Click(null, null);
                }
                _dragoverListing = string.Empty;
            }
            catch (Exception ex)
            {
                _dragoverListing = string.Empty;
                RPCFTLog.WriteLogFile("Error in " + System.Reflection.MethodBase.GetCurrentMethod().Name + ",Error : " + ex?.ToString());
            }
        }

        /// <summary>
        /// Remote Files Listing
        /// If right data grid has column edit cell mode, stops that and allows only drag, 
        /// If right data grid doesn't have any column edit cell mode, allows only drag
        /// Else Setting isKeyboardFocus to false
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightFolderListing_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hit-tests the click against the right grid. It commits a pending cell edit when the
            // grid is in edit mode or the click missed a row, unless the click landed in a text
            // box. A click that misses rows, headers and the scroll viewer clears keyboard focus
            // and returns before the drag flags change. In every other case, exceptions included,
            // the right side becomes the drag source.
            try
            {
                System.Windows.Point p = e.GetPosition(sender as UIElement);
                HitTestResult result = VisualTreeHelper.HitTest(RightFolderListing, p);
                DataGridRow dgData = VisualHelperClass.GetParentOfType<DataGridRow>(result.VisualHit);
                DataGridColumnHeader dgHeader = VisualHelperClass.GetParentOfType<DataGridColumnHeader>(result.VisualHit);
                ScrollViewer scrollViewer = VisualHelperClass.GetParentOfType<ScrollViewer>(result.VisualHit);
                TextBox txtbox = VisualHelperClass.GetParentOfType<TextBox>(result.VisualHit);
                if (RightCurrentCellEditMode || dgData == null)
                {
                    if (txtbox == null)
                    {
                        RightFolderListing.Focus();
                        RightFolderListing.CommitEdit();
                    }
                }
                // This early return skips the flag update, so the previous drag direction stays in
                // effect.
                if (dgData == null && dgHeader == null && scrollViewer == null)
                {
                    IsManualKeyBoardFocus = true;
                    Keyboard.ClearFocus();
                    return;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Error in RightFolderPreviewMouseDown" + ex.ToString());
            }
            _IsRightGroupDrag = true;
            _IsLeftGroupDrag = false;
        }

        /// <summary>
        /// Remote Files Listing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightFolderListing_PreviewMouseMove(object sender, MouseEventArgs e)
        {
           
        }
        
        /// <summary>
        /// Remote Files Listing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightFolderListing_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Client PC Files Listing
        /// if left data grid has column edit cell mode, stops that and allows only drag, 
        /// If left data grid doesn't have any column edit cell mode, allows only drag
        /// Else Setting isKeyboardFocus to false
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftFolderListing_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The left-grid version of the same hit test has two differences. It commits when the
            // grid is not in edit mode or no row was hit, without a text-box check. Its empty-area
            // case also needs IsFolderAndFileInEditMode to be false, and it sets
            // IsManualKeyBoardFocus without clearing focus. Apart from that early return, the left
            // side becomes the drag source.
            try
            {
                System.Windows.Point p = e.GetPosition(sender as UIElement);
                HitTestResult result = VisualTreeHelper.HitTest(LeftFolderListing, p);
                ScrollViewer scrollViewer = VisualHelperClass.GetParentOfType<ScrollViewer>(result.VisualHit);
                DataGridRow dgData = VisualHelperClass.GetParentOfType<DataGridRow>(result.VisualHit);
                DataGridColumnHeader dgHeader = VisualHelperClass.GetParentOfType<DataGridColumnHeader>(result.VisualHit);

                if (!LeftCurrentCellEditMode || dgData == null)
                {
                    LeftFolderListing.Focus();
                    LeftFolderListing.CommitEdit();
                }

                if (dgData == null && dgHeader == null && !IsFolderAndFileInEditMode && scrollViewer == null)
                {
                    IsManualKeyBoardFocus = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Error in LeftFolderPreviewMouseDown" + ex.ToString());

            }

            _IsRightGroupDrag = false;
            _IsLeftGroupDrag = true;
        }

        /// <summary>
        /// Client PC Files Listing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftDataGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            
        }

        /// <summary>
        /// Client PC Files Listing
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LeftFolderListing_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the left button ends drag eligibility through the shared flag that
            // CanStartDrag reads.
            SharedResources.gofordrag = false;
        }

        /// <summary>
        /// Drags start only while SharedResources.gofordrag is true. Button-up, Dropped and
        /// DragCancelled all reset it.
        /// </summary>
        public bool CanStartDrag(IDragInfo dragInfo)
        {
            if (SharedResources.gofordrag)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void Dropped(IDropInfo dropInfo)
        {
            SharedResources.gofordrag = false;
        }

        public void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        public void DragCancelled()
        {
            SharedResources.gofordrag = false;
        }

        /// <summary>
        /// Returning true tells the drag-drop library that the exception has been dealt with.
        /// </summary>
        public bool TryCatchOccurredException(Exception exception)
        {
            return true;
        }
        #endregion

        #region Initilizing LanConnection using Thread

        /// <summary>
        /// Function to Initilize Viewer FT Screen with Lan Connection using Thread
        /// </summary>
        /// 
        public void InitializeViewerFTLanConnection()
        {
            // Resets suite mode and the connected-port list, then listens on App.port in server
            // mode on the calling thread. The accept itself completes asynchronously through
            // AcceptCallback.
            try
            {
                App.suiteLaunch = false;
                ConnectedLanPorts.Clear();
                lanConnectionType = LanConnectionType.server;
                InitializeServerSocketForLan(App.port);
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitializeViewerFTSocketForLan : " + ex.ToString());
            }
        }

        /// <summary>
        /// Function to Initilize SuiteFT Screen with Lan Connection using Thread
        /// </summary>
        /// <param name="HostIP"></param>
        public void InitializeSuiteFTLanConnection(string HostIP)
        {
            // Runs in three steps. It finds the local IP, sends the host a UDP request naming a
            // free port, and listens on that port on an STA thread. It then blocks for about 3
            // seconds waiting for the shared flags. If the connection was not made, it sets
            // LANFailed, stops the thread and closes the listener.
            int freePortForLAN;
            try
            {
                lanConnectionType = LanConnectionType.server;
                //1. Get LocalIP Address
                string localIp = GetLocalIPAddress();
                // An empty IP only logs, so the wait then runs to its timeout. Loopback sets
                // LANFailed, so the wait ends at once.
                if (localIp == string.Empty)
                {
                    RPCFTLog.WriteLogFile("IP not found");
                }
                else if (localIp == "127.0.0.1")
                {
                    RPCFTLog.WriteLogFile("No Internet. Retrying using websocket.");
                    LANFailed = true;
                }
                else
                {
                    // This port is both announced to the host and listened on, so the two must
                    // match.
                    freePortForLAN = GetOpenPort();
                    //2. Send Lan Connection request to Host Service using UDP
                    if (SendLanStructToHostService(localIp, HostIP, freePortForLAN))
                    {
                        // App.port is updated only after the UDP send succeeds, so a failed send
                        // leaves the old port in place.
                        App.port = freePortForLAN;

                        //3. Abort Suitelanthreas if already thread is open
                        AbortSuiteFTLanThread();

                        //4. Initiliaze Server Socket Thread in STA, so parent thread (so that open file dialog write without errors)
                        SuiteFTLanThread = new System.Threading.Thread(delegate () { InitializeServerSocketForLan(freePortForLAN); });
                        // The listener runs on its own STA thread. InitializeServerSocketForLan
                        // returns after BeginAccept, so the thread mainly sets up the listen.
                        SuiteFTLanThread.SetApartmentState(System.Threading.ApartmentState.STA);
                        SuiteFTLanThread.Start();
                    }
                    else
                    {
                        LANFailed = true;
                    }
                }

                //5. Initial condition to check whether LanConnection is success or not
                WaitForLanConnection();

                // Every failure route ends here with LANFailed set and the listener torn down,
                // whether it was a timeout, an early failure or no IP.
                if (IsLanConnSuccess != true)
                {
                    RPCFTLog.WriteLogFile("LAN Timeout");
                    LANFailed = true;
                    AbortSuiteFTLanThread();
                    CloseLanServerIfRunning();
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitializeSuiteFTLanConnection : " + ex.ToString());
                LANFailed = true;
            }
        }

        /// <summary>
        /// Condition to wait for LAN Connection for about 3 Seconds
        /// </summary>
        void WaitForLanConnection()
        {
            // Polls every 150 ms until IsLanConnSuccess is true, LANFailed is set, or 20 polls
            // have run. Nineteen sleeps come to about 2.85 s, which is the "3 seconds".
            int iSec = 0;
            while (IsLanConnSuccess != true)
            {
                if (LANFailed)
                {
                    RPCFTLog.WriteLogFile("Lan Failed @ WaitForLanConnection");
                    break;
                }
                else
                {
                    iSec++;
                    // Logs on polls 1, 6, 11 and 16, so the log shows progress without a line for
                    // every poll.
                    if (iSec % 5 == 1)
                    {
                        RPCFTLog.WriteLogFile("LanFailed");
                    }
                    if (iSec == 20)
                    {
                        RPCFTLog.WriteLogFile("Lan 3 secs Timeout @ WaitForLanConnection");
                        break;

                    }
                    Thread.Sleep(150);
                }
            }
        }

        /// <summary>
        /// To Send Lan Struct to Host Service using UDP
        /// </summary>
        /// <param name="localIp"></param>
        /// <param name="HostIP"></param>
        /// <param name="freePortForLAN"></param>
        /// <returns></returns>
        private bool SendLanStructToHostService(string localIp, string HostIP, int freePortForLAN)
        {
            // Sends one UDP datagram describing the viewer's IP and free port to HostIP. True
            // means only that SendTo returned, not that the host received or accepted it. A HostIP
            // that is not an IP literal makes IPAddress.Parse throw, which gives false.
            try
            {
                // Binding to address 0 and port 0 lets the system pick any local interface and a
                // free source port.
                IPEndPoint LocalEndPoint = new IPEndPoint(0, 0);
                Socket socketSend = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
                if (socketSend != null)
                {
                    socketSend.Bind(LocalEndPoint);
                    HostDiscovery udpStructHost = GetFTLanStruct(freePortForLAN, localIp);

                    // The host service is addressed at a fixed UDP port, so both sides must use
                    // the same value.
                    IPEndPoint hostEP = new IPEndPoint(IPAddress.Parse(HostIP), 5960);
                    byte[] sendbuf = Serialize(udpStructHost);

                    socketSend.SendTo(sendbuf, hostEP);
                    return true;
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ SendLanStructToHostService : " + ex.ToString());
            }
            return false;
        }


        /// <summary>
        /// Port 0 is treated as "no port" and returns without listening. Otherwise any earlier
        /// listener is closed first, so re-initialising does not hit an address already in use.
        /// Then it binds on all interfaces and starts one asynchronous accept. Any failure sets
        /// LANFailed, which ends the waiting loops early.
        /// </summary>
        public void InitializeServerSocketForLan(int Port)
        {
            try
            {
                if (Port != 0)
                {
                    RPCFTLog.WriteLogFile("InitializeServerSocketForLan Port : " + Port .ToString());
                    IPEndPoint EP = new IPEndPoint(0, Port);
                    SocketPermission permission = new SocketPermission(NetworkAccess.Accept, TransportType.All, "", SocketPermission.AllPorts);
                    CloseLanServerIfRunning();

                    LANServerSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                    if (LANServerSocket != null)
                    {
                        LANServerSocket.Bind(EP);
                        RPCFTLog.WriteLogFile("Listening for LAN Connection");
                        // The backlog of 10 limits pending connections, and only one BeginAccept
                        // is issued here.
                        LANServerSocket.Listen(10);
                        // Callback to recieve connection form the client
                        AsyncCallback cb = new AsyncCallback(AcceptCallback);
                        // The listening socket is passed as the async state so the callback can
                        // complete the accept on it.
                        LANServerSocket.BeginAccept(cb, LANServerSocket);
                    }
                }                
            }
            catch (Exception ex)
            {                
                RPCFTLog.WriteLogFile("E @ InitializeServerSocketForLan : " + ex.ToString());
                LANFailed = true;
            }
        }

        /// <summary>
        /// To Initilize Dynamic Server Socket using Thread
        /// </summary>
        /// <param name="Port"></param>

        public void InitializeDynamicServerSocketForLan(int Port)
        {
            // Resets both flags before starting the listener thread. Otherwise stale values from
            // an earlier attempt would end the wait at once. The method then polls every 100 ms
            // for up to 30 rounds, about 3 s, and stops early on success or LANFailed.
            try
            {
                lanConnectionType = LanConnectionType.dynamicserver;
                IsLanConnSuccess = false;
                LANFailed = false;
                System.Threading.Thread InitFTServerthdLan = new System.Threading.Thread(delegate () { InitializeServerSocketForLan(Port); });
                InitFTServerthdLan.SetApartmentState(System.Threading.ApartmentState.STA);
                InitFTServerthdLan.Start();//Viewer as Lan Server

                int iSec = 0;
                while (LANFailed != true)
                {
                    iSec++;
                    if (IsLanConnSuccess)
                    {
                        break;
                    }
                    // Success is checked before the count, so a connection that arrives on round
                    // 30 still counts.
                    if (iSec == 30)
                    {
                        RPCFTLog.WriteLogFile("DynamicServer 3 secs Timeout");
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
                RPCFTLog.WriteLogFile("DynamicServer Lan Connection Status : " + IsLanConnSuccess.ToString());
                // On failure the listener thread is aborted if it is still alive, and errors from
                // the abort are ignored. The listening socket itself is not closed here.
                if (!IsLanConnSuccess)
                {
                    try
                    {
                        if (InitFTServerthdLan != null && InitFTServerthdLan.IsAlive)
                        {
                            InitFTServerthdLan.Abort();
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ InitializeDynamicServerSocketForLan : " + ex.ToString());
            }
        }
        #endregion
    }
}
