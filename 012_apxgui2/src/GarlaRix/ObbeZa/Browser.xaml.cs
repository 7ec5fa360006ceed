/*
 * Connects the viewer to a remote host through a broker and settles which relay proxy the session
 * uses. WebsockBroker builds a wss URL from App state and RPCSettings.ini, replaces the shared
 * newWebSockBroker client and waits for a first broker message. It then sends a connect request
 * whose fields depend on plan type, host version and host OS. Next it takes the proxy from the INI
 * file or, if none is stored, waits in GentrateBestProxyUsingWebSocketCall for a matching
 * bestproxy message, and it starts LogoffFlow on the tlogoff thread, which ends the process when
 * the host answers with type Error. WebsockBrokerForRemotePrinting sends a shorter connect with
 * conntype 4, and BrokerCommunication fetches the proxy over a raw TCP socket instead, all sharing
 * newWebSockBroker, tlogoff, IsHostLogOffState and App.proxy.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Printing;
using System.Management;
using System.Windows.Forms;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using Spire.Pdf.Texts;
using System.Web;
using Microsoft.Win32;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Runtime.Serialization.Json;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
using GongSolutions.Wpf.DragDrop;
using WebSocketClient;
using System.Reflection;
using System.Windows.Threading;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Windows.Input;
using System.Windows.Interop;
using System.Collections.Concurrent;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : Window
    {
        /// <summary>
        /// new Ws connection
        /// </summary>
        /// <returns></returns>
        private bool WebsockBroker(int bestproxynumber)
        {

            // Returns true once a proxy is known, either from the INI file or from the broker. It
            // also returns true early, without sending anything, when
            // IsLanConnectionFailedSwitchtoTCP is set. It returns false when fewer than 8
            // arguments were given, when the first broker read is empty, when the send fails, or
            // when an exception is caught.
            bool connected = false;
            RPCFTLog.WriteLogFile("WebsockBroker()");

            try
            {
                // Everything below needs at least 8 command-line arguments as counted in
                // App.NoOfArguements; with fewer, the method falls through to the final return
                // with false.
                if (App.NoOfArguements >= 8)
                {
                    string url = string.Empty;
                    IniFile MyIni = new IniFile("RPCSettings.ini");
                    string proxyip = string.Empty;
                    string proxyport = string.Empty;
                    string proxyusername = string.Empty;
                    string proxyPassword = string.Empty;
                    string proxyUrl = string.Empty;
                    bool MultipleSubUsers = false;
                    string ConnectProxy = string.Empty;
                    string ip = String.Empty;
                    string email = String.Empty;
                    string reconnect = String.Empty;

                    email = MyIni.Read("UserName", "DesktopIconClick");
                    ip = MyIni.Read("IP", "General Settings");


                    // The reconnect flag travels to the host as the string "1" or "0", and only in
                    // the payload variants that carry a reconnect field.
                    if (App.SuiteReconnect)
                    {
                        reconnect = "1";
                    }
                    else
                    {
                        reconnect = "0";
                    }


                    // The numbered key is tried first in the section named by the host's MAC ID;
                    // for example, bestproxynumber 2 reads HostBestProxy2. An empty result falls
                    // back to the unnumbered HostBestProxy key.
                    ConnectProxy = MyIni.Read("HostBestProxy" + bestproxynumber, App.hostMacID);
                    hostos = MyIni.Read("HostOS", App.hostMacID);//For manual scheduling in help desk account
                    if (string.IsNullOrEmpty(ConnectProxy))
                    {
                        ConnectProxy = MyIni.Read("HostBestProxy", App.hostMacID);
                    }
                    // Everything from the last colon on is dropped, so "proxyA:8080" becomes
                    // "proxyA". A value with no colon (index -1), or with its only colon at index
                    // 0, is kept unchanged.
                    int indexof = ConnectProxy.LastIndexOf(":");
                    if (indexof > 0)
                    {
                        ConnectProxy = ConnectProxy.Substring(0, indexof);

                    }

                    RPCFTLog.WriteLogFile("RPC : Best vproxy [" + ConnectProxy + "], Host Name" + App.hostdesc);
                    string proxytype = MyIni.Read("proxytype", "Proxy Settings");
                    string firstname = MyIni.Read("FirstName", "General Settings");
                    // The plan type is compared with "enterprise" further down to decide whether
                    // the INI first name goes into the payload.
                    string strplanType = GetUserPlanTye();
                    if (proxytype == "1" || proxytype == "2")
                    {
                        proxyip = MyIni.Read("proxyip", "Proxy Settings");
                        proxyport = MyIni.Read("proxyport", "Proxy Settings");
                        proxyusername = MyIni.Read("username", "Proxy Settings");
                        proxyPassword = MyIni.Read("password", "Proxy Settings");
                        if (proxyip != null && proxyip != String.Empty)
                        {
                            proxyUrl = "http://" + proxyip + ":" + proxyport;
                        }
                    }

                    string UserName = App.username;

                    if (App.TestingLogEnable)
                    {
                        RPCFTLog.WriteLogFile("App.proxyTopic [" + App.proxyTopic + "] App.hostdesc [" + App.hostdesc + "]");
                    }

                    // Each product has three URL forms. There is no token_owner when the target
                    // topic equals the host description, or when OwnerTopicID matches the topic or
                    // is empty; otherwise the owner's topic is passed as token_owner. The Helpdesk
                    // product adds helpdesk=yes to every form.
                    if (App.strProductname == "Helpdesk")
                    {
                        if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                        {
                            url = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + UserName + "&machine_id=" + App.MACID + "&action=connect&helpdesk=yes&token=" + App.token;
                        }
                        else if (string.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
                        {
                            url = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + UserName + "&machine_id=" + App.MACID + "&action=connect&helpdesk=yes&token=" + App.token;
                        }
                        else
                        {
                            url = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + UserName + "&token_owner=" + OwnerTopicID + "&machine_id=" + App.MACID + "&action=connect&helpdesk=yes&token=" + App.token;
                        }
                    }
                    else
                    {
                        if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                        {
                            url = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + UserName + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token;
                        }
                        else if (string.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
                        {
                            url = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + UserName + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token;
                        }
                        else
                        {
                            // Only the non-Helpdesk owner case sets MultipleSubUsers, so only that
                            // case gets the swapped-name retry below.
                            MultipleSubUsers = true;
                            url = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + UserName + "&token_owner=" + OwnerTopicID + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token;
                        }
                    }


                    if (App.TestingLogEnable)
                    {
                        // The token is masked as **** before the URL is logged.
                        RPCFTLog.WriteLogFile("Websockbroker URL [" + HideSecretForLog(url, App.token) + "]");
                    }

                    // newWebSockBroker is shared with LogoffFlow and the other broker methods, so
                    // an open connection is closed before the field is replaced.
                    if (newWebSockBroker != null)
                    {
                        if (newWebSockBroker.isConnected)
                        {
                            newWebSockBroker.CloseConnection();
                        }
                        newWebSockBroker = null;
                    }
                    newWebSockBroker = new RPCWebSocketClient(url, proxyUrl, proxyusername, proxyPassword, true);
                    if (!newWebSockBroker.isConnected)
                    {
                        // When the first connect fails for a sub-user, the request is retried with
                        // the names swapped: OwnerTopicID goes into username and the current user
                        // into token_owner.
                        if (MultipleSubUsers == true)
                        {
                            RPCFTLog.WriteLogFile("SubUser Retry");
                            url = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + OwnerTopicID + "&token_owner=" + UserName + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token;
                            newWebSockBroker = new RPCWebSocketClient(url, proxyUrl, proxyusername, proxyPassword, true);
                        }
                    }
                    newWebSockBroker.isConnected = true; // Added to ensure mode number in case remote user is not on screen.
                    // The first broker message only gates the send; its content is not examined.
                    // If it is empty, nothing is sent and the method returns false.
                    if (!string.IsNullOrEmpty(newWebSockBroker.ReceiveDataForBroker()))
                    {
                        // conntype is "2" for a normal session and "3" when App.SuiteReconnect is
                        // set.
                        string ConnectionType = "2";
                        if (App.SuiteReconnect)
                        {
                            ConnectionType = "3";
                        }
                        string hostdesc = string.Empty;
                        // The encoded host description reaches only the payloads for hosts that
                        // pass the unicode check; every other payload sends App.hostdesc as is.
                        if (App.IsSpecialCharacter(App.hostdesc))
                        {
                            RPCFTLog.WriteLogFile("Host desc having special char");
                            hostdesc = App.encodinghostdesc;
                        }
                        else
                        {
                            hostdesc = App.hostdesc;
                        }
                        // When the LAN attempt has already switched over to TCP, success is
                        // reported here without sending a connect payload or starting the log-off
                        // thread.
                        if (IsLanConnectionFailedSwitchtoTCP)
                        {
                            return true;
                        }
                        // A known proxy adds a vproxy field. Enterprise plans send the INI first
                        // name; other plans send an empty firstname when a proxy is known and omit
                        // the field otherwise. Hosts passing the unicode check, or with hostOsType
                        // "6", get allow_deny, reconnect, unicode and viewer_u_desc. Hosts passing
                        // only the allow/deny check get allow_deny and reconnect. Older hosts get
                        // neither.
                        string viewerPayload = "";

                        ///Local IP
                        string strIpAddress = GetLocalIPAddress();
                        if (!string.IsNullOrEmpty(ConnectProxy))
                        {
                            if (strplanType == "enterprise")
                            {
                                if ((VersionCheckForUnicodeSupport() >= 0) || (App.hostOsType == "6"))
                                {
                                    viewerPayload = "{\"message_type\":\"MESSAGE_TO\"," + "\"to_machine_id\":\"" + App.hostMacID + "\"," + "\"to_username\":\"" + App.proxyTopic + "\"," + "message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"vproxy\":\"" + ConnectProxy + "\",\"firstname\":\"" + HttpUtility.JavaScriptStringEncode(firstname) + "\"," + "\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"localip\":\"" + strIpAddress + "\"," + "\"ip\":\"" + ip + "\"," + "\"emailid\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\"," + "\"allow_deny\":\"" + allow_deny + "\"," + "\"reconnect\":\"" + reconnect + "\"," + "\"unicode\":\"" + unicodesupport + "\"," + "\"viewer_u_desc\":\"" + App.viewermacid + "\"}}";
                                }
                                else if ((VersionCheckForAllowDeny() >= 0))
                                {
                                    // A Mac host (App.ISHostMAC or hostOsType "2") whose version
                                    // fails the session-id check gets a payload without localip,
                                    // ip and emailid. This split exists only in the branch where a
                                    // proxy is known.
                                    if (((App.ISHostMAC) || (App.hostOsType == "2")) && (VersionCheckForSessionId() < 0))
                                    {
                                        ///Payload for MAC OS 
                                        viewerPayload = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + App.hostMacID + "\",\"to_username\":\"" + App.proxyTopic + "\",message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(App.hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"vproxy\":\"" + ConnectProxy + "\",\"firstname\":\"" + HttpUtility.JavaScriptStringEncode(firstname) + "\"," + "\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"allow_deny\":\"" + allow_deny + "\"," + "\"reconnect\":\"" + reconnect + "\"}}";
                                    }
                                    else
                                    {
                                        viewerPayload = "{\"message_type\":\"MESSAGE_TO\"," + "\"to_machine_id\":\"" + App.hostMacID + "\"," + "\"to_username\":\"" + App.proxyTopic + "\"," + "message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(App.hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"vproxy\":\"" + ConnectProxy + "\",\"firstname\":\"" + HttpUtility.JavaScriptStringEncode(firstname) + "\"," + "\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"localip\":\"" + strIpAddress + "\"," + "\"ip\":\"" + ip + "\"," + "\"emailid\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\"," + "\"allow_deny\":\"" + allow_deny + "\"," + "\"reconnect\":\"" + reconnect + "\"}}";
                                    }
                                }
                                else
                                {
                                    viewerPayload = "{\"message_type\":\"MESSAGE_TO\"," + "\"to_machine_id\":\"" + App.hostMacID + "\"," + "\"to_username\":\"" + App.proxyTopic + "\"," + "message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(App.hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"vproxy\":\"" + ConnectProxy + "\",\"firstname\":\"" + HttpUtility.JavaScriptStringEncode(firstname) + "\"," + "\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"localip\":\"" + strIpAddress + "\"," + "\"ip\":\"" + ip + "\"," + "\"emailid\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\"}}";
                                }
                            }
                            else
                            {
                                if ((VersionCheckForUnicodeSupport() >= 0) || (App.hostOsType == "6"))
                                {
                                    viewerPayload = "{\"message_type\":\"MESSAGE_TO\"," + "\"to_machine_id\":\"" + App.hostMacID + "\"," + "\"to_username\":\"" + App.proxyTopic + "\"," + "message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"vproxy\":\"" + ConnectProxy + "\",\"firstname\":\"" + "\"," + "\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"localip\":\"" + strIpAddress + "\"," + "\"ip\":\"" + ip + "\"," + "\"emailid\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\"," + "\"allow_deny\":\"" + allow_deny + "\"," + "\"reconnect\":\"" + reconnect + "\"," + "\"unicode\":\"" + unicodesupport + "\"," + "\"viewer_u_desc\":\"" + App.viewermacid + "\"}}";
                                }
                                else if ((VersionCheckForAllowDeny() >= 0))
                                {
                                    if (((App.ISHostMAC) || (App.hostOsType == "2")) && (VersionCheckForSessionId() < 0))
                                    {
                                        ///Payload for MAC OS 
                                        viewerPayload = "{\"message_type\":\"MESSAGE_TO\",\"to_machine_id\":\"" + App.hostMacID + "\",\"to_username\":\"" + App.proxyTopic + "\",message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(App.hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"vproxy\":\"" + ConnectProxy + "\",\"firstname\":\"" + "\"," + "\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"allow_deny\":\"" + allow_deny + "\"," + "\"reconnect\":\"" + reconnect + "\"}}";
                                    }
                                    else
                                    {
                                        viewerPayload = "{\"message_type\":\"MESSAGE_TO\"," + "\"to_machine_id\":\"" + App.hostMacID + "\"," + "\"to_username\":\"" + App.proxyTopic + "\"," + "message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(App.hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"vproxy\":\"" + ConnectProxy + "\",\"firstname\":\"" + "\"," + "\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"localip\":\"" + strIpAddress + "\"," + "\"ip\":\"" + ip + "\"," + "\"emailid\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\"," + "\"allow_deny\":\"" + allow_deny + "\"," + "\"reconnect\":\"" + reconnect + "\"}}";
                                    }
                                }
                                else
                                {
                                    viewerPayload = "{\"message_type\":\"MESSAGE_TO\"," + "\"to_machine_id\":\"" + App.hostMacID + "\"," + "\"to_username\":\"" + App.proxyTopic + "\"," + "message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(App.hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"vproxy\":\"" + ConnectProxy + "\",\"firstname\":\"" + "\"," + "\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"localip\":\"" + strIpAddress + "\"," + "\"ip\":\"" + ip + "\"," + "\"emailid\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\"}}";
                                }
                            }
                        }
                        else
                        {
                            if (strplanType == "enterprise")
                            {
                                {
                                    if ((VersionCheckForUnicodeSupport() >= 0) || (App.hostOsType == "6"))
                                    {
                                        viewerPayload = "{\"message_type\":\"MESSAGE_TO\"," + "\"to_machine_id\":\"" + App.hostMacID + "\"," + "\"to_username\":\"" + App.proxyTopic + "\"," + "message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"firstname\":\"" + HttpUtility.JavaScriptStringEncode(firstname) + "\"," + "\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"localip\":\"" + strIpAddress + "\"," + "\"ip\":\"" + ip + "\"," + "\"emailid\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\"," + "\"allow_deny\":\"" + allow_deny + "\"," + "\"reconnect\":\"" + reconnect + "\"," + "\"unicode\":\"" + unicodesupport + "\"," + "\"viewer_u_desc\":\"" + App.viewermacid + "\"}}";
                                    }
                                    else if ((VersionCheckForAllowDeny() >= 0))
                                    {
                                        viewerPayload = "{\"message_type\":\"MESSAGE_TO\"," + "\"to_machine_id\":\"" + App.hostMacID + "\"," + "\"to_username\":\"" + App.proxyTopic + "\"," + "message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(App.hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"firstname\":\"" + HttpUtility.JavaScriptStringEncode(firstname) + "\"," + "\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"localip\":\"" + strIpAddress + "\"," + "\"ip\":\"" + ip + "\"," + "\"emailid\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\"," + "\"allow_deny\":\"" + allow_deny + "\"," + "\"reconnect\":\"" + reconnect + "\"}}";
                                    }
                                    else
                                    {
                                        viewerPayload = "{\"message_type\":\"MESSAGE_TO\"," + "\"to_machine_id\":\"" + App.hostMacID + "\"," + "\"to_username\":\"" + App.proxyTopic + "\"," + "message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(App.hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"firstname\":\"" + HttpUtility.JavaScriptStringEncode(firstname) + "\"," + "\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"localip\":\"" + strIpAddress + "\"," + "\"ip\":\"" + ip + "\"," + "\"emailid\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\"}}";
                                    }
                                }
                            }
                            else
                            {
                                if ((VersionCheckForUnicodeSupport() >= 0) || (App.hostOsType == "6"))
                                {
                                    viewerPayload = "{\"message_type\":\"MESSAGE_TO\"," + "\"to_machine_id\":\"" + App.hostMacID + "\"," + "\"to_username\":\"" + App.proxyTopic + "\"," + "message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"localip\":\"" + strIpAddress + "\"," + "\"ip\":\"" + ip + "\"," + "\"emailid\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\"," + "\"allow_deny\":\"" + allow_deny + "\"," + "\"reconnect\":\"" + reconnect + "\"," + "\"unicode\":\"" + unicodesupport + "\"," + "\"viewer_u_desc\":\"" + App.viewermacid + "\"}}";
                                }
                                else if ((VersionCheckForAllowDeny() >= 0))
                                {
                                    viewerPayload = "{\"message_type\":\"MESSAGE_TO\"," + "\"to_machine_id\":\"" + App.hostMacID + "\"," + "\"to_username\":\"" + App.proxyTopic + "\"," + "message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(App.hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"localip\":\"" + strIpAddress + "\"," + "\"ip\":\"" + ip + "\"," + "\"emailid\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\"," + "\"allow_deny\":\"" + allow_deny + "\"," + "\"reconnect\":\"" + reconnect + "\"}}";
                                }
                                else
                                {
                                    viewerPayload = "{\"message_type\":\"MESSAGE_TO\"," + "\"to_machine_id\":\"" + App.hostMacID + "\"," + "\"to_username\":\"" + App.proxyTopic + "\"," + "message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(App.hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\",\"hostOsname\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSUser) + "\"," + "\"hostOspass\":\"" + HttpUtility.JavaScriptStringEncode(App.hostOSPass) + "\"," + "\"localip\":\"" + strIpAddress + "\"," + "\"ip\":\"" + ip + "\"," + "\"emailid\":\"" + HttpUtility.JavaScriptStringEncode(email) + "\"}}";
                                }
                            }

                        }
                        // The host password is masked twice: once as typed and once in its
                        // JavaScript-escaped form, which is the form the payload holds. For
                        // example, a password containing a double quote appears as \" in the
                        // payload, so masking the raw form alone would not match it.
                        if (App.TestingLogEnable)
                        {
                            RPCFTLog.WriteLogFile("viewerPayload [" + HideSecretForLog(HideSecretForLog(viewerPayload, App.hostOSPass), HttpUtility.JavaScriptStringEncode(App.hostOSPass)) + "]");
                        }


                        // A failed send returns false before the log-off thread is created.
                        if (!newWebSockBroker.SendData(viewerPayload))
                        {
                            return false;
                        }
                       


                        // tlogoff will run LogoffFlow on a separate STA thread. When no proxy is
                        // stored, GentrateBestProxyUsingWebSocketCall runs first on this thread
                        // and reads broker messages until it gets the best proxy, sees an Error,
                        // or the connection drops. Because tlogoff starts only after that call
                        // returns, the two never read from the broker at the same time. If that
                        // call saw the host logged off, IsHostLogOffState is already set and
                        // LogoffFlow goes straight to the shutdown message.
                        tlogoff = new System.Threading.Thread(LogoffFlow);
                        tlogoff.SetApartmentState(System.Threading.ApartmentState.STA);
                        if (string.IsNullOrEmpty(ConnectProxy))
                        {
                            connected = GentrateBestProxyUsingWebSocketCall();
                        }
                        tlogoff.Start();
                          
                        // A stored proxy takes precedence: it becomes App.proxy and is saved as
                        // Connected Best Proxy under General Settings. Without one, the method
                        // returns the result of the broker call above, which sets App.proxy
                        // itself.
                        if (!string.IsNullOrEmpty(ConnectProxy))
                        {
                            App.proxy = ConnectProxy;
                            RPCFTLog.WriteLogFile("Connected proxy : [" + ConnectProxy + "]");
                            MyIni.Write("Connected Best Proxy", ConnectProxy, "General Settings");
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Unable to connect to new broker: " + ex.ToString());

            }
            // Reached when no proxy was stored, on an empty first broker message, with too few
            // arguments, or after an exception, which is logged rather than rethrown.
            return connected;
        }

        /// <summary>
        /// Replaces each occurrence of secret in text with ****; for example, "...&amp;token=abc"
        /// with secret "abc" gives "...&amp;token=****". A null or empty text or secret returns
        /// text unchanged, since String.Replace rejects a null or empty search string.
        /// </summary>
        private static string HideSecretForLog(string text, string secret)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(secret))
            {
                return text;
            }
            return text.Replace(secret, "****");
        }

        /// <summary>
        /// Resolves this machine's host name and keeps the last IPv4 address in the returned list,
        /// so with several adapters the later entry wins. Returns an empty string when there is no
        /// IPv4 address or when the lookup throws, which is logged.
        /// </summary>
        public string GetLocalIPAddress()
        {
            string localip = string.Empty;
            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (var ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        localip = ip.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception while fetching address: " + ex.ToString());
            }
            return localip;
        }
        /// <summary>
        /// Runs on the tlogoff thread. Unless a log-off was already detected, it reads one more
        /// broker message for hosts that pass VersionCheckForlogOut and checks it for type Error.
        /// On log-off it moves to the UI thread through the Dispatcher, shows the message box, then
        /// shuts the application down and kills the process.
        /// </summary>
        private void LogoffFlow()
        {
            try
            {
                string receivedData = null;
                // Skipped when GentrateBestProxyUsingWebSocketCall already set IsHostLogOffState
                // or when the client no longer reports a connection.
                if (!IsHostLogOffState && newWebSockBroker.isConnected)
                {
                    if (VersionCheckForlogOut() >= 0)
                    {
                        receivedData = newWebSockBroker.ReceiveDataForBroker();
                        RPCFTLog.WriteLogFile("Broker Reaponce for log out state");
                        IsHostLogOffState = HostlogoffState(receivedData);
                    }
                }
                if (IsHostLogOffState)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
                    {

                        Window tempOwner = null;
                        // The window becomes the message box owner only when no drag-and-drop or
                        // copy-paste mode is active; otherwise the box is shown without an owner.
                        if (App.dragAndDrop == false && App.CopyAndPaste == false && App.H2VCopyAndPaste == false)
                        {
                            tempOwner = this;
                        }

                        CommonUtilityFunctions.ShowMsgBox(tempOwner, global::ObbeZa.Properties.strings.Message_Ensurethatauserisloggedinontheremotecomputertoinitiatefiletransfer, 1, "CalvaBex");

                        System.Windows.Application.Current.Shutdown();
                        // Kill ends the process immediately after the shutdown request, whatever
                        // other threads are still running.
                        Process.GetCurrentProcess().Kill();
                    }
                   ));
                }

            }
            catch (Exception ex)
            {

                if (tlogoff != null)
                {
                    if (tlogoff.IsAlive)
                    {
                        tlogoff.Abort();
                    }
                }
                RPCFTLog.WriteLogFile("Log off " + ex.ToString());
            }
        }

        
        /// <summary>
        /// Returns 1 for Mac hosts (App.ISHostMAC or hostOsType "2"). For other hosts it compares
        /// App.hostVersion with 7.6.37: "7.6.40" gives a positive value, "7.6.37" gives 0 and
        /// "7.5.99" a negative one, which is why callers test for &gt;= 0. App.hostVersion is
        /// parsed before the Mac test, so an unparsable version throws for every host.
        /// </summary>
        public static int VersionCheckForlogOut()
        {
           Version minReqVersion = new Version("7.6.37");
            Version ver = new Version(App.hostVersion);

            if ((App.ISHostMAC) || (App.hostOsType == "2"))
            {
                return 1;
            }
            else
                return ver.CompareTo(minReqVersion);

        }
        /// <summary>
        /// Reports whether a broker message carries type "Error". The key is matched in any letter
        /// case, but the value must be exactly "Error". Only the first type key is inspected, and
        /// the break after the foreach leaves the while loop after one successful parse, so the
        /// given message is examined once.
        /// </summary>
        private bool HostlogoffState(string brokerResponce)
        {
            bool islogoff = false;
            try
            {

                while (newWebSockBroker.isConnected)
                {
                    string receivedData = brokerResponce;
                    if (!string.IsNullOrEmpty(receivedData))
                    {
                        try
                        {
                            JavaScriptSerializer ser = new JavaScriptSerializer();
                            // A JSON object deserializes to a dictionary, which the cast exposes
                            // as key/value pairs. For example, {"type":"Error"} yields true and
                            // {"type":"bestproxy"} yields false.
                            ICollection<KeyValuePair<string, object>> rsap = ser.DeserializeObject(receivedData) as ICollection<KeyValuePair<string, object>>;
                            foreach (KeyValuePair<string, object> kvp in rsap)
                            {
                                if (kvp.Key.ToLower() == "type")
                                {
                                    if (kvp.Value.ToString() == "Error")
                                    {
                                        islogoff = true;
                                        RPCFTLog.WriteLogFile("Remote computer on logoff state");

                                       break;
                                    }
                                    break;
                                }

                            }
                            break;
                        }

                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("writing HostList from viewer broker call: " + ex.Message);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("No Data recived from " + ex.Message);
            }
            return islogoff;
        }
        /// <summary>
        /// Reads broker messages until a bestproxy message names this session's host description,
        /// then stores its trimmed proxy in App.proxy and returns true. host_details and connect
        /// messages are skipped. An Error type sets IsHostLogOffState and returns false, and any
        /// other type is logged. The loop also ends with false once the client reports it is
        /// disconnected; parse failures are logged and reading continues.
        /// </summary>
        private bool GentrateBestProxyUsingWebSocketCall()
        {
            bool connected = false;
            
            try
            {

                while (newWebSockBroker.isConnected)
                {
                    string receivedData = newWebSockBroker.ReceiveDataForBroker();
                    if (!string.IsNullOrEmpty(receivedData))
                    {
                        try
                        {
                            JavaScriptSerializer ser = new JavaScriptSerializer();
                            ICollection<KeyValuePair<string, object>> rsap = ser.DeserializeObject(receivedData) as ICollection<KeyValuePair<string, object>>;
                            string resultType = string.Empty;
                            foreach (KeyValuePair<string, object> kvp in rsap)
                            {
                                // Only the first key named type, in any letter case, decides how
                                // the message is handled.
                                if (kvp.Key.ToLower() == "type")
                                {
                                    resultType = kvp.Value.ToString();
                                    break;
                                }
                            }
                            if (!string.IsNullOrEmpty(resultType))
                            {
                                // Types are compared in lower case, so for example "BestProxy" and
                                // "bestproxy" take the same branch.
                                string loweredResultType = resultType.ToLower();
                                if (loweredResultType == "host_details" || loweredResultType == "connect") { }
                                else if (loweredResultType == "bestproxy")
                                {
                                    string hostDesc = string.Empty;
                                    string BestProxy = string.Empty;
                                    foreach (KeyValuePair<string, object> kvp in rsap)
                                    {
                                        if (kvp.Key.ToLower() == "hostdesc")
                                        {
                                            hostDesc = kvp.Value.ToString();
                                        }
                                        else if (kvp.Key.ToLower() == "bestproxy")
                                        {
                                            // The proxy is written to the INI file as soon as the
                                            // key is seen, before the host description is
                                            // compared, so a message naming another host also
                                            // updates the stored value.
                                            BestProxy = kvp.Value.ToString();
                                            IniFile Inifile = new IniFile("RPCSettings.ini");
                                            Inifile.Write("Connected Best Proxy", BestProxy, "General Settings");
                                        }
                                    }
                                    RPCFTLog.WriteLogFile("HD: " + hostDesc + " BP: " + BestProxy);
                                    if (!string.IsNullOrEmpty(hostDesc) && !string.IsNullOrEmpty(BestProxy))
                                    {
                                        // The host description must match App.hostdesc exactly,
                                        // including case. A best proxy for any other host leaves
                                        // connected false, and the loop waits for the next
                                        // message.
                                        if (hostDesc == App.hostdesc)
                                        {
                                            RPCFTLog.WriteLogFile("Assigned BP: " + BestProxy);
                                            App.proxy = BestProxy.Trim();
                                            connected = true;
                                            return connected;
                                        }
                                    }
                                }
                                else if (HostlogoffState(receivedData))
                                {
                                    // HostlogoffState parses the same message again and is true
                                    // only for type "Error". The flag set here is what LogoffFlow
                                    // checks before showing the shutdown message.
                                    IsHostLogOffState = true;
                                    return connected;
                                }
                                else
                                {
                                    RPCFTLog.WriteLogFile("Unknown type " + resultType + " received from broker");
                                }
                            }
                            else
                            {
                                RPCFTLog.WriteLogFile("Empty/Non-Standard output from viewer broker call");
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("writing HostList from viewer broker call: " + ex.Message);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("No Data recived from " + ex.Message);
            }
            return connected;
        }
        /// <summary>
        /// Opens a broker connection for remote printing and sends a short connect request carrying
        /// conntype 4 and the host description. Unlike WebsockBroker, it has no argument-count
        /// check, no sub-user retry and no proxy lookup, and it adds ping=yes to the URL. Returns
        /// true once the payload is sent; an empty first broker message, a failed send or a caught
        /// exception gives false.
        /// </summary>
        private bool WebsockBrokerForRemotePrinting()
        {

            bool connected = false;
            try
            {
                string url = string.Empty;
                IniFile MyIni = new IniFile("RPCSettings.ini");
                // The broker username is the value stored under the current user's name in the AT
                // section of the INI file, not App.username itself.
                string UserName = MyIni.Read(App.username, "AT");
                string proxyip = string.Empty;
                string proxyport = string.Empty;
                string proxyusername = string.Empty;
                string proxyPassword = string.Empty;
                string proxyUrl = string.Empty;
                string proxytype = MyIni.Read("proxytype", "Proxy Settings");
                if (proxytype == "1" || proxytype == "2")
                {
                    proxyip = MyIni.Read("proxyip", "Proxy Settings");
                    proxyport = MyIni.Read("proxyport", "Proxy Settings");
                    proxyusername = MyIni.Read("username", "Proxy Settings");
                    proxyPassword = MyIni.Read("password", "Proxy Settings");
                    if (proxyip != null && proxyip != String.Empty)
                    {
                        proxyUrl = "http://" + proxyip + ":" + proxyport;
                    }
                }
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("App.proxyTopic [" + App.proxyTopic + "] App.hostdesc [" + App.hostdesc + "]");
                }
                // The URL forms follow the same token_owner rules as in WebsockBroker.
                if (App.strProductname == "Helpdesk")
                {
                    if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        url = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + UserName + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token + "&ping=yes&helpdesk=yes";
                    }
                    else if (string.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
                    {
                        url = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + UserName + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token + "&ping=yes&helpdesk=yes";
                    }
                    else
                    {
                        url = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + UserName + "&token_owner=" + OwnerTopicID + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token + "&ping=yes&helpdesk=yes";
                    }
                }
                else
                {
                    if (string.Compare(App.proxyTopic, App.hostdesc) == 0)
                    {
                        url = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + UserName + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token + "&ping=yes";
                    }
                    else if (string.Compare(OwnerTopicID, App.proxyTopic) == 0 || string.IsNullOrEmpty(OwnerTopicID))
                    {
                        url = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + UserName + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token + "&ping=yes";
                    }
                    else
                    {
                        url = "wss://" + App.WebSocketBroker + "/proxy/remotehosts?username=" + UserName + "&token_owner=" + OwnerTopicID + "&machine_id=" + App.MACID + "&action=connect&token=" + App.token + "&ping=yes";
                    }
                }
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile(HideSecretForLog(url, App.token));
                }
                // The shared client is replaced here, so a connection still open from
                // WebsockBroker is closed first.
                if (newWebSockBroker != null)
                {
                    if (newWebSockBroker.isConnected)
                    {
                        newWebSockBroker.CloseConnection();
                    }
                    newWebSockBroker = null;
                }
                newWebSockBroker = new RPCWebSocketClient(url, proxyUrl, proxyusername, proxyPassword, true);
                newWebSockBroker.isConnected = true; // Added to ensure mode number in case remote user is not on screen.
                if (!string.IsNullOrEmpty(newWebSockBroker.ReceiveDataForBroker()))
                {
                    string ConnectionType = "4";
                    string viewerPayload = "{\"message_type\":\"MESSAGE_TO\"," + "\"to_machine_id\":\"" + App.hostMacID + "\"," + "\"to_username\":\"" + App.proxyTopic + "\"," + "message_details:{\"type\":\"connect\",\"hostdesc\":\"" + HttpUtility.JavaScriptStringEncode(App.hostdesc) + "\",\"conntype\":\"" + ConnectionType + "\"}}";
                    if (!newWebSockBroker.SendData(viewerPayload))
                    {
                        return false;
                    }
                    connected = true;
                }

            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Unable to connect to new broker: " + ex.ToString());

            }
            return connected;
        }

        /// <summary>
        /// Asks a broker over a plain TCP socket for the proxy and stores the reply in App.proxy.
        /// The request is a fixed-length, zero-padded block. The reply is one status byte followed,
        /// when that byte is 49, by a 4-byte length and that many bytes of UTF-8 text. Returns true
        /// only when a positive length was read; any exception is logged and gives false.
        /// </summary>
        private Boolean BrokerCommunication()
        {
            Boolean Status = false;
            try
            {
                // As in WebsockBroker, nothing happens with fewer than 8 arguments, and false is
                // returned.
                if (App.NoOfArguements >= 8)
                {
                    IPEndPoint mEndPoint = new IPEndPoint(IPAddress.Parse("203.0.113.10"), 4568);
                    Socket mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
                    if (mSocket != null)
                    {
                        mSocket.Connect(mEndPoint);
                        StringBuilder sXML = new StringBuilder();
                        // The request text is "PUB#", then the user name and host description with
                        // no separator, then "#3@#*" for a reconnect or "#2@#*" otherwise. For
                        // example, user "u1" and host "pc" give "PUB#u1pc#2@#*".
                        sXML.Append("PUB#");
                        sXML.Append(App.username);
                        sXML.Append(App.hostdesc);
                        if (App.SuiteReconnect)
                        {
                            sXML.Append("#3@#*");
                        }
                        else
                        {
                            sXML.Append("#2@#*");
                        }

                        string strXML = string.Empty;
                        strXML = sXML.ToString();
                        // Sending waits at most 3000 ms.
                        mSocket.SendTimeout = 3000;
                        // The request goes out as exactly VER_SUITE_PERSONAL bytes, with the UTF-8
                        // text copied to the front and the rest left zero. A text longer than that
                        // buffer throws in the copy loop and ends in the catch with false.
                        Byte[] SendingMessage = new Byte[VER_SUITE_PERSONAL];
                        Byte[] sendMessage = Encoding.UTF8.GetBytes(strXML);
                        for (int i = 0; i < sendMessage.Length; i++)
                        {
                            SendingMessage[i] = sendMessage[i];
                        }
                        if (sendMessage.Length < VER_SUITE_PERSONAL)
                        {
                            for (int i = sendMessage.Length; i < VER_SUITE_PERSONAL; i++)
                            {
                                SendingMessage[i] = 0; //Null Padding
                            }
                        }
                        mSocket.Send(SendingMessage, VER_SUITE_PERSONAL, SocketFlags.None);
                        Byte[] rStatus = new byte[1];
                        mSocket.Receive(rStatus, 1, SocketFlags.None);
                        if (rStatus[0] == 49)
                        {
                            Byte[] rLength = new byte[4];
                            mSocket.Receive(rLength, 4, SocketFlags.None);
                            // The length prefix is decoded by BitConverter, so it is read in this
                            // machine's byte order.
                            int intLength = System.BitConverter.ToInt32(rLength, 0);
                            if (intLength > 0)
                            {
                                // Receive may return fewer bytes than requested, so the reply is
                                // read in chunks of at most 4096 bytes until the stated length is
                                // reached. For example, a length of 10000 takes at least three
                                // reads (4096, 4096 and 1808). A read of 0 bytes means the peer
                                // closed the connection, and whatever arrived so far is used.
                                int remaining = intLength;
                                Byte[] rChunk = new byte[Math.Min(intLength, 4096)];
                                using (MemoryStream rResponse = new MemoryStream())
                                {
                                    while (remaining > 0)
                                    {
                                        int received = mSocket.Receive(rChunk, Math.Min(remaining, rChunk.Length), SocketFlags.None);
                                        if (received <= 0)
                                        {
                                            break;
                                        }
                                        rResponse.Write(rChunk, 0, received);
                                        remaining -= received;
                                    }
                                    // App.proxy gets the decoded text even when the peer closed
                                    // early, and Status is still set to true.
                                    App.proxy = System.Text.Encoding.UTF8.GetString(rResponse.ToArray());
                                }
                                Status = true;
                            }
                            else
                            {
                                Status = false;
                            }
                        }
                        else { Status = false; }
                    }
                }
            }
            catch (Exception ex)
            {
                Status = false;
                RPCFTLog.WriteLogFile("Unable to connect to broker.");
                if (App.TestingLogEnable)
                {
                    RPCFTLog.WriteLogFile("exception : " + ex.ToString());
                }
            }
            return Status;
        }

    }
}
