/*
 * Gathers the stock contractor event configuration rows of one rodeo for upload under
 * UploadAction.RodeoStockContractorEventConfiguration. The rodeo is found through each row's
 * RodeoStockContractor rather than through a column on the row itself. Validate reports one error
 * when the query yields nothing. GetSourceItemsAsync materializes the same query, passes the list
 * to SetZeroZensavanIdsToNegativePrimaryKey with no key name, and returns it.
 */
using System.Data.Entity;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using System.Linq;
using System.Collections;
using Jalranor.SecretarySystem.Data.Local.Entity;


namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{

    public class RodeoStockContractorEventConfigurationUploader : UploaderBase
    {
        public RodeoStockContractorEventConfigurationUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.RodeoStockContractorEventConfiguration)
        {
        }

        public override List<System.Type> GetDependencies()
        {
            return new List<System.Type>();
        }


        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();
            if (!await GetData(rodeoId).AnyAsync())
            {
                result.AddError("Rodeo is missing RodeoStockContractorEventConfiguration records.");
            }
            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var rodeoStockContractorEventConfigs = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(rodeoStockContractorEventConfigs);
            return rodeoStockContractorEventConfigs;
        }

        private IQueryable<RodeoStockContractorEventConfiguration> GetData(int rodeoId)
        {
            // The null check excludes rows whose RodeoStockContractor is null. Include returns
            // each matching contractor with its configuration in one query, and AsNoTracking keeps
            // the loaded objects out of change tracking.
            return UnitOfWork.RodeoStockContractorEventConfiguration.AsNoTracking()
                             .Include(x => x.RodeoStockContractor)
                             .Where(x => x.RodeoStockContractor != null && x.RodeoStockContractor.RodeoId == rodeoId);
        }
    }
}
