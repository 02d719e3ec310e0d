using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for ride results: scores, rides, payoffs and day money. AddRides only writes to the
    /// database when doSave is true. Otherwise a later Save call is needed to keep the rides.
    /// </summary>
    public interface IRideResultService : IServiceBase
    {
        /// <summary>
        /// Returns the ride codes, narrowed by the flag to the subset its name refers to when it is
        /// true.
        /// </summary>
        List<RideCode> GetAllRideCodes(bool filterAllExceptDQInj);

        /// <summary>
        /// Determines whether the specified event entry has scores.
        /// </summary>
        /// <param name="eventEntryId">The event entry identifier.</param>
        /// <returns>
        ///   <c>true</c> if the specified event entry has score; otherwise, <c>false</c>.
        /// </returns>
        Task<bool> HasScore(int eventEntryId);

        /// <summary>
        /// Determines whether this instance has qualified rides.
        /// </summary>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="eventid">The eventid.</param>
        /// <returns>
        ///   <c>true</c> if this instance has qualified rides; otherwise, <c>false</c>.
        /// </returns>
        Task<bool> HasQualifiedRides(int rodeoId, EventIds eventid);


        /// <summary>
        /// Reports whether the rodeo event has any rides at all, as opposed to HasQualifiedRides,
        /// which only counts qualified ones.
        /// </summary>
        Task<bool> HasAnyRides(int rodeoId, EventIds eventid);

        /// <summary>
        /// Removes the score.
        /// </summary>
        /// <param name="eventEntryId">The event entry identifier.</param>
        Task RemoveScore(int eventEntryId);

        /// <summary>
        /// Removes the rides.
        /// </summary>
        /// <param name="rides">The rides.</param>
        /// <returns><c>true</c> if succeeded, otherwise <c>false</c></returns>
        Task<bool> RemoveRides(List<RideResult> rides);

        /// <summary>
        /// Updates the rides.
        /// </summary>
        /// <param name="rides">The rides.</param>
        Task UpdateRides(List<RideResult> rides);

        /// <summary>
        /// Adds the rides to the RideResult table, but will not save to the DB
        /// unless the database param is set to true.
        /// </summary>
        /// <param name="rides">The rides.</param>
        /// <param name="doSave">Optiona param to save rides to database.</param>
        Task AddRides(List<RideResult> rides, bool doSave);

        /// <summary>
        /// Saves this instance.
        /// </summary>
        Task Save();

        /// <summary>
        /// Saves the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The service response.</returns>
        Task<ServiceResponse> Save(RideResult item);

        /// <summary>
        /// Gets the specified ride result.
        /// </summary>
        /// <param name="id">The result identifier.</param>
        /// <returns>
        /// The specified <see cref="RideResult" />.
        /// </returns>
        RideResult Get(int id, bool notTracked);

        /// <summary>
        /// Loads the ride results with the given ids. When readOnly is true, the results are meant
        /// for display rather than for saving changes back.
        /// </summary>
        List<RideResult> GetList(List<int> ids, bool readOnly);
        /// <summary>
        /// Returns rides for the listed contestants in the given events. When allRides is supplied,
        /// it can serve as the source of the rides in place of a fresh load.
        /// </summary>
        Task<List<RideResult>> GetRidesForContestant(int rodeoId, List<int> contestantIds, List<EventIds> eventIds, bool onlyCompletedRides = false, List<int> stockIdsFilter = null, List<RideResult> allRides = null);

        /// <summary>
        /// Gets the rides for stock.
        /// </summary>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="stockIds">The list of stock ids to filter on, list should not be null</param>
        /// <param name="competitionEventIdsFilter">The list of competition event identifiers to filter on</param>
        /// <returns>List of <see cref="RideResult" />.</returns>
        Task<List<RideResult>> GetRidesForStock(int rodeoId, List<int> stockIds, List<int> competitionEventIdsFilter);

        /// <summary>
        /// Gets the specified team rides.
        /// </summary>
        /// <param name="teamId">The team identifier.</param>
        /// <returns>The list for <see cref="RideResult" />.</returns>
        Task<List<RideResult>> GetByTeam(int teamId);

        /// <summary>
        /// Gets rides for the given competition event and member.
        /// </summary>
        /// <param name="competitionEventIds">The competition event identifiers.</param>
        /// <param name="memberIds">The member identifiers.</param>
        /// <param name="readOnly"></param>
        /// <returns>
        /// List of rides.
        /// </returns>
        Task<List<RideResult>> GetByCompetitionEvent(List<int> competitionEventIds, List<int> memberIds, bool readOnly = false);

        /// <summary>
        /// Gets rides for the given competition event and member and optionally filter by judges' sheets number.
        /// </summary>
        /// <param name="competitionEventIds">The competition event ids.</param>
        /// <param name="memberIds">The member identifirs.</param>
        /// <param name="readOnly">Return read only objects.</param>
        /// <param name="judgesSheetNumber">The judges' sheets number to filter by.</param>
        /// <returns>List of rides.</returns>
        Task<List<RideResult>> GetByCompetitionEvent(List<int> competitionEventIds, List<int> memberIds, bool readOnly, int? judgesSheetNumber);

        /// <summary>
        /// Gets rides for the given event entry .
        /// </summary>
        /// <param name="eventEntryIds">The event entries identifiers.</param>        
        /// <returns>
        /// List of rides.
        /// </returns>
        Task<List<RideResult>> GetByEventEntries(List<int> eventEntryIds);

        /// <summary>
        /// when saving a competition day, all modified records should be added to 
        /// this collection for saving to the dots.
        /// </summary>
        /// <returns></returns>
        List<object> GetModifiedOrAddedEntities();

        /// <summary>
        /// Saves the payoffs to table.
        /// </summary>
        Task SavePayoffs(List<RideResultPayoffModel> payoffs);

        /// <summary>
        /// Saves the payoffs to table.
        /// </summary>
        Task SaveDayMoneyPayoffs(DayMoneyInfo payoffs, int rodeoId);

        /// <summary>
        /// Update payoffs for standings data.
        /// </summary>
        Task UpdateStandingsPayoff(int rodeoId, List<int> competitionEventIds);

        /// <summary>
        /// Updates the payoffs to include the number of entries per go (for post turnout).
        /// </summary>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="competitionEventIds">The competition event identifiers.</param>
        /// <returns></returns>
        Task UpdateStandingsPayoffPostTurnout(int rodeoId, List<int> competitionEventIds);

        /// <summary>
        /// Get rides by competition event id.
        /// </summary>
        /// <param name="competitionEventIds">The competition event ids.</param>
        /// <returns>List of rides.</returns>
        Task<List<RideResult>> GetByCompetitionEventId(List<int> competitionEventIds);

        /// <summary>
        /// Clears the Payouts for a specific go for the specifed rodeo / event
        /// </summary>
        /// <param name="rodeoId">The Rodeo id.</param>
        /// <param name="eventId">The Event id.</param>
        /// <param name="goNumber">The Go number to clear.</param>
        /// <returns>Task.</returns>
        Task ClearPayoutsForGo(int rodeoId, EventIds eventId, int goNumber);

        /// <summary>
        /// Clears the day money recorded for one competition event, identified by its competition
        /// event id.
        /// </summary>
        Task ClearDayMoney(int compEvtId);

        /// <summary>
        /// Returns every ride result recorded for the rodeo.
        /// </summary>
        Task<List<RideResult>> GetRidesForRodeo(int rodeoId);
    }
}
