/*
 * Formats stock as its trimmed brand and name, accepting either a StockModel or a Stock entity.
 * Anything else, including null, yields an empty string, and ConvertBack wraps edited text in a
 * placeholder Stock.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.Converters
{
    public class StockBrandNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // StockModel is tried first, and the Stock entity is the fallback when the cast fails.
            var itemModel = value as StockModel;

            if (itemModel == null)
            {
                var item = value as Stock;
                if (item == null) return "";
                // The two-space gap appears only when both brand and name have non-whitespace
                // text. Brand " AB " with name "Bull" gives "AB  Bull", and a lone name shows with
                // no padding.
                return $"{(item.Brand ?? "").Trim()}{((!string.IsNullOrWhiteSpace(item.Brand) && !string.IsNullOrWhiteSpace(item.Name)) ? "  " : "")}{(item.Name ?? "").Trim()}";
            }

            return $"{(itemModel.Brand ?? "").Trim()}{((!string.IsNullOrWhiteSpace(itemModel.Brand) && !string.IsNullOrWhiteSpace(itemModel.Name)) ? "  " : "")}{(itemModel.Name ?? "").Trim()}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The whole entered text becomes Brand and Name stays empty, so text that showed brand
            // and name goes back entirely into Brand.
            return new Stock
            {
                Brand = value as string,
                Contractor = new Contractor { Name = string.Empty, City = string.Empty, Initials = string.Empty },
                Name = string.Empty,
                ContractorId = 0
            };
        }
    }
}
