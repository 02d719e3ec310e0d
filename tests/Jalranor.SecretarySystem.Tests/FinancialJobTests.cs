/*
 * Drives the money-related services the way the financial screens call them, against a freshly
 * built database in each test. Every test adds a rodeo through AddRodeo and seeds the rule, entry,
 * ride, fee or winnings rows it needs in one unit of work. It then resolves services through
 * IoC.Get, replays the screen's calls in order, and checks the results by reading them back
 * through the services. SetDefaultAppearanceFee replays the appearance fee part of the financial
 * configuration update and is called twice by the appearance fee test. The expected amounts are
 * worked by hand from the seeded purses, fees and percentages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Financial configuration and the screens it opens: payoff values (PayoffValuesViewModel), manual
    /// payout (ManualPayoutViewModel), appearance fees (AppearanceFeeViewModel) and its own update
    /// (FinancialConfigurationViewModel); the Fees screen (FeeConfigurationViewModel) and the payoff
    /// purse its entry fees feed.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class FinancialJobTests
    {
        /// <summary>
        /// No rodeo-specific payoff rows are seeded, so the first reads return the rodeo type's
        /// rows. After the three saves, the reads must return rows with their own ids that carry
        /// the edited values.
        /// </summary>
        [Fact]
        public async Task PayoffValues_LoadsTheRodeoTypeDefaults_AndSavesTheEditedValuesAsTheRodeosOverrides()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            // The rodeo gets a single configuration, for SW, which is the event all the rule rows
            // below use.
            var rodeoId = AddRodeo(EventIds.SW);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The rodeo type's default rules, as the rodeo download stores them.
                unitOfWork.RodeoTypePayoffMasters.Add(new RodeoTypePayoffMaster { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.SW, GoCount = 1, PayoffDivider = 1m, PayoffMultiplier = 1m });
                // The two master rows differ only in GoCount, so the edit below can pick the
                // GoCount 2 row while the GoCount 1 row must come back as it was.
                unitOfWork.RodeoTypePayoffMasters.Add(new RodeoTypePayoffMaster { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.SW, GoCount = 2, PayoffDivider = 7m, PayoffMultiplier = 2m });
                // The four place bands are contiguous by money: 0 to 2999.99 pays 4 places, 3000
                // to 6999.99 pays 6, 7000 to 12500 pays 8, and above 12500 pays 8 from go 2 on.
                unitOfWork.RuleSetPayoffPlaces.Add(new RuleSetPayoffPlaces { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.SW, LowerGo = 1, UpperGo = 999, LowerMoney = 0m, UpperMoney = 2999.99m, NumberPlaces = 4 });
                unitOfWork.RuleSetPayoffPlaces.Add(new RuleSetPayoffPlaces { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.SW, LowerGo = 1, UpperGo = 999, LowerMoney = 3000m, UpperMoney = 6999.99m, NumberPlaces = 6 });
                unitOfWork.RuleSetPayoffPlaces.Add(new RuleSetPayoffPlaces { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.SW, LowerGo = 1, UpperGo = 999, LowerMoney = 7000m, UpperMoney = 12500m, NumberPlaces = 8 });
                unitOfWork.RuleSetPayoffPlaces.Add(new RuleSetPayoffPlaces { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.SW, LowerGo = 2, UpperGo = 999, LowerMoney = 12500.01m, UpperMoney = 999999999.99m, NumberPlaces = 8 });
                // The two percentage rows for a two-place payout add up to 100 (60 + 40).
                unitOfWork.RuleSetPayoffPercentages.Add(new RuleSetPayoffPercentage { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.SW, NumberPlaces = 2, ActualPlace = 1, Percentage = 60m });
                unitOfWork.RuleSetPayoffPercentages.Add(new RuleSetPayoffPercentage { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.SW, NumberPlaces = 2, ActualPlace = 2, Percentage = 40m });
                unitOfWork.SaveChanges();
            }
            var payoffService = IoC.Get<IPayoffService>();

            // Handle(EventCompetitionChangedEvent): the three rule sets of the selected event.
            var masters = await payoffService.GetAllPayoffMasterRecords(EventIds.SW, RodeoTypeIds.Standard, rodeoId);
            var places = await payoffService.GetAllPayoffPlacesRecords(EventIds.SW, RodeoTypeIds.Standard, rodeoId);
            var percentages = await payoffService.GetAllPayoffPercentageRecords(EventIds.SW, RodeoTypeIds.Standard, rodeoId);
            // Each count equals the number of rows seeded for SW, so the reads return every
            // default row and no extra ones.
            Assert.Equal(2, masters.Count);
            Assert.Equal(4, places.Count);
            Assert.Equal(2, percentages.Count);

            // The values edited on screen, then UpdateButton.
            masters.Single(m => m.GoCount == 2 && !m.Finals).PayoffMultiplier = 3m;
            // The edit moves the boundary between the 4-place and 6-place bands from 2999.99/3000
            // to 3499.99/3500, so the money ranges stay contiguous.
            places.Single(p => p.NumberPlaces == 4).UpperMoney = 3499.99m;
            places.Single(p => p.NumberPlaces == 6).LowerMoney = 3500m;
            percentages.Single(p => p.ActualPlace == 1).Percentage = 55m;
            // The edited percentages (55 + 45) still add up to 100.
            percentages.Single(p => p.ActualPlace == 2).Percentage = 45m;
            await payoffService.SavePayoffMasterOverride(masters);
            await payoffService.SavePayoffPercentageOverride(percentages);
            // The places override is the only save that also takes the rodeo id and rodeo type.
            await payoffService.SavePayoffPlaceOverride(places, 1, rodeoId, RodeoTypeIds.Standard);

            // The rodeo's rows now, as the screen reloads them.
            masters = await payoffService.GetAllPayoffMasterRecords(EventIds.SW, RodeoTypeIds.Standard, rodeoId);
            places = await payoffService.GetAllPayoffPlacesRecords(EventIds.SW, RodeoTypeIds.Standard, rodeoId);
            percentages = await payoffService.GetAllPayoffPercentageRecords(EventIds.SW, RodeoTypeIds.Standard, rodeoId);
            Assert.Equal(2, masters.Count);
            // Every master row now has a RuleSetPayoffMasterId above zero, which shows the reload
            // returns stored rows for this rodeo.
            Assert.All(masters, m => Assert.True(m.RuleSetPayoffMasterId > 0));
            Assert.Equal(3m, masters.Single(m => m.GoCount == 2 && !m.Finals).PayoffMultiplier);
            Assert.Equal(4, places.Count);
            Assert.All(places, p => Assert.True(p.RuleSetPayoffPlacesId > 0));
            Assert.Equal(3499.99m, places.Single(p => p.NumberPlaces == 4).UpperMoney);
            Assert.Equal(3500m, places.Single(p => p.NumberPlaces == 6).LowerMoney);
            // The two 8-place bands were not edited, yet they must also be stored. Ordered by
            // LowerGo, they keep lower money 7000 for go 1 and 12500.01 for go 2.
            Assert.Equal(new[] { (1, 7000m), (2, 12500.01m) }, places.Where(p => p.NumberPlaces == 8).Select(p => (p.LowerGo, p.LowerMoney)).OrderBy(p => p.LowerGo));
            // Ordering by ActualPlace ties each edited percentage to its place: 55 for first and
            // 45 for second.
            Assert.Equal(new[] { 55m, 45m }, percentages.OrderBy(p => p.ActualPlace).Select(p => p.Percentage));
        }

        [Fact]
        public async Task ManualPayout_SavesHandEnteredGoAndAverageMoney_AndResetRecalculatesTheGo()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            // AddRodeo is given BB alone, so the Single call on the next line finds exactly one
            // configuration.
            var rodeoId = AddRodeo(EventIds.BB);
            int competitionEventId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The committee purse of 1000 is what the reset later pays out, at 600 and 400.
                unitOfWork.EventConfigurations.Single(c => c.RodeoId == rodeoId).CommitteePurse = 1000m;
                var competition = unitOfWork.Competitions.Add(new Competition { RodeoId = rodeoId, CompetitionType = CompetitionType.Performance, Description = "Perf 1", SequenceNumber = 1, StartDate = new DateTime(2024, 10, 1) });
                var goRound = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo, AllRidesComplete = true });
                // The go pays two places, 60 and 40 per cent of the whole purse.
                unitOfWork.RodeoTypePayoffMasters.Add(new RodeoTypePayoffMaster { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.BB, RodeoPayoffType = RodeoPayoffType.LongGo, GoCount = 1, PayoffDivider = 1m, PayoffMultiplier = 1m });
                unitOfWork.RuleSetPayoffPercentages.Add(new RuleSetPayoffPercentage { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.BB, RulesetPayoffType = RodeoPayoffType.LongGo, NumberPlaces = 2, ActualPlace = 1, Percentage = 60m });
                unitOfWork.RuleSetPayoffPercentages.Add(new RuleSetPayoffPercentage { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.BB, RulesetPayoffType = RodeoPayoffType.LongGo, NumberPlaces = 2, ActualPlace = 2, Percentage = 40m });
                var names = new[] { "Ada", "Bo" };
                for (var i = 0; i < names.Length; i++)
                {
                    // Ada scores 80 and places first; Bo scores 79 and places second. The go rows
                    // and the aggregate rows use the same places.
                    var member = unitOfWork.Members.Add(new Member { RodeoId = rodeoId, FirstName = names[i], LastName = "Rider", MemberNumber = i + 1, CardTypeId = CardTypeIds.JALRANORCard });
                    var entry = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = goRound, OriginalCompetitionEvent = goRound, Member = member, CompetitionPosition = i + 1, GoPosition = i + 1 });
                    unitOfWork.Rides.Add(new RideResult { RodeoId = rodeoId, CompetitionEvent = goRound, EventEntry = entry, Member = member, JudgesSheetNumber = 1, GoPosition = i + 1, TotalScore = 80m - i, Place = i + 1 });
                    // The aggregate rows are complete and eligible, which gives the average mode
                    // two placed rows to pay.
                    unitOfWork.AggregateData.Add(new AggregateData { RodeoId = rodeoId, EventId = EventIds.BB, Member = member, Place = i + 1, AggregateComplete = true, EligibleForAggregate = true, NumberScores = 1, SummaryScore = 80m - i });
                }
                unitOfWork.SaveChanges();
                competitionEventId = goRound.CompetitionEventId;
            }
            var rideResultService = IoC.Get<IRideResultService>();
            var competitionEventService = IoC.Get<ICompetitionEventService>();
            var configurationService = IoC.Get<IEventConfigurationService>();

            // LoadData (go mode), the amounts typed in, then Save.
            var goData = await IoC.Get<IGoRoundService>().GetGoRoundData(rodeoId, EventSelectionIds.BB, null, competitionEventId, 1, true, true, false, false, true);
            // The go data comes back in place order, Ada then Bo, and the amount checks below rely
            // on that order.
            Assert.Equal(new[] { "Ada", "Bo" }, goData.Select(g => g.FirstName));
            // The typed amounts (700 and 300) also total 1000 but differ from the 600 and 400 the
            // rules give, so the reset at the end can be told apart from the manual payout.
            await rideResultService.SavePayoffs(goData.Select(g => new RideResultPayoffModel { RideResultId = g.RideResultId, MemberId = g.MemberId, DayMoney = g.DayMoney, PayoffMoney = g.FirstName == "Ada" ? 700m : 300m, GroundMoney = g.GroundMoney }).ToList());
            var go = await competitionEventService.GetCompetitionEvent(competitionEventId);
            // The overwrite flag is set and saved only after the hand-entered payoffs are stored.
            go.IsPayoutOverwritten = true;
            await competitionEventService.AddOrUpdateCompetitionEvent(go);

            goData = await IoC.Get<IGoRoundService>().GetGoRoundData(rodeoId, EventSelectionIds.BB, null, competitionEventId, 1, true, true, false, false, true);
            // The reload returns the typed amounts rather than the rule-based ones.
            Assert.Equal(new[] { 700m, 300m }, goData.Select(g => g.PayoffMoney));
            Assert.True((await competitionEventService.GetCompetitionEvent(competitionEventId)).IsPayoutOverwritten);

            // Average mode: LoadData, the amounts typed in, then Save.
            var aggregates = await IoC.Get<IAggregateDataService>().GetAggregates(rodeoId, EventIds.BB, false);
            // GetName gives "Last, First", and ordering by place puts Ada first.
            Assert.Equal(new[] { "Rider, Ada", "Rider, Bo" }, aggregates.OrderBy(a => a.Place).Select(a => a.Member?.GetName()));
            // Place 1 is paid 250 and every other place 150, with no ground money.
            await IoC.Get<IAggregateDataService>().SaveAveragePayoffsAsync(aggregates.Select(a => new AggregateDataPayoffModel { AggregateDataId = a.AggregateDataId, MemberId = a.MemberId, PayoffMoney = a.Place == 1 ? 250m : 150m, GroundMoney = 0m, EventId = EventIds.BB }).ToList());
            var config = await configurationService.GetEventConfigForRodeoEventAsync(rodeoId, EventIds.BB);
            // The average overwrite flag sits on the event configuration, while the go flag sits
            // on the competition event.
            config.IsAveragePayoutOverwritten = true;
            await configurationService.UpdateEventConfig(config);

            Assert.Equal(new[] { 250m, 150m }, (await IoC.Get<IAggregateDataService>().GetAggregates(rodeoId, EventIds.BB, false)).OrderBy(a => a.Place).Select(a => a.PayoffMoney));
            Assert.True((await configurationService.GetEventConfigForRodeoEventAsync(rodeoId, EventIds.BB)).IsAveragePayoutOverwritten);

            // Reset (go mode): the flag comes off and the go is paid from the purse again.
            go = await competitionEventService.GetCompetitionEvent(competitionEventId);
            // Clearing the flag is saved before the recalculation runs, in the same order as the
            // reset.
            go.IsPayoutOverwritten = false;
            await competitionEventService.AddOrUpdateCompetitionEvent(go);
            await IoC.Get<IPayoffCalculationService>().CalculateAndSavePayoffForEventAsync((int?)rodeoId, competitionEventId);

            goData = await IoC.Get<IGoRoundService>().GetGoRoundData(rodeoId, EventSelectionIds.BB, null, competitionEventId, 1, true, true, false, false, true);
            // The recalculation pays 1000 at 60 per cent = 600 to Ada and at 40 per cent = 400 to
            // Bo, replacing the 700 and 300.
            Assert.Equal(new[] { 600m, 400m }, goData.Select(g => g.PayoffMoney));
        }

        [Fact]
        public async Task AppearanceFees_DefaultFeeGivesEveryEntrantARow_AndACustomFeeSurvivesADefaultChange()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            var rodeoId = AddRodeo(EventIds.BB);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var competition = unitOfWork.Competitions.Add(new Competition { RodeoId = rodeoId, CompetitionType = CompetitionType.Performance, Description = "Perf 1", SequenceNumber = 1 });
                var goRound = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                var names = new[] { "Ada", "Bo", "Cy" };
                for (var i = 0; i < names.Length; i++)
                {
                    var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeoId, FirstName = names[i], LastName = "Rider", MemberNumber = i + 1 });
                    // Each rider is entered in BB both as a contestant event and as an event entry
                    // in the single go.
                    unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, Member = member, EventId = EventIds.BB, ContestantNumber = i + 1 });
                    // Cy has turned out, so gets no appearance fee.
                    unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = goRound, Member = member, CompetitionPosition = i + 1, TurnoutCodeId = names[i] == "Cy" ? TurnoutCodeIds.DrawOut : (TurnoutCodeIds?)null });
                }
                unitOfWork.SaveChanges();
            }
            var configurationService = IoC.Get<IEventConfigurationService>();
            Rodeo rodeo;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The rodeo is kept after its unit of work is disposed and passed to
                // GetContestantsAtRodeo later.
                rodeo = unitOfWork.Rodeos.Single(r => r.RodeoId == rodeoId);
            }

            // FinancialConfigurationViewModel: the default fee set to 100, then to 120.
            await SetDefaultAppearanceFee(rodeo, 100m);
            var fees = await configurationService.GetAdditionalWinningsForRodeoEventAsync(rodeoId, EventIds.BB);
            // Only two rows exist, for Ada and Bo. Cy is skipped because of the turnout, and every
            // row is an appearance fee of 100.
            Assert.Equal(2, fees.Count);
            Assert.All(fees, f => Assert.Equal((AddedWinningsType.AppearanceFee, 100m), (f.AddedWinningsTypeId, f.Amount)));

            // AppearanceFeeViewModel (EditByContestant): Bo's fee typed as 150.
            var events = (await IoC.Get<IEventSelectionService>().GetEventSelectionListAsync(rodeoId)).Single().Events.Select(c => c.Event).ToList();
            var contestants = IoC.Get<IContestantService>().GetContestantsAtRodeo(rodeo)
                .Where(c => c.EventEntryData.Any(x => events.Select(e => e.EventId).Contains(x.CompetitionEvent.EventId))).ToList();
            // Cy is still listed, because the filter only asks for an entry in one of the rodeo's
            // events and Cy's turned-out entry counts.
            Assert.Equal(3, contestants.Count);
            var addedWinnings = await configurationService.GetAdditionalWinningsForRodeoEventAsync(rodeoId, events);
            var bo = contestants.Single(c => c.Contestant.FirstName == "Bo");
            // The row is matched by member and by appearance fee type.
            var boFee = addedWinnings.First(x => x.MemberId == bo.Contestant.MemberId && x.AddedWinningsTypeId == AddedWinningsType.AppearanceFee);
            boFee.Amount = 150m;
            await configurationService.UpdateAddedWinnings(boFee);

            // Changing the default from 100 to 120 moves only the rows still at 100.
            await SetDefaultAppearanceFee(rodeo, 120m);
            fees = await configurationService.GetAdditionalWinningsForRodeoEventAsync(rodeoId, EventIds.BB);
            // SingleOrDefault gives null for a contestant with no fee row.
            var amounts = contestants.ToDictionary(c => c.Contestant.FirstName, c => fees.SingleOrDefault(f => f.MemberId == c.Contestant.MemberId)?.Amount);
            // Ada's row was still at the old default of 100, so it moves to 120.
            Assert.Equal(120m, amounts["Ada"]);
            // Bo's custom 150 differs from the old default, so it stays.
            Assert.Equal(150m, amounts["Bo"]);
            // Cy never had a row, and the turnout keeps the default change from adding one.
            Assert.Null(amounts["Cy"]);
            // The new default is also stored on the configuration.
            Assert.Equal(120m, (await configurationService.GetEventConfigForRodeoEventAsync(rodeoId, EventIds.BB)).DefaultAppearanceFee);
        }

        [Fact]
        public async Task FinancialConfiguration_DayMoneyPurseChange_IsSavedAndPaysTheCompletedPerformance()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            var rodeoId = AddRodeo(EventIds.BB);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var competition = unitOfWork.Competitions.Add(new Competition { RodeoId = rodeoId, CompetitionType = CompetitionType.Performance, Description = "Perf 1", SequenceNumber = 1 });
                var goRound = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo, AllRidesComplete = true });
                // The three riders score 80, 78 and 75. No places are set on the rides.
                var scores = new[] { 80m, 78m, 75m };
                for (var i = 0; i < scores.Length; i++)
                {
                    var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeoId, FirstName = "Rider " + i, LastName = "Rider", MemberNumber = i + 1 });
                    var entry = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = goRound, OriginalCompetitionEvent = goRound, Member = member, CompetitionPosition = i + 1 });
                    unitOfWork.Rides.Add(new RideResult { RodeoId = rodeoId, CompetitionEvent = goRound, EventEntry = entry, Member = member, JudgesSheetNumber = 1, TotalScore = scores[i] });
                }
                unitOfWork.SaveChanges();
            }
            var configurationService = IoC.Get<IEventConfigurationService>();

            // RefreshData, the committee day money purse and paid places typed in, then UpdateButton.
            var original = await configurationService.GetEventConfigForRodeoEventAsync(rodeoId, EventIds.BB);
            var linked = (await IoC.Get<IEventSelectionService>().GetEventSelectionListAsync(rodeoId)).Single().Events;
            // Before the update there is no day money fee configuration and the committee day
            // money purse is 0.
            Assert.Empty(await IoC.Get<IEventFeeConfigurationService>().GetDayMoneyConfigForEvent(rodeoId, EventIds.BB));
            Assert.Equal(0m, original.CommitteeDayMoneyPurse);
            // Every linked configuration is given the new purse and paid places and saved, as the
            // screen's update does.
            foreach (var ec in linked)
            {
                ec.CommitteeDayMoneyPurse = 500m;
                ec.DayMoneyPayoutPositions = 2;
                await configurationService.UpdateEventConfig(ec);
            }
            // CalculateAllCompletedPerfs returns a message; an empty one means success, and any
            // text is shown when the assertion fails.
            var message = await IoC.Get<IDayMoneyCalculationService>().CalculateAllCompletedPerfs(rodeoId, EventIds.BB, LogTaskType.FINANCIALCONFIGURATION);

            Assert.True(string.IsNullOrWhiteSpace(message), message);
            var saved = await configurationService.GetEventConfigForRodeoEventAsync(rodeoId, EventIds.BB);
            // Both typed values, purse 500 and two paid positions, are read back from the stored
            // configuration.
            Assert.Equal((500m, 2), (saved.CommitteeDayMoneyPurse, saved.DayMoneyPayoutPositions));
            var rides = await IoC.Get<IRideResultService>().GetRidesForRodeo(rodeoId);
            // The 500 purse is split over two paid places, so the two highest scores (80 and 78)
            // get 250 each and the 75 gets 0.
            Assert.Equal(new decimal?[] { 250m, 250m, 0m }, rides.OrderByDescending(r => r.TotalScore).Select(r => r.DayMoney));
        }

        [Fact]
        public async Task PayoffPurse_AddsTheEntryFees_AndPaysTheGoFromIt()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            var rodeoId = AddRodeo(EventIds.SB);
            int competitionEventId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Single works because AddRodeo was given SB alone.
                var config = unitOfWork.EventConfigurations.Single(c => c.RodeoId == rodeoId);
                (config.CommitteePurse, config.SponsorPurse, config.DeductionPercent) = (2000m, 300m, 5m);
                // The per-entry fee of the Purchase card, as the rodeo download stores it.
                unitOfWork.EventFeeConfigurations.Add(new EventFeeConfiguration { RodeoId = rodeoId, EventId = EventIds.SB, FeeCodeId = FeeCodeIds.Entry, CardTypeId = CardTypeIds.Purchase, Amount = 150m });
                var competition = unitOfWork.Competitions.Add(new Competition { RodeoId = rodeoId, CompetitionType = CompetitionType.Performance, Description = "Perf 1", SequenceNumber = 1, StartDate = new DateTime(2024, 10, 1) });
                var goRound = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = competition, EventId = EventIds.SB, GoNumber = 1, GoType = GoType.LongGo, AllRidesComplete = true });
                // Three places at 50, 30 and 20 per cent of the whole purse.
                unitOfWork.RodeoTypePayoffMasters.Add(new RodeoTypePayoffMaster { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.SB, RodeoPayoffType = RodeoPayoffType.LongGo, GoCount = 1, PayoffDivider = 1m, PayoffMultiplier = 1m });
                // One band covers every go and every amount, so the go always pays three places.
                unitOfWork.RuleSetPayoffPlaces.Add(new RuleSetPayoffPlaces { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.SB, RodeoPayoffType = RodeoPayoffType.LongGo, LowerGo = 1, UpperGo = 999, LowerMoney = 0m, UpperMoney = 999999999.99m, NumberPlaces = 3 });
                var percentages = new[] { 50m, 30m, 20m };
                for (var i = 0; i < percentages.Length; i++)
                {
                    unitOfWork.RuleSetPayoffPercentages.Add(new RuleSetPayoffPercentage { RodeoTypeId = RodeoTypeIds.Standard, EventId = EventIds.SB, RulesetPayoffType = RodeoPayoffType.LongGo, NumberPlaces = 3, ActualPlace = i + 1, Percentage = percentages[i] });
                }
                // Five riders who paid 150 each; two tie for 2nd.
                var places = new[] { 1, 2, 2, 4, 5 };
                for (var i = 0; i < places.Length; i++)
                {
                    var member = unitOfWork.Members.Add(new Member { RodeoId = rodeoId, FirstName = "Rider " + i, LastName = "Rider", MemberNumber = i + 1, CardTypeId = CardTypeIds.JALRANORCard });
                    var entry = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = goRound, OriginalCompetitionEvent = goRound, Member = member, CompetitionPosition = i + 1, GoPosition = i + 1 });
                    // TotalScore is 80 minus the place (79, 78, 78, 76, 75), so the scores agree
                    // with the places.
                    unitOfWork.Rides.Add(new RideResult { RodeoId = rodeoId, CompetitionEvent = goRound, EventEntry = entry, Member = member, JudgesSheetNumber = 1, GoPosition = i + 1, TotalScore = 80m - places[i], Place = places[i] });
                    // Each rider has an entry fee row of 150, so the entry fees total 5 × 150 =
                    // 750.
                    unitOfWork.Fees.Add(new Fee { RodeoId = rodeoId, Member = member, EventId = EventIds.SB, FeeCodeId = FeeCodeIds.Entry, Amount = 150m });
                }
                unitOfWork.SaveChanges();
                competitionEventId = goRound.CompetitionEventId;
            }

            // Worked by hand: 750 + 2000 = 2750, less 5 % (137.50), plus 300 = 2912.50.
            var purse = await IoC.Get<IPayoffPurseCalculationService>().GetPayoffPurseAsync(rodeoId, EventIds.SB);
            Assert.Equal((750m, 137.50m, 2912.50m), (purse.EntryFees, purse.DeductionAmount, purse.TotalPayout));
            // The go's payoffs are calculated and saved from the purse worked out above.
            await IoC.Get<IPayoffCalculationService>().CalculateAndSavePayoffForEventAsync((int?)rodeoId, competitionEventId);
            var rides = await IoC.Get<IRideResultService>().GetRidesForRodeo(rodeoId);
            // Ordered by place, first gets 50 per cent of 2912.50 = 1456.25. The two tied seconds
            // share the second and third percentages (30 + 20 = 50 per cent = 1456.25), which is
            // 728.125 each, asserted as 728.12. Fourth and fifth are paid 0.
            Assert.Equal(new decimal?[] { 1456.25m, 728.12m, 728.12m, 0m, 0m }, rides.OrderBy(r => r.Place).Select(r => r.PayoffMoney));
        }

        [Fact]
        public async Task Fees_SavesTheDefaultGroupForAnEventWithNoLongGo_AndReadsTheStockFeeToggleBack()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            var rodeoId = AddRodeo(EventIds.BB);
            int memberId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // A permitted performer entered in bareback, which has no long go yet.
                var member = unitOfWork.Members.Add(new Member { RodeoId = rodeoId, FirstName = "Ada", LastName = "Rider", MemberNumber = 1, OrganizationId = OrganizationIds.JALRANOR, CardTypeId = CardTypeIds.PermittedPerformer, CardLevelId = CardLevelIds.NonMemberQualifying });
                // Ada is a contestant in BB with no event entry or competition event, so BB has no
                // long go.
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, Member = member, EventId = EventIds.BB, ContestantNumber = 1 });
                unitOfWork.SaveChanges();
                memberId = member.MemberId;
            }
            var feeConfigurationService = IoC.Get<IEventFeeConfigurationService>();

            // The default (Regular) group of a JALRANOR rodeo: GetSelectedCardTypes and GetSelectedCardLevels.
            Assert.Equal(new[] { OrganizationIds.JALRANOR }, IoC.Get<IContestantService>().GetOrganizationsByMembers(rodeoId));
            // The same card type and card level lists go to Save and to GetAll, so the read finds
            // the group that was saved.
            var cardTypes = new List<CardTypeIds> { CardTypeIds.JALRANORPermit, CardTypeIds.PermittedPerformer };
            var cardLevels = new List<CardLevelIds> { CardLevelIds.NonMemberNonQualifying, CardLevelIds.NonMemberQualifying };

            // Save: the entry fee and the stock charge typed in, the stock fee toggle on.
            foreach (var (feeCode, amount) in new[] { (FeeCodeIds.Entry, 100m), (FeeCodeIds.StockCharge, 25m) })
            {
                // Each Save covers one fee code, and both calls carry StockFeeAppToggle set to
                // true.
                await feeConfigurationService.Save(new EventFeeConfigurationModel { RodeoId = rodeoId, CardTypes = cardTypes, CardLevels = cardLevels, EventId = EventIds.BB, FeeCodeId = feeCode, Amount = amount, StockFeeAppToggle = true });
            }

            // LoadDataAsync: the amounts, and the toggle as the entry fee holds it.
            var configurations = await feeConfigurationService.GetAll(rodeoId, EventIds.BB, cardTypes, cardLevels);
            var entryFee = configurations.First(c => c.FeeCodeId == FeeCodeIds.Entry);
            // The toggle is read from the entry fee row.
            Assert.Equal((100m, true), (entryFee.Amount, entryFee.StockFeeAppToggle));
            Assert.Equal(25m, configurations.First(c => c.FeeCodeId == FeeCodeIds.StockCharge).Amount);
            // Ada's total is the entry fee plus the stock charge, 100 + 25 = 125, even though BB
            // has no long go.
            Assert.Equal(125m, (await IoC.Get<IFeeMaintenanceService>().GetFeesForContestant(rodeoId, memberId, true)).TotalFees);
        }

        [Fact]
        public async Task Fees_FirstSaveKeepsTheRefundableTick_AndCopiesTheFeeToEveryLongGo()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            var rodeoId = AddRodeo(EventIds.SW);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Three long goes, one performance each.
                for (var go = 1; go <= 3; go++)
                {
                    var competition = unitOfWork.Competitions.Add(new Competition { RodeoId = rodeoId, CompetitionType = CompetitionType.Performance, Description = "Perf " + go, SequenceNumber = go });
                    // Long goes 1, 2 and 3 are created, each in its own performance.
                    unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = competition, EventId = EventIds.SW, GoNumber = go, GoType = GoType.LongGo });
                }
                unitOfWork.SaveChanges();
            }
            var feeConfigurationService = IoC.Get<IEventFeeConfigurationService>();
            var cardTypes = new List<CardTypeIds> { CardTypeIds.JALRANORCard };
            var cardLevels = new List<CardLevelIds> { CardLevelIds.FirstPermit };

            // Save: an entry fee with Refundable ticked and a day money fee.
            foreach (var (feeCode, amount) in new[] { (FeeCodeIds.Entry, 150m), (FeeCodeIds.DayMoney, 30m) })
            {
                // Both saves carry IsRefundable set to true, including the day money fee.
                await feeConfigurationService.Save(new EventFeeConfigurationModel { RodeoId = rodeoId, CardTypes = cardTypes, CardLevels = cardLevels, EventId = EventIds.SW, FeeCodeId = feeCode, Amount = amount, IsRefundable = true });
            }

            // LoadDataAsync reads the tick from the entry fee; the financial configuration screen lists day money by go.
            var entryFee = (await feeConfigurationService.GetAll(rodeoId, EventIds.SW, cardTypes, cardLevels)).First(c => c.FeeCodeId == FeeCodeIds.Entry);
            // On the first save of the group the tick is kept, and it is read back from the entry
            // fee.
            Assert.Equal((150m, true), (entryFee.Amount, entryFee.Refundable));
            var dayMoney = await feeConfigurationService.GetDayMoneyConfigForEvent(rodeoId, EventIds.SW);
            // The single day money fee of 30 appears once for each of the three long goes.
            Assert.Equal(new[] { (1, 30m), (2, 30m), (3, 30m) }, dayMoney.OrderBy(c => c.GoNumber).Select(c => (c.GoNumber, c.Amount)));
        }

        [Fact]
        public async Task RodeoFinancials_ATourMemberInBothTourEvents_IsTakenOnceFromTheGrossContestants()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            var rodeoId = AddRodeo(EventIds.BB);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The Poles tour event, whose ProCom fee (20) is below the main one (50).
                unitOfWork.Events.Add(new Event { EventId = EventIds.PoleBending, OrganizationId = OrganizationIds.JALRANOR, Code = "PB", Description = "Pole Bending", DisplayOrder = 13, EventType = EventType.Timed, AnimalType = AnimalTypeIds.NA });
                // The ProCom fee configurations are 50 for BB and 20 for Poles.
                unitOfWork.EventFeeConfigurations.Add(new EventFeeConfiguration { RodeoId = rodeoId, EventId = EventIds.BB, FeeCodeId = FeeCodeIds.Procom, Amount = 50m });
                unitOfWork.EventFeeConfigurations.Add(new EventFeeConfiguration { RodeoId = rodeoId, EventId = EventIds.PoleBending, FeeCodeId = FeeCodeIds.Procom, Amount = 20m });
                // Ada rides bareback; Tess, on the tour, is entered in both BarrelHorse and Poles.
                var ada = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeoId, FirstName = "Ada", LastName = "Rider", MemberNumber = 1 });
                var tess = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeoId, FirstName = "Tess", LastName = "Rider", MemberNumber = 2 });
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, Member = ada, EventId = EventIds.BB, ContestantNumber = 1 });
                // Tess has a contestant event in GB but no fee row for it. Her only fee row is the
                // Poles ProCom fee.
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, Member = tess, EventId = EventIds.GB, ContestantNumber = 2 });
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, Member = tess, EventId = EventIds.PoleBending, ContestantNumber = 2 });
                unitOfWork.Fees.Add(new Fee { RodeoId = rodeoId, Member = ada, EventId = EventIds.BB, FeeCodeId = FeeCodeIds.Procom, Amount = 50m });
                unitOfWork.Fees.Add(new Fee { RodeoId = rodeoId, Member = tess, EventId = EventIds.PoleBending, FeeCodeId = FeeCodeIds.Procom, Amount = 20m });
                unitOfWork.SaveChanges();
            }

            var financials = await IoC.Get<IRodeoFinancialService>().GetRodeoFinancials(rodeoId);

            // Ada counts once among the Jalranor contestants, and Tess counts once among the TR
            // contestants even though she is entered in two tour events.
            Assert.Equal((1, 1), (financials.GrossJalranorContestants, financials.GrossTRContestants));
        }

        [Fact]
        public async Task RodeoFinancials_ABarrelRacerStillInAnotherEvent_IsNoDrawOut()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            // The rodeo has configurations for both barrels (GB) and breakaway (LB).
            var rodeoId = AddRodeo(EventIds.GB, EventIds.LB);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var competition = unitOfWork.Competitions.Add(new Competition { RodeoId = rodeoId, CompetitionType = CompetitionType.Performance, Description = "Perf 1", SequenceNumber = 1 });
                var barrels = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = competition, EventId = EventIds.GB, GoNumber = 1, GoType = GoType.LongGo });
                var breakaway = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = competition, EventId = EventIds.LB, GoNumber = 1, GoType = GoType.LongGo });
                // The turned-out code, as the turnout code download stores it.
                unitOfWork.TurnoutCodes.Add(new TurnoutCode { TurnoutCodeId = TurnoutCodeIds.TurnedOut, Code = "TO", Description = "Turned Out" });
                // Both turned out of the barrels and had the ProCom fee refunded; Bea still ropes in breakaway.
                foreach (var name in new[] { "Bea", "Cy" })
                {
                    // name[0] is a char, which converts implicitly to int, so Bea and Cy get
                    // different member numbers, contestant numbers and positions.
                    var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.WPRACard, RodeoId = rodeoId, FirstName = name, LastName = "Racer", MemberNumber = name[0] });
                    unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, Member = member, EventId = EventIds.GB, ContestantNumber = name[0] });
                    unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = barrels, Member = member, CompetitionPosition = name[0], TurnoutCodeId = TurnoutCodeIds.TurnedOut });
                    // Both riders' barrels ProCom fees are marked refunded.
                    unitOfWork.Fees.Add(new Fee { RodeoId = rodeoId, Member = member, EventId = EventIds.GB, FeeCodeId = FeeCodeIds.Procom, Amount = 20m, Refunded = true });
                    if (name == "Bea")
                    {
                        unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, Member = member, EventId = EventIds.LB, ContestantNumber = name[0] });
                        // Bea's breakaway entry has no turnout code, so she is still competing at
                        // this rodeo.
                        unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = breakaway, Member = member, CompetitionPosition = 1 });
                    }
                }
                unitOfWork.SaveChanges();
            }

            var financials = await IoC.Get<IRodeoFinancialService>().GetRodeoFinancials(rodeoId);

            // Only Cy is a draw out, because Bea still has an active entry in breakaway.
            Assert.Equal(1, financials.WpraDrawOuts);
        }

        [Fact]
        public async Task RodeoFinancials_AProComFeeRefundedAtAnotherRodeo_MakesNoDrawOutHere()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            // This rodeo has no event configurations. It exists only to own the refunded fee.
            var otherRodeoId = AddRodeo();
            var rodeoId = AddRodeo(EventIds.GB, EventIds.LB);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var competition = unitOfWork.Competitions.Add(new Competition { RodeoId = rodeoId, CompetitionType = CompetitionType.Performance, Description = "Perf 1", SequenceNumber = 1 });
                unitOfWork.TurnoutCodes.Add(new TurnoutCode { TurnoutCodeId = TurnoutCodeIds.TurnedOut, Code = "TO", Description = "Turned Out" });
                // Di turned out of both events here, but her ProCom fee was refunded at another rodeo only.
                var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.WPRACard, RodeoId = rodeoId, FirstName = "Di", LastName = "Racer", MemberNumber = 4 });
                foreach (var eventId in new[] { EventIds.GB, EventIds.LB })
                {
                    unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, Member = member, EventId = eventId, ContestantNumber = 4 });
                    // Each entry brings its own new competition event, which is saved together
                    // with the entry.
                    unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = new CompetitionEvent { RodeoId = rodeoId, Competition = competition, EventId = eventId, GoNumber = 1, GoType = GoType.LongGo }, Member = member, CompetitionPosition = 1, TurnoutCodeId = TurnoutCodeIds.TurnedOut });
                }
                // The refunded fee belongs to the other rodeo, so this rodeo has no refunded fee
                // for Di.
                unitOfWork.Fees.Add(new Fee { RodeoId = otherRodeoId, Member = member, EventId = EventIds.GB, FeeCodeId = FeeCodeIds.Procom, Amount = 20m, Refunded = true });
                unitOfWork.SaveChanges();
            }

            // Di turned out of both events here, yet there are no draw outs, because the refund
            // was recorded at the other rodeo.
            Assert.Equal(0, (await IoC.Get<IRodeoFinancialService>().GetRodeoFinancials(rodeoId)).WpraDrawOuts);
        }

        /// <summary>
        /// FinancialConfigurationViewModel.UpdateButton with a new default appearance fee typed in
        /// (RefreshData, CheckForEventConfigChange, the save of the linked configurations).
        /// </summary>
        private static async Task SetDefaultAppearanceFee(Rodeo rodeo, decimal fee)
        {
            // Each linked configuration has its appearance fee rows updated and saved first. The
            // configurations themselves are saved only after that, in a second loop.
            var configurationService = IoC.Get<IEventConfigurationService>();
            // The rodeo has a single event selection group, and its linked configurations are the
            // ones the screen updates together.
            var linked = (await IoC.Get<IEventSelectionService>().GetEventSelectionListAsync(rodeo.RodeoId)).Single().Events;
            var original = await configurationService.GetEventConfigForRodeoEventAsync(rodeo.RodeoId, linked[0].EventId);
            // A call that keeps the current default would change nothing, so the check stops the
            // test from passing without exercising a change.
            Assert.NotEqual(fee, original.DefaultAppearanceFee);
            foreach (var ec in linked)
            {
                // The contestant list is read again for each configuration.
                var contestants = IoC.Get<IContestantService>().GetContestantsAtRodeo(rodeo);
                var winnings = await configurationService.GetAdditionalWinningsForRodeoEventAsync(rodeo.RodeoId, ec.Event.EventId);
                // Only contestants entered in this configuration's event (matched by code) and not
                // turned out get a row.
                foreach (var contestant in contestants.Where(x => x.ContestantEventList.Any(y => y.Code == ec.Event.Code) && !x.HasTurnout))
                {
                    var row = winnings.FirstOrDefault(a => a.MemberId == contestant.Contestant.MemberId);
                    // Only rows still at the old default move to the new fee. For example, when
                    // 100 changes to 120, a row at 100 becomes 120 and a custom 150 stays.
                    if (row != null && row.Amount == ec.DefaultAppearanceFee)
                    {
                        row.Amount = fee;
                    }

                    // A contestant with no row gets a new appearance fee row at the new fee. A row
                    // that was just updated is not null, so it is not added again.
                    if (row == null)
                    {
                        winnings.Add(new AddedWinnings { AddedWinningsTypeId = AddedWinningsType.AppearanceFee, Amount = fee, EventId = ec.Event.EventId, MemberId = contestant.Contestant.MemberId, RodeoId = rodeo.RodeoId });
                    }
                }

                // The whole list is saved, including rows that were left unchanged.
                await configurationService.UpdateAddedWinnings(winnings);
                // The default is changed only after the rows are compared, because the comparison
                // above has to read the old default.
                ec.DefaultAppearanceFee = fee;
            }

            foreach (var ec in linked)
            {
                // The configurations are saved only after every event's winnings have been saved.
                await configurationService.UpdateEventConfig(ec);
            }
        }

        /// <summary>
        /// A standard rodeo with a configuration for each of the events.
        /// </summary>
        private static int AddRodeo(params EventIds[] eventIds)
        {
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The rodeo type is Standard, so rule rows seeded for RodeoTypeIds.Standard apply
                // to it.
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Money Rodeo", RodeoTypeId = RodeoTypeIds.Standard, StartDate = new DateTime(2024, 10, 1), EndDate = new DateTime(2024, 10, 2) });
                foreach (var eventId in eventIds)
                {
                    // Each event passed in gets a configuration with one go. With no events, the
                    // rodeo has no configuration at all.
                    unitOfWork.EventConfigurations.Add(new EventConfiguration { Rodeo = rodeo, EventId = eventId, GoCount = 1 });
                }
                unitOfWork.SaveChanges();
                // The id is read after SaveChanges, so it is the store-generated key.
                return rodeo.RodeoId;
            }
        }
    }
}
