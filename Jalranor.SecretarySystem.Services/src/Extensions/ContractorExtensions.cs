/*
 * Converts contractor data between ContractorModel and the Contractor and RodeoStockContractor
 * entities. Each method is one call to the generic Copy utility with its flag set to true, so all
 * field mapping happens in that utility.
 */
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Extensions
{
    public static class ContractorExtensions
    {
        public static Contractor GetEntity(this ContractorModel model)
        {
            return model.Copy<ContractorModel, Contractor>(true);
        }

        public static ContractorModel GetModel(this RodeoStockContractor input)
        {
            return input.Copy<RodeoStockContractor, ContractorModel>(true);
        }

        public static ContractorModel GetModel(this Contractor input)
        {
            return input.Copy<Contractor, ContractorModel>(true);
        }
    }
}
