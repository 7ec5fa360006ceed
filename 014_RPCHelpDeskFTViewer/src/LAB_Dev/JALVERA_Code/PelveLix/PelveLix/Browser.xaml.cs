/*
 * Drives the browser window's two panes: the left pane works on the local file system and the
 * right pane on a remote machine reached through SocketCommunication. Remote deletion sends a
 * length-prefixed request and reads back a status word. On socket failure, both the delete path
 * and the remote folder-open path tear down the LAN handler or WAN web socket, mark the connection
 * lost, may start a suite reconnection thread, and let ExecuteWithDelay decide on retries. Rename
 * takes two steps: F2 or the context action switches the matching EditableTextBlock into edit mode
 * and widens the name column, then Enter inside that editor commits the rename and resets the
 * column. Letter and digit keys jump through each listing with wrap-around. Flags such as
 * waitBeforeClose, App.IsWebSocket1Free, LeftEdit and ignoreEnter are shared between these
 * handlers to mark busy periods and keep one key press from acting twice.
 */
#region file. A variety of  using.
using CbtHook;
using Borgstrup.EditableTextBlock;
using GongSolutions.Wpf.DragDrop;
using Newtonsoft.Json;
using ObbeZa.Properties;
using WebSocketClient;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
#endregion file. A variety of  using.

namespace ObbeZa
{
public partial class Browser : Window, INotifyPropertyChanged, IDropTarget
{
	/// <summary>
	/// Deletes a named item on the remote side and returns 1 when the peer confirms, 0 otherwise.
	/// It writes one header byte, then the 4-byte length of the UTF-8 name in the machine's byte
	/// order, then the name bytes, and reads back a 4-byte status that counts as success only when
	/// it equals 9. waitBeforeClose stays true for the whole exchange.
	/// </summary>
	private int RemoteDeleteFileAsyncOptimized(string name)
	{
		int result = 0;
		// retry starts true so the body runs at least once. Any reply, or a non-network exception,
		// clears it; socket and disposed-object failures leave it set so ExecuteWithDelay decides
		// whether to try again.
		bool retry = true;
		int retryCount = 0;
		waitBeforeClose = true;
		do
		{
			try
			{
				byte[] sendMessageHeader = new byte[1]
				{
					4
				};
				// The length prefix counts bytes, not characters: "é.txt" is 5 characters but 6
				// UTF-8 bytes, so nameLength is 6.
				byte[] bytes = Encoding.UTF8.GetBytes(name);
				int nameLength = bytes.Length;
				// The sends go in this order so that the length prefix always precedes the name
				// bytes it sizes.
				SocketCommunication.GetInstance.Send(sendMessageHeader, 1, 0);
				SocketCommunication.GetInstance.Send(BitConverter.GetBytes(nameLength), 4, 0);
				SocketCommunication.GetInstance.Send(bytes, nameLength, 0);
				byte[] buf = new byte[4];
				// Blocks for exactly four status bytes; BitConverter reads them in the same
				// machine byte order used for the length.
				SocketCommunication.GetInstance.Receive(ref buf, 4, 0, 0);
				if (BitConverter.ToInt32(buf, 0) == 9)
				{
					waitBeforeClose = false;
					result = 1;
				}
				else
				{
					// A status other than 9 is still a definite answer, so it shows the
					// retry-style message box and ends the loop without retrying.
					RPCFTLog.WriteLogFile("Remote Delete File failed RemoteDeleteFileAsyncOptimized ");
					CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Message_Failedtodeletethefile, (int)RPCConstants.MessageBoxType.RETRYBOX);
					waitBeforeClose = false;
					result = 0;
				}
				retry = false;
			}
			catch (SocketException ex)
			{
				// Outside a suite launch the pipe client is told the network dropped; in suite
				// mode that notice is skipped and reconnection is handled further down instead.
				if (!App.suiteLaunch)
				{
					ClientPipe.WriteMessage("105|network break down");
					RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
				}
				// Tears down whichever transport the connection type uses: the raw socket handler
				// for the LAN modes, the web socket for the WAN modes. Shutdown errors are ignored
				// so that Close still runs.
				if (App.connType == (int)App.ConnectionTypes.LAN_FULL_MODE || App.connType == (int)App.ConnectionTypes.LAN_LIGHT_MODE)
				{
					if (handler != null)
					{
						try
						{
							handler.Shutdown(SocketShutdown.Both);
						}
						catch (Exception)
						{ }
						handler.Close();
					}
				}
				else if ((App.connType == (int)App.ConnectionTypes.WAN_FULL_MODE || App.connType == (int)App.ConnectionTypes.WAN_LIGHT_MODE) && webSock != null)
				{
					webSock.CloseConnection();
				}
				RPCFTLog.WriteLogFile("Socket Exception in RemoteDeleteFileAsyncOptimized----->" + ex.ToString());
				// Marks the link down and updates the status text before any retry, so the UI
				// shows the failure even while retries are pending.
				Connectionestablished = false;
				UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
				waitBeforeClose = false;
				// Connectivity is re-checked after teardown; the result gates the suite
				// reconnection below and is written to the test log.
				bool socketConnected = SocketCommunication.GetInstance.CheckIfConnected();
				if (App.TestingLogEnable)
				{
					RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch
                        + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + socketConnected);
				}
				// Suite reconnection starts only when launched from the suite, no reconnection is
				// flagged and the socket reports disconnected. A new thread is created when none
				// exists or the previous one has finished; a live thread is left running, so this
				// path never starts a second one beside it.
				if (App.suiteLaunch && !App.SuiteReconnect && !socketConnected)
				{
					if (SuiteReconnectionThread == null)
					{
						RPCFTLog.WriteLogFile("Suite Reconnection..." + ex.ToString());
						SuiteReconnectionThread = new Thread(StartSuiteReconnection);
						if (SuiteReconnectionThread != null)
						{
							SuiteReconnectionThread.Start();
						}
					}
					else if (!SuiteReconnectionThread.IsAlive)
					{
						RPCFTLog.WriteLogFile("Suite reconnection..." + ex.ToString());
						SuiteReconnectionThread = new Thread(StartSuiteReconnection);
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
				// ExecuteWithDelay gets the loop's retry flag and counter by reference. When it
				// returns true the loop ends here with result 0; otherwise the loop continues
				// while retry stays set.
				if (ExecuteWithDelay(ref retry, ref retryCount))
				{
					result = 0;
					RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Delete File");
					break;
				}
			}
			catch (ObjectDisposedException ex)
			{
				// A disposed socket is handled exactly like a SocketException: notify, tear down,
				// mark disconnected, maybe start suite reconnection, then let ExecuteWithDelay
				// decide on retrying.
				if (!App.suiteLaunch)
				{
					ClientPipe.WriteMessage("105|network break down");
					RPCFTLog.WriteLogFile("network break down....." + ex.ToString());
				}
				if (App.connType == (int)App.ConnectionTypes.LAN_FULL_MODE || App.connType == (int)App.ConnectionTypes.LAN_LIGHT_MODE)
				{
					if (handler != null)
					{
						try
						{
							handler.Shutdown(SocketShutdown.Both);
						}
						catch (Exception)
						{ }
						handler.Close();
					}
				}
				else if ((App.connType == (int)App.ConnectionTypes.WAN_FULL_MODE || App.connType == (int)App.ConnectionTypes.WAN_LIGHT_MODE) && webSock != null)
				{
					webSock.CloseConnection();
				}
				RPCFTLog.WriteLogFile("Socket Exception in RemoteDeleteFileAsyncOptimized----->" + ex.ToString());
				Connectionestablished = false;
				UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
				waitBeforeClose = false;
				bool socketConnected = SocketCommunication.GetInstance.CheckIfConnected();
				if (App.TestingLogEnable)
				{
					RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch
                        + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + socketConnected);
				}
				if (App.suiteLaunch && !App.SuiteReconnect && !socketConnected)
				{
					if (SuiteReconnectionThread == null)
					{
						RPCFTLog.WriteLogFile("Suite Reconnection..." + ex.ToString());
						SuiteReconnectionThread = new Thread(StartSuiteReconnection);
						if (SuiteReconnectionThread != null)
						{
							SuiteReconnectionThread.Start();
						}
					}
					else if (!SuiteReconnectionThread.IsAlive)
					{
						RPCFTLog.WriteLogFile("Suite reconnection..." + ex.ToString());
						SuiteReconnectionThread = new Thread(StartSuiteReconnection);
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
				if (ExecuteWithDelay(ref retry, ref retryCount))
				{
					result = 0;
					RPCFTLog.WriteLogFile("Connection failed...Retried in Remote Delete File RemoteDeleteFileAsyncOptimized");
					break;
				}
			}
			catch (Exception ex)
			{
				// Any other exception is logged and ends the loop at once with result 0, without
				// touching the connection state.
				RPCFTLog.WriteLogFile("Exception in RemoteDeleteFileAsyncOptimized----->" + ex.ToString());
				result = 0;
				retry = false;
			}
		}
		while (retry);
		// Cleared again so every way out of the loop leaves waitBeforeClose false, including the
		// break after retries and the generic catch.
		waitBeforeClose = false;
		return result;
	}

    public static void ChangeItemNameAfterEdit()
	{
	}

	/// <summary>
	/// Starts in-place rename of the selected right-pane item by finding the first
	/// EditableTextBlock whose text equals the item's Folder value. The search stops at that first
	/// match whether or not it is editable. When editable, the old column width is saved and the
	/// name column widened to the text width plus 30: a 150-wide name in a 140 column gives 180.
	/// </summary>
	private void RightRename_Click(object sender, RoutedEventArgs e)
	{
		Mouse.OverrideCursor = Cursors.Wait;
		if (RightFolderListing.SelectedItem != null)
		{
			RightCurrentContextItem = (RightFolderListing.SelectedItem as FolderItem);
			foreach (EditableTextBlock item in this.FindVisualChildren<EditableTextBlock>(RightFolderListing))
			{
				if (!(item.Text == RightCurrentContextItem.Folder))
				{
					continue;
				}
				if (item.IsEditable)
				{
					previousRightColumnWidth = RightName.Width;
					item.IsInEditMode = true;
					_isFolderInRename = true;
					if (!(RightName.Width > item.ActualWidth + 30.0))
					{
						RightName.Width = item.ActualWidth + 30.0;
					}
				}
				break;
			}
		}
		Mouse.OverrideCursor = Cursors.Arrow;
	}

	/// <summary>
	/// Creates a folder on the remote side, refreshes the right listing, selects the new entry and
	/// opens it for renaming. waitBeforeClose and the wait cursor are held throughout. Any
	/// exception, including a failed lookup of the new entry, is logged, and the method then falls
	/// through to restore both.
	/// </summary>
	private void RightNewFolder_Click(object sender, RoutedEventArgs e)
	{
		Mouse.OverrideCursor = Cursors.Wait;
		waitBeforeClose = true;
		try
		{
			RightCurrentContextItem = (RightFolderListing.SelectedItem as FolderItem);
			string parentPath = string.Empty;
			if (RightCurrentContextItem != null)
			{
				// For a selected folder, the parent is everything up to and including the last
				// separator: "C:\a\b" gives LastIndexOf 4, length 5 and parent "C:\a\". A selected
				// file, or no selection, uses the header path instead.
				if (RightCurrentContextItem.isFolder)
				{
					int length = RightCurrentContextItem.Path.LastIndexOf(Path.DirectorySeparatorChar) + 1;
					parentPath = RightCurrentContextItem.Path.Substring(0, length);
				}
				else
				{
					parentPath = RightHeader.Text.ToString();
				}
			}
			else
			{
				parentPath = RightHeader.Text.ToString();
			}
			// A trailing backslash is appended so the remote call always receives a
			// directory-style path.
			if (!parentPath.EndsWith("\\"))
			{
				parentPath += "\\";
			}
			if (string.IsNullOrEmpty(parentPath))
			{
				return;
			}
			// The returned value is matched against item paths after the refresh, so it has to be
			// the new folder's full path.
			string newName = RemoteNewFolderForAsync(parentPath);
			RefreshRemoteFolderListing(RightHeader.Text.ToString(), false);
			RPCFTLog.WriteLogFile("remote new folder name: " + newName);
			FolderItem folderItem = new FolderItem();
			// First throws when the refreshed listing has no item with that path; the catch then
			// logs it and no item enters edit mode.
			folderItem = RightFolderList.Cast<FolderItem>().ToList().Where((FolderItem x) => x.Path == newName)
				.First();
			RPCFTLog.WriteLogFile("remote new folder name: " + folderItem.Folder + " path: " + folderItem.Path + " displayName: " + folderItem.DisplayName);
			RightFolderListing.SelectedItem = (RightCurrentContextItem = folderItem);
			RightFolderListing.ScrollIntoView(RightFolderListing.SelectedItem);
			// UpdateLayout after ScrollIntoView lets the row's visuals exist before the edit-mode
			// search walks the visual tree for its text block.
			RightFolderListing.UpdateLayout();
			SetCurrentRightItemInEditMode(EditMode: true, sender);
		}
		catch (Exception ex)
		{
			RPCFTLog.WriteLogFile("Exeception in LeftNewFolder_Click  " + ex.ToString());
		}
		waitBeforeClose = false;
		Mouse.OverrideCursor = Cursors.Arrow;
    }

	private void RightPopUpButton_Click(object sender, RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Returns true only for a non-empty path that Directory.Exists reports as existing; any
	/// exception is logged and reported as false.
	/// </summary>
	public bool DirectoryPathExists(string path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return false;
		}
		bool result = false;
		try
		{
			result = Directory.Exists(path);
			return result;
		}
		catch (Exception ex)
		{
			RPCFTLog.WriteLogFile("Exeception in DirectoryPathExists  " + ex.ToString());
			return result;
		}
	}

	private void LeftPopUpButton_Click(object sender, RoutedEventArgs e)
	{
	}

	private void RightCancelCreateFolder_Click(object sender, RoutedEventArgs e)
	{
	}

	private void LeftCancelCreateFolder_Click(object sender, RoutedEventArgs e)
	{
	}

	/// <summary>
	/// Keyboard handling for the local pane. Delete removes the selection after confirmation, F2
	/// starts rename, and Enter opens a single selected item. Letter or digit keys jump to the next
	/// item whose name starts with that character.
	/// </summary>
	private void LeftFolderListing_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Delete)
		{
			// Deletion runs only with at least one selected item and a Yes from the confirmation
			// box.
			if (LeftFolderListing.SelectedItems != null && LeftFolderListing.SelectedItems.Count > 0 && CommonUtilityFunctions.ShowMsgBox(this, global::ObbeZa.Properties.strings.Mrssage_Areyousureyouwanttodeletetheselectedfilesfolders, (int)RPCConstants.MessageBoxType.YESNOBOX, "CalvaBex"))
			{
				Mouse.OverrideCursor = Cursors.Wait;
				int failedCount = 0;
				// Each item is deleted on its own, folders recursively. A failure is counted and
				// logged and the loop goes on, so a partial delete is possible. Items that no
				// longer exist are passed over without counting as failures.
				foreach (FolderItem selectedItem in LeftFolderListing.SelectedItems)
				{
					LeftCurrentContextItem = selectedItem;
					try
					{
						if (LeftCurrentContextItem.isFolder)
						{
							if (Directory.Exists(LeftCurrentContextItem.Path))
							{
								Directory.Delete(LeftCurrentContextItem.Path, recursive: true);
							}
						}
						else if (File.Exists(LeftCurrentContextItem.Path))
						{
							File.Delete(LeftCurrentContextItem.Path);
						}
					}
					catch (Exception ex)
					{
						failedCount++;
						RPCFTLog.WriteLogFile("Exeception in LeftDelete_Click  " + ex.ToString());
					}
				}
				// With any failure, the singular or plural failure text is chosen by failure
				// count. With none, the success text is plural when more than one item was
				// selected. The listing is refreshed in every case.
				if (failedCount > 0)
				{
					if (failedCount == 1)
					{
						UpdateProgress(global::ObbeZa.Properties.strings.Text_Couldnotdeletefolderfile);
					}
					else
					{
						UpdateProgress(global::ObbeZa.Properties.strings.Text_Couldnotdeletefoldersfiles);
					}
				}
				else if (LeftFolderListing.SelectedItems.Count > 1)
				{
					UpdateProgress(global::ObbeZa.Properties.strings.Text_foldersfilesdeletedsucessfully);
				}
				else
				{
					UpdateProgress(global::ObbeZa.Properties.strings.Text_folderfiledeletedsucessfully);
				}
				RefreshFolderListing(RPCConstants.LeftSourcePath);
			}
			Mouse.OverrideCursor = Cursors.Arrow;
		}
		if (e.Key == Key.F2)
		{
			// F2 does nothing at the Computer root; when no editable text block could be put in
			// edit mode, the listing is refreshed instead.
			if (LeftHeader.Text.ToString() != global::ObbeZa.Properties.strings.Header_Computer && !SetCurrentItemInEditMode(EditMode: true, sender))
			{
				RefreshFolderListing(RPCConstants.LeftSourcePath);
			}
		}
		else if ((e.Key == Key.Return || e.Key == Key.Return) && LeftFolderListing.SelectedItems.Count == 1)
		{
			// ignoreEnter is set when the rename editor commits on Enter, so the next Enter here
			// is consumed and clears the flag instead of opening the item.
			if (!ignoreEnter)
			{
				Mouse.OverrideCursor = Cursors.Wait;
				if (LeftFolderListing.SelectedItem != null)
				{
					FolderItem folderItem = new FolderItem();
					folderItem = (LeftFolderListing.SelectedItem as FolderItem);
					if (folderItem.isFolder)
					{
						// Entering a folder updates the shared source path, the header and the
						// listing together, so all three point at the same folder.
						string folderPath = (LeftFolderListing.SelectedItem as FolderItem).Path;
						RPCConstants.LeftSourcePath = folderPath;
						LeftHeader.Text = folderPath;
						EnumerateFolder(folderPath);
					}
					else
					{
						// A file is handed to Process.Start by its path rather than navigated
						// into.
						Process.Start((LeftFolderListing.SelectedItem as FolderItem).Path);
						RPCFTLog.WriteLogFile(folderItem.Path + " is a file");
					}
				}
				Mouse.OverrideCursor = Cursors.Arrow;
			}
			else
			{
				ignoreEnter = false;
			}
		}
		// Type-ahead is off while LeftEdit is set, so keys typed into a name being edited do not
		// move the selection.
		if (!LeftEdit)
		{
			if (e.Key >= Key.A && e.Key <= Key.Z)
			{
				// The search starts after the current selection and wraps. Items at or before the
				// selected index only record the first match; the first match after it wins. With
				// Apple, Banana, Avocado, Cherry and Banana (index 1) selected, A picks Avocado
				// (2); with Avocado selected it wraps to Apple (0). With no selection the index is
				// -1, so the topmost match is taken.
				int selectedIndex = LeftFolderListing.SelectedIndex;
				_ = LeftFolderListing.Items.Count;
				int itemIndex = 0;
				int firstMatchIndex = -1;
				int nextMatchIndex = -1;
				foreach (object item in LeftFolderListing.Items)
				{
					FolderItem folderItem = item as FolderItem;
					if (itemIndex <= selectedIndex)
					{
						// Letters compare case-insensitively against Folder, using the key name,
						// such as "A", as the prefix.
						if (firstMatchIndex == -1 && folderItem.Folder.ToLower().StartsWith(e.Key.ToString().ToLower()))
						{
							firstMatchIndex = itemIndex;
						}
					}
					else if (folderItem.Folder.ToLower().StartsWith(e.Key.ToString().ToLower()))
					{
						nextMatchIndex = itemIndex;
						break;
					}
					itemIndex++;
				}
				if (nextMatchIndex != -1)
				{
					LeftFolderListing.SelectedItem = (LeftCurrentContextItem = (FolderItem)LeftFolderListing.Items[nextMatchIndex]);
					LeftFolderListing.UpdateLayout();
					LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
				}
				else if (firstMatchIndex != -1)
				{
					LeftFolderListing.SelectedIndex = firstMatchIndex;
					LeftFolderListing.ScrollIntoView(LeftFolderListing.Items[firstMatchIndex]);
				}
			}
			else
			{
				// Any key that is neither a letter nor a top-row or keypad digit ends the handler
				// here.
				if (!((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)))
				{
					return;
				}
				int selectedIndex = LeftFolderListing.SelectedIndex;
				_ = LeftFolderListing.Items.Count;
				int itemIndex = 0;
				int firstMatchIndex = -1;
				int nextMatchIndex = -1;
				int digit = -1;
				// The digit is the key's offset from the start of its range: NumPad7 minus NumPad0
				// gives 7. Both digit rows therefore match the same names.
				if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
				{
					digit = e.Key - Key.NumPad0;
				}
				else if (e.Key >= Key.D0 && e.Key <= Key.D9)
				{
					digit = e.Key - Key.D0;
				}
				if (digit != -1)
				{
					foreach (object item in LeftFolderListing.Items)
					{
						FolderItem folderItem = item as FolderItem;
						if (itemIndex <= selectedIndex)
						{
							if (firstMatchIndex == -1 && folderItem.Folder.StartsWith(digit.ToString()))
							{
								firstMatchIndex = itemIndex;
							}
						}
						else if (folderItem.Folder.StartsWith(digit.ToString()))
						{
							nextMatchIndex = itemIndex;
							break;
						}
						itemIndex++;
					}
					if (nextMatchIndex != -1)
					{
						LeftFolderListing.SelectedIndex = nextMatchIndex;
						LeftFolderListing.ScrollIntoView(LeftFolderListing.Items[nextMatchIndex]);
					}
					else if (firstMatchIndex != -1)
					{
						LeftFolderListing.SelectedIndex = firstMatchIndex;
						LeftFolderListing.ScrollIntoView(LeftFolderListing.Items[firstMatchIndex]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Keyboard handling for the remote pane, mirroring the left one but matching on DisplayName
	/// and listing folders over the connection. App.IsWebSocket1Free stays false for the whole
	/// handler and is set true again at its end.
	/// </summary>
	private void RightFolderListing_KeyDown(object sender, KeyEventArgs e)
	{
		App.IsWebSocket1Free = false;
		if (e.Key == Key.Delete)
		{
			// Delete goes straight to RightClickDelete; no confirmation is shown in this handler.
			RightClickDelete();
		}
		if (e.Key == Key.F2)
		{
			if (RightHeader.Text != global::ObbeZa.Properties.strings.Header_Computer)
			{
				SetCurrentRightItemInEditMode(EditMode: true, sender);
			}
		}
		else if (e.Key == Key.Return || e.Key == Key.Return)
		{
			// rightRemoteRename plays the role that ignoreEnter plays on the left: when set, this
			// Enter only clears it.
			if (!rightRemoteRename)
			{
				if (RightFolderListing.SelectedItems.Count == 1)
				{
					Mouse.OverrideCursor = Cursors.Wait;
					// Opening is skipped while a transfer in either direction is flagged. File
					// entries are only logged, not opened.
					if (!HostToViewer && !ViewerToHost && RightFolderListing.SelectedItem != null)
					{
						FolderItem folderItem = new FolderItem();
						folderItem = (RightFolderListing.SelectedItem as FolderItem);
						if (folderItem.isFolder)
						{
							string folderPath = (RightFolderListing.SelectedItem as FolderItem).Path;
							RPCConstants.RightSourcePath = folderPath;
							int retryCount = 0;
							// retry starts false, so with a connected socket the folder is
							// refreshed and populated once and the continue leaves the loop. Only
							// a failed connectivity check sets retry, tears down the transport and
							// hands the decision to ExecuteWithDelay.
							bool retry = false;
							do
							{
								if (SocketCommunication.GetInstance.CheckIfConnected())
								{
									retry = false;
									RightHeader.Text = folderPath;
									RefreshRemoteFolderListing(folderPath, false);
									PopulateRemoteFolders(folderPath);
									continue;
								}
								retry = true;
								if (!App.suiteLaunch)
								{
									ClientPipe.WriteMessage("105|network break down");
									RPCFTLog.WriteLogFile("network break down.....");
								}
								if (App.connType == (int)App.ConnectionTypes.LAN_FULL_MODE || App.connType == (int)App.ConnectionTypes.LAN_LIGHT_MODE)
								{
									if (handler != null)
									{
										handler.Shutdown(SocketShutdown.Both);
										handler.Close();
									}
								}
								else if ((App.connType == (int)App.ConnectionTypes.WAN_FULL_MODE || App.connType == (int)App.ConnectionTypes.WAN_LIGHT_MODE) && webSock != null)
								{
									webSock.CloseConnection();
								}
								Connectionestablished = false;
								UpdateConnectionStatus(global::ObbeZa.Properties.strings.ReconnectionMessage_Connectionfailed);
								bool socketConnected = SocketCommunication.GetInstance.CheckIfConnected();
								if (App.TestingLogEnable)
								{
									RPCFTLog.WriteLogFile("suiteLaunch: " + App.suiteLaunch
                                        + " IsReconnecting: " + App.SuiteReconnect + " SocketConnected: " + socketConnected);
								}
								// Same rule as in the delete path: a reconnection thread is
								// started only when none exists or the last one has ended.
								if (App.suiteLaunch && !App.SuiteReconnect && !socketConnected)
								{
									if (SuiteReconnectionThread == null)
									{
										RPCFTLog.WriteLogFile("Suite Reconnection...");
										SuiteReconnectionThread = new Thread(StartSuiteReconnection);
										if (SuiteReconnectionThread != null)
										{
											SuiteReconnectionThread.Start();
										}
									}
									else if (!SuiteReconnectionThread.IsAlive)
									{
										RPCFTLog.WriteLogFile("Suite reconnection...");
										SuiteReconnectionThread = new Thread(StartSuiteReconnection);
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
								if (ExecuteWithDelay(ref retry, ref retryCount))
								{
									RPCFTLog.WriteLogFile("Connection failed...Retried in Listing Remote Files");
									break;
								}
							}
							while (retry);
							Mouse.OverrideCursor = Cursors.Arrow;
						}
						else
						{
							RPCFTLog.WriteLogFile(folderItem.Path + " is a file");
						}
					}
					Mouse.OverrideCursor = Cursors.Arrow;
				}
			}
			else
			{
				rightRemoteRename = false;
			}
		}
		// Type-ahead here matches DisplayName rather than Folder, with the same wrap-around rule
		// as the left pane.
		if (!RightEdit)
		{
			if (e.Key >= Key.A && e.Key <= Key.Z)
			{
				int selectedIndex = RightFolderListing.SelectedIndex;
				_ = RightFolderListing.Items.Count;
				int itemIndex = 0;
				int firstMatchIndex = -1;
				int nextMatchIndex = -1;
				foreach (object item in RightFolderListing.Items)
				{
					FolderItem folderItem = item as FolderItem;
					if (itemIndex <= selectedIndex)
					{
						if (firstMatchIndex == -1 && folderItem.DisplayName.ToLower().StartsWith(e.Key.ToString().ToLower()))
						{
							firstMatchIndex = itemIndex;
						}
					}
					else if (folderItem.DisplayName.ToLower().StartsWith(e.Key.ToString().ToLower()))
					{
						nextMatchIndex = itemIndex;
						break;
					}
					itemIndex++;
				}
				if (nextMatchIndex != -1)
				{
					RightFolderListing.SelectedIndex = nextMatchIndex;
					RightFolderListing.ScrollIntoView(RightFolderListing.Items[nextMatchIndex]);
				}
				else if (firstMatchIndex != -1)
				{
					RightFolderListing.SelectedIndex = firstMatchIndex;
					RightFolderListing.ScrollIntoView(RightFolderListing.Items[firstMatchIndex]);
				}
			}
			else if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
			{
				int selectedIndex = RightFolderListing.SelectedIndex;
				_ = RightFolderListing.Items.Count;
				int itemIndex = 0;
				int firstMatchIndex = -1;
				int nextMatchIndex = -1;
				int digit = -1;
				if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
				{
					digit = e.Key - Key.NumPad0;
				}
				else if (e.Key >= Key.D0 && e.Key <= Key.D9)
				{
					digit = e.Key - Key.D0;
				}
				if (digit != -1)
				{
					foreach (object item in RightFolderListing.Items)
					{
						FolderItem folderItem = item as FolderItem;
						if (itemIndex <= selectedIndex)
						{
							if (firstMatchIndex == -1 && folderItem.DisplayName.StartsWith(digit.ToString()))
							{
								firstMatchIndex = itemIndex;
							}
						}
						else if (folderItem.DisplayName.StartsWith(digit.ToString()))
						{
							nextMatchIndex = itemIndex;
							break;
						}
						itemIndex++;
					}
					if (nextMatchIndex != -1)
					{
						RightFolderListing.SelectedIndex = nextMatchIndex;
						RightFolderListing.ScrollIntoView(RightFolderListing.Items[nextMatchIndex]);
					}
					else if (firstMatchIndex != -1)
					{
						RightFolderListing.SelectedIndex = firstMatchIndex;
						RightFolderListing.ScrollIntoView(RightFolderListing.Items[firstMatchIndex]);
					}
				}
			}
		}
		App.IsWebSocket1Free = true;
	}

	/// <summary>
	/// Puts the selected left-pane item into in-place edit and returns true only when a matching
	/// editable text block was switched on. The first text block whose text equals Folder ends the
	/// search, editable or not. A false result makes F2 fall back to a refresh.
	/// </summary>
	private bool SetCurrentItemInEditMode(bool EditMode, object sender)
	{
		bool result = false;
		if (LeftFolderListing.SelectedItem is FolderItem)
		{
			LeftCurrentContextItem = (LeftFolderListing.SelectedItem as FolderItem);
			foreach (EditableTextBlock item in this.FindVisualChildren<EditableTextBlock>(LeftFolderListing))
			{
				if (!(item.Text == LeftCurrentContextItem.Folder))
				{
					continue;
				}
				if (item.IsEditable)
				{
					item.IsInEditMode = true;
					result = true;
					_isFolderInRename = true;
					previousleftColumnWidth = LeftName.Width;
					// The name column grows only when it is not already wider than the text plus
					// 30; the earlier width is kept in previousleftColumnWidth.
					if (!(LeftName.Width > item.ActualWidth + 30.0))
					{
						LeftName.Width = item.ActualWidth + 30.0;
					}
				}
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Right-pane counterpart of SetCurrentItemInEditMode, with no result. It returns at once when
	/// the selection is not a FolderItem.
	/// </summary>
	private void SetCurrentRightItemInEditMode(bool EditMode, object sender)
	{
		if (!(RightFolderListing.SelectedItem is FolderItem))
		{
			return;
		}
		RightCurrentContextItem = (RightFolderListing.SelectedItem as FolderItem);
		foreach (EditableTextBlock item in this.FindVisualChildren<EditableTextBlock>(RightFolderListing))
		{
			if (!(item.Text == RightCurrentContextItem.Folder))
			{
				continue;
			}
			if (item.IsEditable)
			{
				item.IsInEditMode = true;
				_isFolderInRename = true;
				previousRightColumnWidth = RightName.Width;
				if (!(RightName.Width > item.ActualWidth + 30.0))
				{
					RightName.Width = item.ActualWidth + 30.0;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Any key in the left editor sets LeftEdit to block type-ahead. Enter clears it, commits
	/// through LocalRename, resets the name column to 140 and sets ignoreEnter, so the listing's
	/// Enter handling skips this key.
	/// </summary>
	private void EditableTextBlock_KeyDown(object sender, KeyEventArgs e)
	{
		LeftEdit = true;
		if (e.Key == Key.Return)
		{
			LeftEdit = false;
			LocalRename(sender);
			LeftName.Width = 140.0;
			ignoreEnter = true;
			_isFolderInRename = false;
		}
	}

	/// <summary>
	/// Renames the left-pane item by moving its path to the parent path plus the new name, then
	/// refreshes and reselects: the new path on success, the original on failure. isNameChanged
	/// compares DisplayName with the edited text and only controls whether the success message
	/// appears.
	/// </summary>
	private void LocalRename(object sender)
	{
		IsFolderAndFileInEditMode = false;
		bool rename = false;
		string sourceDirectory = string.Empty;
		string destinationDirectory = string.Empty;
		bool isNameChanged = false;
		string newName = (sender as EditableTextBlock).Text;
		if (LeftCurrentContextItem.DisplayName != newName)
		{
			isNameChanged = true;
		}
		if (LeftCurrentContextItem.isFolder)
		{
			sourceDirectory = LeftCurrentContextItem.Path;
			int length = LeftCurrentContextItem.Path.LastIndexOf(Path.DirectorySeparatorChar) + 1;
			string parentPath = LeftCurrentContextItem.Path.Substring(0, length);
			destinationDirectory = parentPath + newName;
			try
			{
				// Trimmed paths are compared, so an edit that keeps the same name skips the move
				// but still counts as a successful rename.
				if (sourceDirectory.Trim() != destinationDirectory.Trim())
				{
					Directory.Move(sourceDirectory, destinationDirectory);
				}
				IsFolderAndFileInEditMode = false;
				rename = true;
			}
			catch (Exception ex)
			{
				IsFolderAndFileInEditMode = false;
				// On failure the listing is refreshed inside its own try. The shared refresh after
				// this branch runs as well.
				CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_Couldnotrenamethefolder, (int)RPCConstants.MessageBoxType.RETRYBOX);
				RPCFTLog.WriteLogFile("Exception in EditableTextBlock_KeyDown  " + ex.ToString());
				try
				{
					RefreshFolderListing(RPCConstants.LeftSourcePath);
				}
				catch (Exception)
				{
					RPCFTLog.WriteLogFile("Exception in EditableTextBlock_KeyDown refresh: " + ex.ToString());
				}
			}
		}
		else
		{
			sourceDirectory = LeftCurrentContextItem.Path;
			int length = LeftCurrentContextItem.Path.LastIndexOf(Path.DirectorySeparatorChar) + 1;
			string parentPath = LeftCurrentContextItem.Path.Substring(0, length);
			destinationDirectory = parentPath + newName;
			try
			{
				if (sourceDirectory.Trim() != destinationDirectory.Trim())
				{
					Directory.Move(sourceDirectory, destinationDirectory);
					(LeftFolderListing.SelectedItem as FolderItem).Folder = newName;
				}
				rename = true;
			}
			catch (Exception ex)
			{
				CommonUtilityFunctions.ShowSmallMsgBox(this, global::ObbeZa.Properties.strings.Message_Couldnotrenamethefile, (int)RPCConstants.MessageBoxType.RETRYBOX);
				RPCFTLog.WriteLogFile("Exeception in EditableTextBlock_KeyDown  " + ex.ToString());
			}
		}
		// The refresh comes before the lookup so the searched list already reflects the move.
		RefreshFolderListing(RPCConstants.LeftSourcePath);
		try
		{
			if (!rename)
			{
				FolderItem item = new FolderItem();
				// First throws when no item has the searched path; the empty catch swallows that
				// and the selection stays as it was.
				item = LeftFolderList.Cast<FolderItem>().ToList()
					.Where((FolderItem x) => x.Path == sourceDirectory)
					.First();
				LeftFolderListing.SelectedItem = (LeftCurrentContextItem = item);
				LeftFolderListing.UpdateLayout();
				LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
			}
			else
			{
				FolderItem folderItem = new FolderItem();
				folderItem = LeftFolderList.Cast<FolderItem>().ToList()
					.Where((FolderItem x) => x.Path == destinationDirectory)
					.First();
				LeftFolderListing.SelectedItem = (LeftCurrentContextItem = folderItem);
				LeftFolderListing.UpdateLayout();
				LeftFolderListing.ScrollIntoView(LeftFolderListing.SelectedItem);
				if (isNameChanged)
				{
					UpdateProgress(global::ObbeZa.Properties.strings.Text_Successfullyrenamedthefilefolder);
				}
				IsFolderAndFileInEditMode = false;
			}
		}
		catch (Exception)
		{
		}
		Mouse.OverrideCursor = Cursors.Arrow;
	}

	/// <summary>
	/// Right-pane editor key handler. Any key sets RightEdit to block type-ahead. Enter clears it
	/// and commits through RemoteRename with App.IsWebSocket1Free false for the call, then resets
	/// the name column to 140.
	/// </summary>
	private void EditableTextBlockRight_KeyDown(object sender, KeyEventArgs e)
	{
        RightEdit = true;
		if (e.Key == Key.Return)
		{
			App.IsWebSocket1Free = false;
			RightEdit = false;
			RemoteRename(sender);
			RightName.Width = 140.0;
			App.IsWebSocket1Free = true;
		}
	}
} // class Browser
}
