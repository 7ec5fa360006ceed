using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ObbeZa.Common;
//using ObbeZa.CommonToFT;
//using ObbeZa.Enum;
//using PelveLix;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WebSocketSharp;
using WebSocketSharp.Net;
using MethodInvoker = System.Windows.Forms.MethodInvoker;

namespace ObbeZa
{
	/// <summary>
	/// Interaction logic for FileTransferMainUI.xaml
	/// </summary>
	public partial class FileTransferMainUI : Window, INotifyPropertyChanged, IDropTarget, IDragSource
	{
		#region Events
		//On close of window, stop the file transfer
		private void ObbeZa_Closed(object sender, EventArgs e)
		{
			// Every path through this handler, including the exception path, ends in
			// Environment.Exit(0), so the process never outlives this window.
			try
			{
				RPCFTLog.WriteLogFile("Start Closed");
				if (App.ViewerModule == ModuleType.Normal)
				{
					// The session end time is sent on a background task so the transfer shutdown
					// below can run at the same time. It is waited on for at most 5 seconds before
					// exit.
					Task jalveraUpdateAdminSessionTask = Task.Run(() =>
					{
						UpdateSessionEndTime(false);
					});

					// The keys are copied first so that stopping a transfer can change stopFTDic
					// without breaking this loop.
					int[] transferIndexKey = App.stopFTDic.Keys.ToList().ToArray();
					foreach (var transferIndex in transferIndexKey)
					{
						if (App.GetstopFT(transferIndex) == false)
						{
							// A transfer is stopped only if it is not already flagged as stopped
							// and is still moving in either direction.
							if (GetViewerToHost(transferIndex) == true || GetHostToViewer(transferIndex) == true)
							{
								RPCFTLog.WriteLogFile("Transfer In Progress : " + transferIndex);
								StopFileTransferProgressbar(transferIndex);
							}
						}
					}
					Thread.Sleep(100);

					IniFile SaveFtPidIniFile = new IniFile(@"JALVERASettings.ini");
					// Writes an empty FtPid under the host MAC ID. The command-line branch clears
					// FtCMDPid in the same way.
					SaveFtPidIniFile.Write("FtPid", "", App.hostMacID);

					Mouse.OverrideCursor = Cursors.Arrow;
					UserClose(false);
					if (!jalveraUpdateAdminSessionTask.IsCompleted)
					{
						// Wait(TimeSpan) returns false after 5 seconds without throwing, so a
						// stalled session update cannot hold the exit longer than that.
						jalveraUpdateAdminSessionTask.Wait(TimeSpan.FromSeconds(5));
					}
				}
				else if (App.ViewerModule == ModuleType.CommandLine)
				{
					IniFile SaveFtPidIniFile = new IniFile(@"JALVERASettings.ini");
					SaveFtPidIniFile.Write("FtCMDPid", "", App.hostMacID);
				}

				RPCFTLog.WriteLogFile("End Closed");
				Environment.Exit(0);
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("Exception @ ObbeZa_Closed : " + ex.ToString());
				Environment.Exit(0);
			}
		}

		//To scroll down to last line of the comments
		private void PART_EditableTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				TextBox t = sender as TextBox;
				// Moving the caret to the end keeps the newest appended line in view.
				t.CaretIndex = t.Text.ToString().Length;
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ PART_EditableTextBox_TextChanged : " + ex.ToString());
			}
		}

		/// <summary>
		/// To disable a tooltip when the base text fits the textblock
		/// </summary>
		private void FileTransferTextBlock_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			try
			{
				TextBlock b = sender as TextBlock;

				var typeface = new Typeface(b.FontFamily, b.FontStyle, b.FontWeight, b.FontStretch);
				var wid = new FormattedText(b.Text, Thread.CurrentThread.CurrentCulture, b.FlowDirection, typeface, b.FontSize, b.Foreground);
				// Marking the event handled cancels the tooltip when the text fits. Only clipped
				// text shows its full value on hover.
				if (wid.Width <= b.ActualWidth) { e.Handled = true; }
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ FileTransferTextBlock_ToolTipOpening : " + ex.ToString());
			}
		}

		/// <summary>
		/// To disable a tooltip when the base text fits the textblock
		/// </summary>
		private void FileTransferTextBox_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			try
			{
				TextBox t = sender as TextBox;

				var typeface = new Typeface(t.FontFamily, t.FontStyle, t.FontWeight, t.FontStretch);
				var wid = new FormattedText(t.Text, Thread.CurrentThread.CurrentCulture, t.FlowDirection, typeface, t.FontSize, t.Foreground);
				// Same width test as the TextBlock version. The tooltip only appears when the text
				// is wider than the box.
				if (wid.Width <= t.ActualWidth) { e.Handled = true; }
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ FileTransferTextBox_ToolTipOpening : " + ex.ToString());
			}
		}

		/// <summary>
		/// Handles the Minimize, Maximize & Restore Down, and Close on Double click
		/// </summary>
		private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			try
			{
				e.CanExecute = true;
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ CommandBinding_CanExecute : " + ex.ToString());
			}
		}

		/// <summary>
		/// Handles the Minimize, Maximize & Restore Down, and Close on Double click
		/// </summary>
		private void CommandBinding_Executed_Minimize(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				SystemCommands.MinimizeWindow(this);
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ CommandBinding_Executed_Minimize : " + ex.ToString());
			}
		}

		/// <summary>
		/// Handles the Minimize, Maximize & Restore Down, and Close on Double click
		/// </summary>
		private void CommandBinding_Executed_Maximize(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				SystemCommands.MaximizeWindow(this);
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ CommandBinding_Executed_Maximize : " + ex.ToString());
			}
		}

		/// <summary>
		/// Handles the Minimize, Maximize & Restore Down, and Close on Double click
		/// </summary>
		private void CommandBinding_Executed_Restore(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				SystemCommands.RestoreWindow(this);
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ CommandBinding_Executed_Restore : " + ex.ToString());
			}
		}

		/// <summary>
		/// Handles the Minimize, Maximize & Restore Down, and Close on Double click
		/// </summary>
		private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				SystemCommands.CloseWindow(this);
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ CommandBinding_Executed_Close : " + ex.ToString());
			}
		}
		
		/// <summary>
		/// To change the border when the window is maximized
		/// </summary>
		private void MainWindowStateChangeRaised(object sender, EventArgs e)
		{
			try
			{
				if (WindowState == WindowState.Maximized)
				{
					MainWindowBorder.BorderThickness = new Thickness(8);
					RestoreButton.Visibility = Visibility.Visible;
					MaximizeButton.Visibility = Visibility.Collapsed;
				}
				else
				{
					MainWindowBorder.BorderThickness = new Thickness(0);
					RestoreButton.Visibility = Visibility.Collapsed;
					MaximizeButton.Visibility = Visibility.Visible;
				}
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ MainWindowStateChangeRaised : " + ex.ToString());
			}
		}

		/// <summary>
		/// Handles the Scroll Bar When Clicking the Arrow button
		/// </summary>
		private void VerticalScrollBarRepeatButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				RepeatButton repeatButton = (RepeatButton)sender;

				if (repeatButton != null)
				{
					// The casts assume this RepeatButton sits inside a ScrollBar template, which
					// in turn sits inside a ScrollViewer template. Any other parent throws and is
					// logged.
					ScrollBar scrollBar = (ScrollBar)repeatButton.TemplatedParent;

					if (scrollBar != null)
					{
						ScrollViewer scrollViewer = (ScrollViewer)scrollBar.TemplatedParent;

						if (scrollViewer != null)
						{
							double scrollbarHeight = scrollBar.ActualHeight;

							if (scrollbarHeight > 0)
							{
								// Jumps to the clicked spot in proportion to the track. For
								// example, a click 50 px down a 200 px bar with Maximum 300 and
								// ViewportSize 100 gives 0.25 × 400 = 100.
								double offset = (e.GetPosition(scrollBar).Y / scrollbarHeight) * (scrollBar.Maximum + scrollBar.ViewportSize);

								scrollViewer.ScrollToVerticalOffset(offset);
							}

							// Handled even when the height is 0, so the RepeatButton's own
							// single-line step never runs.
							e.Handled = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ VerticalScrollBarRepeatButton_PreviewMouseLeftButtonDown : " + ex.ToString());
			}
		}

		/// <summary>
		/// Handles the Scroll Bar When Clicking the Arrow button
		/// </summary>
		private void HorizontalScrollBarRepeatButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				RepeatButton repeatButton = (RepeatButton)sender;

				if (repeatButton != null)
				{
					ScrollBar scrollBar = (ScrollBar)repeatButton.TemplatedParent;

					if (scrollBar != null)
					{
						ScrollViewer scrollViewer = (ScrollViewer)scrollBar.TemplatedParent;

						if (scrollViewer != null)
						{
							double scrollbarWidth = scrollBar.ActualWidth;

							if (scrollbarWidth > 0)
							{
								// Horizontal counterpart of the vertical jump: X position over bar
								// width, times Maximum plus ViewportSize.
								double offset = (e.GetPosition(scrollBar).X / scrollbarWidth) * (scrollBar.Maximum + scrollBar.ViewportSize);

								scrollViewer.ScrollToHorizontalOffset(offset);
							}

							e.Handled = true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ HorizontalScrollBarRepeatButton_PreviewMouseLeftButtonDown : " + ex.ToString());
			}
		}

		/// <summary>
		/// Handles the Scroll Bar When Clicking the Arrow button
		/// </summary>
		private void HorizontalQueueScrollBarBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Swallows the click so it does not reach the queue list behind the border.
			e.Handled = true;
		}

		/// <summary>
		/// Handles queue multiple file transfer list view scrollviewer mouse wheel event
		/// </summary>
		private void MultipleFTListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			try
			{
				if (sender is ListView currentControl)
				{
					ScrollViewer sv = FindVisualChild<ScrollViewer>(currentControl);
					if (sv != null)
					{
						// Turns the wheel into horizontal scrolling. Wheel down (negative Delta)
						// moves right, and wheel up moves left.
						if (e.Delta < 0)
						{
							sv.LineRight();
						}
						else
						{
							sv.LineLeft();
						}
						sv.UpdateLayout();

						// Handled only when a ScrollViewer was found; otherwise the wheel keeps
						// its default behaviour.
						e.Handled = true;
					}
				}
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ MultipleFTListView_PreviewMouseWheel : " + ex.ToString());
			}
		}

		/// <summary>
		/// Handles queue multiple file transfer list view scrollviewer mouse wheel child element
		/// </summary>
		private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
		{
			try
			{
				// Depth-first search that returns the first descendant of type T. It returns null
				// when there is none or when the walk throws.
				for (int index = 0; index < VisualTreeHelper.GetChildrenCount(obj); index++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(obj, index);
					if (child != null && child is T)
					{
						return (T)child;
					}
					else
					{
						T childOfChild = FindVisualChild<T>(child);
						if (childOfChild != null)
						{
							return childOfChild;
						}
					}
				}
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ FindVisualChild : " + ex.ToString());
			}
			return null;
		}

		/// <summary>
		/// Watches the given local folder for changes.
		/// </summary>
		private void AddWatcherToLocalListing(string sFolderPath)
		{
			try
			{
				if (LocalWatcher != null)
				{
					// Only one folder is watched at a time, so the previous watcher is disposed
					// before the next one is created.
					LocalWatcher.Dispose();
					LocalWatcher = null;
				}

				LocalWatcher = new FileSystemWatcher();
				// Setting Path to a folder that does not exist throws. In that case the new
				// watcher never starts raising events and only a log entry remains.
				LocalWatcher.Path = sFolderPath;

				LocalWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;

				// Add event handlers.
				LocalWatcher.Changed += new FileSystemEventHandler(OnFolderChanged);
				// Renames are not subscribed, so a rename alone does not refresh the listing.
				LocalWatcher.Created += new FileSystemEventHandler(OnFolderChanged);
				LocalWatcher.Deleted += new FileSystemEventHandler(OnFolderChanged);

				// Begin watching.
				LocalWatcher.EnableRaisingEvents = true;
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ AddWatcherToLocalListing : " + ex.ToString());
			}
		}

		/// <summary>
		/// On any of the events occurred in the file watcher, this function will be called when updated
		/// This function will update the local drive list boxes.
		/// </summary>
		private void OnFolderChanged(object source, FileSystemEventArgs e)
		{
			try
			{
				// FileSystemWatcher raises these events on a thread-pool thread, so the listing
				// refresh below runs off the UI thread.
				FileSystemWatcher sourceWatcher = source as FileSystemWatcher;
				if (sourceWatcher != null)
				{
					LocalFilesFolderListing(sourceWatcher.Path, true, true);
				}
			}
			catch (Exception ex)
			{
				RPCFTLog.WriteLogFile("E @ OnFolderChanged : " + ex.ToString());
			}
		}

		//One of the three OnInfo events where the messages are directly called. Adds a message to the comments textbox.
		public void UpdateProgress(string strText, int channelnumber = 0)
		{
			// Only single-transfer mode writes progress text here.
			if(!App.bSupportMultipleFT)
			{
				// Status is recognised by substring match against the localized strings, so the
				// incoming text must contain them exactly.
				if (strText.Contains(Properties.strings.Text_Acquiringfiledetails))
				{
					this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
					{
						FTGrid.Opacity = 0.3;
					}));
				}

				if (strText.Contains(Properties.strings.Text_Filetransferaborted) || strText.Contains(Properties.strings.Text_error))
				{
					FTP_Close();
				}

				if (strText.Contains(Properties.strings.Text_error) || strText.Contains(Properties.strings.Text_SkippedtheFiletransfer) || strText.Contains(Properties.strings.Text_SkippedFiletransfer) ||
				strText.Contains(Properties.strings.Text_Filetransferaborted) || strText.Contains(Properties.strings.Text_Filetransfercomplete) || strText.Contains(Properties.strings.Text_Filetransfersuccessfullycompleted))
				{

					this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
					{
						FTP_Close();
						FTGrid.Opacity = 1;

					}));
				}
				this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
				{
					// A newline is added only between entries, so the box never starts with an
					// empty line.
					if (Comments.Text.IsNullOrEmpty())
					{
						Comments.AppendText(strText);
					}
					else
						Comments.AppendText("\n" + strText);
				}));
			}
		}

		//When connection status changes, it will be updated to the borders content, which will then print the status on the viewer.
		public void UpdateConnectionStatus(string msg)
		{
			try
			{
				// Any non-empty status closes both sockets. This happens before the duplicate
				// check, so a repeated message still closes them.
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
				// An unchanged message is not shown again.
				if (previousmsg == msg)
					return;
				if (App.ViewerModule == ModuleType.Normal)
				{
					// BeginInvoke does not wait for the UI thread to update the text.
					this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new MethodInvoker(delegate
					{
						ReconnectionMessage.Text = msg;
					}));
				}

				previousmsg = msg;
			}
			catch (Exception e)
			{
				RPCFTLog.WriteLogFile(" Exception while updating connection status : " + e.Message);
			}
		}

		/// <summary>
		/// Update comments based on Command
		/// </summary>
		public void UpdateComment(string path, long currentSize, long originalSize, TimeSpan time, int itansferindex, int con, Action<string, long, string, int, int> callback = null)
		{
			long rate = 0;
			App.CurrentPath = path;
			string strPercentage = string.Empty;
			try
			{
				var currentbackupsize = 0L;
				lock (_lockObject_size)
				{
					// currentSize is an increment. The running total per transfer index is kept
					// under the lock so concurrent connections do not lose updates.
					CurrentBackedUpSizeDic[itansferindex] = GetCurrentBackedUpSize(itansferindex) + currentSize;
					currentbackupsize = GetCurrentBackedUpSize(itansferindex);
				}

				string DisplayString = string.Empty;

				double currenttimetotalsecs = time.TotalSeconds;
				long totalsizetotransfer = GetTotalBackupSetSize(itansferindex);
				if (currentbackupsize < totalsizetotransfer)
				{
					if (currenttimetotalsecs != 0)
					{
						double bytesPerSec = currentbackupsize / currenttimetotalsecs;
						if (prevbackupPath == string.Empty || prevbackupPath.Trim() != path.Trim())
						{
							prevbackupPath = path.Trim();
						}

						long remainingTime = 0;
						try
						{
							// If the rate is under 1 byte/s, the long cast gives 0 and the
							// division throws. remainingTime then stays 0 and nothing is shown for
							// this update. Example: 5,242,880 bytes in 10 s is 524,288 B/s; with
							// 20,971,520 bytes in total, 15,728,640 / 524,288 = 30 s remain.
							remainingTime = (long)(totalsizetotransfer - currentbackupsize) / (long)bytesPerSec;
						}
						catch (Exception ex)
						{
							RPCFTLog.WriteLogFile("Exception during calculating remainingTime: " + ex.Message);
						}

						if (remainingTime > 0)
						{
							// An integer percentage of the set; 5,242,880 × 100 / 20,971,520 = 25.
							rate = currentbackupsize * 100 / totalsizetotransfer;
							var transferTime = ConvertTime(remainingTime);
							string _transferSize = ConvertSize(currentbackupsize, totalsizetotransfer);
							DisplayString = Properties.strings.String_Transferring + "….." + rate.ToString() + "%     " + Properties.strings.Text_Size + ":" + _transferSize + Environment.NewLine;

							// previousFile1 and previousFile2 hold the last file of connection 0
							// and of the other connection. This way both paths are listed, with
							// connection 0's path always first.
							if (con == 0)
							{
								App.previousFile1 = path;
								DisplayString = DisplayString + Properties.strings.Text_Filepath + " : " + path + Environment.NewLine;
								if (App.previousFile2 != string.Empty)
									DisplayString = DisplayString + Properties.strings.Text_Filepath + " : " + App.previousFile2 + Environment.NewLine;
							}
							else
							{
								App.previousFile2 = path;
								if (App.previousFile1 != string.Empty)
									DisplayString = DisplayString + Properties.strings.Text_Filepath + " : " + App.previousFile1 + Environment.NewLine;
								DisplayString = DisplayString + Properties.strings.Text_Filepath + " : " + path + Environment.NewLine;
							}

							DisplayString = DisplayString + Properties.strings.Text_Timeremaining + ": " + transferTime;



							strPercentage = _transferSize + " " + transferTime + " " + Properties.strings.Text_remaining;
							try
							{
								this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new MethodInvoker(delegate
								{
									OnProgressBarStatusChanged(path, rate, strPercentage, con);
								}));
							}
							catch (Exception e)
							{
								RPCFTLog.WriteLogFile("Call to progressbar status change" + e.ToString());
							}
						}
					}
					else
					{
						DisplayString = Properties.strings.Text_Transferringfile_s;
					}
				}
				else
				{
					if (currenttimetotalsecs == 0)
					{
						DisplayString = Properties.strings.Text_Transferringfile_s;
					}
					else
					{
						// Once everything is transferred, the display is pinned to 100% and the
						// remaining time to 1 second.
						long remainingTime = 1;
						if (remainingTime > 0)
						{
							rate = 100;
							var transferTime = ConvertTime(remainingTime);
							// Passing the total twice shows the full size as done.
							string _transferSize = ConvertSize(totalsizetotransfer, totalsizetotransfer);
							DisplayString = Properties.strings.String_Transferring + "….." + rate.ToString() + "%     " + Properties.strings.Text_Size + ":" + _transferSize + Environment.NewLine;

							if (con == 0)
							{
								App.previousFile1 = path;
								DisplayString = DisplayString + Properties.strings.Text_Filepath + " : " + path + Environment.NewLine;
								if (App.previousFile2 != string.Empty)
									DisplayString = DisplayString + Properties.strings.Text_Filepath + " : " + App.previousFile2 + Environment.NewLine;
							}
							else
							{
								App.previousFile2 = path;
								if (App.previousFile1 != string.Empty)
									DisplayString = DisplayString + Properties.strings.Text_Filepath + " : " + App.previousFile1 + Environment.NewLine;
								DisplayString = DisplayString + Properties.strings.Text_Filepath + " : " + path + Environment.NewLine;
							}


							strPercentage = _transferSize + "  " + transferTime + " " + Properties.strings.Text_remaining;

							try
							{
								this.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new MethodInvoker(delegate
								{
									OnProgressBarStatusChanged(path, rate, strPercentage, con);
								}));
							}
							catch (Exception e)
							{
								RPCFTLog.WriteLogFile("Call to progressbar status change" + e.ToString());
							}
						}

						RPCFTLog.WriteLogFile("File(s) Transferred");
					}
				}

				try
				{
					if (!string.IsNullOrEmpty(DisplayString))
					{
						this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
						{
							if (Comments.Text.IsNullOrEmpty())
								Comments.AppendText(DisplayString);
							else
								Comments.AppendText("\n" + DisplayString);
						}));
					}
				}
				catch (Exception)
				{

				}
			}
			catch (Exception e)
			{
				RPCFTLog.WriteLogFile("exception while updating comments : " + e.Message);
			}
		}

		/// <summary>
		/// Method to transfer of progress bar data. 
		/// </summary>
		public void OnProgressBarStatusChanged(string currentpath, long rate, string strPercentage, int con)
		{
			try
			{
				try
				{
					//Showing Viewer Progress bar
					if (rate <= 0.05)
					{

						this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
						{
							this.TransferredFilename.Text = "";
							this.TransferredFilename2.Text = "";
							this.Refresh(TransferredRate);
							this.ProgressBarValue.Value = 0;
							this.Refresh(ProgressBarValue);
							this.TransferredRate.Text = Properties.strings.Text_Acquiringfiledetails+"...";
							this.Refresh(TransferredRate);
						}));
					}
					else
					{
						// Connections equal to ModuleType.Normal's value update
						// TransferredFilename; all others update TransferredFilename2.
						if (con == (int)ModuleType.Normal)
						{
							//shorten the file name.
							var showtext = currentpath;
							// Paths of 63 characters or more become "..." plus their last 60
							// characters, which keeps the displayed text at 63 characters. The
							// full path goes into the tooltip.
							if (showtext.Length >= 63)
							{
								// setting the current text to text block.
								showtext = "..." + showtext.Substring(showtext.Length - 60);
								//Setting tooltip for the filename.
								this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
								{
									this.TransferredFilename.ToolTip = currentpath;
								}));
							}
							this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
							{
								//Setting filename in textblock
								this.TransferredFilename.Text = showtext;
								this.Refresh(TransferredFilename);
							}));
						}
						else
						{
							//shorten the file name.
							var showtext = currentpath;
							if (showtext.Length >= 63)
							{
								// setting the current text to text block.
								showtext = "..." + showtext.Substring(showtext.Length - 60);
								//Setting tooltip for the filename.
								this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
								{
									this.TransferredFilename2.ToolTip = currentpath;
								}));
							}
							this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
							{
								//Setting filename in textblock
								this.TransferredFilename2.Text = showtext;
								this.Refresh(TransferredFilename2);
							}));
						}
						this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
						{
							//Changing percentage
							this.ProgressBarValue.Value = Convert.ToInt32(rate);
							this.Refresh(ProgressBarValue);

							//Setting percentage data to textblock
							this.TransferredRate.Text = strPercentage;
							this.Refresh(TransferredRate);
						}));
					}
				}
				catch (Exception e)
				{
					RPCFTLog.WriteLogFile("Exception @ OnProgressBarChanged inner : " + e.ToString());
				}
			}

			catch (Exception e)
			{
				RPCFTLog.WriteLogFile("Exception @ OnProgressBarChanged Outer : " + e.ToString());
			}
		}

		/// <summary>
		/// Method to convert time to seconds,minutes,hours
		/// </summary>
		public string ConvertTime(long timeValue)
		{
			string transferTime = string.Empty;

			if (timeValue < 60)
			{
				transferTime = timeValue.ToString() + " " + Properties.strings.String_Seconds;
			}
			else
			{
				// For example, 125 becomes "2 minutes 5 seconds". From one hour up, seconds are
				// dropped: 3725 becomes "1 hours 2 minutes".
				var sec = timeValue % 60;
				timeValue = timeValue / 60;
				if (timeValue < 60)
				{
					transferTime = timeValue.ToString() + " " + Properties.strings.String_Minutes + " " + sec.ToString() + " " + Properties.strings.String_Seconds;
				}
				else
				{
					var min = timeValue % 60;
					timeValue = timeValue / 60;
					transferTime = timeValue.ToString() + " " + Properties.strings.String_Hours + " " + min.ToString() + " " + Properties.strings.String_Minutes;
				}
			}
			return transferTime;
		}

		/// <summary>
		/// Method to convert size
		/// </summary>
		public string ConvertSize(long currentSize, long originalSize)
		{
			StringBuilder sb = new StringBuilder();

			// Returns an empty string when either size is 0 or when the current size exceeds the
			// original.
			if (currentSize != 0 && originalSize != 0)
			{
				if (currentSize <= originalSize)
				{
					var cs = currentSize;
					if (cs < 1024)
					{
						sb.Append(cs.ToString() + " " + Properties.strings.String_Boutof + " ");
					}
					else
					{
						decimal a = Convert.ToDecimal(cs);
						// Each step divides by 1024 and rounds to 2 decimals before the next test.
						// For example, 1,572,864 bytes becomes 1536 KB and then 1.5 MB. GB is the
						// largest unit.
						a = Math.Round((a / 1024), 2);
						if (a < 1024)
						{
							sb.Append(a.ToString() + " " + Properties.strings.String_KBoutof + " ");
						}
						else
						{
							a = Math.Round((a / 1024), 2);
							if (a < 1024)
							{
								sb.Append(a.ToString() + " " + Properties.strings.String_MBoutof + " ");
							}
							else
							{
								a = Math.Round((a / 1024), 2);
								sb.Append(a.ToString() + " " + Properties.strings.String_GBoutof + " ");
							}
						}
					}
					var os = originalSize;
					if (os < 1024)
					{
						sb.Append(os.ToString() + " B.");
					}
					else
					{
						decimal b = Convert.ToDecimal(os);
						b = Math.Round((b / 1024), 2);
						if (b < 1024)
						{
							sb.Append(b.ToString() + " KB.");
						}
						else
						{
							b = Math.Round((b / 1024), 2);
							if (b < 1024)
							{
								sb.Append(b.ToString() + " MB.");
							}
							else
							{
								b = Math.Round((b / 1024), 2);
								sb.Append(b.ToString() + " GB.");
							}
						}
					}
				}
			}

			return sb.ToString();
		}
		
		/// <summary>
		/// To convert the size from bytes to KB/MB/GB with respective round off
		/// Converts only from bytes to GB
		/// </summary>
		public string SizeConvertor(string value)
		{
			string FinalServices = string.Empty;
			if (!string.IsNullOrEmpty(value))
			{
				// Convert.ToDecimal throws on non-numeric text, and nothing in this method catches
				// it.
				decimal finalvalue = Convert.ToDecimal(value);
				if (finalvalue == 0)
				{
					// Zero is reported as "0 KB", while other values under 1024 are reported in
					// bytes.
					FinalServices = "0 KB";
				}
				else if (finalvalue < 1024)
				{
					FinalServices = Math.Round(finalvalue, 2).ToString() + " bytes";
				}
				else if ((finalvalue / 1024) < 1023)
				{
					FinalServices = Math.Round(finalvalue / 1024, 2) + " KB";
				}
				else if ((finalvalue / 1048576) < 1023)
				{
					FinalServices = Math.Round((finalvalue / 1024 / 1024), 2) + " MB";
				}
				else
				{
					FinalServices = Math.Round((finalvalue / 1073741824), 2) + " GB";
				}
			}
			return FinalServices;
		}

		/// <summary>
		/// To disable or dim the background.
		/// </summary>
		public void FTP_Show()
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
			{
				FTGrid.Opacity = 0.3;
				FTProgress.Visibility = Visibility.Visible;
				// The logo is swapped only for the "Helpdesk" product name.
				if (App.strProductname == "Helpdesk")
				{
					try
					{
						ConfirmationLogo.Source = new BitmapImage(new Uri(@"/Images/Helpdesk/Helpdesk-logo.png", UriKind.Relative));
					}
					catch (Exception e)
					{
						RPCFTLog.WriteLogFile(e.ToString());
					}
				}
				// Each time the progress view opens, it starts on the Cancel button rather than
				// the confirmation prompt.
				ConfirmationGrid.Visibility = Visibility.Collapsed;
				CancelGrid.Visibility = Visibility.Visible;
			}));

		}

		/// <summary>
		/// To disable or dim the background.
		/// </summary>
		public void FTGridDisable()
		{
			try
			{
				this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
				{
					FTGrid.Opacity = 0.3;
				}));
			}
			catch { }
		}

		/// <summary>
		/// To check if progressbar tab is visible, to gray out gui.
		/// </summary>
		public void CheckFTProgressBar()
		{
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
			{
				// Dims the grid again if the progress view is visible but something has restored
				// full opacity.
				if (FTProgress.Visibility == Visibility.Visible && FTGrid.Opacity != 0.3)
				{
					FTGrid.Opacity = 0.3;
				}
			}));
		}

		/// <summary>
		/// Method to cancel file transfer from viewer end yes button form
		/// </summary>
		void Yes_Click(object sender, RoutedEventArgs e)
		{
			// A named manual-reset event stays signalled once set, so every waiter on this name
			// sees the stop. The name always targets transfer index 0.
			EventWaitHandle m_stopFT = new EventWaitHandle(false, EventResetMode.ManualReset, PredefinedGlobalEvents.EVENT_STOP_FT + App.uniqueid + "_" + 0);
			m_stopFT.Set();
			// Blocks the UI thread for MaxLines milliseconds before hiding the progress view.
			Thread.Sleep(MaxLines);
			ConfirmationGrid.Visibility = Visibility.Collapsed;
			CancelGrid.Visibility = Visibility.Visible;
			FTProgress.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Method to set cursor to hand on Yes button mouse enter event
		/// </summary>
		private void Yes_MouseEnter(object sender, MouseEventArgs e)
		{
			// The cursor is left alone while the window shows the wait cursor.
			if (Cursor != Cursors.Wait) Mouse.OverrideCursor = Cursors.Hand;
		}

		/// <summary>
		/// Reset Mouse Cursor on Yes Button mouse leave event
		/// </summary>
		private void Yes_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait) Mouse.OverrideCursor = Cursors.Arrow;
		}

		/// <summary>
		/// Method to set cursor to hand on No button mouse enter event
		/// </summary>
		private void No_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait) Mouse.OverrideCursor = Cursors.Hand;
		}

		/// <summary>
		/// Reset Mouse Cursor on No Button mouse leave event
		/// </summary>
		private void No_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait) Mouse.OverrideCursor = Cursors.Arrow;
		}

		/// <summary>
		/// Method to set the background to normal when clicking on No Button from viewer terminate form
		/// </summary>
		void No_Click(object sender, RoutedEventArgs e)
		{
			ConfirmationGrid.Visibility = Visibility.Collapsed;
			CancelGrid.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Method to show viewer terminate form on cancel button click
		/// </summary>
		void Cancel_Click(object sender, RoutedEventArgs e)
		{
			// Cancel only opens the confirmation prompt. The transfer is stopped only by Yes.
			ConfirmationGrid.Visibility = Visibility.Visible;
			CancelGrid.Visibility = Visibility.Collapsed;//Changes for FT cancel button
		}

		/// <summary>
		/// Method to set cursor to hand on mouse enter event of cancel file transfer button 
		/// </summary>
		private void Cancel_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait) Mouse.OverrideCursor = Cursors.Hand;
		}

		/// <summary>
		/// Reset Mouse Cursor on Cancel Button mouse leave event
		/// </summary>
		private void Cancel_MouseLeave(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait) Mouse.OverrideCursor = Cursors.Arrow;
		}

		/// <summary>
		/// Method to set cursor to hand when mouse coming over and leaving 
		/// </summary>
		private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
		{
			if (Cursor != Cursors.Wait) Mouse.OverrideCursor = Cursors.Hand;
		}
		#endregion
	}
}
