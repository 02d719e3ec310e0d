/*
 * Builds scoring line items for a set of competition events in one rodeo. GetPoints resolves the
 * competition events through the competition event service. It then loads event entries, team
 * members, contestant events, rides and event configurations from the inherited unit of work,
 * optionally narrowed to one member. Entries are grouped per team or per single contestant, and
 * stock names and brands are overlaid from the caller's stock list. One PointsLineItemModel is
 * produced per judges sheet, and the finished list is sorted by a key chosen from its first item.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// GetPoints reads through CompetitionEventService and the UnitOfWork inherited from
    /// ServiceBase; no state is kept between calls.
    /// </summary>
    public class PointsService : ServiceBase, IPointsService
    {
        public PointsService(IEventService eventService, ICompetitionEventService competitionEventService)
        {
            this.EventService = eventService;
            this.CompetitionEventService = competitionEventService;
        }

        private IEventService EventService { get; }
        private ICompetitionEventService CompetitionEventService { get; }

        /// <summary>
        /// A null memberId loads every member; readOnly is passed both to the service lookup and to
        /// each AsNoTrackingIf. A null or empty competitionEventIds returns an empty list without
        /// touching the data store.
        /// </summary>
        public async Task<List<PointsLineItemModel>> GetPoints(List<int> competitionEventIds, List<RodeoStock> stockList, int? memberId, bool readOnly)
        {
            var list = new List<PointsLineItemModel>();

            if (competitionEventIds != null && competitionEventIds.Any())
            {
                var eventResults = await this.CompetitionEventService.GetList(competitionEventIds, readOnly, false);
                // The rodeo is taken from the first competition event, so all requested events are
                // treated as belonging to that rodeo. When the service returns nothing, eventIds
                // is empty and rodeoId is 0.
                var eventIds = (eventResults != null && eventResults.Any() ? eventResults.Select(x => x.EventId).ToList() : new List<EventIds>());
                var rodeoId = (eventResults != null && eventResults.Any()) ? eventResults.First().RodeoId : 0;

                var uow = UnitOfWork;
                // Ordering by CompetitionPosition decides which entry of a team is met first in
                // the loop below and so represents the team. A null CompetitionEventId is compared
                // as 0.
                var eventEntries = uow
                    .EventEntries
                    .Include(x => x.Rodeo)
                    .Include(x => x.CompetitionEvent)
                    .Include(x => x.CompetitionEvent.Event)
                    .Include(x => x.EventTeam)
                    .Include(x => x.Member)
                    .Include(x => x.TurnoutData)
                    .Include(x => x.Stock)
                    .Include(x => x.Stock.Contractor)
                    .Where(x => (competitionEventIds.Contains(x.CompetitionEventId ?? 0))
                            && (memberId == null || x.MemberId == memberId))
                    .AsNoTrackingIf(readOnly)
                    .OrderBy(o => o.CompetitionPosition)
                    .ToList();

                // Only positive team ids count; entries with a null or zero TeamId are treated as
                // individual entries.
                var teamIds = eventEntries != null && eventEntries.Any()
                    ? eventEntries
                        .Where(x => x.TeamId > 0)
                        .Select(x => x.TeamId.GetValueOrDefault())
                        .Distinct()
                        .ToList()
                    : new List<int>();

                var teamMembers = teamIds != null && teamIds.Any()
                    ? uow
                        .TeamMembers
                        .Include(x => x.Member)
                        .Where(x => teamIds.Contains(x.TeamId))
                        .AsNoTrackingIf(readOnly)
                        .ToList()
                    : new List<TeamMember>();

                // Left as a query, so it runs again at each First() call inside the entry loop.
                var eventConfigurations = uow
                    .EventConfigurations
                    .Where(x => x.RodeoId == rodeoId
                            && eventIds.Contains(x.EventId));

                // If no loaded team member belongs to one of the requested events, all team data
                // is dropped and every entry is handled as an individual.
                if (!teamMembers.Any(t => eventIds.Contains(t.EventId)))
                {
                    teamIds = new List<int>();
                    teamMembers = new List<TeamMember>();
                }

                var contestants = uow
                    .ContestantEvents
                    .Include(x => x.Event)
                    .Include(x => x.Member)
                    .Where(x => x.RodeoId == rodeoId
                            && (memberId == null || x.MemberId == memberId)
                            && eventIds.Contains(x.EventId ?? 0))
                    .AsNoTrackingIf(readOnly)
                    .ToList() ?? new List<ContestantEvent>();

                var rideResults = uow
                    .Rides
                    .Include(x => x.RideCode)
                    .Include(x => x.Member)
                    .Include(x => x.CompetitionEvent)
                    .Include(x => x.Stock)
                    .Include(x => x.RerideCode)
                    .Include(x => x.Rodeo)
                    .Where(x => x.RodeoId == rodeoId
                            && (memberId == null || x.MemberId == memberId)
                            && competitionEventIds.Contains(x.CompetitionEventId ?? 0))
                    .AsNoTrackingIf(readOnly)
                    .ToList() ?? new List<RideResult>();

                // Despite its name, this collects team ids whose line items have already been
                // built.
                var entryIds = new List<int>();

                if (eventEntries.Count > 0)
                {
                    foreach (var eventEntry in eventEntries)
                    {
                        // A later entry of an already handled team is skipped, so each team yields
                        // one group of line items, built from its first entry in position order.
                        if (eventEntry.MemberId != null && eventEntry.TeamId != null && entryIds.Contains(eventEntry.TeamId.Value))
                            continue;

                        var findMembers = eventEntry.TeamId > 0 ? teamMembers.Where(x => x.TeamId == eventEntry.TeamId.Value).ToList() : new List<TeamMember>();

                        // The entry's own member is added as a synthetic TeamMember when the team
                        // has no loaded members or does not list that member. Example: a team with
                        // two loaded members that omits the entry's member gets it as
                        // SequenceNumber 3; an individual entry gets a one-item list with
                        // SequenceNumber 1.
                        if (findMembers.Count == 0 || findMembers.Count(x => x.MemberId == eventEntry.MemberId) == 0)
                        {
                            if (findMembers == null)
                                findMembers = new List<TeamMember>();

                            findMembers.Add(new TeamMember
                            {
                                Member = eventEntry.Member,
                                MemberId = eventEntry.MemberId ?? 0,
                                EventId = eventEntry.CompetitionEvent.EventId,
                                Event = eventEntry.CompetitionEvent.Event,
                                Team = eventEntry.EventTeam,
                                TeamId = eventEntry.TeamId ?? 0,
                                SequenceNumber = findMembers == null || !findMembers.Any() ? 1 : findMembers.Count() + 1,
                                TeamMemberId = 0,
                            });
                        }

                        var findMemberIds = findMembers != null && findMembers.Count > 0 ? findMembers.Select(x => x.MemberId).ToList() : new List<int>();

                        if (eventEntry.TeamId > 0)
                            entryIds.Add(eventEntry.TeamId.Value);

                        // Contestant events, entries and rides are gathered for every member of
                        // the group, not just the current entry's member.
                        var contestantEvents = contestants.Where(x => findMemberIds.Contains(x.MemberId)).ToList();

                        List<EventEntry> findEventEntries;
                        // A non-null TeamId, including 0, keeps only entries in that same team;
                        // otherwise the member's entries across all requested competition events
                        // are taken.
                        if (eventEntry.TeamId != null)
                        {
                            findEventEntries = eventEntries.Where(x => findMemberIds.Contains(x.MemberId ?? 0) && x.TeamId == eventEntry.TeamId.Value).ToList();
                        }
                        else
                        {
                            findEventEntries = eventEntries.Where(x => findMemberIds.Contains(x.MemberId ?? 0)).ToList();
                        }

                        var findRideResults = rideResults.Where(x => findMemberIds.Contains(x.MemberId)).ToList();

                        // A separate database query per entry, limited to this one entry's reride
                        // history that was not declined.
                        var memberRerideHistory = (from e in uow.EventEntries
                                                   join rh in uow.RerideHistories
                                                   on e.EventEntryId equals rh.EventEntryId
                                                   where e.EventEntryId == eventEntry.EventEntryId && findMemberIds.Contains(e.MemberId ?? 0) && rh.WasDeclined == false
                                                   select rh).Distinct()
                                  .Include(x => x.Stock)
                                  .Include(x => x.Stock.Contractor);

                        var findRerideHistory = memberRerideHistory.ToList();

                        // Name and Brand come from the matching stockList item by rodeo, stock and
                        // event; without a match the loaded values stay. stockList must be
                        // non-null once any entry, ride or reride has stock.
                        foreach (var findEventEntry in findEventEntries.Where(findEventEntry => findEventEntry.Stock != null))
                        {
                            findEventEntry.Stock.Name = stockList.FirstOrDefault(s => s.RodeoId == findEventEntry.RodeoId
                                                                                      && s.StockId == findEventEntry.StockId
                                                                                      && s.EventId == findEventEntry.CompetitionEvent.EventId)?.Name ?? findEventEntry.Stock.Name;
                            findEventEntry.Stock.Brand = stockList.FirstOrDefault(s => s.RodeoId == findEventEntry.RodeoId
                                                                                      && s.StockId == findEventEntry.StockId
                                                                                      && s.EventId == findEventEntry.CompetitionEvent.EventId)?.Brand ?? findEventEntry.Stock.Brand;
                        }

                        foreach (var findRide in findRideResults.Where(findRide => findRide.Stock != null))
                        {
                            findRide.Stock.Name = stockList.FirstOrDefault(s => s.RodeoId == findRide.RodeoId
                                                                                && s.StockId == findRide.StockId
                                                                                && s.EventId == findRide.CompetitionEvent.EventId)?.Name ?? findRide.Stock.Name;
                            findRide.Stock.Brand = stockList.FirstOrDefault(s => s.RodeoId == findRide.RodeoId
                                                                                && s.StockId == findRide.StockId
                                                                                && s.EventId == findRide.CompetitionEvent.EventId)?.Brand ?? findRide.Stock.Brand;
                        }

                        // Reride history has no competition event here, so the match uses only the
                        // rodeo and the stock id.
                        foreach (var rerideHistory in findRerideHistory.Where(rerideHistory => rerideHistory.Stock != null))
                        {
                            rerideHistory.Stock.Name = stockList.FirstOrDefault(s => s.RodeoId == rodeoId
                                                                                && s.StockId == rerideHistory.StockId)?.Name ?? rerideHistory.Stock.Name;
                            rerideHistory.Stock.Brand = stockList.FirstOrDefault(s => s.RodeoId == rodeoId
                                                                                && s.StockId == rerideHistory.StockId)?.Brand ?? rerideHistory.Stock.Brand;
                        }

                        // First() throws InvalidOperationException when no configuration matches
                        // rodeoId and eventIds, so a configuration is required once any entry is
                        // found. Only the first configuration's count is used for every entry.
                        var totalJudgesSets = eventConfigurations.First().LeftRightJudgesSets;

                        // One line item per judges sheet, numbered from 1; a count of 0 or less
                        // produces none for this entry. Rides are split by JudgesSheetNumber,
                        // while entries, contestant events and reride history are shared by all
                        // sheets.
                        for (int i = 1; i <= totalJudgesSets; i++)
                        {
                            var pointsLineItem = new PointsLineItemModel()
                            {
                                ContestantEvents = contestantEvents,
                                EventEntries = findEventEntries,
                                Rides = findRideResults.Where(x => x.JudgesSheetNumber == i).ToList(),
                                RerideHistories = findRerideHistory,
                                Team = eventEntry.EventTeam != null ? eventEntry.EventTeam : new Team(),
                                JudgesSheet = i,
                            };

                            // A sheet is dropped when the model reports ride points, the entry has
                            // a team and that team's group holds a single member.
                            if (pointsLineItem.HasRidePoints && findMembers.Count == 1 && eventEntry.EventTeam != null)
                                continue;

                            // For a real team the same Team object is shared by all of the entry's
                            // sheets, so its Members is set to the same list each time.
                            pointsLineItem.Team.Members = findMembers;
                            list.Add(pointsLineItem);
                        }
                    }
                }

                // The sort key is chosen from the first item alone and then applied to every item.
                // LINQ ordering is stable, so ties keep the earlier order.
                if (list.Any())
                {
                    if (list.First().FirstEventEntry != null)
                    {
                        // A positive SectionNumber on the first item groups the list by section
                        // before position; otherwise position and sheet alone decide.
                        if (list.First().FirstEventEntry.SectionNumber > 0)
                        {
                            list = list
                                .OrderBy(x => x.FirstEventEntry.SectionNumber)
                                .ThenBy(x => x.FirstEventEntry.CompetitionPosition)
                                .ThenBy(x => x.JudgesSheet)
                                .ToList();
                        }
                        else
                        {
                            list = list
                                .OrderBy(x => x.FirstEventEntry.CompetitionPosition)
                                .ThenBy(x => x.JudgesSheet)
                                .ToList();
                        }
                    }
                    else if (list.First().Team != null)
                    {
                        // Items built above always get a Team, a new empty one for individuals, so
                        // this branch is reached when the first item has no FirstEventEntry.
                        list = list
                            .OrderBy(x => x.Team.Number)
                            .ThenBy(x => x.JudgesSheet)
                            .ToList();
                    }
                    else if (list.First().FirstContestantEvent != null)
                    {
                        // Reached only when the first item has neither a FirstEventEntry nor a
                        // Team; the list is then ordered by contestant number and judges sheet.
                        list = list
                            .OrderBy(x => x.FirstContestantEvent.ContestantNumber)
                            .ThenBy(x => x.JudgesSheet)
                            .ToList();
                    }
                }
            }

            // Empty when there are no competition events or no matching event entries; otherwise
            // items are ordered as chosen above.
            return list;
        }
    }
}
