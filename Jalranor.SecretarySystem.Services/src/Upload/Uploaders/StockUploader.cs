/*
 * Collects every Stock animal that one rodeo refers to anywhere and uploads it under
 * UploadAction.Stock. GetData gathers stock ids from five tables in turn (RodeoStock,
 * EventEntries, Rides, RerideEntries and RerideHistories), then returns an untracked query for
 * those Stock rows together with their Contractor. Validate runs that query twice, for existence
 * and for stock without a contractor, and can report both errors. GetSourceItemsAsync loads the
 * rows, applies the key helper, then sets each item's EventId and StockIdentifier in memory.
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
    public class StockUploader : UploaderBase
    {
        public StockUploader(ISecretarySystemUnitOfWork unitOfWork, IUploadApiClient uploadApiClient) : base(unitOfWork, uploadApiClient, UploadAction.Stock)
        {
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type>();
        }

        public override async Task<ValidationResult> Validate(int rodeoId, UploadType uploadType)
        {
            var result = new ValidationResult();
            var stockAssigned = GetData(rodeoId);
            var exists = await stockAssigned.AnyAsync();
            if (!exists)
            {
                result.AddError("All stock are missing from this rodeo.  Please enter stock.");
            }

            // This reuses the same query with a predicate. When no stock exists it is false, so
            // only the first error is added.
            var orphans = await stockAssigned.AnyAsync(x => x.ContractorId == null);
            if (orphans)
            {
                result.AddError("Stock is assigned to the rodeo that does not have a contractor. Please assign a contractor.");
            }

            return result;
        }

        protected override async Task<IEnumerable> GetSourceItemsAsync(int rodeoId, UploadType uploadType)
        {
            var stockList = await GetData(rodeoId).ToListAsync();
            SetZeroZensavanIdsToNegativePrimaryKey(stockList, nameof(Stock.StockId));

            EventIds eventId;

            foreach (var item in stockList)
            {
                // This runs after the key helper, so it matches on whatever StockId that helper
                // leaves. Stock found only through entries, rides or rerides has no RodeoStock row
                // and gets the default EventIds value. No ordering is given, so when several rows
                // match, which EventId is taken is not fixed here.
                eventId = UnitOfWork.RodeoStock.AsNoTracking()
                    .Where(s => s.StockId == item.StockId && s.RodeoId == rodeoId)
                    .Select(s => s.EventId)
                    .FirstOrDefault();

                item.EventId = eventId;
                
                if (item.AnimalTypeId == AnimalTypeIds.Horse ||
                    item.AnimalTypeId == AnimalTypeIds.Bull ||
                    item.AnimalTypeId == AnimalTypeIds.Unknown)
                {
                    // This is queried again for each horse, bull or unknown item. If the rodeo is
                    // missing, ZensavanRodeoId takes its type's default.
                    var zensavanRodeoId = UnitOfWork.Rodeos.AsNoTracking().Where(r => r.RodeoId == rodeoId).Select(r => r.ZensavanRodeoId).FirstOrDefault();

                    // For example, ZensavanRodeoId 812, event value 3, animal type value 2, brand
                    // X7 and contractor 45 give 812-3-2-X7-45. A null brand or contractor leaves
                    // that segment empty.
                    item.StockIdentifier = string.Format("{0}-{1}-{2}-{3}-{4}",
                        zensavanRodeoId,
                        (int) eventId,
                        (int) item.AnimalTypeId,
                        item.Brand,
                        item.ContractorId);
                }
                else
                {
                    item.StockIdentifier = "-";
                }
            }

            return stockList;
        }

        private IQueryable<Stock> GetData(int rodeoId)
        {
            var ids = new List<int>();
            var tmp = UnitOfWork.RodeoStock.AsNoTracking().Where(x => x.RodeoId == rodeoId).Select(x => x.StockId).Distinct().ToList();
            if ((tmp != null) && (tmp.Any()))
            {
                ids.AddRange(tmp);
            }

            // Each later source skips ids already collected, and Distinct removes repeats within a
            // source, so ids holds each stock id once. The StockId > 0 test also drops null and
            // zero ids.
            tmp = UnitOfWork.EventEntries.AsNoTracking().Where(x => x.RodeoId == rodeoId && x.StockId > 0 && !ids.Contains(x.StockId ?? 0)).Select(x => x.StockId ?? 0).Distinct().ToList();
            if ((tmp != null) && (tmp.Any()))
            {
                ids.AddRange(tmp);
            }

            tmp = UnitOfWork.Rides.AsNoTracking().Where(x => x.RodeoId == rodeoId && x.StockId > 0 && !ids.Contains(x.StockId ?? 0)).Select(x => x.StockId ?? 0).Distinct().ToList();
            if ((tmp != null) && (tmp.Any()))
            {
                ids.AddRange(tmp);
            }

            tmp = UnitOfWork.RerideEntries.AsNoTracking().Where(x => x.RodeoId == rodeoId && x.StockId > 0 && !ids.Contains(x.StockId)).Select(x => x.StockId).Distinct().ToList();
            if ((tmp != null) && (tmp.Any()))
            {
                ids.AddRange(tmp);
            }

            // Reride histories are matched to the rodeo through their EventEntry, and rows without
            // an EventEntry are skipped.
            tmp = UnitOfWork.RerideHistories.AsNoTracking().Include(x => x.EventEntry).Where(x => x.EventEntry != null && x.EventEntry.RodeoId == rodeoId && x.StockId > 0 && !ids.Contains(x.StockId)).Select(x => x.StockId).Distinct().ToList();
            if ((tmp != null) && (tmp.Any()))
            {
                ids.AddRange(tmp);
            }

            // Because ids is a local list, Contains is sent to the database as a list of values,
            // and an empty list yields no stock.
            return UnitOfWork.Stock.AsNoTracking().Where(s => ids.Contains(s.StockId)).Include(s => s.Contractor);
        }
    }
}
