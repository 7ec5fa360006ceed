/*
 * Reads and writes per-viewer host credentials kept in two XML files under App.dataPath, and
 * drives the command-line viewer's window state, receive thread and output loop. Both XML files
 * file entries under an element named from the viewer email address, Base64-encoded and then
 * XML-name-encoded. ReadHostDescriptionsXML loads credentials from HostDescriptions.xml into
 * App.hostOSUser, App.EnteredUserName and App.hostOSPass. AddCmdHostDescToXML and
 * ReadCmdHostDescFromXml write and read a per-host element in CmdHostDescriptions.xml, keyed by
 * "Host_" plus App.hostMacID passed through SanitizeXmlElementName. The command-viewer methods
 * swap grids and button states on start, connect and disconnect. WriteOutputToConsole drains
 * responseQue each time the shared semaphore is released, and UpdateCMDUIOnDisconnection stops it
 * by clearing bRunWriteOutputThread and releasing the semaphore once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using WebSocketSharp;
//using ObbeZa.MultiMonitor;
using PerformanceCodec;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Timers;
using System.Printing;
using System.Drawing.Printing;
using System.Printing.Interop;
using System.Security.Policy;
using System.Drawing.Imaging;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Shell;
//using ObbeZa.RPCCUSTOMCONTROLS;
using WebSocketSharp.Net;
using System.Net.Sockets;
using System.Windows.Media.Effects;
using System.Reflection;
using System.Dynamic;
using System.Xml.Serialization;
using Spire.Pdf;
//using ObbeZa.UserControls;
//using ObbeZa.JALVERAMessageBox;
using System.Windows.Forms.VisualStyles;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
//using ObbeZa.UserControlLeftViewFolderControls;
using System.Security.AccessControl;
using System.Web;
using DragEventArgs = System.Windows.DragEventArgs;
using DragEventHandler = System.Windows.DragEventHandler;
using ListBox = System.Windows.Controls.ListBox;
using ProgressBar = System.Windows.Controls.ProgressBar;
//using ProgressBarUserControl = ObbeZa.UserControls.ProgressBarUserControl;
using Point = System.Windows.Point;


namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Read Host description from the XML file and set WinUser Name and WinUser password if the hostdescription is matched.
        /// </summary>
        /// <param name="strForHostDesc"></param>
        /// <returns></returns>
        public bool ReadHostDescriptionsXML(string strForHostDesc)
        {
            IniFile readObj = new IniFile(@"JALVERASettings.ini");

            #region ENCODE_USERNAME
            // The section name is built from the viewer email as UTF-8 bytes, then Base64, then
            // XmlConvert.EncodeName. Base64 output can hold '+', '/', '=' or start with a digit,
            // and none of these may appear in an element name, so EncodeName escapes them. The
            // other two XML methods use the same recipe, so it must stay identical or their
            // lookups miss the section.
            string decodedText = App.ViewerEmailAddress;
            string encodedText = Convert.ToBase64String(Encoding.UTF8.GetBytes(decodedText));
            encodedText = XmlConvert.EncodeName(encodedText);
            #endregion ENCODE_USERNAME

            try
            {
                XmlDocument doc = new XmlDocument();
                var strfilename = "HostDescriptions.xml";

                // When the file is absent, execution falls through to the final return false and
                // no App credential fields are touched.
                if (System.IO.File.Exists(App.dataPath + strfilename))
                {
                    XmlNodeList hostDescNodeList = null;

                    try
                    {
                        doc.Load(App.dataPath + strfilename);
                        // The query selects the root element only if it is named ProductInfo.Name.
                        // If no node matches, the list is empty, the [0] index below yields null,
                        // and the resulting exception is caught by the outer handler, which
                        // returns false.
                        hostDescNodeList = doc.SelectNodes("/" + ProductInfo.Name);
                    }
                    catch (Exception e)
                    {
                        // A file that cannot be parsed is logged and then deleted, so the next run
                        // starts without it. The method then returns false whether or not the
                        // delete succeeded.
                        RPCFTLog.WriteLogFile("E @ ReadHostDescriptions @ C : " + e.ToString());

                        try
                        {
                            System.IO.File.Delete(App.dataPath + strfilename);
                        }
                        catch (Exception exnew)
                        {
                            RPCFTLog.WriteLogFile("E @ ReadHostDescriptions File Delete : " + exnew.ToString());
                        }
                        return false;
                    }

                    if (hostDescNodeList == null)
                    {
                        RPCFTLog.WriteLogFile("ReadHostDescriptions File is Empty");
                        return false;
                    }

                    string uname = string.Empty;
                    string pass = string.Empty;
                    string strWinUser = string.Empty;
                    string strWinPass = string.Empty;
                    string IsEnabled = string.Empty;
                    string strDefaultHostUserInfo = string.Empty;

                    // The user's section is looked up by the encoded email name built above. Each
                    // of its child elements describes one host through its attributes.
                    XmlNode commandHostDescGrpNode = hostDescNodeList[0].SelectSingleNode(encodedText);

                    if (commandHostDescGrpNode != null && commandHostDescGrpNode.HasChildNodes)
                    {
                        foreach (XmlNode officeChildNode in commandHostDescGrpNode.ChildNodes)
                        {
                            // A child matches when it has at least two attributes and its trimmed
                            // Hostname equals strForHostDesc exactly, with case counting. A child
                            // with no Hostname attribute throws here, which ends the search
                            // through the outer catch.
                            if (officeChildNode.Attributes.Count >= 2 && officeChildNode.Attributes.GetNamedItem("Hostname").Value.Trim() == strForHostDesc)
                            {
                                if (officeChildNode.Attributes.GetNamedItem("IsEnabled") != null)
                                {
                                    IsEnabled = (officeChildNode.Attributes.GetNamedItem("IsEnabled").Value.Trim());
                                }

                                //Check IsEnabled value 
                                if (String.IsNullOrEmpty(IsEnabled) || IsEnabled == "0")
                                {
                                    // Only a child with exactly three attributes is read in the
                                    // Base64 format. For example, Hostname, Hostwinuser and
                                    // Hostwinpass give a count of 3 and are read here. The same
                                    // child with IsEnabled="0" added has four attributes, so it is
                                    // skipped and the search moves on.
                                    if (officeChildNode.Attributes.Count != 3) //3 fixed entries contains Hostname, HostWinUser and HostWinPass. Others can be added further.
                                        continue;

                                    if (officeChildNode.Attributes.GetNamedItem("Hostwinuser") != null)
                                    {
                                        strWinUser = officeChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim();
                                    }

                                    // The stored user name is Base64 of UTF-8 text. Malformed
                                    // Base64 throws FormatException, which the outer catch turns
                                    // into a false result.
                                    var winuserBytes = Convert.FromBase64String(strWinUser);
                                    strWinUser = Encoding.UTF8.GetString(winuserBytes);

                                    // Doubled backslashes are collapsed, so the stored text
                                    // corp\\alice becomes corp\alice. The same cleaned value is
                                    // used for both the OS user and the name shown as entered.
                                    App.hostOSUser = (strWinUser.Replace("\\\\", "\\"));
                                    App.EnteredUserName = strWinUser.Replace("\\\\", "\\");

                                    //Pick the password from XML for selected host.
                                    if (officeChildNode.Attributes.GetNamedItem("Hostwinpass") != null)
                                    {
                                        strWinPass = officeChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                    }

                                    // The password goes through the same Base64 decoding and lands
                                    // in App.hostOSPass unchanged. Returning here stops at the
                                    // first matching host.
                                    var ObjWinPass = Convert.FromBase64String(strWinPass);
                                    strWinPass = Encoding.UTF8.GetString(ObjWinPass);
                                    App.hostOSPass = strWinPass;

                                    return true;
                                }
                                else if (IsEnabled == "1" && officeChildNode.Attributes.Count >= 4)
                                {
                                    if (officeChildNode.Attributes.GetNamedItem("Hostwinuser") != null)
                                    {
                                        strWinUser = officeChildNode.Attributes.GetNamedItem("Hostwinuser").Value.Trim();
                                    }
                                    string user = RPCRegitryAPIs.AesHostKeyDecrypt(strWinUser);

                                    App.hostOSUser = user.Replace("\\\\", "\\");
                                    App.EnteredUserName = user.Replace("\\\\", "\\");

                                    if (officeChildNode.Attributes.GetNamedItem("Hostwinpass") != null)
                                    {
                                        strWinPass = officeChildNode.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                    }
                                    App.hostOSPass = RPCRegitryAPIs.AesHostKeyDecrypt(strWinPass);
                                    
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure during lookup or decoding is traced with its message, and the method
                // falls through to return false. App fields set before the failure keep their new
                // values.
                System.Diagnostics.Trace.TraceInformation("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at ReadHostDescriptionsXML:  " + e.Message.ToString() + " ]");
            }
            return false;
        }

        /// <summary>
        /// Read WinUser, WinPassword, domain and entered username from the CmdHostDescriptions.xml file and return as out parameters.
        /// </summary>
        /// <param name="strUsername">WinUsername </param>
        /// <param name="strPassword">WinPassword</param>
        /// <param name="strDomain">Domain name</param>
        /// <param name="strEnteredUsername">Username as entered by the user</param>
        /// <returns></returns>
        private bool ReadCmdHostDescFromXml(out string strUsername, out string strPassword, out string strDomain, out string strEnteredUsername)
        {
            bool bHostDescFoundFlag = false;
            IniFile readObj = new IniFile(@"JALVERASettings.ini");

            var userName = App.ViewerEmailAddress;
            string encodedText = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName));
            encodedText = XmlConvert.EncodeName(encodedText);

            // The out parameters are set to empty first so that every exit, including the catch
            // path, leaves them assigned.
            strUsername = string.Empty;
            strPassword = string.Empty;
            strDomain = string.Empty;
            strEnteredUsername = string.Empty;

            try
            {
                RPCFTLog.WriteLogFile("Reading XML details for command line host");
                if (System.IO.File.Exists(App.dataPath + "CmdHostDescriptions.xml"))
                {
                    XDocument xmlDoc = XDocument.Load(App.dataPath + "CmdHostDescriptions.xml");
                    XElement root = xmlDoc.Root;
                    RPCFTLog.WriteLogFile("Root element = " + xmlDoc.Root.Name);

                    // The lookup path is root, then CommandLine, then the encoded user section,
                    // then the sanitized Host_ element. A missing level at any step leaves the
                    // flag false.
                    XElement companysection = root.Element("CommandLine");
                    if (companysection != null)
                    {
                        XElement vendedorsection = companysection.Element(encodedText);
                        if (vendedorsection != null)
                        {
                            RPCFTLog.WriteLogFile("User section found");
                            string strHostKey = "Host_" + App.hostMacID;

                            // The key must be sanitized exactly as AddCmdHostDescToXML does,
                            // because raw MAC text can hold characters that are invalid in element
                            // names.
                            string sanitizedName = SanitizeXmlElementName(strHostKey);

                            XElement hostDescription = vendedorsection.Element(sanitizedName);
                            if (hostDescription != null)
                            {
                                RPCFTLog.WriteLogFile("Host machine name found = " + hostDescription.Name);
                                // The flag is set before the child elements are read. A host
                                // element that lacks one of the first four children therefore
                                // still yields true, with all out values left empty, because
                                // .Value on the missing child throws before any decryption runs.
                                bHostDescFoundFlag = true;

                                string strWinUser = hostDescription.Element("HostWinUser").Value;
                                string strWinPass = hostDescription.Element("HostWinPass").Value;
                                string strDomainName = hostDescription.Element("Domain").Value;
                                string strEntdDomUserName = hostDescription.Element("EntUsername").Value;

                                // All four stored values are AES-encrypted with the host key.
                                // strUsername is the bare user part and strDomain the domain part,
                                // as split by GetDomainName when they were saved.
                                strUsername = RPCRegitryAPIs.AesHostKeyDecrypt(strWinUser);
                                strPassword = RPCRegitryAPIs.AesHostKeyDecrypt(strWinPass);
                                strDomain = RPCRegitryAPIs.AesHostKeyDecrypt(strDomainName);
                                strEnteredUsername = RPCRegitryAPIs.AesHostKeyDecrypt(strEntdDomUserName);

                                string strRememberMe = hostDescription.Element("Remember").Value;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception @ ReadCmdHostDescFromXml " + e.Message);
            }

            return bHostDescFoundFlag;
        }

        /// <summary>
        /// Add hostdescription Username password and rememberme status to the XML file.
        /// </summary>
        /// <param name="strWinUser">Username to be added to the XML</param>
        /// <param name="strWinPass">Password to be added to the XML</param>
        /// <param name="strRememberMe">Remember Me value stored in the XML.</param>
        /// <param name="strEnteredUsername">Username as entered by the user</param>
        private void AddCmdHostDescToXML(string strWinUser, string strWinPass, string strRememberMe, string strEnteredUsername)
        {
            IniFile readObj = new IniFile(@"JALVERASettings.ini");

            var username = App.ViewerEmailAddress;
            string encodedText = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
            encodedText = XmlConvert.EncodeName(encodedText);

            string strDomainName = string.Empty;

            string strUsernameFromData = string.Empty;

            try
            {
                XDocument xmlDoc;

                if (System.IO.File.Exists(App.dataPath + "CmdHostDescriptions.xml"))
                {
                    xmlDoc = XDocument.Load(App.dataPath + "CmdHostDescriptions.xml");
                }
                else
                {
                    // With no existing file, a new document is started whose root is named
                    // ProductInfo.Name, which matches the root that ReadCmdHostDescFromXml
                    // expects.
                    xmlDoc = new XDocument(new XElement(ProductInfo.Name));
                }

                XElement root = xmlDoc.Root;

                // The CommandLine and user sections are fetched or created, so repeated saves
                // reuse the same path instead of adding duplicates.
                XElement mainSection = root.Element("CommandLine");
                if (mainSection == null)
                {
                    mainSection = new XElement("CommandLine");
                    root.Add(mainSection);
                }

                XElement userSection = mainSection.Element(encodedText);
                if (userSection == null)
                {
                    userSection = new XElement(encodedText);
                    mainSection.Add(userSection);
                }

                bool bDomainFlag = GetDomainName(strWinUser, out strDomainName, out strUsernameFromData);

                string strUserNameEncrypt = RPCRegitryAPIs.AesHostKeyEncrypt(strUsernameFromData);
                string strPasswordEncrypt = RPCRegitryAPIs.AesHostKeyEncrypt(strWinPass);
                string strDomainNameEncrypt;

                if (bDomainFlag)
                {
                    strDomainNameEncrypt = RPCRegitryAPIs.AesHostKeyEncrypt(strDomainName);
                }
                else
                {
                    strDomainNameEncrypt = string.Empty;
                }

                // The name as typed is kept separately, encrypted, so it can be returned as
                // strEnteredUsername alongside the split parts.
                string strEntdDomUserEncrypt = RPCRegitryAPIs.AesHostKeyEncrypt(strEnteredUsername);


                string strHostKey = "Host_" + App.hostMacID;
                string strHostDesc = SanitizeXmlElementName(strHostKey);
                XElement hostDescription = userSection.Element(strHostDesc);

                // A new host element always holds the same five children in the same order:
                // HostWinUser, HostWinPass, Remember, Domain and EntUsername.
                if (hostDescription == null)
                {
                    hostDescription = new XElement(strHostDesc, new XElement("HostWinUser", strUserNameEncrypt),
                                                                        new XElement("HostWinPass", strPasswordEncrypt),
                                                                        new XElement("Remember", strRememberMe),
                                                                        new XElement("Domain", strDomainNameEncrypt),
                                                                        new XElement("EntUsername", strEntdDomUserEncrypt));
                    userSection.Add(hostDescription);
                }
                else
                {
                    // An existing entry is removed and rebuilt rather than edited, so all five
                    // values are replaced together. The rebuilt element is appended at the end of
                    // the user section.
                    hostDescription.Remove();
                    strHostKey = "Host_" + App.hostMacID;
                    hostDescription = new XElement(strHostDesc, new XElement("HostWinUser", strUserNameEncrypt),
                                                                        new XElement("HostWinPass", strPasswordEncrypt),
                                                                        new XElement("Remember", strRememberMe),
                                                                        new XElement("Domain", strDomainNameEncrypt),
                                                                        new XElement("EntUsername", strEntdDomUserEncrypt));

                    userSection.Add(hostDescription);
                }


                // The whole document is written back to the same file. Any failure is only logged,
                // and the caller gets no signal that the save did not happen.
                xmlDoc.Save(App.dataPath + "CmdHostDescriptions.xml");
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception @ AddCmdHostDescToXML " + e.Message);
            }
        }

        //Helper method to sanitize XML element names
        private string SanitizeXmlElementName(string strName)
        {
            // Letters, digits, '_', '-' and '.' are kept as they are. Any other character becomes
            // '_' followed by its code in uppercase hex with at least two digits.
            var sanitized = new System.Text.StringBuilder();

            // Process each character
            var parsed = strName;

            for (int i = 0; i < parsed.Length; i++)
            {
                char c = parsed[i];
                if (char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.')
                {
                    sanitized.Append(c);
                }
                else
                {
                    // Use a unique escape sequence for invalid characters
                    sanitized.Append('_');
                    // Example: Host_00:1A:2B becomes Host_00_3A1A_3A2B, since ':' is code 0x3A.
                    // Characters above 0xFF produce more than two hex digits.
                    sanitized.Append(((int)c).ToString("X2")); // Convert char to hex
                }
            }

            // Ensure the name doesn't start with a digit, hyphen, or period
            if (System.Text.RegularExpressions.Regex.IsMatch(sanitized.ToString(), @"^[\d\-.]"))
            {
                sanitized.Insert(0, "_");
            }

            return sanitized.ToString();
        }

        // To restore the original name from a name escaped by SanitizeXmlElementName
        private static string RestoreOriginalName(string sanitizedName)
        {
            // The string is scanned left to right. An underscore followed by two hex characters is
            // turned back into the character with that code, and any other underscore is copied as
            // it is.
            var originalName = new System.Text.StringBuilder();

            for (int i = 0; i < sanitizedName.Length; i++)
            {
                if (sanitizedName[i] == '_')
                {
                    // The check i + 2 < Length makes sure both hex characters exist before
                    // Substring reads them. Only two digits are consumed, which matches the
                    // two-digit form written by SanitizeXmlElementName.
                    if (i + 2 < sanitizedName.Length && IsHex(sanitizedName.Substring(i + 1, 2)))
                    {
                        char originalChar = (char)Convert.ToInt32(sanitizedName.Substring(i + 1, 2), 16);
                        originalName.Append(originalChar);
                        i += 2; // Skip the next two characters as they are part of the hex sequence
                    }
                    else
                    {
                        originalName.Append('_');
                    }
                }
                else
                {
                    originalName.Append(sanitizedName[i]);
                }
            }

            return originalName.ToString();
        }

        /// <summary>
        /// To identify domain name and uername
        /// </summary>
        /// <param name="username"></param>
        /// <param name="strDomainName"></param>
        /// <param name="strUsername"></param>
        /// <returns></returns>
        private bool GetDomainName(string username, out string strDomainName, out string strUsername)
        {
            // The defaults mean no domain and the whole input as the user name. They are returned
            // unchanged when no pattern matches.
            bool bDomainFlag = false;
            strDomainName = string.Empty;
            strUsername = username;

            // Define regex patterns
            string patternWithDoubleBackslash = @"^(?<domain>[^\\]+)\\\\(?<username>.+)$";
            // The order of the patterns matters. corp\\alice, with two backslashes, must be tried
            // against the double-backslash pattern first, because the single-backslash pattern
            // would also match it and leave \alice as the user.
            string patternWithSingleBackslash = @"^(?<domain>[^\\]+)\\(?<username>.+)$";
            // The domain part of the backslash patterns cannot contain a backslash. The '@'
            // pattern splits at the first '@', so a@b@c gives the user a and the domain b@c.
            string patternWithAtSymbol = @"^(?<username>[^@]+)@(?<domain>.+)$";


            // Check if the username matches any pattern
            Match match = Regex.Match(username, patternWithDoubleBackslash);

            if (!match.Success)
            {
                match = Regex.Match(username, patternWithSingleBackslash);
            }

            if (!match.Success)
            {
                match = Regex.Match(username, patternWithAtSymbol);
            }


            if (match.Success)
            {
                strDomainName = match.Groups["domain"].Value;
                strUsername = match.Groups["username"].Value;
                bDomainFlag = true;
            }

            return bDomainFlag;
        }

        /// <summary>
        /// The pattern is true only when the whole value is made of hex digits. RestoreOriginalName
        /// calls it with exactly two characters.
        /// </summary>
        private static bool IsHex(string value)
        {
            return Regex.IsMatch(value, @"\A\b[0-9a-fA-F]+\b\Z");
        }

        public void UpdateHostKeyAtCodecJson(string HostMacID, string PK)
        {
            // An empty or null key means authentication for that machine is removed from the codec
            // JSON settings, and nothing else is done.
            if (string.IsNullOrEmpty(PK))
            {
                //Remove authentication for the remote machine.
                PerformanceCodecJson.Instance.RemoveJsonSettingAuthentication(HostMacID);

                return;
            }

            List<SessionSettings> _sessionSettingList = new List<SessionSettings>();
            _sessionSettingList = GetSessionSettingList();
            // A null list from a failed read, or an empty list, means nothing is updated.
            // Otherwise every entry whose machineID equals HostMacID, compared ordinally, has its
            // personal key replaced. When no entry matches, no key is written.
            if (_sessionSettingList != null && _sessionSettingList.Count > 0)
            {
                _sessionSettingList.ForEach(x =>
                {
                    if (x.machineID != null && x.machineID.Equals(HostMacID))
                    {
                        PerformanceCodecJson.Instance.UpdateJsonSettingPersonalKey(x.machineID, PK);
                    }
                });
            }
        }

        /// <summary>
        /// To get the session settings list from the codec json settings file
        /// </summary>
        /// <returns></returns>
        public List<SessionSettings> GetSessionSettingList()
        {
            try
            {
                bool isErrorLoadingSettings;
                // Any exception while reading the settings file is logged, and null is returned
                // instead of a list, so callers must check for null.
                var obj = PerformanceCodecJson.Instance.ReadJsonSettingsFile(out isErrorLoadingSettings);
                return obj.sessionSettings;
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception @ GetSessionSettingList - PHK : " + e.ToString());
                return null;
            }
        }

        //Method to change the UI properties for cmd
        private void UpdateCommandLineUIOnStart()
        {
            try
            {

                MinHeight = 350;
                Height = 500;
                Width = 800;
                MinWidth = 325;
                // All file-transfer and connecting grids are hidden and only CommandLineGrid is
                // shown. The connect, save, session and input controls start disabled, and
                // StartCommandLineViewer later turns them on.
                ChromeWindowGrid.Visibility = Visibility.Collapsed;
                NormalFT.Visibility = Visibility.Collapsed;
                CmdConnectingGrid.Visibility = Visibility.Collapsed;
                ConnectingGrid.Visibility = Visibility.Collapsed;
                ConnectingGridRequest.Visibility = Visibility.Collapsed;
                FTProgress.Visibility = Visibility.Collapsed;
                FTPrint.Visibility = Visibility.Collapsed;
                CommandLineGrid.Visibility = Visibility.Visible;
                InputCommandbutton.IsEnabled = false;
                HostName.Text = App.hostdesc;
                HostName.ToolTip = "Command viewer - " + App.hostdesc;
                LeftListContextMenu.Visibility = Visibility.Collapsed;
                RightListContextMenu.Visibility = Visibility.Collapsed;

                btnConnect.IsEnabled = false;
                btnSave.IsEnabled = false;
                btnSession.IsEnabled = false;
                InputCommandTextBox.IsEnabled = false;

                Title = "Command Viewer";

                // Setting the chrome to null drops the window's custom chrome, so the command
                // viewer gets a standard window frame.
                WindowChrome.GetWindowChrome(this);
                WindowChrome.SetWindowChrome(this, null);
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ UpdateCommandLineUIOnStart : " + e.ToString());
            }
        }

        /// <summary>
        /// Method to update the command line UI on websocket disconnection.
        /// </summary>
        public void UpdateCMDUIOnWebSocketDisconnected()
        {
            // This method touches controls directly, so it must run on the UI thread. With
            // bCmdForExit false, it only resets the connect button and disables input. Otherwise
            // it also writes a timestamped session-ended line and calls
            // UpdateSessionEndTime(false).
            if (bCmdForExit == false)
            {
                btnImage.Source = new BitmapImage(new System.Uri("/Images/connect.png", UriKind.Relative));
                btnConnect.ToolTip = ObbeZa.Properties.strings.String_Connect;
                bConnected = false;
                InputCommandTextBox.IsEnabled = false;
                return;
            }
            
            btnImage.Source = new BitmapImage(new System.Uri("/Images/connect.png", UriKind.Relative));
            btnConnect.ToolTip = ObbeZa.Properties.strings.String_Connect;
            bConnected = false;

            var outputMsg = "\r\n\r\n" + "[" + DateTime.Now.ToString("HH:mm") + "]" + ": " + ObbeZa.Properties.strings.Text_SessionEnded + "\r\n";
            WriteOutput(outputMsg, Colors.White);

            InputCommandTextBox.IsEnabled = false;

            UpdateSessionEndTime(false);
        }

        /// <summary>
        /// Method to update the UI on Connection Disconnect
        /// </summary>
        private void UpdateCMDUIOnDisconnection()
        {
            // The UI work is queued with BeginInvoke, so this method returns before any of these
            // changes are applied. Connect and Save stay disabled while the reconnecting message
            // is shown.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
            {
                btnImage.Source = new BitmapImage(new System.Uri("/Images/connect.png", UriKind.Relative));
                btnConnect.ToolTip = ObbeZa.Properties.strings.String_Connect;
                bConnected = false;

                btnConnect.IsEnabled = false;
                btnSave.IsEnabled = false;

                InputCommandbutton.IsEnabled = false;
                InputCommandTextBox.IsEnabled = false;

                var outputMsg = "\r\n\r\n" + "[" + DateTime.Now.ToString("HH:mm") + "]" + ": " + ObbeZa.Properties.strings.Text_Reconnecting + "\r\n";
                WriteOutput(outputMsg, Colors.White);

                // The flag is cleared before the semaphore is released. The output loop woken by
                // the release then sees the flag as false after its current pass and exits. The
                // queue is then replaced, which drops any responses still pending.
                bRunWriteOutputThread = false;

                semaphore.Release(1);

                responseQue = new ConcurrentQueue<string>();
            }));
        }

        //Method to update the UI on Connection Disconnect
        private void UpdateCMDUIOnConnectionLost(String strDisConMessage)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Windows.Forms.MethodInvoker(() =>
            {
                btnImage.Source = new BitmapImage(new System.Uri("/Images/connect.png", UriKind.Relative));
                btnConnect.ToolTip = ObbeZa.Properties.strings.String_Connect;
                bConnected = false;
                // Unlike a disconnect, a lost connection re-enables Connect, Save and Session so
                // the user can start again. Input stays disabled.
                btnConnect.IsEnabled = true;
                btnSave.IsEnabled = true;
                btnSession.IsEnabled = true;
                InputCommandbutton.IsEnabled = false;
                InputCommandTextBox.IsEnabled = false;
                CmdConnectingGrid.Visibility = Visibility.Collapsed;
                ConnectingGridRequest.Visibility = Visibility.Collapsed;
            }));

            RPCFTLog.WriteLogFile("*********** UpdateCMDUIOnConnectionLost write output ********** = " + bIsDisconnectClicked);

            // The message is written on the calling thread, outside the queued UI update, so it
            // may reach the output before the button changes are applied.
            var outputMsg = "\r\n\r\n" + "[" + DateTime.Now.ToString("HH:mm") + "]" + ": " + strDisConMessage + "\r\n";
            WriteOutput(outputMsg, Colors.White);

        }

        /// <summary>
        /// Method to start the command line viewer.
        /// </summary>
        private void StartCommandLineViewer(bool bReconnection)
        {
            try
            {
                #region HIDE_LOADING_BUTTON
                // Invoke is synchronous, so the connecting grid is hidden before the receive
                // thread starts.
                this.Dispatcher.Invoke((DispatcherPriority.Normal), new System.Windows.Forms.MethodInvoker(() =>
                {
                    CmdConnectingGrid.Visibility = Visibility.Collapsed;
                }));
                #endregion HIDE_LOADING_BUTTON

                // Any running receive thread is aborted before a new one is created, so that only
                // one thread reads command-line data from the WebSocket host.
                if (ReceiveCommandLineDataThread != null)
                {
                    if (ReceiveCommandLineDataThread.IsAlive)
                    {
                        ReceiveCommandLineDataThread.Abort();
                    }
                }

                ReceiveCommandLineDataThread = new Thread(new ThreadStart(ReceiveDataFromWebSocketHostForCommandLineViewer));
                if (ReceiveCommandLineDataThread != null)
                {
                    ReceiveCommandLineDataThread.Start();
                }

                this.Dispatcher.Invoke((DispatcherPriority.DataBind), new System.Windows.Forms.MethodInvoker(() =>
                {
                    // A first connection writes the session-started line with no leading blank
                    // line. A reconnection triggered by a connect click writes the same line after
                    // a blank line. Any other reconnection writes the reconnected line instead.
                    if (!bReconnection)
                    {
                        WriteOutput("[" + DateTime.Now.ToString("HH:mm") + "]" + ": " + ObbeZa.Properties.strings.Text_SessionStarted + "\r\n", Colors.White);
                    }
                    else if (bReconnection && bConnectClick)
                    {
                        WriteOutput("\r\n" + "[" + DateTime.Now.ToString("HH:mm") + "]" + ": " + ObbeZa.Properties.strings.Text_SessionStarted + "\r\n", Colors.White);
                    }
                    else
                    {
                        WriteOutput("\r\n" + "[" + DateTime.Now.ToString("HH:mm") + "]" + ": " + ObbeZa.Properties.strings.Text_SessionReconnected + "\r\n", Colors.White);
                    }

                    LoadWelcome();

                    bMarkEnabled = false;
                    btnImage.Source = new BitmapImage(new System.Uri("/Images/disconnect.png", UriKind.Relative));
                    btnConnect.ToolTip = ObbeZa.Properties.strings.String_Disconnect;

                    bConnected = true;
                    btnConnect.IsEnabled = true;
                    btnSave.IsEnabled = true;
                    btnSession.IsEnabled = true;
                    InputCommandTextBox.IsEnabled = true;
                    InputCommandTextBox.Focus();
                    // bConnectClick is cleared so that a later automatic reconnection reports
                    // reconnected rather than session started.
                    bConnectClick = false;
                }));

                // The analytics event is recorded on every successful start, whether or not
                // bReconnection is set.
                AnalyticsData.GetInstance.CaptureOperationAnalytics("1", "cmd_connect_after_retry");
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("E @ StartCommandLineViewer : " + e.ToString());
            }
        }

        #region WRITE_OUTPUT
        /// <summary>
        /// Function to write the Output
        /// </summary>
        public void WriteOutputToConsole()
        {
            RPCFTLog.WriteLogFile("Writeoutput to console called = " + bRunWriteOutputThread);

            // The loop runs until bRunWriteOutputThread is cleared. Each semaphore release lets
            // exactly one pass run, so producers are expected to enqueue a response and then
            // release once per response.
            while (bRunWriteOutputThread)
            {
                try
                {
                    semaphore.WaitOne();

                    string strOutputText;
                    // If the queue is empty, for example after the wake-up release in
                    // UpdateCMDUIOnDisconnection, TryDequeue fails and strOutputText is null when
                    // it is passed to WriteOutput.
                    responseQue.TryDequeue(out strOutputText);

                    WriteOutput(strOutputText, Colors.Red);
                }
                catch (Exception e)
                {
                    // Exceptions are logged and the loop keeps running, so a single failed write
                    // does not stop later output.
                    RPCFTLog.WriteLogFile("E @ WriteOutputToConsole [" + e.ToString() + "]");
                }
            }
        }
        #endregion WRITE_OUTPUT
    }
}
