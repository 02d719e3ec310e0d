using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Views
{
    /// <summary>
    /// Interaction logic for DrawMaintenanceView.xaml
    /// </summary>
    public partial class DrawMaintenanceView : UserControl
    {
        public DrawMaintenanceView()
        {
            InitializeComponent();
            // The view binds to itself, so XAML bindings resolve against this control's members.
            DataContext = this;
            // The sort is attached on Loaded rather than here, once the view's resources are
            // available.
            this.Loaded += DrawMaintenanceView_Loaded;
        }

        private void DrawMaintenanceView_Loaded(object sender, RoutedEventArgs e)
        {
            // Casting to ListCollectionView is required because only that view type exposes
            // CustomSort.
            var collectionView = (ListCollectionView)((CollectionViewSource)Resources["RerideDrawMtn"]).View;
            collectionView.CustomSort = new AutomaticStockBrandComparer();
        }

        /// <summary>
        /// Orders draw items by brand, splitting each brand into letter and number runs so "A3"
        /// sorts before "A12".
        /// </summary>
        public class AutomaticStockBrandComparer : IComparer
        {
            /// <summary>
            /// Up to four runs: optional letters, digits, optional letters, optional digits, each
            /// optionally preceded by one space.
            /// </summary>
            private const string Pattern = @"^([A-Za-z]+)?(\s?\d+)(\s?[A-Za-z]+)?(\s?\d+)?$";
            private static readonly Regex BrandRegex = new Regex(Pattern);
            private static readonly StringComparer Comparer = StringComparer.CurrentCultureIgnoreCase;

            #region IComparer implementation

            public int Compare(object x, object y)
            {
                // Both arguments must be DrawMaintenanceItemModel; anything else throws on the
                // cast.
                var itemX = (DrawMaintenanceItemModel)x;
                var itemY = (DrawMaintenanceItemModel)y;

                var usageX = itemX.UsageCount;
                var usageY = itemY.UsageCount;

                // If the usage counts are the same, move onto the alpha numeric sorting. The
                // usage counts are the same if we're sorting a set of un-used stock, so we will
                // use the alpha numeric sorting in that case. If we only sort by the usage, then the
                // stock brands will remain in the database order. If the usage counts do not match, we
                // have to sort on usage count first, then just sort by the names (to account for things
                // like fair draw set and such.

                if (usageX != usageY && itemX.StockName == "" && itemY.StockName == "")
                {
                    if (usageX > usageY)
                        return 1;

                    return -1;
                }

                // The usage is the same, and now we need to sort stock brands.
                var segmentsX = GetSegments(itemX.StockBrand).ToList();
                var segmentsY = GetSegments(itemY.StockBrand).ToList();

                // The segment counts are always equal past the next check, so this is each list's
                // count.
                var segmentCount = Math.Max(segmentsX.Count, segmentsY.Count);

                // If we have a different number of segments, the one with more segments
                // is sorted after the one with fewer.
                if (segmentsX.Count != segmentsY.Count)
                {
                    // A brand with fewer segments sorts first, so "12" comes before "A12".
                    if (segmentsX.Count > segmentsY.Count)
                        return 1;

                    return -1;
                }

                for (var i = 0; i < segmentCount; i++)
                {
                    var segmentX = GetSegmentAtIndex(i, segmentsX);
                    var segmentY = GetSegmentAtIndex(i, segmentsY);

                    // Check if there is a segment at the current index for each.
                    // If both segments are numeric, we should compare the numeric values
                    // instead of comparing the textual version.

                    var existsXState = segmentX.text != string.Empty;
                    var existsYState = segmentY.text != string.Empty;

                    // When only one side has a segment at this index, the index is skipped rather
                    // than deciding the order.
                    if (existsXState == existsYState)
                    {
                        // If they're both numbers, compare the parsed numbers

                        if (segmentX.number != null && segmentY.number != null)
                        {
                            // Numbers compare by value, so "7" sorts before "12" even though "12"
                            // is less as text.
                            var compareNumberResult = Comparer.Compare(segmentX.number, segmentY.number);

                            if (compareNumberResult != 0)
                                return compareNumberResult;
                        }
                        // If they're not both numeric, compare it as text
                        else
                        {
                            // Letters and unparsed runs compare as text, ignoring case in the
                            // current culture.
                            var comparedResult = Comparer.Compare(segmentX.text, segmentY.text);

                            if (comparedResult != 0)
                                return comparedResult;
                        }
                    }
                    // If only one of the segments exists, skip this index
                }

                // If they're the same length, and the segments are the same, then compare the entire string.
                // This is for cases where the segments are literally identical, like 6-1363 and 6-1363.
                return Comparer.Compare(itemX.StockBrand, itemY.StockBrand);
            }

            #endregion

            /// <summary>
            /// Past the end of the list, returns an empty-text, no-number segment.
            /// </summary>
            private static (string text, int? number) GetSegmentAtIndex(int i, IReadOnlyList<(string text, int? number)> segments)
            {
                return i < segments.Count ? segments[i] : (string.Empty, null);
            }

            /// <summary>
            /// Splits a brand into runs, each carrying its text and, if it parses as an int, its
            /// number.
            /// </summary>
            private static IEnumerable<(string text, int? number)> GetSegments(string value)
            {
                // A null brand is treated as empty, which gives one empty text segment.
                value = value ?? string.Empty;
                var matches = BrandRegex.Match(value);

                if (!matches.Success)
                {
                    // A brand the pattern rejects stays one whole segment, numeric only if the
                    // whole string parses.
                    yield return int.TryParse(value, out var parsedNumber)
                        ? (text: value, number: parsedNumber)
                        : (text: value, number: (int?)null);

                    yield break;
                }

                // Group 0 contains the full string, we only want 1 -> Groups.Count
                for (var i = 1; i < matches.Groups.Count; i++)
                {
                    var groupValue = matches.Groups[i].Value;

                    // Optional groups that did not match have empty values and add no segment.
                    if (string.IsNullOrEmpty(groupValue))
                        continue;

                    // Numeric runs keep their parsed text, so " 007" and "7" compare as the same
                    // segment.
                    yield return int.TryParse(groupValue, out var parsedNumber)
                        ? (text: parsedNumber.ToString(), number: parsedNumber)
                        : (text: groupValue, number: (int?)null);
                }
            }
        }
    }
}
