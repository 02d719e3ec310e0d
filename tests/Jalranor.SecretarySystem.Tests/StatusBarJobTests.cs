/*
 * Replays the status bar's work when the active rodeo changes, using server files written into the
 * central web API data folder. The test writes archive and upload times and a trade and turnout
 * list for one server-side rodeo id, adds a local rodeo with that id, copies the fetched times
 * into it and checks that they were stored. It then asks for new turnouts and trades twice, before
 * and after saving the rodeo's last download date. The single turnout is expected to count as new
 * only the first time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// The status bar, as StatusViewModel runs it on a rodeo change: SetUpdateTimeStamps takes the
    /// rodeo's archive and upload times from the central web API stand-in into the local rodeo,
    /// and CheckForProcomUpdates asks whether turnouts or trades came in since the list was last
    /// downloaded.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class StatusBarJobTests
    {
        [Fact]
        public async Task RodeoChange_StoresTheServersTimes_AndFlagsOnlyTurnoutsNewerThanTheLastList()
        {
            const int zensavanRodeoId = 9401;
            var container = RodeoDownloadTests.SignIn();
            var archived = new DateTime(2024, 12, 1, 10, 15, 0);
            var uploaded = new DateTime(2024, 12, 1, 10, 20, 0);
            // These are the times GetArchiveUploadTimes is expected to return for this rodeo.
            CentralWebApi.Write($"rodeos/{zensavanRodeoId}/times.json", new { ArchivedDate = archived, UploadedDate = uploaded });
            // One list for this rodeo, holding a single turnout whose event is converted with
            // ToZensavanEventId and whose UTC time is ten minutes in the past.
            CentralWebApi.Write($"rodeos/{zensavanRodeoId}/download/TradeAndTurnoutList.json", new[]
            {
                new TurnoutTradeListModel
                {
                    ZensavanId = zensavanRodeoId,
                    Turnouts = new List<TurnoutItemModel> { new TurnoutItemModel { EventId = EventIds.SW.ToZensavanEventId(), MemberNumber = 5, TurnoutTimeUTC = DateTime.UtcNow.AddMinutes(-10) } }
                }
            });
            Rodeo rodeo;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // ZensavanRodeoId links the local rodeo to the server files written above.
                rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, ZensavanRodeoId = zensavanRodeoId, Name = "Status Rodeo", StartDate = new DateTime(2024, 12, 1), EndDate = new DateTime(2024, 12, 2) });
                unitOfWork.SaveChanges();
            }

            // SetUpdateTimeStamps
            var rodeoService = container.GetInstance<IRodeoService>();
            var times = await rodeoService.GetArchiveUploadTimes(zensavanRodeoId);
            Assert.True(times.Success, times.Message);
            // The local rodeo takes the server's times and is then saved with UpdateRodeo.
            rodeo.ArchivedDate = times.Result.ArchivedDate;
            rodeo.UploadedDate = times.Result.UploadedDate;
            Assert.True((await rodeoService.UpdateRodeo(rodeo)).Success);
            // Read back through a newly created container; the stored times must match exactly.
            var stored = await AppServices.Create().GetInstance<IRodeoService>().Get(rodeo.RodeoId);
            Assert.Equal(archived, stored.ArchivedDate);
            Assert.Equal(uploaded, stored.UploadedDate);

            // CheckForProcomUpdates, before and after the list is downloaded.
            var turnoutsAndTrades = container.GetInstance<ITurnoutsAndTradesService>();
            // No last download date has been saved yet, so the turnout counts as new.
            var counts = await turnoutsAndTrades.CheckForNewTurnoutsAndTrades(zensavanRodeoId, rodeo.RodeoId);
            Assert.True(counts.Success, counts.Message);
            Assert.True(counts.Result.HasNewActions);

            // The turnout is ten minutes old, and the test expects the download date saved here to
            // fall after it, so the second check finds nothing new.
            await container.GetInstance<IApplicationSettingService>().SaveRodeoLastTurnoutTradesDownloadDate(rodeo.RodeoId);
            counts = await turnoutsAndTrades.CheckForNewTurnoutsAndTrades(zensavanRodeoId, rodeo.RodeoId);
            Assert.True(counts.Success, counts.Message);
            Assert.False(counts.Result.HasNewActions);
        }
    }
}
