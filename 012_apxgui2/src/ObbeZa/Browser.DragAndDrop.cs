/*
 * Saves per-user host entries with their remember keys in an XML file, and starts the background
 * file-transfer workers for copy, paste and drag-and-drop between host and viewer.
 * AddToHostDescriptionRMXML reads the file into a list of "host|key" strings and merges in one
 * host. It then hands the list to WriteHostDescriptionsRMXML, which rewrites the whole file. The
 * four Start methods share one pattern: split a '|'-separated path list into m_InputList, abort
 * any live ViewerTohostThread and start a new worker on that field. The host-to-viewer starters
 * first set RPCConstants.RightSourcePath and LeftSourcePath, and the viewer-to-host starters
 * disable parts of the window after starting the worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ObbeZa;
using System.Windows.Media.Animation;
// using RemoteViewer;
using System.Security.Cryptography;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using Controls = System.Windows.Controls;
using Data = System.Windows.Data;
using Media = System.Windows.Media;
using System.Web;
using Microsoft.Win32;
using GongSolutions.Wpf.DragDrop;
using DragDrop = GongSolutions.Wpf.DragDrop.DragDrop;
using Newtonsoft.Json.Linq;
using System.Xml;

namespace ObbeZa
{
    /// <summary>
    /// Interaction logic for Browser.xaml
    /// </summary>
    public partial class Browser : Window, System.ComponentModel.INotifyPropertyChanged, IDropTarget
    {
        #region HostDescriptions
        /// <summary>
        /// Merges one host into the current user's saved list and rewrites the file. With a
        /// non-empty RememberKey, the host's entry is replaced or appended as
        /// "HostDes|RememberKey". With an empty one, any existing entry for that host is dropped,
        /// because the matching branch leaves AddHostDesc empty. Example: the file holds srv1|k1
        /// and srv2|k2, and a call with ("srv1", "") writes only srv2|k2.
        /// </summary>
        public static void AddToHostDescriptionRMXML(string HostDes, string RememberKey)
        {
            // The lock runs the whole read, merge and write cycle for one caller before another
            // caller of this method can start it.
            lock (_lockObject)
            {
                IniFile INI = new IniFile("RPCSettings.ini");
                List<string> duppCheck = new List<string>();
                try
                {
                    XmlDocument xDoc = new XmlDocument();
                    // With no resolver, the loader does not fetch external DTDs or entities that
                    // the file refers to.
                    xDoc.XmlResolver = null;
                    if (File.Exists(App.dataPath + "HostDescRM.xml"))
                    {
                        xDoc.Load(App.dataPath + "HostDescRM.xml");
                        XmlNodeList root = xDoc.SelectNodes("/RemotePC");
                        XmlNode childSelect = root[0];
                        string username = INI.Read("Username", "DesktopIconClick");
                        // Entries sit under an element named after the INI username: Base64 of its
                        // UTF-8 bytes, then EncodeName escapes characters such as '+', '/', '='
                        // and a leading digit, which are not valid in an XML name.
                        // WriteHostDescriptionsRMXML builds the same name, so the two must stay in
                        // step.
                        string base64username = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
                        base64username = System.Xml.XmlConvert.EncodeName(base64username);
                        // Elements for other usernames are never read, and the writer emits only
                        // the current user's element, so they do not survive a rewrite.
                        XmlNode childNode = childSelect.SelectSingleNode(base64username);
                        bool hostAdded = false;
                        if (childNode != null && childNode.HasChildNodes)
                        {
                            foreach (XmlNode node in childNode.ChildNodes)
                            {
                                if (node.Attributes.Count >= 2)
                                {
                                    String AddHostDesc = String.Empty;
                                    // Host names match after trimming both sides, by exact,
                                    // case-sensitive comparison.
                                    if (HostDes.Trim() == node.Attributes.GetNamedItem("Hostname").Value.Trim())
                                    {
                                        if (!String.IsNullOrEmpty(RememberKey))
                                        {
                                            AddHostDesc = HostDes.Trim() + "|" + RememberKey;
                                        }
                                        hostAdded = true;
                                    }
                                    else if (node.Attributes.Count == 2 && !String.IsNullOrEmpty(node.Attributes.GetNamedItem("RememberKey").Value.Trim()))
                                    {
                                        // A non-matching entry is kept only when it has exactly
                                        // two attributes and a non-empty RememberKey. Attributes
                                        // are looked up by name, so their order in the file does
                                        // not matter.
                                        AddHostDesc = node.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + node.Attributes.GetNamedItem("RememberKey").Value.Trim();
                                    }
                                    if (!String.IsNullOrEmpty(AddHostDesc))
                                    {
                                        duppCheck.Add(AddHostDesc);
                                    }
                                }
                            }
                        }
                        // hostAdded stays false when no entry matched, so the new host is appended
                        // at the end of the list.
                        if (!hostAdded && !String.IsNullOrEmpty(RememberKey))
                        {
                            duppCheck.Add(HostDes.Trim() + "|" + RememberKey);
                        }
                    }
                    else
                    {
                        // With no file yet, the list holds at most the new entry. An empty
                        // RememberKey leaves it empty, and the writer then produces a file with a
                        // NoHosts element.
                        if (!String.IsNullOrEmpty(RememberKey))
                        {
                            duppCheck.Add(HostDes.Trim() + "|" + RememberKey);
                        }
                    }
                }
                catch (Exception)
                {
                }
                // The write runs after the read step whether or not that step threw, and still
                // inside the lock.
                try
                {
                    WriteHostDescriptionsRMXML(duppCheck);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Replaces the file with a RemotePC root that holds the current user's element and one
        /// HostDesc per entry. Each entry must contain a '|': part 0 becomes Hostname and part 1
        /// becomes RememberKey.
        /// </summary>
        public static void WriteHostDescriptionsRMXML(List<string> hDList)
        {
            string path = App.dataPath + "\\HostDescRM.xml";
            IniFile INI = new IniFile("RPCSettings.ini");
            string username = INI.Read("Username", "DesktopIconClick");
            string base64username = Convert.ToBase64String(Encoding.UTF8.GetBytes(username));
            base64username = System.Xml.XmlConvert.EncodeName(base64username);
            try
            {
                // The old file is deleted first. A failed delete is ignored, and XmlTextWriter
                // then opens the same path and overwrites it.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
            }
            try
            {
                System.Xml.XmlTextWriter textwriter = new System.Xml.XmlTextWriter(path, System.Text.Encoding.UTF8);
                textwriter.Formatting = System.Xml.Formatting.Indented;
                textwriter.WriteStartDocument();
                textwriter.WriteStartElement("RemotePC");
                textwriter.WriteStartElement(base64username);
                foreach (string HD in hDList)
                {
                    string[] arr = HD.Split('|');
                    textwriter.WriteStartElement("HostDesc");
                    textwriter.WriteAttributeString("Hostname", arr[0]);
                    textwriter.WriteAttributeString("RememberKey", arr[1]);
                    textwriter.WriteEndElement();
                }
                // An empty list still produces the user element, with a single empty NoHosts
                // child.
                if (hDList.Count == 0)
                {
                    textwriter.WriteStartElement("NoHosts");
                    textwriter.WriteEndElement();
                }
                // Closes the user element and then the RemotePC root, in that order.
                textwriter.WriteEndElement();
                textwriter.WriteEndElement();
                textwriter.WriteEndDocument();
                textwriter.Flush();
                textwriter.Close();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Starts a host-to-viewer transfer of the items in App.CopiedItemsPath. The source folder
        /// is the converted first item's path up to and including its last backslash: "C:\a\b.txt"
        /// gives "C:\a\". The destination comes from the H2VCopiedDestinationPath INI setting.
        /// Items are queued as given, without WindowsPath.
        /// </summary>
        private void StartH2VCopy()
        {
            try
            {
                IsShowProgreesbarOnlyforFt = false;
                RPCFTLog.WriteLogFile("H2V Copied file list: " + App.CopiedItemsPath);
                string[] path_list = App.CopiedItemsPath.Split('|');
                string Rtemppath = WindowsPath(path_list[0]);
                RPCConstants.RightSourcePath = Rtemppath.Substring(0, Rtemppath.LastIndexOf("\\") + 1);
                IniFile ini = new IniFile("RPCSettings.ini");
                System.Threading.Thread.Sleep(1000);
                RPCConstants.LeftSourcePath = ini.Read("H2VCopiedDestinationPath", "General Settings");
                // The INI value "<not a directory>" is treated the same as an empty one, and both
                // fall back to the Desktop folder.
                if (string.IsNullOrEmpty(RPCConstants.LeftSourcePath) || RPCConstants.LeftSourcePath == "<not a directory>")
                {
                    RPCConstants.LeftSourcePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                RPCFTLog.WriteLogFile("RPCConstants.RightSourcePath: " + RPCConstants.RightSourcePath);
                if (path_list.Length != 0)
                {
                    m_InputList = new CArchiveList();
                    foreach (string strFilePath in path_list)
                    {
                        m_InputList.add(strFilePath);
                    }
                    // Only one worker is kept in ViewerTohostThread, and a live one is aborted
                    // before the field is replaced.
                    if (ViewerTohostThread != null && ViewerTohostThread.IsAlive)
                    {
                        ViewerTohostThread.Abort();
                    }
                    // Start() is called without an argument, so H2VRestoreThread receives null as
                    // its parameter.
                    ViewerTohostThread = new Thread(new ParameterizedThreadStart(H2VRestoreThread));
                    ViewerTohostThread.SetApartmentState(ApartmentState.STA);
                    ViewerTohostThread.Start();
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception during drag drop: " + e.Message);
            }
        }

        /// <summary>
        /// Follows the same steps as StartH2VCopy, but the items come from the H2VDraggedFilepaths
        /// INI setting. Every item goes through WindowsPath before it is queued.
        /// </summary>
        private void StartH2VDrop()
        {
            try
            {
                RPCFTLog.WriteLogFile("H2V Drag file list: " + App.CopiedItemsPath);
                IsShowProgreesbarOnlyforFt = false;
                IniFile ini = new IniFile("RPCSettings.ini");
                string draggedFilePaths = ini.Read("H2VDraggedFilepaths", "General Settings");
                string[] dPath_list = draggedFilePaths.Split('|');
                RPCFTLog.WriteLogFile("H2V Drop file list: " + dPath_list[0]);
                RPCFTLog.WriteLogFile("readPath count: " + dPath_list.Count());
                RPCFTLog.WriteLogFile("H2V Drag-1 file list: " + dPath_list[0]);
                string Rtemppath = WindowsPath(dPath_list[0]);
                // TrimEnd first removes a trailing backslash, so a dragged folder yields its
                // parent. "C:\a\dir\" is searched as "C:\a\dir", whose last backslash is at index
                // 4, and Substring(0, 5) gives "C:\a\".
                RPCConstants.RightSourcePath = Rtemppath.Substring(0, Rtemppath.TrimEnd('\\').LastIndexOf("\\") + 1);
                RPCConstants.LeftSourcePath = ini.Read("H2VCopiedDestinationPath", "General Settings");
                if (string.IsNullOrEmpty(RPCConstants.LeftSourcePath) || RPCConstants.LeftSourcePath == "<not a directory>")
                {
                    RPCConstants.LeftSourcePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                RPCFTLog.WriteLogFile("RPCConstants.RightSourcePath: " + RPCConstants.RightSourcePath);
                if (dPath_list.Length != 0)
                {
                    m_InputList = new CArchiveList();
                    foreach (string strFilePath in dPath_list)
                    {
                        m_InputList.add(WindowsPath(strFilePath));
                    }
                    if (ViewerTohostThread != null && ViewerTohostThread.IsAlive)
                    {
                        ViewerTohostThread.Abort();
                    }
                    ViewerTohostThread = new Thread(new ParameterizedThreadStart(H2VRestoreThread));
                    ViewerTohostThread.SetApartmentState(ApartmentState.STA);
                    ViewerTohostThread.Start();
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception during drag drop: " + e.Message);
            }
        }

        /// <summary>
        /// Starts a viewer-to-host copy-and-paste transfer of App.CopiedItemsPath on
        /// StartFTV2HForCopyAndPaste, on a thread with no apartment state set. It touches WPF
        /// controls, so it must run on the window's UI thread.
        /// </summary>
        private void StartCopyAndPaste()
        {
            try
            {
                RPCFTLog.WriteLogFile("path list: " + App.CopiedItemsPath);
                string[] path_list = App.CopiedItemsPath.Split('|');
                if (path_list.Length != 0)
                {
                    m_InputList = new CArchiveList();
                    foreach (string strFilePath in path_list)
                    {
                        m_InputList.add(strFilePath);
                    }
                    if (ViewerTohostThread != null && ViewerTohostThread.IsAlive)
                    {
                        ViewerTohostThread.Abort();
                    }
                    ViewerTohostThread = new Thread(new ThreadStart(StartFTV2HForCopyAndPaste));
                    ViewerTohostThread.Start();
                    // After the worker starts, both panes, their refresh buttons and folder
                    // listings, and both transfer-direction buttons stop taking input.
                    LeftTopPanel.IsHitTestVisible = false;
                    RightTopPanel.IsHitTestVisible = false;
                    LocalRefresh.IsHitTestVisible = false;
                    RemoteRefresh.IsHitTestVisible = false;
                    RightFolderListing.IsHitTestVisible = false;
                    LeftFolderListing.IsHitTestVisible = false;
                    viewerToHost.IsEnabled = false;
                    hostToViewer.IsEnabled = false;
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception during drag drop: " + e.Message);
            }
        }

        /// <summary>
        /// Repeats the StartCopyAndPaste sequence for App.dragDropPath using
        /// StartFTV2HForDragAndDrop. Here only viewerToHost is disabled, and hostToViewer keeps its
        /// current state.
        /// </summary>
        private void StartDragAndDrop()
        {
            try
            {
                RPCFTLog.WriteLogFile("path list: " + App.dragDropPath);
                string[] path_list = App.dragDropPath.Split('|');
                if (path_list.Length != 0)
                {
                    m_InputList = new CArchiveList();
                    foreach (string strFilePath in path_list)
                    {
                        m_InputList.add(strFilePath);
                    }
                    if (ViewerTohostThread != null && ViewerTohostThread.IsAlive)
                    {
                        ViewerTohostThread.Abort();
                    }
                    ViewerTohostThread = new Thread(new ThreadStart(StartFTV2HForDragAndDrop));
                    ViewerTohostThread.Start();
                    LeftTopPanel.IsHitTestVisible = false;
                    RightTopPanel.IsHitTestVisible = false;
                    LocalRefresh.IsHitTestVisible = false;
                    RemoteRefresh.IsHitTestVisible = false;
                    RightFolderListing.IsHitTestVisible = false;
                    LeftFolderListing.IsHitTestVisible = false;
                    viewerToHost.IsEnabled = false;
                }
            }
            catch (Exception e)
            {
                RPCFTLog.WriteLogFile("Exception during drag drop: " + e.Message);
            }
        }

        /// <summary>
        /// Calls UserCloseForDragAndDrop to close the window. If it throws, the application is shut
        /// down on the UI thread instead.
        /// </summary>
        public void CloseAfterDragAndDrop()
        {
            try
            {
                UserCloseForDragAndDrop();
            }
            catch (Exception)
            {
                // Dispatcher.Invoke blocks until the delegate has run at DataBind priority. Kill
                // follows Shutdown, so the process ends even while foreground threads are still
                // running, such as a ViewerTohostThread created here without IsBackground set.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Windows.Forms.MethodInvoker(() =>
                {
                    System.Windows.Application.Current.Shutdown();
                    Process.GetCurrentProcess().Kill();
                }));
                return;
            }
        }
    }


}
