/*
 * Turns a RodeoStockContractor entity into a Contractor entity through the generic Copy utility,
 * with its flag set to true.
 */
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Extensions
{
    public static class RodeoStockContractorExtensions
    {
        public static Contractor GetContractor(this RodeoStockContractor input)
        {
            return input.Copy<RodeoStockContractor, Contractor>(true);
        }
    }
}
