/*
 * Drives the team service the way the team screens use it, each test on a freshly created
 * database. The tests list a performance's roping pairs and create, rename and delete a circuit
 * team and its member. They also read back a stored team type, look up a team for a member at
 * another rodeo, and check average eligibility both directly and through a preloaded cache.
 * AddRopingGo saves a rodeo whose one performance holds a heading go and a heeling go. AddMember
 * adds a contestant with one contestant event and leaves saving to the caller. Services are
 * resolved through IoC only after the seeding unit of work is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Config > Teams (TeamConfigurationViewModel): a new team is named and saved, renamed, gets a
    /// member through the contestant picker, loses it and is deleted; the team roping pairs of a
    /// performance are listed for the CrossFire view.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class TeamJobTests
    {
        [Fact]
        public async Task Teams_CreateRenameAddAndRemoveMember_DeleteTeam_AndListRopingPairs()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            int rodeoId, competitionId, adaId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // AddRopingGo has already saved the rodeo, so AddMember can use its RodeoId. The
                // members, team, team members and entries below are all stored by the single save
                // at the end of this block.
                var (rodeo, competition, heading, heeling) = AddRopingGo(unitOfWork);
                var ada = AddMember(unitOfWork, rodeo.RodeoId, "Ada", 11, EventIds.BB);
                var hank = AddMember(unitOfWork, rodeo.RodeoId, "Hank", 21, EventIds.TRHD);
                var lou = AddMember(unitOfWork, rodeo.RodeoId, "Lou", 22, EventIds.TRHL);
                // The event team pairs the header and the heeler. Their TeamMember SequenceNumber
                // values, 1 and 2, set the order of the names in the pair text checked below.
                var ropers = unitOfWork.Teams.Add(new Team { RodeoId = rodeo.RodeoId, Name = "Team 1", Number = 1, TeamTypeId = TeamTypeIds.Event });
                unitOfWork.TeamMembers.Add(new TeamMember { Team = ropers, Member = hank, EventId = EventIds.TRHD, SequenceNumber = 1 });
                unitOfWork.TeamMembers.Add(new TeamMember { Team = ropers, Member = lou, EventId = EventIds.TRHL, SequenceNumber = 2 });
                unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeo.RodeoId, CompetitionEvent = heading, Member = hank, EventTeam = ropers, CompetitionPosition = 1, GoPosition = 1 });
                unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeo.RodeoId, CompetitionEvent = heeling, Member = lou, EventTeam = ropers, CompetitionPosition = 1, GoPosition = 1 });
                unitOfWork.SaveChanges();
                (rodeoId, competitionId, adaId) = (rodeo.RodeoId, competition.CompetitionId, ada.MemberId);
            }
            var teamService = IoC.Get<ITeamService>();

            // CrossFire (the screen's first view): the performances with roping, then their pairs.
            var ropingEvents = new List<EventIds> { EventIds.TRHD, EventIds.TRHL };
            // The one performance is the only competition holding heading and heeling goes, so
            // exactly its id comes back.
            Assert.Equal(new[] { competitionId }, (await teamService.GetEventTeamCompetitions(rodeoId, ropingEvents)).Select(c => c.CompetitionId));
            // Team members are grouped by TeamId and joined in SequenceNumber order. The single
            // event team yields one string, header then heeler, separated by a slash.
            var pairs = (await teamService.GetTeamMembersForCompetition(competitionId, ropingEvents)).GroupBy(t => t.TeamId)
                .Select(g => string.Join("/", g.OrderBy(t => t.SequenceNumber).Select(t => t.Member.FirstName)));
            Assert.Equal(new[] { "Hank/Lou" }, pairs);

            // Circuit teams: NewTeam, SaveTeamName, then a rename (LoadTeams after each).
            await teamService.UpdateTeam(new Team { Name = "Blue" }, rodeoId, TeamTypeIds.Circuit);
            // Single fails if the first UpdateTeam stored no circuit team or more than one.
            var team = (await teamService.GetTeamsAsync(rodeoId, true)).Single(t => t.TeamTypeId == TeamTypeIds.Circuit);
            Assert.Equal("Blue", team.Name);
            team.Name = "Red";
            // Saving the loaded team again must rename it in place. The table check below must
            // find exactly the renamed team and the seeded event team, sorted by name.
            await teamService.UpdateTeam(team, rodeoId, TeamTypeIds.Circuit);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                Assert.Equal(new[] { "Red", "Team 1" }, unitOfWork.Teams.Where(t => t.RodeoId == rodeoId).OrderBy(t => t.Name).Select(t => t.Name));
            }

            // AddTeamMember: the picker lists the rodeo's own contestants.
            var picked = (await IoC.Get<IContestantService>().GetAvailableContestantsForRodeo(rodeoId, true, null, 1000, 0, false)).Single(c => c.FirstName == "Ada");
            // Before the add, the picked contestant has no CrossFire team membership at this
            // rodeo. MemberId is nullable on the picker's rows, hence .Value.
            Assert.Empty(await teamService.GetTeamMembersForMemberAndType(rodeoId, picked.MemberId.Value, TeamTypeIds.CrossFire));
            // Puts the contestant on the circuit team. Reading the team's members back with a null
            // filter must give only that contestant.
            await teamService.UpdateTeamForMember(rodeoId, picked.MemberId.Value, team.TeamId, TeamTypeIds.Circuit);
            var members = await teamService.GetTeamMembersForTeam(team.TeamId, null);
            Assert.Equal(new[] { "Ada" }, members.Select(m => m.Member.FirstName));
            // Joining a team must leave no replacement history for the contestant, so the lookup
            // gives null.
            Assert.Null(await IoC.Get<IReplacementService>().GetReplacementHistory(rodeoId, adaId, true));

            // DeleteTeamMember, then DeleteTeam once the team is empty.
            await teamService.RemoveTeamMember(members.Single().TeamMemberId);
            Assert.Empty(await teamService.GetTeamMembersForTeam(team.TeamId, null));
            await teamService.RemoveTeam(team);
            Assert.DoesNotContain(await teamService.GetTeamsAsync(rodeoId, false), t => t.TeamTypeId == TeamTypeIds.Circuit);
        }

        [Fact]
        public async Task CreateTeam_StoresTheRequestedTeamType()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            int rodeoId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                rodeoId = AddRopingGo(unitOfWork).rodeo.RodeoId;
            }

            // An empty member list is enough to create the team. GetTeamType then reads the stored
            // type back by the new TeamId.
            var team = await IoC.Get<ITeamService>().CreateTeam(rodeoId, new List<TeamMember>(), TeamTypeIds.Circuit);

            Assert.Equal(TeamTypeIds.Circuit, IoC.Get<ITeamService>().GetTeamType(team.TeamId));
        }

        [Fact]
        public async Task GetTeamWithMembers_LeavesOutTeamsOfAnotherRodeo()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            int laterRodeoId, hankId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Hank roped on team 1 at an earlier rodeo.
                var earlier = AddRopingGo(unitOfWork).rodeo;
                var hank = AddMember(unitOfWork, earlier.RodeoId, "Hank", 21, EventIds.TRHD);
                var team = unitOfWork.Teams.Add(new Team { RodeoId = earlier.RodeoId, Name = "Team 1", Number = 1, TeamTypeId = TeamTypeIds.Event });
                unitOfWork.TeamMembers.Add(new TeamMember { Team = team, Member = hank, EventId = EventIds.TRHD, SequenceNumber = 1 });
                unitOfWork.SaveChanges();
                (laterRodeoId, hankId) = (AddRopingGo(unitOfWork).rodeo.RodeoId, hank.MemberId);
            }

            // GetTeamWithMembers is called on the concrete TeamService, hence the cast. The
            // member's only team belongs to the earlier rodeo, so a lookup scoped to the later
            // rodeo must find nothing.
            Assert.Null(await ((TeamService)IoC.Get<ITeamService>()).GetTeamWithMembers(new List<int> { hankId }, laterRodeoId));
        }

        [Fact]
        public async Task AverageEligibility_FromACacheOfBothRopingEvents_CountsOnlyTheTeamsOfTheEvent()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            int rodeoId, hankId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var (rodeo, _, heading, heeling) = AddRopingGo(unitOfWork);
                // Hank heads for team 1 and heels for team 2, one entered team in each event.
                var hank = AddMember(unitOfWork, rodeo.RodeoId, "Hank", 21, EventIds.TRHD);
                // Each tuple gives a team number, a roping event and its go: team 1 heads, team 2
                // heels. The member's SequenceNumber on each team equals that team's number.
                foreach (var (number, eventId, go) in new[] { (1, EventIds.TRHD, heading), (2, EventIds.TRHL, heeling) })
                {
                    var team = unitOfWork.Teams.Add(new Team { RodeoId = rodeo.RodeoId, Name = "Team " + number, Number = number, TeamTypeId = TeamTypeIds.Event });
                    unitOfWork.TeamMembers.Add(new TeamMember { Team = team, Member = hank, EventId = eventId, SequenceNumber = number });
                    unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeo.RodeoId, CompetitionEvent = go, Member = hank, EventTeam = team, CompetitionPosition = 1, GoPosition = 1 });
                }
                unitOfWork.SaveChanges();
                (rodeoId, hankId) = (rodeo.RodeoId, hank.MemberId);
            }
            var aggregates = IoC.Get<IAggregateDataService>();

            // The direct check for the heading event must report the member eligible.
            Assert.True(await aggregates.IsEligible(rodeoId, EventIds.TRHD, hankId));
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The cache is loaded for both roping events at once. The cached answer for
                // heading must still be true, the same as the direct check above.
                var cache = await aggregates.LoadEligibilityCache(unitOfWork, new List<int> { rodeoId }, new List<int> { hankId }, new List<EventIds> { EventIds.TRHD, EventIds.TRHL });
                Assert.True(aggregates.IsEligibleFromCache(rodeoId, EventIds.TRHD, hankId, null, cache));
            }
        }

        /// <summary>
        /// A saved rodeo with one performance holding a heading and a heeling go.
        /// </summary>
        private static (Rodeo rodeo, Competition competition, CompetitionEvent heading, CompetitionEvent heeling) AddRopingGo(SecretarySystemUnitOfWork unitOfWork)
        {
            // Both goes are go 1, long go, in the one performance. The save sets their keys, which
            // callers read back as ids.
            var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Team Rodeo", StartDate = new DateTime(2024, 7, 4), EndDate = new DateTime(2024, 7, 4) });
            var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1", SequenceNumber = 1 });
            var heading = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.TRHD, GoNumber = 1, GoType = GoType.LongGo });
            var heeling = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.TRHL, GoNumber = 1, GoType = GoType.LongGo });
            unitOfWork.SaveChanges();
            return (rodeo, competition, heading, heeling);
        }

        private static Member AddMember(SecretarySystemUnitOfWork unitOfWork, int rodeoId, string firstName, int memberNumber, EventIds eventId)
        {
            // The member gets one ContestantEvent for the given event, with ContestantNumber equal
            // to the member number. Nothing is saved here, so the caller's next SaveChanges stores
            // both rows together through the navigation link.
            var member = unitOfWork.Members.Add(new Member { RodeoId = rodeoId, FirstName = firstName, LastName = "Rider", MemberNumber = memberNumber, OrganizationId = OrganizationIds.JALRANOR, CardTypeId = CardTypeIds.JALRANORCard, CardLevelId = CardLevelIds.CardFull, Active = true });
            unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, Member = member, EventId = eventId, ContestantNumber = memberNumber });
            return member;
        }
    }
}
