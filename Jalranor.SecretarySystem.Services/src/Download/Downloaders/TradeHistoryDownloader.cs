using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// Downloaders are used to take data from one place and compare / insert / update it into a local context data
    /// It is basically a wrapper around EntityFramework that handles inserts, updates, deletions of data. It performs these
    /// operations based on setup from a Command object and the column to compare data on.
    /// </summary>
    public class TradeHistoryDownloader : DownloaderBase<TradeHistoryModel, TradeHistory>
    {
        public TradeHistoryDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Existing trade rows for the rodeo that match no incoming record are removed, so the
            // local set mirrors the server snapshot.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction
        {
            get { return DownloadAction.DownloadActiveTradeHistory; }
        }

        protected override RestoreAction RestoreAction
        {
            get { return RestoreAction.TradeHistory; }
        }

        /// <summary>
        /// Gets a list of downloader types that must be processed before this one
        /// </summary>
        /// <returns></returns>
        public override List<Type> GetDependencies()
        {
            List<Type> dependency = new List<Type>
            {
                typeof(RodeoDownloader),
                typeof(CompetitionEventDownloader),
                typeof(TurnoutCodeDownloader),
                typeof(StockDownloader),
                typeof(MemberDownloader)
            };

            return dependency;
        }

        //  delegated functions
        protected override int GetPrimaryKey(TradeHistory item)
        {
            return item.TradeHistoryId;
        }

        protected override System.Linq.Expressions.Expression<Func<TradeHistory, bool>> GetDestinationCriteria()
        {
            return c => c.RodeoId == DestinationRodeoId;
        }

        protected override System.Linq.Expressions.Expression<Func<TradeHistory, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // With DeleteRecords set in the constructor this branch is always taken for this
            // downloader, so deletion is limited to the ids the base class reports.
            if (isRestore || DeleteRecords)
            {
                List<int> ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.TradeHistoryId);
            }
            else
            {
                // Evaluates to the current DeleteRecords value, so every row matches when it is
                // true and none when it is false.
                return c => DeleteRecords;
            }
        }
        //  delegated functions

        protected override Func<TradeHistory, bool> GetDestinationItemExpression(TradeHistoryModel source)
        {
            // A trade is matched by rodeo, both events, both stock and trade time, compared
            // through the server ZensavanId values because local primary keys differ from server ids.
            // The related entities must be loaded for this to match, which GetDestinationItemsSet
            // ensures.
            Func<TradeHistory, bool> retval = d =>
            {
                if (d.RodeoId == DestinationRodeoId &&
                    d.SourceCompetitionEvent?.ZensavanId == source.SourceCompetitionEventId &&
                    d.DestinationCompetitionEvent?.ZensavanId == source.DestinationCompetitionEventId &&
                    d.Stock1?.ZensavanId == source.StockId1 &&
                    d.Stock2?.ZensavanId == source.StockId2 &&
                    d.TradeTime == source.TradeTime)
                {
                    return true;
                }

                return false;
            };

            return retval;
        }

        protected override IQueryable<TradeHistory> GetDestinationItemsSet()
        {
            // The match expression reads Stock1, Stock2 and both competition events, so they are
            // eagerly included here; without them the null-conditional checks would compare null
            // against the source ids.
            return base.GetDestinationItemsSet().Include(x => x.Stock1).Include(x => x.Stock2)
                .Include(x => x.SourceCompetitionEvent).Include(x => x.DestinationCompetitionEvent);
        }

        /// <summary>
        /// Executed after a GetAsync operation is completed
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
        protected override async Task<DownloaderResult> Process(TradeHistoryModel source, TradeHistory destination)
        {
            DownloaderResult retval = await base.Process(source, destination);
            int? rodeoId = DestinationRodeoId;

            try
            {
                // Reference lists are loaded once and reused for every record, so later records
                // skip the queries.
                await EnsureReferenceDataLoadedAsync();

                if (rodeoId.HasValue)
                {
                    destination.RodeoId = rodeoId.Value;
                }

                // FirstOrDefault leaves a link null when the referenced event, member or stock is
                // not in the local database; the record still proceeds.
                destination.SourceCompetitionEvent = CompetitionEvents.FirstOrDefault(x => x.ZensavanId == source.SourceCompetitionEventId);
                destination.SourceMember = Members.FirstOrDefault(x => x.ZensavanPersonId == source.SourceMemberId);
                destination.DestinationCompetitionEvent = CompetitionEvents.FirstOrDefault(x => x.ZensavanId == source.DestinationCompetitionEventId);
                destination.DestinationMember = Members.FirstOrDefault(x => x.ZensavanPersonId == source.DestinationMemberId);
                destination.StockId1 = Stock.FirstOrDefault(m => m.ZensavanId == source.StockId1)?.StockId;
                destination.StockId2 = Stock.FirstOrDefault(m => m.ZensavanId == source.StockId2)?.StockId;

                // The service may provide an UndoTradeHistoryId from the downloadable snapshot.
                // This Id refers to rows that may not exist in the current client database and can
                // cause constraint violations during insert (EF/SQLite). Clear and re-establish
                // the link after the full stage is processed in FinalProcessing.
                destination.UndoTradeHistoryId = null;
            }
            catch (Exception e)
            {
                retval.Success = false;
                retval.ErrorMessage = $"{nameof(TradeHistoryDownloader)}: {e.Message}";
            }


            return retval;
        }

        protected override async Task FinalProcessing(IList<TradeHistory> destinationItems)
        {
            // Now that all TradeHistory rows are present in the client, map server-provided UndoTradeHistoryId values
            // onto the equivalent client rows by matching the original source model (matched to TradeHistory
            // using the existing GetDestinationItemExpression logic). We use the RodeoId
            // as the key to load the relevant subset of rows.
            var rodeoTransactions = await UnitOfWork.TradeHistories
                .Include(x => x.Stock1).Include(x => x.Stock2)
                .Include(x => x.SourceCompetitionEvent).Include(x => x.DestinationCompetitionEvent)
                .Where(x => x.RodeoId == DestinationRodeoId)
                .ToListAsync();

            if (rodeoTransactions != null && rodeoTransactions.Any())
            {
                foreach (var originalSourceItem in SourceItems)
                {
                    // Each source record is matched back to its client row by value, because the
                    // server TradeHistoryId has no meaning locally.
                    var dest = rodeoTransactions.FirstOrDefault(GetDestinationItemExpression(originalSourceItem));
                    if (dest == null)
                        continue;

                    // Clear first in case the client currently has a broken value
                    dest.UndoTradeHistoryId = null;

                    // The undo link is resolved inside the downloaded snapshot only; an undo
                    // target that was not downloaded leaves the link null.
                    var matchingUndoSource = SourceItems?.FirstOrDefault(x => x.TradeHistoryId == originalSourceItem.UndoTradeHistoryId);
                    if (matchingUndoSource != null)
                    {
                        var linkedDest = rodeoTransactions.FirstOrDefault(GetDestinationItemExpression(matchingUndoSource));
                        if (linkedDest != null)
                        {
                            dest.UndoTradeHistoryId = linkedDest?.TradeHistoryId;
                        }
                    }
                }
            }

            // Undo links are set on tracked rows before the base final step, so its save includes
            // them.
            await base.FinalProcessing(destinationItems);
        }

        /// <summary>
        /// Determines whether this downloader applies to the specified type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Rodeo;
        }

        public List<Stock> Stock { get; set; }
        public List<CompetitionEvent> CompetitionEvents { get; set; }
        public List<Member> Members { get; set; }

        /// <summary>
        /// Ensure reference data (competition events, members, stock) is loaded only when the downloader
        /// is about to run, and only load the required reference tables.
        /// </summary>
        private async Task EnsureReferenceDataLoadedAsync()
        {
            // Load competition events (used by both Source and Destination mappings)
            if (CompetitionEvents == null || !CompetitionEvents.Any())
            {
                var events = await UnitOfWork.CompetitionEvents
                    .Where(m => m.RodeoId == DestinationRodeoId)
                    .ToListAsync();

                CompetitionEvents = events;
            }

            // Load members (used by both Source and Destination mappings)
            if (Members == null || !Members.Any())
            {
                var members = await UnitOfWork.Members
                    .Where(m => m.RodeoId == DestinationRodeoId)
                    .ToListAsync();

                Members = members;
            }

            // Load stock rows for the StockId1/2 fields only.
            if (Stock == null || !Stock.Any())
            {
                // Null stock ids pass the filter and become 0 here; a stock row with ZensavanId 0 would
                // then be matched. Duplicates are harmless in the Contains query.
                var stockIds = SourceItems.Where(e => e.StockId1 != 0).Select(e => e.StockId1 ?? 0).ToList() ?? new List<int>();

                var ids2 = SourceItems.Where(e => e.StockId2 != 0).Select(e => e.StockId2 ?? 0).ToList();
                if (ids2 != null && ids2.Any())
                {
                    stockIds.AddRange(ids2);
                }

                // Only stock referenced by the incoming trades is loaded, since stock is not
                // filtered by rodeo here.
                var stocks = await UnitOfWork.Stock
                    .AsNoTracking()
                    .Where(s => stockIds.Contains(s.ZensavanId))
                    .ToListAsync();


                Stock = stocks;
            }
        }
    }
}
