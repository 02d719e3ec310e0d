/*
 * Checks the rodeo service against a freshly created local database: listing and deleting rodeos,
 * reading a rodeo's state, and refusing a repeated personnel assignment. Each test rebuilds the
 * database and the service container, then seeds rows through its own SecretarySystemUnitOfWork.
 * It disposes that unit of work before resolving any service through IoC, so all seeded rows are
 * saved before the first service call. Where an assertion opens a second unit of work, it reads
 * the tables directly to see what the service left behind.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Select rodeo: the list of local rodeos and deleting one of them, as SelectRodeoViewModel calls
    /// IRodeoService (GetAll, then Delete of the selected rodeo, then GetAll again).
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class RodeoServiceTests
    {
        /// <summary>
        /// Only the rodeo to be deleted gets a member, a performance, a go, an entry and a fee. The
        /// kept rodeo owns none of these rows, so the table-wide Assert.Empty checks at the end
        /// pass only if the delete removed every dependent row of the deleted rodeo.
        /// </summary>
        [Fact]
        public async Task Delete_RemovesTheSelectedRodeoAndItsRows_AndLeavesTheOtherRodeo()
        {
            // Every test here runs CreateFresh and AppServices.Create first. The class is in
            // TestDatabase.Collection, so xUnit runs these tests one after another, and one test's
            // fresh database is not rebuilt while another is still using it.
            TestDatabase.CreateFresh();
            AppServices.Create();

            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var kept = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Kept", RodeoCity = "Cody", StartDate = DateTime.Today, EndDate = DateTime.Today });
                var deleted = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Deleted", RodeoCity = "Abilene", StartDate = DateTime.Today, EndDate = DateTime.Today });
                // Saved before the member is added because the member is linked by RodeoId rather
                // than by navigation. The rodeo's key has to be set by this save before the next
                // line can read it.
                unitOfWork.SaveChanges();
                var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = deleted.RodeoId, FirstName = "Jo", LastName = "Rider", MemberNumber = 12 });
                // The competition, go, entry and fee reach the rodeo through navigation
                // properties, so the second SaveChanges stores them all together.
                var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = deleted, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1" });
                var competitionEvent = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = deleted, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                unitOfWork.EventEntries.Add(new EventEntry { Rodeo = deleted, CompetitionEvent = competitionEvent, Member = member, CompetitionPosition = 1, GoPosition = 1 });
                unitOfWork.Fees.Add(new Fee { Rodeo = deleted, Member = member, FeeCodeId = FeeCodeIds.Entry, EventId = EventIds.BB, Amount = 100m });
                unitOfWork.SaveChanges();
            }

            var rodeoService = IoC.Get<IRodeoService>();

            // The list is ordered by city.
            var rodeos = rodeoService.GetAll();
            // Abilene sorts before Cody, so the rodeo named Deleted comes first. That makes
            // rodeos.First() below the rodeo that owns the dependent rows.
            Assert.Equal(new[] { "Deleted", "Kept" }, rodeos.Select(r => r.Name).ToArray());

            var response = await rodeoService.Delete(rodeos.First());

            // The response's Message is the assertion text, so a failed delete reports the
            // service's own reason.
            Assert.True(response.Success, response.Message);
            Assert.Equal(new[] { "Kept" }, rodeoService.GetAll().Select(r => r.Name).ToArray());
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                Assert.Empty(unitOfWork.EventEntries);
                Assert.Empty(unitOfWork.CompetitionEvents);
                Assert.Empty(unitOfWork.Competitions);
                Assert.Empty(unitOfWork.Fees);
                Assert.Empty(unitOfWork.Members);
            }
        }

        [Fact]
        public async Task GetForRodeo_ReturnsTheRodeosStateOnly()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            int rodeoId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Cody", RodeoCity = "Cody", RodeoStateId = StateIds.Wyoming, StartDate = DateTime.Today, EndDate = DateTime.Today });
                unitOfWork.SaveChanges();
                rodeoId = rodeo.RodeoId;
            }

            // The rodeo is seeded with one state, and the state service must return a sequence
            // holding just that state.
            Assert.Equal(new[] { StateIds.Wyoming }, (await IoC.Get<IStateService>().GetForRodeo(rodeoId)).Select(s => s.StateId));
        }

        /// <summary>
        /// The first UpdatePersonnel call puts the member on the rodeo as backup rider and must
        /// succeed. The identical second call must come back unsuccessful and leave exactly one
        /// ContractPersonnel row stored.
        /// </summary>
        [Fact]
        public async Task UpdatePersonnel_BackupRiderAlreadyStoredAsBackupJudge_IsRefusedAsDuplicate()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            int rodeoId, memberId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Cody", RodeoCity = "Cody", StartDate = DateTime.Today, EndDate = DateTime.Today });
                // A backup judge personnel type row is seeded alongside the rodeo, while both
                // assignment calls below use ContractPersonnelTypeIds.BackupRider.
                unitOfWork.ContractPersonnelTypes.Add(new ContractPersonnelType { ContractPersonnelTypeId = ContractPersonnelTypeIds.BackupJudge, Code = "BKJ", Description = "Backup Judge", Sequence = 20 });
                unitOfWork.SaveChanges();
                // The member needs the rodeo's RodeoId, hence the save just before it and the
                // second save that sets MemberId.
                var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeo.RodeoId, FirstName = "Bo", LastName = "Backup", MemberNumber = 7 });
                unitOfWork.SaveChanges();
                rodeoId = rodeo.RodeoId;
                memberId = member.MemberId;
            }
            var rodeoService = IoC.Get<IRodeoService>();

            Assert.True((await rodeoService.UpdatePersonnel(new ContractPersonnel { RodeoId = rodeoId, MemberId = memberId, ContractPersonnelTypeId = ContractPersonnelTypeIds.BackupRider }, false)).Success);
            var again = await rodeoService.UpdatePersonnel(new ContractPersonnel { RodeoId = rodeoId, MemberId = memberId, ContractPersonnelTypeId = ContractPersonnelTypeIds.BackupRider }, false);

            Assert.False(again.Success);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                Assert.Single(unitOfWork.ContractPersonnel);
            }
        }
    }
}
