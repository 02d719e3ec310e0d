/*
 * Renders a standing's average as "average/count", with the average formatted to the bound number
 * of decimal places. The result is empty when the standing, the precision, the average or a
 * positive count is missing.
 */
using System;
using System.Windows.Data;//<--Requires reference to  PresentationFramework (System.Windows.Data)
using System.Globalization;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class StandingAverageScoreConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values == null || values.Length < 2 || values[0] == null || values[1] == null)
                {
                    return string.Empty;
                }

                var valueAsStandingModel = values[0] as StandingModel;

                // The precision must be a boxed int; any other type throws, and the result is
                // empty.
                var decimalPrecision = (int)values[1];

                if (valueAsStandingModel != null)
                {
                    // A null or zero count leaves the cell empty even when an average exists.
                    if (valueAsStandingModel.AverageTotal != null && valueAsStandingModel.NumberAverageScores > 0)
                    {
                        // Precision 2 gives "0.00", so an average of 71.5 with 3 scores shows as
                        // "71.50/3". Precision 0 or below gives "0", so 71.25 shows as "71".
                        var decPrecise = decimalPrecision <= 0 ? "0" : "0." + "".PadRight(decimalPrecision, '0');

                        return string.Format("{0}/{1}", valueAsStandingModel.AverageTotal.Value.ToString(decPrecise),
                            valueAsStandingModel.NumberAverageScores.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                var exceptionMessage = ex.Message;
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
