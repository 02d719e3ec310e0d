/*
 * Reads and changes a rodeo's teams and team members through the UnitOfWork sets inherited from
 * ServiceBase, using Entity Framework queries and saves. Lookups usually filter TeamMembers by
 * member and rodeo to collect team ids, then load the matching Teams or TeamMember rows, eagerly
 * loading Member and its CardType where callers read them. Writers log an audit or info entry,
 * change tracked entities and commit with SaveChangesAsync in the same call. Three of them log a
 * failed save through LoggerService instead of rethrowing it. Replacement links and
 * ReplacementHistories tie a roster team to the team that took its place.
 */
namespace Jalranor.SecretarySystem.Services
{
    #region usings

    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalranor.Common.Enum;
    using Jalranor.Common.Logging;
    using Jalranor.Common.Logging.Models;
    using Contracts;
    using Data.Local.Entity;

    #endregion

    /// <summary>
    /// Implements ITeamService; every method reaches the database only through the UnitOfWork
    /// property supplied by ServiceBase.
    /// </summary>
    public class TeamService : ServiceBase, ITeamService
    {
        #region Interface Implementations

        /// <inheritdoc />
        public Task<List<Team>> GetTeamsAsync(int rodeoId, bool excludeTR)
        {
            // With excludeTR set, teams whose type is TeamTypeIds.Event are left out; both
            // branches sort by Name and run the query asynchronously.
            if (excludeTR)
            {
                return UnitOfWork.Teams.Where(t => t.RodeoId == rodeoId && t.TeamTypeId != TeamTypeIds.Event)
                                 .OrderBy(t => t.Name)
                                 .ToListAsync();
            }

            return UnitOfWork.Teams.Where(t => t.RodeoId == rodeoId)
                             .OrderBy(t => t.Name)
                             .ToListAsync();
        }

        /// <summary>
        /// Resolves one current team for a member in a rodeo; includeMembers also loads that team's
        /// roster ordered by SequenceNumber.
        /// </summary>
        public Team GetTeamForMember(int rodeoId, int memberId, bool includeMembers = false)
        {
            try
            {
                Team retval = null;

                // Distinct collapses rows from the same team under several events, so a member on
                // one team across many events yields one id.
                var teamIds = UnitOfWork.TeamMembers.Where(m => m.MemberId == memberId && m.Team.RodeoId == rodeoId)
                                        .Select(m => m.TeamId)
                                        .Distinct()
                                        .ToList();
                // Exactly one team id is taken as the answer directly; zero or several ids go
                // through the replacement lookup instead.
                if (teamIds.Any() && teamIds.Count() == 1)
                {
                    retval = UnitOfWork.Teams.FirstOrDefault(t => t.RodeoId == rodeoId && teamIds.Contains(t.TeamId));
                }
                else
                {
                    // The latest ReplacementHistories row whose TeamId1 is one of the member's
                    // teams gives TeamId2 as the current team: ids 5 and 9 with a latest row 5 to
                    // 9 yield team 9. With no ids, no history row matches and curTeamId keeps its
                    // default value.
                    var curTeamId = UnitOfWork.ReplacementHistories.Where(x => teamIds.Contains((int)x.TeamId1) && x.RodeoId == rodeoId)
                                              .OrderByDescending(x => x.ReplacementTime)
                                              .Select(x => x.TeamId2)
                                              .FirstOrDefault();

                    retval = UnitOfWork.Teams.FirstOrDefault(t => t.RodeoId == rodeoId && t.TeamId == curTeamId);
                }

                if (includeMembers)
                {
                    // Members are loaded only when a team was found; otherwise null is returned
                    // whatever includeMembers says.
                    if (retval is { })
                    {
                        retval.Members = UnitOfWork.TeamMembers.Include(t => t.Member).Include(t => t.Member.CardType).Where(t => t.TeamId == retval.TeamId).OrderBy(t => t.SequenceNumber).ToList();
                    }
                }

                return retval;
            }
            catch (Exception e)
            {
                // The exception is written to the console and rethrown with throw, so callers
                // still see the original error and stack.
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Unlike GetTeamForMember, returns every team of the member in the rodeo, with no
        /// replacement resolution and no defined order.
        /// </summary>
        public List<Team> GetTeamsForMember(int rodeoId, int memberId)
        {
            try
            {
                var teamIds = UnitOfWork.TeamMembers.Where(m => m.MemberId == memberId && m.Team.RodeoId == rodeoId)
                                        .Select(m => m.TeamId)
                                        .ToList();

                return UnitOfWork.Teams.Where(t => t.RodeoId == rodeoId && teamIds.Contains(t.TeamId)).ToList();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// For each event the member entered in this rodeo, points the member's TeamMember row of
        /// the given team type at teamId, creating a row when that event has none.
        /// </summary>
        public async Task UpdateTeamForMember(int rodeoId, int memberId, int teamId, TeamTypeIds teamType = TeamTypeIds.Event)
        {
            LoggerService.Instance.Audit($"Updating team for memberId {memberId}", null, rodeoId);
            var uow = UnitOfWork;

            
            // Event ids come from ContestantEvents, so a member with no entered events gets no
            // rows added or changed.
            var events = await uow.ContestantEvents.Where(e => e.RodeoId == rodeoId && e.MemberId == memberId).Select(e => e.EventId).ToListAsync();

            var existingTeamMembers = await uow.TeamMembers.Where(m => m.MemberId == memberId && m.Team.RodeoId == rodeoId && m.Team.TeamTypeId == teamType)
                                               .ToListAsync();

            // Existing rows for events not in this list are left as they are.
            foreach (var eventId in events)
            {
                // Rows are matched by EventId only; if several share an event, only the first is
                // moved.
                var existingTeamMember = existingTeamMembers.FirstOrDefault(m => m.EventId == eventId);

                if (existingTeamMember is null)
                {
                    // New rows start at SequenceNumber 1 and a null event id becomes 0; TeamId is
                    // set just below for new and existing rows alike.
                    existingTeamMember = new TeamMember { EventId = eventId ?? 0, MemberId = memberId, SequenceNumber = 1 };
                    uow.TeamMembers.Add(existingTeamMember);
                }

                existingTeamMember.TeamId = teamId;
            }

            // All adds and team changes commit together in this one save.
            await uow.SaveChangesAsync();
        }

        public async Task<List<TeamMember>> GetTeamMembersForMemberAndType(int rodeoId, int memberId, TeamTypeIds teamTypeId)
        {
            try
            {
                // Finds the member's teams of the given type in the rodeo, then returns the full
                // rosters of those teams, not only the member's own rows.
                var teamIds = await UnitOfWork.TeamMembers.Where(m => m.MemberId == memberId && m.Team.RodeoId == rodeoId && m.Team.TeamTypeId == teamTypeId)
                                              .Select(t => t.TeamId)
                                              .ToListAsync();


                return await UnitOfWork.TeamMembers.Include(t => t.Member).Include(t => t.Member.CardType).Include("Event")
                                       .Where(t => t.Team.RodeoId == rodeoId && teamIds.Contains(t.TeamId)).ToListAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <inheritdoc />
        public async Task<List<TeamMember>> GetTeamMembersForRodeo(int rodeoId, TeamTypeIds teamTypeId)
        {
            try
            {
                // Team, Member, CardType and Event are loaded with each row, so these navigations
                // are filled when the list returns.
                return await UnitOfWork.TeamMembers.Include(i => i.Team).Include(i => i.Member).Include(i => i.Member.CardType).Include("Event")
                                       .Where(m => m.Team.RodeoId == rodeoId && m.Team.TeamTypeId == teamTypeId).ToListAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <inheritdoc />
        public async Task<List<TeamMember>> GetTeamMembersForTeam(int? teamId, List<EventIds> eventIds = null)
        {
            // The whole team is loaded first and the event filter runs in memory afterwards; a
            // null eventIds keeps every row, an empty list keeps none.
            var retval = await UnitOfWork.TeamMembers.Include(t => t.Member).Include(t => t.Member.CardType)
                                         .Where(t => t.TeamId == teamId).OrderBy(t => t.SequenceNumber).ToListAsync();

            return retval.Where(t => eventIds is null || eventIds.Contains(t.EventId)).ToList();
        }

        /// <summary>
        /// Applies the same team and event filtering as the async overload to the caller's list, so
        /// no query is made for the rows; the result is in SequenceNumber order.
        /// </summary>
        public List<TeamMember> GetTeamMembersForTeam(List<TeamMember> members, int? teamId, List<EventIds> eventIds = null)
        {
            _ = UnitOfWork;

            members = members.Where(t => t.TeamId == teamId).OrderBy(t => t.SequenceNumber).ToList();

            members = members.Where(t => eventIds is null || eventIds.Contains(t.EventId)).ToList();
            return members;
        }

        /// <inheritdoc />
        public async Task<TeamMember> AddMemberToTeam(int rodeoId, TeamMember newTeamMember)
        {
            LoggerService.Instance.Audit($"Adding memberId {newTeamMember.MemberId} to Team Id {newTeamMember.TeamId}", null, rodeoId);

            var uow = UnitOfWork;

            // The lookup ignores EventId, so a member already on the team under any event gets
            // that existing row back and nothing is added.
            var teamMember = await uow.TeamMembers.FirstOrDefaultAsync(m => m.TeamId == newTeamMember.TeamId
                                                                            && m.MemberId == newTeamMember.MemberId
                                                                            && m.Team.RodeoId == rodeoId);
            if (teamMember is null)
            {
                teamMember = new TeamMember
                {
                    TeamId = newTeamMember.TeamId,
                    EventId = newTeamMember.EventId,
                    MemberId = newTeamMember.MemberId,
                    SequenceNumber = newTeamMember.SequenceNumber
                };
                uow.TeamMembers.Add(teamMember);
                // Only a new row is saved; an existing one is returned as read, with no values
                // copied from newTeamMember.
                await uow.SaveChangesAsync();
            }

            return teamMember;
        }

        /// <inheritdoc />
        public async Task<List<Member>> GetHeaderHeelerForTRTeam(int? teamId)
        {
            var retval = new List<Member>();
            // Members arrive ordered by SequenceNumber, so the first two are returned in that
            // order; a team with fewer than two members gives an empty list.
            var members = await GetTeamMembersForTeam(teamId);

            if (members != null && members.Count > 1)
            {
                retval.Add(members[0].Member);
                retval.Add(members[1].Member);
            }

            return retval;
        }

        /// <inheritdoc />
        public TeamTypeIds GetTeamType(int teamId)
        {
            // First throws InvalidOperationException when no team has this id, rather than
            // returning a default type.
            return UnitOfWork.Teams.Where(t => t.TeamId == teamId).Select(t => t.TeamTypeId).First();
        }

        public async Task<Team> CreateTeam(int rodeoId, List<TeamMember> teamMembers, TeamTypeIds teamType)
        {
            LoggerService.Instance.Audit("Creating team", teamMembers, rodeoId);

            var uow = UnitOfWork;

            var newTeam = uow.Teams.Create();
            newTeam.TeamTypeId = teamType;
            newTeam.RodeoId = rodeoId;
            // The number is one more than the highest Number in the rodeo, or 1 when it has no
            // teams: with numbers 3 and 7 the new team is 8, named "Team 8". The cast to int? lets
            // MaxAsync return null on an empty set instead of throwing.
            newTeam.Number = (await uow.Teams.Where(t => t.RodeoId == rodeoId).MaxAsync(t => (int?)t.Number) ?? 0) + 1;
            newTeam.Name = $"Team {newTeam.Number}";

            uow.Teams.Add(newTeam);

            foreach (var member in teamMembers)
            {
                var newTeamMember = uow.TeamMembers.Create();
                newTeamMember.EventId = member.EventId;
                newTeamMember.MemberId = member.MemberId;
                newTeamMember.SequenceNumber = member.SequenceNumber;
                // Members are tied to the team through the Team navigation, so Entity Framework
                // fills in their TeamId when the team is inserted in the same save.
                newTeamMember.Team = newTeam;

                uow.TeamMembers.Add(newTeamMember);
            }

            try
            {
                await uow.SaveChangesAsync();
            } 
            catch (Exception o)
            {
                // A failed save is logged with the team and not rethrown, so the caller still
                // receives newTeam even though it was not stored.
                LoggerService.Instance.Log(LogLevel.Error, o, "Error in CreateTeam", newTeam);
            }

            return newTeam;
        }

        /// <summary>
        /// Records in AddedItemsByUsers that the user added this team; team.TeamId must already be
        /// a stored id, so this belongs after a save such as the one in CreateTeam.
        /// </summary>
        public async Task MarkTeamClientCreated(int rodeoId, Team team, string username)
        {
            LoggerService.Instance.Log(LogLevel.Info, $"Marking Team {team.TeamId} as created via the UI.");

            var uow = UnitOfWork;

            var newTeam = uow.AddedItemsByUsers.Create();
            newTeam.ItemId = team.TeamId;
            newTeam.RodeoId = rodeoId;
            newTeam.Username = username;
            newTeam.AddedItemType = AddedItemTypes.Team;
            uow.AddedItemsByUsers.Add(newTeam);
            try
            {
                await uow.SaveChangesAsync();
            }
            catch (Exception o)
            {
                LoggerService.Instance.Log(LogLevel.Error, o, "Error in MarkTeamClientCreated", newTeam);
            }
        }

        /// <inheritdoc />
        public async Task UpdateTeam(Team team, int rodeoId, TeamTypeIds teamType)
        {
            var uow = UnitOfWork;

            // A team not found by id is created blank, and its default TeamId of 0 is what marks
            // it as new below.
            var existingTeam = uow.Teams.SingleOrDefault(t => t.TeamId == team.TeamId) ?? uow.Teams.Create();

            existingTeam.Name = team.Name;
            // Only a new team gets rodeoId and teamType; for an existing team just Name changes
            // and both arguments are ignored.
            if (existingTeam.TeamId == 0)
            {
                existingTeam.RodeoId = rodeoId;
                existingTeam.TeamTypeId = teamType;

                uow.Teams.Add(existingTeam);
            }

            try
            {
                await uow.SaveChangesAsync();
            }
            catch (Exception o)
            {
                LoggerService.Instance.Log(LogLevel.Error, o, "Error in UpdateTeam", existingTeam);
            }
        }

        public async Task UpdateTeamReplacements(int newTeamId, int oldTeamId)
        {
            // Non-positive ids leave both teams untouched.
            if (newTeamId <= 0 || oldTeamId <= 0)
            {
                return;
            }

            // Both teams are read from, and saved through, one unit of work.
            var uow = UnitOfWork;
            var rosterTeam = uow.Teams.Where(t => t.TeamId == oldTeamId).FirstOrDefault();
            var subTeam = uow.Teams.Where(t => t.TeamId == newTeamId).FirstOrDefault();

            // The link is stored both ways: the old team points at its substitute, and the
            // substitute at the team it replaces.
            rosterTeam.SubstitutionTeamId = newTeamId;
            subTeam.ParentTeamId = oldTeamId;


            await uow.SaveChangesAsync();
        }

        public async Task RemoveTeamMember(int id)
        {
            LoggerService.Instance.Log(LogLevel.Info, $"Removing Team Member {id}");
            var uow = UnitOfWork;
            // An unknown id is ignored without an error, after the info entry has been logged.
            var teamMember = uow.TeamMembers.FirstOrDefault(i => i.TeamMemberId == id);

            if (teamMember is null)
            {
                return;
            }

            uow.TeamMembers.Remove(teamMember);
            await uow.SaveChangesAsync();
        }

        public async Task RemoveTeam(Team team)
        {
            LoggerService.Instance.Log(LogLevel.Info, $"Removing Team {team.TeamId}");
            var uow = UnitOfWork;
            // The team is looked up again by id so that the entity removed is the one tracked by
            // this unit of work, not the caller's object; an unknown id does nothing.
            var teamMember = uow.Teams.FirstOrDefault(t => t.TeamId == team.TeamId);

            if (teamMember is null)
            {
                return;
            }

            uow.Teams.Remove(teamMember);

            await uow.SaveChangesAsync();
        }

        /// <inheritdoc />
        public Team AreMembersTeammates(int rodeoId, int memberOne, int memberTwo)
        {
            var uow = UnitOfWork;
            // memberOne's team ids are limited to the rodeo, so any shared team found below also
            // belongs to it.
            var teamIds = uow.TeamMembers.Where(m => m.MemberId == memberOne && m.Team.RodeoId == rodeoId)
                             .Select(m => m.TeamId)
                             .ToList();

            // The first of memberOne's teams that memberTwo is also on.
            var sharedTeamId = uow.TeamMembers.Where(m => m.MemberId == memberTwo && teamIds.Contains(m.TeamId))
                                  .Select(m => (int?)m.TeamId)
                                  .FirstOrDefault();

            // The int? cast above makes "no shared team" null rather than 0, and this check turns
            // that into a null result.
            return sharedTeamId == null ? null : uow.Teams.FirstOrDefault(t => t.TeamId == sharedTeamId);
        }

        /// <inheritdoc />
        public bool AllowUnlink(int rodeoId, Team team)
        {
            // Unlinking deletes the team's entries, so it is allowed only while none of them has a
            // ride result.
            var uow = UnitOfWork;
            // Each ride is joined to its event entry; any entry of this team in the rodeo with at
            // least one ride makes the result false.
            return !uow.Rides.Join(uow.EventEntries, rd => rd.EventEntryId, ee => ee.EventEntryId, (rd, ee) => ee)
                       .Any(ee => ee.RodeoId == rodeoId && ee.TeamId == team.TeamId);
        }

        /// <inheritdoc />
        public Task<List<Competition>> GetEventTeamCompetitions(int rodeoId, List<EventIds> events)
        {
            // The rodeo's performances that hold a competition event of the given events.
            var uow = UnitOfWork;
            // events.Contains becomes an IN test in the query, and the performances come back in
            // SequenceNumber order.
            return uow.Competitions.Where(c => c.RodeoId == rodeoId && uow.CompetitionEvents.Any(ce => ce.CompetitionId == c.CompetitionId && events.Contains(ce.EventId)))
                      .OrderBy(c => c.SequenceNumber)
                      .ToListAsync();
        }

        /// <inheritdoc />
        public async Task<List<TeamMember>> GetTeamMembersForCompetition(int selectedCompetitionCompetitionId, List<EventIds> events)
        {
            var uow = UnitOfWork;
            // The teams entered in the performance's competition events for the given events.
            var teamIds = await uow.EventEntries.Where(e => e.TeamId != null
                                                            && e.CompetitionEvent.CompetitionId == selectedCompetitionCompetitionId
                                                            && events.Contains(e.CompetitionEvent.EventId))
                                   .Select(e => e.TeamId.Value)
                                   .Distinct()
                                   .ToListAsync();

            // Rows are limited to the same events and ordered by team, then SequenceNumber, so
            // each team's members come together in roster order.
            return await uow.TeamMembers.Include(t => t.Member).Include(t => t.Member.CardType)
                            .Where(t => teamIds.Contains(t.TeamId) && events.Contains(t.EventId))
                            .OrderBy(t => t.TeamId).ThenBy(t => t.SequenceNumber)
                            .ToListAsync();
        }

        /// <inheritdoc />
        public List<TradeHistory> GetTradesForContestant(int rodeoId, int memberId)
        {
            // Trades of the rodeo on either side of which the member stands.
            return UnitOfWork.TradeHistories.Where(t => t.RodeoId == rodeoId && (t.SourceMemberId == memberId || t.DestinationMemberId == memberId))
                             .ToList();
        }

        public async Task<Team> GetTeamWithMembers(List<int> memberIds, int rodeoid)
        {
            // Matches the rodeo's teams holding any of the given members; the first such team is
            // returned, or null.
            var teamids = await UnitOfWork.TeamMembers.Where(x => memberIds.Contains(x.MemberId)).Select(x => x.TeamId).ToListAsync();

            // Team ids are gathered across all rodeos and the rodeo filter applies only here; no
            // order is given, so which matching team comes first is left to the database.
            return await UnitOfWork.Teams.Where(t => t.RodeoId == rodeoid && teamids.Contains(t.TeamId)).FirstOrDefaultAsync();
        }

        #endregion
    }
}
