/*
 * Adds optional behaviors to a WPF DataGrid through attached properties. They can scroll the
 * selected or last item into view, move editing to the next row's first cell on Enter, Tab, Up or
 * Down, and carry sort order and selection across ItemsSource replacements. Each boolean
 * property's change callback lazily creates one State object per grid, copies the flag into it and
 * calls ApplyHandlers, which re-subscribes grid, collection and ItemsSource events to match the
 * flags. All scroll requests pass through the grid's ThrottleGate, whose timer calls back on a
 * pool thread, and are then posted to the grid's Dispatcher at Background priority.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;

namespace Jalranor.SecretarySystem.Client.Behaviors
{
    /// <summary>
    /// DataGrid behaviors with per-instance state and throttled auto-scroll.
    /// </summary>
    public static class DataGridBehavior
    {
        #region Public attached properties

        /// <summary>
        /// When true, each selection that adds items stores the grid's SelectedItems in
        /// PropertyToUpdateOnSelectionChange and schedules a throttled scroll to the first added
        /// item; it also makes a restored selection scroll into view.
        /// </summary>
        public static readonly DependencyProperty AutoBringSelectionIntoViewProperty =
            DependencyProperty.RegisterAttached(
                "AutoBringSelectionIntoView",
                typeof(bool),
                typeof(DataGridBehavior),
                new PropertyMetadata(false, OnAutoBringSelectionIntoViewChanged));

        /// <summary>
        /// Receives the grid's SelectedItems collection on selection changes while
        /// AutoBringSelectionIntoView is on; its change callback does nothing.
        /// </summary>
        public static readonly DependencyProperty PropertyToUpdateOnSelectionChangeProperty =
            DependencyProperty.RegisterAttached(
                "PropertyToUpdateOnSelectionChange",
                typeof(IList),
                typeof(DataGridBehavior),
                new PropertyMetadata(null, PropertyToUpdateOnSelectionChanged));

        /// <summary>
        /// When true, Add, Reset and Move notifications from an INotifyCollectionChanged
        /// ItemsSource scroll the last item of the source into view.
        /// </summary>
        public static readonly DependencyProperty ScrollToEndOnItemsChangeProperty =
            DependencyProperty.RegisterAttached(
                "ScrollToEndOnItemsChange",
                typeof(bool),
                typeof(DataGridBehavior),
                new PropertyMetadata(false, OnScrollToEndOnItemsChangeChanged));

        /// <summary>
        /// Copied into the grid's ThrottleGate, with negative values clamped to 0; because State
        /// starts its gate at the same 120, a grid that never sets this property still waits 120
        /// ms.
        /// </summary>
        public static readonly DependencyProperty ScrollThrottleMsProperty =
            DependencyProperty.RegisterAttached(
                "ScrollThrottleMs",
                typeof(int),
                typeof(DataGridBehavior),
                // 120 ms (~8 Hz) is a good sweet spot; set to 0 to disable throttling.
                new PropertyMetadata(120, OnScrollThrottleMsChanged));

        /// <summary>
        /// When true, Tab, Enter, Down and Up in an editable cell of the first display column
        /// commit the edit and start editing the first column of the adjacent row.
        /// </summary>
        public static readonly DependencyProperty HandleEnterKeyAsTabProperty =
            DependencyProperty.RegisterAttached(
                "HandleEnterKeyAsTab",
                typeof(bool),
                typeof(DataGridBehavior),
                new PropertyMetadata(false, OnHandleEnterKeyAsTabChanged));

        /// <summary>
        /// When true, the grid's last sort descriptions are reapplied to the default view of each
        /// new ItemsSource.
        /// </summary>
        public static readonly DependencyProperty PreserveSortProperty =
            DependencyProperty.RegisterAttached(
                "PreserveSort",
                typeof(bool),
                typeof(DataGridBehavior),
                new PropertyMetadata(false, OnPreserveSortChanged));

        /// <summary>
        /// When true, the ids of the selected items are remembered and the matching items of a new
        /// ItemsSource are selected again.
        /// </summary>
        public static readonly DependencyProperty PreserveSelectionProperty =
            DependencyProperty.RegisterAttached(
                "PreserveSelection",
                typeof(bool),
                typeof(DataGridBehavior),
                new PropertyMetadata(false, OnPreserveSelectionChanged));

        public static void SetHandleEnterKeyAsTab(DependencyObject element, bool value) =>
            element.SetValue(HandleEnterKeyAsTabProperty, value);
        public static bool GetHandleEnterKeyAsTab(DependencyObject element) =>
            (bool)element.GetValue(HandleEnterKeyAsTabProperty);

        public static void SetPreserveSort(DependencyObject element, bool value) =>
            element.SetValue(PreserveSortProperty, value);
        public static bool GetPreserveSort(DependencyObject element) =>
            (bool)element.GetValue(PreserveSortProperty);

        public static void SetPreserveSelection(DependencyObject element, bool value) =>
            element.SetValue(PreserveSelectionProperty, value);
        public static bool GetPreserveSelection(DependencyObject element) =>
            (bool)element.GetValue(PreserveSelectionProperty);

        public static void SetAutoBringSelectionIntoView(DependencyObject element, bool value) =>
            element.SetValue(AutoBringSelectionIntoViewProperty, value);
        public static bool GetAutoBringSelectionIntoView(DependencyObject element) =>
            (bool)element.GetValue(AutoBringSelectionIntoViewProperty);

        public static void SetScrollToEndOnItemsChange(DependencyObject element, bool value) =>
            element.SetValue(ScrollToEndOnItemsChangeProperty, value);
        public static bool GetScrollToEndOnItemsChange(DependencyObject element) =>
            (bool)element.GetValue(ScrollToEndOnItemsChangeProperty);

        public static void SetScrollThrottleMs(DependencyObject element, int value) =>
            element.SetValue(ScrollThrottleMsProperty, value);
        public static int GetScrollThrottleMs(DependencyObject element) =>
            (int)element.GetValue(ScrollThrottleMsProperty);

        #endregion

        #region Internal per-instance state

        /// <summary>
        /// Holds the single State that EnsureState creates for a grid, so every callback for that
        /// grid works on the same flags, snapshots and throttle.
        /// </summary>
        private static readonly DependencyProperty BehaviorStateProperty =
            DependencyProperty.RegisterAttached(
                "BehaviorState",
                typeof(State),
                typeof(DataGridBehavior),
                new PropertyMetadata(null));

        private static State GetState(DataGrid grid) =>
            (State)grid.GetValue(BehaviorStateProperty);

        private static void SetState(DataGrid grid, State state) =>
            grid.SetValue(BehaviorStateProperty, state);

        /// <summary>
        /// One per grid: holds the flags, the snapshots used to restore sort and selection, the
        /// observed collection and the throttle, and owns every event handler the behavior adds to
        /// that grid.
        /// </summary>
        private sealed class State
        {
            private readonly DataGrid _grid;
            /// <summary>
            /// The collection currently subscribed to, kept so the handler can be removed from it
            /// even after ItemsSource points elsewhere.
            /// </summary>
            private INotifyCollectionChanged _currentNotifyCollection;

            /// <summary>
            /// Loaded and Unloaded are subscribed once per State and stay subscribed; these flags
            /// stop ApplyHandlers from adding them again.
            /// </summary>
            private bool _loadedAttached;
            private bool _unloadedAttached;

            // Throttle gate dedicated to this grid
            private readonly ThrottleGate _throttle;


            /// <summary>
            /// Mirror the attached properties and are written only by the change callbacks, so each
            /// stays false until its property is set to true.
            /// </summary>
            public bool AutoBringSelectionIntoView { get; set; }
            public bool ScrollToEndOnItemsChange { get; set; }
            public bool HandleEnterKeyAsTab { get; set; }
            public bool PreserveSort { get; set; }
            public bool PreserveSelection { get; set; }

            /// <summary>
            /// Copy of the most recent SortDescriptions, taken on attach and after each user sort;
            /// null until a sort exists.
            /// </summary>
            private List<SortDescription> _lastSortDescriptions;
            /// <summary>
            /// Ids from GetItemId of the last recorded selection, used to find the same items in a
            /// new ItemsSource.
            /// </summary>
            private List<object> _lastSelectedIds;
            /// <summary>
            /// True while the dispatched restore runs, so SelectionChanged raised by the restore
            /// does not rebuild the snapshot being applied, and ItemsSource changes during it do
            /// not queue another restore.
            /// </summary>
            private bool _isApplyingPreservedState;
            /// <summary>
            /// The ItemsSource the selection snapshot belongs to; GridOnSelectionChanged compares
            /// against it to tell a removal caused by replacing the source from a removal made on
            /// the current source.
            /// </summary>
            private IEnumerable _lastSelectedIdsSource;

            /// <summary>
            /// The gate clamps the value, so a negative value acts as 0 (no wait).
            /// </summary>
            public int ThrottleMs
            {
                get => _throttle.IntervalMs;
                set => _throttle.IntervalMs = value;
            }

            public State(DataGrid grid)
            {
                _grid = grid;
                _throttle = new ThrottleGate(120); // default until changed
            }

            /// <summary>
            /// Called after every flag change. Each event is removed before it is added, so
            /// repeated calls leave at most one subscription per handler. ItemsSource changes are
            /// watched whenever any of PreserveSort, PreserveSelection or ScrollToEndOnItemsChange
            /// is on.
            /// </summary>
            public void ApplyHandlers()
            {
                // Attach host lifecycle handlers once
                if (!_loadedAttached)
                {
                    _grid.Loaded += GridOnLoaded;
                    _loadedAttached = true;
                }
                if (!_unloadedAttached)
                {
                    _grid.Unloaded += GridOnUnloaded;
                    _unloadedAttached = true;
                }

                // Selection events
                _grid.SelectionChanged -= GridOnSelectionChanged;
                // Selection is tracked for either feature, because PreserveSelection needs the
                // snapshot even when scrolling is off.
                if (AutoBringSelectionIntoView || PreserveSelection)
                    _grid.SelectionChanged += GridOnSelectionChanged;

                // Collection observation (used by ScrollToEndOnItemsChange)
                HookItemsCollectionChanged();

                _grid.PreviewKeyDown -= GridOnPreviewKeyDown;
                if (HandleEnterKeyAsTab)
                    _grid.PreviewKeyDown += GridOnPreviewKeyDown;

                if (PreserveSort)
                {
                    // Subscribe to sorting event to continuously update with the latest sort
                    _grid.Sorting -= GridOnSorting;
                    _grid.Sorting += GridOnSorting;
                    // Seeds the snapshot from a sort already on the view, so it survives the first
                    // ItemsSource change even if the user never sorted; ToList copies the
                    // descriptions, so later changes to the grid's collection don't alter the
                    // snapshot.
                    if (_grid.Items.SortDescriptions.Any())
                    {
                        _lastSortDescriptions = _grid.Items.SortDescriptions.ToList();
                    }

                    // Reapply sort once view is created and whenever ItemsSource changes
                    DependencyPropertyDescriptor itemsSourcePropertyDescriptor = DependencyPropertyDescriptor
                        .FromProperty(DataGrid.ItemsSourceProperty, typeof(DataGrid));
                    
                    // Remove first to prevent double-subscription
                    itemsSourcePropertyDescriptor.RemoveValueChanged(_grid, OnItemsSourceChanged);
                    itemsSourcePropertyDescriptor.AddValueChanged(_grid, OnItemsSourceChanged);
                }
                else
                {
                    _grid.Sorting -= GridOnSorting;
                    DependencyPropertyDescriptor itemsSourcePropertyDescriptor = DependencyPropertyDescriptor
                        .FromProperty(DataGrid.ItemsSourceProperty, typeof(DataGrid));
                    itemsSourcePropertyDescriptor.RemoveValueChanged(_grid, OnItemsSourceChanged);
                    // Selection restore and collection re-hooking also follow ItemsSource changes
                    if (PreserveSelection || ScrollToEndOnItemsChange)
                        itemsSourcePropertyDescriptor.AddValueChanged(_grid, OnItemsSourceChanged);
                }
            }

            private void GridOnSorting(object sender, DataGridSortingEventArgs e)
            {
                // The sort descriptions are updated after the event fires,
                // so capture them in a later dispatch.
                _grid.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _lastSortDescriptions = _grid.Items.SortDescriptions.ToList();
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }

            /// <summary>
            /// Runs on every watched ItemsSource change. It re-hooks the collection first; then, if
            /// a sort or selection snapshot exists and the new source isn't null, it queues the
            /// restore at DataBind priority so it runs after the current change notification has
            /// finished.
            /// </summary>
            private void OnItemsSourceChanged(object sender, EventArgs e)
            {
                // Follow the new collection for ScrollToEndOnItemsChange
                HookItemsCollectionChanged();

                if (_isApplyingPreservedState)
                    return;

                // Nothing to restore when neither feature has a non-empty snapshot, e.g.
                // PreserveSort is on but no sort was ever captured and PreserveSelection is off.
                if ((!PreserveSort || _lastSortDescriptions == null || !_lastSortDescriptions.Any()) &&
                    (!PreserveSelection || _lastSelectedIds == null || !_lastSelectedIds.Any()))
                {
                    return;
                }

                if (_grid.ItemsSource == null) return;

                _grid.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _isApplyingPreservedState = true;

                    try
                    {
                        if (PreserveSort && _lastSortDescriptions != null && _lastSortDescriptions.Any())
                        {
                            // Get the new default view for the incoming ItemsSource
                            var newView = System.Windows.Data.CollectionViewSource.GetDefaultView(_grid.ItemsSource);
                            if (newView != null)
                            {
                                // DeferRefresh makes the clear and re-add cost one refresh instead
                                // of one per description.
                                using (newView.DeferRefresh())
                                {
                                    newView.SortDescriptions.Clear();
                                    foreach (var sd in _lastSortDescriptions)
                                    {
                                        newView.SortDescriptions.Add(sd);
                                    }
                                }

                                // WPF DataGrid logic for visual sort chevrons
                                // We manually assign the sort directions to the new columns
                                foreach (var sd in _lastSortDescriptions)
                                {
                                    // Columns are matched by SortMemberPath; a description with no
                                    // matching column still sorts the view but sets no column's
                                    // SortDirection.
                                    var column = _grid.Columns.FirstOrDefault(c => c.SortMemberPath == sd.PropertyName);
                                    if (column != null)
                                    {
                                        column.SortDirection = sd.Direction;
                                    }
                                }
                            }
                        }

                        // Walks the whole new source and collects every item whose id equals any
                        // saved id: with saved ids {3, 7} and new items with ids 1, 3, 7, 9, the
                        // items with 3 and 7 are selected. If nothing matches, the grid's current
                        // selection is left as it is.
                        if (PreserveSelection && _lastSelectedIds != null && _lastSelectedIds.Any() && _grid.ItemsSource != null)
                        {
                            var itemsToSelect = new List<object>();
                            foreach (var item in _grid.ItemsSource)
                            {
                                var id = GetItemId(item);
                                if (id != null && _lastSelectedIds.Any(lastId => id.Equals(lastId)))
                                {
                                    itemsToSelect.Add(item);
                                }
                            }

                            if (itemsToSelect.Any())
                            {
                                _grid.SelectedItems.Clear();
                                foreach (var item in itemsToSelect)
                                {
                                    _grid.SelectedItems.Add(item);
                                }

                                // If selection is preserved and AutoBringSelectionIntoView is also enabled,
                                // bring the first preserved newly selected item into view
                                if (AutoBringSelectionIntoView)
                                {
                                    RequestScrollIntoView(itemsToSelect.First());
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Records the new source as the snapshot's owner even when nothing
                        // matched, so later removal-only selection changes on it rebuild the
                        // snapshot.
                        _isApplyingPreservedState = false;
                        _lastSelectedIdsSource = _grid.ItemsSource;
                    }
                }), System.Windows.Threading.DispatcherPriority.DataBind);
            }

            /// <summary>
            /// Acts only in an editable cell whose column has display index 0. Up moves to the
            /// previous row; Tab, Return and Down move to the next. On the first row with Up, or on
            /// the last row with the others, nextIndex stays -1 and the key is left unhandled for
            /// the grid's own handling: with 5 items at index 4, Down does nothing here.
            /// </summary>
            private void GridOnPreviewKeyDown(object sender, KeyEventArgs e)
            {
                if (!HandleEnterKeyAsTab) return;
                if (e.Key == Key.Tab || e.Key == Key.Down || e.Key == Key.Return || e.Key == Key.Up)
                {
                    DataGridCell currentCell = GetCurrentCell();
                    if (currentCell == null)
                        return;

                    if (currentCell.Column.DisplayIndex == 0 && !currentCell.Column.IsReadOnly)
                    {
                        DataGridRow currentRow = GetRow(currentCell);
                        if (currentRow == null)
                        {
                            return;
                        }
                        // Index into grid.Items, the view's order, so the next row follows the
                        // current sort.
                        int index = _grid.Items.IndexOf(currentRow.Item);
                        int nextIndex = -1;

                        if (e.Key == Key.Up)
                        {
                            if (index > 0)
                                nextIndex = index - 1;
                        }
                        else
                        {
                            if (index < _grid.Items.Count - 1)
                                nextIndex = index + 1;
                        }

                        if (nextIndex != -1)
                        {
                            e.Handled = true;

                            // Commit current edit
                            _grid.CommitEdit();

                            // Move selection to next row
                            _grid.SelectedIndex = nextIndex;
                            // Columns[0] is the first column in the Columns collection; BeginEdit
                            // then opens that cell for editing.
                            _grid.CurrentCell = new DataGridCellInfo(_grid.Items[nextIndex], _grid.Columns[0]);

                            // Enter edit mode immediately
                            _grid.BeginEdit();
                        }
                    }
                }
            }

            /// <summary>
            /// Finds the visual DataGridCell for CurrentCell in three steps: the row container from
            /// the generator, the row's DataGridCellsPresenter by depth-first search, then the cell
            /// at the column's DisplayIndex. Returns null when no cell is current or the row has no
            /// generated container, e.g. when it is virtualized.
            /// </summary>
            private DataGridCell GetCurrentCell()
            {
                var currentCell = _grid.CurrentCell;

                if (!currentCell.IsValid)
                    return null;

                DependencyObject container = _grid.ItemContainerGenerator
                    .ContainerFromItem(currentCell.Item);

                if (container == null)
                    return null;

                var row = container as DataGridRow;
                if (row == null)
                    return null;

                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);

                if (presenter == null)
                    return null;

                return presenter.ItemContainerGenerator
                    .ContainerFromIndex(currentCell.Column.DisplayIndex) as DataGridCell;
            }

            /// <summary>
            /// Walks up the visual parents until it reaches a DataGridRow; returns null if the cell
            /// isn't inside one.
            /// </summary>
            private DataGridRow GetRow(DataGridCell cell)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(cell);

                while (parent != null && !(parent is DataGridRow))
                {
                    parent = VisualTreeHelper.GetParent(parent);
                }

                return parent as DataGridRow;
            }

            /// <summary>
            /// Depth-first, pre-order search that returns the first descendant of type T, checking
            /// each child before that child's own subtree; returns null if none is found.
            /// </summary>
            private T GetVisualChild<T>(Visual parent) where T : Visual
            {
                T child = default(T);
                int count = VisualTreeHelper.GetChildrenCount(parent);

                for (int i = 0; i < count; i++)
                {
                    var visual = (Visual)VisualTreeHelper.GetChild(parent, i);
                    child = visual as T;

                    if (child == null)
                        child = GetVisualChild<T>(visual);

                    if (child != null)
                        break;
                }

                return child;
            }

            /// <summary>
            /// Restores the subscriptions that GridOnUnloaded removed, using the flags' current
            /// values.
            /// </summary>
            private void GridOnLoaded(object sender, RoutedEventArgs e)
            {
                // ItemsSource may be live by now
                HookItemsCollectionChanged();

                _grid.SelectionChanged -= GridOnSelectionChanged;
                if (AutoBringSelectionIntoView || PreserveSelection)
                    _grid.SelectionChanged += GridOnSelectionChanged;
            }

            /// <summary>
            /// Removes the selection and collection subscriptions; Loaded hooks the selection and
            /// the current collection again.
            /// </summary>
            private void GridOnUnloaded(object sender, RoutedEventArgs e)
            {
                _grid.SelectionChanged -= GridOnSelectionChanged;
                UnhookItemsCollectionChanged();
            }

            /// <summary>
            /// Always unhooks first, so at most one collection is observed; a source that doesn't
            /// implement INotifyCollectionChanged, such as a plain List, leaves nothing hooked.
            /// </summary>
            private void HookItemsCollectionChanged()
            {
                UnhookItemsCollectionChanged();

                _currentNotifyCollection = _grid.ItemsSource as INotifyCollectionChanged;
                if (_currentNotifyCollection != null)
                    _currentNotifyCollection.CollectionChanged += ItemsOnCollectionChanged;
            }

            private void UnhookItemsCollectionChanged()
            {
                if (_currentNotifyCollection != null)
                    _currentNotifyCollection.CollectionChanged -= ItemsOnCollectionChanged;
                _currentNotifyCollection = null;
            }

            /// <summary>
            /// Ignores changes made by the restore; otherwise it serves both features independently
            /// when both are on.
            /// </summary>
            private void GridOnSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                if (_isApplyingPreservedState) return;

                if (AutoBringSelectionIntoView)
                {
                    // When several items are added at once, only the first of them becomes the
                    // scroll target.
                    object added = e.AddedItems != null && e.AddedItems.Count > 0 ? e.AddedItems[0] : null;

                    // Reflect selection to the tracked IList (existing API)
                    SetPropertyToUpdateOnSelectionChange(_grid, _grid.SelectedItems);

                    // Gate + dispatch throttled scroll
                    if (added != null)
                        RequestScrollIntoView(added);
                }

                if (PreserveSelection)
                {
                    // The snapshot is rebuilt on each change, so it holds the ids of the whole
                    // current selection; items without an id drop out. A change that only removes
                    // items after ItemsSource was replaced keeps the snapshot for the restore.
                    if ((e.AddedItems != null && e.AddedItems.Count > 0) ||
                        ReferenceEquals(_grid.ItemsSource, _lastSelectedIdsSource))
                    {
                        _lastSelectedIds = _grid.SelectedItems.Cast<object>()
                                                .Select(GetItemId)
                                                .Where(id => id != null)
                                                .ToList();
                        _lastSelectedIdsSource = _grid.ItemsSource;
                    }
                }
            }

            /// <summary>
            /// Uses reflection and takes the first property found in the order EventEntryId,
            /// MemberId, Id, ID, so an item with both MemberId and Id yields MemberId. Items with
            /// none of these give null and are never restored. Ids are later compared with Equals,
            /// so two separately boxed ints with the value 5 match.
            /// </summary>
            private object GetItemId(object item)
            {
                if (item == null) return null;

                var type = item.GetType();
                var prop = type.GetProperty("EventEntryId") 
                        ?? type.GetProperty("MemberId") 
                        ?? type.GetProperty("Id") 
                        ?? type.GetProperty("ID");
                if (prop == null) return null;

                return prop.GetValue(item);
            }

            /// <summary>
            /// Only Add, Reset and Move scroll; Remove and Replace don't. The collection stays
            /// hooked whatever the flag, so the flag is checked here on every notification.
            /// </summary>
            private void ItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                if (!ScrollToEndOnItemsChange) return;

                if (e.Action == NotifyCollectionChangedAction.Add ||
                    e.Action == NotifyCollectionChangedAction.Reset ||
                    e.Action == NotifyCollectionChangedAction.Move)
                {
                    var last = GetLastItem();
                    if (last != null)
                        RequestScrollIntoView(last);
                }
            }

            /// <summary>
            /// Enumerates the whole ItemsSource to reach its last element in source order, so the
            /// cost grows with the item count; returns null for a null or empty source.
            /// </summary>
            private object GetLastItem()
            {
                var src = _grid.ItemsSource;
                if (src == null) return null;

                object last = null;
                foreach (var o in src) last = o;
                return last;
            }

            /// <summary>
            /// The gate's timer calls back on a thread-pool thread, so the scroll is posted to the
            /// grid's Dispatcher instead of touching the grid there. Each request replaces the
            /// pending one, so only the latest item in a burst is scrolled to.
            /// </summary>
            private void RequestScrollIntoView(object item)
            {
                // Throttled call ensures no more than N per second; always final calls happen
                _throttle.Request(() =>
                {
                    // Marshal to UI with low priority so we don't fight layout
                    _grid.Dispatcher.BeginInvoke(new Action(() => BringIntoView(_grid, item)),
                        System.Windows.Threading.DispatcherPriority.Background);
                });
            }

            /// <summary>
            /// Handles three cases. While containers are being generated, it waits for
            /// ContainersGenerated and then posts the scroll. For an item with no container, it
            /// subscribes the same way and also posts a Background scroll at once. Otherwise it
            /// scrolls directly. In the no-container case, both paths may end up calling
            /// SafeScrollIntoView.
            /// </summary>
            private static void BringIntoView(DataGrid grid, object item)
            {
                if (item == null || grid.Items.Count == 0) return;

                // If generation in progress, wait until it completes, then scroll
                if (grid.ItemContainerGenerator.Status == GeneratorStatus.GeneratingContainers)
                {
                    EventHandler handler = null;
                    handler = (s, e) =>
                    {
                        // The handler stays subscribed through other status changes and removes
                        // itself on the first ContainersGenerated.
                        if (grid.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                        {
                            grid.ItemContainerGenerator.StatusChanged -= handler;
                            grid.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                SafeScrollIntoView(grid, item);
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        }
                    };
                    grid.ItemContainerGenerator.StatusChanged += handler;
                    return;
                }

                if (grid.ItemContainerGenerator.ContainerFromItem(item) == null)
                {
                    // The item is virtualized and has no container yet:
                    // scroll once containers have been generated.
                    EventHandler handler = null;
                    handler = (s, e) =>
                    {
                        if (grid.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                        {
                            grid.ItemContainerGenerator.StatusChanged -= handler;
                            SafeScrollIntoView(grid, item);
                        }
                    };
                    grid.ItemContainerGenerator.StatusChanged += handler;

                    // Also request the scroll in case generation doesn't trigger by itself
                    grid.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SafeScrollIntoView(grid, item);
                    }), System.Windows.Threading.DispatcherPriority.Background);

                    return;
                }

                SafeScrollIntoView(grid, item);
            }

            /// <summary>
            /// Posts itself again at Background priority while containers are being generated, or
            /// when ScrollIntoView throws the InvalidOperationException whose message contains that
            /// text; any other exception propagates to the caller.
            /// </summary>
            private static void SafeScrollIntoView(DataGrid grid, object item)
            {
                if (item == null || grid.Items.Count == 0) return;

                if (grid.ItemContainerGenerator.Status == GeneratorStatus.GeneratingContainers)
                {
                    grid.Dispatcher.BeginInvoke(new Action(() => SafeScrollIntoView(grid, item)), System.Windows.Threading.DispatcherPriority.Background);
                    return;
                }

                try
                {
                    grid.ScrollIntoView(item);
                }
                catch (InvalidOperationException ex) when (
                    ex.Message.Contains("Cannot call StartAt when content generation is in progress"))
                {
                    grid.Dispatcher.BeginInvoke(new Action(() => SafeScrollIntoView(grid, item)), System.Windows.Threading.DispatcherPriority.Background);
                }
            }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// The five boolean callbacks share one pattern: ignore targets that aren't a DataGrid,
        /// create the State if needed, copy the new value, then let ApplyHandlers re-sync the
        /// subscriptions. Setting these properties on any other element has no effect.
        /// </summary>
        private static void OnAutoBringSelectionIntoViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataGrid grid)) return;
            EnsureState(grid);
            var st = GetState(grid);
            st.AutoBringSelectionIntoView = (bool)e.NewValue;
            st.ApplyHandlers();
        }

        private static void OnScrollToEndOnItemsChangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataGrid grid)) return;
            EnsureState(grid);
            var st = GetState(grid);
            st.ScrollToEndOnItemsChange = (bool)e.NewValue;
            st.ApplyHandlers();
        }

        private static void OnHandleEnterKeyAsTabChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataGrid grid)) return;
            EnsureState(grid);
            var st = GetState(grid);
            st.HandleEnterKeyAsTab = (bool)e.NewValue;
            st.ApplyHandlers();
        }

        private static void OnPreserveSortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataGrid grid)) return;
            EnsureState(grid);
            var st = GetState(grid);
            st.PreserveSort = (bool)e.NewValue;
            st.ApplyHandlers();
        }

        private static void OnPreserveSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataGrid grid)) return;
            EnsureState(grid);
            var st = GetState(grid);
            st.PreserveSelection = (bool)e.NewValue;
            st.ApplyHandlers();
        }

        /// <summary>
        /// Only updates the gate's interval, so ApplyHandlers isn't needed. The new interval
        /// applies from the next Request, since a timer that is already armed keeps its due time.
        /// </summary>
        private static void OnScrollThrottleMsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataGrid grid)) return;
            EnsureState(grid);
            var st = GetState(grid);
            st.ThrottleMs = Math.Max(0, (int)e.NewValue);
        }

        /// <summary>
        /// Creates the State on first use for the grid; later callbacks reuse it, so flags set
        /// earlier are kept.
        /// </summary>
        private static void EnsureState(DataGrid grid)
        {
            var st = GetState(grid);
            if (st != null) return;
            st = new State(grid);
            SetState(grid, st);
        }

        private static void PropertyToUpdateOnSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called from GridOnSelectionChanged with the grid's SelectedItems collection.
        /// </summary>
        public static void SetPropertyToUpdateOnSelectionChange(DependencyObject element, IList value) =>
            element.SetValue(PropertyToUpdateOnSelectionChangeProperty, value);

        public static IList GetPropertyToUpdateOnSelectionChange(DependencyObject element) =>
            (IList)element.GetValue(PropertyToUpdateOnSelectionChangeProperty);

        #endregion

        #region Tiny throttle helper

        /// <summary>
        /// Debounces high-frequency requests and guarantees the last request runs.
        /// </summary>
        internal sealed class ThrottleGate : IDisposable
        {
            /// <summary>
            /// Created disarmed (Infinite due time) and armed only by Request.
            /// </summary>
            private System.Threading.Timer _timer;
            /// <summary>
            /// The latest requested action; null once OnTick takes it or Dispose drops it.
            /// </summary>
            private Action _pending;
            private int _intervalMs;

            public int IntervalMs
            {
                get => _intervalMs;
                set
                {
                    if (value < 0) value = 0;
                    _intervalMs = value;
                }
            }

            /// <summary>
            /// Guards _pending and _timer between Request on the UI thread and OnTick on a pool
            /// thread.
            /// </summary>
            private readonly object _gate = new object();

            public ThrottleGate(int intervalMs)
            {
                _intervalMs = Math.Max(0, intervalMs);
                _timer = new System.Threading.Timer(OnTick, null, Timeout.Infinite, Timeout.Infinite);
            }

            /// <summary>
            /// Each call replaces the pending action and restarts the countdown, so the action runs
            /// IntervalMs after the last call in a burst. With 120 ms and requests every 50 ms,
            /// nothing runs until the requests stop; then only the last one runs, 120 ms later.
            /// With 0, the timer fires as soon as a pool thread picks it up. A null action is
            /// ignored and leaves any pending one in place.
            /// </summary>
            public void Request(Action action)
            {
                if (action == null) return;
                lock (_gate)
                {
                    _pending = action; // most recent wins
                    // Re-arm the timer; if none is pending, this schedules one
                    _timer.Change(_intervalMs, Timeout.Infinite);
                }
            }

            /// <summary>
            /// Takes the action under the lock but invokes it outside, so a Request made while the
            /// action runs isn't blocked and simply arms a new tick. A tick with nothing pending
            /// does nothing.
            /// </summary>
            private void OnTick(object state)
            {
                Action toRun = null;
                lock (_gate)
                {
                    // Fire the latest pending action
                    toRun = _pending;
                    _pending = null;
                }
                toRun?.Invoke();
            }

            /// <summary>
            /// Drops any pending action and releases the timer, under the same lock that Request
            /// and OnTick use.
            /// </summary>
            public void Dispose()
            {
                lock (_gate)
                {
                    _pending = null;
                    _timer?.Dispose();
                    _timer = null;
                }
            }
        }

        #endregion
    }
}
