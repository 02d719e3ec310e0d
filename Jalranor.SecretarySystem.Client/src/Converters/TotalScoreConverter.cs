/*
 * Computes a ride's score or time for display: values[0] is the RideResult, values[1] the decimal
 * count and values[2] the penalty type list. Only competed rides get a figure. The converter
 * parameter picks which ride and stock parts are summed, or selects elapsed time, before enabled
 * penalties are added and the result is formatted. Rides that were not competed, null inputs and
 * any exception thrown inside the try all produce an empty string.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class TotalScoreConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            decimal totalScore = .0m;
            try
            {
                if (values == null || values.Length < 2 || values[0] == null || values[1] == null || values[2] == null)
                {
                    return string.Empty;
                }

                var item = values[0] as RideResult;
                // values[1] must box an int; any other type throws, and the catch turns that into
                // an empty result.
                int decimals = (int)values[1];
                // If values[2] is not a List<PenaltyTypeModel>, penaltyTypes is null and every
                // penalty amount becomes 0.
                var penaltyTypes = values[2] as List<PenaltyTypeModel>;

                if (item != null && item.RideCodeId == RideCodeIds.Competed)
                {
                    // For each penalty kind, the first enabled entry's amount is used, and a
                    // missing or disabled kind contributes 0.
                    var barrierPenaltyAmount = penaltyTypes != null && penaltyTypes.Any()
                        ? penaltyTypes.FirstOrDefault(x => x.PenaltyType == EventPenaltyTypeIds.Barrier && x.IsEnabled)?.PenaltyAmount ?? .0m
                        : .0m;
                    var fieldPenaltyAmount = penaltyTypes != null && penaltyTypes.Any()
                        ? penaltyTypes.FirstOrDefault(x => x.PenaltyType == EventPenaltyTypeIds.Field && x.IsEnabled)?.PenaltyAmount ?? .0m
                        : .0m;
                    var barrelPenaltyAmount = penaltyTypes != null && penaltyTypes.Any()
                        ? penaltyTypes.FirstOrDefault(x => x.PenaltyType == EventPenaltyTypeIds.Barrel && x.IsEnabled)?.PenaltyAmount ?? .0m
                        : .0m;
                    var jerkDownPenaltyAmount = penaltyTypes != null && penaltyTypes.Any()
                        ? penaltyTypes.FirstOrDefault(x => x.PenaltyType == EventPenaltyTypeIds.JerkDown && x.IsEnabled)?.PenaltyAmount ?? .0m
                        : .0m;

                    // LeftScore, RightScore, TotalScore and TotalTime match case-insensitively,
                    // and any other string sums all four parts. A null or non-string parameter
                    // leaves the base at 0, so only penalties are counted.
                    if (parameter != null && parameter is string)
                    {
                        if (parameter.ToString().Equals("LeftScore", StringComparison.InvariantCultureIgnoreCase))
                        {
                            totalScore = (item.LeftRide + item.LeftStock);
                        }
                        else if (parameter.ToString().Equals("RightScore", StringComparison.InvariantCultureIgnoreCase))
                        {
                            totalScore = (item.RightRide + item.RightStock);
                        }
                        else if (parameter.ToString().Equals("TotalScore", StringComparison.InvariantCultureIgnoreCase))
                        {
                            totalScore = item.LeftRide + item.LeftStock + item.RightRide + item.RightStock;
                        }
                        else if (parameter.ToString().Equals("TotalTime", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // A null elapsed time counts as 0. Penalties are still added below, so
                            // times include them too.
                            totalScore = item.RideElapseTime ?? 0;
                        }
                        else
                        {
                            totalScore = (item.LeftRide + item.LeftStock + item.RightRide + item.RightStock);
                        }
                    }

                    // Barrier, field and jerk-down amounts are added once when their flag is true,
                    // and the barrel amount is multiplied by the count. Base 80 with barrier 5 set
                    // and barrel 5 times a count of 2 gives 80 + 5 + 10 = 95.
                    totalScore = totalScore + (barrierPenaltyAmount * (item.BarrierPenalty ?? false ? 1 : 0))
                                 + (fieldPenaltyAmount * (item.FieldPenalty ?? false ? 1 : 0))
                                 + (barrelPenaltyAmount * (item.BarrelPenaltyCount ?? 0))
                                 + (jerkDownPenaltyAmount * (item.JerkDownPenalty ?? false ? 1 : 0));

                    // Zero or negative decimals cast to int, which truncates toward zero, so 95.7
                    // shows as "95".
                    if (decimals <= 0)
                    {
                        return ((int)totalScore).ToString();
                    }

                    // The format gets as many zeros after the point as decimals asks for, so 2
                    // gives "0.00" and 95 shows as "95.00".
                    return totalScore.ToString("0." + "".PadRight(decimals, '0'));
                }
            }
            catch (Exception ex)
            {
                var msg = ex.Message;
            }

            // Reached for rides that were not competed, for values[0] that is not a RideResult,
            // and after any caught exception.
            return "";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
