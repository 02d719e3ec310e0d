/*
 * Declares team operations for a rodeo: reading teams and team members, creating, updating and
 * removing teams and members, and listing a member's trades. It mixes synchronous members, such as
 * GetTeamForMember, GetTeamType, AreMembersTeammates and AllowUnlink, with Task-returning ones, so
 * callers await only the latter.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface ITeamService
    {
        /// <summary>
        /// Gets the teams asynchronously.
        /// </summary>
        /// <param name="rodeoId">The identifier.</param>
        /// <param name="excludeTR"></param>
        /// <returns></returns>
        Task<List<Team>> GetTeamsAsync(int rodeoId, bool excludeTR = false);

        /// <summary>
        /// includeMembers defaults to false, so callers who need the members must pass true.
        /// </summary>
        Team GetTeamForMember(int rodeoId, int memberId, bool includeMembers = false);

        List<Team> GetTeamsForMember(int rodeoId, int memberId);

        /// <summary>
        /// teamType defaults to TeamTypeIds.Event when omitted.
        /// </summary>
        Task UpdateTeamForMember(int rodeoId, int memberId, int teamId, TeamTypeIds teamType = TeamTypeIds.Event);

        Task<TeamMember> AddMemberToTeam(int rodeoId, TeamMember newTeamMember);

        Task<List<TeamMember>> GetTeamMembersForMemberAndType(int rodeoId, int memberId, TeamTypeIds teamTypeId);

        Task<List<TeamMember>> GetTeamMembersForRodeo(int rodeoId, TeamTypeIds teamTypeId);

        /// <summary>
        /// This overload is asynchronous; the synchronous one below works on a TeamMember list the
        /// caller has already loaded.
        /// </summary>
        Task<List<TeamMember>> GetTeamMembersForTeam(int? teamId, List<EventIds> events = null);

        List<TeamMember> GetTeamMembersForTeam(List<TeamMember> members, int? teamId, List<EventIds> eventIds = null);

        /// <summary>
        /// teamId is nullable here, as in both GetTeamMembersForTeam overloads.
        /// </summary>
        Task<List<Member>> GetHeaderHeelerForTRTeam(int? teamId);
        TeamTypeIds GetTeamType(int teamId);
        /// <summary>
        /// Returns a Team rather than a bool.
        /// </summary>
        Team AreMembersTeammates(int rodeoId, int memberOne, int memberTwo);

        Task<Team> CreateTeam(int rodeoId, List<TeamMember> teamMembers, TeamTypeIds teamType);

        Task MarkTeamClientCreated(int rodeoId, Team team, string username);

        bool AllowUnlink(int rodeoId, Team team);
        Task UpdateTeam(Team team, int rodeoId, TeamTypeIds teamType);
        Task UpdateTeamReplacements(int newTeamId, int oldTeamId);
        Task RemoveTeamMember(int id);
        Task RemoveTeam(Team selectedTeam);

        Task<List<Competition>> GetEventTeamCompetitions(int rodeoId, List<EventIds> events);
        
        Task<List<TeamMember>> GetTeamMembersForCompetition(Int32 selectedCompetitionCompetitionId, List<EventIds> events);

        /// <summary>
        /// The rodeo's trades in which the member is the source or the destination.
        /// </summary>
        List<TradeHistory> GetTradesForContestant(int rodeoId, int memberId);
    }
}
