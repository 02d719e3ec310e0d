/*
 * Loads the stock records of one rodeo for upload under UploadAction.RodeoStock, and Validate
 * reports one error when none exist. GetSourceItemsAsync materializes the untracked query from
 * GetData and passes the list to SetZeroZensavanIdsToNegativePrimaryKey before returning it.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Models;
using System.Data.Entity;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using System.Linq;
using Jalranor.SecretarySystem.Data.Local.Entity;


namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{

    public class RodeoStockUploader : UploaderBase
    {
        public RodeoStockUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient)
            : base(unitOfWork, uploadApiClient, UploadAction.RodeoStock)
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
                result.AddError("Rodeo is missing RodeoStock records.");
            }
            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var rodeoStocks = await GetData(rodeoId).ToListAsync();
            // Unlike the rodeo and contractor uploaders, this call passes "ID" as a second
            // argument. Changing that string changes what the base helper receives for every row
            // in the list.
            SetZeroZensavanIdsToNegativePrimaryKey(rodeoStocks, "ID");
            return rodeoStocks;
        }

        private IQueryable<RodeoStock> GetData(int rodeoId)
        {
            // This filters on the stock row's own RodeoId, so no join or Include is needed.
            return UnitOfWork.RodeoStock.AsNoTracking()
                             .Where(a => a.RodeoId == rodeoId);
        }
    }
}
