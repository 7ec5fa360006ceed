/*
 * Lists a remote directory over the shared socket connection and shows the result in the
 * right-hand pane of a WPF window, alongside small helpers that move status, progress, cursor and
 * refresh work onto the UI dispatcher. ListFiles sends a type byte, a length and a path, then
 * reads packets until a record of type 3 arrives. It cuts each packet into 792-byte records and
 * turns them into FolderItem entries in RFoldersList, RFilesList and RightFolderList. Icons are
 * cached in localIconCollection. A socket failure closes the transport, may start
 * SuiteReconnectionThread and goes through ExecuteWithDelay before any retry.
 */
#region using directives

using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Interop;

using System.IO.Pipes;
using System.Text;

using System.Threading;
using System.Net.Sockets;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using GongSolutions.Wpf.DragDrop;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;

using System.Reflection;
using System.Windows.Media.Animation;
using Spire.Pdf;
using Spire.Pdf.Graphics;
using ObbeZa.Properties;
using WebSocketClient;
using WebSocketClient_Con2;
using Newtonsoft.Json.Linq;
using MethodInvoker = System.Windows.Forms.MethodInvoker;
#endregion
namespace ObbeZa
{
	public partial class Browser : Window, INotifyPropertyChanged, IDropTarget
	{
		/// <summary>
		/// Returns true only when a full listing ends with a type-3 record and no exception. A
		/// SocketException or ObjectDisposedException resends the whole request until
		/// ExecuteWithDelay returns true, and the method then returns false. Any other exception
		/// stops at once and returns false. The method calls Dispatcher.Invoke for every UI change,
		/// so it runs off the UI thread.
		/// </summary>
		bool ListFiles(string filePath, bool wait = false)
		{
			// bRes is the return value, bRetry drives the outer retry loop, and retrycnt is handed
			// by ref to ExecuteWithDelay, which counts attempts across passes.
			bool bRes = false;
			bool bRetry = true;
			int retrycnt = 0;
			// These running totals feed the item-count label, which is rewritten after every
			// packet.
			int Foldercount = 0,FileCount = 0;
			// The top panel and top bar stay disabled for the whole call and are re-enabled after
			// the retry loop, whether the listing succeeded or not.
			this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
			{
				RightTopPanel.IsEnabled = false;
				RightTopTopbar.IsEnabled = false;
			}));
			
			// Fresh collections replace the previous listing's entries, so items from an earlier
			// folder never mix with the new ones.
			RFilesList = new ObservableCollection<FolderItem>();
			RFoldersList = new ObservableCollection<FolderItem>();			
			// Each retry pass starts over: it resends the request and rebuilds the visible list.
			do
			{
				this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
				{
					// The cursor changes only if it is currently Arrow, so other overrides are
					// left alone. The later resets likewise restore Arrow only while the cursor is
					// still Wait.
					if (Mouse.OverrideCursor == Cursors.Arrow)
					{
						Mouse.OverrideCursor = Cursors.Wait;
					}
					RightFolderListing.IsHitTestVisible = false;
				}));
				try
				{
					// Starts at the end value, so the packet loop stops after one pass if parsing
					// fails before any record overwrites it.
					int nType = 3;
					
					if (remoteFileList != null)
					{
						remoteFileList.Clear();
					}
					else
					{
						remoteFileList = new List<FileAttributeStruct>();
					}
					
					// Ensures a trailing separator, so "C:\Users" becomes "C:\Users\". An empty
					// path becomes "\", which is the root case checked when names are stored.
					if (!filePath.EndsWith("\\"))
						filePath = filePath + "\\";
					
					// The request is framed as one byte with value 6, a 4-byte length, then the
					// path. The three Send calls must keep this order.
					byte[] type = new byte[1];
					type[0] = 6;

					// path to send
					byte[] buffer2;
					// The length sent below is the UTF-8 byte count, not the character count. For
					// example, "é\" is 2 characters but 3 bytes.
					buffer2 = System.Text.Encoding.UTF8.GetBytes(filePath);

					// path length payload
					byte[] length = BitConverter.GetBytes(buffer2.Length);
					SocketCommunication.GetInstance.Send(type, 1, 0);
					SocketCommunication.GetInstance.Send(length, 4, 0);
					SocketCommunication.GetInstance.Send(buffer2, buffer2.Length, 0);

					// Folder-up and hostToViewer are blocked while records arrive. The visible
					// list is cleared on the UI thread before any new items are added.
					this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
					{
						RemoteFolderUp.IsHitTestVisible = false;
						hostToViewer.IsEnabled = false;
						RightFolderList.Clear();
					}));

					// receive files info packet
					do
					{
						// Each pass of this loop reads one packet. hStruct is renewed per packet,
						// so its nType reflects only records from this packet.
						HtoVStruct hStruct = new HtoVStruct();
						byte[] lenArray = new byte[4];
						int nLen = 0;
						byte[] receivedBytes;
						// Connection types 1 and 3, and hosts flagged ISHostMAC, send a 4-byte
						// length before each packet. Other types are read as fixed 59400-byte
						// packets. The wait flag changes only the Receive arguments and which
						// message box style is used.
						if (wait)
						{							
                            if (App.connType == 1 || App.connType == 3 || App.ISHostMAC)
							{
								SocketCommunication.GetInstance.Receive(ref lenArray, 4, -1, 0);
								nLen = BitConverter.ToInt32(lenArray, 0);
								if (App.TestingLogEnable)
									RPCFTLog.WriteLogFile("wait length RECEIVED: " + nLen);
								// A length of -7 shows the grant-access message in a small message
								// box.
								if (nLen < 0)
								{
									if (nLen == -7)
									{
										this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
										{
											CommonUtilityFunctions.ShowSmallMsgBox(this, strings.Message_GrantaccesstothisfolderfromyourremotemachinesSecurityPrivacypreferenceslocatedinSystemPreferencesFilesandFolders, 1);
										}));
									}
								}
								receivedBytes = new byte[nLen];
								SocketCommunication.GetInstance.Receive(ref receivedBytes, nLen, 0, 0);
							}
							else
							{
								// 59400 is exactly 75 records of 792 bytes each.
								nLen = 59400;
								receivedBytes = new byte[nLen];
								SocketCommunication.GetInstance.Receive(ref receivedBytes, nLen, -1, 0);
							}
						}
						else
						{
							if (App.connType == 1 || App.connType == 3 || App.ISHostMAC)
							{
								SocketCommunication.GetInstance.Receive(ref lenArray, 4, 0, 0);
								nLen = BitConverter.ToInt32(lenArray, 0);
								if (App.TestingLogEnable)
									RPCFTLog.WriteLogFile("nowait length RECEIVED: " + nLen);
								// Same -7 handling as the wait path, but it uses the regular
								// message box.
								if (nLen < 0)
								{
									if (nLen == -7)
									{
										this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
										{
											CommonUtilityFunctions.ShowMsgBox(this, strings.Message_GrantaccesstothisfolderfromyourremotemachinesSecurityPrivacypreferenceslocatedinSystemPreferencesFilesandFolders, 1);
										}));
									}
								}
							}
							else
							{
								nLen = 59400;
							}
							receivedBytes = new byte[nLen];
							SocketCommunication.GetInstance.Receive(ref receivedBytes, nLen, 0, 0);					
						}
						try
						{
							// The packet is walked as consecutive 792-byte records, and the offset
							// advances by the bytes actually copied.
							int receivedBytesOffset = 0;
							do
							{
								int size;
								byte[] buffer;
								try
								{
									// A new zeroed buffer for every record means a short final
									// slice is padded with zeros, not leftovers from the previous
									// record.
									buffer = new byte[792];

									// Worked example: a 1600-byte packet yields slices of 792, 792
									// and 16 bytes. If the packet is empty, the single pass copies
									// 0 bytes.
									size = Math.Min(buffer.Length, receivedBytes.Length - receivedBytesOffset);
									System.Buffer.BlockCopy(receivedBytes, receivedBytesOffset, buffer, 0, size);

									// byte array to structure
									DeSerialize(buffer, ref hStruct);                               
									// A zero-length slice only happens for an empty packet.
									// Forcing type 3 ends the listing instead of looping on empty
									// reads.
									if (0 == size)
									{
										//when we reach the end we set the nType to end of files
										hStruct.nType = 3;
									}
									// received Bytes for the next step
									receivedBytesOffset += size;
									if (receivedBytesOffset > receivedBytes.Length)
									{
										break;
									}
								}
								catch (Exception excep)
								{
									RPCFTLog.WriteLogFile("incomingOffset " + receivedBytesOffset + " length: " + receivedBytes.Length);
									RPCFTLog.WriteLogFile("Exception while struct parsing " + excep.ToString());
									// After a parse failure, one record width is skipped and
									// `continue` jumps to the loop condition, so the remaining
									// records are still tried.
									receivedBytesOffset += 792;
									continue;
								}
								// The outer packet loop tests this copy, so the last record parsed
								// decides whether more packets are read.
								nType = hStruct.nType;
								// Types 1 and 4 become folder entries, type 0 becomes a file
								// entry, and type 3 stops parsing. Any other type is ignored.
								if (1 == hStruct.nType || 4 == hStruct.nType)
								{
									
									// Names containing control characters or any of \ / * ? " < >
									// | are dropped entirely and are not counted.
									if (!hStruct.m_name.ToString().Contains("\a") &&
										!hStruct.m_name.ToString().Contains("\b") &&
										!hStruct.m_name.ToString().Contains("\f") &&
										!hStruct.m_name.ToString().Contains("\n") &&
										!hStruct.m_name.ToString().Contains("\r") &&
										!hStruct.m_name.ToString().Contains("\t") &&
										!hStruct.m_name.ToString().Contains("\v") &&
										!hStruct.m_name.ToString().Contains("\0") &&
										!hStruct.m_name.ToString().Contains("\\") &&
										!hStruct.m_name.ToString().Contains("/") &&
										!hStruct.m_name.ToString().Contains("*") &&
										!hStruct.m_name.ToString().Contains("?") &&
										!hStruct.m_name.ToString().Contains("\"") &&
										!hStruct.m_name.ToString().Contains("<") &&
										!hStruct.m_name.ToString().Contains(">") &&
										!hStruct.m_name.ToString().Contains("|"))
									{
										FolderItem fi = new FolderItem();
										fi.Path = WindowsPath(hStruct.m_FullPath.ToString());
										fi.isFolder = true;
										// For hosts with m_iFTHostVersion of 1 or more, the icon
										// follows the record type: 1 gets the folder icon and 4
										// the drive icon. Older hosts are judged by path length
										// instead.
										if (App.m_iFTHostVersion >= 1)
										{
											if (nType == 1)
											{
												ImageSource bitmapSource;
												// Icons are cached by key ("Folder", "Drive" or a
												// file extension), so each shell icon is converted
												// once. Freezing makes the ImageSource usable from
												// this non-UI thread.
												if (localIconCollection.ContainsKey("Folder"))
												{
													bitmapSource = localIconCollection["Folder"];
												}
												else
												{
													bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultFolderIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
																				   IntPtr.Zero,
																				   System.Windows.Int32Rect.Empty,
																				   BitmapSizeOptions.FromEmptyOptions());
													bitmapSource.Freeze();
													localIconCollection.Add("Folder", bitmapSource);
												}
												bitmapSource.Freeze();
												fi.Image = bitmapSource;
											}
											else
											{
												ImageSource bitmapSource;
												if (localIconCollection.ContainsKey("Drive"))
												{
													bitmapSource = localIconCollection["Drive"];
												}
												else
												{
													bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultDriveIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
																				   IntPtr.Zero,
																				   System.Windows.Int32Rect.Empty,
																				   BitmapSizeOptions.FromEmptyOptions());
													localIconCollection.Add("Drive", bitmapSource);
												}
												bitmapSource.Freeze();
												fi.Image = bitmapSource;
											}
										}
										else
										{
											// A path shorter than 3 characters, such as "C:", gets
											// the drive icon. Anything longer, such as "C:\A",
											// gets the folder icon.
											if (fi.Path.ToString().Length < 3)
											{
												ImageSource bitmapSource;
												if (localIconCollection.ContainsKey("Drive"))
												{
													bitmapSource = localIconCollection["Drive"];
												}
												else
												{
													bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultDriveIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
																				   IntPtr.Zero,
																				   System.Windows.Int32Rect.Empty,
																				   BitmapSizeOptions.FromEmptyOptions());
													localIconCollection.Add("Drive", bitmapSource);
												}
												bitmapSource.Freeze();
												fi.Image = bitmapSource;
											}
											else
											{
												ImageSource bitmapSource;
												if (localIconCollection.ContainsKey("Folder"))
												{
													bitmapSource = localIconCollection["Folder"];
												}
												else
												{
													bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.GetDefaultFolderIcon(Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
																				   IntPtr.Zero,
																				   System.Windows.Int32Rect.Empty,
																				   BitmapSizeOptions.FromEmptyOptions());
													bitmapSource.Freeze();
													localIconCollection.Add("Folder", bitmapSource);
												}
												bitmapSource.Freeze();
												fi.Image = bitmapSource;
											}
										}
										// When listing the root "\", names without a colon get one
										// appended, so "C" is shown as "C:".
										if (filePath == "\\" && !hStruct.m_name.Contains(':'))
										{
											hStruct.m_name = hStruct.m_name + ":";
										}
										fi.Folder = hStruct.m_name.ToString();
										fi.ModifiedDate = hStruct.m_lmd;
										// The bound collections are changed only on the UI thread.
										// Each folder goes both into the folder-only list and into
										// the combined visible list.
										Application.Current.Dispatcher.Invoke(new Action(() =>
										{
											RFoldersList.Add(fi);
											RightFolderList.Add(fi);
										}));
										Foldercount++;
									}
								}
								else if (0 == hStruct.nType)
								{
									
									if (!hStruct.m_name.ToString().Contains("\a") &&
										!hStruct.m_name.ToString().Contains("\b") &&
										!hStruct.m_name.ToString().Contains("\f") &&
										!hStruct.m_name.ToString().Contains("\n") &&
										!hStruct.m_name.ToString().Contains("\r") &&
										!hStruct.m_name.ToString().Contains("\t") &&
										!hStruct.m_name.ToString().Contains("\v") &&
										!hStruct.m_name.ToString().Contains("\0") &&
										!hStruct.m_name.ToString().Contains("\\") &&
										!hStruct.m_name.ToString().Contains("/") &&
										!hStruct.m_name.ToString().Contains("*") &&
										!hStruct.m_name.ToString().Contains("?") &&
										!hStruct.m_name.ToString().Contains("\"") &&
										!hStruct.m_name.ToString().Contains("<") &&
										!hStruct.m_name.ToString().Contains(">") &&
										!hStruct.m_name.ToString().Contains("|"))
									{
										FolderItem newEntry = new FolderItem();
										try
										{
											// The extension runs from the first dot, so "a.tar.gz"
											// gives ".tar.gz". A name with no dot makes IndexOf
											// return -1, Substring throws, and the catch below
											// supplies the default icon.
											string ext = hStruct.m_name.Substring(hStruct.m_name.IndexOf("."));
											ImageSource bitmapSource;
											if (localIconCollection.ContainsKey(ext))
											{
												bitmapSource = localIconCollection[ext];
											}
											else
											{
												bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(Etier.IconHelper.IconReader.IconFromExtension(ext, Etier.IconHelper.IconReader.IconSize.Small).ToBitmap().GetHbitmap(),
																		   IntPtr.Zero,
																		   System.Windows.Int32Rect.Empty,
																		   BitmapSizeOptions.FromEmptyOptions());
												localIconCollection.Add(ext, bitmapSource);
											}
											bitmapSource.Freeze();
											newEntry.Image = bitmapSource;
										}
										catch (Exception)
										{
											// The fallback icon is loaded from the application's
											// resources whenever the extension or shell-icon
											// lookup throws.
											ImageSource imgSrc = BitmapFrame.Create(Application.GetResourceStream(new Uri("/Images/rpcfile.png", UriKind.RelativeOrAbsolute)).Stream);
											imgSrc.Freeze();
											newEntry.Image = imgSrc;
										}
										try
										{
											// A negative size is shown as "NA" with 0 bytes. A
											// non-numeric size makes Convert.ToInt64 throw and the
											// error is only logged, leaving Size unset. An empty
											// size is logged and skipped.
											if (!String.IsNullOrEmpty(hStruct.lsize))
											{												
												if (Convert.ToInt64(hStruct.lsize) < 0)
												{
													newEntry.Size = "NA";
													newEntry.SizeInBytes = 0;
												}
												else
												{
													newEntry.Size = hStruct.lsize.ToString();
													try
													{
														newEntry.SizeInBytes = Convert.ToInt64(hStruct.lsize);
													}
													catch (Exception)
													{
													}
												}
											}
											else
											{
												RPCFTLog.WriteLogFile("hv.lsize is null or empty");
											}
										}
										catch (Exception ex)
										{
											RPCFTLog.WriteLogFile("Unable to get size: " + hStruct.lsize.ToString() + "Error: " + ex.ToString());
										}
										newEntry.Path = WindowsPath(hStruct.m_FullPath.ToString());
										newEntry.isFolder = false;
										if (filePath == "\\" && !hStruct.m_name.Contains(':'))
										{
											hStruct.m_name = hStruct.m_name + ":";
										}
										newEntry.Folder = hStruct.m_name.ToString();
										newEntry.ModifiedDate = hStruct.m_lmd.ToString();
										// Files go into the combined visible list and the
										// file-only list on the UI thread, just as folders do.
										Application.Current.Dispatcher.Invoke(new Action(() =>
										{
											RightFolderList.Add(newEntry);
											RFilesList.Add(newEntry);
										}));
										FileCount++;
									}
								}
								else if (3 == hStruct.nType)
								{
									break;
								}
							} while (receivedBytesOffset < receivedBytes.Length);                       
						}
						catch (Exception ex)
						{
							RPCFTLog.WriteLogFile("Exception while receiving: " + ex.ToString());
						}
						// Only the packet containing the end record triggers the list refresh and
						// gives back the normal cursor and clicks on the list.
						if (3 == hStruct.nType)
						{
							RefreshRemoteListview(hStruct.nType);
							this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() => 
							{
								if (Mouse.OverrideCursor == Cursors.Wait)
								{
									Mouse.OverrideCursor = Cursors.Arrow;
								}
								RightFolderListing.IsHitTestVisible = true;
							}));
						}
						// The count label is rewritten after every packet, so multi-packet
						// listings show growing totals. For example, 3 folders and no files shows
						// only the folder part, and neither shows the no-files text.
						this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
						{
							if (Foldercount > 0 && FileCount > 0)
							{
								RemoteItemCountDis.Text = Foldercount + " " + strings.Text_Folders + ", " + FileCount + " " + strings.Text_Files;
							}
							else if (Foldercount > 0)
							{
								RemoteItemCountDis.Text = Foldercount + " " + strings.Text_Folders;
							}
							else if (FileCount > 0)
							{
								RemoteItemCountDis.Text = FileCount + " " + strings.Text_Files;
							}
							else
							{
								RemoteItemCountDis.Text = strings.Text_NoFilesorFolders;
							}
						}));
					} while (nType != 3);
					// This point is reached only after a type-3 record ended the packet loop
					// without an exception.
					bRes = true;
					bRetry = false;
				}
				catch (SocketException exs)
				{
					// Outside a suite launch, the break is reported over ClientPipe. The transport
					// is then closed according to connType: types 1 and 3 shut down and close
					// handler, types 2 and 4 close webSock.
					if (!App.suiteLaunch)
					{
						ClientPipe.WriteMessage("105|network break down");
						RPCFTLog.WriteLogFile("network break down....." + exs.ToString());
					}
					if (App.connType == 1 || App.connType == 3) //TCP
					{
						if (handler != null)
						{
							try
							{
								handler.Shutdown(SocketShutdown.Both);
							}
							catch (Exception exShut)
							{
								RPCFTLog.WriteLogFile("Socket shutdown in ListFiles.... " + exShut.Message);
							}
							handler.Close();
						}
					}
					else if (App.connType == 2 || App.connType == 4) //WS
					{
						if (webSock != null)
						{
							webSock.CloseConnection();
						}
					}
					RPCFTLog.WriteLogFile("Socket Exception in ListFiles.... " + exs.ToString());
					// The connection is marked down and the failure text is shown.
					// UpdateConnectionStatus with a non-empty message also closes both web
					// sockets.
					Connectionestablished = false;
					UpdateConnectionStatus(strings.ReconnectionMessage_Connectionfailed);
					bool bReconnect = SocketCommunication.GetInstance.CheckIfConnected();
					if (App.TestingLogEnable)
						RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + bReconnect.ToString());
					// A reconnection thread is started only in a suite launch, when no suite
					// reconnect is flagged and the socket reports disconnected. It is created only
					// if none exists or the previous one has finished, so at most one runs at a
					// time.
					if (App.suiteLaunch && (!App.SuiteReconnect) && !bReconnect)
					{
						if (SuiteReconnectionThread == null)
						{
							RPCFTLog.WriteLogFile("Suite Reconnection...");
							SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
							if (SuiteReconnectionThread != null)
							{
								SuiteReconnectionThread.Start();
							}
						}
						else if (SuiteReconnectionThread.IsAlive == false)
						{
							RPCFTLog.WriteLogFile("Suite reconnection...");
							SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
							if (SuiteReconnectionThread != null)
							{
								SuiteReconnectionThread.Start();
							}
						}
						else
						{
							RPCFTLog.WriteLogFile("Suite reconnection - Active");
						}
					}

					// A true result from ExecuteWithDelay ends retrying with false. Otherwise the
					// loop repeats while bRetry, which it receives by ref, stays true.
					if (ExecuteWithDelay(ref bRetry, ref retrycnt))
					{						
						bRes = false;
						RPCFTLog.WriteLogFile("Connection failed...Retried in Listing Remote Files");
						break;
					}
				}
				catch (ObjectDisposedException exOds)
				{
					// This handler does the same teardown, status update, reconnection and retry
					// steps as the SocketException case.
					if (!App.suiteLaunch)
					{
						ClientPipe.WriteMessage("105|network break down");
						RPCFTLog.WriteLogFile("network break down....." + exOds.ToString());
					}
					if (App.connType == 1 || App.connType == 3) //TCP
					{
						if (handler != null)
						{
							try
							{
								handler.Shutdown(SocketShutdown.Both);
							}
							catch (Exception exShut)
							{
								RPCFTLog.WriteLogFile("Socket shutdown in ListFiles.... " + exShut.Message);
							}
							handler.Close();
						}
					}
					else if (App.connType == 2 || App.connType == 4) //WS
					{
						if (webSock != null)
						{
							webSock.CloseConnection();
						}
					}
					RPCFTLog.WriteLogFile("Socket Exception in ListFiles.... " + exOds.ToString());
					Connectionestablished = false;
					UpdateConnectionStatus(strings.ReconnectionMessage_Connectionfailed);
					bool bReconnect = SocketCommunication.GetInstance.CheckIfConnected();
					if (App.TestingLogEnable)
						RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch.ToString() + " IsReconnecting: " + App.SuiteReconnect.ToString() + " SocketConnected: " + bReconnect.ToString());
					if (App.suiteLaunch && (!App.SuiteReconnect) && !bReconnect)
					{
						if (SuiteReconnectionThread == null)
						{
							RPCFTLog.WriteLogFile("Suite Reconnection...");
							SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
							if (SuiteReconnectionThread != null)
							{
								SuiteReconnectionThread.Start();
							}
						}
						else if (SuiteReconnectionThread.IsAlive == false)
						{
							RPCFTLog.WriteLogFile("Suite reconnection...");
							SuiteReconnectionThread = new Thread(new ThreadStart(StartSuiteReconnection));
							if (SuiteReconnectionThread != null)
							{
								SuiteReconnectionThread.Start();
							}
						}
						else
						{
							RPCFTLog.WriteLogFile("Suite reconnection - Active");
						}
					}

					if (ExecuteWithDelay(ref bRetry, ref retrycnt))
					{
						bRes = false;
						RPCFTLog.WriteLogFile("Connection failed...Retried in Listing Remote Files");
						break;
					}
				}
				catch (Exception ex)
				{
					// Any other failure ends without a retry, and the listing built so far stays
					// visible.
					bRetry = false;
					RPCFTLog.WriteLogFile("Exception in ListFiles.... " + ex.ToString());
					bRes = false;
				}
			}
			while (bRetry);
			
			// SaveDirectory runs after every outcome, including failed listings.
			SaveDirectory();
			// Restores the controls disabled at the start and returns the cursor to Arrow if it is
			// still Wait.
			this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
			{
				RightTopPanel.IsEnabled = true;
				RightTopTopbar.IsEnabled = true;
				if (Mouse.OverrideCursor == Cursors.Wait)
				{
					Mouse.OverrideCursor = Cursors.Arrow;
				}
				RemoteFolderUp.IsHitTestVisible = true;
				RightFolderListing.IsHitTestVisible = true;
			}));		
			return bRes;
		}
		/// <summary>
		/// Opens the connection only when at least four launch arguments were counted. With fewer
		/// arguments nothing happens.
		/// </summary>
		public void initializeSocket()
		{
			if (App.TestingLogEnable)
				RPCFTLog.WriteLogFile("initializeSocket: No of Arguements: " + App.NoOfArguements + ", conn: " + App.connType);
			if (App.NoOfArguements >= 4)
			{
				StartConnection(false);
			}
		}
		
		/// <summary>
		/// Shows the centre status area with the given text. It is safe to call from any thread
		/// because the work is done through the dispatcher.
		/// </summary>
		public void UpdateErrorMessage(string strText)
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
			{
				CenterDropStatus.Visibility = Visibility.Visible;
				DnDCenterProgress.Text = strText;
			}));
		}
		/// <summary>
		/// Reacts to progress text by substring matches against localized strings, so a message
		/// that merely contains a keyword also triggers the branch. The checks run in a fixed order
		/// and Comments.Text is always set last.
		/// </summary>
		public void UpdateProgress(string strText)
		{
			if (strText.Contains(strings.Text_Acquiringfiledetails))
			{
				this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
				{
					// While file details are being acquired, the transfer grid is disabled and
					// dimmed to 30% opacity. It stays that way until a finishing message arrives.
					FTGrid.IsEnabled = false;
					FTGrid.Opacity = 0.3;
				}));
			}

			if (strText.Contains(strings.Text_Filetransferaborted) ||
				strText.Contains(strings.Text_error))
			{
				FTP_Close();
			}
		
			if (strText.Contains(strings.Text_SkippedtheFiletransfer))
			{
				// A skipped transfer resets the all-checked flags to false and the dialog results
				// to true in both directions, and clears bOverrideCancelled.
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

			// Any finishing message (error, skip, abort or completion) hides the progress control
			// and brings the grid back to full opacity and enabled.
			if (strText.Contains(strings.Text_error) || 
				strText.Contains(strings.Text_SkippedtheFiletransfer) ||
				strText.Contains(strings.Text_SkippedFiletransfer) ||
				strText.Contains(strings.Text_Filetransferaborted) ||
				strText.Contains(strings.Text_Filetransfercomplete) ||
				strText.Contains(strings.Text_Filetransfersuccessfullycompleted))
			{
				this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
				{
					FTP_Close();
					FTGrid.IsEnabled = true;
					FTGrid.Opacity = 1.0;
				}));
			}
			
			this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
				{
					Comments.Text = strText;
 
				}));
		}
		/// <summary>
		/// Collapses the progress control. Because it marshals through the dispatcher, it can be
		/// called from the UI thread or a worker thread.
		/// </summary>
		public void FTP_Close()
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
			{
				this.FTProgress.Visibility = Visibility.Collapsed;
			}));
		}
		/// <summary>
		/// Refreshes the remote pane at JALVERAConstants.RightSourcePath on the UI thread and
		/// passes the wait flag through.
		/// </summary>
		public void UpdateRemoteList(bool wait=false)
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
			{
				RefreshRemoteFolderListing(JALVERAConstants.RightSourcePath, wait);
			}));
		}
		/// <summary>
		/// Sets the Arrow cursor unconditionally, unlike the listing code, which only replaces
		/// Wait.
		/// </summary>
		public void UpdateArrow()
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
			{
				Mouse.OverrideCursor=Cursors.Arrow;
			}));
		}
		/// <summary>
		/// Refreshes the local pane at JALVERAConstants.LeftSourcePath on the UI thread.
		/// </summary>
		public void UpdateLocalList()
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
			{
				RefreshFolderListing(JALVERAConstants.LeftSourcePath);
			}));
		}

		public void UpdateConnectionStatus(string msg)
		{
			try
			{
				// Any non-empty message closes both web socket connections, even when the text
				// repeats the previous one. An empty message leaves them open.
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

				// Identical consecutive messages skip the UI update. previousmsg is stored right
				// away, before the queued BeginInvoke has applied the text.
				if (previousmsg == msg)
					return;
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Delegate)new MethodInvoker(() =>
				{
					ReconnectionMessage.Text = msg;
				}));
				previousmsg = msg;
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile(" Exception while updating connection status : " + ex.Message);
			}
		}

	}
}
