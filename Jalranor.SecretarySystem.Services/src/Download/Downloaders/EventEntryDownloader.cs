/*
 * Downloads event entries for the destination rodeo and maps each source model onto a local
 * EventEntry, turning its remote ids for competition event, member, stock and team into local
 * keys. GetDestinationItemExpression picks the existing row a source item updates, and Copy and
 * Process fill that row. Both Copy and Process first fill the Members, Stock, Teams and
 * CompetitionEvents lists from SourceItems, and each list is loaded only when it is null or empty.
 * While DeleteRecords stays true, deletion uses the id list from GetRestoreItemsToDeleteCriteria.
 * FinalProcessing flags competition events whose entries are all turned out, then renumbers
 * positions within each event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Policy;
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
    /// Pairs the remote EventEntryModel with the local EventEntry entity; rows are keyed by
    /// EventEntryId and scoped to DestinationRodeoId.
    /// </summary>
    public class EventEntryDownloader : DownloaderBase<EventEntryModel, EventEntry>
    {
        public EventEntryDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // there is no point in handling update if all of them are being deleted anyway (this avoids key constraint conflict)
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => Jalranor.Common.Enum.DownloadAction.EventEntry;

        protected override RestoreAction RestoreAction => Jalranor.Common.Enum.RestoreAction.EventEntry;

        /// <summary>
        /// Cached lookups shared by Process, Copy and FinalProcessing; they are filled by
        /// EnsureReferenceDataLoadedAsync and read without change tracking.
        /// </summary>
        public List<Member> Members { get; set; }
        public List<Stock> Stock { get; set; }
        public List<Team> Teams { get; set; }

        public List<CompetitionEvent> CompetitionEvents { get; set; }

        /// <summary>
        /// When true, AddItemToRepository skips adding new entries; nothing here sets it, so it
        /// stays false unless changed.
        /// </summary>
        private bool isPartial { get; set; }

        /// <summary>
        /// Process matches entries against local members, stock, teams and competition events, so
        /// those lookups only succeed once the rows they hold are present locally.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type> { typeof(RodeoDownloader), typeof(StockDownloader), typeof(TeamDownloader), typeof(CompetitionEventDownloader), typeof(MemberDownloader) };
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.AllReadyEvents;
        }

        protected override int GetPrimaryKey(EventEntry item)
        {
            return item.EventEntryId;
        }

        protected override Expression<Func<EventEntry, bool>> GetDestinationCriteria()
        {
            return e => e.RodeoId == DestinationRodeoId;
        }

        /// <summary>
        /// TurnoutData is included so entries read for comparison carry their turnout rows with
        /// them.
        /// </summary>
        protected override IQueryable<EventEntry> GetDestinationItemsSet()
        {
            return base.GetDestinationItemsSet().Include(r => r.TurnoutData);
        }

        /// <summary>
        /// The restore path deletes by explicit EventEntryId list; the other path removes
        /// destination rows whose ZensavanId is absent from this download, limited to the
        /// destination rodeo.
        /// </summary>
        protected override Expression<Func<EventEntry, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.EventEntryId);
            }
            // anything that's not in the list of event entries and is on the selected rodeo
            var zensavanIds = SourceItems.Select(i => i.ZensavanId).ToList();
            return e => !zensavanIds.Contains(e.ZensavanId) && e.RodeoId == DestinationRodeoId;
        }

        /// <summary>
        /// The null-conditional navigation makes an entry without a loaded CompetitionEvent or
        /// Member fail the combined match rather than throw, so it can still match by ZensavanId.
        /// </summary>
        protected override System.Func<EventEntry, bool> GetDestinationItemExpression(EventEntryModel source)
        {
            // An existing entry matches by ZensavanId, or by event, person, go position and team
            // together, so entries without the same ZensavanId can still be updated in place.
            return d => d.RodeoId == DestinationRodeoId &&
                        (d.ZensavanId == source.ZensavanId ||
                         d.CompetitionEvent?.ZensavanId == source.CompetitionEventId &&
                         d.Member?.ZensavanPersonId == source.PersonId &&
                         d.GoPosition == source.GoPosition &&
                         d.TeamId == source.TeamId);
        }

        protected override void AddItemToRepository(EventEntry item)
        {
            if (!isPartial)
            {
                UnitOfWork.EventEntries.Add(item);
            }
        }

        /// <summary>
        /// Base processing runs first; the reference-data lookups below then overwrite the foreign
        /// keys with local ids.
        /// </summary>
        protected override async Task<DownloaderResult> Process(EventEntryModel source,
            EventEntry destination)
        {
            // call the base method, but make sure we do not rely on reference data
            var retval = await base.Process(source, destination);

            try
            {
                await EnsureReferenceDataLoadedAsync();

                // Assumes DestinationRodeoId has a value; if it is null, .Value throws and the
                // catch below reports the failure.
                destination.RodeoId = DestinationRodeoId.Value;

                // A local competition event matches when its ZensavanId equals the source id or its
                // negation, so an event stored with a negated ZensavanId still links to this entry.
                destination.CompetitionEventId =
                    CompetitionEvents.FirstOrDefault(x =>
                            x.RodeoId == DestinationRodeoId && x.ZensavanId == source.CompetitionEventId ||
                            x.RodeoId == DestinationRodeoId && x.ZensavanId * -1 == source.CompetitionEventId)
                        ?.CompetitionEventId;
                // Unlike the current event, the original event matches only an exact, unnegated
                // ZensavanId.
                destination.OriginalCompetitionEventId =
                    CompetitionEvents.FirstOrDefault(x =>
                            x.RodeoId == DestinationRodeoId && x.ZensavanId == source.OriginalCompetitionEventId)
                        ?.CompetitionEventId;
                // Members was loaded already filtered to the destination rodeo, so no rodeo check
                // is repeated here.
                destination.MemberId = Members.FirstOrDefault(m => m.ZensavanPersonId == source.PersonId)?.MemberId;

                Stock stock;
                // Stock is found by one of three routes. A judges draw reads a fixed marker stock
                // row straight from the database. A StockId of zero or below looks the stock up by
                // StockIdentifier. A positive StockId matches by ZensavanId. For example, StockId
                // -3 with identifier A12 uses the identifier lookup.
                if (source.JudgesDraw is true)
                {
                    stock = this.UnitOfWork.Stock.AsNoTracking().FirstOrDefault(x =>
                        x.Brand == "XXXX" && x.Name == "JUDGESDRAW");
                }
                else if (source.StockId <= 0)
                {
                    stock = Stock.FirstOrDefault(s => s.StockIdentifier == source.StockIdentifier);
                }
                else
                {
                    stock = Stock.FirstOrDefault(s => s.ZensavanId == source.StockId);
                }
                // A StockId that is neither null nor zero but has no local match stops processing
                // early, so TeamId is left unset. For example, StockId 57 with no local row
                // returns an error, while StockId 0 with an unknown identifier passes and stores
                // 0.
                if (source.JudgesDraw != true && stock == null && source.StockId != null && source.StockId != 0)
                {
                    return MissingStock(retval, source, "that stock isn't on this computer");
                }

                // When no local stock is found, the remote StockId is stored as it is.
                destination.StockId = stock?.StockId ?? source.StockId;

                // Teams are matched within the destination rodeo; a source with no team clears any
                // team already on the row.
                if (source.TeamId != null)
                {
                    destination.TeamId = Teams.FirstOrDefault(m =>
                        m.RodeoId == DestinationRodeoId && m.ZensavanId == source.TeamId)?.TeamId;
                }
                else
                {
                    destination.TeamId = null;
                }
            }
            catch (Exception e)
            {
                // Any exception in the lookups is reported through the result rather than thrown,
                // and the base result is returned with Success false.
                retval.Success = false;
                retval.ErrorMessage = $"EventEntryDownloader: {e.Message}";
            }

            return retval;
        }

        /// <summary>
        /// Builds a readable failure. Members may still be null here, hence the null-conditional
        /// lookup. A blank or "-" identifier shows only the numeric id; for example it reads "entry
        /// 12 for person id 9 (competition event 4, go 2) has stock id 57, but …".
        /// </summary>
        private DownloaderResult MissingStock(DownloaderResult retval, EventEntryModel source, string reason)
        {
            var member = Members?.FirstOrDefault(m => m.ZensavanPersonId == source.PersonId);
            var memberName = member != null ? $"{member.FirstName} {member.LastName}".Trim() : $"person id {source.PersonId}";
            var stockIdentifier = string.IsNullOrWhiteSpace(source.StockIdentifier) || source.StockIdentifier == "-"
                ? $"stock id {source.StockId}" : $"{source.StockIdentifier} (stock id {source.StockId})";
            retval.Success = false;
            retval.ErrorMessage = $"EventEntryDownloader: entry {source.ZensavanId} for {memberName} " +
                                  $"(competition event {source.CompetitionEventId}, go {source.GoPosition}) has {stockIdentifier}, but {reason}.\n" +
                                  $"Please call JALRANOR support.";
            return retval;
        }

        /// <summary>
        /// The local competition event ids are read before base.Copy runs and put back afterwards
        /// if they were set. Only null ids are resolved from the source through
        /// GetCompetitionEventByZensavanId.
        /// </summary>
        protected override EventEntry Copy(EventEntryModel source, EventEntry destination)
        {
            // call the base implementation with awaiting the load of the reference data
            var competitionEventId = destination.CompetitionEventId;
            // Copy is synchronous, so it blocks on the async loader.
            EnsureReferenceDataLoadedAsync().Wait();
            // ReSharper disable once UnusedVariable
            var compPos = destination.CompetitionPosition;
            // ReSharper disable once UnusedVariable
            var origCompPos = destination.OriginalCompetitionPosition;
            var ogCompEvt = destination.CompetitionEvent;
            var origCompEvtId = destination.OriginalCompetitionEventId;
            var origCompEvt = destination.OriginalCompetitionEvent;
            var turnoutData = destination.TurnoutData;
            var retval = base.Copy(source, destination);
            // doing OldMemberId = null in the EventEntry constructor was causing an Object not set 
            // to instance of an object error
            retval.OldMemberId = null;
            if (competitionEventId == null)
            {
                retval.CompetitionEventId = GetCompetitionEventByZensavanId(source.CompetitionEventId)?.CompetitionEventId;
            }
            else
            {
                retval.CompetitionEventId = competitionEventId;
            }
            if (origCompEvtId == null)
            {
                retval.OriginalCompetitionEventId = GetCompetitionEventByZensavanId(source.OriginalCompetitionEventId)?.CompetitionEventId;
            }
            else
            {
                retval.OriginalCompetitionEventId = origCompEvtId;
            }
            
            return retval;
        }

        /// <summary>
        /// Requires an exact ZensavanId within the destination rodeo; an event stored with a
        /// negated id is not found here, unlike in Process.
        /// </summary>
        private CompetitionEvent GetCompetitionEventByZensavanId(int? zensavanId)
        {
            return CompetitionEvents.FirstOrDefault(e => e.RodeoId == DestinationRodeoId && e.ZensavanId == zensavanId);
        }

        // this method is called when Copy is called 
        // and should load all the reference data that is needed as efficiently as possible
        private async Task EnsureReferenceDataLoadedAsync()
        {
            // Each list is reloaded only when null or empty, so a query that returns nothing runs
            // again on the next call.
            if (Members == null || !Members.Any())
            {
                // Only remote person ids that are nonzero are queried, and members are limited to
                // the destination rodeo.
                var memberIds = SourceItems
                    .Where(e => e.PersonId != 0)
                    .Select(e => e.PersonId);

                var loadedMembers = await
                    UnitOfWork.Members
                        .AsNoTracking()
                        .Where(m => memberIds.Contains(m.ZensavanPersonId) &&
                              m.RodeoId == DestinationRodeoId)
                        .ToListAsync();

                Members = loadedMembers;
            }

            if (Stock == null || !Stock.Any())
            {
                // Loads stock either by remote id or, for entries with a StockId of zero or below,
                // by identifier, so that both lookup routes in Process find their rows.
                var stockIds = SourceItems
                    .Where(e => e.StockId != 0)
                    .Select(e => e.StockId);
                var stockIdentifiers = SourceItems
                    .Where(e => e.StockId <= 0 && !string.IsNullOrEmpty(e.StockIdentifier))
                    .Select(e => e.StockIdentifier)
                    .ToList();

                var loadedStock = await
                    UnitOfWork.Stock
                        .AsNoTracking()
                        .Where(s => stockIds.Contains(s.ZensavanId) || stockIdentifiers.Contains(s.StockIdentifier))
                        .ToListAsync();

                Stock = loadedStock;
            }

            if (Teams == null || !Teams.Any())
            {
                // Teams are queried by ZensavanId only; Process applies the rodeo filter.
                var teamIds = SourceItems
                    .Where(e => e.TeamId != 0 && e.TeamId != null)
                    .Select(e => e.TeamId);

                var loadedTeams = await
                    UnitOfWork.Teams
                        .AsNoTracking()
                        .Where(t => teamIds.Contains(t.ZensavanId))
                        .ToListAsync();

                Teams = loadedTeams;
            }

            if (CompetitionEvents == null || !CompetitionEvents.Any())
            {
                // Original event ids are added only for entries whose current CompetitionEventId
                // is positive.
                var ogCompEvtIds = SourceItems
                    .Where(e => e.CompetitionEventId > 0)
                    .Select(e => e.CompetitionEventId)
                    .ToList();
                ogCompEvtIds.AddRange(SourceItems
                    .Where(e => e.CompetitionEventId > 0)
                    .Select(e => e.OriginalCompetitionEventId));

                // The comparison uses the absolute value of ZensavanId, so a local event stored as
                // -15 loads for source id 15.
                var loadedEvents = await
                    UnitOfWork.CompetitionEvents
                        .AsNoTracking()
                        .Where(ce => ogCompEvtIds.Contains(ce.ZensavanId < 0 ? ce.ZensavanId * -1 : ce.ZensavanId))
                        .ToListAsync();

                CompetitionEvents = loadedEvents;
            }
        }

        protected override async Task FinalProcessing(IList<EventEntry> destinationItems)
        {
            // AllRideComplete was not being set correctly 
            // when entries were overwritten during comparison download.
            var turnoutCounts = SourceItems
                .Join(CompetitionEvents ?? new List<CompetitionEvent>(), ee => ee.CompetitionEventId, ce => ce.ZensavanId,
                    (ee, ce) => new { ee, ce })
                .Where(a=>a.ee.RodeoId > 0)
                .GroupBy(a => a.ee.CompetitionEventId, a => a.ee)
                .Select(tocnt => new
                {
                    CompetitionEventId = tocnt.Key,
                    TurnComplete = tocnt.Count(x => x.TurnoutCodeId.HasValue),
                    NotTurnComplete = tocnt.Count(x => !x.TurnoutCodeId.HasValue)
                })
                .ToList();

            // An event qualifies only when it has at least one entry and every entry has a turnout
            // code. For example, 3 coded and 0 uncoded qualifies, but 3 coded and 1 uncoded does
            // not.
            var data = turnoutCounts
                .Where(t => t.TurnComplete > 0 && t.NotTurnComplete == 0)
                .Select(t => t.CompetitionEventId)
                .ToList();

            // Read with tracking, so setting AllRidesComplete below is saved by SaveChangesAsync;
            // events already marked true are skipped.
            var compEvts = await UnitOfWork.CompetitionEvents
                .Where(ce => data.Contains(ce.ZensavanId) && ce.AllRidesComplete != true).ToListAsync();

            var atLeastOne = false;

            foreach (var ce in compEvts)
            {
                ce.AllRidesComplete = true;
                atLeastOne = true;
            }

            try
            {
                // Saves only when some event changed. A save error is written to the console and
                // swallowed, so renumbering and base processing still run.
                if (atLeastOne)
                {
                    await UnitOfWork.SaveChangesAsync();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }  

            // Within each competition event, positions are rewritten as 1..n in their existing
            // order, closing gaps. For example, 3, 7 and 10 become 1, 2 and 3.
            foreach (var group in destinationItems.GroupBy(d => d.CompetitionEventId))
            {
                var i = 1;
                foreach (var horse in group.OrderBy(d => d.CompetitionPosition))
                {
                    horse.CompetitionPosition = i;
                    i++;
                }
            }

            // then do the normal thing

            await base.FinalProcessing(destinationItems);
        }
    }
}
