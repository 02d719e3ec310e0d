/*
 * Copies downloaded reride entries into local RerideEntry rows for the destination rodeo and turns
 * the remote competition event and stock ids into local keys. For each source item the base
 * Process runs first. Then lists of competition events and stock are loaded from the local store
 * and kept in the public properties, so later items reuse them. Existing rows are matched by rodeo
 * and ZensavanId. Deletion uses the restore id list because the constructor turns DeleteRecords
 * on.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class RerideEntryDownloader :
        DownloaderBase<RerideEntryModel, Data.Local.Entity.RerideEntry>
    {
        protected override DownloadAction DownloadAction => DownloadAction.RerideEntry;

        protected override RestoreAction RestoreAction => RestoreAction.RerideEntry;

        public List<CompetitionEvent> CompetitionEvents { get; set; }
        public List<Stock> Stocks { get; set; }

        public RerideEntryDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // This is set before any download runs, so GetItemsToDeleteCriteria takes its id-list
            // branch unless a caller resets it.
            DeleteRecords = true;
        }
        public override List<Type> GetDependencies()
        {
            var retval = new List<Type>();
            retval.Add(typeof(RodeoDownloader));
            retval.Add(typeof(StockDownloader));
            retval.Add(typeof(CompetitionEventDownloader));
            return retval;
        }
        protected override async Task<DownloaderResult> Process(RerideEntryModel source, Data.Local.Entity.RerideEntry destination)
        {
            var retVal = await base.Process(source, destination);
            await EnsureReferenceDataLoadedAsync();
            // DestinationRodeoId is nullable, and reading Value throws if no destination rodeo has
            // been set, so it must be set before items are processed.
            destination.RodeoId = DestinationRodeoId.Value;

            try
            {
                // This matches on both the rodeo and the remote event id; when no event matches,
                // the null-conditional leaves CompetitionEventId null rather than failing.
                destination.CompetitionEventId = CompetitionEvents.FirstOrDefault(x => x.RodeoId == DestinationRodeoId && x.ZensavanId == source.CompetitionEventId)?.CompetitionEventId;
            }
            catch (Exception)
            {
                retVal.Success = false;
                retVal.ErrorMessage = "RerideEntryDownloader: competitionEvent is null";
            }

            Stock stock;
            // A zero or negative remote stock id means the animal is matched by StockIdentifier
            // instead of by ZensavanId.
            if (source.StockId <= 0)
            {
                stock = Stocks.FirstOrDefault(s => s.StockIdentifier == source.StockIdentifier);
            }
            else
            {
                stock = Stocks.FirstOrDefault(s => s.ZensavanId == source.StockId);
            }

            // A missing stock leaves StockId unchanged and flags the result as UnknownDataSource
            // without setting Success to false.
            if (stock != null)
            {
                destination.StockId = stock.StockId;
            }
            else
            {
                retVal.ReturnValue = (int)ReturnValues.UnknownDataSource;
            }

            return retVal;
        }

        protected override int GetPrimaryKey(Data.Local.Entity.RerideEntry item)
        {
            return item.RerideEntryId;
        }

        protected override Expression<Func<Data.Local.Entity.RerideEntry, bool>> GetDestinationCriteria()
        {
            return r => r.RodeoId == DestinationRodeoId;
        }

        protected override Expression<Func<Data.Local.Entity.RerideEntry, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // Restores, and ordinary downloads with DeleteRecords on, delete only the rows whose
            // keys GetRestoreItemsToDeleteCriteria returns.
            if(isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.RerideEntryId);
            }

            // This is reached only while DeleteRecords is false, so the predicate selects no rows.
            return c => DeleteRecords;
        }

        protected override Func<Data.Local.Entity.RerideEntry, bool> GetDestinationItemExpression(RerideEntryModel source)
        {
            // A local row counts as the same entry only if it belongs to the destination rodeo and
            // carries the source's ZensavanId.
            return d => d.RodeoId == DestinationRodeoId && d.ZensavanId == source.ZensavanId;
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.RerideEntryHistory;
        }

        async Task EnsureReferenceDataLoadedAsync()
        {
            // The list is reloaded whenever it is null or empty, so a query that found nothing
            // runs again for the next item.
            if (CompetitionEvents == null || !CompetitionEvents.Any())
            {
                // Events with remote id 0 are skipped; ids stays a deferred query over
                // SourceItems, and the database query uses it as its Contains filter.
                var ids = SourceItems.Where(e => e.CompetitionEventId != 0).Select(e => e.CompetitionEventId);
                var competitionEvents = await UnitOfWork.CompetitionEvents.AsNoTracking()
                    .Where(m => m.RodeoId == DestinationRodeoId && ids.Contains(m.ZensavanId))
                    .ToListAsync();
                CompetitionEvents = competitionEvents;
            }

            if (Stocks == null || !Stocks.Any())
            {
                // Stock is not filtered by rodeo, so any local animal with a matching ZensavanId can be
                // linked.
                var ids = SourceItems.Where(e => e.StockId != 0).Select(e => e.StockId).ToList() ?? new List<int>();
                // Identifiers are collected only for items matched by identifier; for example,
                // StockId 0 with identifier "A1" adds "A1" here and nothing to ids.
                var identifiers = SourceItems.Where(e => e.StockId <= 0 && !string.IsNullOrEmpty(e.StockIdentifier)).Select(e => e.StockIdentifier).ToList();
                var stocks = await UnitOfWork.Stock.AsNoTracking()
                    .Where(m => ids.Contains(m.ZensavanId) || identifiers.Contains(m.StockIdentifier))
                    .ToListAsync();

                Stocks = stocks;
            }
        }
    }
}
