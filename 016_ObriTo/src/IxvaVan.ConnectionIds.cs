using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObriTo.Common;
using ObriTo.Properties;

namespace ObriTo
{
    /// <summary>
    /// Handlers that the generated wiring of IxvaVan.xaml names for the service queue of the older accounts: the connection-ID
    /// panes (create, share link, edit, cancel), the session menu, the service-queue filter, About, Upgrade and closing.
    /// </summary>
    public partial class IxvaVan : Window, INotifyPropertyChanged
    {
        #region Window

        /// <summary>The close button keeps the viewer in the tray while its icon shows; otherwise it asks as the tray's Quit does.</summary>
        private void MainScreen_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            if (notifyIcon != null && ini.Read("MinimizeTray", "General Settings") != "1")
            {
                Hide();
                notifyIcon.ShowOpenCalvaBexButton();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() => CloseApplication(this, EventArgs.Empty)));
            }
        }

        /// <summary>A click on the signed-in user's name closes the session menu, as a click on the window does.</summary>
        private void CloseContextMenu(object sender, MouseButtonEventArgs e)
        {
            this.ContextMenu = null;
        }

        private void AboutRemotePC_Click(object sender, RoutedEventArgs e)
        {
            CommonUtilityFunctions.AboutHelpDesk(this);
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            CallUpgradeURL();
        }

        #endregion

        #region Session menu

        private void DownArrowContextMenuEdit_Click(object sender, RoutedEventArgs e)
        {
            // the row the menu was opened on, else the one the list's right-click chose
            HostListData item = ((e.OriginalSource as FrameworkElement).DataContext as HostListData) ?? ContextMenuClickedItem;
            if (item == null)
            {
                return;
            }
            ContextMenuClickedItem = item;
            EditConnectionIDText.Text = item.ConnectionID;
            EditShareLinkTB.Text = ConnectionLink(item.ConnectionID);
            CustnameTB.Text = item.ClientName;
            EmailAddTB.Text = item.customer_email;
            EditdescriptionTB.Text = item.comments;
            FillGroups(EditGroupCombobox);
            EditGroupCombobox.SelectedValue = item.group_info;
            EditGroupCombobox.IsEnabled = !RPCApp.IsSubUser;
            EditError.Visibility = Visibility.Collapsed;
            EditWindowGrid.Visibility = Visibility.Visible;
        }

        private void DownArrowContextMenuResolved_Click(object sender, RoutedEventArgs e)
        {
            ContextMenuClickedItem = ((e.OriginalSource as FrameworkElement).DataContext as HostListData) ?? ContextMenuClickedItem;
            ContextMenuReslove_Click(sender, e);
            DisplayServiceQueueList(CompleteHostList, false);
        }

        #endregion

        #region Service queue filter

        private void ServiceQueueOpen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // the lists of the list shown, keeping the choices that filter it
            object group = GroupCombo.SelectedItem, status = StatusCombo.SelectedItem, assignee = AssigneeCombo.SelectedValue;
            FillServiceQueueFilters();
            GroupCombo.SelectedIndex = Math.Max(0, GroupCombo.Items.IndexOf(group));
            StatusCombo.SelectedIndex = Math.Max(0, StatusCombo.Items.IndexOf(status));
            AssigneeCombo.SelectedIndex = Math.Max(0, ((List<KeyValuePair<string, string>>)AssigneeCombo.ItemsSource).FindIndex(a => Equals(a.Key, assignee)));
            SQError.Visibility = Visibility.Collapsed;
            FilterWindow.Visibility = Visibility.Visible;
        }

        private void ServiceQueueClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FilterWindow.Visibility = Visibility.Hidden;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            FilterWindow.Visibility = Visibility.Hidden;
        }

        /// <summary>Reloads the filter lists from the current host list, each set to All.</summary>
        private void SQWindowRefreshIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FillServiceQueueFilters();
        }

        /// <summary>Shows the hosts that the group, assignee and status filters (FullFilter) let through.</summary>
        private void View_Click(object sender, RoutedEventArgs e)
        {
            FilterWindow.Visibility = Visibility.Hidden;
            DisplayServiceQueueList(CompleteHostList.Where(FullFilter).ToList(), true);
            ShowGrid(3);
        }

        /// <summary>Back from a filtered list to the whole service queue.</summary>
        private void ServiceQueueBack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GroupCombo.SelectedIndex = AssigneeCombo.SelectedIndex = StatusCombo.SelectedIndex = 0;
            ServiceQueueBack.Visibility = Visibility.Collapsed;
            SelectedListName.Text = strings.Service_Queue;
            DisplayServiceQueueList(CompleteHostList, false);
        }

        private void FillServiceQueueFilters()
        {
            GroupCombo.ItemsSource = new[] { strings.All }.Concat(CompleteHostList.Select(h => h.GroupInfoName).Where(s => !string.IsNullOrEmpty(s)).Distinct()).ToList();
            StatusCombo.ItemsSource = new[] { strings.All }.Concat(CompleteHostList.Select(h => h.DisplayState).Where(s => !string.IsNullOrEmpty(s)).Distinct()).ToList();
            List<KeyValuePair<string, string>> assignees = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(string.Empty, strings.All) };
            foreach (HostListData host in CompleteHostList.Where(h => !string.IsNullOrEmpty(h.AssignmeTopicID)))
            {
                if (!assignees.Any(a => a.Key == host.AssignmeTopicID))
                {
                    assignees.Add(new KeyValuePair<string, string>(host.AssignmeTopicID, string.IsNullOrEmpty(host.assignee_username_str) ? host.AssignmeTopicID : host.assignee_username_str));
                }
            }
            AssigneeCombo.DisplayMemberPath = "Value";
            AssigneeCombo.SelectedValuePath = "Key";
            AssigneeCombo.ItemsSource = assignees;
            GroupCombo.SelectedIndex = AssigneeCombo.SelectedIndex = StatusCombo.SelectedIndex = 0;
        }

        #endregion

        #region Create connection ID

        /// <summary>Opens the create-connection-ID pane with empty fields.</summary>
        private void CCIDContent_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenCreateConnectionID();
        }

        private void CreateConnectionIDBtn_Click(object sender, RoutedEventArgs e)
        {
            OpenCreateConnectionID();
        }

        private void OpenCreateConnectionID()
        {
            Customername.Text = EmailAddress.Text = Description.Text = string.Empty;
            FillGroups(CCIDGroupCombobox);
            ShareUniqueLinkGrid.Visibility = EditWindowGrid.Visibility = Visibility.Collapsed;
            ShowGrid(2);
            Customername.Focus();
        }

        private void FillGroups(ComboBox combo)
        {
            combo.DisplayMemberPath = "Value";
            combo.SelectedValuePath = "Key";
            combo.ItemsSource = null;
            combo.ItemsSource = groupsDictionary;
            combo.SelectedIndex = 0;
        }

        private void Customername_TextChanged(object sender, TextChangedEventArgs e)
        {
            CustomernameError.Visibility = Visibility.Collapsed;
        }

        private void EmailAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            EmailAddressError.Visibility = Visibility.Collapsed;
        }

        private void Description_TextChanged(object sender, TextChangedEventArgs e)
        {
            DescriptionError.Visibility = Visibility.Collapsed;
        }

        private void CustnameTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            EditError.Visibility = Visibility.Collapsed;
        }

        /// <summary>Back from the create or the edit pane to the service queue.</summary>
        private void BackFromCCID_MouseDown(object sender, MouseButtonEventArgs e)
        {
            EditWindowGrid.Visibility = Visibility.Collapsed;
            ShowGrid(8);
        }

        /// <summary>Creates the connection ID (customer, e-mail, description, group) and shows its link.</summary>
        private void CreateBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetWorkErrorWindow())
            {
                return;
            }
            string email = EmailAddress.Text.Trim();
            if (!string.IsNullOrEmpty(email) && (email.Length > 80 || !regexEmail.IsMatch(email)))
            {
                EmailAddressError.Visibility = Visibility.Visible;
                EmailAddress.Focus();
                return;
            }
            if (!AccountMayConnect())
            {
                return;
            }
            CCIDError.Visibility = Visibility.Collapsed;
            string body = TokenJson("group_id", CCIDGroupCombobox.SelectedValue, "customer_name", Customername.Text.Trim(), "customer_email", email,
                "description", Description.Text.Trim(), "remote_type", 0);
            brdIsBusy.Visibility = Visibility.Visible;
            Refresh(brdIsBusy);
            Thread thread = new Thread(() =>
            {
                string result = string.Empty;
                bool status = false;
                try
                {
                    status = ExecutePostURL(APIURLS.HelpdeskAPI + "connection", body, ref result);
                }
                catch (Exception ex)
                {
                    RPCSuiteLog.WriteLogFile("Exception @ CreateBtn_Click " + ex.Message);
                }
                Dispatcher.Invoke(new Action(() =>
                {
                    brdIsBusy.Visibility = Visibility.Collapsed;
                    ShareScreenModal response = null;
                    try
                    {
                        response = status ? JsonConvert.DeserializeObject<ShareScreenModal>(result) : null;
                    }
                    catch (Exception ex)
                    {
                        RPCSuiteLog.WriteLogFile("Exception in parsing the create connection ID response [" + ex.ToString() + "]");
                    }
                    if (response == null || response.status != "OK" || response.message == null)
                    {
                        CCIDError.Text = strings.Error_Occurred_TryAgain;
                        CCIDError.Visibility = Visibility.Visible;
                        return;
                    }
                    ShareLinkConnectionID.Text = response.message.connectionID;
                    ShareLinkTB.Text = ConnectionLink(response.message.connectionID);
                    ShareCopyLink.Visibility = Visibility.Visible;
                    ShareCopiedLinkbtn.Visibility = Visibility.Collapsed;
                    ShowGrid(8);
                    ShareUniqueLinkGrid.Visibility = Visibility.Visible;
                }));
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>The customer's link of a connection ID, as the access-customer-device page shows it.</summary>
        private static string ConnectionLink(string connectionID)
        {
            string id = (connectionID ?? string.Empty).Replace("#", "").Replace("-", "");
            if (id.Length == 9)
            {
                id = id.Substring(0, 3) + "-" + id.Substring(3, 3) + "-" + id.Substring(6, 3);
            }
            return "https://app.helpdesk.example/hd-app/help?id=" + id;
        }

        /// <summary>A suspended account or an ended trial gets the upgrade box instead.</summary>
        private bool AccountMayConnect()
        {
            string accountStatus = ini.Read("AccountStatus", "General Settings");
            string freeTrailDays = ini.Read("FreeTrailDays", ini.Read("Username", "DesktopIconClick"));
            if ((accountStatus != "S" || string.IsNullOrEmpty(accountStatus)) && freeTrailDays != "0")
            {
                return true;
            }
            upgradeBox = new UpgradeBox(this);
            upgradeBox.Owner = this;
            upgradeBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Opacity = 0.3;
            upgradeBox.ShowDialog();
            this.Opacity = 1;
            return false;
        }

        #endregion

        #region Share link

        private void ShareCopyLink_Click(object sender, RoutedEventArgs e)
        {
            CopyLinkToClipboard(ShareLinkTB.Text, ShareCopyLink, ShareCopiedLinkbtn);
        }

        private void CopyLink_Click(object sender, RoutedEventArgs e)
        {
            CopyLinkToClipboard(EditShareLinkTB.Text, CopyLink, EditCopiedLinkbtn);
        }

        /// <summary>Copies the link and shows the copied button for five seconds.</summary>
        private void CopyLinkToClipboard(string link, Button copyButton, Button copiedButton)
        {
            try
            {
                Clipboard.SetDataObject(link);
                copyButton.Visibility = Visibility.Hidden;
                copiedButton.Visibility = Visibility.Visible;
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
                timer.Tick += (s, args) =>
                {
                    copyButton.Visibility = Visibility.Visible;
                    copiedButton.Visibility = Visibility.Hidden;
                    timer.Stop();
                };
                timer.Start();
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ ClipBoard_Click [" + ex.ToString() + "]");
            }
        }

        private void hyperlinkText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start("https://app.helpdesk.example/hd-app/help");
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ hyperlinkText [" + ex.ToString() + "]");
            }
        }

        private void BackFromSULGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShareUniqueLinkGrid.Visibility = Visibility.Collapsed;
            ShowGrid(8);
        }

        private void ShareOK_Click(object sender, RoutedEventArgs e)
        {
            ShareUniqueLinkGrid.Visibility = Visibility.Collapsed;
            ShowGrid(8);
        }

        private void CreateAnotherID_Click(object sender, RoutedEventArgs e)
        {
            OpenCreateConnectionID();
        }

        #endregion

        #region Edit connection ID

        /// <summary>Saves the customer, e-mail, description and group of the connection ID being edited.</summary>
        private void EditSaveIDBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetWorkErrorWindow() || ContextMenuClickedItem == null)
            {
                return;
            }
            string email = EmailAddTB.Text.Trim();
            if (!string.IsNullOrEmpty(email) && (email.Length > 80 || !regexEmail.IsMatch(email)))
            {
                EditError.Text = strings.Enter_Valid_EmailAdd;
                EditError.Visibility = Visibility.Visible;
                return;
            }
            string result = string.Empty;
            try
            {
                string body = TokenJson("connection_id", ContextMenuClickedItem.ConnectionID, "group_id", EditGroupCombobox.SelectedValue, "customer_name", CustnameTB.Text.Trim(),
                    "customer_email", email, "description", EditdescriptionTB.Text.Trim(), "remote_type", 0);
                if (ExecutePostURL(APIURLS.HelpdeskAPI + "connection", body, ref result) && (string)JObject.Parse(result)["status"] == "OK")
                {
                    ContextMenuClickedItem.ClientName = CustnameTB.Text.Trim();
                    ContextMenuClickedItem.customer_email = email;
                    ContextMenuClickedItem.comments = EditdescriptionTB.Text.Trim();
                    ContextMenuClickedItem.group_info = Convert.ToString(EditGroupCombobox.SelectedValue);
                    string groupName;
                    ContextMenuClickedItem.GroupInfoName = ContextMenuClickedItem.group_info != string.Empty && groupsDictionary.TryGetValue(ContextMenuClickedItem.group_info, out groupName) ? groupName : string.Empty;
                    BackFromCCID_MouseDown(sender, null);
                    DisplayServiceQueueList(CompleteHostList, false);
                    return;
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Exception @ EditSaveIDBtn_Click " + ex.Message);
            }
            EditError.Text = strings.Error_Occurred_TryAgain;
            EditError.Visibility = Visibility.Visible;
        }

        /// <summary>Cancels the connection ID being edited, after the confirmation, as the session menu's Delete does.</summary>
        private void CancelIDBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!ShowNetWorkErrorWindow() || !AccountMayConnect())
            {
                return;
            }
            DeleteConfirmationBox msgbox = new DeleteConfirmationBox();
            msgbox.Owner = this;
            msgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            msgbox.ShowInTaskbar = false;
            msgbox.ShowDialog();
            if (msgbox.windowResult == true)
            {
                DeleteConnectionID();
                BackFromCCID_MouseDown(sender, null);
                DisplayServiceQueueList(CompleteHostList, false);
            }
        }

        #endregion
    }
}
