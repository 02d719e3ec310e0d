using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Reporting;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for standings, world standings, aggregates and all-around results. The Calc members
    /// compute the figures, and CalcRodeoEventAggregate stores them unless saveData is false.
    /// CalcRodeoEventStandingsPostTurnout is meant for after turnout, once both rounds are done.
    /// </summary>
    public interface IStandingsService : IServiceBase
    {
        /// <summary>
        /// Gets the rodeo event standings.
        /// </summary>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <param name="eventIds">The eventids.</param>
        /// <param name="selectedBrackets"></param>
        /// <param name="selectedCompetitionEventIds"></param>
        /// <returns> rodeo event standings. </returns>
        Task<List<StandingModel>> GetRodeoEventStandings(
            int rodeoId,
            List<EventIds> eventIds,
            List<int> selectedBrackets,
            List<int> selectedGos,
            List<int> selectedCompetitionEventIds,
            bool useMoneyInsteadOfScores = false,
            bool includeWorldStandings = false);

        /// <summary>
        /// Gets the world standings.
        /// </summary>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <param name="eventIds">The eventids.</param>
        /// <returns>world standings.</returns>
        Task<List<WorldStandingModel>> GetWorldStandings(int rodeoId, List<EventIds> eventIds);

        /// <summary>
        /// Gets the world standings.
        /// </summary>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <returns>world standings.</returns>
        Task<List<WorldAllAroundData>> GetWorldAllAroundStandings(int rodeoId);


        /// <summary>
        /// Gets the competition events having the prize money for the given event and go.
        /// </summary>
        /// <param name="competitionEventIds">The competition event id.</param>
        /// <returns></returns>
        Task<List<RideResultPayoffModel>> GetStandingsForCompetitionEvents(List<int> competitionEventIds);

        /// <summary>
        /// Gets the competition events having the prize money for the given event and go.
        /// </summary>
        /// <param name="competitionEventIds">The competition event id.</param>
        /// <returns></returns>
        Task<List<RideResultPayoffModel>> GetStandingsForRelatedCompetitionEvents(int? competitionEventIds);

        /// <summary>
        /// Gets number of events that belong to a related group
        /// of competition events.
        /// </summary>
        /// <param name="competitionEventId"></param>
        /// <returns></returns>
        Task<int> GetEntriesForRelatedCompetitionEvents(int? competitionEventId);

        /// <summary>
        /// Gets the competition events having the prize money for the given event and bracket.
        /// </summary>
        /// <param name="competitionEventIds">The competition event id.</param>
        /// <param name="bracketId">The breaket ids.</param>
        /// <returns></returns>
        Task<List<RideResultPayoffModel>> GetStandingsForCompetitionEvents(List<int> competitionEventIds, int bracketId);

        /// <summary>
        /// Calculate rodeo event standings.
        /// </summary>
        /// <param name="rodeoId">Rodeo id.</param>
        /// <param name="competitionEventIds">Competition event ids.</param>
        /// <returns>Result.</returns>
        Task CalcRodeoEventStandings(int rodeoId, List<int> competitionEventIds);

        /// <summary>
        /// Only calculates finals. This is for after turnout when
        /// we then have both rounds done. If not done after turnout.
        /// </summary>
        /// <param name="rodeoId">Rodeo id.</param>
        /// <param name="competitionEventIds">Competition event ids.</param>
        /// <returns></returns>
        Task CalcRodeoEventStandingsPostTurnout(int rodeoId, List<int> competitionEventIds);

        /// <summary>
        /// Determines whether [is all rides complete for event] [the specified rodeo identifier].
        /// </summary>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="eventId">The event identifier.</param>
        /// <returns>
        ///   <c>true</c> if [is all rides complete for event] [the specified rodeo identifier]; otherwise, <c>false</c>.
        /// </returns>
        Task<bool> AllRidesCompleteForEvent(int rodeoId, EventIds eventId);

        /// <summary>
        /// Reports aggregate/all-around.
        /// </summary>
        /// <param name="rodeoId">Rodeo id.</param>
        /// <param name="eventIds">Filtered events.</param>
        /// <returns>list.</returns>
        Task<List<AggregateData>> CalcRodeoEventAggregate(int rodeoId, List<EventIds> eventIds, bool saveData = true);

        /// <summary>
        /// Gets aggregate standings.
        /// </summary>
        /// <param name="rodeoId">Rodeo id.</param>
        /// <param name="eventIds">Event ids.</param>
        /// <returns>list.</returns>
        Task<List<AggregateData>> GetAggregateStandings(int rodeoId, List<EventIds> eventIds);

        /// <summary>
        /// Reports rodeo all around.
        /// </summary>
        /// <param name="rodeoId">Rodeo id.</param>
        /// <returns>list.</returns>
        Task<List<RodeoAllAroundData>> CalcAllAround(int rodeoId, bool populateStandings, bool whatIf, int minEvents);

        /// <summary>
        /// Reports the rodeo's top money winners.
        /// </summary>
        /// <param name="rodeoId">Rodeo id.</param>
        /// <param name="placeCount">How many places to report.</param>
        /// <returns>list.</returns>
        Task<List<TopGunData>> CalcTopGun(int rodeoId, int placeCount, bool whatIf);

        /// <summary>
        /// Determines if there are any uncompleted go rounds for the specified competition events.
        /// The check is that there are no gate times for the specified competition event.
        /// </summary>
        /// <param name="competitionEventIds">The competition event identifiers.</param>
        /// <returns></returns>
        Task<bool> AllRidesComplete(List<int> competitionEventIds);

        /// <summary>
        /// Saves the aggregate data.
        /// </summary>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="eventIds">The event ids.</param>
        /// <param name="cachedData">The cached data.</param>
        /// <returns></returns>
        Task SaveAggregateDataOnly(int rodeoId, List<EventIds> eventIds, List<AggregateData> cachedData);

        /// <summary>
        /// Determines whether all aggregate events completed.
        /// </summary>
        /// <param name="competitionEventIds">The competition event identifiers of the aggregate.</param>
        /// <returns></returns>
        Task<bool> IsAggregateComplete(List<int> competitionEventIds);
    }
}
