/*
 * Formats a Stock as its trimmed brand and contractor initials joined by a slash. ConvertBack
 * builds a placeholder Stock from an edited brand string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class StockBrandConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var item = value as Stock;

            if (item == null) return "";

            // Trimming slashes drops the separator when one side is empty. Brand "AB" with no
            // contractor gives "AB", and no brand with initials "CD" gives "CD".
            return $"{(item.Brand ?? "").Trim() }/{((item.Contractor != null) ? (item.Contractor.Initials ?? "").Trim() : "")}"
                .TrimStart('/').TrimEnd('/');
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the brand comes back. The contractor is a blank Contractor with ContractorId 0,
            // and a non-string value gives a null Brand.
            return new Stock
            {
                Brand = value as string,
                Contractor = new Contractor {Name = string.Empty, City = string.Empty, Initials = string.Empty},
                Name = string.Empty,
                ContractorId = 0
            };
        }
    }
}
