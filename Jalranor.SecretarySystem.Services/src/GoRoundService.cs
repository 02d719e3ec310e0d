/*
 * Builds the go-round result rows for a report. GetGoRoundData picks competition events, loads
 * their judges-sheet-1 rides untracked, and maps each ride to a GoRoundData row with contestant
 * number and money. It then sorts the rows, labels places and numbers them.
 * ShouldFilterToSelectedPerformance decides, from the event configuration, whether a query without
 * a competition event narrows to one competition. Rows are sorted before AssignPlaceStrings runs,
 * and SortPosition is set last so it follows the final order.
 */
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Reporting;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    public class GoRoundService : ServiceBase, Contracts.IGoRoundService
    {
        /// <summary>
        /// Returns true only when bracket payouts are not all shown and competitionId is positive,
        /// and then only if the event uses brackets or pays by something other than go. Example:
        /// showAll false, competitionId 5, no brackets, PayoffAction.Go gives false; the same with
        /// brackets gives true; competitionId null or 0 always gives false.
        /// </summary>
        public static bool ShouldFilterToSelectedPerformance(bool showAllBracketPayouts, bool hasBrackets, PayoffAction payoffAction, int? competitionId)
        {
            if (showAllBracketPayouts)
            {
                return false;
            }
            int? num = competitionId;
            if (num.HasValue && num.GetValueOrDefault() > 0)
            {
                if (!hasBrackets)
                {
                    return payoffAction != PayoffAction.Go;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The go-round results: one row per ride (judges sheet 1) of the selected sections. With a
        /// competition event, allContestantsInGo takes every section of its competition and go for
        /// the linked events (both sides of team roping); otherwise only that section. Without one,
        /// the events of the selection and the go number (0 for every go) pick the sections, narrowed
        /// to the competition when ShouldFilterToSelectedPerformance says so. Money shows once the
        /// section is complete, or at once with whatIf; showAllContestants false keeps only the rows
        /// that won money. A go with no qualified ride gives one placeholder row.
        /// </summary>
        public async Task<List<GoRoundData>> GetGoRoundData(int rodeoId, EventSelectionIds? eventSelectionId, int? competitionId,
            int? competitionEventId, int goNumber, bool whatIf, bool showAllContestants, bool showWorldEarnings,
            bool allContestantsInGo = true, bool showAllBracketPayouts = true)
        {
            var uow = UnitOfWork;
            // With no selection the list starts empty and grows only through a selected
            // competition event, so the else branch then matches no competition events and no
            // configuration.
            var eventIds = eventSelectionId.HasValue
                ? await uow.EventSelectionLinks.Where(l => l.EventSelectionID == eventSelectionId.Value).Select(l => l.EventID).ToListAsync()
                : new List<EventIds>();

            List<CompetitionEvent> compEvts;
            if (competitionEventId.HasValue)
            {
                var selected = await uow.CompetitionEvents.FirstOrDefaultAsync(ce => ce.CompetitionEventId == competitionEventId.Value);
                if (selected == null)
                {
                    // An unknown competitionEventId returns an empty list rather than the
                    // placeholder row.
                    return new List<GoRoundData>();
                }

                // Adding the selected event keeps it inside the filter below, even when the
                // selection leaves it out or none was given.
                if (!eventIds.Contains(selected.EventId))
                {
                    eventIds.Add(selected.EventId);
                }

                // Siblings share the rodeo, competition and go number of the selected event;
                // without allContestantsInGo the selected event stands alone, whatever rodeoId was
                // passed.
                compEvts = allContestantsInGo
                    ? await uow.CompetitionEvents.Where(ce => ce.RodeoId == rodeoId && ce.CompetitionId == selected.CompetitionId && ce.GoNumber == selected.GoNumber && eventIds.Contains(ce.EventId)).ToListAsync()
                    : new List<CompetitionEvent> { selected };
            }
            else
            {
                compEvts = await uow.CompetitionEvents.Where(ce => ce.RodeoId == rodeoId && eventIds.Contains(ce.EventId) && (goNumber == 0 || ce.GoNumber == goNumber)).ToListAsync();
                // Only the first configuration found among the selected events decides the
                // narrowing, so events with differing bracket or payoff settings follow that one.
                var config = await uow.EventConfigurations.FirstOrDefaultAsync(c => c.RodeoId == rodeoId && eventIds.Contains(c.EventId));
                if (config != null && ShouldFilterToSelectedPerformance(showAllBracketPayouts, config.UseBrackets, config.PayoffActionEnum, competitionId))
                {
                    // A null competitionId never reaches here, since the filter rule needs a
                    // positive value.
                    compEvts = compEvts.Where(ce => ce.CompetitionId == competitionId).ToList();
                }
            }

            var compEvtIds = compEvts.Select(ce => ce.CompetitionEventId).ToList();
            // Read untracked, so money saved by the other services since the last call shows.
            var rides = await uow.Rides.AsNoTracking()
                .Where(r => r.RodeoId == rodeoId && r.JudgesSheetNumber == 1 && r.CompetitionEventId.HasValue && compEvtIds.Contains(r.CompetitionEventId.Value))
                .Include(r => r.CompetitionEvent.Event)
                .Include(r => r.Member.CardType)
                .Include(r => r.Member.HometownState)
                .Include(r => r.Stock.Contractor)
                .Include(r => r.EventEntry.TurnoutData)
                .ToListAsync();

            // A go with no qualified ride gives one placeholder row in place of the rides.
            if (!rides.Any(r => r.QualifedRide()))
            {
                // EventId falls back to the enum default when no competition event was found; the
                // qualified-ride check only chooses the placeholder, so unqualified rides
                // otherwise still get rows.
                return new List<GoRoundData>
                {
                    new GoRoundData { RodeoId = rodeoId, EventId = compEvts.Select(ce => ce.EventId).FirstOrDefault(), LastName = "(* No Qualified Rides *) " }
                };
            }

            var memberIds = rides.Select(r => r.MemberId).Distinct().ToList();
            // Numbers load in one query for all riders and are matched in memory: a ride prefers
            // the number for its own event, falls back to the member's first number in any event
            // of the rodeo, and stays null with none.
            var contestantNumbers = await uow.ContestantEvents
                .Where(c => c.RodeoId == rodeoId && memberIds.Contains(c.MemberId))
                .Select(c => new { c.MemberId, c.EventId, c.ContestantNumber })
                .ToListAsync();

            var roundData = rides.Select(r =>
            {
                // Money is zeroed until the ride's own competition event has all rides complete,
                // unless whatIf; missing amounts count as 0.
                var showMoney = whatIf || r.CompetitionEvent.AllRidesComplete;
                return new GoRoundData
                {
                    RodeoId = r.RodeoId,
                    RideResultId = r.RideResultId,
                    EventEntryId = r.EventEntryId ?? 0,
                    EventType = r.CompetitionEvent.Event?.EventType ?? EventType.Unknown,
                    GoPosition = r.GoPosition,
                    Bracket = r.CompetitionEvent.BracketId,
                    Place = r.Place,
                    TeamId = r.EventEntry?.TeamId ?? 0,
                    LegacyPrefix = r.Member?.CardType?.LegacyPrefix,
                    MemberNumber = r.Member?.MemberNumber ?? 0,
                    ContestantNumber = contestantNumbers.FirstOrDefault(c => c.MemberId == r.MemberId && c.EventId == r.CompetitionEvent.EventId)?.ContestantNumber
                                       ?? contestantNumbers.FirstOrDefault(c => c.MemberId == r.MemberId)?.ContestantNumber,
                    Brand = r.Stock?.Brand,
                    StockName = r.Stock?.Name ?? r.StockName,
                    ContractorInitials = r.Stock?.Contractor?.Initials,
                    TotalScore = r.TotalScore,
                    TotalTime = r.TotalTime,
                    PayoffMoney = showMoney ? r.PayoffMoney ?? 0 : 0,
                    GroundMoney = showMoney ? r.GroundMoney ?? 0 : 0,
                    DayMoney = showMoney ? r.DayMoney ?? 0 : 0,
                    HometownCity = r.Member?.HometownCity,
                    HometownState = r.Member?.HometownState?.Code,
                    FirstName = r.Member?.FirstName,
                    LastName = r.Member?.LastName,
                    NickName = r.Member?.Nickname,
                    MemberId = r.MemberId,
                    EventId = r.CompetitionEvent.EventId,
                    Turnout = r.EventEntry?.TurnoutData
                };
            }).ToList();

            // Filters on the row's TotalMoney, read after the money fields above may have been
            // zeroed.
            if (!showAllContestants)
            {
                roundData = roundData.Where(d => d.TotalMoney > 0).ToList();
            }

            // Any team roping row switches the whole list to team order, even if rows from other
            // events are mixed in.
            var isTeamRoping = roundData.Any(d => d.EventId == EventIds.TRHD || d.EventId == EventIds.TRHL || d.EventId == EventIds.TR);
            // Otherwise placed rows come first by place and unplaced rows last through
            // int.MaxValue; ties go by contestant number, where a null number sorts before any
            // value.
            roundData = isTeamRoping
                ? SortTeamRopingByMinContestantNumber(roundData)
                : roundData.OrderBy(d => d.Place ?? int.MaxValue).ThenBy(d => d.ContestantNumber).ToList();
            AssignPlaceStrings(roundData, isTeamRoping);
            // SortPosition is 1-based and follows the final order, so the third row gets 3.
            for (var i = 0; i < roundData.Count; i++)
            {
                roundData[i].SortPosition = i + 1;
            }

            return roundData;
        }

        private void AssignPlaceStrings(IEnumerable<GoRoundData> roundData, bool isTeamRoping)
        {
            // Only rows with payoff money and a place are labelled; others keep PlaceString unset.
            // Grouping by place lets tied rows share one label.
            IEnumerable<IGrouping<int, GoRoundData>> enumerable = from d in roundData.ToList().Where(d => d.PayoffMoney > decimal.Zero && d.Place.HasValue)
                                                                  group d by d.Place.Value into g
                                                                  orderby g.Key
                                                                  select g;
            foreach (IGrouping<int, GoRoundData> item in enumerable)
            {
                int key = item.Key;
                int count = item.Count();
                string placeString = BuildPlaceString(key, count, isTeamRoping);
                foreach (GoRoundData item2 in item)
                {
                    item2.PlaceString = placeString;
                }
            }
        }

        /// <summary>
        /// Ties outside team roping list the places they span: place 3 shared by 2 rows gives
        /// Range(3, 2), joined as "3/4"; a single row, or any team roping row, gives just "3".
        /// </summary>
        private string BuildPlaceString(int place, int count, bool isTeamRoping)
        {
            if (isTeamRoping || count == 1)
            {
                return place.ToString();
            }
            return string.Join("/", Enumerable.Range(place, count));
        }

        private List<GoRoundData> SortTeamRopingByMinContestantNumber(IEnumerable<GoRoundData> roundData)
        {
            // Rows group by TeamId (rows without an entry share team 0); teams order by their
            // lowest contestant number, nulls ignored unless all are null, which sorts first;
            // within a team the TRHD row comes first, then the rest by EventId.
            return roundData.GroupBy(g => g.TeamId).OrderBy((IGrouping<int, GoRoundData> team) => team.Min((GoRoundData g) => g.ContestantNumber))
                .SelectMany((IGrouping<int, GoRoundData> team) => team.OrderBy((GoRoundData g) => g.EventId == EventIds.TRHD ? 0 : 1).ThenBy((GoRoundData g) => g.EventId)).ToList();
        }
    }
}
