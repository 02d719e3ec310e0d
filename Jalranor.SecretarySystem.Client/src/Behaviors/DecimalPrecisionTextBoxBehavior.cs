/*
 * Keeps a TextBox holding a decimal formatted to DecimalPrecision places, like the text block
 * behavior but without disturbing typing. Formatting runs on lost focus, on Enter or Ctrl, on a
 * precision change, and on text changes only while the box is unfocused. Focus handlers select all
 * text on entry, and two flags carry state from mouse down to mouse up so that a click that gives
 * focus still ends with everything selected. PreviewKeyDown works out what a delete key would
 * leave, turns an emptied box into formatted zero, makes the decimal key jump into the fractional
 * part, and blocks letters.
 */
using Jalranor.Common.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Jalranor.SecretarySystem.Client.Behaviors
{
    public class DecimalPrecisionTextBoxBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// True from GotFocus or GotKeyboardFocus until either lost-focus event; it tells mouse
        /// down whether this click is the one that brings focus.
        /// </summary>
        private bool HasFocusAlready;
        /// <summary>
        /// Set by a mouse down on an unfocused box and cleared by the next mouse up. The click
        /// places the caret after GotFocus has selected all, so mouse up selects everything again.
        /// </summary>
        private bool MouseUpShouldSelectAll;

        public static readonly DependencyProperty DecimalPrecisionProperty =
            DependencyProperty.Register("DecimalPrecision", typeof(int),
                typeof(DecimalPrecisionTextBoxBehavior), new PropertyMetadata(-1, DecimalPrecisionChanged));

        private static void DecimalPrecisionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as DecimalPrecisionTextBoxBehavior;
            behavior.SetFormattedText();
        }

        public int DecimalPrecision
        {
            get { return (int)GetValue(DecimalPrecisionProperty); }
            set
            {
                SetValue(DecimalPrecisionProperty, value);
                SetFormattedText();
            }
        }

        protected override void OnAttached()
        {
            // Both the routed and the keyboard focus events are hooked, so either path selects all
            // and either loss of focus formats.
            AssociatedObject.GotFocus += new RoutedEventHandler(AssociatedObject_GotFocus);
            AssociatedObject.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(AssociatedObject_GotKeyboardFocus);
            AssociatedObject.LostFocus += new RoutedEventHandler(AssociatedObject_LostFocus);
            AssociatedObject.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(AssociatedObject_LostKeyboardFocus);
            AssociatedObject.PreviewKeyDown += new KeyEventHandler(AssociatedObject_PreviewKeyDown);
            AssociatedObject.PreviewMouseDown += new MouseButtonEventHandler(AssociatedObject_PreviewMouseDown);
            AssociatedObject.PreviewMouseUp += new MouseButtonEventHandler(AssociatedObject_PreviewMouseUp);
            AssociatedObject.TextChanged += new TextChangedEventHandler(AssociatedObject_TextChanged);
        }

        private void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            // While the user is editing, partial input such as "1." stays as typed; changes from
            // outside, such as a binding update, are formatted at once.
            if (!AssociatedObject.IsKeyboardFocused && !AssociatedObject.IsFocused)
            {
                SetFormattedText();
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Removing a freshly created delegate still unsubscribes, because delegates compare
            // equal by target and method.
            AssociatedObject.GotFocus -= new RoutedEventHandler(AssociatedObject_GotFocus);
            AssociatedObject.GotKeyboardFocus -= new KeyboardFocusChangedEventHandler(AssociatedObject_GotKeyboardFocus);
            AssociatedObject.LostFocus -= new RoutedEventHandler(AssociatedObject_LostFocus);
            AssociatedObject.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(AssociatedObject_LostKeyboardFocus);
            AssociatedObject.PreviewKeyDown -= new KeyEventHandler(AssociatedObject_PreviewKeyDown);
            AssociatedObject.PreviewMouseDown -= new MouseButtonEventHandler(AssociatedObject_PreviewMouseDown);
            AssociatedObject.PreviewMouseUp -= new MouseButtonEventHandler(AssociatedObject_PreviewMouseUp);
            AssociatedObject.TextChanged -= new TextChangedEventHandler(AssociatedObject_TextChanged);
        }

        private void AssociatedObject_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (MouseUpShouldSelectAll)
            {
                AssociatedObject.SelectAll();
                MouseUpShouldSelectAll = false;
            }
        }

        private void AssociatedObject_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!HasFocusAlready)
            {
                MouseUpShouldSelectAll = true;
            }
        }

        private void AssociatedObject_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.SetFormattedText();
        }

        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Works out the text the delete key would leave, without changing the box, to spot the
            // case where it would become empty.
            if (e.Key == Key.Delete || e.Key == Key.Back || e.Key == Key.Clear)
            {
                var part1 = string.Empty;
                var part2 = string.Empty;
                // Starts non-empty so that a key that removes nothing, such as Back with the caret
                // at 0, never triggers the reset to zero below.
                var newValue = "testnotempty";

                if (AssociatedObject.SelectionLength > 0)
                {
                    // Text before the selection, empty when the selection starts at 0.
                    part1 = AssociatedObject.SelectionStart > 0 ? AssociatedObject.Text.Substring(0, AssociatedObject.SelectionStart) : string.Empty;
                    // Text after the selection, empty when the selection reaches the end. With
                    // "12.50" and "2.5" selected (start 1, length 3), part1 is "1", part2 is "0",
                    // and the result is "10".
                    part2 = (AssociatedObject.SelectionLength < AssociatedObject.Text.Length &&
                            (AssociatedObject.SelectionLength + AssociatedObject.SelectionStart) < AssociatedObject.Text.Length) ?
                            AssociatedObject.Text.Substring(AssociatedObject.SelectionStart + AssociatedObject.SelectionLength) : string.Empty;
                    newValue = part1 + part2;
                    newValue = newValue.Trim();
                }
                else if (e.Key == Key.Delete && AssociatedObject.CaretIndex < AssociatedObject.Text.Length)
                {
                    // Delete removes the character after the caret; Back below removes the one
                    // before it. With "5" and the caret at 1, Back leaves "", which triggers the
                    // reset.
                    newValue = AssociatedObject.Text.Remove(AssociatedObject.CaretIndex, 1);
                }
                else if (e.Key == Key.Back && AssociatedObject.CaretIndex > 0)
                {
                    newValue = AssociatedObject.Text.Remove(AssociatedObject.CaretIndex - 1, 1);
                }

                // The box is set to "0" and formatted (for example "0.00" at precision 2), and all
                // of it is selected. Marking the key handled stops the normal deletion from
                // running on the new text; any other result lets the key through.
                if (newValue == string.Empty)
                {
                    AssociatedObject.Text = "0";
                    SetFormattedText();
                    AssociatedObject.SelectAll();
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                // Enter or Ctrl held alone formats the text as it stands before the key takes
                // effect, and the key is then processed normally.
                if (e.Key == Key.Return || Keyboard.Modifiers == ModifierKeys.Control)
                {
                    SetFormattedText();
                    return;
                }
                else if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
                {
                    // At precision 0 or below, the decimal key is swallowed and the text is left
                    // unchanged.
                    if (this.DecimalPrecision >= 1)
                    {
                        if (AssociatedObject.CaretIndex > 0)
                        {
                            // If the text already has a point, everything from it onward becomes
                            // ".0", so "12.34" becomes "12.0". Otherwise the text up to the caret
                            // gets ".0", so "123" with the caret at 2 becomes "12.0".
                            var decimalIndex = AssociatedObject.Text.IndexOf('.');
                            if (decimalIndex != -1)
                            {
                                AssociatedObject.Text = AssociatedObject.Text.Substring(0, decimalIndex) + ".0";
                            }
                            else
                            {
                                AssociatedObject.Text = AssociatedObject.Text.Substring(0, AssociatedObject.CaretIndex) + ".0";
                            }
                        }
                        else
                        {
                            // With the caret at the start the whole value becomes "0.0".
                            AssociatedObject.Text = "0.0";
                        }

                        // Selects the trailing zero so the next digit typed replaces it.
                        AssociatedObject.SelectionStart = AssociatedObject.Text.Length - 1;
                        AssociatedObject.SelectionLength = 1;
                    }

                    // The key is always marked handled, so the typed point itself is never
                    // inserted.
                    e.Handled = true;
                    return;
                }
                else if (Keyboard.Modifiers != ModifierKeys.Control && Keyboard.Modifiers != ModifierKeys.Alt &&
                    e.Key >= Key.A && e.Key <= Key.Z)
                {
                    // Letters A–Z are blocked unless Alt alone is held; Ctrl combinations returned
                    // earlier. Digits and other keys pass through.
                    e.Handled = true;
                }
            }
        }

        private void AssociatedObject_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Formatting runs before the flag is cleared; setting Text here also raises
            // TextChanged, which reformats again only if focus has already moved.
            SetFormattedText();
            HasFocusAlready = false;
        }

        private void AssociatedObject_LostFocus(object sender, RoutedEventArgs e)
        {
            SetFormattedText();
            HasFocusAlready = false;
        }

        private void AssociatedObject_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting on entry lets typing replace the whole value; a mouse click that
            // caret-places afterwards is handled by the mouse-up flag.
            AssociatedObject.SelectAll();
            HasFocusAlready = true;
        }

        private void AssociatedObject_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            AssociatedObject.SelectAll();
            HasFocusAlready = true;
        }

        /// <summary>
        /// Same parse-and-format rules as the text block behavior: precision 3 builds "0.000", so
        /// "2.5" becomes "2.500", and at precision 0 "4.9" becomes "4".
        /// </summary>
        public void SetFormattedText()
        {
            try
            {
                if (this.AssociatedObject == null)
                    return;

                decimal decimalValue;
                if (!decimal.TryParse(StringUtil.SafeTrim(AssociatedObject.Text), out decimalValue))
                {
                    decimalValue = default(decimal);
                }

                if (DecimalPrecision <= 0)
                {
                    AssociatedObject.Text = decimal.Truncate(decimalValue).ToString("0");
                }
                else
                    AssociatedObject.Text = decimalValue.ToString("0." + "".PadRight(DecimalPrecision, '0'));
            }
            catch (Exception ex)
            {
                var error = ex.Message;
                throw ex;
            }
        }

    }
}
