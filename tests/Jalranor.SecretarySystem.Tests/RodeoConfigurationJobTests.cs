/*
 * Drives the rodeo configuration and contract personnel services through the same calls their
 * screens make, against a freshly created database. Each test starts with Start, which rebuilds
 * the database, registers the services, signs in a secretary and makes a new standard rodeo the
 * active one. The tests then read and write through IoC and check the stored results. The first
 * test changes the circuit, rodeo type, flags, application settings and a user setting, then reads
 * them back through a newly created container. The second fills one of two blank judge slots with
 * a master member copied into the rodeo, then removes the judge again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Rodeo configuration (RodeoConfigurationViewModel LoadData and UpdateConfiguration) and
    /// contract personnel (ContractPersonnelMaintenanceViewModel LoadData, MemberSelect, Save and
    /// DeletePersonnel), calling the services as those screens do.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class RodeoConfigurationJobTests
    {
        [Fact]
        public async Task RodeoConfiguration_LoadsChoices_AndSavesTheRodeoAndSettings()
        {
            var rodeoService = Start();
            var settings = IoC.Get<IApplicationSettingService>();
            var userSettings = IoC.Get<IUserSettingService>();
            var rodeo = ApplicationState.ActiveRodeo;

            // LoadData
            var circuits = await IoC.Get<ICircuitService>().GetAll();
            // The active rodeo's circuit came from the first circuit in the fresh database, so the
            // loaded list has to include it.
            Assert.Contains(circuits, c => c.CircuitId == rodeo.CircuitId);
            var rodeoTypes = rodeoService.GetAllRodeoTypes();
            Assert.Contains(rodeoTypes, t => t.RodeoTypeId == RodeoTypeIds.NFR);
            // Nothing has saved this setting yet, and the test expects its value to read back as
            // the setting type's own name.
            Assert.Equal(ApplicationSettingType.ScoreboardExportPath.ToString(), settings.GetApplicationSetting(ApplicationSettingType.ScoreboardExportPath).Result);
            // Before any save, the user setting lookup reports failure rather than returning a
            // default value.
            Assert.False((await userSettings.GetUserSetting(UserSettingType.UseRealTimeScoring, "")).Success);

            // UpdateConfiguration
            rodeo.CircuitId = circuits.First(c => c.CircuitId != rodeo.CircuitId).CircuitId;
            rodeo.RodeoTypeId = RodeoTypeIds.NFR;
            rodeo.UseWorldStandings = true;
            rodeo.UseTagNumber = true;
            await settings.SaveApplicationSetting(ApplicationSettingType.ScoreboardExportPath, "/tmp/scoreboard");
            await settings.SaveApplicationSetting(ApplicationSettingType.MediaToEmailAddress, "media@example.com");
            // SaveUserSetting is synchronous, unlike the application setting saves above; the
            // stored text is "True", which the read-back at the end expects.
            Assert.True(userSettings.SaveUserSetting(UserSettingType.UseRealTimeScoring, true.ToString()).Success);
            Assert.True((await rodeoService.UpdateRodeo(rodeo)).Success);

            // Reads through a newly created container rather than the one that saved, and compares
            // against the in-memory rodeo that was updated.
            var saved = await AppServices.Create().GetInstance<IRodeoService>().Get(rodeo.RodeoId);
            Assert.Equal(rodeo.CircuitId, saved.CircuitId);
            Assert.Equal(RodeoTypeIds.NFR, saved.RodeoTypeId);
            Assert.True(saved.UseWorldStandings && saved.UseTagNumber);
            Assert.Equal("/tmp/scoreboard", IoC.Get<IApplicationSettingService>().GetApplicationSetting(ApplicationSettingType.ScoreboardExportPath).Result);
            Assert.Equal("True", (await IoC.Get<IUserSettingService>().GetUserSetting(UserSettingType.UseRealTimeScoring, "")).Result);
        }

        [Fact]
        public async Task Personnel_FillsABlankSlotWithAMasterMember_AndRemovesItAgain()
        {
            var rodeoService = Start();
            var rodeoId = ApplicationState.ActiveRodeo.RodeoId;
            int masterId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Member number 3001 is the key the contestant lookups below search for;
                // SaveChanges runs before MemberMasterId is read so the generated id is present.
                var master = unitOfWork.MemberMasters.Add(new MemberMaster { FirstName = "Al", LastName = "Judd", MemberNumber = 3001, ZensavanPersonId = 94011, OrganizationId = OrganizationIds.JALRANOR, CardTypeId = CardTypeIds.JALRANORCard });
                unitOfWork.SaveChanges();
                masterId = master.MemberMasterId;
            }

            // LoadData on an empty rodeo: PopulateBlanks adds the judges' two blank slots.
            Assert.Empty((await rodeoService.GetPersonnelForRodeo(rodeoId)).Result);
            // Two saves with no member and the second argument true give the two blank judge
            // slots; each result is the new slot's id, so it must be positive.
            for (var i = 0; i < 2; i++)
            {
                Assert.True((await rodeoService.UpdatePersonnel(new ContractPersonnel { RodeoId = rodeoId, ContractPersonnelTypeId = ContractPersonnelTypeIds.Judges }, true)).Result > 0);
            }

            // MemberSelect: the picked master member joins the rodeo, then Save fills a blank slot.
            var contestants = IoC.Get<IContestantService>();
            // The master member is not yet a member of this rodeo, so the lookup by number finds
            // nothing.
            Assert.Null(await contestants.GetJalranorMemberByNumber(rodeoId, 3001));
            var member = await contestants.AddMemberMasterAsMember(await contestants.GetMemberMaster(masterId), rodeoId);
            Assert.Equal(member.MemberId, (await contestants.GetJalranorMemberByNumber(rodeoId, 3001)).MemberId);
            var personnel = new ContractPersonnel { RodeoId = rodeoId, MemberId = member.MemberId, ContractPersonnelTypeId = ContractPersonnelTypeIds.Judges };
            // Reusing a blank slot's id turns the save into an update of that slot instead of a
            // third row, which the count of two below confirms.
            personnel.ContractPersonnelId = (await rodeoService.GetExistingBlankPersonnelItem(rodeoId, ContractPersonnelTypeIds.Judges)).ContractPersonnelId;
            var saved = await rodeoService.UpdatePersonnel(personnel, false);
            Assert.Equal(personnel.ContractPersonnelId, saved.Result);

            var list = (await rodeoService.GetPersonnelForRodeo(rodeoId)).Result;
            Assert.Equal(2, list.Count);
            // The filled judge sorts first with sequence number 1, while the other blank slot
            // stays last with no member.
            var judge = list.First();
            Assert.Equal("Judd", judge.Member.LastName);
            Assert.Equal(1, judge.SequenceNumber);
            Assert.Null(list.Last().MemberId);

            // DeletePersonnel
            Assert.True((await rodeoService.RemovePersonnelFromRodeo(judge, rodeoId)).Success);
            // After removal, no slot of the rodeo carries a member.
            Assert.All((await rodeoService.GetPersonnelForRodeo(rodeoId)).Result, p => Assert.Null(p.MemberId));
        }

        /// <summary>
        /// A fresh database, the services, a signed-in secretary and an active standard rodeo.
        /// </summary>
        private static IRodeoService Start()
        {
            // The database is rebuilt before AppServices.Create registers the services, and both
            // happen before any IoC.Get call.
            TestDatabase.CreateFresh();
            AppServices.Create();
            ApplicationState.CurrentUser = new Account { UserName = CentralWebApi.UserName, MemberNumber = 4242, IsSecretary = true };
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // SaveChanges runs before ActiveRodeo is set so the rodeo already has the RodeoId
                // that both tests read from ApplicationState.
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Config Rodeo", RodeoTypeId = RodeoTypeIds.Standard, CircuitId = unitOfWork.Circuits.First().CircuitId, StartDate = new DateTime(2024, 11, 1), EndDate = new DateTime(2024, 11, 2) });
                unitOfWork.SaveChanges();
                ApplicationState.ActiveRodeo = rodeo;
            }
            return IoC.Get<IRodeoService>();
        }
    }
}
