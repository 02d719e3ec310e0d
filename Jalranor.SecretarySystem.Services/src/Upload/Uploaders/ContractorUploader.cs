/*
 * Uploads the stock contractors tied to a rodeo under UploadAction.Contractor. Unlike the other
 * uploaders, GetData does not filter contractor rows by rodeo directly: it first gathers
 * contractor ids from the rodeo's stock and from its RodeoStockContractors links, then selects
 * StockContractors rows with those ids. Validate and GetSourceItemsAsync both call GetData, so
 * both run the id-gathering queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Exception = System.Exception;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    public class ContractorUploader : UploaderBase
    {
        public ContractorUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.Contractor) { }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            ValidationResult result = new ValidationResult();

            // Check to see if there are any Contractor records
            var contractors = await GetData(rodeoId).AnyAsync();

            if (!contractors)
            {
                result.AddError("Rodeo is missing Contractor records.");
            }

            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            List<Contractor> items = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(items);
            return items;
        }

        /// <summary>
        /// The two id queries run immediately via ToList each time GetData is called; only the
        /// final StockContractors query is deferred. Example: stock contractors 3 and 5 plus linked
        /// contractors 5 and 7 give ids 3, 5, 7, with 5 skipped by the second query's !ids.Contains
        /// filter.
        /// </summary>
        private IQueryable<Contractor> GetData(int rodeoId)
        {
            // Get all the ids first
            List<int> ids = new List<int>();

            // Get the ids in the rodeo stock items
            var temp =
                UnitOfWork.RodeoStock.AsNoTracking()
                    .Include(x => x.Stock)
                    .Where(x => x.RodeoId == rodeoId && x.Stock != null && x.Stock.ContractorId != 0).Select(x => x.Stock.ContractorId ?? 0).Distinct().ToList();
            if (temp != null && temp.Any()) ids.AddRange(temp);

            // Get the ids in the rodeo stock contractors we didn't already get
            temp =
                UnitOfWork.RodeoStockContractors.AsNoTracking().Where(x => x.RodeoId == rodeoId && !ids.Contains(x.ContractorId)).Select(x => x.ContractorId)
                    .Distinct()
                    .ToList();
            if (temp != null && temp.Any()) ids.AddRange(temp);

            // Now get the data
            return UnitOfWork.StockContractors.AsNoTracking().Where(x => ids.Contains(x.ContractorId));
        }
    }
}
