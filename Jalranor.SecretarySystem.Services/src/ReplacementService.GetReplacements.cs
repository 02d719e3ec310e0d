/*
 * Gathers candidate replacement contestants for one rodeo as a list of ContestantEvent rows,
 * optionally narrowed to the group of events that share an event selection with EventId. Up to
 * four sources are appended to one list in order: contestant events filtered according to
 * hasRides, members registered as replacement contestants, unturned-out members of partly
 * turned-out teams, and, with showAll, the remaining non-TD, non-GoatTying contestant events of
 * JALRANOR members. The list is never deduplicated, so one member can appear more than once.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services
{
    public partial class ReplacementService : ServiceBase, IReplacementService
    {
        #region Public Methods

        /// <summary>
        /// With a null EventId, EventIds stays empty and every event filter below that tests
        /// EventIds.Count lets all events through.
        /// </summary>
        public async Task<IEnumerable<ContestantEvent>> GetReplacements(int rodeoId, Jalranor.Common.Enum.EventIds? EventId, bool showReplacements, bool hasRides, bool showAll, int originalMemberId)
        {
            var EventIds = new List<Jalranor.Common.Enum.EventIds>();
            var notSameEventIds = new List<Jalranor.Common.Enum.EventIds>();
            var uow = this.UnitOfWork;

            if (EventId.HasValue)
            {
                // The first event selection that contains EventId supplies the whole group; e.g.
                // if selection 5 links events A and B and EventId is A, EventIds becomes [A, B].
                EventIds = uow.EventSelectionLinks.GroupBy(esl => esl.EventSelectionID).Where(g => g.Any(esl => esl.EventID == EventId)).FirstOrDefault().Select(g => g.EventID).ToList();
            }

            var contestantEvents = new List<ContestantEvent>();

            if (hasRides)
            {
                // With rides, events in the selected group are excluded rather than kept, so only
                // the contestants' other events are listed.
                contestantEvents.AddRange(await uow.ContestantEvents
                                        .Include(ce => ce.Member)
                                        .Include(ce => ce.Member.CardType)
                                        .Include(ce => ce.Event)
                                        .Where(ce => ce.RodeoId == rodeoId &&
                                                     (EventIds.Count < 1 || !EventIds.Contains(ce.EventId.Value)))
                                        .ToListAsync());
            }
            else
            {
                // TD and GoatTying are dropped from the group, so if EventIds held only those two,
                // notSameEventIds is empty and the query below matches nothing even though
                // EventIds.Count is nonzero.
                notSameEventIds = EventIds.Where(m => !(m == Jalranor.Common.Enum.EventIds.GoatTying || m == Jalranor.Common.Enum.EventIds.TD)).ToList();

                var res1 = uow.ContestantEvents
                                   .Include(ce => ce.Member)
                                   .Include(ce => ce.Member.CardType)
                                   .Include(ce => ce.Event)
                            .Where(ce => ce.RodeoId == rodeoId &&
                                         ce.MemberId != originalMemberId && (EventIds.Count < 1 || notSameEventIds.Contains(ce.EventId.Value)));

                // This left join keeps every contestant event, pairing it with the member's
                // membership in a team of the same rodeo when one exists and with null otherwise.
                var teamMemberLeft = from ce in res1
                                     join tm in uow.TeamMembers
                                                            .Include(tm => tm.Team)
                                             on new { MemberId = ce.MemberId, RodeoId = ce.RodeoId } equals new { MemberId = tm.MemberId, RodeoId = tm.Team.RodeoId.Value } into teamMember
                                     from tm in teamMember.DefaultIfEmpty()
                                     select new { ContestantEvent = ce, TeamMember = tm };

                // Keeping only rows with a null TeamMember leaves contestants who belong to no
                // team in this rodeo.
                contestantEvents.AddRange((from ce in teamMemberLeft
                                           where ce.TeamMember == null && ce.ContestantEvent.MemberId != originalMemberId
                                           select ce.ContestantEvent).ToList());
            }

            if (showReplacements)
            {
                var replacement = uow.ReplacementContestants
                            .Include(rco => rco.Member)
                            .Where(rco => rco.RodeoId == rodeoId);

                var joined = from rco in replacement
                             join m in uow.Members
                                 on rco.MemberId equals m.MemberId
                             select new { Member = m };

                var wr = from w in joined
                         where w.Member.OrganizationId == OrganizationIds.JALRANOR && w.Member.MemberId != originalMemberId
                         select w.Member;
                foreach (var m in wr)
                {
                    // Each matching replacement member gets a new, unsaved ContestantEvent with
                    // number 0 and no EventId or Event set; enumerating wr in this loop runs the
                    // query synchronously.
                    contestantEvents.Add(new ContestantEvent
                    {
                        Member = m,
                        MemberId = m.MemberId,
                        ContestantNumber = 0,
                        RodeoId = rodeoId
                    });
                }
            }

            // Entries are matched to the event group through their CompetitionEvent's EventId, not
            // through a contestant event.
            var er = from ee in uow.EventEntries.Include(ee => ee.EventTeam)
                                                            .Include(ee => ee.CompetitionEvent)
                     where ee.RodeoId == rodeoId && ee.MemberId != originalMemberId && (EventIds.Count < 1 || EventIds.Contains((ee.CompetitionEvent.EventId)))
                     select ee;

            // Joining on MemberId alone pairs each entry with every contestant event the member
            // has in the rodeo, so a member with two contestant events yields two rows per entry,
            // and the turnout counts below count these rows rather than distinct entries.
            var joined2 = from er2 in er
                          join ce in uow.ContestantEvents.Where(c => c.RodeoId == rodeoId)
                              on er2.MemberId equals ce.MemberId
                          select new { ContestantEvent = ce, EventEntry = er2 };
            var cer = joined2
                    .Include(a => a.ContestantEvent.Member)
                    .Include(a => a.ContestantEvent.Member.CardType)
                    .Include(a => a.ContestantEvent.Event)
                    .Include(a => a.EventEntry.EventTeam);
            // A team qualifies when it has no substitution team and some but not all entries
            // turned out, e.g. 1 of 2; teams holding the original member are left out.
            // Contestant events in EventId are left out; with no EventId, each one with an event is kept.
            var re = from ce in cer
                     group ce by ce.EventEntry.EventTeam into grouped
                     where grouped.Key.SubstitutionTeamId == null
                        && grouped.Count(ee => ee.EventEntry.TurnoutCodeId != null) >= 1
                        && grouped.Count(ee => ee.EventEntry.TurnoutCodeId != null) < grouped.Count()
                        && (originalMemberId == 0
                        || !grouped.Any(ee => ee.ContestantEvent.MemberId == originalMemberId))
                     from e in grouped.Where(ee => ee.EventEntry.TurnoutCodeId == null && ee.ContestantEvent.EventId != EventId).Select(ee => ee.ContestantEvent).Distinct()
                     select e;
            // AddRange enumerates re, which is when the grouped query actually runs.
            contestantEvents.AddRange(re);

            if (showAll)
            {
                // ids is the same list as contestantEvents, not a copy, and memberIds is lazy; it
                // is read when trIds.AddRange runs, so it holds only the members gathered before
                // this block.
                List <ContestantEvent> ids = contestantEvents;
                var memberIds = ids.Select(m => m.MemberId);
                // trIds collects members entered in TD or GoatTying in this rodeo; together with
                // the members already gathered, it marks who the next query skips.
                var trIds = await uow.ContestantEvents
                    .Where(ce => ce.RodeoId == rodeoId && (ce.EventId == Jalranor.Common.Enum.EventIds.TD || ce.EventId == Jalranor.Common.Enum.EventIds.GoatTying))
                    .Select(ce => ce.MemberId).ToListAsync();

                trIds.AddRange(memberIds);

                // Every other contestant event of a JALRANOR member who is not in trIds is added,
                // so a member with several such events adds several rows.
                var wr = from ce in uow.ContestantEvents.Include(ce => ce.Member)
                         where ce.RodeoId == rodeoId &&
                               ce.EventId != Jalranor.Common.Enum.EventIds.TD &&
                               ce.EventId != Jalranor.Common.Enum.EventIds.GoatTying &&
                               !trIds.Contains(ce.MemberId)
                            && ce.Member.OrganizationId == OrganizationIds.JALRANOR
                         select ce;

                contestantEvents.AddRange(wr);
            }

            // Rows come back in the order the sources were appended.
            return contestantEvents;
        }

        #endregion
    }
}
