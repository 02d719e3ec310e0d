/*
 * Drives the points-maintenance workflow end to end against a fresh test database, resolving each
 * service from the IoC container and calling them in the order the screens do. Every test starts
 * with CreateGo or an explicit CreateFresh, so each one builds its own database and service
 * registrations. The shared test collection keeps these tests from running in parallel. CreateGo
 * returns the seeded ids in a Go holder. LoadPoints, SaveScore and CalculatePayoffs then stand in
 * for the screen's load, save and recalculate steps. Tests reload the points lines after each
 * step, so assertions read what was persisted rather than stale models.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Points maintenance: the screen loads a go's points lines, saves results and recalculates
    /// (PointsMaintenanceViewModel Save/ActualSave/CalculatePayoffs), takes a reride
    /// (RerideSelectionViewModel, ActionShowRerideDialog) and lists ride codes (RideCodeViewModel),
    /// calling the services as those view models do.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class PointsMaintenanceJobTests
    {
        /// <summary>
        /// The first member is saved at 40+42=82 and the second at 38+40=78, so after recalculation
        /// the 82 is expected in place 1. The second ride is then raised to 88 and the two places
        /// are expected to swap.
        /// </summary>
        [Fact]
        public async Task PointsMaintenance_SavesScores_CompletesTheGo_AndPlacesThem()
        {
            var go = CreateGo();
            var ceIds = new List<int> { go.CompetitionEventId };

            var lines = await LoadPoints(ceIds);
            // One entry per line, in draw order; later code relies on this when it treats lines[0]
            // as the first member and lines[1] as the second.
            Assert.Equal(new[] { "Ann", "Bo" }, lines.Select(l => l.EventEntries.Single().Member.FirstName));

            // SaveScore asserts the line has no ride yet, so it can only add a first result; the
            // correction further down goes through UpdateRides instead.
            await SaveScore(go, lines[0], 40, 42);
            await SaveScore(go, lines[1], 38, 40);
            await CalculatePayoffs(go);

            // The lines loaded before saving were read before any ride existed, so they must be
            // reloaded to see the rides, places and stock just written.
            lines = await LoadPoints(ceIds);
            var ann = lines[0].Rides.Single();
            var bo = lines[1].Rides.Single();
            Assert.Equal(82m, ann.TotalScore);
            Assert.Equal(RideCodeIds.Competed, ann.RideCodeId);
            // SaveScore copies StockId from the event entry, so the ride is expected to keep the
            // horse drawn for the first member in CreateGo.
            Assert.Equal(go.StockIds[0], ann.StockId);
            Assert.Equal(1, ann.Place);
            Assert.Equal(2, bo.Place);
            // A new unit of work reads the stored row, so the check sees the flag written by
            // SetComplete in CalculatePayoffs rather than a cached entity.
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                Assert.True(unitOfWork.CompetitionEvents.Single(c => c.CompetitionEventId == go.CompetitionEventId).AllRidesComplete);
            }

            // A corrected score: ActualSave updates the existing ride; the recalculation and the
            // reload show Bo ahead.
            var rideResultService = IoC.Get<IRideResultService>();
            // Filtering by the second member's id must return exactly one ride for this go; a
            // duplicate from the earlier save would fail Assert.Single.
            var existing = await rideResultService.GetByCompetitionEvent(ceIds, new List<int> { go.MemberIds[1] });
            var changed = Assert.Single(existing);
            changed.LeftRide = 44;
            changed.RightRide = 44;
            // The total is set alongside the two halves, 44+44=88, just as SaveScore sums them for
            // a new ride.
            changed.TotalScore = 88;
            await rideResultService.UpdateRides(existing);
            // CalculatePayoffs asserts that SetComplete returns true, so this also expects that
            // call to succeed on a go that is already complete.
            await CalculatePayoffs(go);

            lines = await LoadPoints(ceIds);
            // 88 now beats the first member's 82, so the second member is expected in place 1.
            Assert.Equal((88m, 1), (lines[1].Rides.Single().TotalScore, lines[1].Rides.Single().Place));
            Assert.Equal(2, lines[0].Rides.Single().Place);
        }

        /// <summary>
        /// A timed event: one ride has no time and the other has 8.1, and the timed ride is
        /// expected to place first with the blank one second.
        /// </summary>
        [Fact]
        public async Task PointsMaintenance_PlacesABlankTimeAsNoTime()
        {
            var go = CreateGo(EventIds.TD);
            var lines = await LoadPoints(new List<int> { go.CompetitionEventId });

            // ActualSave stores a blank time box as no TotalTime.
            await SaveScore(go, lines[0], 0, 0);
            // Left and right of 0 give both rides a TotalScore of 0, so only the time separates
            // them.
            await SaveScore(go, lines[1], 0, 0, 8.1m);
            await CalculatePayoffs(go);

            lines = await LoadPoints(new List<int> { go.CompetitionEventId });
            // The ride with a null time still gets a place, after the timed ride, rather than
            // being left unplaced.
            Assert.Equal((null, 2), (lines[0].Rides.Single().TotalTime, lines[0].Rides.Single().Place));
            Assert.Equal((8.1m, 1), (lines[1].Rides.Single().TotalTime, lines[1].Rides.Single().Place));
        }

        [Fact]
        public async Task Reride_GivesTheEntryTheRerideStock_AndDecliningRestoresTheRide()
        {
            var go = CreateGo();
            var ceIds = new List<int> { go.CompetitionEventId };
            var rerideService = IoC.Get<IRerideService>();
            // Registers the spare horse as reride number 1 for this go; AddNew is expected to
            // report success.
            Assert.True(await rerideService.AddNew(new RerideEntry { RodeoId = go.RodeoId, CompetitionEventId = go.CompetitionEventId, StockId = go.RerideStockId, RerideNumber = 1 }));
            // Bo was drawn on the reride horse, which the reride takes off his entry.
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var boId = go.MemberIds[1];
                // Putting the second member on the reride horse sets up the later step in which
                // the horse is taken off any other entry once it is given as a reride. The entity
                // is tracked, so SaveChanges writes the change.
                unitOfWork.EventEntries.Single(e => e.MemberId == boId).StockId = go.RerideStockId;
                unitOfWork.SaveChanges();
            }

            var lines = await LoadPoints(ceIds);
            var line = lines[0];
            // The first member rides 30+31=61 before the reride. The history row repeats these
            // values, and declining is later expected to bring back exactly this ride.
            await SaveScore(go, line, 30, 31);

            // RerideSelectionViewModel.LoadData
            Assert.Contains(rerideService.GetAllRerideCodes(), c => c.RerideCodeId == RerideCodeIds.Fouled);
            // With one unused reride horse registered, exactly one offer is expected for bareback
            // in this go.
            var offered = Assert.Single(rerideService.GetReridesForCompetitionEvents(ceIds, new List<EventIds> { EventIds.BB }, false));
            // The stock id resolves to the rodeo stock name given in CreateGo.
            Assert.Equal("Reride Horse", await IoC.Get<IStockService>().GetStockName(go.RodeoId, offered.Stock));
            // No history exists yet for the first member, which the later Assert.Single on the
            // line's RerideHistories depends on.
            var existing = await rerideService.GetRerideHistoryEntriesForContestants(go.RodeoId, new List<EventIds> { EventIds.BB }, new List<int> { go.MemberIds[0] }, ceIds);
            Assert.Empty(existing);

            // ActionShowRerideDialog: the history row, then the reride stock taken off the others.
            var entry = line.FirstEventEntry;
            // The row keeps the reride horse in StockId and the drawn horse in OriginalStockId,
            // together with the score already ridden. These are the values the declined ride is
            // expected to show afterwards.
            Assert.True(await rerideService.AddRerideHistories(new List<RerideHistory>
            {
                new RerideHistory
                {
                    EventEntryId = entry.EventEntryId, CompetitionPosition = entry.CompetitionPosition, GoPosition = entry.GoPosition,
                    RandomNumber = offered.RerideNumber, RerideCodeId = RerideCodeIds.Fouled, RerideTime = DateTime.Now,
                    StockId = offered.StockId, LeftRide = 30, RightRide = 31, TotalScore = 61, OriginalStockId = entry.Stock.StockId
                }
            }));

            var eventEntryService = IoC.Get<IEventEntryService>();
            // Entries still holding the offered horse are found by StockId; only the second member
            // matches, because of the change made at the start of this test.
            var others = (await eventEntryService.GetByCompetitionEvent(ceIds)).Where(e => e.StockId == offered.StockId).ToList();
            Assert.Equal(go.MemberIds[1], Assert.Single(others).MemberId);
            // Save takes no arguments and is called on the same service that returned the entries.
            // The following block reads the cleared StockId back through a new unit of work.
            others.ForEach(e => e.StockId = null);
            await eventEntryService.Save();

            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var boId = go.MemberIds[1];
                Assert.Null(unitOfWork.EventEntries.Single(e => e.MemberId == boId).StockId);
            }

            lines = await LoadPoints(ceIds);
            // After the history row is added, the reloaded line carries it and the reride horse is
            // no longer offered.
            var history = Assert.Single(lines[0].RerideHistories);
            Assert.Equal(go.RerideStockId, history.StockId);
            Assert.Empty(rerideService.GetReridesForCompetitionEvents(ceIds, new List<EventIds> { EventIds.BB }, false));

            // DeclineReride, then Save.
            Assert.True(await rerideService.DeclineReride(lines[0].RerideHistories));
            await rerideService.Save();

            lines = await LoadPoints(ceIds);
            Assert.Empty(lines[0].RerideHistories);
            var ride = lines[0].Rides.Single();
            Assert.Equal(61m, ride.TotalScore);
            Assert.Equal(go.StockIds[0], ride.StockId);
        }

        /// <summary>
        /// Bareback has no configuration while saddle bronc keeps one. Recalculating both together
        /// is still expected to rank the saddle bronc rides: 80 and 85 give places 2 and 1.
        /// </summary>
        [Fact]
        public async Task Standings_AreRankedForEveryGo_WhenAnEarlierGoHasNoConfiguration()
        {
            // The bareback go (made first) loses its configuration; a saddle bronc go with one
            // follows and both are recalculated together.
            var go = CreateGo();
            int sbId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // CreateGo adds exactly one configuration for the rodeo, so Single finds the
                // bareback one.
                unitOfWork.EventConfigurations.Remove(unitOfWork.EventConfigurations.Single(c => c.RodeoId == go.RodeoId));
                var competition = unitOfWork.Competitions.Single(c => c.RodeoId == go.RodeoId);
                // Navigation properties link the new rows because their ids are not assigned until
                // SaveChanges.
                var sb = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = go.RodeoId, Competition = competition, EventId = EventIds.SB, GoNumber = 1, GoType = GoType.LongGo });
                unitOfWork.EventConfigurations.Add(new EventConfiguration { RodeoId = go.RodeoId, EventId = EventIds.SB, GoCount = 1, LeftRightJudgesSets = 1, PayoffActionEnum = PayoffAction.Go });
                for (var i = 0; i < 2; i++)
                {
                    var memberId = go.MemberIds[i];
                    var entry = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = go.RodeoId, CompetitionEvent = sb, MemberId = memberId, CompetitionPosition = i + 1, GoPosition = i + 1 });
                    // i = 0 gives the first member 80, and i = 1 gives the second member 85.
                    unitOfWork.Rides.Add(new RideResult { RodeoId = go.RodeoId, CompetitionEvent = sb, EventEntry = entry, MemberId = memberId, TotalScore = 80 + i * 5, RideCodeId = RideCodeIds.Competed });
                }

                unitOfWork.SaveChanges();
                // The id is read after SaveChanges, once the database has assigned it.
                sbId = sb.CompetitionEventId;
            }

            await IoC.Get<IStandingsService>().CalcRodeoEventStandings(go.RodeoId, new List<int> { go.CompetitionEventId, sbId });

            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var places = unitOfWork.Rides.Where(r => r.CompetitionEventId == sbId).OrderBy(r => r.MemberId).Select(r => r.StandingPlace).ToList();
                // Ordered by MemberId, which follows creation order here, so the expected {2, 1}
                // puts the 80 ride second and the 85 ride first.
                Assert.Equal(new int?[] { 2, 1 }, places);
            }
        }

        /// <summary>
        /// The first member gets a second event with no world standing. Single then requires one
        /// row for her across both events, carrying the 1500 from bareback.
        /// </summary>
        [Fact]
        public async Task WorldStandings_KeepTheSeasonEarnings_OfAMemberInTwoEvents()
        {
            // Ann rides bareback and saddle bronc; only her bareback world standing has earnings.
            var go = CreateGo();
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var annId = go.MemberIds[0];
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = go.RodeoId, MemberId = annId, EventId = EventIds.SB, ContestantNumber = 10, GoNumber = 1 });
                // RodeoSeasonId 1 matches the season of the rodeo created in CreateGo.
                unitOfWork.Standings.Add(new Standing { MemberId = annId, RodeoSeasonId = 1, StandingTypeId = StandingTypeIds.WorldStandings, EventId = EventIds.BB, Place = 3, Earnings = 1500m });
                unitOfWork.SaveChanges();
            }

            var standings = await IoC.Get<IStandingsService>().GetWorldStandings(go.RodeoId, new List<EventIds> { EventIds.BB, EventIds.SB });

            Assert.Equal(1500m, standings.Single(s => s.MemberId == go.MemberIds[0]).SeasonWinnings);
        }

        /// <summary>
        /// The first member's two rides pay 100 and 50, so her standing is expected to show 150,
        /// with neither ride counted twice.
        /// </summary>
        [Fact]
        public async Task Standings_CountEachRidesWinningsOnce_ForAMemberWithTwoRides()
        {
            // Ann won 100 in go 1 and 50 in go 2; Bo rode go 1 only.
            var go = CreateGo();
            var ceIds = new List<int> { go.CompetitionEventId };
            List<RideResult> allRides;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var competition = unitOfWork.Competitions.Single(c => c.RodeoId == go.RodeoId);
                var go2 = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = go.RodeoId, Competition = competition, EventId = EventIds.BB, GoNumber = 2, GoType = GoType.LongGo });
                // A null event means the ride goes on the entry CreateGo drew in go 1; go2 means a
                // new entry is created. The cast on the first tuple fixes the array's element
                // type.
                foreach (var (ce, memberId, score, money) in new[] { ((CompetitionEvent)null, go.MemberIds[0], 80m, 100m), (null, go.MemberIds[1], 70m, 0m), (go2, go.MemberIds[0], 75m, 50m) })
                {
                    var entry = ce == null ? unitOfWork.EventEntries.Single(e => e.MemberId == memberId) : unitOfWork.EventEntries.Add(new EventEntry { RodeoId = go.RodeoId, CompetitionEvent = ce, MemberId = memberId, CompetitionPosition = 1, GoPosition = 1 });
                    // For go 1 the id comes from the saved entry. For go 2 the new entry's id is
                    // still 0, so the CompetitionEvent navigation supplies the link.
                    unitOfWork.Rides.Add(new RideResult { RodeoId = go.RodeoId, CompetitionEventId = entry.CompetitionEventId, CompetitionEvent = ce, EventEntry = entry, MemberId = memberId, TotalScore = score, PayoffMoney = money, RideCodeId = RideCodeIds.Competed });
                }

                unitOfWork.SaveChanges();
                ceIds.Add(go2.CompetitionEventId);
                // The related rows are loaded eagerly and untracked, so the list stays usable
                // after the unit of work is disposed.
                allRides = unitOfWork.Rides.Where(r => r.RodeoId == go.RodeoId).Include(r => r.EventEntry).Include(r => r.CompetitionEvent).Include(r => r.Member).AsNoTracking().ToList();
            }

            // GetStandings is called on the concrete PlacementService, so the resolved interface
            // is cast to it.
            var standings = await ((PlacementService)IoC.Get<IPlacementService>()).GetStandings(false, go.RodeoId, EventIds.BB, new List<int?> { null }, false, ceIds, allRides);

            Assert.Equal(150m, standings.Single(s => s.MemberId == go.MemberIds[0]).Winnings);
        }

        [Fact]
        public async Task Standings_ListEveryMember_WhenNoGoIsSelected()
        {
            // Ann scores 82 and Bo 78; the event's standings are asked for with no go chosen, as
            // the standings export does.
            var go = CreateGo();
            var lines = await LoadPoints(new List<int> { go.CompetitionEventId });
            await SaveScore(go, lines[0], 40, 42);
            await SaveScore(go, lines[1], 38, 40);

            // No go, competition or other filter is given; every member of the event is expected,
            // each with a go score.
            var standings = await IoC.Get<IStandingsService>().GetRodeoEventStandings(go.RodeoId, new List<EventIds> { EventIds.BB }, null, null, null);

            // Rows are sorted by first name, so the check does not depend on the order the service
            // returns them in.
            Assert.Equal(new[] { ("Ann", (decimal?)82m), ("Bo", 78m) }, standings.Select(s => (s.Team.Members.Single().Member.FirstName, s.GoScoreOrTime)).OrderBy(s => s.Item1));
        }

        [Fact]
        public async Task Standings_PlaceTheFastestAverageFirst_ForATimedEvent()
        {
            // Ann runs 9.5 and Bo 8.1 in a tie-down go that has an average.
            var go = CreateGo(EventIds.TD);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // HasAverage is switched on after seeding; the entity is tracked, so SaveChanges
                // stores it.
                unitOfWork.EventConfigurations.Single(c => c.RodeoId == go.RodeoId).HasAverage = true;
                unitOfWork.SaveChanges();
            }
            var lines = await LoadPoints(new List<int> { go.CompetitionEventId });
            await SaveScore(go, lines[0], 0, 0, 9.5m);
            await SaveScore(go, lines[1], 0, 0, 8.1m);

            var standings = await IoC.Get<IStandingsService>().GetRodeoEventStandings(go.RodeoId, new List<EventIds> { EventIds.TD }, null, null, null);

            // 8.1 beats 9.5, so the second member is expected to hold average place 1.
            Assert.Equal(new[] { ("Ann", (int?)2), ("Bo", 1) }, standings.Select(s => (s.Team.Members.Single().Member.FirstName, s.AveragePlace)).OrderBy(s => s.Item1));
        }

        [Fact]
        public void RideCodes_ListsAllCodes_OrOnlyDisqualifiedAndInjured()
        {
            // No go is needed to read ride codes, but the database and services must still be set
            // up before IoC.Get works.
            TestDatabase.CreateFresh();
            AppServices.Create();
            var rideResultService = IoC.Get<IRideResultService>();

            var all = rideResultService.GetAllRideCodes(false);
            var dqInjured = rideResultService.GetAllRideCodes(true);

            Assert.Contains(all, c => c.RideCodeId == RideCodeIds.BuckedOff);
            // With true, only these two codes are expected; both sides are compared as sets sorted
            // by enum value.
            Assert.Equal(new[] { RideCodeIds.Injured, RideCodeIds.Disqualified }, dqInjured.Select(c => c.RideCodeId).OrderBy(c => c));
        }

        /// <summary>
        /// LoadData: the go's stock and reride stock, then the points lines.
        /// </summary>
        private static async Task<List<PointsLineItemModel>> LoadPoints(List<int> competitionEventIds)
        {
            var stockService = IoC.Get<IStockService>();
            // The go's drawn stock and its reride stock are combined, so GetPoints can resolve the
            // spare horse as well as the drawn ones.
            var rodeoStocks = await stockService.GetByCompetitionEventAsync(competitionEventIds);
            rodeoStocks.AddRange(await stockService.GetRerideStockByCompetitionEventAsync(competitionEventIds));
            return await IoC.Get<IPointsService>().GetPoints(competitionEventIds, rodeoStocks);
        }

        /// <summary>
        /// ActualSave for a scored or timed ride: a new ride result per entry of the line.
        /// </summary>
        private static async Task SaveScore(Go go, PointsLineItemModel line, decimal leftRide, decimal rightRide, decimal? totalTime = null)
        {
            var rideResultService = IoC.Get<IRideResultService>();
            // A line can hold several entries, and one ride result is built for each of them.
            var entries = line.EventEntries.ToList();
            // MemberId.Value throws for an entry that has no member.
            var existing = await rideResultService.GetByCompetitionEvent(new List<int> { go.CompetitionEventId }, entries.Select(e => e.MemberId.Value).ToList());
            Assert.Empty(existing);
            // TotalScore is the sum of the two halves, for example 40 + 42 = 82. Stock comes from
            // each entry's current draw.
            await rideResultService.AddRides(entries.Select(e => new RideResult
            {
                RodeoId = go.RodeoId,
                CompetitionEventId = e.CompetitionEventId,
                EventEntryId = e.EventEntryId,
                MemberId = e.MemberId.Value,
                CompetitionPosition = e.CompetitionPosition,
                JudgesSheetNumber = line.JudgesSheet,
                LeftRide = leftRide,
                RightRide = rightRide,
                TotalScore = leftRide + rightRide,
                TotalTime = totalTime,
                StockId = e.StockId,
                RideTimestamp = DateTime.Now,
                RideCodeId = RideCodeIds.Competed
            }).ToList(), true);
        }

        /// <summary>
        /// CalculatePayoffs with no day money: the go is set complete and, once it is, standings,
        /// payoffs and placement are recalculated (UpdatePayoffsBackground).
        /// </summary>
        private static async Task CalculatePayoffs(Go go)
        {
            var competitionEventService = IoC.Get<ICompetitionEventService>();
            var ceIds = new List<int> { go.CompetitionEventId };
            // The go is marked complete first; the payout and the recalculations below follow it,
            // in this order.
            Assert.True(await competitionEventService.SetComplete(go.CompetitionEventId));

            List<CompetitionEvent> selected;
            EventConfiguration configuration;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Competition is loaded eagerly so the selected events still carry it after the
                // unit of work is disposed.
                selected = unitOfWork.CompetitionEvents.Include(c => c.Competition).Where(c => c.CompetitionEventId == go.CompetitionEventId).ToList();
                // Single throws if the go's configuration has been removed.
                configuration = unitOfWork.EventConfigurations.Single(c => c.RodeoId == go.RodeoId && c.EventId == go.EventId);
            }

            Assert.True(await competitionEventService.DoCalcPayout(configuration, selected));
            await IoC.Get<IRideResultService>().UpdateStandingsPayoff(go.RodeoId, ceIds);
            await IoC.Get<IPayoffCalculationService>().CalculateAndSavePayoffForEventAsync(go.RodeoId, ceIds);
            // Placement is recalculated only for this go's event, after the standings and payoffs
            // are saved.
            await IoC.Get<IPlacementService>().CalculatePlacement(go.RodeoId, ceIds, new List<EventIds> { go.EventId }, false, false);
        }

        /// <summary>
        /// Holds the ids CreateGo seeded so the tests can find their rows again.
        /// </summary>
        private class Go
        {
            public int RodeoId;
            public int CompetitionEventId;
            /// <summary>
            /// Index 0 is the first member and index 1 the second; these line up with StockIds.
            /// </summary>
            public List<int> MemberIds = new List<int>();
            public List<int> StockIds = new List<int>();
            /// <summary>
            /// The third horse, which is not drawn on any entry when CreateGo returns.
            /// </summary>
            public int RerideStockId;
            public EventIds EventId;
        }

        /// <summary>
        /// A fresh database with a rodeo whose one go (bareback unless told) draws Ann and Bo on
        /// two horses, a third horse kept for rerides, and the event's configuration. (The seed has
        /// no payoff tables for the rough stock events, so the go pays nothing here.)
        /// </summary>
        private static Go CreateGo(EventIds eventId = EventIds.BB)
        {
            // Rebuilds the database and service registrations, so each test starts from the seed
            // alone.
            TestDatabase.CreateFresh();
            AppServices.Create();
            var go = new Go { EventId = eventId };
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, RodeoTypeId = RodeoTypeIds.Standard, Name = "Points Rodeo", StartDate = new DateTime(2024, 6, 1), EndDate = new DateTime(2024, 6, 2) });
                var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1", SequenceNumber = 1, StartDate = new DateTime(2024, 6, 1, 19, 0, 0) });
                var competitionEvent = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = eventId, GoNumber = 1, GoType = GoType.LongGo });
                unitOfWork.EventConfigurations.Add(new EventConfiguration { Rodeo = rodeo, EventId = eventId, GoCount = 1, LeftRightJudgesSets = 1, PayoffActionEnum = PayoffAction.Go, });
                var contractor = unitOfWork.StockContractors.Add(new Contractor { Name = "Zed Rodeo Co", Initials = "ZZ" });
                var stock = new List<Stock>();
                foreach (var name in new[] { "Horse A", "Horse B", "Reride Horse" })
                {
                    // Brand is the name's last character: "A", "B" and "e".
                    stock.Add(unitOfWork.Stock.Add(new Stock { Brand = name.Substring(name.Length - 1), Name = name, EventId = eventId, Contractor = contractor, AnimalTypeId = AnimalTypeIds.Horse, Active = true }));
                    // Each horse also gets a rodeo stock row with the same name, which is what
                    // GetStockName is expected to return.
                    unitOfWork.RodeoStock.Add(new RodeoStock { Rodeo = rodeo, Stock = stock.Last(), EventId = eventId, Name = name });
                }

                // Saved here so the horses have ids before the entries and the Go holder use them.
                unitOfWork.SaveChanges();
                var position = 0;
                foreach (var firstName in new[] { "Ann", "Bo" })
                {
                    // Member numbers are 100 and 101, and contestant numbers 10 and 11.
                    var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeo.RodeoId, FirstName = firstName, LastName = "Rider", MemberNumber = 100 + position });
                    // Saved per member because ContestantEvent is linked by MemberId, which only
                    // exists after the save.
                    unitOfWork.SaveChanges();
                    unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = member.MemberId, EventId = eventId, ContestantNumber = 10 + position, GoNumber = 1 });
                    // Positions 1 and 2 draw stock[0] and stock[1]; stock[2] stays free for
                    // rerides.
                    unitOfWork.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionEvent = competitionEvent, Member = member, Stock = stock[position], CompetitionPosition = position + 1, GoPosition = position + 1 });
                    go.MemberIds.Add(member.MemberId);
                    go.StockIds.Add(stock[position].StockId);
                    position++;
                }

                unitOfWork.SaveChanges();
                // Code that reads the active rodeo now sees this rodeo rather than one left from
                // an earlier test.
                ApplicationState.ActiveRodeo = rodeo;
                go.RodeoId = rodeo.RodeoId;
                go.CompetitionEventId = competitionEvent.CompetitionEventId;
                go.RerideStockId = stock[2].StockId;
            }

            return go;
        }
    }
}
