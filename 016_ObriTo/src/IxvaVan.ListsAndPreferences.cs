using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ObriTo
{
    /// <summary>
    /// The main window's list handlers (search, refresh, sort headers, row right-click, filter window), its preference
    /// controls, which write the settings that Preferences_Loaded reads back, and the feedback screen's inputs.
    /// </summary>
    public partial class IxvaVan : Window, INotifyPropertyChanged
    {
        private bool CustomerNameCurrentSortOder, StatusCurrentSortOder, AssigneeCurrentSortOder, GroupCurrentSortOder;

        #region Search

        /// <summary>A click on the search frame goes to its box, not to the window's MouseLeftButtonDown, which drags the window.</summary>
        private void BorderForSearch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            treeSearchBox.Focus();
            e.Handled = true;
        }

        /// <summary>The service-queue list shows the hosts that FullFilter lets through; UserFilter reads this text.</summary>
        private void treeSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            isSearch = !string.IsNullOrEmpty(treeSearchBox.Text);
            if (viewDefined)
                DefineView();
            ICollectionView view = CollectionViewSource.GetDefaultView(HostListView.ItemsSource);
            if (view == null)
                return;
            view.Refresh();
            NoListContent = isSearch && view.IsEmpty ? "No Results" : string.Empty;
        }

        private void SearchCloseImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            treeSearchBox.Text = string.Empty;
        }

        private void NewBorderForSearch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NewtreeSearchBox.Focus();
            e.Handled = true;
        }

        /// <summary>Filters the open tab (sessions, history, favourites) by the text, as the tab buttons do.</summary>
        private void NewtreeSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SelectedTab == 0)
                FilterSessionHostList();
            else if (SelectedTab == 1)
                FilterHistoryHostList();
            else if (SelectedTab == 2)
                FilterFavoritesHostList();
        }

        private void NewSearchCloseImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResetNewSearchText();
        }

        #endregion

        #region List

        private void RefreshIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!ShowNetWorkErrorWindow())
                return;
            refreshButton_Click(sender, e);
            new System.Threading.Thread(DoAutoRefresh) { IsBackground = true }.Start();
        }

        private void CNHeadGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SortHostList("ClientName", CNSortImage, ref CustomerNameCurrentSortOder);
        }

        /// <summary>Status order (active, online, in session, offline) or its reverse, as DisplayStatusList lays it out.</summary>
        private void StHeadeGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            StatusCurrentSortOder = !StatusCurrentSortOder;
            DisplayStatusList(CompleteHostList, false, StatusCurrentSortOder);
            ShowSortImage(StSortImage, StatusCurrentSortOder);
        }

        private void AssigneeHeaderGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SortHostList("AssignmeTopicID", AssSortImage, ref AssigneeCurrentSortOder);
        }

        private void GroupHeaderLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SortHostList("GroupInfoName", GHSortImage, ref GroupCurrentSortOder);
        }

        /// <summary>Sorts the service-queue list by a column, each click the other way, as SortGridByDateTime does for sessions.</summary>
        private void SortHostList(string columnHeader, Image sortImage, ref bool currentSortOder)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(HostListView.ItemsSource);
            if (view == null)
                return;
            currentSortOder = !currentSortOder;
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(columnHeader, currentSortOder ? ListSortDirection.Ascending : ListSortDirection.Descending));
            ShowSortImage(sortImage, currentSortOder);
        }

        private void ShowSortImage(Image sortImage, bool ascending)
        {
            CNSortImage.Visibility = StSortImage.Visibility = AssSortImage.Visibility = GHSortImage.Visibility = Visibility.Collapsed;
            sortImage.Visibility = Visibility.Visible;
            sortImage.Source = new BitmapImage(new Uri(ascending ? "/Resources/Helpdesk/sort-icon-down@1x.png" : "/Resources/Helpdesk/sort-icon-uparrow@1x.png", UriKind.Relative));
        }

        /// <summary>A right click picks the row under the mouse, the host that the list's context menu then acts on.</summary>
        private void HostListView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            HostListData clickedRow = (e.OriginalSource as FrameworkElement)?.DataContext as HostListData;
            if (clickedRow == null)
                return;
            ContextMenuClickedItem = clickedRow;
        }

        /// <summary>A click inside the filter window must not reach the window, whose MouseLeftButtonDown hides it.</summary>
        private void FilterWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        #region Preferences

        private void BackFromPreference_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowGrid(4);
        }

        /// <summary>Writes a setting changed by the user; Preferences_Loaded's own filling of the controls writes nothing.</summary>
        private void WritePreference(string key, string value, string section)
        {
            if (PreferenceLoaded)
                ini.Write(key, value, section);
        }

        private void ShowHidechkBox_Checked(object sender, RoutedEventArgs e)
        {
            WritePreference("MinimizeTray", "0", "General Settings");
            if (PreferenceLoaded && notifyIcon != null)
                notifyIcon.ShowNotifyIcon();
        }

        private void ShowHidechkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            WritePreference("MinimizeTray", "1", "General Settings");
            if (PreferenceLoaded && notifyIcon != null)
                notifyIcon.HideNotifyIcon();
        }

        private void ShowNotifications_Checked(object sender, RoutedEventArgs e)
        {
            WritePreference("Notify", "1", "General Settings");
        }

        private void ShowNotifications_Unchecked(object sender, RoutedEventArgs e)
        {
            WritePreference("Notify", "0", "General Settings");
        }

        private void KeyCombination_Checked(object sender, RoutedEventArgs e)
        {
            WritePreference("KeyC", "1", "General Settings");
        }

        private void KeyCombination_Unchecked(object sender, RoutedEventArgs e)
        {
            WritePreference("KeyC", "0", "General Settings");
        }

        private void enableLanCombo_Checked(object sender, RoutedEventArgs e)
        {
            WritePreference("EnableLan", "1", "Network Settings");
        }

        private void enableLanCombo_Unchecked(object sender, RoutedEventArgs e)
        {
            WritePreference("EnableLan", "0", "Network Settings");
        }

        private void chkEnableUDP_Checked(object sender, RoutedEventArgs e)
        {
            WritePreference("disable_p2p", "0", "General Settings");
        }

        private void chkEnableUDP_Unchecked(object sender, RoutedEventArgs e)
        {
            WritePreference("disable_p2p", "1", "General Settings");
        }

        private void chkEnableAutoSessionRecording_Checked(object sender, RoutedEventArgs e)
        {
            WritePreference("RecordingAutomatically", "1", ini.Read("Username", "DesktopIconClick"));
        }

        private void chkEnableAutoSessionRecording_Unchecked(object sender, RoutedEventArgs e)
        {
            WritePreference("RecordingAutomatically", "0", ini.Read("Username", "DesktopIconClick"));
        }

        private void LockOnSessionEnd_Checked(object sender, RoutedEventArgs e)
        {
            WritePreference("OnCloseLock", "1", "Advanced Settings");
        }

        private void LockOnSessionEnd_Unchecked(object sender, RoutedEventArgs e)
        {
            WritePreference("OnCloseLock", "0", "Advanced Settings");
        }

        /// <summary>Viewer and host hardware acceleration, the two keys Preferences_Loaded fills this box from.</summary>
        private void HWAcclr_Checked(object sender, RoutedEventArgs e)
        {
            WritePreference("ViewerHW", "1", "Advanced Settings");
            WritePreference("HostHW", "1", "Advanced Settings");
        }

        private void HWAcclr_Unchecked(object sender, RoutedEventArgs e)
        {
            WritePreference("ViewerHW", "0", "Advanced Settings");
            WritePreference("HostHW", "0", "Advanced Settings");
        }

        /// <summary>Items: automatic, quality, speed (Preferences_Loaded selects 1 for "quality", 2 for "speed", else 0).</summary>
        private void QualityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string[] qualities = { "automatic", "quality", "speed" };
            if (QualityComboBox.SelectedIndex >= 0)
                WritePreference("SelectedQuality", qualities[QualityComboBox.SelectedIndex], "General Settings");
        }

        /// <summary>The slider stands on the positions of INA_Slider_Dic; its minutes go to [General Settings] Inactivity and the codec settings (1440: off, 0).</summary>
        private void InactivitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!PreferenceLoaded)
                return;
            int position = (int)Math.Round(e.NewValue);
            string minutes = INA_Slider_Dic.FirstOrDefault(x => x.Value == position).Key;
            if (minutes == null)
                return;
            UpdateInactivitySlider(position);
            WritePreference("Inactivity", minutes, "General Settings");
            PerformanceCodecJson.Instance.UpdateJsonSettingInactiveTimeOut(minutes == "1440" ? 0 : int.Parse(minutes));
        }

        #endregion

        #region Feedback

        /// <summary>Send feedback in the account menu opens the feedback screen, as the tray's item does.</summary>
        private void helpToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowGrid(6);
        }

        private void fbContactNo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(char.IsDigit);
        }

        private void fbConnectionID_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(char.IsDigit);
        }

        private void fbClose_Click_1(object sender, RoutedEventArgs e)
        {
            ShowGrid(4);
        }

        #endregion
    }
}
