/*
 * Sets up the window's settings, background threads and cached values at startup, and serves
 * several UI handlers and network helpers. InitilizeVariables fills missing keys in ini with
 * defaults and looks up the public IP on a separate thread. When the service type is 2 or 3 and
 * the service is started, it tries to get a per-user host token. It then starts monitor and
 * refresh threads, queues control updates on the Dispatcher, and loads saved session IDs and
 * usernames from StoredValues.xml. GetMACAddress picks a PCI adapter address and prefers one that
 * was stored before. GetAllowedHostCout posts a form request and counts online and in-session
 * hosts from two JSON lists into App fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
    using System.Security.Principal;
    using System.Windows.Forms;
    using System.Windows.Media;
using Microsoft.Win32;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Media.Imaging;
using ObriTo.Properties;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Collections.Concurrent;
using SysIOCompression = System.IO.Compression;
using System.Windows.Threading;

namespace ObriTo
{
public partial class IxvaVan : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The outer try means any uncaught exception skips every later step, and only its message
        /// is logged. The IP lookup runs alongside the rest, so the IP key may be written after
        /// this method has returned.
        /// </summary>
        private void InitilizeVariables()
        {
            try
            {
                // The public IP lookup runs on its own thread so network delay does not hold up
                // the rest of startup. Its result goes under the IP key in General Settings.
                var IPThread = new System.Threading.Thread(() =>
                {
                    string publicIP = GetPublicIP();
                    RPCSuiteLog.WriteLogFile("getPublicIP from JSP [" + publicIP + "]");
                    // Only a non-empty result is stored. An empty result moves on to the
                    // plain-text fallback request.
                    if (!string.IsNullOrEmpty(publicIP))
                    {
                        ini.Write("IP", publicIP, "General Settings");
                    }
                    else
                    {
                        try
                        {
                            // The fallback downloads the address as plain text from a public IP
                            // echo service and stores it without trimming.
                            publicIP = new System.Net.WebClient().DownloadString("http://icanhazip.com/");
                            RPCSuiteLog.WriteLogFile("getPublicIP from icanhazip [" + publicIP + "]");
                            if (!string.IsNullOrEmpty(publicIP))
                            {
                                ini.Write("IP", publicIP, "General Settings");
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCSuiteLog.WriteLogFile("Exception while calling http://icanhazip.com/ request" + ex.ToString());
                            // If the fallback request throws, a fixed address is written so the IP
                            // key still holds a value. A fallback that returns an empty string
                            // writes nothing.
                            ini.Write("IP", "1.1.1.1", "General Settings");
                        }
                    }
                });
                // A new Thread is a foreground thread by default, so the process does not exit
                // until this lookup finishes.
                IPThread.Start();


                // Added for PC App enhancement - 7.1
                if (string.IsNullOrEmpty(ini.Read("Notify", "General Settings")))
                {
                    // This default is written only when the key is missing or empty, so a value
                    // the user already set is kept. The AutoUpdate check below works the same way.
                    ini.Write("Notify", "0", "General Settings");
                }

                // Automatic Update - Default to true (1)
                if (string.IsNullOrEmpty(ini.Read("AutoUpdate", "Advanced Settings")))
                {
                    ini.Write("AutoUpdate", "1", "Advanced Settings");
                }


                // The whole block of defaults runs while FirstLaunch is blank. FirstLaunch is
                // written last, so if a write throws partway through, the block runs again on the
                // next launch.
                if (ini.Read("FirstLaunch", "General Settings").Trim() == "")
                {
                    ini.Write("CheckUDP", "0", "Advanced Settings");
                    ini.Write("RemoveWallpaper", "1", "General Settings");
                    ini.Write("DisableAero", "1", "General Settings");
                    ini.Write("FontSmothing", "1", "General Settings");
                    ini.Write("AutoLock", "0", "General Settings");
                    ini.Write("EnableLan", "1", "Network Settings");
                    ini.Write("IPAddress", "203.0.113.10", "Broker");
                    ini.Write("Inactivity", "6000", "General Settings");
                    ini.Write("FirstLaunch", "1", "General Settings");
                }

                if (string.IsNullOrEmpty(ini.Read("EnableLan", "Network Settings")))
                {
                    // On a first launch the block above has already set EnableLan to 1. This line
                    // only applies when FirstLaunch was set but EnableLan is blank, and it then
                    // sets 0.
                    ini.Write("EnableLan", "0", "Network Settings");
                }

                // The section name is the value of Username in DesktopIconClick, so each user has
                // their own token section. A token is requested only when that user's HostAT is
                // blank.
                if (ini.Read("HostAT", ini.Read("Username", "DesktopIconClick")).Trim() == "")
                {
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                        {
                            // Password starts empty and is filled by DecryptPasswords through ref.
                            // If it is still empty afterwards, the check below fails and the
                            // service flag is cleared.
                            string username = ini.Read("Username", "RegSettings");
                            string Password = string.Empty;
                            DecryptPasswords(ini.Read("Password", "RegSettings"), ref Password);
                            string hostDescription = ini.Read("Host Description", "RegSettings");

                            if (username != string.Empty && Password != string.Empty && hostDescription != string.Empty)
                            {
                                ServerCommunicator serverComm = new ServerCommunicator();
                                string hostAccessToken = string.Empty;
                                // Retry loop for GetAccessToken: a success breaks at once. Each
                                // exception raises nCounter until it reaches 3, and the next
                                // failure then breaks, so there are at most four attempts. If all
                                // of them fail, hostAccessToken stays empty.
                                int nCounter = 0;
                                while (true)
                                {
                                    try
                                    {
                                        hostAccessToken = serverComm.GetAccessToken(MACID,
                                                                                username,
                                                                                Password,
                                                                                hostDescription);
                                        break;
                                    }
                                    catch (Exception)
                                    {
                                        if (nCounter >= 3)
                                            break;
                                        nCounter++;
                                    }
                                }

                                // These two reply strings clear ServiceStarted. An empty token
                                // falls back to the earlier HostAT stored in RegSettings and
                                // copies it into the user's section.
                                if (hostAccessToken == "CANCELLED USER" || hostAccessToken == "AUTHENTICATION FAILED")
                                {
                                    ini.Write("ServiceStarted", "0", "General Settings");
                                }
                                else if (string.IsNullOrEmpty(hostAccessToken))
                                {
                                    string prevAT = ini.Read("HostAT", "RegSettings");
                                    if (!string.IsNullOrEmpty(prevAT))
                                    {
                                        ini.Write("HostAT",
                                              prevAT,
                                              ini.Read("Username", "DesktopIconClick"));
                                    }
                                    else
                                    {
                                        RPCSuiteLog.WriteLogFile("Couldn't find valid token - couldn't generate one too");
                                    }
                                }
                            }
                            else
                            {
                                // If any of username, decrypted password or host description is
                                // empty, ServiceStarted is set to 0 and the stop is logged.
                                ini.Write("ServiceStarted", "0", "General Settings");
                                RPCSuiteLog.WriteLogFile("Stopping service - Cstr");
                            }
                        }
                    }
                }

                // HostPT is filled only when it is blank for the current user, the service type is
                // 2 or 3, the service is started and a username is stored.
                if (ini.Read("HostPT", ini.Read("Username", "DesktopIconClick")).Trim() == "")
                {
                    if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        if (ini.Read("ServiceStarted", "General Settings").Trim() == "1" &&
                             !string.IsNullOrEmpty(ini.Read("Username", "DesktopIconClick").Trim()))
                        {
                            // The value is read from section AT, with the username as the key, and
                            // written as HostPT into the section named by that username.
                            ini.Write("HostPT", ini.Read(ini.Read("Username", "DesktopIconClick"), "AT"), ini.Read("Username", "DesktopIconClick"));
                        }
                    }
                }



                // Control access is queued on the window's Dispatcher, which runs it on the UI
                // thread at Normal priority. The discarded result means this method does not wait
                // for it.
                _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                {
                    // Pointing DataContext at the window itself lets XAML bindings resolve against
                    // its properties, which report changes through OnPropertyChanged.
                    DataContext = this;

                    // below if conditions have been added to bypass, if thaere is no first launch
                    if (ini.Read("Login", "DesktopIconClick") != "true")
                    {
                        // When Login in DesktopIconClick is not "true", grid 0 is shown with the
                        // username box focused and its suggestion list hidden.
                        username.Focus();
                        UsernameIntellisense.Visibility = Visibility.Hidden;
                        ShowGrid(0);
                    }

                });

                m_credentialMonitorThread = new System.Threading.Thread(MonitorAccountCredentialChanges);
                if (m_credentialMonitorThread != null)
                {
                    RPCSuiteLog.WriteLogFile(" MonitorAccountCredentialChanges Thread - Started (C).");
                    // SetApartmentState has to be called before Start, because a thread's
                    // apartment cannot change once it is running.
                    m_credentialMonitorThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    m_credentialMonitorThread.Start();
                    System.Threading.Thread.Sleep(10);
                }

                // Auto refresh
                if (ViewerAutoRefreshThread != null && ViewerAutoRefreshThread.IsAlive)
                {
                    // Any live earlier refresh thread is aborted before a new one is created, so
                    // this method leaves only one instance running.
                    ViewerAutoRefreshThread.Abort();
                }
                ViewerAutoRefreshThread = new System.Threading.Thread(ViewerAutoRefresh);
                if (ViewerAutoRefreshThread != null)
                {
                    ViewerAutoRefreshThread.SetApartmentState(System.Threading.ApartmentState.STA);
                    ViewerAutoRefreshThread.Start();
                }

                try
                {
                    // This thread has its own try so that a failure to start it does not skip
                    // loading StoredValues.xml further down.
                    if (ViewerIncAutoRefreshThread != null && ViewerIncAutoRefreshThread.IsAlive)
                    {
                        ViewerIncAutoRefreshThread.Abort();
                    }
                    ViewerIncAutoRefreshThread = new System.Threading.Thread(ViewerAutoRefreshForIncremental);
                    if (ViewerIncAutoRefreshThread != null)
                    {
                        ViewerIncAutoRefreshThread.SetApartmentState(System.Threading.ApartmentState.STA);
                        ViewerIncAutoRefreshThread.Start();
                    }
                }
                catch
                (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception in launching ViewerIncAutoRefreshThread - " + ex.ToString());
                }

                // Auto Refresh thread - ENDS               

                if (AutoRefreshThread != null)
                {
                    // AutoRefreshThread is only stopped here; this method does not start a new
                    // one.
                    if (AutoRefreshThread.IsAlive)
                    {
                        AutoRefreshThread.Abort();
                    }
                }

              

                _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Windows.Forms.MethodInvoker)delegate
                {
                    // On a reinstall with service type 2 or 3 and the service started, the host
                    // info script is sent once. App.reInstall is cleared before the call, so the
                    // update is not repeated even if the call throws.
                    if (App.reInstall)
                    {
                        if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                        {
                            if (ini.Read("ServiceStarted", "General Settings").Trim() == "1")
                            {
                                App.reInstall = false;
                                var Comm = new ServerCommunicator(this);
                                // The token is read from the per-user section, which the token
                                // logic above may have just filled.
                                string ServiceAccessToken = ini.Read("HostAT", ini.Read("Username", "DesktopIconClick"));
                                string HostDescription = ini.Read("Host Description", "RegSettings");
                                int result = 0;
                                Comm.UpdateHostInfoScript(true, ServiceAccessToken, HostDescription, ref result);

                            }
                        }
                    }
                   

                    if(username != null)
                    {
                        // username here is the text box control, not the local from the token
                        // block. Its trimmed text is copied into the Username property.
                        Username = username.Text.Trim().ToString();
                    }
                    HostListView.Items.Refresh();
                    username.Visibility = Visibility.Visible;
                });

                try
                {
                    string Current_dir = AppDomain.CurrentDomain.BaseDirectory;
                    // Setting XmlResolver to null stops the reader from resolving external
                    // entities or DTDs named in the file.
                    using (XmlTextReader reader = new XmlTextReader(@App.dataPath + "StoredValues.xml"))
                    {
                    reader.XmlResolver = null;
                    // The first Read happens before the lists are cleared. If the file is missing
                    // or unreadable, the catch runs and the earlier list contents stay untouched.
                    reader.Read();
                    // count records which element the reader is in, because a text node's Name is
                    // empty. For example, with sessionID holding abc and Username holding bob, abc
                    // goes to the session list and bob to the username list. Other element names
                    // leave count unchanged, and text before any named element goes to the session
                    // list.
                    int count = 1;
                    StoredSessionIDCompleteList.Clear();
                    StoredUsernameCompleteList.Clear();
                    while (reader.Read())
                    {
                        if (reader.Name == "sessionID")
                            count = 1;
                        else if (reader.Name == "Username")
                            count = 2;
                        #region new
                        // Blank or whitespace text is skipped. Contains is a case-sensitive check,
                        // so each distinct value is added once.
                        if (reader.Value.Trim() != string.Empty)
                        {
                            if (count == 1)
                            {
                                if (!StoredSessionIDCompleteList.Contains(reader.Value))
                                {
                                    StoredSessionIDCompleteList.Add(reader.Value);
                                }

                            }
                            else
                            {
                                if (!StoredUsernameCompleteList.Contains(reader.Value))
                                {
                                    StoredUsernameCompleteList.Add(reader.Value);
                                }
                            }
                        }

                        #endregion
                    }
                    }
                }
                catch
                {
                    RPCSuiteLog.WriteLogFile("error reading \"StoredValues.xml\".");
                }

                if (ini.Read("RemoteUpdate", "General Settings") == "1")
                {
                    // A RemoteUpdate flag of 1 is reset to 0 once it has been seen at startup.
                    ini.Write("RemoteUpdate", "0", "General Settings");
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("error at InitilizeVariables: " + ex.Message);
            }
        }

        /// <summary>
        /// PrevMACID must not be null because Trim is called on it. WMI MACAddress values lose
        /// their colons so they match the format of PhysicalAddress.ToString, and the two sources
        /// can be compared.
        /// </summary>
        public string GetMACAddress(string PrevMACID)
        {
            string MAC = string.Empty;
            if (!string.IsNullOrEmpty(PrevMACID.Trim()))
            {
                string Presistant = string.Empty;

                try
                {
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        // Only adapters whose PNP device ID contains PCI\ are considered.
                        if (queryObj["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            MAC = queryObj["MACAddress"].ToString();
                            MAC = MAC.Replace(":", string.Empty);

                            // A match with the stored ID ends the search. Otherwise the first PCI
                            // address seen is kept in Presistant and MAC is cleared, so MAC is
                            // non-empty after the loop only on a match.
                            if (PrevMACID == MAC)
                            {
                                Presistant = MAC;
                                break;
                            }
                            if (string.IsNullOrEmpty(Presistant.Trim()))
                                Presistant = MAC;
                            MAC = string.Empty;
                        }
                    }
                }
                catch (Exception)
                {
                    // A WMI failure is logged, and the search continues with the NetworkInterface
                    // enumeration below.
                    RPCSuiteLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }

                // This runs whenever the PCI search found no match. Presistant may already hold
                // the first PCI address, and this loop only fills it if it is still empty.
                if (string.IsNullOrEmpty(MAC.Trim()))
                {
                    foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (MAC != string.Empty)
                            break;
                        n.GetIPProperties();
                        MAC = n.GetPhysicalAddress().ToString();

                        if (PrevMACID == MAC)
                        {
                            Presistant = MAC;
                            break;
                        }
                        // Interfaces with an empty address, such as loopback, leave Presistant
                        // empty, so the search goes on to the next interface.
                        if (string.IsNullOrEmpty(Presistant.Trim()))
                            Presistant = MAC;
                        MAC = string.Empty;
                    }
                }

                // Result order: the previous ID if any source reported it, then the first PCI
                // address, then the first non-empty interface address. For example, with previous
                // 001122334455 and adapters AA:BB:CC:DD:EE:FF then 00:11:22:33:44:55, the result
                // is 001122334455.
                if (!string.IsNullOrEmpty(Presistant.Trim()))
                    MAC = Presistant;
            }
            else
            {
                try
                {
                    // With no previous ID, the first PCI adapter's address is used without
                    // comparing it to anything.
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select MACAddress,PNPDeviceID FROM Win32_NetworkAdapter WHERE MACAddress IS NOT NULL AND PNPDeviceID IS NOT NULL");
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        if (queryObj["PNPDeviceID"].ToString().Contains("PCI\\"))
                        {
                            MAC = queryObj["MACAddress"].ToString();
                            MAC = MAC.Replace(":", string.Empty);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    RPCSuiteLog.WriteLogFile("Exception Fetching MACID with PNPDI");
                }

                if (string.IsNullOrEmpty(MAC.Trim()))
                {
                    foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        // Once MAC has a value the next iteration stops, so the result is the
                        // first non-empty interface address. It is an empty string if none has
                        // one.
                        if (MAC != string.Empty)
                            break;
                        n.GetIPProperties();
                        MAC = n.GetPhysicalAddress().ToString();
                    }
                }
            }

            return MAC;
        }
        #region INotifyPropertyChanged Members
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate into a local first means a handler removed between the null
            // check and the call cannot cause a null invocation.
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion
        #region Misc event handling
        private void MainScreen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.FilterWindow.Visibility = System.Windows.Visibility.Hidden;
                // DragMove throws if the left button is not pressed; the empty catch swallows that
                // and any other exception.
                this.DragMove();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// GetProcessById throws for an unknown ID, and since it sits outside the try, that
        /// exception reaches the caller. An exited process returns false. Otherwise the result is
        /// true, even when Kill throws.
        /// </summary>
        private bool KillProcessByID(int id, bool waitForExit = false)
        {
            using (System.Diagnostics.Process processId = System.Diagnostics.Process.GetProcessById(id))
            {
                if (processId == null || processId.HasExited)
                {
                    return false;
                }

                try
                {
                    processId.Kill();
                }
                catch (Exception)
                {
                    return true;
                }

                if (waitForExit)
                {
                    // When asked, this waits with no timeout until the process has exited.
                    processId.WaitForExit();
                }
                return true;
            }
        }

        public void GetAllowedHostCout()
        {
            try
            {
                string accessToken = ini.Read("ViewerAT", "AT");
                string queryContent = "";
                // The form body carries the ViewerAT token, action 4 and the machine name, each
                // URL-encoded, so the ASCII encoding below covers every character.
                queryContent = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(accessToken) + "&" + HttpUtility.UrlEncode("action") + "=" + HttpUtility.UrlEncode("4") + "&" + HttpUtility.UrlEncode("host_description") + "=" + HttpUtility.UrlEncode(Environment.MachineName);
                string uriAndParameters = "https://www1.vendor.example/cgi-bin/v1/Authenticate_new.cgi";
                ServerCommunicator sc = new ServerCommunicator();
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uriAndParameters);
                req.Timeout = HTTPTIMEOUT;
                req.Method = "POST";

                // When a local proxy is detected, its host and port are filled into the
                // ServerCommunicator fields through ref and then applied to the request.
                if (sc.CheckIfThereIsLocalProxy(ref sc.m_proxyName,
                                                ref sc.m_proxyPort,
                                                ref sc.m_proxyUsername,
                                                ref sc.m_proxyPwd))
                {
                    sc.PopulateLocalProxy(ref req, sc.m_proxyName, sc.m_proxyPort);
                }

                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(queryContent);
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = bytes.Length;
                Stream os = req.GetRequestStream();
                os.Write(bytes, 0, bytes.Length);
                // The request stream has to be closed before GetResponse so that the body is fully
                // sent.
                os.Close();
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                if (resp != null && resp.StatusCode == HttpStatusCode.OK)
                {
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                    if (sr != null)
                    {
                        string streamResult = sr.ReadToEnd();

                        // A reply with ERROR ends the method, unless it is ERROR=NO_HOSTS_FOUND,
                        // which still goes on to parse the counts.
                        if (streamResult.Contains("ERROR") && !streamResult.Contains("ERROR=NO_HOSTS_FOUND"))
                        {
                            if (streamResult.ToLower().Contains("token"))
                            {
                                RPCSuiteLog.WriteLogFile("streamResult: " + streamResult);
                            }
                            else
                            {
                                RPCSuiteLog.WriteLogFile("streamResult: " + streamResult);
                            }
                            return;
                        }
                        else
                        {
                            int n = streamResult.IndexOf("&NUMHOSTSALLOWED=", 0);
                            if (n != -1)
                            {
                                // 17 is the length of "&NUMHOSTSALLOWED=", and Substring reads to
                                // the end of the reply, so the count must be the last field. For
                                // example, "...&NUMHOSTSALLOWED=5" gives 5. Trailing text makes
                                // int.Parse throw, and the outer catch then ends the method
                                // silently.
                                App.nAllowedHostCount = int.Parse(streamResult.Substring(n + 17));
                                string strHostList = "";
                                string splittedValue = string.Empty;
                                string sMultipleHost = "";
                                // The username and password are read from WPF controls, so this
                                // method has to run on the UI thread.
                                if (sc.GetHostList(accessToken, username.Text.Trim(), password.Password.Trim(), ref splittedValue, ref strHostList, ref sMultipleHost))
                                {
                                    int nInSession = 0;
                                    int nOnline = 0;

                                    if (!string.IsNullOrEmpty(strHostList))
                                    {
                                        JavaScriptSerializer json_serializer = new JavaScriptSerializer();
                                        // JavaScriptSerializer turns JSON objects into
                                        // Dictionary<string, object> and arrays into object[].
                                        // Enumerating the dictionary as an ICollection gives
                                        // KeyValuePair items.
                                        ICollection collection = json_serializer.DeserializeObject(strHostList) as ICollection; ;
                                        object hostarray = new object();
                                        int count = 0;

                                        foreach (var keyValuePair in collection)
                                        {
                                            var p = (KeyValuePair<string, object>)keyValuePair;
                                            // The key is matched case-insensitively, and only the
                                            // first matching hosts entry is used.
                                            if (p.Key.ToLower() == "hosts")
                                            {
                                                hostarray = p.Value;
                                                count = ((object[])p.Value).Length;
                                                break;
                                            }

                                        }
                                        if (count > 0) // OBJECT IS AVAILABLE IN RESPONSE
                                        {
                                            for (int nIndex = 0; nIndex < count; nIndex++)
                                            {
                                                try
                                                {
                                                    object _object = ((object[])hostarray)[nIndex];
                                                    int keycount = ((Dictionary<string, object>)_object).Count;
                                                    object _hname = new object();
                                                    object st = new object();
                                                    string strHostName = string.Empty;
                                                    object osValue = new object();
                                                    string HostDetails = string.Empty;
                                                    string strOS = string.Empty;
                                                    ((Dictionary<string, object>)_object).TryGetValue("status", out st);
                                                    ((Dictionary<string, object>)_object).TryGetValue("host_description", out _hname);
                                                    ((Dictionary<string, object>)_object).TryGetValue("os", out osValue);
                                                    // A missing status or host_description leaves the
                                                    // out value null, so ToString throws. The per-host
                                                    // catch then skips just that entry.
                                                    string status = st.ToString();
                                                    strHostName = _hname.ToString();
                                                    if (null != osValue)
                                                    {
                                                        strOS = osValue.ToString();
                                                    }
                                                    object htm = new object();
                                                    string strHTMLVal = string.Empty;
                                                    if (((Dictionary<string, object>)_object).TryGetValue("host_ip", out htm))
                                                    {
                                                        strHTMLVal = htm.ToString();
                                                    }
                                                    // Status is compared with localized resource
                                                    // strings. Only Online and InSession are counted,
                                                    // and Offline or any other value adds nothing.
                                                    if (status.Equals(ObriTo.Properties.strings.Online))
                                                    {
                                                        nOnline++;
                                                    }
                                                    else if (status.Equals(ObriTo.Properties.strings.InSession))
                                                    {
                                                        nInSession++;
                                                    }
                                                    else if (status.Equals(ObriTo.Properties.strings.Offline))
                                                    {
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                        }
                                    }

                                    if (!string.IsNullOrEmpty(sMultipleHost))
                                    {
                                        JavaScriptSerializer json_serializer = new JavaScriptSerializer();
                                        ICollection collection = json_serializer.DeserializeObject(sMultipleHost) as ICollection; ;
                                        object hostarray = new object();
                                        int count = 0;

                                        foreach (var keyValuePair in collection)
                                        {
                                            var p = (KeyValuePair<string, object>)keyValuePair;
                                            // The second list comes from host_details and uses
                                            // numeric codes instead of text: "1" counts as online,
                                            // "2" as in session, and "0", "4" or anything else is
                                            // not counted.
                                            if (p.Key.ToLower() == "host_details")
                                            {
                                                hostarray = p.Value;
                                                count = ((object[])p.Value).Length;
                                                break;
                                            }

                                        }
                                        if (hostarray != null && count > 0) // OBJECT IS AVAILABLE IN RESPONSE
                                        {
                                            for (int nIndex = 0; nIndex < count; nIndex++)
                                            {
                                                try
                                                {
                                                    object _object = ((object[])hostarray)[nIndex];
                                                    int keycount = ((Dictionary<string, object>)_object).Count;
                                                    object _hname = new object();
                                                    string strHostName = string.Empty;
                                                    ((Dictionary<string, object>)_object).TryGetValue("host_name", out _hname);
                                                    strHostName = _hname.ToString();
                                                    object st = new object();
                                                    string status = string.Empty;
                                                    ((Dictionary<string, object>)_object).TryGetValue("host_status", out st);
                                                    status = st.ToString();


                                                    if (status.Trim().Equals("1"))
                                                    {
                                                        nOnline++;
                                                    }
                                                    else if (status.Trim().Equals("2"))
                                                    {
                                                        nInSession++;
                                                    }
                                                    else if (status.Trim().Equals("0"))
                                                    {
                                                    }
                                                    else if (status.Trim().Equals("4"))
                                                    {
                                                    }
                                                }
                                                catch (Exception)
                                                {

                                                }
                                            }
                                        }
                                    }

                                    // The total covers both lists and is set only when GetHostList
                                    // succeeds. For example, two online and one in-session in
                                    // hosts plus one code "1" in host_details gives 4. If the
                                    // method fails after the allowed count was parsed, only
                                    // nAllowedHostCount changes.
                                    App.CurrentHostCount = nOnline + nInSession;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
            }
        }

        private void ForgotPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with a URL opens it in the default browser through the shell.
            Process.Start("https://www.vendor.example/helpdesk/forgotPassword");
        }

        private void settingsToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // When ShowNetWorkErrorWindow returns false, nothing else runs, including
            // HideFreeTrialWithoutConfigureGrid.
            if (!ShowNetWorkErrorWindow())
            {
                return;
            }

            string strAccountStatus = string.Empty;
            strAccountStatus = ini.Read("AccountStatus", "General Settings");
            string FreeTrailDays = string.Empty;
            // Trial days are read from the section named by the current username.
            FreeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            // Preferences open when the account status is not "S" and the trial days are not "0".
            // For example, status A with 3 days opens preferences, while status S or 0 days shows
            // the upgrade dialog.
            if ((strAccountStatus != "S" || (string.IsNullOrEmpty(strAccountStatus))) && FreeTrailDays != "0")
            {
                // When AvoidMouseOverIssue is set, the method returns here and skips the trial
                // grid handling at the end.
                if(AvoidMouseOverIssue)
                {
                    return;
                }                    
                FilterWindow.Visibility = System.Windows.Visibility.Hidden;
                LoadDynamicUserControl.Content = null;
                Keyboard.ClearFocus();
                ServiceQueueOpen.Focus();
                ShowPreferenceWindow();

                HelpIcon.Source = new BitmapImage(new Uri("/Resources/NewAccount/help.png",
                                                      UriKind.Relative));
            }
            else
            {
                upgradeBox = new UpgradeBox(this);
                upgradeBox.Owner = this;
                upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The main window is dimmed to 0.3 while the modal upgrade dialog is open.
                // ShowDialog blocks until the dialog closes, and then full opacity is restored.
                this.Opacity = 0.3;
                upgradeBox.ShowDialog();
                if (upgradeBox != null) upgradeBox.Opacity = 1;
                this.Opacity = 1;
            }
            // This runs after both the preferences path and the upgrade path.
            HideFreeTrialWithoutConfigureGrid();
        }

        private void ShowPreferenceWindow()
        {
            // Grid index 5 is the preferences view in ShowGrid.
            ShowGrid(5);
        }

        private void aboutToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (AvoidMouseOverIssue)
                return;
            // The help page opened depends on APIURLS.IsNewAccountLogin.
            if (APIURLS.IsNewAccountLogin)
            {
                Process.Start("https://www.vendor.example/help/helpdesk/new-windows/default.htm");
            }
            else
            {
                Process.Start("https://www.vendor.example/help/helpdesk/windows/default.htm");
            }
        }


        /// <summary>
        /// Puts the SSO login screen back into its idle state: the active buttons show, the
        /// disabled and connecting panels hide, and the inputs are enabled again. It touches WPF
        /// controls, so it must run on the UI thread.
        /// </summary>
        private void EnableSSOLoginButton()
        {
            try
            {
                SSOLoginButton.Visibility = System.Windows.Visibility.Visible;
                Refresh(SSOLoginButton);

                SSODisableLoginButton.Visibility = System.Windows.Visibility.Hidden;
                Refresh(SSODisableLoginButton);

                NonSSOButtonPanel.Visibility = System.Windows.Visibility.Visible;
                Refresh(NonSSOButtonPanel);

                SSOConnectingPanel.Visibility = System.Windows.Visibility.Hidden;
                Refresh(SSOConnectingPanel);

                NonSSODisableButtonPanel.Visibility = System.Windows.Visibility.Hidden;
                Refresh(NonSSODisableButtonPanel);

                SSODropDown.IsEnabled = true;
                Refresh(SSODropDown);

                ssousername.Background = new SolidColorBrush(Colors.White);
                ssousername.IsEnabled = true;
                // Focus is set both logically and through Keyboard.Focus so that typing goes to
                // the SSO username box.
                ssousername.Focus();
                Keyboard.Focus(ssousername);

                Refresh(ssousername);

                SSORemember_CheckBox.IsEnabled = true;
                Refresh(SSORemember_CheckBox);

                UsernameDropdown.IsEnabled = true;
                Refresh(UsernameDropdown);

                // Setting OverrideCursor to null removes any application-wide cursor override, so
                // each control shows its own cursor again.
                Mouse.OverrideCursor = null;

            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ EnableSSOLoginButton [ " + ex.ToString() + "]");
            }

        }

        #endregion
    }
}
