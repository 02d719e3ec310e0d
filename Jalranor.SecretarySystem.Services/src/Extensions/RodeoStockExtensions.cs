/*
 * Extension helpers read display values from a RodeoStock, putting its name and delivery type onto
 * its Stock and trimming brand and contractor initials.
 */
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Extensions
{
    public static class RodeoStockExtensions
    {
        public static Stock GetStock (this RodeoStock input) 
        {
            // Assigns the RodeoStock's Name and DeliveryType onto its Stock before returning that
            // Stock.
            var stock = input.Stock;
            stock.Name = input.Name;
            stock.DeliveryType = input.DeliveryType;
            return stock;
        }

        public static string GetName(this RodeoStock input)
        {
            return input?.Name.SafeTrim();
        }

        public static string GetBrand(this RodeoStock input)
        {
            return input?.Stock?.Brand.SafeTrim();
        }

        public static string GetContractorInitials(this RodeoStock input, EventType type)
        {
            // Return empty because view of Rodeo only show breed but not show contractor initial 
            if (type == EventType.Rodeo) return "";
            // A null input or Stock yields null, since ?. skips the rest of the chain.
            return input?.Stock?.Contractor.Initials.SafeTrim();
        }

    }
}
