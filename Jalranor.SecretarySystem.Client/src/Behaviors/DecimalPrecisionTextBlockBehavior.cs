/*
 * Rewrites a TextBlock's Text as a number with a fixed count of decimal places. A change to either
 * the Text property or DecimalPrecision runs SetFormattedText. It parses the trimmed text as a
 * decimal, using zero when parsing fails, and writes the result back either as a whole number or
 * with exactly DecimalPrecision places. The Text listener is added through a
 * DependencyPropertyDescriptor on attach and removed on detach.
 */
using Jalranor.Common.Util;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Jalranor.SecretarySystem.Client.Behaviors
{
    public class DecimalPrecisionTextBlockBehavior : Behavior<TextBlock>
    {
        /// <summary>
        /// The default of -1 falls into the precision &lt;= 0 branch of SetFormattedText, so an
        /// unset precision shows whole numbers.
        /// </summary>
        public static readonly DependencyProperty DecimalPrecisionProperty =
            DependencyProperty.Register("DecimalPrecision", typeof(int),
                typeof(DecimalPrecisionTextBlockBehavior), new PropertyMetadata(-1, DecimalPrecisionChanged));

        private static void DecimalPrecisionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as DecimalPrecisionTextBlockBehavior;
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
            // Setting Text inside SetFormattedText comes back through this listener, and
            // reformatting the already formatted string gives the same text.
            TextChangedDependencyPropertyWrapper.AddValueChanged(AssociatedObject, TextChanged);
        }

        protected void TextChanged(object sender, EventArgs e)
        {
            SetFormattedText();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            TextChangedDependencyPropertyWrapper.RemoveValueChanged(AssociatedObject, TextChanged);
        }

        /// <summary>
        /// Describes TextBlock.Text so that value-change handlers can be attached per element
        /// without a TextChanged event on TextBlock.
        /// </summary>
        private DependencyPropertyDescriptor TextChangedDependencyPropertyWrapper =
 DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));

        public void SetFormattedText()
        {
            if (this.AssociatedObject != null)
            {
                decimal decimalValue = default(decimal);
                // Parsing uses the current culture; empty or non-numeric text becomes 0 and is
                // shown formatted, for example "0.00" at precision 2.
                if (!decimal.TryParse(StringUtil.SafeTrim(AssociatedObject.Text), out decimalValue))
                {
                    decimalValue = default(decimal);
                }

                if (DecimalPrecision <= 0)
                {
                    // Truncates toward zero, so 3.7 shows "3" and -2.9 shows "-2".
                    AssociatedObject.Text = decimal.Truncate(decimalValue).ToString("0");
                }
                else
                    AssociatedObject.Text = decimalValue.ToString("0." + "".PadRight(DecimalPrecision, '0'));
            }
        }

    }
}
