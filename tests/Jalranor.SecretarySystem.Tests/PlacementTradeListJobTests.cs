using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Download;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// The placement trade list, as PlacementTradeListViewModel.DownloadTradeList runs it: the
    /// download runner fetches the office's list from the central web API stand-in, and the rows'
    /// event codes come from the local events.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class PlacementTradeListJobTests
    {
        [Fact]
        public async Task Download_GivesTheOfficesTrades_WithTheirEventCodes()
        {
            const int zensavanRodeoId = 9301;
            var container = RodeoDownloadTests.SignIn();
            CentralWebApi.Write($"rodeos/{zensavanRodeoId}/download/PlacementTradeList.json", new[]
            {
                new PlacementTradeListModel
                {
                    ZensavanId = zensavanRodeoId,
                    RodeoId = zensavanRodeoId,
                    Trades = new List<PlacementTradeItemModel>
                    {
                        new PlacementTradeItemModel { RodeoId = zensavanRodeoId, EventName = "Bareback", GoNumber = 1, Position = 2, PersonId = 93011, PersonName = "Di Moss", PerformanceStartDate = new DateTime(2024, 10, 1, 19, 0, 0) }
                    }
                }
            });

            var result = await container.GetInstance<IDownloadRunner>().RunAsync(zensavanRodeoId, DateTime.MinValue, new List<DownloadType> { DownloadType.PartialPlacementTradeList });

            Assert.True(result.Success, result.ErrorMessage);
            var trade = Assert.Single(Assert.Single(result.ResultSet.First().DownloadData as List<PlacementTradeListModel>).Trades);
            Assert.Equal("Di Moss", trade.PersonName);
            Assert.Equal(2, trade.Position);

            // The screen keys the event codes by the office's event ids: one local event each.
            var eventCodes = container.GetInstance<IEventService>().GetList().ToDictionary(e => e.EventId.ToZensavanEventId(), e => e.EventId.GetEventCode());
            Assert.Equal("BB", eventCodes[EventIds.BB.ToZensavanEventId()]);
        }
    }
}
