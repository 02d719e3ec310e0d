using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Reads and edits a contestant's event entries and contestant numbers.
    /// </summary>
    public interface IContestantEventService
    {
        /// <summary>
        /// Adds a new ContestantEvent to the database.
        /// </summary>
        /// <param name="entity"></param>
        Task<ContestantEvent> Add(ContestantEvent entity);

        /// <summary>
        /// Deletes the provided ContestantEvent from the database.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        Task Delete(ContestantEvent entity);

        /// <summary>
        /// Deletes the provided list of ContestantEvent(s) from the database.
        /// </summary>
        /// <param name="contestantEvents"></param>
        /// <returns></returns>
        Task BatchDelete(List<ContestantEvent> contestantEvents);

        /// <summary>
        /// Retrieves list of events for a specific contestant.
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="contestantId"></param>
        /// <returns></returns>
        Task<List<ContestantEvent>> GetEventsForContestant(int rodeoId, int contestantId);

        /// <summary>
        /// Determines if the specific contestant is currently unofficial in the provided event
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="contestantId"></param>
        /// <param name="eventId"></param>
        /// <returns>Returns whether or not the contestant is unofficial _for the specified event_</returns>
        bool IsUnofficial(int rodeoId, int contestantId, EventIds eventId);

        /// <summary>
        /// Marks a contestant as unofficial or officail in the selected ContestantEvent
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        Task UpdateUnofficial(ContestantEvent item);

        /// <summary>
        /// Determines if the contestant is entered in any events.  This can then be used to display a visual indicator that 
        /// the contestation is enterd in something.
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="contestantId"></param>
        /// <returns>True if the contestant has at least one event, false if otherwise</returns>
        Task<bool> HasEvents(int rodeoId, int contestantId);

        /// <summary>
        /// Retrieves the event entries and associated competition events for the provided EventIds
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="memberId"></param>
        /// <returns></returns>
        Task<List<ContestantEvent>> GetByRodeoId(int rodeoId, int memberId, EventIds eId);

        /// <summary>
        /// Loads several members in one query.
        /// </summary>
        Task<List<ContestantEvent>> GetByMemberIds(int rodeoId, List<int> memberIds);

        /// <summary>
        /// Synchronous. Limited to the given event entry ids.
        /// </summary>
        List<ContestantEvent> GetByTeamId(int rodeoId, int teamId, List<int> eventEntryIds);

        /// <summary>
        /// Updates the contestant entry number for a contestant.
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="memberId"></param>
        /// <param name="contestantNumber"></param>
        /// <returns></returns>
        Task UpdateContestantNumberAsync(int rodeoId, int? memberId, int? contestantNumber);

        /// <summary>
        /// Builds a string of "printable" event codes that can be used in the card prints to tell the gate where to allow a competitor to be allowed
        /// to radu or enter the arena.  This value is added to the track 1 data on the secretary printed cards
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="memberId"></param>
        /// <returns></returns>
        Task<string> GetEventCodesForMemberAsync(int rodeoId, int memberId);

        /// <summary>
        /// Returns draw models for the given competition events.
        /// </summary>
        Task<List<ContestantEventDrawModel>> GetForCompetitionEvents(int rodeoId, List<int> competitionEventIds);

        /// <summary>
        /// determines if the contestants number is already in use
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="contestantNumber"></param>
        /// <param name="memberId"></param>
        /// <returns>True if the number is in use, False if otherwise</returns>
        Task<bool> CheckForContestantNumber(int rodeoId, int contestantNumber, int memberId);

        /// <summary>
        /// Picks the next contestant number not yet used in the rodeo.
        /// </summary>
        Task<int> GetNextContestantNumber(int rodeoId);

        /// <summary>
        /// Determines if there are points for the contestant in the given 
        ///     competition event
        /// </summary>
        /// <param name="rodeoId">The rodeo context</param>
        /// <param name="competitionEventId">The competition event</param>
        /// <param name="memberId">The contestant</param>
        /// <returns>true if there are points in the comp event, false otherwise</returns>
        Task<bool> HasPointsInEvent(int rodeoId, int? competitionEventId, int memberId);

        /// <summary>
        /// Determines if there are points for the contestant in the given event
        /// </summary>
        /// <param name="rodeoId">The rodeo context</param>
        /// <param name="eventId">The event</param>
        /// <param name="memberId">The contestant</param>
        /// <returns>true if there are points in the event, false otherwise</returns>
        Task<bool> HasPointsInEvent(int rodeoId, EventIds eventId, int memberId);

        /// <summary>
        /// Determines if there are points for the contestant in every assigned PERF comp event
        /// </summary>
        /// <param name="rodeoId">The rodeo context</param>
        /// <param name="memberId">The contestant</param>
        /// <returns>true if there are points in every assigned PERF event, false otherwise</returns>
        Task<bool> HasPointsInAllAssignedPerfs(int rodeoId, int memberId);
    }
}
