using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Reporting;

namespace Jalranor.SecretarySystem.Services
{
    public partial class StandingsService : ServiceBase, IStandingsService
    {
        /// <summary>
        /// Works out the rodeo's all-around: the money each contestant won at the rodeo (go payoff,
        /// ground and day money from the rides, average money from the aggregates, and with whatIf
        /// the average money not yet final), for contestants who competed in at least minEvents
        /// events. Places are ranked by that money, ties sharing a place. With populateStandings the
        /// places are stored as the rodeo's All-Around standings.
        /// </summary>
        public async Task<List<RodeoAllAroundData>> CalcAllAround(int rodeoId, bool populateStandings, bool whatIf, int minEvents)
        {
            var uow = UnitOfWork;

            // Only judges sheet 1 is read, so a ride judged on several sheets is counted once.
            var rides = await uow.Rides
                .Where(r => r.RodeoId == rodeoId && r.JudgesSheetNumber == 1 && r.CompetitionEventId.HasValue)
                .Select(r => new
                {
                    r.MemberId,
                    r.CompetitionEvent.EventId,
                    Payoff = (r.PayoffMoney ?? 0m) + (r.GroundMoney ?? 0m),
                    DayMoney = r.DayMoney ?? 0m
                })
                .ToListAsync();
            var aggregates = await uow.AggregateData
                .Where(a => a.RodeoId == rodeoId)
                .Select(a => new { a.MemberId, a.EventId, a.Place, a.PayoffMoney, a.WhatIfMoney })
                .ToListAsync();

            var memberIds = rides.Select(r => r.MemberId).Distinct().ToList();
            var members = await uow.Members.Where(m => memberIds.Contains(m.MemberId)).ToListAsync();
            var contestantNumbers = await uow.ContestantEvents
                .Where(c => c.RodeoId == rodeoId && memberIds.Contains(c.MemberId))
                .GroupBy(c => c.MemberId)
                .Select(g => new { MemberId = g.Key, ContestantNumber = g.Min(c => c.ContestantNumber) })
                .ToListAsync();

            var allAround = new List<RodeoAllAroundData>();
            foreach (var member in members)
            {
                var memberRides = rides.Where(r => r.MemberId == member.MemberId).ToList();
                var memberAggregates = aggregates.Where(a => a.MemberId == member.MemberId).ToList();
                var eventsCompeted = memberRides.Select(r => r.EventId).Distinct().Count();
                if (eventsCompeted < minEvents)
                {
                    continue;
                }

                var dayMoney = memberRides.Sum(r => r.DayMoney);
                var aggregateMoney = memberAggregates.Sum(a => a.PayoffMoney + (whatIf ? a.WhatIfMoney : 0m));
                allAround.Add(new RodeoAllAroundData
                {
                    MemberId = member.MemberId,
                    RodeoId = rodeoId,
                    WhatIf = whatIf,
                    ContestantNumber = contestantNumbers.FirstOrDefault(c => c.MemberId == member.MemberId)?.ContestantNumber ?? 0,
                    DayMoney = dayMoney,
                    AggregateMoney = aggregateMoney,
                    RodeoEarnings = memberRides.Sum(r => r.Payoff) + dayMoney + aggregateMoney,
                    TotalRodeoEarnings = memberRides.Sum(r => r.Payoff) + dayMoney + aggregateMoney,
                    Fullname = member.GetName(),
                    PublishName = member.PublishName,
                    EventsCompeted = eventsCompeted,
                    EventsWon = memberAggregates.Count(a => a.Place == 1)
                });
            }

            // Only contestants who won money are placed. Earnings of 500, 500 and 300 give places
            // 1, 1 and 3.
            allAround = allAround.Where(a => a.RodeoEarnings > 0).OrderByDescending(a => a.RodeoEarnings).ThenBy(a => a.ContestantName).ToList();
            for (var i = 0; i < allAround.Count; i++)
            {
                allAround[i].Place = i > 0 && allAround[i].RodeoEarnings == allAround[i - 1].RodeoEarnings ? allAround[i - 1].Place : i + 1;
            }

            if (populateStandings)
            {
                var rodeo = await uow.Rodeos.FirstOrDefaultAsync(r => r.RodeoId == rodeoId);
                if (rodeo != null)
                {
                    uow.Standings.RemoveRange(uow.Standings.Where(s => s.RodeoId == rodeoId && s.StandingTypeId == StandingTypeIds.AllAround));
                    uow.Standings.AddRange(allAround.Select(a => new Standing
                    {
                        RodeoId = rodeoId,
                        MemberId = a.MemberId,
                        RodeoSeasonId = rodeo.RodeoSeasonId,
                        StandingTypeId = StandingTypeIds.AllAround,
                        EventId = EventIds.AA,
                        Place = a.Place,
                        Earnings = a.RodeoEarnings
                    }));
                    await uow.SaveChangesAsync();
                }
            }

            return allAround;
        }

        /// <summary>
        /// The rodeo's top money winners over all events, best first, down to the given number of
        /// places (ties share a place). Each row lists the events the contestant won money in and
        /// carries the event of the biggest win.
        /// </summary>
        public async Task<List<TopGunData>> CalcTopGun(int rodeoId, int placeCount, bool whatIf)
        {
            // A member on several teams comes back once per team, so each member and event is
            // taken once.
            var winnings = (await WorldStandingsService.GetWorldStandingsForEvent(rodeoId, new List<EventIds> { EventIds.AA }, true, whatIf))
                .GroupBy(w => new { w.MemberId, w.EventId })
                .Select(g => g.First())
                .Where(w => w.RodeoWinnings > 0)
                .ToList();

            var uow = UnitOfWork;
            var memberIds = winnings.Select(w => w.MemberId).Distinct().ToList();
            var members = await uow.Members.Include(m => m.HometownState).Where(m => memberIds.Contains(m.MemberId)).ToListAsync();
            var events = await uow.Events.ToListAsync();

            var totals = winnings
                .GroupBy(w => w.MemberId)
                .Select(g => new { MemberId = g.Key, Winnings = g.Sum(w => w.RodeoWinnings), Rows = g.OrderByDescending(w => w.RodeoWinnings).ToList() })
                .OrderByDescending(t => t.Winnings)
                .ToList();

            var topGun = new List<TopGunData>();
            for (var i = 0; i < totals.Count; i++)
            {
                var ranking = i > 0 && totals[i].Winnings == totals[i - 1].Winnings ? topGun[i - 1].Ranking : i + 1;
                if (ranking > placeCount)
                {
                    break;
                }

                var member = members.FirstOrDefault(m => m.MemberId == totals[i].MemberId);
                var best = totals[i].Rows.First();
                topGun.Add(new TopGunData
                {
                    Ranking = ranking,
                    MemberId = totals[i].MemberId,
                    ContestantNumber = best.ContestantNumber,
                    Events = string.Join(", ", totals[i].Rows.Select(r => events.FirstOrDefault(e => e.EventId == r.EventId)?.Code ?? r.EventId.ToString())),
                    Winnings = totals[i].Winnings,
                    Fullname = member?.GetName(),
                    PublishName = member?.PublishName,
                    HometownCity = member?.HometownCity,
                    HometownState = member?.HometownState?.Code,
                    EventId = best.EventId
                });
            }

            return topGun;
        }
    }

    public class AddedWinningsStandings
    {
        /// <summary>
        /// Parameterless constructor lets serializers and binders create the record and fill both
        /// properties afterwards.
        /// </summary>
        public AddedWinningsStandings() { }
        /// <summary>
        /// Pairs a member id with an amount; neither value is checked here.
        /// </summary>
        public AddedWinningsStandings(int memberId, decimal amount)
        {
            this.MemberId = memberId;
            this.Amount = amount;
        }
        public int MemberId { get; set; }
        public decimal Amount { get; set; }
    }

}
