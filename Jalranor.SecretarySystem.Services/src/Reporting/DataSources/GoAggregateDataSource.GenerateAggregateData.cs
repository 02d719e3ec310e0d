/*
 * Builds the rows of a go-round aggregate report for one rodeo and event. The aggregate standings
 * come from the aggregate data service and decide which contestants appear. The members,
 * contestant events, rides, added winnings and team entries of those contestants are then loaded
 * with one query each and matched to each contestant in memory. Rows are filtered, sorted and
 * given a 1-based SortPosition. AssignPlaceStrings runs last, over the sorted list.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources;

public partial class GoAggregateDataSource
{
    /// <summary>
    /// One row per contestant of the selected event's aggregate, as the standings calculation
    /// stored it (with what-if money and incomplete aggregates when whatIf is set), together with
    /// the go-round money won up to asOfGoNumber (every go when 0), added winnings and, when
    /// asked for, the world earnings the contestant came in with. Rows follow the aggregate place;
    /// without showAllContestants only placed contestants are listed.
    /// </summary>
    public static async Task<List<GoAggregateData>> GenerateAggregateData(int? rodeoId, EventSelectionIds? eventSelectionId, bool whatIf,
        bool showAllContestants, bool showWorldEarnings, int competitionId, int asOfGoNumber)
    {
        var result = new List<GoAggregateData>();
        // Without a rodeo there is nothing to look up, so an empty list is returned before any
        // query runs.
        if (!rodeoId.HasValue)
        {
            return result;
        }

        // The one unit of work serves the event lookup and every query below.
        var uow = IoC.Get<ISecretarySystemUnitOfWork>();
        // The selection is resolved to a single event id here, and every query below filters on
        // it.
        var eventId = GetEventId(eventSelectionId, uow);
        var aggregates = await IoC.Get<IAggregateDataService>().GetAggregates(rodeoId.Value, eventId, whatIf);
        // Distinct ids keep the Contains lists short; Entity Framework turns Contains on a local
        // list into an IN clause.
        var memberIds = aggregates.Select(a => a.MemberId).Distinct().ToList();

        var members = await uow.Members.AsNoTracking().Include(m => m.CardType)
            .Where(m => memberIds.Contains(m.MemberId)).ToListAsync();
        var contestantEvents = await uow.ContestantEvents.AsNoTracking()
            .Where(ce => ce.RodeoId == rodeoId && ce.EventId == eventId && memberIds.Contains(ce.MemberId)).ToListAsync();
        // Only member id and payoff are projected, so the sum per contestant is done in memory.
        // With asOfGoNumber 3, rides of gos 1 to 3 count; with 0 the go condition is always true.
        var rides = await uow.Rides.AsNoTracking()
            .Where(r => r.RodeoId == rodeoId && r.CompetitionEvent.EventId == eventId && memberIds.Contains(r.MemberId) &&
                        (asOfGoNumber == 0 || r.CompetitionEvent.GoNumber <= asOfGoNumber))
            .Select(r => new { r.MemberId, r.PayoffMoney })
            .ToListAsync();
        // Winnings without a member are filtered out before MemberId.Value is read in the
        // projection.
        var addedWinnings = await uow.AddedWinnings.AsNoTracking()
            .Where(w => w.RodeoId == rodeoId && w.EventId == eventId && w.MemberId.HasValue && memberIds.Contains(w.MemberId.Value))
            .Select(w => new { MemberId = w.MemberId.Value, w.Amount })
            .ToListAsync();
        // Only entries with both a team and a member are kept. A contestant with several such
        // entries takes the first team id found, and one with none gets 0 from FirstOrDefault.
        var teams = await uow.EventEntries.AsNoTracking()
            .Where(e => e.RodeoId == rodeoId && e.CompetitionEvent.EventId == eventId && e.TeamId.HasValue && e.MemberId.HasValue && memberIds.Contains(e.MemberId.Value))
            .Select(e => new { MemberId = e.MemberId.Value, TeamId = e.TeamId.Value })
            .ToListAsync();

        // Unplaced contestants have a null Place and are dropped unless showAllContestants is set.
        foreach (var aggregate in aggregates.Where(a => showAllContestants || a.Place.HasValue))
        {
            // A missing member or contestant event does not drop the row: names stay null and
            // numbers fall back to 0.
            var member = members.FirstOrDefault(m => m.MemberId == aggregate.MemberId);
            var contestantEvent = contestantEvents.FirstOrDefault(ce => ce.MemberId == aggregate.MemberId);
            // AggregateMoney takes the what-if amount when whatIf is set and the paid amount
            // otherwise. World earnings are 0 unless asked for. SummaryScore keeps up to three
            // decimals without trailing zeros, e.g. 152.5 prints as 152.5 and 80 as 80.
            result.Add(new GoAggregateData
            {
                EventId = eventId,
                MemberId = aggregate.MemberId,
                ContestantNumber = contestantEvent?.ContestantNumber ?? 0,
                ContestantName = member?.GetName(),
                LegacyPrefix = member?.CardType?.LegacyPrefix,
                MemberNumber = member?.MemberNumber ?? 0,
                AggregatePlace = aggregate.Place,
                AggregateMoney = whatIf ? aggregate.WhatIfMoney : aggregate.PayoffMoney,
                AggregateGround = aggregate.GroundMoney,
                PayoffMoney = rides.Where(r => r.MemberId == aggregate.MemberId).Sum(r => r.PayoffMoney ?? 0m),
                AddedWinnings = addedWinnings.Where(w => w.MemberId == aggregate.MemberId).Sum(w => w.Amount),
                BaseWorldEarnings = showWorldEarnings ? contestantEvent?.InitialWorldEarnings ?? 0m : 0m,
                TeamId = teams.Where(t => t.MemberId == aggregate.MemberId).Select(t => t.TeamId).FirstOrDefault(),
                SummaryScore = aggregate.SummaryScore.ToString("0.###"),
                NumberScores = aggregate.NumberScores
            });
        }

        // Placed contestants first by place, then the rest by how many scores they have.
        result = result
            .OrderBy(r => r.AggregatePlace ?? int.MaxValue)
            .ThenByDescending(r => r.NumberScores)
            .ThenBy(r => r.ContestantNumber)
            .ToList();
        // SortPosition is set after sorting, so it follows place, score count and contestant
        // number, starting at 1.
        for (var i = 0; i < result.Count; i++)
        {
            result[i].SortPosition = i + 1;
        }

        // The flag passed in is true only for the TR, TRHD and TRHL events.
        AssignPlaceStrings(result, eventId == EventIds.TR || eventId == EventIds.TRHD || eventId == EventIds.TRHL);
        return result;
    }
}
