using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Reporting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Services
{
    public class GoRoundService : ServiceBase, Contracts.IGoRoundService
    {
        /// <summary>
        /// Returns true only when bracket payouts are not all shown and a positive competition id
        /// is given; then it filters if brackets exist or a payoff action is set.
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
                    return payoffAction != PayoffAction.None;
                }
                return true;
            }
            return false;
        }

        private void AssignPlaceStrings(IEnumerable<GoRoundData> roundData, bool isTeamRoping)
        {
            // Only paying rows with a place are labelled; ToList materialises the input once so
            // grouping does not re-run a deferred query.
            IEnumerable<IGrouping<int, GoRoundData>> enumerable = from d in roundData.ToList().Where(d => d.PayoffMoney > decimal.Zero && d.Place.HasValue)
                                                                  group d by d.Place.Value into g
                                                                  orderby g.Key
                                                                  select g;
            foreach (IGrouping<int, GoRoundData> item in enumerable)
            {
                int key = item.Key;
                int count = item.Count();
                // Rows tied on the same place share one label, e.g. three ties at place 2 become
                // "2/3/4".
                string placeString = BuildPlaceString(key, count, isTeamRoping);
                foreach (GoRoundData item2 in item)
                {
                    item2.PlaceString = placeString;
                }
            }
        }

        private string BuildPlaceString(int place, int count, bool isTeamRoping)
        {
            // Team roping tie groups keep the single place number, since each team contributes one
            // row per roper and the group size counts ropers, not tied places.
            if (isTeamRoping || count == 1)
            {
                return place.ToString();
            }
            return string.Join("/", Enumerable.Range(place, count));
        }

        private List<GoRoundData> SortTeamRopingByMinContestantNumber(IEnumerable<GoRoundData> roundData)
        {
            // Teams are ordered by their lowest contestant number, and within a team the heading
            // row comes first, then the other events by id.
            return roundData.GroupBy(g => g.TeamId).OrderBy((IGrouping<int, GoRoundData> team) => team.Min((GoRoundData g) => g.ContestantNumber))
                .SelectMany((IGrouping<int, GoRoundData> team) => team.OrderBy((GoRoundData g) => g.EventId == EventIds.TeamRopingHeading ? 0 : 1).ThenBy((GoRoundData g) => g.EventId)).ToList();
        }
    }
}
