/*
 * Lists a folder on the remote host over the shared socket session and fills the right-hand pane
 * of the WPF transfer window; helper methods at the end report progress and connection status.
 * ListFilesJson sends a command byte and the path, collects the length-framed reply through
 * RecieveJsonByteArray, gunzips it with UnZipByteArrayToString and deserializes it into
 * HostFileDetails. It then builds FolderItems with GetHostFileImage, GetFolderName and the size
 * helpers, and replaces RightFolderList. Every UI change goes through the Dispatcher. Icons are
 * cached in RemoteIconCollection, and a socket failure closes the active transport before the
 * retry loop decides whether to try again.
 */
using CbtHook;
// using FileOprCls;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using Odyssey.Controls;
// using PdfViewer;
using ObbeZa.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ComboBox = System.Windows.Controls.ComboBox;
using Cursors = System.Windows.Input.Cursors;
using FontFamily = System.Windows.Media.FontFamily;
using IDataObject = System.Windows.IDataObject;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using ProgressBar = System.Windows.Controls.ProgressBar;
using Size = System.Windows.Size;
using Timer = System.Timers.Timer;
// using DragAndDropListView;
using System.Runtime.CompilerServices;
using Etier.IconHelper;
using System.Runtime.Remoting;
using WebSocketClient;
using WebSocketClient_Con2;
using WindowsHook;
using System.Security.Policy;
// using RPCFTViewer_PIPE;

namespace ObbeZa
{
	public partial class Browser : Window, INotifyPropertyChanged, GongSolutions.Wpf.DragDrop.IDropTarget
	{ 
        /// <summary>
        /// Returns true once a listing has been shown and false on failure. When the host denies
        /// access to the folder it also returns false, after restoring the previous path. Controls
        /// on the right-hand side are disabled for the whole call and re-enabled on each exit path.
        /// </summary>
        private bool ListFilesJson(string filePath)
        {
			// retry keeps the do/while running; only the socket-related catch blocks leave it true
			// so that ExecuteWithDelay can decide on another attempt.
			bool retVal = false;
			bool retry = true;
			int retryCount = 0;

			int Foldercount = 0;
			int FileCount = 0;

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
            {
				RightTopPanel.IsEnabled = false;
				RightTopTopbar.IsEnabled = false;
				Mouse.OverrideCursor = Cursors.Wait;
				RightFolderListing.IsHitTestVisible = false;
				RemoteFolderUp.IsHitTestVisible = false;
				hostToViewer.IsEnabled = false;
			}));

			System.Windows.Application.Current.Dispatcher.Invoke((System.Action)(() =>
			{
				
				Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait; //progress is busy processing mouse cursor busy

			}));

			// Both collections are replaced with new instances, then cleared again inside the UI
			// update further down.
			RFilesList = new ObservableCollection<FolderItem>();
			RFoldersList = new ObservableCollection<FolderItem>();

            do
            {
                try
                {
				// The list is reused across calls, so it is cleared at the start of each attempt
				// rather than reallocated.
				if (remoteFileList != null)
				{
					remoteFileList.Clear();
				}
				else
				{
					remoteFileList = new List<FileAttributeStruct>();
				}
				// The host receives a path that always ends in a separator, e.g. "C:\Users"
				// becomes "C:\Users\". An empty path becomes "\", which GetFolderName treats as
				// the root listing.
				if (!filePath.EndsWith("\\"))
				{
					filePath += "\\";
				}
				RPCFTLog.WriteLogFile("filePath : " + filePath);
				// The request is one command byte (0xEE), then the path length as a 4-byte int in
				// the machine's byte order, then the UTF-8 path. For "C:\Users\" the length sent
				// is 9.
				byte[] sendData = new byte[1];
				sendData[0] = 0xEE;
				SocketCommunication.GetInstance.Send(sendData, 1, 0); //List Files Json String command code
                    byte[] filePathByArray = Encoding.UTF8.GetBytes(filePath);
				int bufferLength = filePathByArray.Length;
				SocketCommunication.GetInstance.Send(BitConverter.GetBytes(bufferLength), 4, 0);
				SocketCommunication.GetInstance.Send(filePathByArray, bufferLength, 0);
				string response = string.Empty;

				RPCFTLog.WriteLogFile("Wait for Json Array");
				bool hostpathpermission = true;
				// RecieveJsonByteArray may set hostpathpermission to false, and in that case its
				// bytes are not a listing and must not be unzipped.
				byte[] jsonArray = RecieveJsonByteArray(ref hostpathpermission);
				RPCFTLog.WriteLogFile("Got Json Array");
				if (hostpathpermission == true)
				{
					string jsonStr = UnZipByteArrayToString(jsonArray);

					RPCFTLog.WriteLogFile("Json Array to Json Done");
					List<HostFileDetails> arrayPath = new List<HostFileDetails>();

					List<HostFileDetails> RemoteFileJs = JsonConvert.DeserializeObject<List<HostFileDetails>>(jsonStr);

					// Every entry that is neither type 0 nor type 4 goes into the folder group.
					// IsExtDoesNotContains removes entries whose whole name is one of its listed
					// characters.
					List<FolderItem> frlst1 = RemoteFileJs.Where(y => (y.nType != 0 && y.nType != 4 && IsExtDoesNotContains(y.m_name))).Select(x =>
					new FolderItem
					{
						Path = WindowsPath(x.m_FullPath),
						isFolder = true,
						Image = GetHostFileImage(x.m_name, x.nType),
						Folder = GetFolderName(filePath, x.m_name),
						ModifiedDate = x.m_lmd,
					}).ToList();

					// Type 4 entries get the drive icon and a DisplayNameSort prefixed with "2".
					List<FolderItem> hdlst1 = RemoteFileJs.Where(y => (y.nType == 4 && IsExtDoesNotContains(y.m_name))).Select(x =>
					new FolderItem
					{
						Path = WindowsPath(x.m_FullPath),
						isFolder = true,
						Image = GetHostFileImage(x.m_name, x.nType),
						Folder = GetFolderName(filePath, x.m_name),
						ModifiedDate = x.m_lmd,
						DisplayNameSort = ("2" + GetFolderName(filePath, x.m_name))
					}).ToList();

					// Only type 0 entries carry a size. GetHostFileSize can throw on a non-numeric
					// size, and the general catch below then ends the call with false.
					List<FolderItem> flst1 = RemoteFileJs.Where(y => (y.nType == 0 && IsExtDoesNotContains(y.m_name))).Select(x =>
					new FolderItem
					{
						Path = WindowsPath(x.m_FullPath),
						isFolder = false,
						Image = GetHostFileImage(x.m_name, x.nType),
						ModifiedDate = x.m_lmd,
						Folder = GetFolderName(filePath, x.m_name),
						Size = GetHostFileSize(x.lsize),
						SizeInBytes = GetHostFileSizeBytes(x.lsize)
					}).ToList();

					// Combine all lists
					List<FolderItem> RemoteFilesAndFolderList = new List<FolderItem>();

					// The displayed order comes from these calls: folders first, then drives, then
					// files, each in the host's order.
					RemoteFilesAndFolderList.AddRange(frlst1);
					RemoteFilesAndFolderList.AddRange(hdlst1);
					RemoteFilesAndFolderList.AddRange(flst1);


					RPCFTLog.WriteLogFile("Adding to List Done");
					Foldercount = frlst1.Count() + hdlst1.Count();	
					FileCount = flst1.Count();

					response = string.Empty;


					// The buffers and intermediate lists are emptied and a collection is forced
					// before the UI update. A failure of the forced collection is only logged.
					Array.Clear(jsonArray, 0, jsonArray.Length);
					flst1.Clear();
					frlst1.Clear();
					hdlst1.Clear();
					RemoteFileJs.Clear();


					try
					{ GC.Collect(); }
					catch (Exception) { RPCFTLog.WriteLogFile("E@ IR - GC collect"); }

        
					// RightFolderList is replaced with a new collection rather than edited in
					// place, and the selection is cleared so no stale item stays selected.
					this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
					{
						RightFolderList.Clear();
						RightFolderList = new ObservableCollection<FolderItem>(RemoteFilesAndFolderList);

						RFoldersList.Clear();
						RFilesList.Clear();

						RightFolderListing.Items.Refresh();
						RightFolderListing.SelectedItem = null;
					}));


					this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
					{
						if (Mouse.OverrideCursor == Cursors.Wait)
							Mouse.OverrideCursor = Cursors.Arrow;

						RightFolderListing.IsHitTestVisible = true;

					}));


					// Chooses the summary text by which counts are non-zero, e.g. 3 folders and 5
					// files give "3 <Folders>, 5 <Files>", and 0 and 0 give the no-files text.
					this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
					{
						if (FileCount > 0 && Foldercount > 0)
						{
							RemoteItemCountDis.Text = Foldercount + " " + Properties.strings.Text_Folders + ", " +
																	 FileCount + " " + Properties.strings.Text_Files;
						}
						else if(Foldercount > 0)
						{
							RemoteItemCountDis.Text = Foldercount + " " + Properties.strings.Text_Folders;
						}
						else if (FileCount > 0)
						{
							RemoteItemCountDis.Text = FileCount + " " + Properties.strings.Text_Files;
						}
						else
                        {
							RemoteItemCountDis.Text = Properties.strings.Text_NoFilesorFolders;
						}
							
					}));

					retVal = true;
					retry = false;
					
				}
				else
				{
							// Access denied: the listing is left unchanged and RightSourcePath
							// falls back to previouspath, or to "Computer" if that is empty, so
							// the header shows where the user still is.
							this.Dispatcher.Invoke(DispatcherPriority.DataBind, new MethodInvoker(() =>
							{
								RightFolderListing.Items.Refresh();
								RightFolderListing.SelectedItem = null;

								if (!string.IsNullOrEmpty(previouspath))
								{
									RPCConstants.RightSourcePath = previouspath;
								}
								else
								{
									RPCConstants.RightSourcePath = "Computer";
								}

								RightHeader.Text = RPCConstants.RightSourcePath;

							}));

							this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
							{
								if (Mouse.OverrideCursor == Cursors.Wait)
									Mouse.OverrideCursor = Cursors.Arrow;

								RightTopPanel.IsEnabled = true;
								RightTopTopbar.IsEnabled = true;
								RemoteFolderUp.IsHitTestVisible = true;
								RightFolderListing.IsHitTestVisible = true;
							}));

							retVal = true;
							retry = false;
							// Returning here skips SaveDirectory and the final re-enable block,
							// which is why this branch re-enables the controls itself.
							return false;
				}
                }
				catch (SocketException e)
                { 					
					// Outside a suite launch, the "105|network break down" message is written to
					// the client pipe.
					if (!App.suiteLaunch)
					{
						ClientPipe.WriteMessage("105" + "|" + "network break down");
						RPCFTLog.WriteLogFile("network break down....." + e.ToString());
					}
					// The transport closed depends on App.connType: values 1 and 3 shut down and
					// close the handler socket, and values 2 and 4 close webSock.
					if (App.connType == 1 || App.connType == 3)
					{
						if (handler != null)
						{
							try
							{
								handler.Shutdown(System.Net.Sockets.SocketShutdown.Both);
							}
							catch (Exception)
							{ }
							handler.Close();
						}
					}
					else if (App.connType == 2 || App.connType == 4)
					{
						if (webSock != null)
						{
							webSock.CloseConnection();
						}
					}

					RPCFTLog.WriteLogFile("Socket Exception in ListFiles.... " + e.ToString());
					// The connection is marked as lost. UpdateConnectionStatus also closes both
					// web sockets because the message is non-empty.
					Connectionestablished = false;
					UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);

					bool socketIsConnected = SocketCommunication.GetInstance.CheckIfConnected();
					if (App.TestingLogEnable)
					{
						RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + socketIsConnected.ToString());
					}
					// At most one suite reconnection thread runs at a time. A new one is started
					// only when none exists or the last one has ended, and only while the socket
					// is not connected and no suite reconnect is in progress.
					if (App.suiteLaunch && !App.SuiteReconnect && !socketIsConnected)
					{
						if (SuiteReconnectionThread == null)
						{
							RPCFTLog.WriteLogFile("Suite Reconnection...");
							SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
							if (SuiteReconnectionThread != null)
								SuiteReconnectionThread.Start();
						}
						else if (!SuiteReconnectionThread.IsAlive)
						{
							RPCFTLog.WriteLogFile("Suite reconnection...");
							SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
							if (SuiteReconnectionThread != null)
								SuiteReconnectionThread.Start();
						}
						else
                        {
							RPCFTLog.WriteLogFile("Suite reconnection - Active");
						}
					}

					// ExecuteWithDelay updates retry and retryCount. When it returns true, the
					// loop ends with false; otherwise the loop repeats while retry is still true.
					if (ExecuteWithDelay(ref retry, ref retryCount))
					{
						retVal = false;
						RPCFTLog.WriteLogFile("Connection failed...Retried in Listing Remote Files");
						break;
					}
				}
				catch (ObjectDisposedException ex)
				{
					// An ObjectDisposedException from a closed socket gets exactly the same
					// handling as a SocketException.
					if (!App.suiteLaunch)
					{
						ClientPipe.WriteMessage("105" + "|" + "network break down");
						RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
					}
					if (App.connType == 1 || App.connType == 3)
					{
						if (handler != null)
						{
							try
							{
								handler.Shutdown(System.Net.Sockets.SocketShutdown.Both);
							}
							catch (Exception)
							{ }
							handler.Close();
						}
					}
					else if (App.connType == 2 || App.connType == 4)
					{
						if (webSock != null)
						{
							webSock.CloseConnection();
						}
					}

					RPCFTLog.WriteLogFile("Socket Exception in ListFiles.... " + ex.ToString());
					Connectionestablished = false;
					UpdateConnectionStatus(Properties.strings.ReconnectionMessage_Connectionfailed);

					bool socketIsConnected = SocketCommunication.GetInstance.CheckIfConnected();
					if (App.TestingLogEnable)
					{
						RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + socketIsConnected.ToString());
					}
					if (App.suiteLaunch && !App.SuiteReconnect && !socketIsConnected)
					{
						if (SuiteReconnectionThread == null)
						{
							RPCFTLog.WriteLogFile("Suite Reconnection...");
							SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
							if (SuiteReconnectionThread != null)
								SuiteReconnectionThread.Start();
						}
						else if (!SuiteReconnectionThread.IsAlive)
						{
							RPCFTLog.WriteLogFile("Suite reconnection...");
							SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
							if (SuiteReconnectionThread != null)
								SuiteReconnectionThread.Start();
						}
						else
						{
							RPCFTLog.WriteLogFile("Suite reconnection - Active");
						}
					}

					if (ExecuteWithDelay(ref retry, ref retryCount))
					{
						retVal = false;
						RPCFTLog.WriteLogFile("Connection failed...Retried in Listing Remote Files");
						break;
					}
				}
				catch (Exception e)
				{
					// Any other exception, including JSON or unzip errors, ends the loop at once
					// with no retry.
					retry = false;
					RPCFTLog.WriteLogFile("Exception in ListFiles.... " + e.ToString());
					retVal = false;
				}
			} while (retry == true);

			// Runs after both success and failure, but not on the permission-denied return above.
			SaveDirectory();

			// The final re-enable repeats the success path's cursor and hit-test reset, so
			// controls come back even after a failure.
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
			{
				RightTopPanel.IsEnabled = true;
				RightTopTopbar.IsEnabled = true;
				if (Mouse.OverrideCursor == Cursors.Wait)
					Mouse.OverrideCursor = Cursors.Arrow;

				RemoteFolderUp.IsHitTestVisible = true;
				RightFolderListing.IsHitTestVisible = true;
			}));


			return retVal;
		}

		/// <summary>
		/// Returns false only when the whole name equals one of these single-character strings,
		/// e.g. "*" or "/"; a longer name such as "a*b" returns true.
		/// </summary>
		private bool IsExtDoesNotContains(string m_name)
        {
			List<string> unsupportedlst = new List<string>()
			{
				"\a",
				"\b",
				"\f",
				"\n",
				"\r",
				"\t",
				"\v",
				"\0",
				"\\",
				"/",
				"*",
				"?",
				"\"",
				"<",
				">",
				"|"
			};

			if (!unsupportedlst.Contains(m_name))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Picks an icon by entry type: 1 gets the folder icon, 4 the drive icon and 0 the icon for
		/// the file's extension. Each icon is built once from the shell icon and then served from
		/// RemoteIconCollection.
		/// </summary>
		private ImageSource GetHostFileImage(string m_name, int nType)
		{
			ImageSource imgsrc;
			try
			{
				if (nType == 1)
				{
					if (RemoteIconCollection.ContainsKey("Folder"))
					{
						imgsrc = RemoteIconCollection["Folder"];
					}
					else
					{
						imgsrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(IconReader.GetDefaultFolderIcon(IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
						RemoteIconCollection.Add("Folder", imgsrc);
					}
					// Freezing makes the bitmap read-only so the UI thread can use it even though
					// it was created on the calling thread.
					imgsrc.Freeze();
					return imgsrc;
				}
				else if (nType == 4)
				{
					if (RemoteIconCollection.ContainsKey("Drive"))
					{
						imgsrc = RemoteIconCollection["Drive"];
					}
					else
					{
						imgsrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(IconReader.GetDefaultDriveIcon(IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
						RemoteIconCollection.Add("Drive", imgsrc);
					}
					imgsrc.Freeze();
					return imgsrc;
				}
				else if (nType == 0)
				{
					// The extension runs from the first dot, so "a.tar.gz" gives ".tar.gz". A name
					// with no dot makes Substring throw, and the swallowed exception leads to the
					// fallback icon below.
					string fileExt = m_name.Substring(m_name.IndexOf("."));

					if (RemoteIconCollection.ContainsKey(fileExt))
					{
						imgsrc = RemoteIconCollection[fileExt];
					}
					else
					{
						imgsrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(IconReader.IconFromExtension(fileExt, IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
						RemoteIconCollection.Add(fileExt, imgsrc);
					}
					imgsrc.Freeze();
					return imgsrc;
				}

			}
			catch(Exception e)
            {

            }

			//From Resource Images
			imgsrc = BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri("/Images/rpcfile.png", UriKind.RelativeOrAbsolute)).Stream);
			// Reached for any other type or after an exception above: the packaged rpcfile.png
			// resource is loaded and frozen, and it is not cached.
			imgsrc.Freeze();
			return imgsrc;

		}
		/// <summary>
		/// Same selection logic as GetHostFileImage, but it reads and fills localIconCollection
		/// instead of the remote cache.
		/// </summary>
		private ImageSource GetHostFileImage_O(string m_name, int nType)
		{
			ImageSource imgsrc;
			try
			{
				if (nType == 1)
				{
					if (localIconCollection.ContainsKey("Folder"))
					{
						imgsrc = localIconCollection["Folder"];
					}
					else
					{
						imgsrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(IconReader.GetDefaultFolderIcon(IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
						localIconCollection.Add("Folder", imgsrc);
					}
					imgsrc.Freeze();
					return imgsrc;
				}
				else if (nType == 4)
				{
					if (localIconCollection.ContainsKey("Drive"))
					{
						imgsrc = localIconCollection["Drive"];
					}
					else
					{
						imgsrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(IconReader.GetDefaultDriveIcon(IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
						localIconCollection.Add("Drive", imgsrc);
					}
					imgsrc.Freeze();
					return imgsrc;
				}
				else if (nType == 0)
				{
					string fileExt = m_name.Substring(m_name.IndexOf("."));

					if (localIconCollection.ContainsKey(fileExt))
					{
						imgsrc = localIconCollection[fileExt];
					}
					else
					{
						imgsrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(IconReader.IconFromExtension(fileExt, IconReader.IconSize.Small).ToBitmap().GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
						localIconCollection.Add(fileExt, imgsrc);
					}
					imgsrc.Freeze();
					return imgsrc;
				}

			}
			catch (Exception e)
			{

			}

			//From Resource Images
			imgsrc = BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri("/Images/rpcfile.png", UriKind.RelativeOrAbsolute)).Stream);
			imgsrc.Freeze();
			return imgsrc;

		}
		/// <summary>
		/// Only in the root listing ("\") is a colon appended to names without one, so a drive
		/// entry "C" is shown as "C:"; in any other path the name is returned unchanged.
		/// </summary>
		private string GetFolderName(string filePath, string m_name)
		{
			if (filePath == "\\")
			{
				if (!m_name.Contains(':'))
				{
					m_name += ":";
				}
			}

			return m_name;
		}
		/// <summary>
		/// Returns the size text unchanged when it parses to a value of 0 or more, and "NA" for
		/// null, empty or negative values. A non-numeric value makes Convert.ToInt64 throw, and
		/// this method does not catch it.
		/// </summary>
		private string GetHostFileSize(string lsize)
		{

			if (!String.IsNullOrEmpty(lsize))
			{
				long lresult = Convert.ToInt64(lsize);

				if (lresult >= 0)
				{
					return lsize;
				}

			}

			return "NA";

		}
		/// <summary>
		/// Returns the parsed byte count. Null, empty or unparsable text gives 0, while a negative
		/// value is passed through.
		/// </summary>
		private long GetHostFileSizeBytes(string lsize)
		{
			if (!String.IsNullOrEmpty(lsize))
			{
				if (!String.IsNullOrEmpty(lsize))
				{
					long lresult = 0;
					try
					{
						lresult = Convert.ToInt64(lsize);
					}
					catch (Exception e)
					{

					}

					return lresult;
				}
			}

			return 0;

		}
		/// <summary>
		/// The reply is a GZip stream; it is fully decompressed into memory and decoded as UTF-8.
		/// </summary>
		private string UnZipByteArrayToString(byte[] bytes)
		{
			using (var ms = new MemoryStream(bytes))
			using (var outputStream = new MemoryStream())
			{
				using (var deflateStream = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress))
					CopyTo(deflateStream, outputStream);



				return Encoding.UTF8.GetString(outputStream.ToArray()); ;
			}

		}
		/// <summary>
		/// Copies in 51200-byte chunks until Read returns 0, which is the end of the source stream.
		/// </summary>
		private void CopyTo(Stream src, Stream dest)
		{
			byte[] bytes = new byte[51200];
			int cnt;
			while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
			{
				dest.Write(bytes, 0, cnt);
			}
		}
		/// <summary>
		/// Reads length-prefixed packets until a length of 0 or less arrives and returns the
		/// packets joined, without the permission check of RecieveJsonByteArray.
		/// </summary>
		private byte[] RecieveJsonByteArray1()
		{
			List<byte> rawJsonData = new List<byte>();
			while (true)
			{
				byte[] bytes = new byte[4];
				SocketCommunication.GetInstance.Receive(ref bytes, 4, 0, 0);
				int length = BitConverter.ToInt32(bytes, 0);
				if (length <= 0)
				{
					break;
				}
				byte[] packetData = new byte[length];
				SocketCommunication.GetInstance.Receive(ref packetData, length, 0, 0);
				rawJsonData.AddRange(packetData);
			}

			return rawJsonData.ToArray();
		}

		/// <summary>
		/// Framing: each packet is a 4-byte length followed by that many bytes, and a length of 0
		/// or less ends the reply. The first length is read before the loop so that it can be
		/// checked for a permission error.
		/// </summary>
		private byte[] RecieveJsonByteArray(ref bool hostpathpermission)
		{
			List<byte> rawJsonData = new List<byte>();

			byte[] bytes = new byte[4];
			SocketCommunication.GetInstance.Receive(ref bytes, 4, -1, 0);
			int length = BitConverter.ToInt32(bytes, 0);

			if (App.ISHostMAC)
			{
				RPCFTLog.WriteLogFile("Length RECEIVED: " + length.ToString());

				// Only for a Mac host, -7 means the folder can't be read. A one-byte placeholder
				// is returned and the caller must check hostpathpermission instead of unzipping
				// it.
				if (length == -7)  // No permission to access Host folder
				{
					hostpathpermission = false;

					this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
					{
						CommonUtilityFunctions.ShowSmallMsgBox(this, Properties.strings.Message_GrantaccesstothisfolderfromyourremotemachinesSecurityPrivacypreferenceslocatedinSystemPreferencesFilesandFolders, 1, string.Empty);
					}));

					return new byte[1];
				}
			}

			// E.g. lengths 300, 120, 0 give a 420-byte result. If the first length is 0 or less,
			// the result is an empty array, which the caller's unzip cannot read.
			while (length > 0)
			{
				byte[] packetData = new byte[length];
				SocketCommunication.GetInstance.Receive(ref packetData, length, 0, 0);
				rawJsonData.AddRange(packetData);

				bytes = new byte[4];
				SocketCommunication.GetInstance.Receive(ref bytes, 4, 0, 0);
				length = BitConverter.ToInt32(bytes, 0);
			}

			return rawJsonData.ToArray();
		}
		/// <summary>
		/// Returns true when the text has anything outside ASCII letters, digits, "_", space, "'"
		/// and "-", or any OtherLetter or diacritic character. IsUnicodeSpecialString mirrors the
		/// result while at least one character is checked.
		/// </summary>
		public static bool IsSpecialCharacter(string hostDes, ref bool IsUnicodeSpecialString)
		{
			bool IsSPChar = false;
			bool SpecialUnicode = false;

			// "+" needs at least one character, so an empty string fails the match. Because the
			// loop then has nothing to visit, the method returns false and leaves
			// IsUnicodeSpecialString unchanged.
			Regex rgx1 = new Regex("^[a-zA-Z0-9_ '-]+$");

			if (!rgx1.IsMatch(hostDes))
			{
				IsSPChar = true;
			}

			// If the regex failed, IsSPChar makes the first character end the loop with true. E.g.
			// "José" fails the regex on "é" and returns true, while "Jo_1" returns false.
			foreach (char ch in hostDes.ToCharArray())
			{
				if ((char.GetUnicodeCategory(ch) == UnicodeCategory.OtherLetter)
					|| IsSPChar
					|| IsLetterWithDiacritics(ch))
				{
					SpecialUnicode = true;
					IsUnicodeSpecialString = true;
					break;
				}

				SpecialUnicode = false;
				IsUnicodeSpecialString = false;
			}

			return SpecialUnicode;

		}
		/// <summary>
		/// A connection is started only when the app received four or more arguments; otherwise
		/// this call does nothing.
		/// </summary>
		public void initializeSocket()
		{
			if (App.TestingLogEnable)
			{
				RPCFTLog.WriteLogFile("initializeSocket: No of Arguements: " + App.NoOfArguements.ToString() + ", conn: " + App.connType.ToString());
			}
			if (App.NoOfArguements >= 4)
			{
				StartConnection(false);
				RPCFTLog.WriteLogFile("StartConnection 2");
			}
		}
		/// <summary>
		/// Shows the centre status panel with the given text, marshalled to the UI thread.
		/// </summary>
		public void UpdateErrorMessage(string strText)
		{

            
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
			{
				CenterDropStatus.Visibility = Visibility.Visible;
				DnDCenterProgress.Text = strText;
            }));

		}
		/// <summary>
		/// Reacts to the status by substring match against the localized texts, so one message can
		/// trigger several of the blocks below. The last step always shows the text in Comments.
		/// </summary>
		public void UpdateProgress(string strText)
		{
			if (strText.Contains(Properties.strings.Text_Acquiringfiledetails))
			{
				this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
				{
					FTGrid.IsEnabled = false;
					FTGrid.Opacity = 0.3;
				}));
			}

			

				if (strText.Contains(Properties.strings.Text_Filetransferaborted) || strText.Contains(Properties.strings.Text_error)) //if filetransfer aborted or error occured after abort
			{
				FTP_Close();

			}

			// A skipped transfer resets the override and skip flags, both plain and _VTH, and
			// bOverrideCancelled to their default values.
			if (strText.Contains(Properties.strings.Text_SkippedtheFiletransfer))
			{
					isRemAllChkdForOvrride = false;
					remDlgResultForOvrride = true;
					isRemAllChkdForSkip = false;
					remDlgResultForskip = true;
					isRemAllChkdForOvrride_VTH = false;
					remDlgResultForOvrride_VTH = true;
					isRemAllChkdForSkip_VTH = false;
					remDlgResultForskip_VTH = true;
					bOverrideCancelled = false;
			}

			// Any final status hides the progress bar and restores the grid that the
			// acquiring-details status disabled and dimmed to 0.3 opacity.
			if (strText.Contains(Properties.strings.Text_error) || strText.Contains(Properties.strings.Text_SkippedtheFiletransfer) ||
			   strText.Contains(Properties.strings.Text_SkippedFiletransfer) || strText.Contains(Properties.strings.Text_Filetransferaborted) ||
			   strText.Contains(Properties.strings.Text_Filetransfercomplete) || strText.Contains(Properties.strings.Text_Filetransfersuccessfullycompleted))
			{
				this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
				{
					FTP_Close();
					FTGrid.IsEnabled = true;
					FTGrid.Opacity = 1;
				}));
			}


			this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
			{
				Comments.Text = strText;
			}));

		}
		/// <summary>
		/// Hides the transfer progress bar on the UI thread; it is safe to call more than once.
		/// </summary>
		public void FTP_Close()
		{
			
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
			{
				this.FTProgress.Visibility = Visibility.Collapsed;
			}));
		}
		/// <summary>
		/// Re-lists the remote folder currently in RPCConstants.RightSourcePath on the UI thread
		/// and passes wait through.
		/// </summary>
		public void UpdateRemoteList(bool wait = false)
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
			{
				RefreshRemoteFolderListing(RPCConstants.RightSourcePath, wait);
			}));
		}
		public void UpdateArrow()
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}));
		}
		/// <summary>
		/// Re-lists the local folder in RPCConstants.LeftSourcePath on the UI thread.
		/// </summary>
		public void UpdateLocalList()
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(() =>
			{
				RefreshFolderListing(RPCConstants.LeftSourcePath);
			}));
		}
		/// <summary>
		/// Any non-empty message closes both web sockets, even when the text repeats. Only the
		/// empty message leaves them open.
		/// </summary>
		public void UpdateConnectionStatus(string msg)
		{

			try
			{
				if (msg != "")
				{
					if (webSock != null)
					{
						webSock.CloseConnection();
					}
                    if (webSock2 != null)
                    {
						webSock2.CloseConnection();
					}
				}

				// A message equal to the last one shown is not posted again.
				if (previousmsg == msg)
				{
					return;
				}
					// BeginInvoke queues the update without waiting for it, so previousmsg is set
					// before the text actually appears.
					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new MethodInvoker(() =>
					{
						ReconnectionMessage.Text = msg;

					}));
					previousmsg = msg;
			}
			catch (Exception e)
			{
				RPCFTLog.WriteLogFile(" Exception while updating connection status : " + e.Message);
			}
		}
	}
}
