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
    }
}
