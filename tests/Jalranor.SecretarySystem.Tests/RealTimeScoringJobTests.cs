using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Newtonsoft.Json;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Real-time scoring: 001's RealTimeScoringService (net10.0-windows) posts queued scores and
    /// removals to the central server through IRealTimeScoringScoreServeService and matches the
    /// answers to its queue by sync id; here the 002 service talks to the web API stand-in.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class RealTimeScoringJobTests
    {
        [Fact]
        public async Task RealTimeScoring_PostsScores_AndRemovesOne_AnswersNameEachBySyncId()
        {
            var data = CentralWebApi.DataFolder;
            AppServices.Create();
            var scoreServe = IoC.Get<IRealTimeScoringScoreServeService>();

            var posted = await scoreServe.PostScores(new List<RodeoScoreModel>
            {
                new RodeoScoreModel { LocalSyncId = 31, RodeoId = 7, CompetitionEventId = 3, ContestantName = "Ann Rider", TotalScore = "82", Place = 1, IsRideResult = true },
                new RodeoScoreModel { LocalSyncId = 32, RodeoId = 7, CompetitionEventId = 3, ContestantName = "Bo Rider", TotalScore = "78", Place = 2, IsRideResult = true }
            });
            Assert.Equal(new[] { 31, 32 }, posted.Where(r => r.Success && r.IsRideResult).Select(r => r.RideResultId.Value));

            var removed = await scoreServe.RemoveScores(new Dictionary<int, bool> { { 32, true } });
            Assert.True(Assert.Single(removed).Success);

            var stored = JsonConvert.DeserializeObject<List<RodeoScoreModel>>(File.ReadAllText(Path.Combine(data, "scores.json")));
            Assert.Equal("Ann Rider", Assert.Single(stored).ContestantName);
        }
    }
}
