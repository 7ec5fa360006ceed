/*
 * Shows the application's modal dialogs and manages a per-user XML store of host credentials. The
 * three dialog helpers share one pattern: they pick a startup location from the parent's state,
 * dim and disable the parent while the dialog is modal, and restore it afterwards. The host store
 * lives in HostDescriptions.xml under App.dataPath, with one section per user under a RemotePC
 * root, and that section's name is derived from the Username value in RPCSettings.ini.
 * AddToHostDescriptionXML builds pipe-separated entries and passes them to
 * WriteHostDescriptionsXML, while ReadHostDescriptionsXML and CheckHostDescXML read the same
 * section back. The add, read and check methods serialise on _lockObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;

namespace ObriTo.Common
{
    /// <summary>
    /// Holds only static members, so every caller shares the AboutBox instance and the lock object.
    /// </summary>
    public class CommonUtilityFunctions
    {
        /// <summary>
        /// Returns the dialog's result, or false if showing the dialog throws, because the
        /// exception is swallowed. A cast of a null ShowDialog result also lands in that catch and
        /// yields false.
        /// </summary>
        public static bool ShowMsgBox(Window parent, string displayString, int displayType = 1, string header = "HelpDesk Confirmation")
        {
            var ret = false;
            try
            {
                // The default header text acts as a marker: when the caller leaves it unchanged,
                // the localized confirmation string replaces it. A caller that passes any other
                // header keeps its own text.
                if( header == "HelpDesk Confirmation")
                {
                    header = ObriTo.Properties.strings.Helpdesk_Confirm;
                }
                var msgBox = new RPCMessageBox(displayString, displayType, header);
                // With no parent, the box is centred on the screen and nothing needs to be dimmed
                // or restored.
                if (parent == null)
                {
                    msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else if (parent.WindowState == WindowState.Minimized)
                {
                    // A minimized owner has no on-screen area to centre on, so the box is centred
                    // on the screen but still owned by the parent. The parent is dimmed to 70%
                    // opacity and stops taking mouse input until the dialog closes.
                    msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    msgBox.Owner = parent;
                    parent.Opacity = 0.7;
                    parent.IsHitTestVisible = false;
                }
                else
                {
                    msgBox.Owner = parent;
                    msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    parent.Opacity = 0.7;
                    parent.IsHitTestVisible = false;
                }
                msgBox.ShowInTaskbar = false;
                // ShowDialog blocks until the box closes, so the restore below runs only after the
                // user has answered.
                ret = (bool)msgBox.ShowDialog();
                // Undoes the dimming and input blocking from above. The null check matches the
                // branch that skipped them.
                if (parent != null)
                {
                    parent.Opacity = 1.0;
                    parent.IsHitTestVisible = true;
                }
            }
            catch (Exception) { }
            return ret;
        }
        /// <summary>
        /// Behaves like ShowMsgBox with a fixed display type of 7 and an empty message, but has no
        /// try/catch, so any failure while showing the box propagates to the caller.
        /// </summary>
        public static bool UpgradeForMaxHostReached(Window parent)
        {
            var msgBox = new RPCMessageBox("", 7, ObriTo.Properties.strings.Helpdesk_Confirm);
            if (parent == null)
            {
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else if (parent.WindowState == WindowState.Minimized)
            {
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                msgBox.Owner = parent;
                parent.Opacity = 0.7;
                parent.IsHitTestVisible = false;
            }
            else
            {
                msgBox.Owner = parent;
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                parent.Opacity = 0.7;
                parent.IsHitTestVisible = false;
            }
            msgBox.ShowInTaskbar = false;
            var ret = (bool)msgBox.ShowDialog();
            if (parent != null)
            {
                parent.Opacity = 1.0;
                parent.IsHitTestVisible = true;
            }
            return ret;
        }
        /// <summary>
        /// Non-null only while the About dialog is open. AboutHelpDesk uses it to avoid opening a
        /// second copy.
        /// </summary>
        public static RPCMessageBox AboutBox = null;
        /// <summary>
        /// Shared by the HostDescriptions.xml readers and by AddToHostDescriptionXML, so that a
        /// read does not overlap a rewrite of the file.
        /// </summary>
        public static readonly object _lockObject = new object();
        /// <summary>
        /// The local result is never changed, so the method returns false on every path. Callers
        /// can't learn from it whether the box was shown.
        /// </summary>
        public static bool AboutHelpDesk(Window parent)
        {
            bool result = false;
            try
            {
                // Acts as a reopen guard: a call that arrives while the dialog is modal (for
                // example from a nested dispatcher loop) takes the else branch and only refocuses
                // the existing box.
                if (AboutBox == null)
                {
                    RPCSuiteLog.WriteLogFile("About HelpDesk is going to show");
                    AboutBox = new RPCMessageBox("", 6, ObriTo.Properties.strings.About_HDV);
                    if(parent == null)
                    {
                        AboutBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else if (parent.WindowState == WindowState.Minimized)
                    {
                        AboutBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        if (parent != null)
                        {
                            AboutBox.Owner = parent;
                            parent.Opacity = 0.7;
                            parent.IsHitTestVisible = false;
                        }
                    }
                    else
                    {
                        AboutBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        if (parent != null)
                        {
                            AboutBox.Owner = parent;
                            parent.Opacity = 0.7;
                            parent.IsHitTestVisible = false;
                            AboutBox.Focus();
                        }
                    }
                    AboutBox.ShowInTaskbar = false;
                    // Topmost keeps the About box above other windows, in addition to the owner
                    // relationship set above.
                    AboutBox.Topmost = true;
                    AboutBox.ShowDialog();
                    // Clearing the field after ShowDialog returns lets the next call create and
                    // show a fresh box.
                    AboutBox = null;
                    if (parent != null)
                    {
                        parent.Opacity = 1.0;
                        parent.IsHitTestVisible = true;
                    }
                }
                else
                {
                    // Only focuses the existing instance. No second dialog is created, and the
                    // parent's dimming is left as it is.
                    RPCSuiteLog.WriteLogFile("About HelpDesk is already displayed");
                    AboutBox.Focus();
                    AboutBox.BringIntoView();
                }
            }
            catch (Exception exp)
            {
                parent.Opacity = 1.0;
                RPCSuiteLog.WriteLogFile("Exception @ AboutHelpDesk [" + exp.ToString() + "]");
            }
            return result;
        }
        /// <summary>
        /// Reads the UpdateDate value from RPCSettings.ini, which must have the form
        /// "&lt;date&gt;_&lt;whole number of days&gt;". Returns true when the stored date plus that
        /// many days is today or earlier. The day count is returned through the out parameter,
        /// which stays empty when the value is missing or its date part does not parse.
        /// </summary>
        public static bool ReadDateFromIni(out string selectedPrevoiusDate)
        {
            bool ret = false;
            selectedPrevoiusDate = string.Empty;
            IniFile inifile = new IniFile("RPCSettings.ini");
            string dtVal = inifile.Read("UpdateDate", "DesktopIconClick");
            if (!string.IsNullOrEmpty(dtVal))
            {
                // Index 0 holds the date and index 1 the day offset. Both are required once the
                // value is non-empty.
                string[] strResults = dtVal.Split('_');
                DateTime selectedPastDate;
                if( DateTime.TryParse( strResults[0],out selectedPastDate))
                {
                    DateTime dt = selectedPastDate.AddDays(Convert.ToInt32(strResults[1]));
                    // Building yyyyMMdd as digits, with the month and day padded to two places,
                    // makes integer order match calendar order. For example, a target day with
                    // month 3 and day 7 becomes year followed by "0307", which compares correctly
                    // against a today value ending in "0310".
                    string selectedDate = dt.Year.ToString() + dt.Month.ToString("00") + dt.Day.ToString("00");
                    string todayDate = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00");
                    // Equal or less means the target day has arrived or passed. The time of day
                    // plays no part because only the date digits are compared.
                    if( Convert.ToInt32(selectedDate) == Convert.ToInt32(todayDate) || Convert.ToInt32(selectedDate) < Convert.ToInt32(todayDate) )
                    {
                        ret = true;
                    }
                    // Hands back the raw offset string, not the computed date, whether or not the
                    // target day has been reached.
                    selectedPrevoiusDate = strResults[1];
                }
            }
            return ret;
        }
        /// <summary>
        /// Fetches a small text document from the given URL and extracts the value of its
        /// versionNumber entry. Returns an empty string if no such entry exists or if any network
        /// or read error occurs; errors are logged but not rethrown.
        /// </summary>
        public static string GetRPCVersion(string url)
        {
            RPCSuiteLog.WriteLogFile("Version check start");
            string ret = string.Empty;
            try
            {
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                // The request is abandoned after 12000 ms (12 seconds), which lands in the catch
                // and yields an empty result.
                myHttpWebRequest.Timeout = 12000;

                HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();
                Stream myResponseStream = myHttpWebResponse.GetResponseStream();

                Encoding encode = Encoding.GetEncoding("utf-8");

                StreamReader readStream = new StreamReader(myResponseStream, encode);
                string responsestring = readStream.ReadToEnd();
                RPCSuiteLog.WriteLogFile("version from web: " + responsestring);
                // Treats the body as "{key=value,key=value,...}": surrounding whitespace and
                // braces are stripped and the rest is split on commas. For example,
                // "{build=x,versionNumber=abc}" gives the items "build=x" and "versionNumber=abc".
                var myResponseStringContents = responsestring.Trim().TrimStart('{').TrimEnd('}').Split(',');
                string versionNumber = string.Empty;
                // The first item containing "versionNumber=" wins and any later ones are ignored.
                foreach (var item in myResponseStringContents)
                {
                    if (item.IndexOf("versionNumber=") > -1)
                    {
                        versionNumber = item;
                        break;
                    }
                }
                ret = "";
                if(!string.IsNullOrEmpty(versionNumber.Trim()))
                {
                    // Takes the text after the last '=', so "versionNumber=abc" yields "abc". A
                    // value that itself contains '=' keeps only its final segment.
                    var index = versionNumber.LastIndexOf("=");
                    if (index > -1)
                    {
                        ret = versionNumber.Substring( index+1);
                    }
                }
                myHttpWebResponse.Close();
                readStream.Close();
            }
            catch( Exception exp)
            {
                RPCSuiteLog.WriteLogFile("Exception in - GetRPCVersion --- " + exp.Message );
            }
            return ret;
        }
        /// <summary>
        /// Collects "name|..." entries from the current user's section, with the entry for HostDes
        /// carrying the new password. Those entries are handed to WriteHostDescriptionsXML in
        /// "modifyUser" mode, which uses only the entry whose name matches HostDes and replaces
        /// that host's element. Passwords are stored as Base64 of their UTF-8 bytes.
        /// </summary>
        public static void AddToHostDescriptionXML(string HostDes, string Password)
        {
            string modifyValue = string.Empty;
            modifyValue = HostDes;
            // The whole read-modify-write runs under the shared lock. WriteHostDescriptionsXML
            // itself takes no lock, so here it is protected only because it is called inside this
            // block.
            lock (_lockObject)
            {
                IniFile inifile = new IniFile("RPCSettings.ini");
                List<string> hostList = new List<string>();

                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        xmlDoc.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList xmlNodeList = xmlDoc.SelectNodes("/RemotePC");
                        var xNode = xmlNodeList[0];
                        var uname = inifile.Read("Username", "DesktopIconClick");
                        var AreaToWork = Convert.ToBase64String(Encoding.UTF8.GetBytes(uname));
                        // The section name is the username as UTF-8 bytes in Base64, made
                        // XML-safe. For example, "ab" becomes "YWI=", and the '=' is escaped so
                        // the name becomes "YWI_x003D_". The same derivation must be used by every
                        // reader and writer, or they look at different sections.
                        AreaToWork = XmlConvert.EncodeName(AreaToWork);
                        var chNode = xNode.SelectSingleNode(AreaToWork);
                        bool isSet = false;
                        if (chNode != null && chNode.HasChildNodes)
                        {
                            foreach (XmlNode item in chNode.ChildNodes)
                            {
                                // Skips elements with fewer than two attributes, which includes
                                // the empty NoHosts marker.
                                if (item.Attributes.Count >= 2)
                                {
                                    string keyValue=string.Empty;
                                    // The host match here trims both sides but is case-sensitive.
                                    // The writer later matches case-insensitively.
                                    if (HostDes.Trim() == item.Attributes.GetNamedItem("Hostname").Value.Trim())
                                    {
                                        keyValue = HostDes.Trim();
                                        // With no new password, the rebuilt entry omits the key
                                        // segment. It then has three parts if Windows credentials
                                        // exist, or just the name otherwise. A name-only entry
                                        // makes the writer remove the host's element without
                                        // adding a new one.
                                        if (!string.IsNullOrEmpty(Password))
                                        {
                                            var pass = Convert.ToBase64String(Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                                            keyValue += "|" + pass;
                                        }
                                        // Existing Windows user and password attributes are
                                        // carried over unchanged. This yields
                                        // "name|pass|winuser|winpass" (four parts) or
                                        // "name|winuser|winpass" (three parts), and those counts
                                        // pick the attribute layout in WriteHostDescriptionsXML.
                                        var winUser = item.Attributes.GetNamedItem("Hostwinuser");
                                        if (winUser != null)
                                        {
                                            keyValue += "|" + winUser.Value + "|" + item.Attributes.GetNamedItem("Hostwinpass")?.Value;
                                        }
                                        isSet = true;
                                    }
                                    else if (!string.IsNullOrEmpty(item.Attributes.GetNamedItem("Hostkey")?.Value.Trim()))
                                    {
                                        // Other hosts are listed with their stored Hostkey, which
                                        // is already Base64 and is not encoded again.
                                        keyValue = item.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + item.Attributes.GetNamedItem("Hostkey").Value.Trim(); 
                                    }
                                    if (!string.IsNullOrEmpty(keyValue))
                                    {
                                        hostList.Add(keyValue);
                                    }
                                }
                            }
                        }
                        // A host not yet in the section is added only when a password is supplied.
                        // An unknown host with an empty password produces no entry at all.
                        if (!isSet && !string.IsNullOrEmpty(Password))
                        {
                            var pass = Convert.ToBase64String(Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                            hostList.Add(HostDes.Trim() + "|" + pass);
                        }
                    }
                    else if(!string.IsNullOrEmpty(Password))
                    {
                        // When the file does not exist yet, the single new entry is built
                        // directly. WriteHostDescriptionsXML then creates the file and the user
                        // section.
                        var pass = Convert.ToBase64String(Encoding.UTF8.GetBytes(Password), Base64FormattingOptions.None);
                        hostList.Add(HostDes.Trim() + "|" + pass);
                    }
                  
                }
                catch (Exception) { }

                try
                {
                    // The failure of either step is swallowed, so the caller gets no signal that
                    // nothing was saved.
                    WriteHostDescriptionsXML(hostList, "modifyUser", modifyValue);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Deletes the file and rewrites it from scratch with one HostDesc per entry, using only
        /// the Hostname and Hostkey attributes. Each entry must contain at least one '|', or
        /// indexing the second part throws and the write is abandoned in the catch.
        /// </summary>
        public static void WriteHostDescriptionsXMLold(List<string> hDList)
        {
            string filepath = App.dataPath + "\\HostDescriptions.xml";

            IniFile inifile = new IniFile("RPCSettings.ini");
            string storedusername = inifile.Read("Username", "DesktopIconClick");

            var uname = Convert.ToBase64String(Encoding.UTF8.GetBytes(storedusername));
            uname = XmlConvert.EncodeName(uname);
            try
            {
                if (File.Exists(filepath))
                {
                    File.Delete(filepath);
                }
            }
            catch (Exception) { }
            try
            {
                XmlTextWriter writer = new XmlTextWriter(filepath, System.Text.Encoding.UTF8);
                writer.Formatting = Formatting.Indented;
                writer.WriteStartDocument();
                writer.WriteStartElement("RemotePC");
                   writer.WriteStartElement(uname);
                // Every host is written under the current user's section only, so sections for
                // other users are lost when the file is rewritten.
                foreach (string val in hDList)
                {
                    string[] strarrResult = val.Split('|');

                    writer.WriteStartElement("HostDesc");
                    writer.WriteAttributeString("Hostname", strarrResult[0]);
                    writer.WriteAttributeString("Hostkey", strarrResult[1]);


                    writer.WriteEndElement();
                }
                // An empty list still writes an empty NoHosts element, so the user section is
                // never left without children.
                if (hDList.Count == 0)
                {
                    writer.WriteStartElement("NoHosts");
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();

                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// In "modifyUser" mode, takes the entry from hDList whose name matches hostDesc, removes
        /// the existing HostDesc with that Hostname, and appends a new one with IsEnabled="1". In
        /// "deleteUser" mode, removes the whole section of the current user. The number of '|'
        /// parts in the chosen entry decides which attributes are written.
        /// </summary>
        public static void WriteHostDescriptionsXML(List<string> hDList, string modifyValue, string hostDesc)
        {
            string filepath = App.dataPath + "HostDescriptions.xml";

            IniFile inifile = new IniFile("RPCSettings.ini");
            string storedusername = inifile.Read("Username", "DesktopIconClick");
            var uname = Convert.ToBase64String(Encoding.UTF8.GetBytes(storedusername));
            uname = XmlConvert.EncodeName(uname);

            string[] strarrResult=null;
            int dataCount=0;

            // If no list entry matches, strarrResult stays as just the name, so dataCount is 1 and
            // no switch case adds an element. The old element is still removed.
            if (modifyValue == "modifyUser")
            {
                strarrResult = new string[] { hostDesc };
                foreach (string val in hDList)
                {
                    string[] parts = val.Split('|');
                    // Compares names case-insensitively after lowercasing both sides, but does not
                    // trim them.
                    if (!string.IsNullOrEmpty(hostDesc) && parts[0].ToLower() == hostDesc.ToLower())
                    {
                        strarrResult = parts;
                        break;
                    }
                }
                // For example, "host|a2V5" gives 2, "host|u|p" gives 3 and "host|a2V5|u|p" gives
                // 4.
                dataCount = strarrResult.Length;
            }
            XmlDocument xDoc = new XmlDocument();
            try
            {
                // Ensures the file exists, with a RemotePC root and an empty section for this
                // user, before it is reloaded below through XDocument.
                if (File.Exists(filepath))
                {
                    xDoc.Load(filepath);
                }
                else
                {
                    XmlElement elm = xDoc.CreateElement(String.Empty, "RemotePC", String.Empty);
                    xDoc.AppendChild(elm);
                    XmlElement subelm = xDoc.CreateElement(String.Empty, uname, String.Empty);
                    elm.AppendChild(subelm);
                    xDoc.Save(filepath);
                }
                    

            }
            catch (Exception exp)
            {
                RPCSuiteLog.WriteLogFile("Exception @ writehostdesc: " + exp.ToString());
            }

            try
            {
                XmlNode root = xDoc.DocumentElement;

                if (xDoc.SelectNodes(root.Name.ToString()) != null)
                {
                    // The file is loaded again as an XDocument, and all later edits and saves go
                    // through this copy rather than through xDoc.
                    XDocument doc = XDocument.Load(filepath);
                    var result = doc.Descendants("RemotePC").Descendants(uname).FirstOrDefault();
                    if (result != null)
                    {
                        // Deletion removes the user's section with every host in it and returns at
                        // once. No entry data is needed.
                        if (modifyValue == "deleteUser")
                        {
                            result.Remove();
                            doc.Save(filepath);
                            return;
                        }
                        // This Hostname match is exact and case-sensitive, and only the first
                        // matching element is removed and saved.
                        var val = from m in doc.Descendants("RemotePC").Descendants(uname).Descendants("HostDesc")
                                  where (string)m.Attribute("Hostname") == strarrResult[0]
                                  select m;
                        var candidate = val.FirstOrDefault();
                        if (candidate != null)
                        {
                            candidate.Remove();
                            doc.Save(filepath);
                        }
                    }
                    
                    // Existing section: the new HostDesc is appended to it. If the section is
                    // missing from an existing file, the else branch creates it under the first
                    // RemotePC element.
                    if (result != null)
                    {
                        try
                        {
                            // Attribute layouts by part count: 4 gives Hostname, Hostkey,
                            // Hostwinuser and Hostwinpass; 3 gives Hostname, Hostwinuser and
                            // Hostwinpass; 2 gives Hostname and Hostkey. Every layout adds
                            // IsEnabled="1". Any other count writes nothing.
                            switch (dataCount)
                            {
                                case 4:
                                    doc.Descendants("RemotePC").Descendants(uname).FirstOrDefault().Add(new XElement("HostDesc",
                                    new XAttribute("Hostname", strarrResult[0]),
                                    new XAttribute("Hostkey", strarrResult[1]),
                                    new XAttribute("Hostwinuser", strarrResult[2]),
                                    new XAttribute("Hostwinpass", strarrResult[3]),
                                    new XAttribute("IsEnabled", "1")
                                    ));
                                    doc.Save(filepath);
                                    break;
                                // A three-part entry has no key, so its second and third parts are
                                // the Windows user and password.
                                case 3:
                                    doc.Descendants("RemotePC").Descendants(uname).FirstOrDefault().Add(new XElement("HostDesc",
                                        new XAttribute("Hostname", strarrResult[0]),
                                        new XAttribute("Hostwinuser", strarrResult[1]),
                                        new XAttribute("Hostwinpass", strarrResult[2]),
                                        new XAttribute("IsEnabled", "1")
                                        ));
                                    doc.Save(filepath);
                                    break;
                                case 2:
                                    doc.Descendants("RemotePC").Descendants(uname).FirstOrDefault().Add(new XElement("HostDesc", new XAttribute("Hostname", strarrResult[0]), new XAttribute("Hostkey", strarrResult[1]), new XAttribute("IsEnabled", "1")));
                                    doc.Save(filepath);
                                    break;
                            }
                        }
                        catch (Exception exp)
                        {
                           RPCSuiteLog.WriteLogFile("Inner exception @ WriteHost if:" + exp.ToString());
                        }

                    }
                    else
                    {
                        try
                        {
                            // Same layouts as above, except that the host element is wrapped in a
                            // new section element named after the encoded username.
                            switch (dataCount)
                            {
                                case 4:
                                    result = doc.Descendants("RemotePC").FirstOrDefault();
                                    result.Add(new XElement(uname,
                                            new XElement("HostDesc",
                                                new XAttribute("Hostname", strarrResult[0]),
                                                new XAttribute("Hostkey", strarrResult[1]),
                                                 new XAttribute("Hostwinuser", strarrResult[2]),
                                                 new XAttribute("Hostwinpass", strarrResult[3]),
                                                 new XAttribute("IsEnabled", "1")
                                                )));
                                    doc.Save(filepath);
                                    break;
                                case 3:
                                        result = doc.Descendants("RemotePC").FirstOrDefault();
                                        result.Add(new XElement(uname,
                                            new XElement("HostDesc",
                                                new XAttribute("Hostname", strarrResult[0]),
                                                 new XAttribute("Hostwinuser", strarrResult[1]),
                                                 new XAttribute("Hostwinpass", strarrResult[2]),
                                                 new XAttribute("IsEnabled", "1")
                                                )));
                                    doc.Save(filepath);
                                    break;
                                case 2:
                                        result = doc.Descendants("RemotePC").FirstOrDefault();
                                        result.Add(new XElement(uname,
                                            new XElement("HostDesc",
                                                new XAttribute("Hostname", strarrResult[0]),
                                                new XAttribute("Hostkey", strarrResult[1]),
                                                new XAttribute("IsEnabled", "1")
                                                )));
                                    doc.Save(filepath);
                                    break;
                            }
                        }
                        catch (Exception exp)
                        {
                            RPCSuiteLog.WriteLogFile("Inner exception @ WriteHost else:" + exp.ToString());
                        }
                    }
                }
            }
            catch (Exception) { }
                    }
        /// <summary>
        /// Returns a map from host name to the decoded Hostkey (the UTF-8 text behind the Base64)
        /// for the current user's section. Hosts without a Hostkey, such as those with only Windows
        /// credentials, are left out.
        /// </summary>
        public static void ReadHostDescriptionsXML(out Dictionary<string, string> HostDic)
        {
            lock (_lockObject)
            {
                // The dictionary is assigned before the try block, so if an error occurs the
                // caller still receives whatever was added up to that point. Examples are a
                // duplicate host name, which makes Add throw, or a Hostkey that is not valid
                // Base64.
                HostDic = new Dictionary<string, string>();
                IniFile inifile = new IniFile("RPCSettings.ini");
                string storedusername = inifile.Read("Username", "DesktopIconClick");
                var uname = Convert.ToBase64String(Encoding.UTF8.GetBytes(storedusername));
                uname = XmlConvert.EncodeName(uname);
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        xmlDoc.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList xmlNodeList = xmlDoc.SelectNodes("/RemotePC");
                        var hostname = string.Empty;
                        var hostkey = string.Empty;
                        var chNode = xmlNodeList[0].SelectSingleNode(uname);
                        if (chNode != null && chNode.HasChildNodes)
                        {
                            foreach (XmlNode item in chNode.ChildNodes)
                            {
                                // Requires at least Hostname plus one more attribute. A name-only
                                // element or the NoHosts marker is skipped.
                                if (item.Attributes.Count >= 2)
                                {
                    
                                    hostname = item.Attributes.GetNamedItem("Hostname").Value.Trim();
                                    hostkey = item.Attributes.GetNamedItem("Hostkey")?.Value.Trim();
                                    if (!string.IsNullOrEmpty(hostkey))
                                    {
                                        // Reverses the encoding used when writing: Base64 to
                                        // bytes, then UTF-8 to text.
                                        var deCode = Convert.FromBase64String(hostkey);
                                        HostDic.Add(hostname, Encoding.UTF8.GetString(deCode));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Returns true if the current user's section has a host with stored credentials. With a
        /// host name given, only a host with that exact, trimmed name is checked; with an empty
        /// name, any host counts. Errors are logged, and whatever result was reached before the
        /// error is returned.
        /// </summary>
        public static bool CheckHostDescXML(string HostDes = "")
        {
            bool isAvailable = false;
            lock (_lockObject)
            {
                IniFile inifile = new IniFile("RPCSettings.ini");
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        xmlDoc.Load(App.dataPath + "HostDescriptions.xml");
                        XmlNodeList xmlNodeList = xmlDoc.SelectNodes("/RemotePC");
                        var xNode = xmlNodeList[0];
                        var storedusername = inifile.Read("Username", "DesktopIconClick");
                        var AreaToWork = Convert.ToBase64String(Encoding.UTF8.GetBytes(storedusername));
                        AreaToWork = XmlConvert.EncodeName(AreaToWork);
                        var chNode = xNode.SelectSingleNode(AreaToWork);
                        if (chNode != null && chNode.HasChildNodes)
                        {
                            foreach (XmlNode item in chNode.ChildNodes)
                            {
                                if (item.Attributes.Count >= 2)
                                {
                                    if (!string.IsNullOrEmpty(HostDes))
                                    {
                                        if (HostDes.Trim() == item.Attributes.GetNamedItem("Hostname").Value.Trim())
                                        {
                                            // The attribute count tells the layouts apart. Exactly
                                            // three attributes is the Hostname, Hostkey and
                                            // IsEnabled layout, so a non-empty key counts as
                                            // available. More than three attributes is a layout
                                            // with Windows credentials, where a non-empty user or
                                            // password counts.
                                            if (item.Attributes.Count == 3 && !(string.IsNullOrEmpty(item.Attributes.GetNamedItem("Hostkey").Value.Trim())))
                                            {
                                                isAvailable = true;
                                            }
                                            else if (item.Attributes.Count > 3 && (!(string.IsNullOrEmpty(item.Attributes.GetNamedItem("Hostwinuser").Value.Trim())) || !(string.IsNullOrEmpty(item.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))))
                                            {
                                                isAvailable = true;
                                            }
                                        }
                                    }
                                    else if (string.IsNullOrEmpty(HostDes))
                                    {
                                        // Same test as above, applied to every host; the flag
                                        // stays true once any host passes.
                                        if (item.Attributes.Count == 3 && !(string.IsNullOrEmpty(item.Attributes.GetNamedItem("Hostkey").Value.Trim())))
                                        {
                                            isAvailable = true;
                                        }
                                        else if (item.Attributes.Count > 3 && (!(string.IsNullOrEmpty(item.Attributes.GetNamedItem("Hostwinuser").Value.Trim())) || !(string.IsNullOrEmpty(item.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))))
                                        {
                                            isAvailable = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exp) 
                {
                    RPCSuiteLog.WriteLogFile("Exception while cheking for host: " + exp.ToString());        
                }
            }
            
            return isAvailable;
        }
    }
}
