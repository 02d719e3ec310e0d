/*
 * Moves the selection of a separately named list control when the attached element gets arrow
 * keys, and passes Return to a ride-code screen. The PreviewKeyDown handler turns Down and Up into
 * DownArrowPressed and UpArrowPressed calls. Each call first calls GetListControl, which finds the
 * Selector named by ListControlNameReactingToUpDownArrow under ParentScreen and reads its items,
 * selected item and selected index. When the ItemsSource is an ICollection, selection moves by
 * index, and IgnoreTurnout makes the methods recurse to pass over some items. Other enumerables
 * are walked by reference and wrap at either end. EditableGrid then puts a DataGrid into edit mode
 * on the new row.
 */
using Caliburn.Micro;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using DataGrid = System.Windows.Controls.DataGrid;
using Key = System.Windows.Input.Key;
using CheckBox = System.Windows.Controls.CheckBox;

namespace Jalranor.SecretarySystem.Client.Behaviors
{
    public class FrameworkElementKeyInputBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Name looked up under ParentScreen to find the list whose selection the arrows move; if
        /// it is blank, arrow keys are still marked handled but nothing moves.
        /// </summary>
        public static readonly DependencyProperty ListControlNameReactingToUpDownArrowProperty = DependencyProperty.Register("ListControlNameReactingToUpDownArrow", typeof(string), typeof(FrameworkElementKeyInputBehavior), new PropertyMetadata("", ListControlNameReactingToUpDownArrowPropertyChanged));
        /// <summary>
        /// Root that FindChild searches for the list control and the default button; null turns off
        /// both lookups. Return is passed on only when this is a RideCodeViewModel.
        /// </summary>
        public static readonly DependencyProperty ParentScreenProperty = DependencyProperty.Register("ParentScreen", typeof(IViewAware), typeof(FrameworkElementKeyInputBehavior), new PropertyMetadata(null, ParentScreenChanged));
        /// <summary>
        /// When true, arrow moves continue past items whose HasNoTurnout property reads false.
        /// </summary>
        public static readonly DependencyProperty IgnoreTurnoutProperty = DependencyProperty.Register("IgnoreTurnout", typeof(bool), typeof(FrameworkElementKeyInputBehavior), new PropertyMetadata(false, null));
        public static readonly DependencyProperty DefaultActionProperty = DependencyProperty.Register("DefaultAction", typeof(string), typeof(FrameworkElementKeyInputBehavior), new PropertyMetadata("", DefaultActionPropertyChanged));
        /// <summary>
        /// When true and the list is a DataGrid, each move focuses the grid and opens the new row's
        /// first cell for editing.
        /// </summary>
        public static readonly DependencyProperty EditableGridProperty = DependencyProperty.Register("EditableGrid", typeof(bool), typeof(FrameworkElementKeyInputBehavior), new PropertyMetadata(false, null));

        private static void ParentScreenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void ListControlNameReactingToUpDownArrowPropertyChanged(DependencyObject d,  DependencyPropertyChangedEventArgs e)
        {
        }

        private static void DefaultActionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool IgnoreTurnout
        {
            get { return (bool)GetValue(IgnoreTurnoutProperty); }
            set { SetValue(IgnoreTurnoutProperty, value); }
        }

        public bool EditableGrid
        {
            get { return (bool)GetValue(EditableGridProperty); }
            set { SetValue(EditableGridProperty, value); }
        }

        public string DefaultAction
        {
            get { return (string)GetValue(DefaultActionProperty); }
            set { SetValue(DefaultActionProperty, value); }
        }

        public IViewAware ParentScreen
        {
            get { return (IViewAware)GetValue(ParentScreenProperty); }
            set { SetValue(ParentScreenProperty, value); }
        }

        public string ListControlNameReactingToUpDownArrow
        {
            get { return (string)GetValue(ListControlNameReactingToUpDownArrowProperty); }
            set { SetValue(ListControlNameReactingToUpDownArrowProperty, value); }
        }

        protected override void OnAttached ()
        {
            AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
        }

        protected override void OnDetaching ()
        {
            base.OnDetaching();
            AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
        }

        /// <summary>
        /// The preview (tunnelling) event reaches here before the focused child control sees the
        /// key, so setting Handled stops that child from also using the arrow.
        /// </summary>
        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs keyArgs)
        {
            if (keyArgs.Key == Key.Down)
            {
                DownArrowPressed(null, true);
                keyArgs.Handled = true;
            }

            else if (keyArgs.Key == Key.Up)
            {
                UpArrowPressed(null, true);
                keyArgs.Handled = true;
            }

            else if(DefaultAction != null)
            {
                // Return is handled only for a RideCodeViewModel screen; other keys and other
                // screens pass through untouched.
                if((keyArgs.Key == Key.Return || keyArgs.Key == Key.Return) && ParentScreen is RideCodeViewModel)
                {
                    keyArgs.Handled = true;
                    (ParentScreen as RideCodeViewModel).DoReturn();
                }
            }
        }

        /// <summary>
        /// Selects the item before the current one. It returns at once when there is no list
        /// control or no selection, so Up never starts a selection. A non-null items value means
        /// the control was found, because GetListControl sets it only then.
        /// </summary>
        public void UpArrowPressed(int? fromPosition, bool clearMessage)
        {
            object selectedItem;
            int selectedIndex;
            IEnumerable items;
            Selector keyDownElement = GetListControl(out items, out selectedItem, out selectedIndex);

            if (keyDownElement == null || keyDownElement.SelectedItem == null)
                return;

            if (items != null)
            {
                if (items is ICollection)
                {
                    int newIndex = -1;

                    if (items != null)
                    {
                        // Index 3 gives 2. At index 0, a key press passes a null fromPosition,
                        // which never equals an int, so the selection stays at 0. A negative index
                        // that matches no branch leaves -1, which clears the selection.
                        if (selectedIndex > 0)
                            newIndex = selectedIndex - 1;
                        else if (selectedIndex == fromPosition)
                            newIndex = fromPosition.Value + 1;
                        else if (selectedIndex == 0)
                            newIndex = 0;
                    }

                    // Keeps stepping up while the newly selected item has a HasNoTurnout value of
                    // false; it stops at index 0 or when the property is missing, null or true.
                    if (IgnoreTurnout)
                    {
                        keyDownElement.SelectedIndex = newIndex;
                        // Looked up by name on the item's runtime type, ignoring case; a type
                        // without the property yields null and ends the stepping.
                        var hasNoTurnoutProperty = ConventionManager.GetPropertyCaseInsensitive(keyDownElement.SelectedItem.GetType(), "HasNoTurnout");
                        if (newIndex > 0 && !(hasNoTurnoutProperty?.GetValue(keyDownElement.SelectedItem, null) == null || (hasNoTurnoutProperty != null && (bool)hasNoTurnoutProperty.GetValue(keyDownElement.SelectedItem, null))))
                        {
                            // The next call reads the index just set and steps to newIndex - 1.
                            // The newIndex > 0 guard ends the recursion at the first item.
                            UpArrowPressed(newIndex, clearMessage);
                        }
                    }
                    else
                    {
                        keyDownElement.SelectedIndex = newIndex;
                    }

                    if (EditableGrid && keyDownElement is DataGrid)
                    {
                        ((DataGrid)keyDownElement).Focus();
                        // Pairs the new row item with Columns[0], so the grid needs at least one
                        // column; BeginEdit then opens that cell.
                        DataGridCellInfo dataGridCellInfo = new DataGridCellInfo(((DataGrid)keyDownElement).SelectedItem, ((DataGrid)keyDownElement).Columns[0]);
                        ((DataGrid)keyDownElement).CurrentCell = dataGridCellInfo;
                        ((DataGrid)keyDownElement).BeginEdit();
                    }
                }
                else
                {
                    // Plain enumerables have no index, so the walk compares each item by reference
                    // with the selection and keeps the item before it. With A, B, C: if B is
                    // selected, A is chosen. If A is selected, the flag is set, the loop runs to
                    // the end, and C is chosen, wrapping around.
                    int itemCount = 0;
                    bool foundCurrentItem = false;
                    object previousItem = null;

                    foreach (var listItem in items)
                    {
                        if (listItem == keyDownElement.SelectedItem)
                        {
                            if (itemCount == 0)
                                foundCurrentItem = true;
                            else
                            {
                                keyDownElement.SelectedItem = previousItem;
                                break;
                            }
                        }

                        itemCount++;
                        previousItem = listItem;
                    }

                    if (foundCurrentItem)
                    {
                        keyDownElement.SelectedItem = previousItem;
                    }
                }
            }
        }

        /// <summary>
        /// Selects the item after the current one. Unlike Up, it runs with no selection: index -1
        /// selects the first item if there is one. Recursive calls pass newIndex + 1 as
        /// fromPosition.
        /// </summary>
        public void DownArrowPressed(int? fromPosition, bool clearMessage)
        {
            object selectedItem;
            int selectedIndex;
            IEnumerable items;
            Selector keyDownElement = GetListControl(out items, out selectedItem, out selectedIndex);

            if (items != null)
            {
                if (items is ICollection)
                {
                    int newIndex = -1;

                    // With five items, index 2 gives 3 and index 4 stays at 4; an empty list gives
                    // -1.
                    if (selectedIndex == -1)
                        newIndex = items.OfType<object>().Any() ? 0 : -1;
                    else if (selectedIndex == fromPosition)
                        newIndex = items.OfType<object>().Count() > 1 ? ((ICollection)items).Count - 2 : -1;
                    else if (selectedIndex >= 0 && selectedIndex < items.OfType<object>().Count() - 1)
                        newIndex = selectedIndex + 1;
                    else if (selectedIndex >= 0 && selectedIndex == items.OfType<object>().Count() - 1)
                        newIndex = items.OfType<object>().Any() ? items.OfType<object>().Count() - 1 : -1;

                    // Keeps stepping down while the new item has a HasNoTurnout value of false,
                    // up to the last item; the next call gets newIndex + 1 as fromPosition.
                    if (IgnoreTurnout && newIndex >= 0)
                    {
                        // newIndex >= 0 is required because SelectedItem is read right after this;
                        // an empty list takes the else branch and just clears the selection.
                        keyDownElement.SelectedIndex = newIndex;
                        var hasNoTurnoutProperty = ConventionManager.GetPropertyCaseInsensitive(keyDownElement.SelectedItem.GetType(), "HasNoTurnout");
                        if (newIndex < items.OfType<object>().Count() - 1 && !(hasNoTurnoutProperty?.GetValue(keyDownElement.SelectedItem, null) == null || (hasNoTurnoutProperty != null && (bool)hasNoTurnoutProperty.GetValue(keyDownElement.SelectedItem, null))))
                        {
                            DownArrowPressed(newIndex + 1, clearMessage);
                        }
                    }
                    else
                    {
                        keyDownElement.SelectedIndex = newIndex;
                    }

                    if (EditableGrid && keyDownElement is DataGrid)
                    {
                        ((DataGrid)keyDownElement).Focus();
                        DataGridCellInfo dataGridCellInfo = new DataGridCellInfo(((DataGrid)keyDownElement).SelectedItem, ((DataGrid)keyDownElement).Columns[0]);
                        ((DataGrid)keyDownElement).CurrentCell = dataGridCellInfo;
                        ((DataGrid)keyDownElement).BeginEdit();
                    }
                }
                else
                {
                    // The walk keeps the first item in previousItem and selects the item after the
                    // match. If the match is last, the flag outlives the loop and the first item
                    // is chosen: with A, B, C, A gives B and C wraps to A. A selection not found
                    // among the items changes nothing.
                    int itemCount = 0;
                    bool foundCurrentItem = false;
                    object previousItem = null;
                    foreach (var listItem in items)
                    {
                        if (itemCount == 0)
                            previousItem = listItem;

                        if (foundCurrentItem)
                        {
                            keyDownElement.SelectedItem = listItem;
                            foundCurrentItem = false;
                            break;
                        }

                        if (listItem == keyDownElement.SelectedItem)
                            foundCurrentItem = true;

                        itemCount++;
                    }

                    if (foundCurrentItem)
                    {
                        keyDownElement.SelectedItem = previousItem;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the control named by DefaultAction under ParentScreen and both returns it and
        /// hands it out through button. The result is null when ParentScreen is null, the name is
        /// blank, or nothing is found.
        /// </summary>
        private object GetDefaultAction(out object button)
        {
            button = null;

            if (ParentScreen != null && !string.IsNullOrWhiteSpace(DefaultAction))
            {
                FrameworkElement defaultButton = Helpers.FocusManager.FindChild(ParentScreen, DefaultAction);
                button = defaultButton;
            }

            return button;
        }

        /// <summary>
        /// The outputs start at null and -1 and are filled only when the named child is a Selector,
        /// so a null items value tells callers nothing can move. Items comes from ItemsSource, so a
        /// list filled only through Items also yields null.
        /// </summary>
        private Selector GetListControl(out IEnumerable o, out object selectedItem, out int selectedIndex)
        {
            Selector element = null;
            o = null;
            selectedItem = null;
            selectedIndex = -1;

            if (ParentScreen != null && !string.IsNullOrWhiteSpace(ListControlNameReactingToUpDownArrow))
            {
                FrameworkElement foundControl = Helpers.FocusManager.FindChild(ParentScreen, ListControlNameReactingToUpDownArrow);
                element = foundControl as Selector;
                if (foundControl != null && element != null)
                {
                    selectedItem = element.SelectedItem;
                    selectedIndex = element.SelectedIndex;
                    o = element.ItemsSource;
                }
            }

            return element;
        }
    }
}
