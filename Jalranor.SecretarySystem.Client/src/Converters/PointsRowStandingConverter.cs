/*
 * Finds the standing that belongs to a points line item by comparing who competed. Each side is
 * reduced to a set of (event id, member id) pairs from its contestant events, and the first
 * standing with an equal set is returned. FindStanding is public and static, so it can also be
 * called directly. ConvertBack returns UnsetValue so no source value is written back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class PointsRowStandingConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length < 2)
            {
                return null;
            }

            var row = values[0] as PointsLineItemModel;
            var standings = values[1] as IEnumerable<StandingModel>;

            return FindStanding(row, standings);
        }

        public static StandingModel FindStanding(PointsLineItemModel row, IEnumerable<StandingModel> standings)
        {
            if (row == null || standings == null)
            {
                return null;
            }

            var rowKey = GetContestantKey(row.ContestantEvents);
            // Empty sets compare equal, so a row without contestant events would otherwise match a
            // standing that also has none; returning null here avoids that.
            if (rowKey.Count == 0)
            {
                return null;
            }

            return standings.FirstOrDefault(standing =>
            {
                if (standing == null)
                {
                    return false;
                }

                var standingKey = GetContestantKey(standing.ContestantEvents);
                // SetEquals ignores order and duplicates, so row pairs (E1,5),(E2,5) match
                // standing pairs (E2,5),(E1,5).
                return rowKey.SetEquals(standingKey);
            });
        }

        /// <summary>
        /// A null collection gives an empty set and null entries are skipped. Tuples compare by
        /// their contents, so equal pairs from different objects count as the same key.
        /// </summary>
        private static HashSet<Tuple<Common.Enum.EventIds?, int>> GetContestantKey(IEnumerable<ContestantEvent> contestantEvents)
        {
            return new HashSet<Tuple<Common.Enum.EventIds?, int>>(
                (contestantEvents ?? Enumerable.Empty<ContestantEvent>())
                .Where(x => x != null)
                .Select(x => Tuple.Create(x.EventId, x.MemberId))
            );
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[] { DependencyProperty.UnsetValue };
        }
    }
}
