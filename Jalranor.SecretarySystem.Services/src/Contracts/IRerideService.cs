using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for reride entries, reride codes and reride history. Several members return true or
    /// false rather than throwing, so callers have to check the result. Delete is synchronous and
    /// has no result, while the Save method reports whether writing the changes succeeded.
    /// </summary>
    public interface IRerideService : IServiceBase
    {
        /// <summary>
        /// Saves all changes to database.
        /// </summary>
        /// <returns><c>true</c> if succeeded, otherwise <c>false</c>.</returns>
        Task<bool> Save();

        /// <summary>
        /// Deletes a specified instance of <see cref="RerideEntry"/>.
        /// </summary>
        /// <param name="rerideEntryId">Id of an entity to be deleted.</param>
        void Delete(int rerideEntryId);

        /// <summary>
        /// Deletes a list of RerideEntry.
        /// </summary>
        /// <param name="rerideEntryIds">A list of RerideEntry to be deleted.</param>
        Task DeleteRangeAsync(IEnumerable<int> rerideEntryIds);

        /// <summary>
        /// Adds a new instance of <see cref="RerideEntry" />.
        /// </summary>
        /// <param name="reride">New entity to be saved.</param>
        /// <returns>Boolean task.</returns>
        Task<bool> AddNew(RerideEntry reride);

        /// <summary>
        /// Update reride order.
        /// </summary>
        /// <param name="rerideId">Reride identifier.</param>
        /// <param name="rerideNumber">Reride number.</param>
        /// <returns>Boolean task.</returns>
        Task<bool> UpdateRerideOrder(int rerideId, int rerideNumber);

        /// <summary>
        /// Updates a specified instance of <see cref="RerideHistory" />.
        /// </summary>
        /// <param name="reride">Entity to be updated.</param>
        /// <returns><c>true</c> if succeeded, otherwise <c>false</c></returns>
        Task<bool> UpdateRerideHistory(RerideHistory reride);

        /// <summary>
        /// Deletes a specified instance of <see cref="RerideHistory" />.
        /// </summary>
        /// <param name="histories">List of reride history entries to be deleted.</param>
        /// <returns><c>true</c> if succeeded, otherwise <c>false</c></returns>
        Task<bool> DeleteRerideHistory(List<RerideHistory> histories);

        /// <summary>
        /// Declines the specified instances of <see cref="RerideHistory" />.
        /// </summary>
        /// <param name="reride">List of reride history entries to be declined.</param>
        /// <returns><c>true</c> if succeeded, otherwise <c>false</c></returns>
        Task<bool> DeclineReride(List<RerideHistory> reride);

        /// <summary>
        /// Adds a list of new instances of <see cref="RerideHistory" />.
        /// </summary>
        /// <param name="rerideHistoryEntries">The entities to be saved.</param>
        /// <returns><c>true</c> if succeeded, otherwise <c>false</c></returns>
        Task<bool> AddRerideHistories(List<RerideHistory> rerideHistoryEntries);

        /// <summary>
        /// Gets the specified reride by identifier.
        /// </summary>
        /// <param name="rerideEntryId">Entity identifier.</param>
        /// <returns>Instance of <see cref="RerideEntry" />.</returns>
        RerideEntry GetById(int rerideEntryId);

        /// <summary>
        /// Gets all reride codes.
        /// </summary>
        /// <returns>List of <see cref="RerideCode" />.</returns>
        List<RerideCode> GetAllRerideCodes();

        /// <summary>
        /// Gets all reride codes for event.
        /// </summary>
        /// <param name="eventIds">Event identifiers.</param>
        /// <returns>List of <see cref="RerideCode" />.</returns>
        List<RerideCode> GetRerideCodesForEvent(List<EventIds> eventIds);

        /// <summary>
        /// Gets the reride entries.
        /// </summary>
        /// <param name="competitionEvents">Competition events.</param>
        /// <returns>List of <see cref="RerideEntry" />.</returns>
        List<RerideEntry> GetRerideEntries(List<CompetitionEvent> competitionEvents);

        /// <summary>
        /// Gets the specified reride entries.
        /// </summary>
        /// <param name="competitionEventIds">Competition event identifiers.</param>
        /// <returns>Instance of <see cref="RerideEntry" />.</returns>
        ICollection<RerideEntry> GetRerideEntries(List<int> competitionEventIds);

        /// <summary>
        /// Gets the reride histories.
        /// </summary>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="eventIds">Event identifiers.</param>
        /// <param name="memberIds">Member identifiers.</param>
        /// <param name="competitionEventIdsFilter">The competition events list
        /// that will only suppress records if it is present.<see cref="List{int}"/>.
        ///  To return all history records for the rodeo, set to an empty list. To return
        /// event entries for the competition event, and only those event entries send in the competiionEventId.</param>
        /// <returns>List of <see cref="RerideHistory" />.</returns>
        Task<List<RerideHistory>> GetRerideHistoryEntriesForContestants(int rodeoId, List<EventIds> eventIds, List<int> memberIds, List<int> competitionEventIdsFilter);

        /// <summary>
        /// Gets the reride entries.
        /// </summary>
        /// <param name="competitionEvents">Competition events.</param>
        /// <param name="eventIds">Event identifiers.</param>
        /// <param name="includeTurnouts">if set to <c>true</c> [include turnouts].</param>
        /// <returns>List of <see cref="RerideEntry" />.</returns>
        List<RerideEntry> GetReridesForCompetitionEvents(List<CompetitionEvent> competitionEvents, List<EventIds> eventIds, bool includeTurnouts = false);

        /// <summary>
        /// Same lookup as the overload above, but it takes competition event ids, so callers do not
        /// need the CompetitionEvent entities loaded.
        /// </summary>
        List<RerideEntry> GetReridesForCompetitionEvents(List<int> competitionEventIds, List<EventIds> eventIds, bool includeTurnouts);

        /// <summary>
        /// Gets all rerides.
        /// </summary>
        /// <param name="rodeoId">Rodeo identifier.</param>
        /// <param name="eventIds">Event identifiers.</param>
        /// <returns>List of <see cref="RerideEntry" />.</returns>
        List<RerideEntry> GetAllRerides(int rodeoId, List<EventIds> eventIds);

        /// <summary>
        /// Gets the turnout rerides.
        /// </summary>
        /// <param name="rodeoId">Rodeo identifier.</param>
        /// <returns>List of <see cref="RerideEntry" />.</returns>
        List<RerideEntry> GetTurnoutRerideEntries(int rodeoId, List<EventIds> eventIds);

        /// <summary>
        /// Gets the reride history entry from the related eventEntryId
        /// </summary>
        /// <param name="eventEntryId">The event entry id.</param>
        /// <returns></returns>
        Task<RerideHistory> GetRerideHistoryByEventEntry(int eventEntryId);
    }
}
