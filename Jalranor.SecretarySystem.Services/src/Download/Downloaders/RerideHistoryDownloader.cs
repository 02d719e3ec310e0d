/*
 * Copies downloaded reride history into local RerideHistory rows, which belong to a rodeo only
 * through their EventEntry, so destination rows are queried with that navigation loaded. Process
 * runs the base step first. It then rejects items whose event entry belongs to a competition event
 * of certain kinds. Otherwise it resolves the event entry, the current stock and the original
 * stock to local keys, using lists loaded once into the public properties. Each failed lookup
 * marks the result unsuccessful, and any exception inside Process becomes a failed result instead
 * of propagating.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class RerideHistoryDownloader :
            DownloaderBase<RerideHistoryModel, Data.Local.Entity.RerideHistory>
    {
        protected override DownloadAction DownloadAction => DownloadAction.RerideHistory;

        protected override RestoreAction RestoreAction => RestoreAction.RerideHistory;

        public List<EventEntry> EventEntries { get; set; }
        public List<Stock> Stocks { get; set; }

        public RerideHistoryDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            DeleteRecords = true;
        }
        public override List<Type> GetDependencies()
        {
            var retval = new List<Type>();
            retval.Add(typeof(RodeoDownloader));
            retval.Add(typeof(MemberDownloader));
            retval.Add(typeof(EventEntryDownloader));
            retval.Add(typeof(StockDownloader));
            retval.Add(typeof(TurnoutCodeDownloader));
            return retval;
        }

        protected override int GetPrimaryKey(Data.Local.Entity.RerideHistory item)
        {
            return item.RerideHistoryId;
        }

        protected override Expression<Func<Data.Local.Entity.RerideHistory, bool>> GetDestinationCriteria()
        {
            // The rodeo filter goes through EventEntry, which is why GetDestinationItemsSet
            // includes that navigation.
            return c => c.EventEntry.RodeoId == DestinationRodeoId;
        }

        protected override IQueryable<Data.Local.Entity.RerideHistory> GetDestinationItemsSet()
        {
            return base.GetDestinationItemsSet().Include(x => x.EventEntry);
        }

        protected override Expression<Func<Data.Local.Entity.RerideHistory, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                // With DeleteRecords on from the constructor, deletion is limited to the row keys
                // that GetRestoreItemsToDeleteCriteria supplies.
                return c => ids.Contains(c.RerideHistoryId);
            }

            // This is reached only while DeleteRecords is false, so no rows are selected.
            return c => DeleteRecords;
        }

        protected override async Task<DownloaderResult> Process(RerideHistoryModel source, Data.Local.Entity.RerideHistory destination)
        {
            var retVal = await base.Process(source, destination);

            var rodeoId = DestinationRodeoId;

            try
            {
                // This lookup matches the remote entry id alone, without the rodeo filter that the
                // cached EventEntries list uses, and it runs as a separate synchronous query for
                // each item.
                var eventEntry = UnitOfWork.EventEntries.AsNoTracking()
                    .Where(x => x.ZensavanId == source.EventEntryId)
                    .FirstOrDefault();

                // With no matching entry, the event-kind check is skipped and the item goes on to
                // the normal lookups.
                if(eventEntry != null)
                {
                    //  We need to get the competition event associated with the item
                    var competitionEvend = UnitOfWork.CompetitionEvents.AsNoTracking()
                        .Where(x => x.CompetitionEventId == eventEntry.CompetitionEventId)
                        .FirstOrDefault();

                    //  If the competition event has filtered events, return as this is an invalild record
                    switch((EventIds)competitionEvend.EventId)
                    {
                        case EventIds.Derby:
                        case EventIds.DoublePerformanceStake:
                        case EventIds.PerformanceStake:
                        case EventIds.Stake:
                        case EventIds.ReridePoints:
                        case EventIds.ReridePointsAndCompetitionPoints:
                            // Rejected items return before any key is set and keep Success as
                            // base.Process returned it; only ReturnValue signals the rejection.
                            retVal.ReturnValue = (int)ReturnValues.UnknownDataSource;
                            return retVal;
                    }
                }

                // Reference data is loaded only after the event-kind check, so a rejected item
                // never triggers these queries.
                await EnsureReferenceDataLoadedAsync();

                var eventEntryItems = from x in EventEntries
                                      where x.ZensavanId == source.EventEntryId
                                      select x;

                var eventEntryItem = eventEntryItems.FirstOrDefault();

                if (eventEntryItem != null)
                {
                    destination.EventEntryId = eventEntryItem.EventEntryId;
                }
                else
                {
                    // Each later failure overwrites ErrorMessage, so if the entry and both stocks
                    // are all missing, only the original-stock message remains.
                    retVal.Success = false;
                    retVal.ErrorMessage = "RerideHistoryDownloader: Event Entry is null";
                }

                Stock stock;
                // The same rule applies to the original stock below: a zero or negative remote id
                // means the animal is matched by StockIdentifier.
                if (source.StockId <= 0)
                {
                    stock = (from s in Stocks
                             where s.StockIdentifier == source.StockIdentifier
                             select s).FirstOrDefault();
                }
                else
                {
                    stock = (from s in Stocks
                             where s.ZensavanId == source.StockId
                             select s).FirstOrDefault();
                }

                if (stock != null)
                {
                    destination.StockId = stock.StockId;
                }
                else
                {
                    retVal.Success = false;
                    retVal.ErrorMessage = "RerideHistoryDownloader: stock is null";
                }

                // The choice between identifier and remote id uses OriginalStockId, so the
                // original animal is matched independently of the current one.
                if (source.OriginalStockId <= 0)
                {
                    stock = (from s in Stocks
                             where s.StockIdentifier == source.OriginalStockIdentifier
                             select s).FirstOrDefault();
                }
                else
                {
                    stock = (from s in Stocks
                             where s.ZensavanId == source.OriginalStockId
                             select s).FirstOrDefault();
                }

                if (stock != null)
                {
                    destination.OriginalStockId = stock.StockId;
                }
                else
                {
                    retVal.Success = false;
                    retVal.ErrorMessage = "RerideHistoryDownloader: original stock is null";
                }
            }
            catch (Exception e)
            {
                // Any exception, including from the database lookups above, ends this item as a
                // failure carrying the exception message instead of stopping the download.
                retVal.Success = false;
                retVal.ErrorMessage = "RerideHistoryDownloader: " + e.Message;
            }

            return retVal;
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.RerideHistory;
        }


        async Task EnsureReferenceDataLoadedAsync()
        {
            // The list is kept across items and reloaded only while null or empty; entries are
            // limited to the destination rodeo and to remote ids found in the source items.
            if (EventEntries == null || !EventEntries.Any())
            {
                var rhIds = SourceItems.Where(e => e.EventEntryId != 0).Select(e => e.EventEntryId);
                var count = UnitOfWork.EventEntries.Where(m => m.RodeoId == DestinationRodeoId).Count();
                var eventEntries = await UnitOfWork.EventEntries.AsNoTracking()
                    .Where(m => m.RodeoId == DestinationRodeoId && rhIds.Contains(m.ZensavanId))
                    .ToListAsync();
                EventEntries = eventEntries;
            }

            var ids = new List<int>();
            if (Stocks == null || !Stocks.Any())
            {

                // One id list serves both lookups: current and original remote stock ids are
                // merged, with zero excluded and negative ids kept.
                ids = SourceItems.Where(e => e.StockId != 0).Select(e => e.StockId).ToList();

                var oriStockIds = SourceItems.Where(x => x.OriginalStockId != 0)
                    .Select(x => x.OriginalStockId).ToList();

                // Only add OriginalStockId when it is not null
                if (oriStockIds != null && oriStockIds.Any())
                {
                    ids.AddRange(oriStockIds);
                }
                // Identifiers come from both pairs, each only where its remote id is zero or
                // negative, and empty values are dropped. For example, StockId 0 with identifier
                // "B7" and OriginalStockId 12 gives ids [12] and identifiers ["B7"].
                var identifiers = SourceItems.Where(e => e.StockId <= 0).Select(e => e.StockIdentifier)
                    .Concat(SourceItems.Where(e => e.OriginalStockId <= 0).Select(e => e.OriginalStockIdentifier))
                    .Where(i => !string.IsNullOrEmpty(i)).ToList();
                // Stock is not filtered by rodeo, so any local animal matching either list can be
                // linked.
                var stocks = await UnitOfWork.Stock.AsNoTracking()
                    .Where(m => ids.Contains(m.ZensavanId) || identifiers.Contains(m.StockIdentifier))
                    .ToListAsync();

                Stocks = stocks;
            }
        }
    }
}
