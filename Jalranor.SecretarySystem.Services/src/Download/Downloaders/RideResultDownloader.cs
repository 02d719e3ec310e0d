/*
 * Copies ride results from the download service into local RideResult rows for the destination
 * rodeo, replacing server keys with local keys. After the base Process has run for each row,
 * Process fills the local rodeo, event, entry, member and stock ids, using lookup lists. Those
 * lists are loaded from the local unit of work once per instance, from all SourceItems. Process
 * then derives the left and right totals and the default judges sheet. Rows of the other
 * downloaders in GetDependencies must already be local, or the lookups find nothing.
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
    public class RideResultDownloader : DownloaderBase<RideResultModel, RideResult>
    {
        public RideResultDownloader(
            ISecretarySystemUnitOfWork unitOfWork, 
            IDownloadApiClient downloadApiClient, 
            ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // With this true, GetItemsToDeleteCriteria always takes its id-list branch, even when
            // no restore is running.
            this.DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.RideResults;
        protected override RestoreAction RestoreAction => RestoreAction.RideResult;

        public override List<Type> GetDependencies()
        {
            return new List<Type>()
            {
                typeof(RodeoDownloader),
                typeof(MemberDownloader),
                typeof(CompetitionEventDownloader),
                typeof(EventEntryDownloader),
                typeof(StockDownloader),
                typeof(TurnoutCodeDownloader)
            };
        }

        protected override int GetPrimaryKey(RideResult item)
        {
            return item.RideResultId;
        }

        protected override Expression<Func<RideResult, bool>> GetDestinationCriteria()
        {
            // Limits the local rows this downloader works with to the destination rodeo.
            return c => c.RodeoId == this.DestinationRodeoId;
        }

        protected override Expression<Func<RideResult, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {

            // Both branches yield an expression. In the else branch DeleteRecords is false, so the
            // predicate matches no rows and nothing is deleted.
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return s => ids.Contains(s.RideResultId);
            }
            else
            {
                return s => DeleteRecords;
            }

        }

        protected override async Task<DownloaderResult> Process(RideResultModel source, RideResult destination)
        {
            // The base step runs first, and the key fix-ups below then overwrite what it set on
            // destination.
            var retval = await base.Process(source, destination);
            var rodeoId = DestinationRodeoId;

            try
            {
                // The lookup lists must be filled before the lookups below, or they would run
                // against null lists.
                await EnsureReferenceDataLoadedAsync();

                if (rodeoId.HasValue)
                    destination.RodeoId = rodeoId.Value;

                // A local event matches a source id by value or by negation, so a source id of 12
                // finds a local ZensavanId of 12 or -12. No match leaves the id null.
                destination.CompetitionEventId = CompetitionEvents.FirstOrDefault(x => x.RodeoId == DestinationRodeoId && (x.ZensavanId == source.CompetitionEventId || (x.ZensavanId * -1) == source.CompetitionEventId))?.CompetitionEventId;
                destination.EventEntryId = EventEntries.FirstOrDefault(x => x.ZensavanId == source.EventEntryId)?.EventEntryId;
                // Unlike the nullable lookups, an unmatched member becomes 0 rather than null.
                destination.MemberId = Members.FirstOrDefault(m => m.ZensavanPersonId == source.MemberId)?.MemberId ?? 0;
                // A source StockId of zero or below means the server has no stock id, so stock is
                // matched by StockIdentifier instead. The stock list also loads the rows whose
                // StockIdentifier matches those source items.
                destination.StockId = (source.StockId <= 0 ? Stock.FirstOrDefault(s => s.StockIdentifier == source.StockIdentifier) : Stock.FirstOrDefault(s => s.ZensavanId == source.StockId))?.StockId;
                // Totals are summed from the destination's own ride and stock scores: LeftRide 80
                // plus LeftStock 20 gives LeftTotal 100.
                destination.LeftTotal = destination.LeftRide + destination.LeftStock;
                destination.RightTotal = destination.RightRide + destination.RightStock;
                
                // A sheet number of 0 is treated as unset and becomes 1.
                if (destination.JudgesSheetNumber == 0)
                    destination.JudgesSheetNumber = 1;
            }
            catch (Exception ex)
            {
                // The failure goes into the returned result instead of being thrown, so the caller
                // decides what to do with the row.
                retval.Success = false;
                retval.ErrorMessage = $"{nameof(RideResultDownloader)}: {ex.Message}";
            }

            return retval;
        }

		/// <summary>
		/// Lookup caches filled by EnsureReferenceDataLoadedAsync and shared by every Process call
		/// on this instance.
		/// </summary>
		public List<Member> Members { get; set; }
		public List<Stock> Stock { get; set; }
		public List<EventEntry> EventEntries { get; set; }
		public List<CompetitionEvent> CompetitionEvents { get; set; }
		public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.AllSeason;
        }

		/// <summary>
		/// Each list is loaded only while it is null or empty. A query that finds no rows therefore
		/// runs again on the next Process call, while a non-empty list stays fixed for the life of
		/// the instance.
		/// </summary>
		private async Task EnsureReferenceDataLoadedAsync()
		{
			// Load members
			if (Members == null || !Members.Any())
			{
				// Members are limited to the destination rodeo and to non-zero source member ids.
				var memberIds = SourceItems
					.Where(e => e.MemberId != 0)
					.Select(e => e.MemberId);

				var members = await UnitOfWork.Members
					.AsNoTracking()
					.Where(m => memberIds.Contains(m.ZensavanPersonId) && m.RodeoId == DestinationRodeoId)
					.ToListAsync();

				Members = members;
			}

			// Load stock
			if (Stock == null || !Stock.Any())
			{
				// Every non-zero stock id is kept, negative ones included. Unlike the other lists,
				// stock is not filtered by rodeo.
				var stockIds = SourceItems
					.Where(e => e.StockId != 0)
					.Select(e => e.StockId);

				// Identifiers are collected only for items with no positive stock id, which is the
				// case Process matches by StockIdentifier.
				var stockIdentifiers = SourceItems
					.Where(e => e.StockId <= 0 && !string.IsNullOrEmpty(e.StockIdentifier))
					.Select(e => e.StockIdentifier);

				var stock = await UnitOfWork.Stock
					.AsNoTracking()
					.Where(s => stockIds.Contains(s.ZensavanId) || stockIdentifiers.Contains(s.StockIdentifier))
					.ToListAsync();

				Stock = stock;
			}

			// Load event entries
			if (EventEntries == null || !EventEntries.Any())
			{
				// Event entries are limited to the destination rodeo.
				var ids = SourceItems
					.Where(e => e.EventEntryId != 0)
					.Select(e => e.EventEntryId)
					.ToList();

				var entries = await UnitOfWork.EventEntries
					.AsNoTracking()
					.Where(t => t.RodeoId == DestinationRodeoId && ids.Contains(t.ZensavanId))
					.ToListAsync();

				EventEntries = entries;
			}

			// Load competition events
			if(CompetitionEvents == null || !CompetitionEvents.Any())
			{
				// Only positive ids are collected, but events stored with a negated ZensavanId still
				// match because the query compares the absolute value.
				var competitionEventIds = SourceItems
					.Where(e => e.CompetitionEventId > 0)
					.Select(e => e.CompetitionEventId);

				var competitionEvents = await UnitOfWork.CompetitionEvents
					.AsNoTracking()
					.Where(ce => ce.RodeoId == DestinationRodeoId && competitionEventIds.Contains(ce.ZensavanId < 0 ? ce.ZensavanId * -1 : ce.ZensavanId))
					.ToListAsync();

				CompetitionEvents = competitionEvents;
			}
		}
	}
}
