/*
 * Reads, creates and updates EventEntry records through the UnitOfWork inherited from ServiceBase,
 * mostly by building Entity Framework queries that filter by competition event, rodeo, member,
 * stock or event and eagerly load related records. The GetByCompetitionEvent overloads form a
 * chain: the CompetitionEvent-list forms reduce their input to IDs, and the turnout variants
 * filter what the central ID-based query returns. Write methods change entities that the same
 * UnitOfWork tracks and then save them in one call at the end. Some methods rethrow after logging;
 * HideTeamEventEntries and CreateBlankEntries only log.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Provides access to <see cref="EventEntry"/> records for the Secretary application.
    /// </summary>
    public partial class EventEntryService : ServiceBase, IEventEntryService
    {
        /// <summary>
        /// Injected aggregator, exposed read-only through the EventAggregator property.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        public EventEntryService(
            IFeeMaintenanceService feeMaintenanceService,
            ICompetitionEventService competitionEventService,
            IEventFeeConfigurationService eventFeeConfigurationService,
            IEventAggregator eventAggregator)
        {
            // Each dependency is checked in turn, so a null argument fails construction with an
            // ArgumentNullException naming that parameter.
            FeeMaintenanceService = feeMaintenanceService ?? throw new ArgumentNullException(nameof(feeMaintenanceService));
            CompetitionEventService = competitionEventService ?? throw new ArgumentNullException(nameof(competitionEventService));
            EventFeeConfigurationService = eventFeeConfigurationService ?? throw new ArgumentNullException(nameof(eventFeeConfigurationService));
            _eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        }

        private IFeeMaintenanceService FeeMaintenanceService { get; }
        private ICompetitionEventService CompetitionEventService { get; }
        private IEventFeeConfigurationService EventFeeConfigurationService { get; }
        private IEventAggregator EventAggregator => _eventAggregator;

        /// <summary>
        /// Retrieves the event entry by its ID.
        /// </summary>
        /// <param name="eventEntryId">The ID of the event entry.</param>
        /// <param name="notTracked">Whether the result should be untracked by Entity Framework</param>
        /// <returns>The entry from the database.</returns>
        public Task<EventEntry> Get(int eventEntryId, bool notTracked, bool baseRecordOnly)
        {
            // With baseRecordOnly the CompetitionEvent navigation is not loaded, giving just the
            // entry row; either path yields null when no entry has the ID.
            if (baseRecordOnly)
            {
                return UnitOfWork.EventEntries.AsNoTrackingIf(notTracked)
                    .FirstOrDefaultAsync(x => x.EventEntryId == eventEntryId);
            }

            var query = UnitOfWork.EventEntries.AsQueryable();
            // The string Include returns a new query; the null-coalesce keeps the original query
            // if Include ever gives back null.
            query = query.Include(nameof(EventEntry.CompetitionEvent)) ?? query;

            return query.AsNoTrackingIf(notTracked)
                .FirstOrDefaultAsync(x => x.EventEntryId == eventEntryId);
        }

        /// <summary>
        /// Retrieves the event entries by their IDs.
        /// </summary>
        /// <param name="eventEntryIds">The IDs of the event entries.</param>
        /// <returns>The entries from the database.</returns>
        public Task<List<EventEntry>> GetList(List<int> eventEntryIds, bool notTracked, bool baseRecordOnly)
        {
            // Both branches build the same query; notTracked goes to AsNoTrackingIf and the ID
            // list is applied as a Contains filter, so IDs with no matching row are simply absent
            // from the result.
            if (baseRecordOnly)
            {
                return UnitOfWork.EventEntries.AsNoTrackingIf(notTracked)
                    .Where(x => eventEntryIds.Contains(x.EventEntryId))
                    .ToListAsync();
            }

            return UnitOfWork.EventEntries.AsNoTrackingIf(notTracked)
                .Where(x => eventEntryIds.Contains(x.EventEntryId))
                .ToListAsync();
        }


        public async Task Save()
        {
            try
            {
                // Errors are logged and then rethrown, so callers still see the failure.
                await UnitOfWork.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Log(LogLevel.Error, ex, "Error in saving eventEntry");
                throw;
            }
        }

        public Task<List<EventEntry>> GetByCompetitionEvent(List<CompetitionEvent> competitionEvents, bool includeMember = false)
        {
            // Reduces the events to their IDs and delegates to the ID-based overload, which
            // applies no member filter and leaves results tracked.
            var competitionEventIds = competitionEvents.Select(s => s.CompetitionEventId).ToList();
            return GetByCompetitionEvent(competitionEventIds, includeMember);
        }

        public async Task<List<EventEntry>> GetByCompetitionEvent(List<CompetitionEvent> competitionEvents, bool includeTurnouts, bool includeMember = false)
        {
            var eventEntries = await GetByCompetitionEvent(competitionEvents, includeMember);
            // When turnouts are excluded, entries that have a TurnoutCodeId are dropped; entries
            // with a null TurnoutCodeId are kept.
            if (!includeTurnouts)
            {
                eventEntries = eventEntries.Where(t => t.TurnoutCodeId == null).ToList();
            }
            return eventEntries;
        }

        public async Task<List<EventEntry>> GetDropsByCompetitionEvent(List<CompetitionEvent> competitionEvents, bool includeMember = false)
        {
            var eventEntries = await GetByCompetitionEvent(competitionEvents, includeMember);
            // The complement of the filter above: only entries with a TurnoutCodeId set are
            // returned.
            return eventEntries.Where(t => t.TurnoutCodeId != null).ToList();
        }

        public IQueryable<EventEntry> GetByCompetitionEventAndStock(int compEventId, int stockId)
        {
            // The query is returned unexecuted and tracked; it runs only when the caller
            // enumerates it.
            return UnitOfWork.EventEntries.Where(x => x.CompetitionEventId == compEventId && x.StockId == stockId);
        }

        public Task<List<EventEntry>> GetByCompetitionEvent(List<int> competitionEventIds, bool includeMember = false)
        {
            // Passes no member IDs and readOnly false, so entities come back tracked by the
            // context.
            return GetByCompetitionEvent(competitionEventIds, null, false, includeMember);
        }

        public async Task<List<EventEntry>> GetByCompetitionEvent(List<int> competitionEventIds, List<int> memberIds, bool readOnly, bool includeMember = false)
        {
            var stopwatch = Stopwatch.StartNew();
            try
            {
                // The "PERF:" start and end messages bracket the query with the stopwatch's
                // elapsed milliseconds; null lists are logged as count 0.
                LoggerService.Instance.Info($"PERF: EventEntryService.GetByCompetitionEvent - Started, CompEvtIds={competitionEventIds?.Count ?? 0}, MemberIds={memberIds?.Count ?? 0}, ReadOnly={readOnly}, IncludeMember={includeMember}");

                // A null or empty ID list returns a new empty list without querying.
                if (competitionEventIds == null || !competitionEventIds.Any())
                {
                    LoggerService.Instance.Info($"PERF: EventEntryService.GetByCompetitionEvent - No competition event IDs provided, returning null in {stopwatch.ElapsedMilliseconds}ms");
                    return new List<EventEntry>();
                }

                var query = UnitOfWork.EventEntries.AsQueryable();

                // A null CompetitionEventId is compared as 0, so entries with no competition event
                // match only if 0 is in the list; for IDs [5, 0] they would be included.
                query = query.Where(e => competitionEventIds.Contains(e.CompetitionEventId ?? 0));

                // Apply member filtering if memberIds provided
                if (memberIds != null && memberIds.Any())
                {
                    // Once a member filter is given, entries without a MemberId are excluded,
                    // whatever their competition event.
                    query = query.Where(x => x.MemberId.HasValue && memberIds.Contains(x.MemberId.Value));
                }

                // CompetitionEvent, its Event, TurnoutData and RideResults are always loaded;
                // Member only when includeMember is set.
                query = query.Include(nameof(EventEntry.CompetitionEvent)) ?? query;
                query = query.Include($"{nameof(EventEntry.CompetitionEvent)}.Event") ?? query;
                query = query.Include(nameof(EventEntry.TurnoutData)) ?? query;

                if (includeMember)
                {
                    query = query.Include(nameof(EventEntry.Member)) ?? query;
                }

                query = query.Include(nameof(EventEntry.RideResults)) ?? query;

                // Apply read-only mode
                query = query.AsNoTrackingIf(readOnly);

                // Results are sorted by CompetitionPosition before materialising, so callers
                // receive entries in position order.
                var entries = await query
                    .OrderBy(e => e.CompetitionPosition)
                    .ToListAsync();

                stopwatch.Stop();
                LoggerService.Instance.Info($"PERF: EventEntryService.GetByCompetitionEvent - COMPLETED in {stopwatch.ElapsedMilliseconds}ms, ResultCount={entries?.Count ?? 0}");

                return entries;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Log(LogLevel.Error, ex, "Error in GetByCompetitionEvent");
                throw;
            }
        }

        public async Task<List<EventEntry>> GetByEventIdsWithoutSection(int rodeoId, List<EventIds> eventIds)
        {
            try
            {
                var query = UnitOfWork.EventEntries.AsQueryable();

                // Stock, Member and CompetitionEvent are eagerly loaded; the fold applies each
                // Include to the query built so far.
                var navigationProperties = new[]
                {
                    $"{nameof(EventEntry.Stock)}",
                    $"{nameof(EventEntry.Member)}",
                    $"{nameof(EventEntry.CompetitionEvent)}"
                };

                query = navigationProperties.Aggregate(query, (current, navigationProperty) =>
                    current.Include(navigationProperty) ?? current);

                // Keeps entries of the rodeo that have a competition event whose EventId is in
                // eventIds and whose SectionNumber is zero or negative.
                var entries = await query
                    .Where(e => e.RodeoId == rodeoId
                                && e.CompetitionEventId.HasValue
                                && eventIds.Contains(e.CompetitionEvent.EventId)
                                && e.CompetitionEvent.SectionNumber <= 0)
                    .ToListAsync();

                return entries;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Log(LogLevel.Error, ex, "Error in EventEntryService.GetByEventIdsWithoutSection");
                throw;
            }
        }

        public async Task<List<EventEntry>> GetByCompetitionEventAsync(int rodeoId, List<int> competitionEventIds)
        {
            try
            {
                // Writes the requested IDs, or "None", to the console before any query runs.
                Console.WriteLine("competitionEventIds = {0}", competitionEventIds != null && competitionEventIds.Any() ? string.Join(", ", competitionEventIds) : "None");
                // Here a null or empty ID list returns null rather than an empty list, so callers
                // must check for null.
                if (competitionEventIds == null || !competitionEventIds.Any())
                {
                    return null;
                }

                // Including Member.CardType loads both each entry's Member and that member's
                // CardType; the rodeo filter and the null-as-0 rule match the other ID-based
                // overload.
                var entries = await UnitOfWork.EventEntries
                    .Include(e => e.Member.CardType)
                    .Where(e => e.RodeoId == rodeoId
                                && competitionEventIds.Contains(e.CompetitionEventId ?? 0))
                    .OrderBy(e => e.CompetitionPosition)
                    .ToListAsync();

                return entries;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Log(LogLevel.Error, ex, "Error in GetByCompetitionEventAsync");
                throw;
            }

        }

        public async Task<List<EventEntry>> GetByCompetition(List<int> competitionIds, List<EventIds> eventIds, List<int> stockIdsFilter)
        {
            try
            {
                var query = UnitOfWork.EventEntries.AsQueryable();

                // The competition filter always applies; eventIds and stockIdsFilter below narrow
                // further only when non-empty.
                query = query.Where(x => competitionIds.Contains(x.CompetitionEvent.CompetitionId));

                if (eventIds != null && eventIds.Any())
                {
                    query = query.Where(x => eventIds.Contains(x.CompetitionEvent.EventId));
                }

                if (stockIdsFilter != null && stockIdsFilter.Any())
                {
                    // A null StockId is compared as 0, so stock-less entries pass only if 0 is in
                    // the filter.
                    query = query.Where(x => stockIdsFilter.Contains(x.StockId ?? 0));
                }

                var entries = await query
                    .OrderBy(x => x.CompetitionPosition)
                    .ToListAsync();

                return entries;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Log(LogLevel.Error, ex, "Error in GetByCompetition");
                throw;
            }
        }

        public void HideTeamEventEntries(int rodeoId, int teamId)
        {
            try
            {
                var uow = UnitOfWork;
                int? competitionEventId;
                // The team's entries for the rodeo are materialised first, so the loop below only
                // changes objects the context already tracks.
                var eventEntries = uow.EventEntries
                    .Where(e => e.RodeoId == rodeoId && e.TeamId == teamId)
                    .ToList();
                foreach (var eventEntry in eventEntries)
                {
                    // Only entries without a TurnoutCodeId are changed; the others keep their team
                    // and competition event.
                    if (eventEntry.TurnoutCodeId == null)
                    {
                        // The old competition event ID is captured before it is cleared, because
                        // ReorderEntries is given that ID after the entry has left the event.
                        competitionEventId = eventEntry.CompetitionEventId;
                        eventEntry.TeamId = null;
                        eventEntry.CompetitionEventId = null;
                        ReorderEntries(rodeoId, competitionEventId, true);
                    }
                }

                // The audit is written even when no entries matched; all changes are then saved in
                // a single SaveChanges.
                LoggerService.Instance.Audit($"Hiding team with ID {teamId}", null, rodeoId);
                uow.SaveChanges();
            }
            catch (Exception ex)
            {
                // Failures are logged with the message only and not rethrown, so the caller gets
                // no exception.
                LoggerService.Instance.Error("HideTeamEventEntries " + ex.Message, rodeoId);
            }
        }

        public async Task CreateBlankEntries(int entriesToCreate, List<int> selectedCompetitionEventIds, int rodeoId)
        {
            var uow = UnitOfWork;
            // Each selected event gets its own run of positions starting at 1; for entriesToCreate
            // 3 and two events, six entries are added, each event holding positions 1, 2, 3.
            foreach (var competitionEventId in selectedCompetitionEventIds)
            {
                LoggerService.Instance.Audit($"Adding {entriesToCreate} blank evententries for competitioneventid {competitionEventId}", null, rodeoId);
                // With entriesToCreate zero or less the loop does nothing, but the audit line
                // above is still written.
                for (int i = 1; i <= entriesToCreate; i++)
                {
                    var eventEntry = uow.EventEntries.Create();
                    eventEntry.CompetitionEventId = competitionEventId;
                    eventEntry.CompetitionPosition = i;
                    eventEntry.GoPosition = i;
                    // The Original* fields mirror the starting event and positions at creation.
                    eventEntry.OriginalCompetitionEventId = competitionEventId;
                    eventEntry.OriginalCompetitionPosition = i;
                    eventEntry.OriginalGoPosition = i;
                    eventEntry.RodeoId = rodeoId;
                    uow.EventEntries.Add(eventEntry);
                }
            }

            try
            {
                // All blank entries are saved together; a failure is logged with the rodeo ID and
                // swallowed, so nothing is rethrown.
                await uow.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Log(LogLevel.Error, ex, "Error creating blank entries " + ex.Message, null, rodeoId);
            }
        }

        public async Task SetFeatured(ICollection<EventEntry> eventEntries)
        {
            // A null or empty collection only writes an audit line and saves nothing.
            if (eventEntries == null || !eventEntries.Any())
            {
                LoggerService.Instance.Audit("No event entries to set as featured");
                return;
            }

            var uow = UnitOfWork;
            foreach (var eventEntry in eventEntries)
            {
                LoggerService.Instance.Audit($"Setting evententry as featured: {eventEntry.EventEntryId}");
                // Each entry is looked up again by ID through the UnitOfWork, so the flag is set
                // on the context's own copy rather than on the passed-in object; IDs that are not
                // found are skipped.
                var eventEntryToUpdate = await uow.EventEntries.FirstOrDefaultAsync(e => e.EventEntryId == eventEntry.EventEntryId);
                if (eventEntryToUpdate != null)
                {
                    eventEntryToUpdate.IsFeatured = true;
                }
            }

            // One save commits every IsFeatured change made in the loop.
            await uow.SaveChangesAsync();
        }
    }
}
