/*
 * Builds a list of contestant entries for a rodeo that could serve as replacements, gathered in
 * three batches appended to one list. When an event is given, the events that share its selection
 * group act as a filter: the first batch keeps JALRANOR members' entries outside those events, and
 * the third keeps only team entries inside them. The second batch adds entries in the given event
 * whose member is on no team at the rodeo. The third batch draws members from first-round teams
 * that are only partly turned out.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    public partial class ReplacementService : ServiceBase, IReplacementService
    {
        public async Task<IEnumerable<ContestantEvent>> GetReplacementEventMembersAsync(int rodeoId, int? eventId, int originalMemberId)
        {
            var unitOfWork = this.UnitOfWork;
            var replacementEvents = new List<ContestantEvent>();
            // Stays empty when no event is given, and an empty list turns off the event filters in
            // the first and third batches.
            var eventIds = new List<EventIds>();

            if (eventId.HasValue)
            {
                // Takes the first EventSelectionID group whose links include the given event, and
                // collects every event ID in that group, including the given one.
                eventIds.AddRange(
                    unitOfWork.EventSelectionLinks.GroupBy(esl => esl.EventSelectionID)
                        .Where(g => g.Any(esl => (int?)esl.EventID == eventId))
                        .Take(1)
                        .SelectMany(g => g.Select(esl => esl.EventID)));
            }

            // First batch: the only query awaited here. With linked events it excludes them, so
            // these are JALRANOR entries from other events at the same rodeo.
            replacementEvents.AddRange(await unitOfWork.ContestantEvents
                .Include(ce => ce.Member)
                .Include(ce => ce.Member.CardType)
                .Include(ce => ce.Event)
                .Where(ce => ce.RodeoId == rodeoId &&
                             (int)ce.Member.OrganizationId == (int)OrganizationIds.JALRANOR &&
                             (eventIds.Count() < 1 || !eventIds.Contains(ce.EventId.Value)))
                .ToListAsync());

            var events = unitOfWork.ContestantEvents.Include(ce => ce.Member).Include(ce => ce.Member.CardType).Include(ce => ce.Event);
            var teamMembers = unitOfWork.TeamMembers;

            // This is a left join to TeamMembers on member and rodeo. Keeping rows where TeamMember
            // is null leaves only the entries in this event whose member is on no team at this rodeo.
            var query = events.GroupJoin(
                                      teamMembers,
                                      ce => new { ce.MemberId, ce.RodeoId },
                                      tm => new { tm.MemberId, RodeoId = tm.Team.RodeoId.Value },
                                      (x, y) => new { ContestantEvent = x, TeamMembers = y })
                                  .SelectMany(
                                      x => x.TeamMembers.DefaultIfEmpty(),
                                      (x, y) => new { ContestantEvent = x.ContestantEvent, TeamMember = y })
                                  .Where(ce => ce.ContestantEvent.RodeoId == rodeoId && (int?)ce.ContestantEvent.EventId == eventId && ce.TeamMember == null)
                                  .Select(ee => ee.ContestantEvent)
                                  .ToList();

            // ToList has already run the second query synchronously, so this only appends the
            // results.
            replacementEvents.AddRange(query);

            // Takes only this rodeo's first-round (GoNumber 1) entries, limited to the linked events
            // when any were found. The join to this rodeo's ContestantEvents matches on member only,
            // not on event.
            var eventEntriesJoin = unitOfWork.EventEntries
                .Include(ee => ee.EventTeam)
                .Include(ee => ee.CompetitionEvent)
                .Where(ee => ee.RodeoId == rodeoId && ee.CompetitionEvent.GoNumber == 1 &&
                             (eventIds.Count() < 1 || eventIds.Contains(ee.CompetitionEvent.EventId)))
                .Join(
                    unitOfWork.ContestantEvents.Where(ce => ce.RodeoId == rodeoId),
                    ee => ee.MemberId,
                    ce => ce.MemberId,
                    (ee, ce) => new { ContestantEvent = ce, EventEntry = ee })
                .Include(a => a.ContestantEvent.Member)
                .Include(a => a.ContestantEvent.Member.CardType)
                .Include(a => a.ContestantEvent.Event);

            // Keeps a team only if it has no substitution team, has a JALRANOR member, and has at
            // least one entry with a turnout code but not all of them. It also drops the team if
            // it holds originalMemberId, and zero skips that check. For example, three entries
            // with one turnout code give 1 >= 1 and 1 < 3, so the team is kept. Its two uncoded
            // entries' contestant events are then returned.
            var eventMembers = eventEntriesJoin
                .GroupBy(a => a.EventEntry.EventTeam)
                .Where(a =>
                    a.Key.SubstitutionTeamId == null &&
                    a.Any(ee => (int)ee.ContestantEvent.Member.OrganizationId == (int)OrganizationIds.JALRANOR) &&
                    a.Count(ee => ee.EventEntry.TurnoutCodeId != null) >= 1 &&
                    a.Count(ee => ee.EventEntry.TurnoutCodeId != null) < a.Count() &&
                    (originalMemberId == 0 || !a.Any(ee => ee.ContestantEvent.MemberId == originalMemberId)))
                .SelectMany(a => a.Where(ee => ee.EventEntry.TurnoutCodeId == null).Select(ee => ee.ContestantEvent));

            // The grouped query is deferred and runs synchronously here, during enumeration.
            replacementEvents.AddRange(eventMembers);

            // Duplicates are not removed, so one contestant event can appear in more than one
            // batch.
            return replacementEvents;
        }
    }
}
