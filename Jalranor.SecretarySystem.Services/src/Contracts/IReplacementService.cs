using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for replacing a contestant in an entry, including team events where the other team
    /// member has to be carried along. It also covers undoing a replacement through the replacement
    /// history records. CreateTeam does not save, so the caller's unit of work has to be saved
    /// afterwards or the team is lost. DeleteReplacements leaves the replacement history rows for
    /// the caller to remove.
    /// </summary>
    public interface IReplacementService
    {
        /// <summary>
        /// Gets a list of Contestant's entries that have no time given because they are replacements
        /// so they can be placed on the other side of the team.
        /// </summary>
        /// <param name="rodeoId">The rodeo id to find entries for.</param>
        /// <param name="hasRides">Indicates whether we should filter on events with rides already made.</param>
        /// <param name="eventIds">The event Id to filter for, if supplied.</param>
        /// <param name="originalMemberId">Only applicable when looking for the other guys.
        /// meaning when looking for Tie Down team member, value is roper id.</param>
        /// <param name="showReplacements">show replacements with each other</param>
        /// <returns>List of eligible entries.</returns>
        Task<IEnumerable<ContestantEvent>> GetEligibleTeammateEntries(int rodeoId, bool hasRides = false, EventIds? eventIds = null, int originalMemberId = 0, bool showReplacements = false, bool showAll = false);

        /// <summary>
        /// Gets all contestant events for team roping and breakaway.
        /// </summary>
        /// <param name="rodeoId">The rodeo id to find entries for.</param>
        /// <param name="hasRides">Indicates whether we should filter on events with rides already made.</param>
        /// <param name="eventId">The event Id to filter for, if supplied.</param>
        /// <param name="originalMemberId">Only applicable when looking for the other guys.
        /// meaning when looking for Tie Down team member, value is roper id.</param>
        /// <returns>List of eligible entries.</returns>
        Task<IEnumerable<ContestantEvent>> GetAllEligibleTeammateEntries(int rodeoId, bool hasRides = false, EventIds? eventId = null, int originalMemberId = 0);

        /// <summary>
        /// Gets the data for and validates a replacement.
        /// </summary>
        /// <param name="memberId">The original member.</param>
        /// <param name="selectedCompetitionCompetitionId">The competition identifier.</param>
        /// <param name="selectedMember">The new member.</param>
        /// <param name="otherTeamMember">The other team member.</param>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <returns>The service response.</returns>
        Task<ServiceResponse> GetDataAndValidateReplacementAsync(Member memberId, int selectedCompetitionCompetitionId, Member selectedMember, Member otherTeamMember, int rodeoId);

        /// <summary>
        /// Replaces the specified original member.
        /// </summary>
        /// <param name="originalMember">The original member.</param>
        /// <param name="competitionEventId">The competition event id.</param>
        /// <param name="newMember">The new member.</param>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="otherTeamMemberId">The other team member identifier.</param>
        /// <param name="competitionId">The competition identifier.</param>
        /// <param name="newTeamId">(TeamRoping) indicated new team and being called from personnel with wont event</param>
        /// <returns></returns>
        Task Replace(Member originalMember, int competitionEventId, Member newMember, int rodeoId, int otherTeamMemberId, int competitionId, int? newTeamId = null);

        /// <summary>
        /// Finds the first replacement history record for the given member that has not been undone,
        /// responds with null if not found.
        /// </summary>
        /// <param name="activeRodeoId">THe current rodeoId to filter replacement history records on.</param>
        /// <param name="memberId">The member identifier.</param>
        /// <returns></returns>
        Task<ReplacementHistory> GetReplacementHistory(int activeRodeoId, int memberId, bool includeMember2 = false);

        /// <summary>
        /// Undoes the replacement history.
        /// </summary>
        /// <param name="replacementHistory">The replacement history.</param>
        /// <returns></returns>
        Task Undo(ReplacementHistory replacementHistory);

        /// <summary>
        /// Creates a new team and adds the change. Does not save.
        /// </summary>
        /// <param name="memberId">The member identifier for the event entry to change.</param>
        /// <param name="eventId">The event identifier.</param>
        /// <param name="otherTeamMemberId">The other team member identifier.</param>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="uow">The unit of work.</param>
        /// <returns>The team created.</returns>
        Task<TeamMember> CreateTeam(int memberId, EventIds eventId, int otherTeamMemberId, int rodeoId, ISecretarySystemUnitOfWork uow = null);

        /// <summary>
        /// Deletes the replacements from the passe dlist.
        /// Assumes the caller will clean up in the replacement history table
        /// </summary>
        /// <param name="contestantEvents"></param>
        /// <returns></returns>
        Task DeleteReplacements(List<ContestantEvent> contestantEvents);

        /// <summary>
        /// lists out all the event entries that do not have scores for the given member
        /// </summary>
        /// <param name="memberId"></param>
        /// <param name="rodeoid"></param>
        /// <returns></returns>
        Task<List<EventEntry>> GetUnscoredEventEntriesForContestantAsync(int memberId, int rodeoid);
    }
}
