/*
 * Filters, counts and lays out the window's three host lists, sessions, history and favorites,
 * which SelectedTab selects as 0, 1 and 2, and it also loads the country calling-code list. Each
 * Filter…HostList method sets the shared filterCount to zero and installs a predicate on that
 * list's default collection view. Each item the predicate keeps adds one to the count, and the
 * matching Update…FilerCountAndUI then reads the count to show either the list with its total or
 * an empty or no-search-result panel. The layout helpers size the active list from the height of
 * LoggedInGridNewAccounts and show or hide per-row dummy columns as the vertical scrollbar comes
 * and goes, keeping past state in fields so repeated calls change little. GetCountries posts
 * stored tokens to a web service, and ParseGetCountriesResponse rebuilds CountryCodesList from the
 * JSON reply.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ObriTo
{
    public partial class IxvaVan : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shows a per-row dummy column while the active list has no vertical scrollbar and
        /// collapses it once a scrollbar appears. It acts only when the scrollbar's computed
        /// visibility differs from the previous call, so calling it on every layout pass costs
        /// little. Tab 0 works on CompleteHostList and tab 1 on HistoryHostList; tab 2 is not
        /// handled. Any exception is logged and swallowed.
        /// </summary>
        private void SetDummyColumnVisibiltyCollapsedForColumnsAlignment()
        {
            try
            {
                if (SelectedTab == 0)
                {
                    // The ScrollViewer sits inside the ListView's visual tree, so it is searched
                    // for once and cached in a field. If it is not found yet, the field stays null
                    // and the search repeats on the next call.
                    if (SessionListViewScrollViewer == null)
                    {
                        SessionListViewScrollViewer = FindVisualChild<ScrollViewer>(this.HostListViewSessions);
                        if (SessionListViewScrollViewer != null)
                        {
                            // The stored status starts equal to the current one, so the first call
                            // after the viewer is found changes nothing. Only a later switch of
                            // the scrollbar triggers the toggle.
                            SessionListViewPreviousScrollStatus = SessionListViewScrollViewer.ComputedVerticalScrollBarVisibility;
                        }

                    }

                    // The stored status is updated before the items are touched, so the same
                    // change is not handled twice by later calls.
                    if (SessionListViewScrollViewer != null
                                    && SessionListViewScrollViewer.ComputedVerticalScrollBarVisibility != SessionListViewPreviousScrollStatus)
                    {
                        SessionListViewPreviousScrollStatus = SessionListViewScrollViewer.ComputedVerticalScrollBarVisibility;

                        // The first item's dummy-column visibility stands for the whole list. On
                        // an empty list FirstOrDefault gives default(Visibility), which is
                        // Visible, and the ForEach calls then have nothing to change.
                        var ItemSource = new ObservableCollection<HostListData>(CompleteHostList);
                        Visibility CurrentItemSourceDummyColumVisibility = ItemSource.ToList().Select(x => x.DummyColumnVisibilty).FirstOrDefault();

                        // Example: rows are added, the scrollbar turns Visible, and the first item
                        // still shows its dummy column, so every item's column is collapsed. When
                        // the scrollbar later goes away, every column is made Visible again. A
                        // Hidden status matches neither branch, so only the stored value moves.
                        if (SessionListViewPreviousScrollStatus == Visibility.Visible)
                        {
                            if (CurrentItemSourceDummyColumVisibility != Visibility.Collapsed)
                            {
                                ItemSource.ToList().ForEach(
                                        x =>
                                        {
                                            x.DummyColumnVisibilty = Visibility.Collapsed;
                                        }
                                    );
                            }
                        }
                        else if (SessionListViewPreviousScrollStatus == Visibility.Collapsed)
                        {
                            if (CurrentItemSourceDummyColumVisibility != Visibility.Visible)
                            {
                                ItemSource.ToList().ForEach(
                                        x =>
                                        {
                                            x.DummyColumnVisibilty = Visibility.Visible;
                                        }
                                    );
                            }
                        }
                    }
                }

                if (SelectedTab == 1)
                {
                    // Uses the same caching and change detection as tab 0, but with separate
                    // fields, so the sessions and history lists track their scrollbars
                    // independently of each other.
                    if (HistoryListViewScrollViewer == null)
                    {
                        HistoryListViewScrollViewer = FindVisualChild<ScrollViewer>(this.HostListViewHistory);
                        if (HistoryListViewScrollViewer != null)
                        {
                            HistoryListViewPreviousScrollStatus = HistoryListViewScrollViewer.ComputedVerticalScrollBarVisibility;
                        }

                    }
                    if (HistoryListViewScrollViewer != null
                            && HistoryListViewScrollViewer.ComputedVerticalScrollBarVisibility != HistoryListViewPreviousScrollStatus)
                    {
                        HistoryListViewPreviousScrollStatus = HistoryListViewScrollViewer.ComputedVerticalScrollBarVisibility;

                        // History rows use HistoryDummyColumnVisibilty; the same first-item check
                        // and empty-list behavior apply here.
                        var ItemSource = new ObservableCollection<HistoryHostList>(this.HistoryHostList);
                        Visibility CurrentItemSourceDummyColumVisibility = ItemSource.ToList().Select(x => x.HistoryDummyColumnVisibilty).FirstOrDefault();

                        if (HistoryListViewPreviousScrollStatus == Visibility.Visible)
                        {
                            if (CurrentItemSourceDummyColumVisibility != Visibility.Collapsed)
                            {
                                ItemSource.ToList().ForEach(
                                        x =>
                                        {
                                            x.HistoryDummyColumnVisibilty = Visibility.Collapsed;
                                        }
                                    );
                            }
                        }
                        else if (HistoryListViewPreviousScrollStatus == Visibility.Collapsed)
                        {
                            if (CurrentItemSourceDummyColumVisibility != Visibility.Visible)
                            {
                                ItemSource.ToList().ForEach(
                                        x =>
                                        {
                                            x.HistoryDummyColumnVisibilty = Visibility.Visible;
                                        }
                                    );
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() includes the exception type and stack trace, not just the message.
                RPCSuiteLog.WriteLogFile("Exception : @ : SetDummyColumnVisibiltyCollapsedForColumnsAlignment " + ex.ToString());
            }
        }

        /// <summary>
        /// Sets the active tab's list height to the height of LoggedInGridNewAccounts minus a fixed
        /// margin of 226, 220 or 190 units. The margin depends on whether
        /// FreeTrialWithoutConfigureGrid is shown, on the window state and on whether the vertical
        /// scrollbar is visible. The two isAdjusted flags record the last margin applied, so the
        /// one-time steps at the top of each branch do not rerun. A null or Hidden
        /// FreeTrialWithoutConfigureGrid matches neither branch and changes nothing.
        /// </summary>
        private void AdjustListViewHeightWhenNoLowerBanner()
        {
            try
            {
                if (FreeTrialWithoutConfigureGrid != null && FreeTrialWithoutConfigureGrid.Visibility == Visibility.Visible)
                {
                    // Runs once on entering this state. Example: an ActualHeight of 700 gives a
                    // list height of 700 - 226 = 474. After that, isAdjustedScrollHeightWith226
                    // blocks this step until another branch clears it.
                    if (!isAdjustedScrollHeightWith226)
                    {
                        // ActualHeight stays 0 until layout has sized the grid, and each step is
                        // skipped until then.
                        if (this.LoggedInGridNewAccounts.ActualHeight > 0)
                        {
                            if (SelectedTab == 0)
                            {
                                this.HostListViewSessions.Height = this.LoggedInGridNewAccounts.ActualHeight - 226;
                            }
                            if (SelectedTab == 1)
                            {
                                this.HostListViewHistory.Height = this.LoggedInGridNewAccounts.ActualHeight - 226;
                            }
                            if (SelectedTab == 2)
                            {
                                this.HostListViewFavorites.Height = this.LoggedInGridNewAccounts.ActualHeight - 226;
                            }

                            // Clearing the 190 flag lets the one-time 190 step below run again
                            // after the grid is collapsed.
                            this.isAdjustedScrollHeightWith190 = false;
                            this.isAdjustedScrollHeightWith226 = true;
                        }
                    }

                    // When the window is maximized, the margin follows the scrollbar on every
                    // call. A visible scrollbar gives 220 (700 becomes 480) and no scrollbar gives
                    // 190 (700 becomes 510). The scrollbar checked is always the one in
                    // HostListViewSessions, whichever tab is selected.
                    if (this.WindowState == WindowState.Maximized)
                    {
                        ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(this.HostListViewSessions);
                        if (scrollViewer != null)
                        {
                            if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                            {
                                if (this.LoggedInGridNewAccounts.ActualHeight > 0)
                                {
                                    if (SelectedTab == 0)
                                    {
                                        this.HostListViewSessions.Height = this.LoggedInGridNewAccounts.ActualHeight - 220;
                                    }
                                    if (SelectedTab == 1)
                                    {
                                        this.HostListViewHistory.Height = this.LoggedInGridNewAccounts.ActualHeight - 220;
                                    }
                                    if (SelectedTab == 2)
                                    {
                                        this.HostListViewFavorites.Height = this.LoggedInGridNewAccounts.ActualHeight - 220;
                                    }
                                    this.isAdjustedScrollHeightWith190 = false;
                                    this.isAdjustedScrollHeightWith226 = true;
                                }
                            }
                            else
                            {
                                if (this.LoggedInGridNewAccounts.ActualHeight > 0)
                                {
                                    if (SelectedTab == 0)
                                    {
                                        this.HostListViewSessions.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                                    }
                                    if (SelectedTab == 1)
                                    {
                                        this.HostListViewHistory.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                                    }
                                    if (SelectedTab == 2)
                                    {
                                        this.HostListViewFavorites.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                                    }

                                    this.isAdjustedScrollHeightWith190 = true;
                                    this.isAdjustedScrollHeightWith226 = false;
                                }
                            }
                        }
                    }
                    // In the normal window state, a visible scrollbar applies the 226 margin only
                    // while isAdjustedScrollHeightWith190 is false, then sets that flag, so the
                    // height is not recomputed on later calls. Without a scrollbar, the 190 margin
                    // is applied on every call.
                    if (this.WindowState == WindowState.Normal)
                    {
                        ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(this.HostListViewSessions);
                        if (scrollViewer != null)
                        {
                            if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                            {
                                if (!isAdjustedScrollHeightWith190)
                                {
                                    if (this.LoggedInGridNewAccounts.ActualHeight > 0)
                                    {
                                        if (SelectedTab == 0)
                                        {
                                            this.HostListViewSessions.Height = this.LoggedInGridNewAccounts.ActualHeight - 226;
                                        }
                                        if (SelectedTab == 1)
                                        {
                                            this.HostListViewHistory.Height = this.LoggedInGridNewAccounts.ActualHeight - 226;
                                        }
                                        if (SelectedTab == 2)
                                        {
                                            this.HostListViewFavorites.Height = this.LoggedInGridNewAccounts.ActualHeight - 226;
                                        }

                                        this.isAdjustedScrollHeightWith226 = false;
                                        this.isAdjustedScrollHeightWith190 = true;
                                    }
                                }

                            }
                            else
                            {
                                if (this.LoggedInGridNewAccounts.ActualHeight > 0)
                                {
                                    if (SelectedTab == 0)
                                    {
                                        this.HostListViewSessions.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                                    }
                                    if (SelectedTab == 1)
                                    {
                                        this.HostListViewHistory.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                                    }
                                    if (SelectedTab == 2)
                                    {
                                        this.HostListViewFavorites.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                                    }

                                    this.isAdjustedScrollHeightWith190 = true;
                                    this.isAdjustedScrollHeightWith226 = false;
                                }
                            }
                        }
                    }
                }
                else if (FreeTrialWithoutConfigureGrid != null && FreeTrialWithoutConfigureGrid.Visibility == Visibility.Collapsed)
                {
                    // With FreeTrialWithoutConfigureGrid collapsed, the one-time starting margin
                    // is 190 (700 becomes 510) instead of 226. The maximized and normal cases
                    // below follow the same rules as the visible branch.
                    if (!isAdjustedScrollHeightWith190)
                    {
                        if (this.LoggedInGridNewAccounts.ActualHeight > 0)
                        {
                            if (SelectedTab == 0)
                            {
                                this.HostListViewSessions.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                            }
                            if (SelectedTab == 1)
                            {
                                this.HostListViewHistory.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                            }
                            if (SelectedTab == 2)
                            {
                                this.HostListViewFavorites.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                            }

                            this.isAdjustedScrollHeightWith226 = false;
                            this.isAdjustedScrollHeightWith190 = true;
                        }
                    }

                    if (this.WindowState == WindowState.Maximized)
                    {
                        ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(this.HostListViewSessions);
                        if (scrollViewer != null)
                        {
                            if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                            {
                                if (this.LoggedInGridNewAccounts.ActualHeight > 0)
                                {
                                    if (SelectedTab == 0)
                                    {
                                        this.HostListViewSessions.Height = this.LoggedInGridNewAccounts.ActualHeight - 220;
                                    }
                                    if (SelectedTab == 1)
                                    {
                                        this.HostListViewHistory.Height = this.LoggedInGridNewAccounts.ActualHeight - 220;
                                    }
                                    if (SelectedTab == 2)
                                    {
                                        this.HostListViewFavorites.Height = this.LoggedInGridNewAccounts.ActualHeight - 220;
                                    }
                                    this.isAdjustedScrollHeightWith190 = false;
                                    this.isAdjustedScrollHeightWith226 = true;
                                }
                            }
                            else
                            {
                                if (this.LoggedInGridNewAccounts.ActualHeight > 0)
                                {
                                    if (SelectedTab == 0)
                                    {
                                        this.HostListViewSessions.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                                    }
                                    if (SelectedTab == 1)
                                    {
                                        this.HostListViewHistory.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                                    }
                                    if (SelectedTab == 2)
                                    {
                                        this.HostListViewFavorites.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                                    }

                                    this.isAdjustedScrollHeightWith190 = true;
                                    this.isAdjustedScrollHeightWith226 = false;
                                }
                            }
                        }
                    }
                    // As in the visible branch, the 226 margin here is guarded by
                    // isAdjustedScrollHeightWith190, so repeated calls with the scrollbar shown
                    // leave the height alone.
                    if (this.WindowState == WindowState.Normal)
                    {
                        ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(this.HostListViewSessions);
                        if (scrollViewer != null)
                        {
                            if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                            {
                                if (!isAdjustedScrollHeightWith190)
                                {
                                    if (this.LoggedInGridNewAccounts.ActualHeight > 0)
                                    {
                                        if (SelectedTab == 0)
                                        {
                                            this.HostListViewSessions.Height = this.LoggedInGridNewAccounts.ActualHeight - 226;
                                        }
                                        if (SelectedTab == 1)
                                        {
                                            this.HostListViewHistory.Height = this.LoggedInGridNewAccounts.ActualHeight - 226;
                                        }
                                        if (SelectedTab == 2)
                                        {
                                            this.HostListViewFavorites.Height = this.LoggedInGridNewAccounts.ActualHeight - 226;
                                        }

                                        this.isAdjustedScrollHeightWith226 = false;
                                        this.isAdjustedScrollHeightWith190 = true;
                                    }
                                }

                            }
                            else
                            {
                                if (this.LoggedInGridNewAccounts.ActualHeight > 0)
                                {
                                    if (SelectedTab == 0)
                                    {
                                        this.HostListViewSessions.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                                    }
                                    if (SelectedTab == 1)
                                    {
                                        this.HostListViewHistory.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                                    }
                                    if (SelectedTab == 2)
                                    {
                                        this.HostListViewFavorites.Height = this.LoggedInGridNewAccounts.ActualHeight - 190;
                                    }

                                    this.isAdjustedScrollHeightWith190 = true;
                                    this.isAdjustedScrollHeightWith226 = false;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a failed resize leaves whatever
                // heights were already set.
                RPCSuiteLog.WriteLogFile("Exception : @ : AdjustListViewHeightWhenNoLowerBanner " + ex.ToString());
            }
        }


        /// <summary>
        /// Re-applies the selected tab by calling that tab's radio-button click handler with a null
        /// sender and null arguments, so those handlers must not rely on either parameter. Only
        /// SelectedTab values 0, 1 and 2 do anything.
        /// </summary>
        public void RetainTabSelection()
        {
            if (SelectedTab == 0)
            {
                rbtnSession_Click(null, null);
            }

            if (SelectedTab == 1)
            {
                rbtnHistory_Click(null, null);
            }

            if (SelectedTab == 2)
            {
                rbtnFavorites_Click(null, null);
            }
        }



        /// <summary>
        /// Hides the date-time and session-type sort images together, so neither header shows a
        /// sort arrow.
        /// </summary>
        private void CollapseNewAccountAllSortImages()
        {
            imgDateTimeSort.Visibility = Visibility.Collapsed;
            imgSessionTypeSort.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Re-applies the session search. filterCount is reset first because FilterSessionPredicate
        /// adds to it, and setting the view's Filter refreshes the view, running the predicate over
        /// the items before UpdateFilerCountAndUI reads the total. With no ItemsSource, the count
        /// is zeroed but the UI is left as it was.
        /// </summary>
        private void FilterSessionHostList()
        {
            this.filterCount = 0;
            if (HostListViewSessions.ItemsSource != null)
            {
                SessionFilter(FilterSessionPredicate);
                UpdateFilerCountAndUI();
            }
        }

        /// <summary>
        /// Switches the panel to the sessions view after filtering. A count of 0 collapses every
        /// list, header and the list section, and the total labels are set Hidden rather than
        /// Collapsed so they keep their layout space. Otherwise it shows the session headers, list
        /// and count (12 matches give lblTotalCount "12") and hides the other tabs' parts.
        /// </summary>
        private void UpdateFilerCountAndUI()
        {
            if (this.filterCount == 0)
            {
                grdHistoryHeaders.Visibility = Visibility.Collapsed;
                HostListViewHistory.Visibility = Visibility.Collapsed;
                HostListViewFavorites.Visibility = Visibility.Collapsed;
                grdFavoritesHeaders.Visibility = Visibility.Collapsed;
                grdSessionHeaders.Visibility = Visibility.Collapsed;
                dkpNewAccountListViewSection.Visibility = Visibility.Collapsed;
                spHistoryEmptyList.Visibility = Visibility.Collapsed;
                spFavoritesEmptyList.Visibility = Visibility.Collapsed;
                // The search box decides which placeholder appears: a blank box means the list
                // itself has no sessions, while typed text means the search found nothing.
                if (string.IsNullOrEmpty(NewtreeSearchBox.Text.Trim()))
                {
                    spSessionsEmptyList.Visibility = Visibility.Visible;
                    spNoSearchResult.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spNoSearchResult.Visibility = Visibility.Visible;
                    spSessionsEmptyList.Visibility = Visibility.Collapsed;
                }

                lblTotalSession.Visibility = Visibility.Hidden;
                lblTotalHistory.Visibility = Visibility.Collapsed;
                lblTotalFavorites.Visibility = Visibility.Collapsed;

                lblTotalCount.Visibility = Visibility.Hidden;
                lblTotalCount.Text = "0";
            }
            else
            {
                spSessionsEmptyList.Visibility = Visibility.Collapsed;
                lblTotalSession.Visibility = Visibility.Visible;
                lblTotalCount.Visibility = Visibility.Visible;
                lblTotalCount.Text = this.filterCount.ToString();
                grdSessionHeaders.Visibility = Visibility.Visible;
                HostListViewSessions.Visibility = Visibility.Visible;
                grdHistoryHeaders.Visibility = Visibility.Collapsed;
                HostListViewHistory.Visibility = Visibility.Collapsed;
                HostListViewFavorites.Visibility = Visibility.Collapsed;
                grdFavoritesHeaders.Visibility = Visibility.Collapsed;
                lblTotalHistory.Visibility = Visibility.Collapsed;
                lblTotalFavorites.Visibility = Visibility.Collapsed;
                dkpNewAccountListViewSection.Visibility = Visibility.Visible;
                spSessionsEmptyList.Visibility = Visibility.Collapsed;
                spNoSearchResult.Visibility = Visibility.Collapsed;
                spHistoryEmptyList.Visibility = Visibility.Collapsed;
                spFavoritesEmptyList.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// GetDefaultView returns the one view shared by every binding to the same collection, so
        /// this filter also applies wherever else that collection is shown. A null view leaves any
        /// filter unchanged.
        /// </summary>
        private void SessionFilter(Predicate<object> predicate)
        {

            ICollectionView dataView = CollectionViewSource.GetDefaultView(HostListViewSessions.ItemsSource);
            if (dataView == null)
                return;
            dataView.Filter = predicate;

        }

        /// <summary>
        /// Predicate for the session view. It keeps only HostListData items that pass both the
        /// group test and the search-text test, counting each kept item in filterCount. Items of
        /// any other type are dropped. Any exception during the test, such as a null group_info,
        /// also drops the item silently instead of breaking the view's refresh.
        /// </summary>
        public bool FilterSessionPredicate(object data)
        {

            try
            {
                HostListData hostItem = data as HostListData;
                if (hostItem != null)
                {
                    if (NewGroupAndUserFilter(hostItem))
                    {
                        // The count grows on every evaluation, so it equals the number of visible
                        // rows only right after a run that started from zero.
                        this.filterCount += 1;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private bool NewGroupAndUserFilter(HostListData hostItem)
        {

            // The && means a host outside the selected group skips the text search entirely.
            return NewGroupFilter(hostItem) && NewUserFilter(hostItem);
        }

        /// <summary>
        /// Filter the host list by group selected in combo box
        /// </summary>
        /// <param name="hostItem">Datasource to filter</param>
        /// <returns><b>true</b> If the hostadmin's related hosts filtered by selected group else <b>false</b></returns>
        private bool NewGroupFilter(HostListData hostItem)
        {
            // With nothing selected in the group combo box, every host is hidden rather than
            // shown.
            if (cmbNewAccountHostGroups.SelectedItem == null)
                return false;

            // The combo items must be KeyValuePair<string, string> whose Key is the group name;
            // any other item type throws InvalidCastException, which FilterSessionPredicate turns
            // into a hidden row. The comparison is ordinal and ignores case, so "Sales" equals
            // "SALES".
            string selectedGroup = ((KeyValuePair<string, string>)cmbNewAccountHostGroups.SelectedItem).Key;
            return hostItem.group_info.Equals(selectedGroup, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Filter the host list by user keyed in textbox
        /// </summary>
        /// <param name="hostItem">Datasource to filter</param>
        /// <returns><b>true</b> If the host user's matches with entered text else <b>false</b></returns>
        private bool NewUserFilter(HostListData hostItem)
        {
            // An empty or all-space search keeps every host, leaving the group test to decide
            // alone.
            string text = NewtreeSearchBox.Text.Trim();
            if (string.IsNullOrEmpty(text))
                return true;

            // The nested checks keep the host if the text occurs, ignoring case, in any of
            // created_at, Topic, SessionID, machine_id, CreatedUserName, SessionType, SessionText,
            // CustomeNameOrEmail or CustomerStatus. Each level is reached only when the field
            // above is empty or lacks the text. Example: " abc " trims to "abc", and a Topic of
            // "xABCy" keeps the host without checking the later fields.
            if (string.IsNullOrEmpty(hostItem.created_at)
                            || hostItem.created_at.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
            {
                if (string.IsNullOrEmpty(hostItem.Topic)
                            || hostItem.Topic.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    if (string.IsNullOrEmpty(hostItem.SessionID)
                             || hostItem.SessionID.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        if (string.IsNullOrEmpty(hostItem.machine_id)
                                    || hostItem.machine_id.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            if (string.IsNullOrEmpty(hostItem.CreatedUserName)
                                || hostItem.CreatedUserName.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                            {
                                if (string.IsNullOrEmpty(hostItem.SessionType)
                                            || hostItem.SessionType.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                                {
                                    // SessionText counts only while SessionVisibilty is Visible,
                                    // so text the row does not show cannot make it match.
                                    if (hostItem.SessionVisibilty != Visibility.Visible || string.IsNullOrEmpty(hostItem.SessionText)
                                                || hostItem.SessionText.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                                    {
                                        if (string.IsNullOrEmpty(hostItem.CustomeNameOrEmail)
                                                        || hostItem.CustomeNameOrEmail.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                                        {
                                            // Reaching this point means no earlier field matched,
                                            // so CustomerStatus alone decides the result.
                                            return !string.IsNullOrEmpty(hostItem.CustomerStatus)
                                                && hostItem.CustomerStatus.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the same sequence as FilterSessionHostList for the history list: reset the shared
        /// count, install the predicate so the refresh counts matches, then update the history UI.
        /// </summary>
        private void FilterHistoryHostList()
        {
            this.filterCount = 0;
            if (HostListViewHistory.ItemsSource != null)
            {
                HistoryFilter(FilterHistoryPredicate);
                UpdateHistoryFilerCountAndUI();
            }
        }

        private void HistoryFilter(Predicate<object> predicate)
        {

            // This is the shared default view of the history collection, as in SessionFilter, and
            // a null view leaves the filter as it was.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(HostListViewHistory.ItemsSource);
            if (dataView == null)
                return;
            dataView.Filter = predicate;
        }

        /// <summary>
        /// Keeps HistoryHostList items that match the search text and counts them in filterCount.
        /// Other item types and any exception give false. Unlike sessions, history has no group
        /// test.
        /// </summary>
        public bool FilterHistoryPredicate(object data)
        {

            try
            {
                HistoryHostList hostItem = data as HistoryHostList;
                if (hostItem != null)
                {
                    if (NewHistoryFilter(hostItem))
                    {
                        this.filterCount += 1;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Filter the host list by user keyed in textbox
        /// </summary>
        /// <param name="hostItem">Datasource to filter</param>
        /// <returns><b>true</b> If the host user's matches with entered text else <b>false</b></returns>
        private bool NewHistoryFilter(HistoryHostList hostItem)
        {
            // A blank search keeps every history entry, so the count then equals the number of
            // HistoryHostList items.
            string text = NewtreeSearchBox.Text.Trim();
            if (string.IsNullOrEmpty(text))
                return true;

            // Otherwise the entry stays if CustomerEmail, SessionType, LastConDateTime or Duration
            // contains the text, ignoring case, checked in that order. Example: "05" keeps an
            // entry whose LastConDateTime contains "05" even if its email does not.
            if (string.IsNullOrEmpty(hostItem.CustomerEmail)
                           || hostItem.CustomerEmail.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
            {
                if (string.IsNullOrEmpty(hostItem.SessionType)
                         || hostItem.SessionType.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    if (string.IsNullOrEmpty(hostItem.LastConDateTime)
                                || hostItem.LastConDateTime.IndexOf(text, StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        return !string.IsNullOrEmpty(hostItem.Duration)
                                    && hostItem.Duration.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// History counterpart of UpdateFilerCountAndUI. A zero count sets both total labels
        /// Hidden, hides all lists and headers, and shows the history empty panel or the
        /// no-search-result panel depending on the search box. A nonzero count shows the history
        /// list, its headers and the total, and hides the other tabs. In the zero case,
        /// dkpNewAccountListViewSection is left as it is.
        /// </summary>
        private void UpdateHistoryFilerCountAndUI()
        {
            if (this.filterCount == 0)
            {
                grdSessionHeaders.Visibility = Visibility.Collapsed;
                HostListViewSessions.Visibility = Visibility.Collapsed;
                HostListViewFavorites.Visibility = Visibility.Collapsed;
                grdFavoritesHeaders.Visibility = Visibility.Collapsed;
                lblTotalHistory.Visibility = Visibility.Hidden;
                lblTotalCount.Visibility = Visibility.Hidden;
                lblTotalCount.Text = "0";
                if (string.IsNullOrEmpty(NewtreeSearchBox.Text.Trim()))
                {
                    spHistoryEmptyList.Visibility = Visibility.Visible;
                    spNoSearchResult.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spNoSearchResult.Visibility = Visibility.Visible;
                    spHistoryEmptyList.Visibility = Visibility.Collapsed;
                }
                spFavoritesEmptyList.Visibility = Visibility.Collapsed;
                spSessionsEmptyList.Visibility = Visibility.Collapsed;
                HostListViewHistory.Visibility = Visibility.Collapsed;
                grdHistoryHeaders.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblTotalHistory.Visibility = Visibility.Visible;
                lblTotalCount.Visibility = Visibility.Visible;
                lblTotalCount.Text = this.filterCount.ToString();
                grdSessionHeaders.Visibility = Visibility.Collapsed;
                HostListViewSessions.Visibility = Visibility.Collapsed;
                HostListViewHistory.Visibility = Visibility.Visible;
                grdHistoryHeaders.Visibility = Visibility.Visible;
                HostListViewFavorites.Visibility = Visibility.Collapsed;
                grdFavoritesHeaders.Visibility = Visibility.Collapsed;
                dkpNewAccountListViewSection.Visibility = Visibility.Visible;
                spHistoryEmptyList.Visibility = Visibility.Collapsed;
                spFavoritesEmptyList.Visibility = Visibility.Collapsed;
                spSessionsEmptyList.Visibility = Visibility.Collapsed;
                spNoSearchResult.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Follows the same reset, filter and update order as the other two tabs, here for
        /// HostListViewFavorites.
        /// </summary>
        private void FilterFavoritesHostList()
        {
            this.filterCount = 0;
            if (HostListViewFavorites.ItemsSource != null)
            {
                FavoritesFilter(FilterFavoritesPredicate);
                UpdateFavoritesFilerCountAndUI();
            }
        }

        /// <summary>
        /// As with the other tabs, the filter goes on the collection's shared default view, and a
        /// null view changes nothing.
        /// </summary>
        private void FavoritesFilter(Predicate<object> predicate)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(HostListViewFavorites.ItemsSource);
            if (dataView == null)
                return;
            dataView.Filter = predicate;
        }

        /// <summary>
        /// Keeps FavoritesHostList items that match the search text and counts them; other item
        /// types and any exception give false.
        /// </summary>
        public bool FilterFavoritesPredicate(object data)
        {

            try
            {
                FavoritesHostList hostItem = data as FavoritesHostList;
                if (hostItem != null)
                {
                    if (NewFavoritesFilter(hostItem))
                    {
                        this.filterCount += 1;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Filter the host list by user keyed in textbox
        /// </summary>
        /// <param name="hostItem">Datasource to filter</param>
        /// <returns><b>true</b> If the host user's matches with entered text else <b>false</b></returns>
        private bool NewFavoritesFilter(FavoritesHostList hostItem)
        {
            // Favorites match only on CustomerEmail or LastConDateTime, ignoring case. A blank
            // search keeps every favorite.
            string text = NewtreeSearchBox.Text.Trim();
            if (string.IsNullOrEmpty(text))
                return true;

            return (!string.IsNullOrEmpty(hostItem.CustomerEmail)
                            && hostItem.CustomerEmail.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                || (!string.IsNullOrEmpty(hostItem.LastConDateTime)
                                && hostItem.LastConDateTime.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);

        }

        /// <summary>
        /// Favorites counterpart of the update methods. A zero count hides the lists and headers,
        /// sets the total labels Hidden and shows either the favorites empty panel or the
        /// no-search-result panel. A nonzero count shows the favorites list, its headers, the list
        /// section and the total.
        /// </summary>
        private void UpdateFavoritesFilerCountAndUI()
        {
            if (this.filterCount == 0)
            {
                grdSessionHeaders.Visibility = Visibility.Collapsed;
                HostListViewSessions.Visibility = Visibility.Collapsed;
                grdHistoryHeaders.Visibility = Visibility.Collapsed;
                HostListViewHistory.Visibility = Visibility.Collapsed;
                grdFavoritesHeaders.Visibility = Visibility.Collapsed;
                grdFavoritesHeaders.Visibility = Visibility.Collapsed;
                spHistoryEmptyList.Visibility = Visibility.Collapsed;
                if (string.IsNullOrEmpty(NewtreeSearchBox.Text.Trim()))
                {
                    spFavoritesEmptyList.Visibility = Visibility.Visible;
                    spNoSearchResult.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spNoSearchResult.Visibility = Visibility.Visible;
                    spFavoritesEmptyList.Visibility = Visibility.Collapsed;
                }
                spSessionsEmptyList.Visibility = Visibility.Collapsed;

                lblTotalFavorites.Visibility = Visibility.Hidden;
                lblTotalCount.Visibility = Visibility.Hidden;
                lblTotalCount.Text = "0";
            }
            else
            {
                lblTotalFavorites.Visibility = Visibility.Visible;
                lblTotalFavorites.Visibility = Visibility.Visible;
                lblTotalCount.Text = this.filterCount.ToString();
                lblTotalCount.Visibility = Visibility.Visible;
                grdSessionHeaders.Visibility = Visibility.Collapsed;
                HostListViewSessions.Visibility = Visibility.Collapsed;
                grdHistoryHeaders.Visibility = Visibility.Collapsed;
                HostListViewHistory.Visibility = Visibility.Collapsed;
                HostListViewFavorites.Visibility = Visibility.Visible;
                grdFavoritesHeaders.Visibility = Visibility.Visible;
                dkpNewAccountListViewSection.Visibility = Visibility.Visible;
                spHistoryEmptyList.Visibility = Visibility.Collapsed;
                spFavoritesEmptyList.Visibility = Visibility.Collapsed;
                spSessionsEmptyList.Visibility = Visibility.Collapsed;
                spNoSearchResult.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Reads three settings from the settings file, where the third is looked up using the user
        /// name read second. It then posts them to the country service. Any exception is logged
        /// with its message only, and CountryCodesList is left as it was.
        /// </summary>
        public void GetCountries()
        {
            try
            {
                IniFile ini = new IniFile("RPCSettings.ini");
                string ViewerAT = ini.Read("ViewerAT", "AT");
                string Username = ini.Read("Username", "DesktopIconClick");
                string ProxyToken = ini.Read(Username, "AT");

                // The body is form-url-encoded as token=ViewerAT&proxy_topic=ProxyToken. UrlEncode
                // escapes characters such as "&" or "=" inside the tokens so they cannot split the
                // pairs; for example, a token "a&b" is sent as "a%26b".
                string postData_UpdateInformation = HttpUtility.UrlEncode("token") + "=" + HttpUtility.UrlEncode(ViewerAT)
                                                    + "&" + HttpUtility.UrlEncode("proxy_topic") + "=" + HttpUtility.UrlEncode(ProxyToken);
                string result = string.Empty;
                // ExecuteURL fills result through ref, and its bool return decides whether parsing
                // happens. A false return leaves CountryCodesList unchanged.
                if (ExecuteURL("https://api.helpdesk.example/helpdesk-api/api/getCountries", ref result, postData_UpdateInformation, "POST"))
                {
                    ParseGetCountriesResponse(result);
                }
            }
            catch (Exception ex)
            {
                RPCSuiteLog.WriteLogFile("Execption @ GetComments " + ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds CountryCodesList as name and calling-code pairs sorted by name, with United
        /// States (+1) and United Kingdom (+44) pinned at positions 0 and 1. Those two names are
        /// skipped in the loop, so each appears exactly once, with the fixed code, whatever the
        /// reply holds. An empty or whitespace reply leaves the list untouched.
        /// </summary>
        private void ParseGetCountriesResponse(string result)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(result))
                {
                    CountriesModel model = JsonConvert.DeserializeObject<CountriesModel>(result);
                    // Clearing happens after deserializing but before model.message.countryList is
                    // read. A reply that deserializes to null or lacks those parts therefore
                    // throws into the catch and leaves the list empty or partly filled.
                    CountryCodesList.Clear();
                    foreach (var item in model.message.countryList)
                    {
                        if (item.name != "United States" && item.name != "United Kingdom")
                        {
                            CountryCodesList.Add(new KeyValuePair<string, string>(item.name, item.calling_code));
                        }
                    }

                    // string.CompareTo compares by the current culture. The pinned entries are
                    // inserted only after sorting, so the sort cannot move them. Example: a reply
                    // of France, Brazil and United States gives United States, United Kingdom,
                    // Brazil, France.
                    CountryCodesList.Sort((x, y) => x.Key.CompareTo(y.Key));
                    CountryCodesList.Insert(0, new KeyValuePair<string, string>("United States", "+1"));
                    CountryCodesList.Insert(1, new KeyValuePair<string, string>("United Kingdom", "+44"));
                }
            }
            catch (Exception ex)
            {
                // The whole exception text is logged, and the list keeps whatever was added before
                // the failure.
                RPCSuiteLog.WriteLogFile("Exception in ParseGetCountriesResponse "
                    + " [" + ex.ToString() + "]");
            }

        }
    }
}
