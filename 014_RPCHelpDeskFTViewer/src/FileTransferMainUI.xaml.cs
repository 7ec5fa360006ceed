/*
 * Keeps the current viewer's saved host entries in two XML files in the application data folder:
 * HostDescriptions.xml holds host keys and Windows credentials, and a remember-key file holds
 * remember keys. Each file has a root element named ProductInfo.Name. Under it sits one element
 * whose name is built from the viewer's email, and that element holds HostDesc elements with
 * attributes. The Add methods take the shared static lock and read the existing entries into
 * pipe-delimited strings such as "host|key". They then pass the list and the target host to a
 * Write method, which finds that host's string, removes the host's old HostDesc and appends a new
 * one. Secrets pass through RPCRegitryAPIs.AesHostKeyEncrypt before joining, and passwords with
 * unusual characters are Base64-encoded first.
 */
#region Using Directives

using GongSolutions.Wpf.DragDrop;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
//using MessageBox = ObbeZa.JALVERAMessageBox;
using ComboBox = System.Windows.Controls.ComboBox;
using System.Windows.Controls.Primitives;
//using ObbeZa.ViewModels;
//using JALVERAIdleTimeNotification;

#endregion

namespace ObbeZa
{
    public partial class FileTransferMainUI : Window, IDragSource, INotifyPropertyChanged, IDropTarget
    {
        #region Member variables

        /// <summary>
        /// Static, so every instance of this window shares it. AddToHostDescriptionXML,
        /// AddToHostDescriptionRMXML and ReadHostDescRMXML take it around their file access. The
        /// Write methods don't take it themselves; they run under it only when called from the Add
        /// methods.
        /// </summary>
        public static readonly object _lockXMLObject = new object();
        /// <summary>
        /// Stores or updates one host's entry under the viewer's element in HostDescriptions.xml.
        /// The existing entries are rebuilt as pipe-delimited strings, with this host's string
        /// replacing its old one or appended. WriteHostDescriptionsXML then writes only the string
        /// for this host. A non-empty Password wins over Windows credentials; when both are empty,
        /// an entry with empty key fields is stored.
        /// </summary>
        public void AddToHostDescriptionXML(string HostDes, string Password, string WinUser, string WinPass)
        {
            try
            {
                // For the remote desktop product type, the caller's description is replaced by
                // App.hostMacID, so entries are keyed by that value.
                if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                {
                    HostDes = App.hostMacID;
                }

                // Taken after the substitution above; the writer uses it to pick this host's
                // string out of HDList.
                string HostDesClone = HostDes;
                lock (_lockXMLObject)
                {
                    IniFile ini = new IniFile("JALVERASettings.ini");
                    List<string> HDList = new List<string>();
                    // Repeats only through the continue below, after a file that failed to load
                    // has been deleted; the next pass then takes the no-file branch. Every other
                    // path leaves through break or return.
                    while (true)
                    {
                        try
                        {
                            XmlDocument doc = new XmlDocument();
                            // With an existing file, its entries are carried over and merged with
                            // the new one; without one, only the new entry is built.
                            if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                            {
                                XmlNodeList elemFirst = null;
                                try
                                {
                                    doc.Load(App.dataPath + "HostDescriptions.xml");
                                    elemFirst = doc.SelectNodes("/" + ProductInfo.Name);
                                }
                                catch (Exception ex)
                                {
                                    // An unparsable file is deleted and the loop retried, so the
                                    // host is saved into a fresh file. If the delete also fails,
                                    // the method returns without writing anything.
                                    RPCFTLog.WriteLogFile("E @ AddHostDescriptions @ C : " + ex.ToString());
                                    try
                                    {
                                        File.Delete(App.dataPath + "HostDescriptions.xml");
                                        continue;
                                    }
                                    catch (Exception ex1)
                                    {
                                        RPCFTLog.WriteLogFile("E @ AddHostDescriptions File Delete : " + ex1.ToString());
                                        return;
                                    }
                                }
                                if (elemFirst == null)
                                {
                                    RPCFTLog.WriteLogFile("AddHostDescriptions File is Empty");
                                    return;
                                }
                                string hostname = string.Empty;
                                string hostkey = string.Empty;
                                string winUser = string.Empty;
                                string winPass = string.Empty;
                                // The indexer yields null when the root isn't named
                                // ProductInfo.Name. The next SelectSingleNode then throws, the
                                // outer catch breaks the loop, and HDList is still empty when it
                                // is written.
                                XmlNode xFirstNode = elemFirst[0];
                                string email = App.ViewerEmailAddress;
                                // The email becomes an element name in two steps. Its UTF-8 bytes
                                // go to Base64, and XmlConvert.EncodeName then escapes characters
                                // not allowed in XML names, such as '/', which becomes "_x002F_".
                                // Every method builds the name this way, so all of them find the
                                // same element.
                                var encodedTextEmail = Convert.ToBase64String(Encoding.UTF8.GetBytes(email));
                                string encoded = XmlConvert.EncodeName(encodedTextEmail);
                                XmlNode elemEmail = xFirstNode.SelectSingleNode(encoded);
                                bool alreadyExists = false;
                                if (elemEmail != null && elemEmail.HasChildNodes)
                                {
                                    foreach (XmlNode xEmail in elemEmail.ChildNodes)
                                    {
                                        // Children with fewer than two attributes are skipped.
                                        if (xEmail.Attributes.Count >= 2)
                                        {
                                            string newhdstring = string.Empty;
                                            // The Hostname match is exact after trimming both
                                            // sides, so it is case-sensitive.
                                            if (HostDes.Trim() == xEmail.Attributes.GetNamedItem("Hostname").Value.Trim())
                                            {
                                                // A new password replaces the stored key. The host's
                                                // stored Hostwinuser and Hostwinpass values, already
                                                // encrypted, are copied over unchanged to give
                                                // "host|key|user|pass". If Hostwinpass is missing,
                                                // the ?. makes the last field empty.
                                                if (!string.IsNullOrEmpty(Password))
                                                {
                                                    string encryptedHostkey = RPCRegitryAPIs.AesHostKeyEncrypt(ConvertToBase64ForPK(Password));
                                                    newhdstring = HostDes.Trim() + "|" + encryptedHostkey;
                                                    if (xEmail.Attributes.GetNamedItem("Hostwinuser") != null)
                                                    {
                                                        newhdstring += "|" + xEmail.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" + xEmail.Attributes.GetNamedItem("Hostwinpass")?.Value.Trim();
                                                    }
                                                }
                                                else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                                                {
                                                    // The doubled pipe keeps an empty second field,
                                                    // giving four fields. The writer then stores an
                                                    // empty Hostkey alongside the credentials, e.g.
                                                    // "pc1||U|P".
                                                    string encryptWinUserName = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                                                    string encryptWinPassword = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);
                                                    newhdstring = HostDes.Trim() + "||" + encryptWinUserName + "|" + encryptWinPassword;
                                                }
                                                else
                                                {
                                                    // Gives "host|", which has two fields and an empty
                                                    // key. Any Windows credentials stored for this host
                                                    // are not carried into the new element.
                                                    string encryptedHostkey = string.Empty;
                                                    newhdstring = HostDes.Trim() + "|" + encryptedHostkey;
                                                }
                                                alreadyExists = true;
                                            }
                                            else if (xEmail.Attributes.Count == 3 && !string.IsNullOrEmpty(xEmail.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                            {
                                                newhdstring = xEmail.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + xEmail.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                            }
                                            else if (xEmail.Attributes.Count > 3)
                                            {
                                                if (!string.IsNullOrEmpty(xEmail.Attributes.GetNamedItem("Hostwinuser").Value.Trim()) || !string.IsNullOrEmpty(xEmail.Attributes.GetNamedItem("Hostwinpass").Value.Trim()))
                                                {
                                                    newhdstring = xEmail.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + xEmail.Attributes.GetNamedItem("Hostwinuser").Value.Trim() + "|" + xEmail.Attributes.GetNamedItem("Hostwinpass").Value.Trim();
                                                }
                                            }

                                            if (!string.IsNullOrEmpty(newhdstring))
                                            {
                                                HDList.Add(newhdstring);
                                            }
                                        }
                                    }
                                }
                                // A host not found above gets the same three cases, with two
                                // differences. The credentials form has three fields,
                                // "host|user|pass", so the writer stores no Hostkey. The empty
                                // form is "host||", so the writer stores empty Hostwinuser and
                                // Hostwinpass.
                                if (!alreadyExists)
                                {
                                    if (!string.IsNullOrEmpty(Password))
                                    {
                                        string encryptedHostkey = RPCRegitryAPIs.AesHostKeyEncrypt(ConvertToBase64ForPK(Password));
                                        HDList.Add(HostDes.Trim() + "|" + encryptedHostkey);
                                    }
                                    else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                                    {
                                        string encryptWinUserName = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                                        string encryptWinPassword = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);
                                        HDList.Add(HostDes.Trim() + "|" + encryptWinUserName + "|" + encryptWinPassword);
                                    }
                                    else
                                    {
                                        string encryptedHostkey = string.Empty;
                                        string encryptWinPassword = string.Empty;
                                        HDList.Add(HostDes.Trim() + "|" + encryptedHostkey + "|" + encryptWinPassword);
                                    }
                                }
                            }
                            else
                            {
                                // With no file yet, only the new entry is built, using the same
                                // three forms as for a new host above.
                                if (!string.IsNullOrEmpty(Password))
                                {
                                    string encryptedHostkey = RPCRegitryAPIs.AesHostKeyEncrypt(ConvertToBase64ForPK(Password));
                                    HDList.Add(HostDes.Trim() + "|" + encryptedHostkey);
                                }
                                else if (!string.IsNullOrEmpty(WinUser) && !string.IsNullOrEmpty(WinPass))
                                {
                                    string encryptWinUserName = RPCRegitryAPIs.AesHostKeyEncrypt(WinUser);
                                    string encryptWinPassword = RPCRegitryAPIs.AesHostKeyEncrypt(WinPass);
                                    HDList.Add(HostDes.Trim() + "|" + encryptWinUserName + "|" + encryptWinPassword);
                                }
                                else
                                {
                                    string encryptedHostkey = string.Empty;
                                    string encryptWinPassword = string.Empty;
                                    HDList.Add(HostDes.Trim() + "|" + encryptedHostkey + "|" + encryptWinPassword);
                                }
                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            // Any other failure ends the loop; whatever HDList holds at that point
                            // is still written below.
                            Trace.TraceInformation("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at AddToHostDescriptionXML 1:  " + ex.Message.ToString() + " ]");
                            break;
                        }
                    }

                    try
                    {
                        // Runs even when HDList is empty. "modifyUser" tells the writer to look up
                        // HostDesClone's string and replace that host's element.
                        WriteHostDescriptionsXML(HDList, "modifyUser", HostDesClone);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceInformation("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at AddToHostDescriptionXML 2:  " + ex.Message.ToString() + " ]");
                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ AddToHDXL [" + ex.ToString() + "]");
            }

        }

        /// <summary>
        /// Fills HostDic with Hostname → RememberKey for the current viewer. It reads
        /// CmdHostDescRM.xml under the command-line module and HostDescRM.xml otherwise. A missing
        /// file leaves the dictionary empty. An error ends the read with only the entries added so
        /// far; this includes a repeated Hostname, which Dictionary.Add rejects, and a child
        /// without a RememberKey attribute.
        /// </summary>
        public void ReadHostDescRMXML(out Dictionary<string, string> HostDic)
        {
            lock (_lockXMLObject)
            {
                HostDic = new Dictionary<string, string>();
                IniFile ini = new IniFile("JALVERASettings.ini");
                string email = App.ViewerEmailAddress;
                var encodedTextEmail = Convert.ToBase64String(Encoding.UTF8.GetBytes(email));
                string encoded = XmlConvert.EncodeName(encodedTextEmail);
                string rmdescFile;
                if (App.ViewerModule == ModuleType.CommandLine)
                {
                    rmdescFile = "CmdHostDescRM.xml";
                }
                else
                {
                    rmdescFile = "HostDescRM.xml";
                }

                try
                {
                    XmlDocument doc = new XmlDocument();
                    if (File.Exists(App.dataPath + rmdescFile))
                    {
                        doc.Load(App.dataPath + rmdescFile);
                        XmlNodeList elemFirst = doc.SelectNodes("/" + ProductInfo.Name);
                        string hostname = string.Empty;
                        string remeberkey = string.Empty;
                        XmlNode xFirstNode = elemFirst[0];
                        XmlNode elemEmail = xFirstNode.SelectSingleNode(encoded);

                        if (elemEmail != null && elemEmail.HasChildNodes)
                        {
                            foreach (XmlNode xEmail in elemEmail.ChildNodes)
                            {
                                // This skips attribute-less placeholders such as the NoHosts
                                // element written by the one-argument WriteHostDescriptionsRMXML.
                                if (xEmail.Attributes.Count >= 2)
                                {
                                    hostname = xEmail.Attributes.GetNamedItem("Hostname").Value.Trim();
                                    remeberkey = xEmail.Attributes.GetNamedItem("RememberKey").Value.Trim();
                                    HostDic.Add(hostname, remeberkey);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at ReadHostDescriptionsXML:  " + ex.Message.ToString() + " ]");
                }
            }
        }

        /// <summary>
        /// Applies one string from hDList to HostDescriptions.xml, or removes the viewer's whole
        /// element when modifyValue is "deleteUser". The string's field count picks the attributes.
        /// Four fields give Hostname, Hostkey, Hostwinuser and Hostwinpass; three give Hostname,
        /// Hostwinuser and Hostwinpass; two give Hostname and Hostkey. Each new element also gets
        /// IsEnabled="1", and any other count adds nothing.
        /// </summary>
        public void WriteHostDescriptionsXML(List<string> hDList, string modifyValue, string hostDesc)
        {
            string path = App.dataPath + "HostDescriptions.xml";
            IniFile ini = new IniFile("JALVERASettings.ini");
            string email = App.ViewerEmailAddress;
            var encodedTextEmail = Convert.ToBase64String(Encoding.UTF8.GetBytes(email));
            string encoded = XmlConvert.EncodeName(encodedTextEmail);
            string[] temp = null;
            string ip = string.Empty;
            string port = string.Empty;
            // Searches only for "modifyUser". The walk stops at the first string whose first field
            // equals hostDesc, ignoring case. With no match, temp keeps the last string in the
            // list. For other modifyValue values, temp stays null and length is 0.
            if (modifyValue == "modifyUser")
            {
                foreach (string userstring in hDList)
                {
                    temp = userstring.Split('|');
                    if (!string.IsNullOrEmpty(hostDesc))
                    {
                        if (temp[0].ToLower() == hostDesc.ToLower())
                        {
                            break;
                        }
                    }
                }
            }

            int length = temp != null ? temp.Length : 0;
            XmlDocument doc = new XmlDocument();

            try
            {
                // A missing file is created with the root and an empty viewer element, giving the
                // XDocument.Load below something to read. Load failures are only logged.
                if (File.Exists(path))
                {
                    doc.Load(path);
                }
                else
                {
                    XmlNode rootNodeFirst = doc.DocumentElement;
                    XmlElement firstElem = doc.CreateElement(string.Empty, ProductInfo.Name, string.Empty);
                    doc.AppendChild(firstElem);
                    XmlElement secondEmailElem = doc.CreateElement(string.Empty, encoded, string.Empty);
                    firstElem.AppendChild(secondEmailElem);
                    doc.Save(path);
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("Exception @ writehostdesc: " + ex.ToString());
            }

            try
            {
                XmlNode rootNodeFirst = doc.DocumentElement;
                // If the load above failed, DocumentElement is null and reading its Name throws.
                // The outer catch logs that, and nothing is written.
                if (doc.SelectNodes(rootNodeFirst.Name.ToString()) != null)
                {
                    // The file is re-read as an XDocument for editing; the XmlDocument above only
                    // shows that a root element exists.
                    XDocument xDoc = XDocument.Load(path);

                    // The viewer's own element, or null when this viewer has none yet.
                    var results = xDoc.Descendants(ProductInfo.Name).Descendants(encoded).FirstOrDefault();

                    if (results != null)
                    {
                        if (modifyValue == "deleteUser")
                        {
                            // "deleteUser" drops the viewer's element with all of its hosts,
                            // saves, and returns without adding anything.
                            results.Remove();
                            xDoc.Save(path);
                            return;
                        }

                        // The first HostDesc whose Hostname equals temp[0] exactly is removed and
                        // saved before the replacement is appended, so an update doesn't leave two
                        // elements for the host.
                        var selected = xDoc.Descendants(ProductInfo.Name).Descendants(encoded).Descendants("HostDesc").
                      Where(m => (string)m.Attribute("Hostname") == temp[0]).FirstOrDefault();


                        if (selected != null)
                        {
                            selected.Remove();
                            xDoc.Save(path);
                        }

                    }

                    if (results != null)
                    {
                        try
                        {
                            switch (length)
                            {
                                // Four fields come from the existing-host paths, e.g. "pc1|K|U|P"
                                // or "pc1||U|P"; the second gives Hostkey="".
                                case 4:
                                    xDoc.Descendants(ProductInfo.Name).Descendants(encoded).FirstOrDefault().
                                        Add(new XElement("HostDesc",
                                        new XAttribute("Hostname", temp[0]),
                                        new XAttribute("Hostkey", temp[1]),
                                        new XAttribute("Hostwinuser", temp[2]),
                                        new XAttribute("Hostwinpass", temp[3]),
                                        new XAttribute("IsEnabled", "1")));
                                    xDoc.Save(path);
                                    break;
                                // Three fields are read as host, user, pass. For example,
                                // "pc1|U|P" gives Hostname="pc1", Hostwinuser="U",
                                // Hostwinpass="P", IsEnabled="1", with no Hostkey attribute.
                                case 3:
                                    xDoc.Descendants(ProductInfo.Name).Descendants(encoded).FirstOrDefault().
                                        Add(new XElement("HostDesc",
                                        new XAttribute("Hostname", temp[0]),
                                        new XAttribute("Hostwinuser", temp[1]),
                                        new XAttribute("Hostwinpass", temp[2]),
                                        new XAttribute("IsEnabled", "1")));
                                    xDoc.Save(path);
                                    break;
                                // Two fields give Hostname and Hostkey only; "pc1|" stores an
                                // empty Hostkey.
                                case 2:
                                    xDoc.Descendants(ProductInfo.Name).Descendants(encoded).FirstOrDefault().
                                        Add(new XElement("HostDesc",
                                        new XAttribute("Hostname", temp[0]),
                                        new XAttribute("Hostkey", temp[1]),
                                        new XAttribute("IsEnabled", "1")));
                                    xDoc.Save(path);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("Inner exception @ WriteHost if:" + ex.ToString());
                        }
                    }
                    else
                    {
                        // The viewer has no element yet, for example when the file was created for
                        // another email. The element is created under the root with this single
                        // HostDesc inside, using the same field-count mapping.
                        try
                        {
                            switch (length)
                            {
                                case 4:
                                    xDoc.Descendants(ProductInfo.Name).FirstOrDefault().
                                        Add(new XElement(encoded,
                                        new XElement("HostDesc",
                                        new XAttribute("Hostname", temp[0]),
                                        new XAttribute("Hostkey", temp[1]),
                                        new XAttribute("Hostwinuser", temp[2]),
                                        new XAttribute("Hostwinpass", temp[3]),
                                        new XAttribute("IsEnabled", "1"))));
                                    xDoc.Save(path);
                                    break;
                                case 3:
                                    xDoc.Descendants(ProductInfo.Name).FirstOrDefault().
                                        Add(new XElement(encoded,
                                        new XElement("HostDesc",
                                           new XAttribute("Hostname", temp[0]),
                                           new XAttribute("Hostwinuser", temp[1]),
                                           new XAttribute("Hostwinpass", temp[2]),
                                           new XAttribute("IsEnabled", "1"))));
                                    xDoc.Save(path);
                                    break;
                                case 2:
                                    xDoc.Descendants(ProductInfo.Name).FirstOrDefault().
                                        Add(new XElement(encoded,
                                        new XElement("HostDesc",
                                           new XAttribute("Hostname", temp[0]),
                                           new XAttribute("Hostkey", temp[1]),
                                           new XAttribute("IsEnabled", "1"))));
                                    xDoc.Save(path);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            RPCFTLog.WriteLogFile("Inner exception @ WriteHost else:" + ex.ToString());
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at WriteHostDescriptionsXML:  " + ex.Message.ToString() + " ]");
            }
        }

        /// <summary>
        /// Stores a remember key for one host under the viewer's element in the remember-key file,
        /// following the same steps as AddToHostDescriptionXML. Existing entries become "host|key"
        /// strings, this host's string replaces or joins them, and the two-argument
        /// WriteHostDescriptionsRMXML applies it. When RememberKey is empty, no string is built for
        /// the host, and the writer then only removes the host's existing element.
        /// </summary>
        public void AddToHostDescriptionRMXML(string HostDes, string RememberKey)
        {
            lock (_lockXMLObject)
            {
                if (ProductInfo.ProductType == ProductTypeEnum.RemoteDesktop)
                {
                    HostDes = App.hostMacID;
                }

                IniFile ini = new IniFile("JALVERASettings.ini");
                List<string> HDList = new List<string>();
                string rmdescFile;
                if (App.ViewerModule == ModuleType.CommandLine)
                {
                    rmdescFile = "CmdHostDescRM.xml";
                }
                else
                {
                    rmdescFile = "HostDescRM.xml";
                }

                try
                {
                    XmlDocument doc = new XmlDocument();
                    if (File.Exists(App.dataPath + rmdescFile))
                    {
                        doc.Load(App.dataPath + rmdescFile);
                        XmlNodeList elemFirst = doc.SelectNodes("/" + ProductInfo.Name);
                        string hostname = string.Empty;
                        string remeberkey = string.Empty;
                        XmlNode xFirstNode = elemFirst[0];
                        string email = App.ViewerEmailAddress;
                        var encodedTextEmail = Convert.ToBase64String(Encoding.UTF8.GetBytes(email));
                        string encoded = XmlConvert.EncodeName(encodedTextEmail);
                        XmlNode elemEmail = xFirstNode.SelectSingleNode(encoded);
                        bool alreadyExists = false;
                        if (elemEmail != null && elemEmail.HasChildNodes)
                        {
                            foreach (XmlNode xEmail in elemEmail.ChildNodes)
                            {
                                if (xEmail.Attributes.Count >= 2)
                                {
                                    string newhdstring = string.Empty;
                                    // The match is exact after trimming. A non-empty key gives the
                                    // host's new string; an empty one leaves the host out of the
                                    // list.
                                    if (HostDes.Trim() == xEmail.Attributes.GetNamedItem("Hostname").Value.Trim())
                                    {
                                        if (!string.IsNullOrEmpty(RememberKey))
                                        {
                                            newhdstring = HostDes.Trim() + "|" + RememberKey;
                                        }

                                        alreadyExists = true;
                                    }
                                    else if (xEmail.Attributes.Count == 2 && !string.IsNullOrEmpty(xEmail.Attributes.GetNamedItem("RememberKey").Value.Trim()))
                                    {
                                        newhdstring = xEmail.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + xEmail.Attributes.GetNamedItem("RememberKey").Value.Trim();
                                    }

                                    if (!string.IsNullOrEmpty(newhdstring))
                                    {
                                        HDList.Add(newhdstring);
                                    }
                                }
                            }
                        }
                        // A host not found above is appended only when it has a key.
                        if (!alreadyExists)
                        {
                            if (!string.IsNullOrEmpty(RememberKey))
                            {
                                HDList.Add(HostDes.Trim() + "|" + RememberKey);
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(RememberKey))
                        {
                            HDList.Add(HostDes.Trim() + "|" + RememberKey);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After a failure the write below still runs, with whatever HDList holds.
                    RPCFTLog.WriteLogFile("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at AddToHostDescriptionXML 1:  " + ex.Message.ToString() + " ]");
                }

                try
                {
                    WriteHostDescriptionsRMXML(HDList, HostDes);
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at AddToHostDescriptionXML 2:  " + ex.Message.ToString() + " ]");
                }
            }
        }

        /// <summary>
        /// Updates only hostDesc's entry in the remember-key file. The file is chosen by module, as
        /// in the read method. Only the first two fields of the matched string are used.
        /// </summary>
        private void WriteHostDescriptionsRMXML(List<string> hDList, string hostDesc)
        {
            try
            {
                string path = string.Empty;
                if (App.ViewerModule == ModuleType.CommandLine)
                {
                    path = App.dataPath + "\\CmdHostDescRM.xml";
                }
                else
                {
                    path = App.dataPath + "\\HostDescRM.xml";
                }


                IniFile ini = new IniFile("JALVERASettings.ini");
                string email = App.ViewerEmailAddress;

                var encodedTextEmail = Convert.ToBase64String(Encoding.UTF8.GetBytes(email));
                string encoded = XmlConvert.EncodeName(encodedTextEmail);
                string[] temp = null;
                string ip = string.Empty;
                string port = string.Empty;
                // Same search as in WriteHostDescriptionsXML: the first string matching hostDesc
                // while ignoring case, otherwise the last string, or null for an empty list.
                foreach (string userstring in hDList)
                {
                    temp = userstring.Split('|');
                    if (!string.IsNullOrEmpty(hostDesc))
                    {
                        if (temp[0].ToLower() == hostDesc.ToLower())
                        {
                            break;
                        }
                    }
                }
                // With no string for hostDesc, temp becomes just the trimmed host name. Its old
                // element is still removed below, but nothing is appended because temp has one
                // field. For example, with hDList ["a|k1"] and hostDesc "b", b's element is
                // deleted and a's is left alone.
                if (!string.IsNullOrEmpty(hostDesc) && (temp == null || temp[0].ToLower() != hostDesc.Trim().ToLower()))
                {
                    temp = new string[] { hostDesc.Trim() };
                }
                XmlDocument doc = new XmlDocument();

                try
                {
                    if (File.Exists(path))
                    {
                        doc.Load(path);
                    }
                    else
                    {
                        XmlNode rootNodeFirst = doc.DocumentElement;
                        XmlElement firstElem = doc.CreateElement(string.Empty, ProductInfo.Name, string.Empty);
                        doc.AppendChild(firstElem);
                        XmlElement secondEmailElem = doc.CreateElement(string.Empty, encoded, string.Empty);
                        firstElem.AppendChild(secondEmailElem);
                        doc.Save(path);
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("Exception @ writehostdesc: " + ex.ToString());
                }

                try
                {
                    XmlNode rootNodeFirst = doc.DocumentElement;
                    // If the load above failed, DocumentElement is null and the throw is logged by
                    // the catch below.
                    if (doc.SelectNodes(rootNodeFirst.Name.ToString()) != null)
                    {
                        XDocument xDoc = XDocument.Load(path);

                        var results = xDoc.Descendants(ProductInfo.Name).Descendants(encoded).FirstOrDefault();

                        if (results != null)
                        {
                            // The first HostDesc whose Hostname equals temp[0] exactly is removed
                            // and saved.
                            var selected = xDoc.Descendants(ProductInfo.Name).Descendants(encoded).Descendants("HostDesc").
                          Where(m => (string)m.Attribute("Hostname") == temp[0]).FirstOrDefault();


                            if (selected != null)
                            {
                                selected.Remove();
                                xDoc.Save(path);
                            }

                        }

                        if (results != null)
                        {
                            try
                            {
                                // Only a string with a key is appended, while the save runs either
                                // way.
                                if (temp.Length > 1)
                                xDoc.Descendants(ProductInfo.Name).Descendants(encoded).FirstOrDefault().
                                        Add(new XElement("HostDesc",
                                        new XAttribute("Hostname", temp[0]),
                                        new XAttribute("RememberKey", temp[1])));
                                xDoc.Save(path);
                            }
                            catch (Exception ex)
                            {
                                RPCFTLog.WriteLogFile("Inner exception @ WriteRMHost if:" + ex.ToString());
                            }
                        }
                        else
                        {
                            // The viewer has no element: it is created with the single HostDesc.
                            // With a one-field temp, temp[1] throws, the catch logs it, and
                            // nothing is saved.
                            try
                            {
                                xDoc.Descendants(ProductInfo.Name).FirstOrDefault().
                                           Add(new XElement(encoded,
                                           new XElement("HostDesc",
                                           new XAttribute("Hostname", temp[0]),
                                           new XAttribute("RememberKey", temp[1]))));
                                xDoc.Save(path);
                            }
                            catch (Exception ex)
                            {
                                RPCFTLog.WriteLogFile("Inner exception @ WriteRMHost else:" + ex.ToString());
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    RPCFTLog.WriteLogFile("E @ WriteHostDescriptionsRMXML inner : " + ex.ToString());
                }
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("E @ WriteHostDescriptionsRMXML : " + ex.ToString());
            }
        }

        /// <summary>
        /// Replaces the whole remember-key file with one viewer element holding exactly hDList's
        /// entries. The file is deleted first, so elements for other emails are not kept. Each
        /// string needs at least two pipe-separated fields; otherwise hdstringArr[1] throws, the
        /// catch logs it, and the file is left partly written.
        /// </summary>
        public void WriteHostDescriptionsRMXML(List<string> hDList)
        {
            string path;
            if (App.ViewerModule == ModuleType.CommandLine)
            {
                path = App.dataPath + "\\CmdHostDescRM.xml";
            }
            else
            {
                path = App.dataPath + "\\HostDescRM.xml";
            }
            IniFile ini = new IniFile("JALVERASettings.ini");
            string email = App.ViewerEmailAddress;
            var encodedTextEmail = Convert.ToBase64String(Encoding.UTF8.GetBytes(email));
            string encoded = XmlConvert.EncodeName(encodedTextEmail);

            // A failed delete is ignored; the XmlTextWriter below creates or truncates the file
            // anyway.
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception) { }

            try
            {
                XmlTextWriter xt = new XmlTextWriter(path, Encoding.UTF8);
                xt.Formatting = System.Xml.Formatting.Indented;
                xt.WriteStartDocument();
                xt.WriteStartElement(ProductInfo.Name);
                xt.WriteStartElement(encoded);

                foreach (string hdstring in hDList)
                {
                    string ip = string.Empty;
                    string[] hdstringArr = hdstring.Split('|');
                    xt.WriteStartElement("HostDesc");
                    xt.WriteAttributeString("Hostname", hdstringArr[0]);
                    xt.WriteAttributeString("RememberKey", hdstringArr[1]);
                    xt.WriteEndElement();
                }
                // An empty list writes a NoHosts element with no attributes. ReadHostDescRMXML
                // skips it because it has fewer than two attributes.
                if (hDList.Count == 0)
                {
                    xt.WriteStartElement("NoHosts");
                    xt.WriteEndElement();
                }
                // Closes the viewer element, then the root.
                xt.WriteEndElement();
                xt.WriteEndElement();
                xt.WriteEndDocument();
                xt.Flush();
                xt.Close();
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("[ Exception ] [ " + DateTime.Now.ToString() + " ] [ exception at WriteHostDescRMsXML:  " + ex.Message.ToString() + " ]");
            }
        }

        /// <summary>
        /// Returns true when the password should be stored as Base64. That happens when it fails
        /// the regex, contains '|' (which would break the pipe-delimited strings), has a character
        /// of Unicode category OtherLetter, or has a character IsLetterWithDiacritics reports. An
        /// empty string returns false because the loop never runs, even though it fails the regex.
        /// </summary>
        public bool IsSpecialCharacterForPK(string PK)
        {
            bool bContainsUniqueChar = false;
            bool result = false;

            // Anchored at both ends with '+', so the match fails if any character falls outside
            // the listed class; an empty string also fails.
            Regex regexItem = new Regex("^[a-zA-Z0-9-/!/@/#/$/%/^/&/*\"/(/)/{/}/;/'\\/:/'/<\\[\\]/,/>/?/ /./=/+/`/~/_//-s]+$");
            if (!regexItem.IsMatch(PK))
            {
                bContainsUniqueChar = true;
            }

            // Two of the conditions don't depend on c, so when either holds the loop returns true
            // at the first character. For example, "ab|c" returns true at 'a'.
            foreach (char c in PK.ToCharArray())
            {
                if ((Char.GetUnicodeCategory(c) == System.Globalization.UnicodeCategory.OtherLetter) || bContainsUniqueChar || IsLetterWithDiacritics(c) || PK.Contains("|"))
                {
                    result = true;
                    break;
                }
                else
                    result = false;
            }

            return result;
        }

        /// <summary>
        /// A password that IsSpecialCharacterForPK flags becomes the Base64 of its UTF-8 bytes; any
        /// other is returned unchanged. For example, "ab|c" becomes "YWJ8Yw==".
        /// AddToHostDescriptionXML passes the result to AesHostKeyEncrypt.
        /// </summary>
        public string ConvertToBase64ForPK(string HostKey)
        {
            if (IsSpecialCharacterForPK(HostKey))
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(HostKey));
            else
                return HostKey;
        }

        #endregion
    }
}
