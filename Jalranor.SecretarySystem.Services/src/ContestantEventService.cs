/*
 * Reads and changes the contestant events of a rodeo, each a row tying a member to an event, and
 * also checks that member's event entries and rides. Most member queries start from the
 * rodeo-and-member filter built by GetEventsForContestantQuery and add their own includes or event
 * filter on top. Each write method reads UnitOfWork once into a local, changes tracked rows
 * through it and calls SaveChangesAsync on that same object. Add, Delete, BatchDelete and
 * UpdateContestantNumberAsync write an audit entry before they change data.
 */
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    public class ContestantEventService : ServiceBase, IContestantEventService
    {
        /// <summary>
        /// Returns the instance it was given, so after the save the caller sees any key the store
        /// filled in.
        /// </summary>
        public async Task<ContestantEvent> Add(ContestantEvent entity)
        {
            LoggerService.Instance.Audit("Adding contestant event", entity);
            var uow = this.UnitOfWork;
            uow.ContestantEvents.Add(entity);
            await uow.SaveChangesAsync();
            return entity;
        }

        public async Task<List<ContestantEvent>> GetEventsForContestant(int rodeoId, int contestantId)
        {
            // Event is included so GetEventCodesForMemberAsync can read each row's Event.Code
            // after the query has run.
            var query = GetEventsForContestantQuery(rodeoId, contestantId).Include(e => e.Event);
            var events = await query.ToListAsync();
            return events;
        }

        public async Task<bool> HasEvents(int rodeoId, int contestantId)
        {
            // AnyAsync asks the store only whether a row exists, without loading any rows.
            var query = GetEventsForContestantQuery(rodeoId, contestantId);
            var hasEvents = await query.AnyAsync();
            return hasEvents;
        }

        /// <summary>
        /// Runs synchronously with two round trips, Any and then the select. A null Unofficial
        /// value counts as false, as does having no matching row. When several rows match,
        /// FirstOrDefault has no ordering, so which row's flag is returned is not fixed.
        /// </summary>
        public bool IsUnofficial(int rodeoId, int contestantId, EventIds eventId)
        {
            var query = this.UnitOfWork.ContestantEvents
                .Where(x => x.RodeoId == rodeoId
                            && x.MemberId == contestantId
                            && x.EventId == eventId);
            if (query.Any())
            {
                return query.Select(x => x.Unofficial).FirstOrDefault() ?? false;
            }

            return false;
        }

        /// <summary>
        /// Copies only the Unofficial flag from item onto the stored row found by its id, and
        /// ignores every other field of item.
        /// </summary>
        public async Task UpdateUnofficial(ContestantEvent item)
        {
            var uow = this.UnitOfWork;
            var contestantEvent = uow.ContestantEvents.Where(e => e.ContestantEventId == item.ContestantEventId)
                .FirstOrDefault();
            contestantEvent.Unofficial = item.Unofficial;
            await uow.SaveChangesAsync();
        }

        /// <summary>
        /// Fetches the event configuration for the entry's rodeo and the given event. Only a
        /// positive DefaultAppearanceFee leads to a Miscellaneous added-winnings record, which
        /// holds the whole fee; for example, a fee of 25 gives Amount 25. A fee of zero or less
        /// adds nothing.
        /// </summary>
        public async Task AddFees(EventEntry entry, IEventConfigurationService ConfigurationService, EventIds eventId)
        {
            var config = await ConfigurationService.GetEventConfigForRodeoEventAsync(entry.RodeoId, eventId);
            if (config.DefaultAppearanceFee > 0)
            {
                var addedWinnings = new AddedWinnings()
                {
                    AddedWinningsTypeId = AddedWinningsType.Miscellaneous,
                    Amount = config.DefaultAppearanceFee,
                    EventId = eventId,
                    MemberId = entry.MemberId,
                    RodeoId = entry.RodeoId
                };
                await ConfigurationService.UpdateAddedWinnings(addedWinnings);
            }
        }

        /// <summary>
        /// Returns a query that has not run yet and has no includes, so each caller adds what it
        /// needs before running it.
        /// </summary>
        private IQueryable<ContestantEvent> GetEventsForContestantQuery(int rodeoId, int contestantId)
        {
            var query = this.UnitOfWork.ContestantEvents.Where(e => e.RodeoId == rodeoId
                && e.MemberId == contestantId);
            return query;
        }

        /// <summary>
        /// Despite its name, this also filters by member and by event, and it loads Member and
        /// Event with each row.
        /// </summary>
        public async Task<List<ContestantEvent>> GetByRodeoId(int rodeoId, int memberId, EventIds eId)
        {
            var query = GetEventsForContestantQuery(rodeoId, memberId)
                .Include(x => x.Member).Include(x => x.Event).Where(t => t.EventId == eId);

            return await query.ToListAsync();
        }

        /// <summary>
        /// memberIds.Contains becomes an IN list in the query, so an empty list returns no rows.
        /// </summary>
        public async Task<List<ContestantEvent>> GetByMemberIds(int rodeoId, List<int> memberIds)
        {
            var query = this.UnitOfWork.ContestantEvents.Include(x => x.Member)
                                                        .Include(x => x.Event)
                                                        .Where(x => x.RodeoId == rodeoId && memberIds.Contains(x.MemberId));

            return await query.ToListAsync();
        }

        /// <summary>
        /// The contestant events of the team's members whose entries, among the given event entry
        /// ids, put them on the team in this rodeo.
        /// </summary>
        public List<ContestantEvent> GetByTeamId(int rodeoId, int teamId, List<int> eventEntryIds)
        {
            var uow = this.UnitOfWork;
            // teamEntries is left as a query and is not run here. It is nested in the Where below,
            // so the store evaluates it as a subquery, matching each entry's member and the event
            // behind its competition event.
            var teamEntries = uow.EventEntries.Where(e => e.RodeoId == rodeoId && e.TeamId == teamId && eventEntryIds.Contains(e.EventEntryId));

            return uow.ContestantEvents.Include(x => x.Member)
                                       .Include(x => x.Event)
                                       .Where(c => c.RodeoId == rodeoId && teamEntries.Any(e => e.MemberId == c.MemberId && e.CompetitionEvent.EventId == c.EventId))
                                       .ToList();
        }

        public async Task UpdateContestantNumberAsync(int rodeoId, int? memberId, int? contestantNumber)
        {
            // The audit entry is written before the null check, so a call with no number is still
            // logged.
            LoggerService.Instance.Audit($"Updating contestant number {contestantNumber} for memberId: {memberId}");

            if (!contestantNumber.HasValue) return;

            var uow = this.UnitOfWork;
            // Every row for this member in the rodeo gets the same number, so the member carries
            // one contestant number across all their events.
            var contestants = uow.ContestantEvents.Where(e => e.RodeoId == rodeoId && e.MemberId == memberId);
            
            foreach (var contestant in contestants)
                contestant.ContestantNumber = contestantNumber.Value;

            await uow.SaveChangesAsync();
        }

        public async Task<string> GetEventCodesForMemberAsync(int rodeoId, int memberId)
        {
            var eventsForMember = await GetEventsForContestant(rodeoId, memberId);
            // For example, a member in two events with codes A and B gets "A, B", and a member
            // with no events gets an empty string.
            return string.Join(", ", eventsForMember.Select(e => e.Event.Code));
        }

        public async Task<List<ContestantEventDrawModel>> GetForCompetitionEvents(int rodeoId, List<int> competitionEventIds)
        {
            var uow = this.UnitOfWork;
            // A contestant event is kept only when the member has an entry in this rodeo whose
            // competition event is in the list and points to the same event.
            var query = uow.ContestantEvents
                .Include(c => c.Member)
                .Include(c => c.Member.TeamMembers).Include(m => m.Member.TeamMembers.Select(tm => tm.Team))
                .Where(c => c.RodeoId == rodeoId && uow.EventEntries.Any(ee => ee.RodeoId == rodeoId && ee.MemberId == c.MemberId
                    && competitionEventIds.Contains((int)ee.CompetitionEventId) && ee.CompetitionEvent.EventId == c.EventId));

            // The Include calls above load each member's team members and teams, so the team data
            // is picked in memory.
            var results = (await query.ToListAsync())
                .Select(e => new {
                    ContestantEvent = e,
                    TeamMember = e.Member.TeamMembers.FirstOrDefault(tm => tm.Team.RodeoId == rodeoId),
                    Team = e.Member.TeamMembers.FirstOrDefault(tm => tm.Team.RodeoId == rodeoId)?.Team
                });

            // The team member chosen is the first one whose team belongs to this rodeo. When there
            // is none, TeamId and TeamSeq stay null.
            return results
                .Select(e => new ContestantEventDrawModel() {
                    ContestantEvent = e.ContestantEvent
                    , TeamId = e.Team?.TeamId
                    , TeamSeq = e.TeamMember?.SequenceNumber
                })
                .ToList();
        }

        public async Task<int> GetNextContestantNumber(int rodeoId)
        {
            // The cast to int? makes MaxAsync return null for a rodeo with no rows, where a
            // non-nullable max would throw.
            var query = UnitOfWork.ContestantEvents.Where(c => c.RodeoId == rodeoId)
                .MaxAsync(c => (int?)c.ContestantNumber);

            // For example, no rows gives 0 + 1 = 1, and a highest number of 12 gives 13.
            return (await query ?? 0) + 1;

        }

        /// <summary>
        /// Returns true only when a different member in the rodeo already holds the number; the
        /// member's own rows are excluded, so keeping their current number passes.
        /// </summary>
        public async Task<bool> CheckForContestantNumber(int rodeoId, int contestantNumber, int memberId)
        {
            var query = UnitOfWork.ContestantEvents.Where(d => d.ContestantNumber == contestantNumber && d.RodeoId == rodeoId && d.MemberId != memberId);
            var contestantNum = await query.FirstOrDefaultAsync();

            if (contestantNum != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches on the competition event id as passed. A count above zero means at least one
        /// ride exists.
        /// </summary>
        public async Task<bool> HasPointsInEvent(int rodeoId, int? competitionEventId, int memberId)
        {
            return await UnitOfWork.Rides.CountAsync(r => r.RodeoId == rodeoId && 
                                                          r.CompetitionEventId == competitionEventId && 
                                                          r.MemberId == memberId) > 0;
        }

        /// <summary>
        /// This overload matches rides by event type, through each ride's competition event,
        /// instead of by a single competition event id.
        /// </summary>
        public async Task<bool> HasPointsInEvent(int rodeoId, EventIds eventId, int memberId)
        {
            return await UnitOfWork.Rides.Include("CompetitionEvent").CountAsync(r => r.RodeoId == rodeoId &&
                                                                       r.CompetitionEvent.EventId == eventId &&
                                                                       r.MemberId == memberId) > 0;
        }

        /// <summary>
        /// Compares the number of the member's entries with the number of their rides. For example,
        /// 3 entries and 3 rides give true, and 3 entries and 2 rides give false. No entries and no
        /// rides also give true.
        /// </summary>
        public async Task<bool> HasPointsInAllAssignedPerfs(int rodeoId, int memberId)
        {
            var uow = UnitOfWork;
            var entryIdCount = await uow.EventEntries.Where(e => e.RodeoId == rodeoId && e.MemberId == memberId).Select(e => e.EventEntryId).CountAsync();
            var rideResultIdCount = await uow.Rides.CountAsync(r => r.RodeoId == rodeoId && r.MemberId == memberId);
            return entryIdCount == rideResultIdCount;
        }

        public async Task Delete(ContestantEvent contestantEvent)
        {
            LoggerService.Instance.Audit($"Deleting contestant event with id {contestantEvent.ContestantEventId}",contestantEvent);
            var uow = this.UnitOfWork;
            // The row is loaded again by its id, so an instance the unit of work is not tracking
            // can still be removed. An unknown id returns without saving.
            var contestantEventToRemove = uow.ContestantEvents.FirstOrDefault(e => e.ContestantEventId == contestantEvent.ContestantEventId);
            if (contestantEventToRemove == null) return;
            uow.ContestantEvents.Remove(contestantEventToRemove);
            await uow.SaveChangesAsync();
        }

        public async Task BatchDelete(List<ContestantEvent> contestantEvents)
        {
            LoggerService.Instance.Audit($"Deleting contestant events with id(s) {string.Join(", ", contestantEvents.Select(c => c.ContestantEventId))}", contestantEvents);
            var uow = UnitOfWork;
            var ids = contestantEvents.Select(c => c.ContestantEventId).ToList();
            // Ids not found in the store are skipped. An empty list removes nothing, but
            // SaveChangesAsync still runs.
            var toRemove = uow.ContestantEvents.Where(c => ids.Contains(c.ContestantEventId));
            uow.ContestantEvents.RemoveRange(toRemove);
            await uow.SaveChangesAsync();
        }
    }
}
