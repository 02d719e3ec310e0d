/*
 * Replays the archive and upload steps of the rodeo upload screen against the central web API data
 * folder, then checks what the server side kept. AddRodeo builds one local rodeo tied to
 * ZensavanRodeoId, with a single contestant, entry and ride. UploadRodeo runs the screen's service
 * calls in order: store completeness, check upload status, log a started message, run or skip the
 * archive, complete an upload, log a completed message. The first test archives, then uploads
 * within five minutes so the archive step is skipped, and reads the posted JSON files, the archive
 * and upload times and the log messages. The second test calls only the upload runner's validation
 * and checks how duplicate original positions are renumbered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Upload.Contracts;
using Jalranor.SecretarySystem.Services.WebApi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Archive rodeo and upload rodeo, as RodeoUploadViewModel.UploadRodeo runs them against the
    /// central web API stand-in; the status bar then reads the archive and upload times.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class RodeoUploadJobTests
    {
        /// <summary>
        /// One server-side id shared by AddRodeo, the server's rodeo list and every web call, so
        /// they all refer to the same rodeo.
        /// </summary>
        private const int ZensavanRodeoId = 9101;

        [Fact]
        public async Task ArchiveThenUpload_PostsTheRodeosRows_AndTheServerKeepsTheTimes()
        {
            var container = RodeoDownloadTests.SignIn();
            var rodeoId = AddRodeo();
            // Gives the server's rodeo list a record with the same id that the local rodeo
            // carries.
            CentralWebApi.Write("rodeos.json", new[] { new RodeoModel { ZensavanId = ZensavanRodeoId, Name = "Upload Rodeo", RodeoSeasonId = 1 } });

            // Exactly one listed rodeo must match the local one, which was added with the
            // signed-in user's member number as its secretary.
            var rodeo = Assert.Single(container.GetInstance<IRodeoUploadService>().GetUploadList(), r => r.RodeoId == rodeoId);
            Assert.True(rodeo.UserIsSecretaryOfRecord);

            // Archive: no upload complete call.
            Assert.True(await UploadRodeo(container, rodeoId, UploadType.Archive));
            // The server writes each posted table to its own JSON file in this folder.
            var folder = Path.Combine(CentralWebApi.DataFolder, "rodeos", ZensavanRodeoId.ToString(), "upload");
            // The Rodeo table's first row carries the local RodeoId, and the member table holds
            // only the contestant AddRodeo created.
            Assert.Equal(rodeoId, (int)JArray.Parse(File.ReadAllText(Path.Combine(folder, "Rodeo.json")))[0]["RodeoId"]);
            Assert.Equal("Reed", (string)Assert.Single(JArray.Parse(File.ReadAllText(Path.Combine(folder, "Member.json"))))["LastName"]);
            Assert.Single(JArray.Parse(File.ReadAllText(Path.Combine(folder, "EventEntry.json"))));

            var times = await container.GetInstance<IRodeoService>().GetArchiveUploadTimes(ZensavanRodeoId);
            Assert.True(times.Success, times.Message);
            Assert.NotNull(times.Result.ArchivedDate);
            // An archive makes no upload complete call, so only the archive time is set.
            Assert.Null(times.Result.UploadedDate);

            // Upload straight after: the archive of the last 5 minutes stands, the upload is completed.
            File.Delete(Path.Combine(folder, "Rodeo.json"));
            // Rodeo.json was deleted just before, so its absence afterwards shows that this upload
            // reused the recent archive instead of posting the tables again.
            Assert.True(await UploadRodeo(container, rodeoId, UploadType.Upload));
            Assert.False(File.Exists(Path.Combine(folder, "Rodeo.json")));

            times = await container.GetInstance<IRodeoService>().GetArchiveUploadTimes(ZensavanRodeoId);
            Assert.NotNull(times.Result.UploadedDate);
            // Only the started and completed messages sent through UploadLogMessage appear here,
            // in the order they were sent.
            var messages = JArray.Parse(File.ReadAllText(Path.Combine(CentralWebApi.DataFolder, "rodeos", ZensavanRodeoId.ToString(), "logMessages.json")));
            Assert.Equal(new[] { "Archive started", "Archive completed", "Upload started", "Upload completed" }, messages.Select(m => (string)m["Message"]));
            // RodeoComplete was stored at the start of UploadRodeo from IsRodeoComplete.
            Assert.True(container.GetInstance<IRodeoService>().Get(rodeoId).Result.RodeoComplete);
        }

        [Fact]
        public async Task UploadCheck_RenumbersDuplicateOriginalPositions_LeavingEntriesWithoutOne()
        {
            var container = RodeoDownloadTests.SignIn();
            var rodeoId = AddRodeo();
            int withoutId;
            List<int> drawnIds;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var competitionEvent = unitOfWork.CompetitionEvents.Single(c => c.RodeoId == rodeoId);
                // Every entry gets its own new member and sits at competition position 2 of the
                // rodeo's only competition event; only the original position varies.
                EventEntry Entry(int originalPosition) => unitOfWork.EventEntries.Add(new EventEntry
                {
                    RodeoId = rodeoId, CompetitionEventId = competitionEvent.CompetitionEventId, CompetitionPosition = 2, GoPosition = 2,
                    OriginalCompetitionEventId = competitionEvent.CompetitionEventId, OriginalCompetitionPosition = originalPosition,
                    Member = new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeoId, LastName = "Pos" + originalPosition, MemberNumber = 1100 + originalPosition }
                });
                // Two entries drawn at original position 1, and one with no original position.
                var drawn = new[] { Entry(1), Entry(1) };
                // An original position of 0 stands for no original position.
                var without = Entry(0);
                unitOfWork.SaveChanges();
                (withoutId, drawnIds) = (without.EventEntryId, drawn.Select(e => e.EventEntryId).ToList());
            }

            // Only the validation runs here, with no RunAsync call, so any renumbering comes from
            // the checks themselves.
            await container.GetInstance<IUploadRunner>().ValidateAsync(rodeoId, UploadType.Archive);

            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The entry without an original position keeps 0.
                Assert.Equal(0, unitOfWork.EventEntries.Single(e => e.EventEntryId == withoutId).OriginalCompetitionPosition);
                // The two entries that shared original position 1 end up as 1 and 2; sorting keeps
                // the check independent of which entry got which number.
                Assert.Equal(new[] { 1, 2 }, unitOfWork.EventEntries.Where(e => drawnIds.Contains(e.EventEntryId)).Select(e => e.OriginalCompetitionPosition).OrderBy(p => p).ToList());
            }
        }

        /// <summary>
        /// The service calls of UploadRodeo, in its order; true when it ends in success.
        /// </summary>
        private static async Task<bool> UploadRodeo(SimpleContainer container, int rodeoId, UploadType uploadType)
        {
            var rodeoService = container.GetInstance<IRodeoService>();
            var uploadService = container.GetInstance<IRodeoUploadService>();

            // Rodeo completeness is recomputed and stored before anything is sent.
            await rodeoService.SetRodeoComplete(rodeoId, await rodeoService.IsRodeoComplete(rodeoId));
            // Asks the score service, whose URL comes from the application config, for this
            // rodeo's upload status; the run continues only for a V3 rodeo that is not locked.
            var checkV3 = WebApiHelper.Get<UploadRequestResultModel>($"{System.Configuration.ConfigurationManager.AppSettings["ScoreServiceUrl"]}/api/rodeo/checkUploadStatus/{ZensavanRodeoId}", false);
            Assert.True(checkV3.Result.IsV3Rodeo && !checkV3.Result.IsUploadLocked);
            if (uploadType == UploadType.Upload)
            {
                // An upload also expects GetRodeoCompleteText to return an empty string.
                Assert.Equal(string.Empty, rodeoService.GetRodeoCompleteText(rodeoId));
            }
            // Stock assignment must be complete for both upload types.
            Assert.True(rodeoService.CheckStockAssignment(rodeoId).StockComplete);

            await uploadService.UploadLogMessage(ZensavanRodeoId, $"{uploadType} started", false);
            var skipArchive = false;
            if (uploadType == UploadType.Upload)
            {
                var archived = await rodeoService.GetArchiveUploadTimes(ZensavanRodeoId);
                // Skips the archive when one was recorded within the last five minutes. For
                // example, an archive three minutes ago plus five minutes lies two minutes ahead
                // of now, so it is skipped; one six minutes ago lies a minute behind, so the
                // archive runs again. With no archive date there is no skip.
                skipArchive = archived.Result.ArchivedDate != null && archived.Result.ArchivedDate.Value.AddMinutes(5) >= DateTime.Now;
            }

            if (skipArchive)
            {
                // On a skip, only the archive-end log entry is posted, under the signed-in user
                // name, in place of rerunning the archive.
                await new LogWebApiClient().PostSecSysLog(ZensavanRodeoId, SecSysTaskType.ArchiveEnd, ApplicationState.CurrentUser.UserName);
            }
            else
            {
                // RunAsync performs the actual archive or upload for the chosen type.
                await container.GetInstance<IUploadRunner>().RunAsync(rodeoId, uploadType);
            }

            // An archive has no completion step, so it counts as successful once the runner
            // returns.
            var response = new ServiceResponse { Success = true };
            if (uploadType == UploadType.Upload)
            {
                // Only an upload asks the server to mark the upload complete.
                response = await uploadService.SetUploadComplete(ZensavanRodeoId, "Upload V3 Rodeo Complete", CancellationToken.None);
            }
            if (response.Success)
            {
                // The completed message is sent only on success, whereas the started message was
                // sent unconditionally.
                await uploadService.UploadLogMessage(ZensavanRodeoId, $"{uploadType} completed", true);
            }
            return response.Success;
        }

        /// <summary>
        /// A downloaded rodeo whose secretary is the signed-in user, with one contestant ridden in
        /// its one go.
        /// </summary>
        private static int AddRodeo()
        {
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // SecretaryMemberNumber 4242 and ZensavanRodeoId tie this rodeo to the signed-in
                // secretary and to the server-side rodeo.
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, ZensavanRodeoId = ZensavanRodeoId, Name = "Upload Rodeo", SecretaryMemberNumber = 4242, StartDate = new DateTime(2024, 8, 1), EndDate = new DateTime(2024, 8, 2) });
                var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1", SequenceNumber = 1, StartDate = new DateTime(2024, 8, 1, 19, 0, 0) });
                // The single go is marked with all rides complete.
                var competitionEvent = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo, AllRidesComplete = true });
                // Saved before the member is added, so rodeo.RodeoId holds the generated id that
                // the member's RodeoId needs.
                unitOfWork.SaveChanges();
                // Added at the rodeo: no web person id yet.
                var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeo.RodeoId, FirstName = "Ada", LastName = "Reed", MemberNumber = 1001 });
                // Saved again so member.MemberId is set before the contestant event uses it.
                unitOfWork.SaveChanges();
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = member.MemberId, EventId = EventIds.BB, ContestantNumber = 5, GoNumber = 1 });
                var entry = unitOfWork.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionEvent = competitionEvent, Member = member, CompetitionPosition = 1, GoPosition = 1 });
                // One ride result for the single entry; the archive test expects a single
                // EventEntry row.
                unitOfWork.Rides.Add(new RideResult { RodeoId = rodeo.RodeoId, EventEntry = entry, Member = member, CompetitionEvent = competitionEvent, TotalScore = 82.5m });
                unitOfWork.SaveChanges();
                return rodeo.RodeoId;
            }
        }
    }
}
