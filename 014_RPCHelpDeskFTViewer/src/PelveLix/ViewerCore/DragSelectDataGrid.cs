using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ObbeZa
{
    /// <summary>
    /// DataGrid that selects rows with a rubber-band adorner. In Custom mode rows are selected by
    /// their intersection with the box and the grid auto-scrolls when the pointer leaves the rows
    /// vertically. BuiltIn leaves selection to the DataGrid, and Disabled ignores moves.
    /// </summary>
    public class DragSelectDataGrid : DataGrid
    {
        /// <summary>
        /// Each tick scrolls one line, so auto-scrolling advances at most about ten lines per
        /// second.
        /// </summary>
        private static readonly TimeSpan AutoSAscrollTimerInterval = TimeSpan.FromMilliseconds(100);

        private readonly SelectionBoxAdorner selectionBox;
        /// <summary>
        /// The selection as it was when a Ctrl-drag started; its rows are kept, or toggled off when
        /// the box passes over them.
        /// </summary>
        private readonly HashSet<object> multiSelectSnapshot;
        /// <summary>
        /// Mirrors the items added through SelectItem. A press on a row outside this set, without
        /// Ctrl, starts a new selection.
        /// </summary>
        private readonly HashSet<object> selectedItemsInternal;
        /// <summary>
        /// Ordered drag-selected items. It is rebuilt from SelectedItems whenever selection changes
        /// outside Custom mode.
        /// </summary>
        private readonly PseudoOrderedHashSet<object> currentDragSelectHistory;
        /// <summary>
        /// Rows touched only horizontally while auto-scrolling; they wait here until a row truly
        /// intersects the box.
        /// </summary>
        private readonly PseudoOrderedHashSet<object> currentDragSelectCandidates;
        /// <summary>
        /// Row under the pointer at the last SelectRows, used to skip repeated work while the
        /// pointer stays on one row.
        /// </summary>
        private object lastMouseOverRowItem;
        private readonly DispatcherTimer autoScrollTimer;

        /// <summary>
        /// The datagrid column header presenter that is also selection start point.
        /// </summary>
        private DataGridColumnHeadersPresenter PART_ColumnHeadersPresenter;
        private ScrollBar PART_HorizontalScrollBar;
        private ScrollBar PART_VerticalScrollBar;
        private DataGridRowsPresenter PART_RowsPresenter;

        /// <summary>
        /// The <see cref="AdornerLayer"/> used to create the selection overlay box.
        /// </summary>
        private AdornerLayer adornerLayer;

        /// <summary>
        /// Used to have fallback (typically at fast mouse movements) when the DataGrid is auto-scrolling.
        /// Some rows might get actualized later, so the height is not available right away.
        /// </summary>
        private double actualRowHeight;

        /// <summary>
        /// Used to be able to set the scroll position if auto-scrolling the DataGrid.
        /// The scroll viewer is a part of the DataGrid template.
        /// </summary>
        private ScrollViewer scrollViewer;
        
        /// <summary>
        /// Indicates position where the selection started. Is used to calculate the bounds for the 
        /// overlay Selection selectionBox Adorner. 
        /// The adorner indicates the bounds where to drag-select. Calculated in respect to the 
        /// rows presenter and the column headers.
        /// </summary>
        private Point selectionStartPoint;

        /// <summary>
        /// Used to indicate the auto-scroll direction.
        /// To determine the drag-select direction use the member <see cref="dragSelectDirection"/>.
        /// </summary>
        private DragSelectDirection autoScrollDirection;

        /// <summary>
        /// Determines of one of the built in selection types or drag-select is in action.
        /// </summary>
        private DragSelectMode selectionMode;

        /// <summary>
        /// Used to prevent custom selection when sorting is active. This might happen due the fact that 
        /// the column headers presenter is always a drag-select start point.
        /// </summary>
        private bool isSorting;

        /// <summary>
        /// Gets the drag-select direction, i.e. whether the operation takes place top-down or vice versa.
        /// This information is needed to preserve drag-select semantics (semantically sensitive selection) in cases when
        /// auto scrolling is active. Selects with "upward" drag are inserted at index 0 in the <see cref="SelectedItems"/> collection.
        /// </summary>
        private DragSelectDirection dragSelectDirection;

        /// <summary>
        /// Determines wether the selection is in AutoScroll mode or not. When active multiple calls to
        /// <see cref="DataGridRowCollection.ScrollAllRowsIntoView"/> might fail with exception, if item containers
        /// are not available [yet] and for common UI virtualization reasons.
        /// Hence auto-scrolling must be prevented in those cases. If the mouse get's captured and auto-scrolling
        /// is in action, rows get's selected which might have a different row height than expected (varying ActualHeight values) which might 
        /// cause unexpected results.
        /// </summary>
        private bool isAutoScrolling;
        private bool isMouseCaptureAcquired;
        private bool hasCumulativeUnselect;
        private bool isVisualDragSelectActive;
        private bool canPerfromDragSelect;

        /// <summary>
        /// Reads the button state live, so a release that never reached this control still ends
        /// selection on the next move.
        /// </summary>
        private bool IsSelecting
        {
            get => this.canPerfromDragSelect && Mouse.LeftButton == MouseButtonState.Pressed && this.selectionMode != DragSelectMode.Disabled;
        }

        /// <summary>
        /// Ctrl is read live on every call, so pressing or releasing it during a drag changes the
        /// behaviour from that point on.
        /// </summary>
        private bool IsMultiSelectActive => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

        public DragSelectDataGrid()
        {
            this.selectionBox = new SelectionBoxAdorner(this);
            // SelectedItems can only be changed by code in a multiple selection mode, and
            // SelectItem adds to it directly.
            this.SelectionMode = DataGridSelectionMode.Extended;
            this.canPerfromDragSelect = true;
            this.currentDragSelectHistory = new PseudoOrderedHashSet<object>();
            this.currentDragSelectCandidates = new PseudoOrderedHashSet<object>();
            this.multiSelectSnapshot = new HashSet<object>();
            this.selectedItemsInternal = new HashSet<object>();
            // Background priority runs ticks after input and rendering, so auto-scrolling does not
            // hold back mouse moves.
            this.autoScrollTimer = new DispatcherTimer(DispatcherPriority.Background, this.Dispatcher)
            {
                Interval = DragSelectDataGrid.AutoSAscrollTimerInterval
            };

            // Enable listen on the window (OnLoaded) to the preview events (including handled ones) to signal
            // the mouse button release event to stop this DataGrid active drag-selecting.
            // This can happen when the grid temporarily loses mouse capture and the button release event will not reach 
            // this control and is not handled. This leaves this control in drag-select mode servicing the OnMouseMove event forever.
            // The effect is that this control will select rows whenever the mouse moves over the data grid (or it's boundary 10 pixel).
            // Rows might jump form selected to unselected state depending on the MouseMove event firing frequency.
            // The effect typically occurs when selecting a row and than move sharply towards the left to deselect a previously selected row.
            // We must make sure, that whenever a button is released, the grid stops drag-selecting regardless if it had lost mouse capture or not.
            this.Loaded += this.OnLoaded;
            // Stops the timer so it does not keep ticking for a grid that has left the tree.
            this.Unloaded += this.OnUnloaded;
        }

        /// <summary>
        /// Occurs when the <see cref="DataGrid"/> has been constructed and its dimensions are calculated. This handler is essential to avoid NullReferenceExceptions, when
        /// accessing the visual tree beneath the DataGrid before it has been initialized. The event is fired after <see cref="OnApplyTemplate"/>.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once. Removing the handler first keeps a single
            // subscription; this works because delegate equality compares the target and the
            // method. handledEventsToo is true so that a button release already handled by another
            // element still ends the drag.
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.RemoveHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(OnWindowPreviewMouseLeftButtonUp));
                window.AddHandler(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(OnWindowPreviewMouseLeftButtonUp), true);
            }
            try
            {
                // The adorner layer and rows presenter are only resolved when ViewerModule is 0;
                // otherwise both fields stay null. Exceptions in this block are swallowed below.
                if (App.ViewerModule == 0)
                {
                    // Make sure the root visual is a AdornerDecorator (see documentation for AdornerLayer.GetAdornerLayer())
                    this.adornerLayer = AdornerLayer.GetAdornerLayer(this);
                    if (this.adornerLayer == null)
                    {
                        throw new InvalidOperationException(ExceptionMessages.GetTemplatePartNotFoundMessage(this.adornerLayer.GetType()));
                    }

                    // Store the RowsPresenter. Later used to get the bounds for the selection.
                    // For best performance do it here and cache and reuse the reference. This operation has recursion complexity O(N).
                    if (!this.TryFindVisualChild(out this.PART_RowsPresenter))
                        throw new InvalidOperationException(ExceptionMessages.GetTemplatePartNotFoundMessage(this.PART_RowsPresenter.GetType()));
                }
            }
            catch (Exception)
            {
            }
        }

        // Searches in-depth for a visual child of the specified type.
        static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            int childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; ++i)
            {
                DependencyObject child = (DependencyObject)System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                T t = child as T;
                if (t != null)
                {
                    return t;
                }
                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return default(T);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.StopAutoScroll();
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            try
            {
                if (!this.TryFindVisualChild(out this.scrollViewer))
                {
                    throw new InvalidOperationException(
                        ExceptionMessages.GetTemplatePartNotFoundMessage(typeof(ScrollViewer)));
                }

                // Keeps the adorner's start point on the same content when the view scrolls during
                // a drag.
                this.scrollViewer.ScrollChanged += this.OnScrollChanged;

                // The scroll viewer part of the templated DataGrid control is loaded but not accessible by events or public APIs.
                // We somehow need to be notified when the scroll viewer is initialised.
                // Therefore we need to search all visual children that are non public first and check for the Loaded property.
                if (this.scrollViewer.IsLoaded)
                {
                    this.EnsureDataGridColumnHeadersPresenter();
                }
                else
                {
                    // The scroll bars part of the templated DataGrid control is loaded but not accessible by events or public APIs.
                    // We somehow need to be notified when the scroll bars are initialised.
                    this.scrollViewer.Loaded += this.OnScrollViewerLoaded;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Notification when the <see cref="DataGrid"/> ScrollViewer part of the <see cref="ControlTemplate"/> is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnScrollViewerLoaded(object sender, RoutedEventArgs e)
        {
            // Template part names of the ScrollViewer. The fields stay null if a part is not
            // found, because the return values are ignored.
            scrollViewer.TryFindVisualChildElementByName("PART_HorizontalScrollBar", out this.PART_HorizontalScrollBar);
            scrollViewer.TryFindVisualChildElementByName("PART_VerticalScrollBar", out this.PART_VerticalScrollBar);
            this.EnsureDataGridColumnHeadersPresenter();
        }

        /// <summary>
        /// Finds the DataGridColumnHeadersPresenter part of the control template and 
        /// attaches the corresponding event handlers.
        /// </summary>
        private void EnsureDataGridColumnHeadersPresenter()
        {
            try
            {
                if (!scrollViewer.TryFindVisualChild(out this.PART_ColumnHeadersPresenter))
                {
                    throw new InvalidOperationException(ExceptionMessages.GetTemplatePartNotFoundMessage(typeof(DataGridColumnHeadersPresenter)));
                }

                // The header row lies above the tracking bounds; moving over it clamps the box and
                // drives upward auto-scrolling.
                this.PART_ColumnHeadersPresenter.PreviewMouseMove += this.OnColumnHeadersPreviewMouseMove;
                this.PART_ColumnHeadersPresenter.MouseEnter += this.OnColumnHeadersMouseEnter;
                this.PART_ColumnHeadersPresenter.MouseLeave += this.OnColumnHeadersMouseLeave;
                this.PART_ColumnHeadersPresenter.MouseDoubleClick += this.ColumnHeadersPresenter_MouseDoubleClick;
                this.PART_ColumnHeadersPresenter.PreviewMouseLeftButtonUp += this.ColumnHeadersPresenter_PreviewMouseLeftButtonUp;
            }
            catch (Exception)
            {
            }
        }

        private void ColumnHeadersPresenter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clearing first makes the shared list a copy of this grid's history instead of
                // accumulating across clicks.
                SharedResources.GlobalDragSelectHistory.Clear();
                SharedResources.GlobalDragSelectHistory.AddRange(this.currentDragSelectHistory);
            }
            catch (System.Exception)
            {
            }
        }

        private void ColumnHeadersPresenter_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same copy as on double-click, done when the button is released over the headers.
                SharedResources.GlobalDragSelectHistory.Clear();
                SharedResources.GlobalDragSelectHistory.AddRange(this.currentDragSelectHistory);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Called before the DataGrid handles e.g. the MouseLeftButtonDown event. Because of the nature of the built in selection and
        /// unpredictable performance side effects, this DataGrid uses the preview events and handle them if neccessary before the
        /// built in selection mechanism is invoked.
        /// </summary>
        /// <param name="e"></param>
        /// <seealso cref="OnMouseMove"/>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            try
            {

                /*BEG: Critical code for row dragging. Enables the mouse drag intention */
                if (e.ChangedButton == MouseButton.Right)
                {
                    return;
                }

                Point location = e.GetPosition(this);

                // Ignore the mouse button down event if the location is not tracked. This is the case if the mouse is over the horizontal/vertical scrollbar for instance.
                if (!this.HasItems || !this.canPerfromDragSelect ||
                    !this.IsLocationWithinSelectionTrackingBounds(location, out RelativeLocation relativeLocation))
                {
                    this.selectionMode = DragSelectMode.Disabled;
                    return;
                }

                bool isMouseOverRowItemContainer =   this.TryGetCurrentMouseOverRowItemContainer(out DataGridRow dataGridRow);

                // Check if the mouse has button down over a selected row.
                if (this.TryGetSelectedRow(out DataGridRow currentSelectedRow, out bool isSelected) && !this.IsMultiSelectActive)
                {
                    // Drag intention enabled by mouse down over selected row
                    SharedResources.gofordrag = true;
                }
                else if (this.IsMouseOverRowDataContent() && isMouseOverRowItemContainer)
                {
                    if(!this.IsMultiSelectActive)
                    {
                        SharedResources.gofordrag = true;
                    }
                    // Not null here, because isMouseOverRowItemContainer was checked above.
                    object itemData = dataGridRow.Item;

                    // Always reset the selection when the selection started on a new row which is not within the current selection.
                    // This is only supported in single selection mode.
                    if (!this.selectedItemsInternal.Contains(itemData) && !this.IsMultiSelectActive)
                    {
                        this.ResetSelection();
                    }
                }
                /*END: Critical code for row dragging. Enables the mouse drag intention */

                else
                {
                    // With Ctrl, the snapshot is the base the drag toggles against; without Ctrl,
                    // everything is cleared first.
                    if (IsMultiSelectActive)
                    {
                        TakeSelectionSnapshot();
                    }
                    if (!IsMultiSelectActive)
                    {
                        ResetSelection();
                    }

                    // Always start drawing the adorner, even if the intersection will be calculated properly later.
                    this.DrawSelectionAdorner(location);

                    // If the builtin selection doesn't intersect with the adorner selection box, enable the custom selection.
                    if (!isMouseOverRowItemContainer || (isMouseOverRowItemContainer && !TestSelectionBoxIntersection(dataGridRow).IsIntersecting))
                    {
                        this.selectionMode = DragSelectMode.Custom;

                        // The captured mouse is released in the handler for the left button up event.
                        this.isMouseCaptureAcquired = Mouse.Capture(this, CaptureMode.SubTree);
                        if (!this.isMouseCaptureAcquired)
                        {
                            return;
                        }
                    }
                    else
                    {
                        this.selectionMode = DragSelectMode.BuiltIn;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called before the DataGrid handles e.g. the MouseLeftButtonUp event.
        /// </summary>
        /// <param name="e"></param>
        /// <seealso cref="OnMouseMove"/>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            // The drag intention ends on any button release inside the grid; releases elsewhere
            // are handled by the window handler.
            SharedResources.gofordrag = false;
        }

        /// <summary>
        /// Only used to ensure that Button Up event is not lost to another UI element.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWindowPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Removes the box, stops the timer, releases capture and disables the mode, in
                // that order, whichever element got the release.
                this.StopVisualDragSelect();
                this.StopAutoScroll();

                // Capture is only released when this grid took it, so capture held by another
                // element is left alone.
                if (this.isMouseCaptureAcquired)
                {
                    Mouse.Capture(null);
                    this.isMouseCaptureAcquired = false;
                }
                this.selectionMode = DragSelectMode.Disabled;
                SharedResources.gofordrag = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called when the DataGrid handles e.g. the MouseMove event. Because of the nature of the built in selection and
        /// unpredictable performance side effects, this DataGrid uses the preview events and handle them if neccessary before the
        /// built in selection mechanism is invoked.
        /// </summary>
        /// <param name="e"></param>        
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            try
            {
                if (!this.IsSelecting)
                {
                    return;
                }

                this.UpdateDragSelectDirection();
                this.DoDragSelect(e);
            }
            catch (Exception)
            {
            }
        }

        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {           
            base.OnBeginningEdit(e);
        }

        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);            
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            try
            {
                // In Custom mode SelectItem keeps the history itself, so it is only rebuilt for
                // other selection changes.
                if (this.selectionMode != DragSelectMode.Custom)
                {
                    // Complete clear and recreate the drag select history list. This makes sure that manual selection is reflected properly.
                    // SelectionChangedEvent are not raised continously during custom drag-selecting.
                    this.currentDragSelectHistory.Clear();
                    foreach (object addedItem in this.SelectedItems)
                    {
                        this.AddSelectedItemToHistory(addedItem);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            base.OnLoadingRow(e);
            // A row height of 0 means the row is not measured yet. The cached height is only
            // replaced after UpdateAdornerPositionOnScrollChanged has set it to a value other than
            // 0.
            if (e.Row.ActualHeight == 0 || this.actualRowHeight == 0)
            {
                return;
            }

            this.actualRowHeight = e.Row.ActualHeight;
        }

        private void UpdateDragSelectDirection()
        {
            try
            {
                Point[] intermediatePoints = new Point[2];
                int returnedPoints = Mouse.GetIntermediatePoints(this, intermediatePoints);
                // The direction is only taken while the history is empty or Ctrl is held, so the
                // insertion order stays fixed during a drag. It needs at least two intermediate
                // points.
                if (this.currentDragSelectHistory.Count == 0 || this.IsMultiSelectActive)
                {
                    if (returnedPoints > 1)
                    {
                        Point currentPosition = intermediatePoints[0];
                        Point previousPosition = intermediatePoints[1];
                        this.dragSelectDirection = currentPosition.Y < previousPosition.Y 
                            ? DragSelectDirection.Down 
                            : DragSelectDirection.Up;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void DoDragSelect(MouseEventArgs e)
        {
            try
            {
                // The selectionBox relative mouse position is calculated only to draw the adorner selection box bounds.
                Point mousePosition = e.GetPosition(this);
                this.DrawSelectionAdorner(mousePosition);

                // If BuiltIn drag select is in progress, do not perform custom drag select, auto scrolling etc.
                if (this.selectionMode != DragSelectMode.Custom)
                {
                    return;
                }

                // Only the relative location is used. Above or below the bounds auto-scrolls;
                // inside or beside them selects directly.
                _ = this.IsLocationWithinSelectionTrackingBounds(mousePosition, out RelativeLocation relativeLocation);
                if (relativeLocation.HasFlag(RelativeLocation.Top) || relativeLocation.HasFlag(RelativeLocation.Bottom))
                {
                    this.DoAutoScroll(relativeLocation);
                }
                else
                {
                    if (this.isAutoScrolling)
                    {
                        this.StopAutoScroll();
                    }

                    this.SelectRows();
                }
            }
            catch (Exception)
            {
            }
        }

        private void DoAutoScroll(RelativeLocation selectionBoundsLocation)
        {
            try
            {
                this.autoScrollDirection = selectionBoundsLocation.HasFlag(RelativeLocation.Bottom) 
                    ? DragSelectDirection.Down 
                    : DragSelectDirection.Up;
                
                // At the end of the scroll range rows are selected at the current position, so the
                // box still takes effect.
                if (this.CanAutoScroll())
                {
                    if (!this.isAutoScrolling)
                    {
                        this.StartAutoScroll();
                    }
                }
                else
                {
                    if (this.isAutoScrolling)
                    {
                        this.StopAutoScroll();
                    }
                    this.SelectRows();
                }
            }
            catch (Exception)
            {
            }
        }

        private void OnColumnHeadersPreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (!this.IsSelecting)
                {
                    return;
                }
                // The PART_ColumnHeadersPresenter and the PART_RowsPresenter have the same width at all times
                // and are the same for sorting. Hence we can use them to move the adorner selection box 
                // in the top, bottom direction but only to the left and right borders of the PART_ColumnHeadersPresenter.
                // First set the boundaries Top and Bottom
                Point location = this.GetSelectionTrackingBounds().Location;

                // Now set the Left and Right boundaries
                location.Offset(e.GetPosition(this).X, 0.0);
                
                this.DrawSelectionAdorner(location);
            }
            catch (Exception)
            {
            }
        }

        private void OnColumnHeadersMouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // Entering the headers during a custom drag starts scrolling upward; BuiltIn drags
                // are left alone.
                if (!this.IsSelecting || this.selectionMode == DragSelectMode.BuiltIn)
                {
                    return;
                }
                Point mousePosition = e.GetPosition(this);
                this.DrawSelectionAdorner(mousePosition);
                this.autoScrollDirection = DragSelectDirection.Up;
                this.StartAutoScroll();
            }
            catch (Exception)
            {
            }
        }

        private void OnColumnHeadersMouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the headers stops scrolling; DoDragSelect restarts it if the pointer is
            // still above the rows.
            this.StopAutoScroll();
        }

        private void DrawSelectionAdorner(Point mousePosition)
        {
            try
            {
                // After the first call only the end point moves; the start point stays until
                // StopVisualDragSelect.
                if (this.isVisualDragSelectActive)
                {
                    System.Windows.Point selectionEndPoint = mousePosition;
                    this.UpdateVisualDragSelect(selectionEndPoint);
                }
                else
                {
                    this.selectionStartPoint = mousePosition;
                    this.StartVisualDragSelect(this.selectionStartPoint);
                }
            }
            catch (Exception)
            {
            }
        }

        private void SelectRows()
        {
            try
            {
                // The same row as last time needs no new selection pass.
                if (this.IsCurrentMouseOverRowItemSameAsPrevious(out object currentMouseOverRowItem))
                {
                    return;
                }
                this.lastMouseOverRowItem = currentMouseOverRowItem;
                // After an UnselectAll caused by an empty hit, the history is selected again
                // before the new pass.
                if (this.hasCumulativeUnselect)
                {
                    // Whenever rows are unselected the changes of restoring the selection when changing 
                    // the drag-select direction fails. Typically happens in auto-scroll mode when
                    // the selection is copied to the host UI. This is because some rows outside of the rows presenter
                    // gets deactivated via UnselectAll().
                    this.RestoreSelectionOfHiddenRows();
                }

                // Items already in the history are skipped so they are not added to SelectedItems
                // twice.
                if (this.TryGetSelectableRowItem(out IEnumerable<object> selectableRowItem))
                {
                    foreach (object rowItem in selectableRowItem)
                    {
                        // Only those already selected are in the drag select history
                        if (!this.currentDragSelectHistory.Contains(rowItem))
                        {
                            this.SelectItem(rowItem);
                        }
                    }
                }
                else
                {
                    // With no row hit and no Ctrl, everything is cleared and flagged so the
                    // history is restored on the next pass.
                    if (!this.IsMultiSelectActive)
                    {
                        this.UnselectAll();
                        this.hasCumulativeUnselect = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // When active auto scroll replaces the item source of the rows presenter.
        // When changing the drag-select direction the already selected rows are not part of the rows presenter anymore.
        // Hence we need a restoration of already selected items that were in the rows presenter when auto-scrolling started
        // and where unselected due to the changing rows presenter content.
        private void RestoreSelectionOfHiddenRows()
        {
            // The flag is cleared first; the history itself is kept and only re-added to
            // SelectedItems.
            this.hasCumulativeUnselect = false;

            foreach (object rowItem in this.currentDragSelectHistory)
            {
                this.SelectedItems.Add(rowItem);
            }
        }

        /// <summary>
        /// Removes the item from all four collections so they stay in step.
        /// </summary>
        private void UnselectItem(object rowItem)
        {
            this.currentDragSelectHistory.Remove(rowItem);
            this.currentDragSelectCandidates.Remove(rowItem);
            this.selectedItemsInternal.Remove(rowItem);
            this.SelectedItems.Remove(rowItem);
        }

        private void SelectItem(object rowItem)
        {
            try
            {
                // Since the item source of the rows presenter might get replaced during auto-scrolling or
                // the rows of the new item source might already be part of the selected items,
                // all checks must be omitted for performance reasons. 
                // Assert only in single selection mode.
                if (!this.IsMultiSelectActive)
                {
                    // The assertion runs only in debug builds and is skipped with Ctrl, where the
                    // item may already be selected.
                    Debug.Assert(!this.SelectedItems.Contains(rowItem));
                }
                this.SelectedItems.Add(rowItem);
                this.selectedItemsInternal.Add(rowItem);
                this.AddSelectedItemToHistory(rowItem);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With Ctrl held, the selection, snapshot and internal set are kept and only the drag
        /// state is cleared.
        /// </summary>
        private void ResetSelection()
        {
            this.hasCumulativeUnselect = false;
            this.dragSelectDirection = DragSelectDirection.Undefined;
            this.autoScrollDirection = DragSelectDirection.Undefined;
            this.currentDragSelectHistory.Clear();
            this.currentDragSelectCandidates.Clear();
            if (!IsMultiSelectActive)
            {
                this.multiSelectSnapshot.Clear();
                this.selectedItemsInternal.Clear();
                this.UnselectAll();
            }
        }

        private void AddSelectedItemToHistory(object rowItem)
        {
            switch (this.dragSelectDirection)
            {
                case DragSelectDirection.Up:
                    this.currentDragSelectHistory.Add(rowItem);
                    break;
                case DragSelectDirection.Down:
                    // Down inserts at the front and Up or Undefined appends. For example, A, B, C
                    // added while Down give the history C, B, A.
                    this.currentDragSelectHistory.Insert(0, rowItem);
                    break;
                default:
                    this.currentDragSelectHistory.Add(rowItem);
                    break;
            }
        }

        private void TakeSelectionSnapshot()
        {
            multiSelectSnapshot.Clear();
            foreach (object rowItem in this.SelectedItems)
            {
                multiSelectSnapshot.Add(rowItem);
            }
        }

        #region Adorner operations
        private void UpdateVisualDragSelect(Point selectionEndPoint)
        {
            // Clipping bounds are recomputed on every update because the grid or header size may
            // change during a drag.
            this.selectionBox.SelectionClippingBounds = GetSelectionTrackingBounds();
            this.selectionBox.SetEndPoint(selectionEndPoint);
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // This event is also raised when the DataGrid has been initialised.
            // Only adjust the adorners position when there is interaction by the user and needs
            // to do another visual drag-selection
            if (!this.isVisualDragSelectActive)
            {
                // ScrollChanged is also raised during layout; it is ignored unless a box is shown.
                return;
            }

            // If the user changed the scroll position manually and the mouse button is pressed again, 
            // the adorner starting point must continue at the same item as before, assuming selectionBox scenario is top-down.
            // This means the adorner starting point position need to be adjusted, i.e. moved up/down.
            // This assumes the ScrollChanged event is raised for Mouse Scroll Wheel scrolling as well as 
            // for Scroll Thumb scrolling,
            // The position of the adorner start position is adjusted by the amount of 
            // vertical scrolling the scroll viewer has done since the drag-select started.
            this.UpdateAdornerPositionOnScrollChanged(e);
        }

        private void UpdateAdornerPositionOnScrollChanged(ScrollChangedEventArgs e)
        {
            // Requires item-based scrolling, since the vertical change below is counted in rows.
            this.EnsureScrollViewer();

            // Use the RowHeight property value if available, because measurements with ActualHeight cause problems
            // when there are no or very few rows and AutoExpand is set (huge row height).
            if (this.actualRowHeight == 0)
            {
                if (!double.IsNaN(this.RowHeight))
                {
                    this.actualRowHeight = this.RowHeight;
                }
                else
                {
                    // Might fail because containers of the rows presenter are possibly not loaded yet.
                    // Hence use fallback <see cref="actualRowHeight"/> to make the operation succeed.
                    FrameworkElement generatedContainer = (FrameworkElement)this.ItemContainerGenerator.ContainerFromIndex((int)this.scrollViewer.VerticalOffset);
                    this.actualRowHeight = generatedContainer?.ActualHeight ?? 0;
                }
            }

            // With item-based scrolling, VerticalChange counts rows, so it is scaled by the row
            // height to get pixels. For example, 3 rows at 24 px moves the box 72 px up. A zero
            // row height leaves the box where it is vertically.
            double verticalMove = this.actualRowHeight * e.VerticalChange;
            double horizontalMove = e.HorizontalChange;
            this.selectionBox?.Move(-horizontalMove, -verticalMove);
        }

        private void StopVisualDragSelect()
        {
            this.adornerLayer.Remove(this.selectionBox);
            this.isVisualDragSelectActive = false;
        }

        private void StartVisualDragSelect(Point selectionStartPoint)
        {
            // When drag-select is off, the adorner is not added and the active flag stays false,
            // so the next call tries to start again.
            if (!this.canPerfromDragSelect)
            {
                return;
            }

            this.selectionBox.SelectionClippingBounds = this.GetSelectionTrackingBounds();
            this.selectionBox.SetStartPoint(selectionStartPoint);
            this.selectionBox.SetEndPoint(selectionStartPoint);

            this.adornerLayer.Add(this.selectionBox);
            
            this.isVisualDragSelectActive = true;
        }

        #endregion Adorner operations

        #region Helper methods
        /// <summary>
        /// Depending on the extend/usage of the row(s), different factors define the bounds which must be considered when
        /// updating the adorners.
        /// </summary>
        /// <returns>A <see cref="Rect"/> which represents the upper and lower border of the selection.</returns>
        /// <remarks>Tracking bounds represent the vertical boundaries which determine when to auto-scroll and when to select/unselect rows.</remarks>
        private Rect GetSelectionTrackingBounds()
        {
            // The adorner start point (x-axis) and the column headers presenter have the same x coordinate at all time.
            // Therefore the column header is the X coordinate of the adorner. 
            // Moving the adorner selection box along the x-axis has no effect.
            // Moving the adorner selection box along the y-axis must omit the column headers presenter bounds
            double columnHeaderHeight = double.IsNaN(this.ColumnHeaderHeight) 
                ? this.PART_ColumnHeadersPresenter.ActualHeight 
                : this.ColumnHeaderHeight;

            // Subtract the height of the horizontal scroll bar if visible otherwise it will be zero.
            double height = this.scrollViewer.ActualHeight - columnHeaderHeight - this.PART_HorizontalScrollBar.ActualHeight;
            
            // Adorner width (x-axis) determined by RowsPresenter.
            // The rows presenter is a child element of the scroll viewer with a height depending directly on the displayed items/rows.
            // The width of the presenter grows along with the widest control of the rows.
            // The horizontal scroll bar corresponds to width of the longest control of a row (Maximum Scroll value) as it can be seen in the view.
            double width = this.PART_RowsPresenter.ActualWidth;
            
            return new Rect(0.0, columnHeaderHeight, width, height);
        }

        /// <summary>
        /// Determines whether a (mouse) position is within the scroll tracking boundaries.
        /// </summary>
        /// <param name="location">The mouse position.</param>
        /// <param name="selectionBoundsLocation"></param>
        /// <returns></returns>
        private bool IsLocationWithinSelectionTrackingBounds(Point location, out RelativeLocation selectionBoundsLocation)
        {
            // Corners are tested before edges, so a point above and left reports TopLeft, not Top.
            // Points on the border count as contained.
            Rect trackingBoundaries = this.GetSelectionTrackingBounds();
            if (trackingBoundaries.Contains(location))
            {
                selectionBoundsLocation = RelativeLocation.Contained;
            }
            else if (trackingBoundaries.Top > location.Y && trackingBoundaries.Left > location.X)
            {
                selectionBoundsLocation = RelativeLocation.TopLeft;
            }
            else if (trackingBoundaries.Top > location.Y && trackingBoundaries.Right < location.X)
            {
                selectionBoundsLocation = RelativeLocation.TopRight;
            }
            else if (trackingBoundaries.Top > location.Y)
            {
                selectionBoundsLocation = RelativeLocation.Top;
            }
            else if (trackingBoundaries.Bottom < location.Y && trackingBoundaries.Left > location.X)
            {
                selectionBoundsLocation = RelativeLocation.BottomLeft;
            }
            else if (trackingBoundaries.Bottom < location.Y && trackingBoundaries.Right < location.X)
            {
                selectionBoundsLocation = RelativeLocation.BottomRight;
            }
            else if (trackingBoundaries.Bottom < location.Y)
            {
                selectionBoundsLocation = RelativeLocation.Bottom;
            }
            else if (trackingBoundaries.Left > location.X)
            {
                selectionBoundsLocation = RelativeLocation.Left;
            }
            else if (trackingBoundaries.Right < location.X)
            {
                selectionBoundsLocation = RelativeLocation.Right;
            }
            else
            {
                selectionBoundsLocation = RelativeLocation.Undefined;
            }

            return selectionBoundsLocation == RelativeLocation.Contained;
        }

        private bool TryGetSelectableRowItem(out IEnumerable<object> selectableRowItems)
        {
            // IEnumerable<DataGridRow> converts to IEnumerable<object> through covariance.
            selectableRowItems = Enumerable.Empty<DataGridRow>();
            if (!this.HasItems)
            {
                return false;
            }

            PseudoOrderedHashSet<object> selectableRows = new PseudoOrderedHashSet<object>();
            bool isAnyIntersectionAlongXAxis = false;
            foreach (DataGridRow rowItemContainer in this.PART_RowsPresenter.Children.Cast<DataGridRow>())
            {
                // From this point on omnit null checks for better performance.
                
                // ItemData object can be null even if the DataGridRow container is not.
                // When the row is not generated the ItemData is always null.
                object rowItem = rowItemContainer.Item;

                // Every realized row is unselected before it is tested, so the result is rebuilt
                // on each call from the box hits plus the snapshot. Rows outside
                // PART_RowsPresenter.Children are not visited.
                this.UnselectItem(rowItem);

                SelectionBoxIntersectionInfo intersectionInfo = this.TestSelectionBoxIntersection(rowItemContainer);

                // Select rows intersecting vertically with the adorner selection box
                // and not in multiselect snapshot list
                if (intersectionInfo.IsIntersecting)
                {
                    isAnyIntersectionAlongXAxis = true;
                    // Rows in the snapshot that the box hits are left out, so a Ctrl-drag inverts
                    // their state. Snapshot rows outside the box are added back below.
                    if (!this.multiSelectSnapshot.Contains(rowItem))
                    {
                        selectableRows.Add(rowItem);
                    }
                }
                else if (this.isAutoScrolling)
                {
                    // Auto-scrolling requires manual fixes:
                    // Keep rows which don't intersect with the adorner but are part of the multiselect snapshot
                    if (this.multiSelectSnapshot.Contains(rowItem))
                    {
                        selectableRows.Add(rowItem);
                    }

                    // Temporarily keep track of all unconfirmed multiselect items which have not yet been evaluated as candidates for selection.
                    // Build up confirmed history later when adorner intersection along x-axis test ensures, that the operation was successful.
                    if (intersectionInfo.IsCandidate && !this.currentDragSelectCandidates.Contains(rowItem))
                    {
                        this.currentDragSelectCandidates.Add(rowItem);
                    }
                }
                else
                {
                    // Restore unselected multiselect items when scrolling is not active and mouse jumps to empty area without any intersecting rows
                    if (multiSelectSnapshot.Contains(rowItem))
                    {
                        selectableRows.Add(rowItem);
                    }
                }
            }

            // Aggregate
            if (isAnyIntersectionAlongXAxis)
            {
                // Candidates are resolved only once some row truly intersects. Popping from the
                // end and inserting at index 0 keeps their order. For example, candidates a, b, c
                // give c, then b c, then a b c in front of the intersecting rows.
                while (this.currentDragSelectCandidates.TryPopLast(out object candidate))
                {
                    // Selection history is needed to decide whether to unselect or to add "upwards".
                    // In the event of adding rows "upwards", insert rows at index 0.
                    if (multiSelectSnapshot.Contains(candidate))
                    {
                        this.UnselectItem(candidate);
                        selectableRows.Remove(candidate);
                    }
                    // If the candidate rows does not exist in the snapshot, it must be confirmed as an multi select item 
                    // and the drag-select direction needs to be tested
                    else
                    {
                        selectableRows.Insert(0, candidate);
                    }
                }
            }
            
            selectableRowItems = selectableRows;
            return selectableRows.Any();
        }

        private bool IsCurrentMouseOverRowItemSameAsPrevious(out object currentMouseOverRowItem)
        {
            currentMouseOverRowItem = null;

            // This method is used to not select the current row when returning to the initial manual selection position which is the case if the
            // mouse is moving over the same row again. Cause the MoveMove event is fired very frequently this handling is necessary to prevent many event handlings.
            if (Mouse.DirectlyOver is DependencyObject dependencyObject && 
                !(dependencyObject is DataGridRow) &&
                dependencyObject.TryFindVisualParent(out DataGridRow dataGridRow))
            {
                if (this.TestSelectionBoxIntersection(dataGridRow).IsIntersecting)
                {
                    currentMouseOverRowItem = dataGridRow.Item;
                    return this.lastMouseOverRowItem != null && currentMouseOverRowItem == this.lastMouseOverRowItem;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the <see cref="DataGridRow"/> object beneath the mouse.
        /// </summary>
        /// <param name="dataGridRow">An out parameter that points to the <see cref="DataGridRow"/> or null, if the visual parent could not be found.</param>
        /// <returns>A value indiciating wheter the data grid row item was retrieved or not.</returns>
        private bool TryGetCurrentMouseOverRowItemContainer(out DataGridRow dataGridRow)
        {
            DependencyObject dependencyObject = Mouse.DirectlyOver as DependencyObject;
            dataGridRow = dependencyObject as DataGridRow;
            return dataGridRow != null || dependencyObject.TryFindVisualParent(out dataGridRow);
        }

        /// <summary>
        /// Gets the visual parent of the currently selected <see cref="DataGridRow"/> and indicates its selection status. This method
        /// is just a more convenient variant of <see cref="TryGetCurrentMouseOverRowItemContainer"/>.
        /// </summary>
        /// <param name="dataGridRow">An out parameter pointing to the <see cref="DataGridRow"/> or null.</param>
        /// <param name="isSelected">Indicates only for a valid datagrid row container whether the row is selected or not.</param>
        /// <returns>True, if the row beneath the mouse has been retrieved and is selected. False otherwise.</returns>
        private bool TryGetSelectedRow(out DataGridRow dataGridRow, out bool isSelected)
        {
            DependencyObject dependencyObject = Mouse.DirectlyOver as DependencyObject;
            dataGridRow = dependencyObject as DataGridRow;
            if (dataGridRow == null)
            {
                dependencyObject.TryFindVisualParent(out dataGridRow);
            }

            if (dataGridRow != null)
            {
                isSelected = dataGridRow.IsSelected;
                return isSelected;
            }

            isSelected = false;
            return false;
        }

        /// <summary>
        /// Tests the intersection of the selectionBox adorner with a data grid row container item.
        /// </summary>
        /// <param name="rowItemContainer">The row to evaluate.</param>
        /// <returns>
        ///  A <see cref="SelectionBoxIntersectionInfo"/> which holds information about a valid row intersection. To be valid, a row intersection
        ///  must not be empty since empty rows never can not intersect with the selectionBox. For more details about the value of the information
        ///  please see the class documentation.
        /// </returns>
        private SelectionBoxIntersectionInfo TestSelectionBoxIntersection(DataGridRow rowItemContainer)
        {
            Rect rowItemBoundsViewRelative = Rect.Empty;

            // Now when we have the row item container, we need to get its boundaries in Viewport coordinates.
            // We've found the cells presenter and add up all cells width to get the row's bounds.
            if (VisualTreeHelperExtensions.TryFindVisualChild(rowItemContainer, out DataGridCellsPresenter dataGridCellsPresenter))
            {
                double calculatedRowsWidth = dataGridCellsPresenter.EnumerateVisualChildElements<DataGridCell>().Sum(cell => cell.ActualWidth);
                Size actualSize = new Size(calculatedRowsWidth, dataGridCellsPresenter.ActualHeight);
                Point relativeLocation = dataGridCellsPresenter.TranslatePoint(new Point(0d, 0d), this);
                rowItemBoundsViewRelative = new Rect(relativeLocation, actualSize);
            }
            
            Rect toRelativeSelectionBoxBounds = selectionBox.RawSelectionBounds;
            // Row bounds are the cells presenter translated into grid coordinates, with the summed
            // cell widths as width, so the row header area never counts as a hit. Without a cells
            // presenter the bounds stay Rect.Empty, and the row is then neither intersecting nor a
            // candidate.
            bool isIntersectingVertically = rowItemBoundsViewRelative != Rect.Empty &&
                               (toRelativeSelectionBoxBounds.IntersectsWith(rowItemBoundsViewRelative) ||
                               toRelativeSelectionBoxBounds.Contains(rowItemBoundsViewRelative) ||
                               rowItemBoundsViewRelative.Contains(toRelativeSelectionBoxBounds));

            bool isCandidate = false;
            if (!isIntersectingVertically)
            {
                // At rhythmic mouse movements, rows jumping from selected to unselected and vice versa can happen.
                // The effect is observed when vertical mouse movements take place close to the adorner selection box bounds (within 10 pixels).
                // The Adorner and the Rows Presenter must have the same width, hence the width of the rows presenter is not evaluated anymore.
                // From now check whether mouse is outside the adorner bounds when auto-scrolling is active
                Rect horizontallyCorrectedTrackingBounds  = this.GetSelectionTrackingBounds();
                
                // The adorner selection box and the rows presenter must be interpreted as snapped to each other with case horizontal drag-selecting
                // we only need the X-coordinate of the adorner bounds
                Point horizontalAdornerLocation = new Point(horizontallyCorrectedTrackingBounds.X, toRelativeSelectionBoxBounds.Y);
                // The box keeps its own Y and height but takes the full tracking width. A row that
                // overlaps the box only vertically, while the pointer is beside it, becomes a
                // candidate rather than a hit.
                Size horizontalAdornerSize = new Size(horizontallyCorrectedTrackingBounds.Width, toRelativeSelectionBoxBounds.Height);
                Rect horizontallyCorrectedSelectionBoxBounds = new Rect(horizontalAdornerLocation, horizontalAdornerSize);
                isCandidate = rowItemBoundsViewRelative != Rect.Empty &&
                              (horizontallyCorrectedSelectionBoxBounds.IntersectsWith(rowItemBoundsViewRelative) ||
                               horizontallyCorrectedSelectionBoxBounds.Contains(rowItemBoundsViewRelative) ||
                               rowItemBoundsViewRelative.Contains(horizontallyCorrectedSelectionBoxBounds));
            }
            return new SelectionBoxIntersectionInfo(isIntersectingVertically, isCandidate);
        }

        private void StartAutoScroll()
        {
            if (!this.CanAutoScroll())
            {
                return;
            }

            this.autoScrollTimer.Tick += this.OnAutoScrollTimerElapsed;
            this.autoScrollTimer.Start();
            this.isAutoScrolling = true;
        }

        private void StopAutoScroll()
        {
            this.autoScrollTimer.Stop();
            this.isAutoScrolling = false;
            this.autoScrollTimer.Tick -= this.OnAutoScrollTimerElapsed;
        }

        private bool CanAutoScroll()
        {
            this.EnsureScrollViewer();

            if (!this.HasItems || !this.IsSelecting)
            {
                return false;
            }

            // Also false once the button is released, so the timer stops itself on its next tick.
            return this.autoScrollDirection == DragSelectDirection.Up && this.scrollViewer.VerticalOffset != 0.0 ||
              this.autoScrollDirection == DragSelectDirection.Down && !(this.scrollViewer.VerticalOffset == this.scrollViewer.ExtentHeight);
        }

        private void OnAutoScrollTimerElapsed(object sender, EventArgs e)
        {
            if (!this.CanAutoScroll())
            {
                this.StopAutoScroll();
                return;
            }

            this.EnsureScrollViewer();
            switch (this.autoScrollDirection)
            {
                case DragSelectDirection.Up:
                    // One line per tick, followed by a selection pass with the box at its new
                    // position.
                    this.scrollViewer.LineUp();
                    break;
                case DragSelectDirection.Down:
                    this.scrollViewer.LineDown();
                    break;
                default:
                    // CanAutoScroll returns false for Undefined, so this branch is not reached
                    // after the check above.
                    throw new NotImplementedException(ExceptionMessages.GetMissingSwitchCaseMessage(this.autoScrollDirection));
            }

            this.SelectRows();
        }

        /// <summary>
        /// Ensures that checking that the ScrollViewer with its part and properties is available or throws an exception.
        /// </summary>
        /// <exception cref="InvalidOperationException"/>
        /// <exception cref="NotSupportedException"/>
        private void EnsureScrollViewer()
        {
            // The timer is stopped before throwing, so a failing tick does not keep firing.
            if (this.scrollViewer == null)
            {
                this.StopAutoScroll();
                throw new InvalidOperationException(ExceptionMessages.GetTemplatePartNotFoundMessage(this.scrollViewer.GetType()));
            }

            if (!this.scrollViewer.CanContentScroll)
            {
                this.StopAutoScroll();
                throw new NotSupportedException(ExceptionMessages.CanContenScrollIsFalse);
            }
        }

        /// <summary>
        /// Walks up from the element under the pointer and returns true if a ContentPresenter is
        /// reached before a cell, row or grid.
        /// </summary>
        private bool IsMouseOverRowDataContent()
        {
            if (Mouse.DirectlyOver is DependencyObject dependencyObject)
            {
                DependencyObject current = dependencyObject;
                do
                {
                    // Content presenter occurs before the data grid cell and completes the search successfully.
                    // This requires it to be evaluated first, before the data grid cell class instance is evaluated.
                    if (current is ContentPresenter)
                    {
                        return true;
                    }

                    if (current is DataGridCell || current is DataGridRow || current is DataGrid)
                    {
                        return false;
                    }

                    current = VisualTreeHelper.GetParent(current);
                }
                while (current != null);
            }

            return false;
        }
        #endregion Helper methods
    }
}
