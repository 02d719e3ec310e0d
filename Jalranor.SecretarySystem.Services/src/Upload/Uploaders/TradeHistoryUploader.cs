/*
 * Uploads the TradeHistory rows recorded for one rodeo under UploadAction.TradeHistory. It
 * declares no dependencies, and Validate adds no errors, so a rodeo with no trade history uploads
 * an empty list rather than failing. GetSourceItemsAsync reads the rows untracked through GetData
 * and passes them through SetZeroZensavanIdsToNegativePrimaryKey keyed on TradeHistoryId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Upload.Uploaders
{
    public class TradeHistoryUploader : UploaderBase
    {
        public TradeHistoryUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.TradeHistory)
        {
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            return new ValidationResult();
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            // An empty result is still passed to the helper and returned as an empty list.
            var tradeHistoryList = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(tradeHistoryList, nameof(TradeHistory.TradeHistoryId));
            return tradeHistoryList;
        }

        private IQueryable<TradeHistory> GetData(int rodeoId)
        {
            return UnitOfWork.TradeHistories.AsNoTracking().Where(a => a.RodeoId == rodeoId);
        }
    }
}
