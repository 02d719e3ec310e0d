/*
 * Sends the stock contractors registered to one rodeo under UploadAction.RodeoStockContractor.
 * GetData filters directly on RodeoId with no Include, so only the contractor rows themselves are
 * loaded. Validate adds a single error when the rodeo has no contractors. GetSourceItemsAsync
 * loads the rows, runs SetZeroZensavanIdsToNegativePrimaryKey over them without a key name, and
 * returns the list.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using System.Data.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using System.Linq;
using Jalranor.SecretarySystem.Data.Local.Entity;


namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{

    public class RodeoStockContractorUploader : UploaderBase
    {
        public RodeoStockContractorUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.RodeoStockContractor)
        {
        }

        public override List<System.Type> GetDependencies()
        {
            return new List<System.Type>();
        }


        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();
            // Validate and GetSourceItemsAsync each run GetData's query separately, so this check
            // says nothing about rows changed between the two calls.
            if (!await GetData(rodeoId).AnyAsync())
            {
                result.AddError("Rodeo is missing RodeoStockContractor records.");
            }
            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var rodeoStockContractors = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(rodeoStockContractors);
            return rodeoStockContractors;
        }

        private IQueryable<RodeoStockContractor> GetData(int rodeoId)
        {
            return UnitOfWork.RodeoStockContractors.AsNoTracking()
                             .Where(a => a.RodeoId == rodeoId);
        }
    }
}
