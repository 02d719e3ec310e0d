/*
 * Checks that the real-time scoring service posts changed rides to the central web API's
 * scores.json, and that it leaves queued work unsent when the setting is off. Each test first
 * calls StartRealTimeScoring, which builds a fresh database, registers the service, adds a
 * two-rider timed go through AddTimedGo, signs in that rodeo's secretary and stores the
 * UseRealTimeScoring setting. Posted scores are read back from scores.json and matched by the
 * rodeo's central id, not its local RodeoId. The local RealTimeScoringItems queue shows what is
 * still waiting to be sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Client.Services;
using Jalranor.SecretarySystem.Client.Services.Contracts;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Newtonsoft.Json;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Real-time scoring: 001's RealTimeScoringService (compiled into the tests) queues the rides
    /// a points save changed or removed, as its RealTimeScoringEvent handler does, and posts the
    /// scores and removals to the web API stand-in, which keeps them in scores.json.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class RealTimeScoringJobTests
    {
        [Fact]
        public async Task RealTimeScoring_PostsATimedGosTimes_AndSendsARidesRemoval()
        {
            // Reading DataFolder here gives the folder whose scores.json is read back after each
            // ProcessScores call.
            var data = CentralWebApi.DataFolder;
            var (rodeo, rides) = StartRealTimeScoring("true");
            var realTimeScoring = IoC.Get<IRealTimeScoringService>();

            // Every ride id goes in the first list as changed, and the other two lists are empty;
            // scores.json is then filtered by ZensavanRodeoId 916, because the posted scores carry
            // the central rodeo id.
            await realTimeScoring.ProcessScores(rodeo.RodeoId, rides.Select(r => r.RideResultId).ToList(), new List<int>(), new List<int>());
            var stored = JsonConvert.DeserializeObject<List<RodeoScoreModel>>(File.ReadAllText(Path.Combine(data, "scores.json"))).Where(s => s.RodeoId == rodeo.ZensavanRodeoId);
            // Names come back as "last, first", and a timed go gives a TotalTime string with a
            // null TotalScore; ordering by name puts Cy (9.4) before Dee (8.1).
            Assert.Equal(new[] { ("Roper, Cy", "9.4", (string)null), ("Roper, Dee", "8.1", null) }, stored.OrderBy(s => s.ContestantName).Select(s => (s.ContestantName, s.TotalTime, s.TotalScore)));

            // Clearing Dee's score removes her ride; its removal is sent and leaves the queue.
            await IoC.Get<IRideResultService>().RemoveRides(new List<RideResult> { rides[1] });
            // Dee's ride id goes in the second list, the removed rides, so her entry drops out of
            // the stored scores.
            await realTimeScoring.ProcessScores(rodeo.RodeoId, new List<int>(), new List<int> { rides[1].RideResultId }, new List<int>());
            stored = JsonConvert.DeserializeObject<List<RodeoScoreModel>>(File.ReadAllText(Path.Combine(data, "scores.json"))).Where(s => s.RodeoId == rodeo.ZensavanRodeoId);
            Assert.Equal("Roper, Cy", Assert.Single(stored).ContestantName);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                Assert.Empty(unitOfWork.RealTimeScoringItems);
            }
        }

        [Fact]
        public async Task RealTimeScoring_TurnedOff_LeavesQueuedScoresUnsent()
        {
            // The discard only touches DataFolder, as the first test does, before anything could
            // be posted.
            _ = CentralWebApi.DataFolder;
            var (rodeo, rides) = StartRealTimeScoring("false");
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Cy's ride is queued by hand as an added ride result; the overload below takes no
                // ride lists, so this row is the only queued work.
                unitOfWork.RealTimeScoringItems.Add(new RealTimeScoringItem { SyncId = rides[0].RideResultId, ScoreDate = DateTime.UtcNow, IsAdded = true, IsRideResult = true });
                unitOfWork.SaveChanges();
            }

            await IoC.Get<IRealTimeScoringService>().ProcessScores(rodeo.RodeoId);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // With UseRealTimeScoring set to "false", the row stays and its
                // ProcessingAttemptCount is still 0, so no send was attempted.
                Assert.Equal(0, Assert.Single(unitOfWork.RealTimeScoringItems).ProcessingAttemptCount);
            }
        }

        /// <summary>
        /// A fresh database with the timed go below, its secretary signed in, the network up and
        /// the UseRealTimeScoring setting as given.
        /// </summary>
        private static (Rodeo rodeo, List<RideResult> rides) StartRealTimeScoring(string useRealTimeScoring)
        {
            TestDatabase.CreateFresh();
            // The service is registered as a singleton on the fresh container, so
            // IRealTimeScoringService resolves to RealTimeScoringService in the tests.
            AppServices.Create().RegisterSingleton(typeof(IRealTimeScoringService), null, typeof(RealTimeScoringService));
            var (rodeo, rides) = AddTimedGo();
            // MemberNumber 4242 matches the SecretaryMemberNumber that AddTimedGo gives the rodeo,
            // and the user name is CentralWebApi's.
            ApplicationState.CurrentUser = new Account { UserName = CentralWebApi.UserName, MemberNumber = 4242, IsSecretary = true };
            ApplicationState.IsNetworkConnected = true;
            // The setting is stored as the string "true" or "false", after the rodeo exists and
            // the user is set.
            IoC.Get<IUserSettingService>().SaveUserSetting(UserSettingType.UseRealTimeScoring, useRealTimeScoring);
            return (rodeo, rides);
        }

        /// <summary>
        /// A rodeo (its secretary the signed-in one) with a tie-down go in which Cy and Dee have
        /// times of 9.4 and 8.1.
        /// </summary>
        private static (Rodeo rodeo, List<RideResult> rides) AddTimedGo()
        {
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, ZensavanRodeoId = 916, SecretaryMemberNumber = 4242, Name = "Timed Rodeo", StartDate = new DateTime(2024, 6, 1), EndDate = new DateTime(2024, 6, 2) });
                var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1", SequenceNumber = 1, StartDate = new DateTime(2024, 6, 1, 19, 0, 0) });
                var competitionEvent = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, ZensavanId = 9161, EventId = EventIds.TD, GoNumber = 1, GoType = GoType.LongGo });
                // Saving here gives the rodeo its RodeoId, which the members below take as a plain
                // id rather than through a navigation property.
                unitOfWork.SaveChanges();
                var rides = new List<RideResult>();
                foreach (var (firstName, time) in new[] { ("Cy", 9.4m), ("Dee", 8.1m) })
                {
                    // MemberNumber and positions come from the running count: Cy gets 100 and
                    // position 1, Dee gets 101 and position 2.
                    var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeo.RodeoId, FirstName = firstName, LastName = "Roper", MemberNumber = 100 + rides.Count });
                    var entry = unitOfWork.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionEvent = competitionEvent, Member = member, CompetitionPosition = rides.Count + 1, GoPosition = rides.Count + 1 });
                    rides.Add(unitOfWork.Rides.Add(new RideResult { Rodeo = rodeo, CompetitionEvent = competitionEvent, EventEntry = entry, Member = member, TotalTime = time, RideCodeId = RideCodeIds.Competed }));
                }

                unitOfWork.SaveChanges();
                // The rodeo becomes ActiveRodeo and is returned with the saved rides, whose
                // RideResultIds were filled in by the save above.
                ApplicationState.ActiveRodeo = rodeo;
                return (rodeo, rides);
            }
        }
    }
}
