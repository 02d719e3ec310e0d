/*
 * Computes go-round, finals and average (aggregate) payoffs for a rodeo's competition events and
 * saves them. CalculatePayoffForEventAsync takes go data from the first matching event entry.
 * GetPayoffCalculationModelAsync fills a PayoffCalculationModel from event configuration, payoff
 * masters, amount and place tables, purse, standings and day money. CalculatePayoff turns that
 * model into per-ride prize, ground and day money plus per-member average money, and SaveAsync
 * hands the result to AggregateDataService and RideResultService unless the matching payout is
 * flagged as overwritten. UpdateStoredPayoffDataAsync records each event's multiplier, divider and
 * purse parameters, then reruns the same calculation for the event's competition events.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Reporting;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Holds only the injected services; models and results are built per call, and database access
    /// goes through the UnitOfWork inherited from ServiceBase.
    /// </summary>
    public class PayoffCalculationService : ServiceBase, IPayoffCalculationService
    {
        /// <summary>
        /// Each dependency is stored as given, with no null checks, so a missing service only shows
        /// up when a method that uses it runs.
        /// </summary>
        public PayoffCalculationService(
            IPayoffPurseCalculationService payoffPurseCalculationService,
            IEventConfigurationService eventConfigurationService,
            IStandingsService standingsService,
            IRideResultService rideResultService,
            IUserSettingService userSettingService,
            IAggregateDataService aggregateDataService,
            IRulesetPayoffOverrideService rulesetPayoffOverrideService,
            IDayMoneyCalculationService dayMoneyCalculationService,
            ICompetitionEventService competitionEventService,
            IRodeoService rodeoService
        )
        {
            PayoffPurseCalculationService = payoffPurseCalculationService;
            EventConfigurationService = eventConfigurationService;
            StandingsService = standingsService;
            RideResultService = rideResultService;
            UserSettingService = userSettingService;
            AggregateDataService = aggregateDataService;
            RulesetPayoffOverrideService = rulesetPayoffOverrideService;
            DayMoneyCalculationService = dayMoneyCalculationService;
            CompetitionEventService = competitionEventService;
            RodeoService = rodeoService;
        }

        private IPayoffPurseCalculationService PayoffPurseCalculationService { get; }
        private IEventConfigurationService EventConfigurationService { get; }
        private IRodeoService RodeoService { get; }
        private IStandingsService StandingsService { get; }
        private IRideResultService RideResultService { get; }
        private IUserSettingService UserSettingService { get; }
        private IAggregateDataService AggregateDataService { get; }
        private IRulesetPayoffOverrideService RulesetPayoffOverrideService { get; }
        private IDayMoneyCalculationService DayMoneyCalculationService { get; }
        private ICompetitionEventService CompetitionEventService { get; }

        /// <summary>
        /// A null model, meaning no event entry of the rodeo matched the ids, skips saving. Success
        /// is not checked, so a result that failed for a missing payoff master still reaches
        /// SaveAsync with an empty Payoffs list.
        /// </summary>
        public async Task CalculateAndSavePayoffForEventAsync(int rodeoId, List<int> competitionEventIds)
        {
            LoggerService.Instance.Audit("Calculating and saving payoffs", null, rodeoId);
            PayoffCalculationResultModel model = await CalculatePayoffForEventAsync(rodeoId, competitionEventIds);
            if (model != null)
            {
                // CalculatePayoff never sets RodeoId on the result, so it is filled in here before
                // saving.
                model.RodeoId = rodeoId;
                await SaveAsync(model);
            }
        }

        public async Task<PayoffCalculationResultModel> CalculatePayoffForEventAsync(int rodeoId, List<int> competitionEventIds)
        {
            // Go data comes from a single event entry of the rodeo whose competition event is in
            // the list. No ordering is applied, so when several entries match, the database
            // decides which entry supplies GoNumber, GoType and GoPosition. A missing
            // OriginalCompetitionEventId becomes 0.
            PayoffCalculationParametersModel parameters = await UnitOfWork.EventEntries.Where(e => e.RodeoId == rodeoId && competitionEventIds.Contains((int)e.CompetitionEventId))
                .Include(e => e.CompetitionEvent)
                .Include(e => e.CompetitionEvent.Event)
                .Select(e => new PayoffCalculationParametersModel
                {
                    CompetitionEventId = (int)e.CompetitionEventId,
                    CompetitionType = e.CompetitionEvent.Competition.CompetitionType,
                    BracketNumber = e.CompetitionEvent.BracketId,
                    GoNumber = e.CompetitionEvent.GoNumber,
                    GoType = e.CompetitionEvent.GoType,
                    GoPosition = e.GoPosition,
                    EventType = e.CompetitionEvent.Event.EventType,
                    RodeoId = rodeoId,
                    EventId = e.CompetitionEvent.EventId,
                    OriginalCompetitionEventId = e.OriginalCompetitionEventId ?? 0,
                    AllRidesComplete = e.CompetitionEvent.AllRidesComplete, 
                    IsPayoutOverwritten = e.CompetitionEvent.IsPayoutOverwritten
                })
                .FirstOrDefaultAsync();

            // Null tells both save paths that there was nothing to calculate for this rodeo and
            // these events.
            if (parameters == null)
            {
                return null;
            }

            // The override flag passed on is set when any of the listed events has a hand-entered
            // payout.
            bool isPayoutOverwritten = await UnitOfWork.CompetitionEvents.AnyAsync(ce => competitionEventIds.Contains(ce.CompetitionEventId) && ce.IsPayoutOverwritten);
            // The value projected from the one chosen entry is replaced, so a hand-entered payout
            // on any listed event blocks ride payoff saving for all of them.
            parameters.IsPayoutOverwritten = isPayoutOverwritten;

            // Builds the full model, which throws ArgumentException when the rodeo row is missing.
            PayoffCalculationModel model = await GetPayoffCalculationModelAsync(parameters);

            return await CalculatePayoff(model);
        }

        /// <summary>
        /// Does nothing unless both ids have values; otherwise the single event is wrapped in a
        /// list for the main overload.
        /// </summary>
        public async Task CalculateAndSavePayoffForEventAsync(int? rodeoId, int? competitionEventId)
        {
            if (rodeoId.HasValue && competitionEventId.HasValue)
            {
                await CalculateAndSavePayoffForEventAsync(rodeoId.Value, new List<int> { competitionEventId.Value });
            }
        }

        /// <summary>
        /// Works in a fixed order: purses first, then place counts, because FindPayoffPlaces reads
        /// the calculated purses; then percentages, ground money, the average, and finally per-ride
        /// payoffs. The model passed in is changed: its Calculated* purses are written and
        /// CalculateAverage can be cleared. A null model returns a default result; a missing
        /// PayoffMaster returns Success false.
        /// </summary>
        public async Task<PayoffCalculationResultModel> CalculatePayoff(PayoffCalculationModel model)
        {
            PayoffCalculationResultModel result = new PayoffCalculationResultModel();

            if (model != null)
            {
                result.IsPayoutOverwritten = model.IsPayoutOverwritten;
                result.IsAveragePayoutOverwritten = model.IsAveragePayoutOverwritten;

                if (model.PayoffMaster == null)
                {
                    LoggerService.Instance.Error("Payoff Master missing", model.RodeoId, model);
                    result.Success = false;
                    return result;
                }
                else
                {
                    int maxGo;

                    // Finals and shoot-outs pay from the finals purse and finals percentages for
                    // both ground money and ride payoffs; every other go type uses the go purse.
                    bool hasFinals = model.GoType == GoType.Final || model.GoType == GoType.ShootOut;

                    // A shoot-out takes the whole ShootOutPurse as its finals purse; other go
                    // types take FinalPursePerMan.
                    model.CalculatedFinalTotalPursePerMan = model.GoType == GoType.ShootOut ? model.Purse.ShootOutPurse : model.Purse.FinalPursePerMan;

                    // Passes the configuration's HasFinal (model.Finals), not the current go type,
                    // as the hasFinals argument.
                    model.CalculatedTotalPursePerMan = CalculateTotalPurse(model.Purse.TotalPayoutPerMan, model.PayoffMaster, model.CalculatedFinalTotalPursePerMan, model.UseAverage, model.Finals, model.GoCount);

                    // The sorted list is used here only for ride counts; payoffs below are built
                    // from model.Rides in its own order.
                    List<RideResultPayoffModel> rides = SortRides(model.Rides);

                    // A zero finals purse means no finals places, so the places table is not
                    // consulted for finals.
                    int finalsPlacesCount = model.CalculatedFinalTotalPursePerMan == 0 ? 0 : FindPayoffPlaces(model, true);
                    // Unclaimed day money that does not go into the average is split per team
                    // member, rounded down to cents and added to the go purse. With 301.00
                    // unclaimed and 2 members, 150.50 is added; with 3 members, 100.33.
                    if (!model.UnclaimedDayMoneyGoesInAverage && model.UnclaimedDayMoney > 0)
                    {
                        model.CalculatedTotalPursePerMan += DecimalUtil.RoundDown(model.UnclaimedDayMoney / (decimal)model.Purse.MembersPerTeam, 2);
                    }
                    // Counted after the unclaimed day money is added, so the purse-range lookup in
                    // the places table sees the larger go purse.
                    int prizePlaceCount = FindPayoffPlaces(model, false);
                    // Both percentage lists come from the non-aggregate amount table; only the
                    // place count differs between go and finals.
                    List<RuleSetPayoffAmountModel> percentages = FindPayoffAmounts(prizePlaceCount, model.PayoffAmounts);
                    List<RuleSetPayoffAmountModel> finalPercentages = FindPayoffAmounts(finalsPlacesCount, model.PayoffAmounts);

                    // Stays null when the payout is overwritten or not all rides are complete;
                    // GetCalculatedPayoffs then treats it as empty, so no ground money is paid.
                    GroundMoneyPayoff groundMoney = null;

                    if (!model.IsPayoutOverwritten && model.AllRidesComplete)
                    {
                        // When no ride qualified and ground money is deferred, ground money is
                        // zero and the average is switched off for this run. result.UseAverage
                        // then stays false and no aggregate data is written or saved.
                        if (model.NoRideDeferGroundMoney && !await RideResultService.HasQualifiedRides(model.RodeoId, model.EventId))
                        {
                            groundMoney = new GroundMoneyPayoff();
                            model.CalculateAverage = false;
                        }
                        else
                        {
                            // A ride counts as qualified when it has a positive score or a
                            // positive time; the total count includes every ride.
                            groundMoney = CalculateGroundMoney(hasFinals ? finalsPlacesCount : prizePlaceCount, rides.Count(r => r.TotalScore > 0 || r.TotalTime > 0), rides.Count,
                            hasFinals ? model.CalculatedFinalTotalPursePerMan : model.CalculatedTotalPursePerMan,
                            hasFinals ? finalPercentages : percentages);
                        }
                    }

                    // Skipped when the aggregate payoff master is missing, even if the event has
                    // an average.
                    if (model.CalculateAverage && model.AggregatePayoffMaster != null)
                    {
                        // The aggregate purse is the share of the per-man payout left after the
                        // long-go shares; see CalculateAggregateTotalPurse.
                        model.CalculatedAggregateTotalPursePerMan = CalculateAggregateTotalPurse(model.Purse.TotalPayoutPerMan, model.AggregatePayoffMaster, model.GoCount);

                        // Complements the check before the go place count:
                        // UnclaimedDayMoneyGoesInAverage picks exactly one of the two purses to
                        // receive the unclaimed money.
                        if (model.UnclaimedDayMoneyGoesInAverage && model.UnclaimedDayMoney > 0)
                        {
                            model.CalculatedAggregateTotalPursePerMan += DecimalUtil.RoundDown(model.UnclaimedDayMoney / (decimal)model.Purse.MembersPerTeam, 2);
                        }

                        result.UseAverage = true;

                        // Average ground money stays empty, so every member gets the empty value,
                        // until the rodeo is complete.
                        GroundMoneyPayoff averageGroundMoney = new GroundMoneyPayoff();
                        // The average table is filtered with the go place count, not with a
                        // separate average place count.
                        List<RuleSetPayoffAmountModel> averagePercentages = FindPayoffAmounts(prizePlaceCount, model.AggregatePayoffAmounts);

                        if (model.IsRodeoComplete)
                        { 
                            // The initial 1 is always replaced by one of the two branches below.
                            maxGo = 1;
                            EventConfiguration config = EventConfigurationService.GetEventConfigForRodeoEvent(model.RodeoId, model.EventId);

                            var events = await CompetitionEventService.GetByEventRodeo(model.RodeoId, new List<EventIds> { model.EventId }, false, false);
                            // Without short gos in the average, eligibility is judged on the last
                            // long go; otherwise on the highest go number of any type.
                            if (!config.AverageIncludesShortGos)
                            {
                                maxGo = events.Where(x => x.GoType == GoType.LongGo).Select(x => x.GoNumber).Max();
                            }
                            else
                            {
                                maxGo = events.Select(x => x.GoNumber).Max();
                            }

                            var uow = UnitOfWork;
                            // Loads every ride result of this rodeo and event in the chosen last
                            // go; the query runs synchronously through ToList.
                            List<RideResult> rideResults = (from rr in uow.Rides
                                                            join ce in uow.CompetitionEvents on rr.CompetitionEventId equals (int?)ce.CompetitionEventId
                                                            where rr.RodeoId == model.RodeoId &&
                                                                  ce.RodeoId == rr.RodeoId &&
                                                                  ce.EventId == model.EventId &&
                                                                  ce.GoNumber == maxGo
                                                            select rr).ToList();
                            // With no aggregate rows yet, eligible riders are counted one by one
                            // through AggregateDataService. CalculateGroundMoney is then called
                            // with zero qualified rides, which spreads the whole average purse
                            // over the eligible count: a 1,000.00 purse, percentages summing to
                            // 100 and 8 eligible riders give 125.00 each.
                            if (model.AggregateData.Count == 0)
                            {
                                // RideResultId values must be distinct, or ToDictionary throws
                                // ArgumentException.
                                Dictionary<int, RideResult> rideResultDictionary = rideResults.ToDictionary(r => r.RideResultId, r => r);
                                int choicesEligibleCount = 0;
                                foreach (RideResult r in rideResults)
                                {
                                    RideResult rideResult = rideResultDictionary[r.RideResultId];
                                    if (await AggregateDataService.IsEligible(model.RodeoId, model.EventId, r.MemberId, rideResult))
                                    {
                                        choicesEligibleCount++;
                                    }
                                }
                                averageGroundMoney = CalculateGroundMoney(averagePercentages.Count, model.AggregateData.Count, choicesEligibleCount, model.CalculatedAggregateTotalPursePerMan, averagePercentages);
                            }
                            else
                            {
                                // With existing rows, qualified and total counts both equal the
                                // row count. Places past that count become ground money: with 6
                                // percentage rows, 4 members and places 5 and 6 worth 10% of
                                // 1,000.00, each member gets 25.00.
                                averageGroundMoney = CalculateGroundMoney(averagePercentages.Count, model.AggregateData.Count, model.AggregateData.Count, model.CalculatedAggregateTotalPursePerMan, averagePercentages);
                            }
                        }

                        // Records whether aggregate rows existed before this calculation; only in
                        // that empty case are new rows created below.
                        bool writeAgg = model.AggregateData.Count == 0;

                        result.AggregateData.AddRange(GetCalculatedAveragePayoffs(model, averagePercentages, averageGroundMoney));

                        // Creates one aggregate row per ride with Place 1, zero scores and
                        // eligibility set, so later runs take the existing-rows path.
                        if (writeAgg && result.AggregateData.Count > 0 && !model.IsAveragePayoutOverwritten)
                        {
                            List<AggregateData> ed = new List<AggregateData>();

                            foreach (AggregateDataPayoffModel r in result.AggregateData)
                            {
                                AggregateData s = new AggregateData
                                {
                                    PayoffMoney = r.PayoffMoney,
                                    GroundMoney = r.GroundMoney,
                                    WhatIfMoney = r.WhatIfMoney,
                                    EventId = model.EventId,
                                    RodeoId = model.RodeoId,
                                    MemberId = r.MemberId,
                                    AggregateComplete = model.IsRodeoComplete,
                                    NumberScores = 0,
                                    SummaryScore = 0M,
                                    EligibleForAggregate = true,
                                    Place = 1
                                };
                                ed.Add(s);
                            }
                            await AggregateDataService.CreateAggData(ed);
                        }
                    }

                    result.CalculatedTotalPurse = model.Purse.TotalPayout;
                    // The per-man go purse, including any unclaimed day money, scaled to the team:
                    // 1,500.50 per man with 2 members gives 3,001.00.
                    result.GoTotalPurse = model.CalculatedTotalPursePerMan * model.Purse.MembersPerTeam;
                    result.CalculatedAggregateTotalPurse = model.CalculatedAggregateTotalPursePerMan * model.Purse.MembersPerTeam;
                    result.FinalPayoff = model.CalculatedFinalTotalPursePerMan * model.Purse.MembersPerTeam;
                    // The shoot-out purse is reported as stored, without multiplying by members
                    // per team.
                    result.ShootOutPayoff = model.Purse.ShootOutPurse;
                    result.FinalPlacesCount = finalsPlacesCount;
                    result.GoPlacesCount = prizePlaceCount;
                    result.IsFinal = model.Finals;
                    result.AggregateComplete = model.AggregateComplete;

                    // Ride payoffs are added for every outcome that reaches this point, including
                    // runs where ground money was skipped.
                    result.Payoffs.AddRange(GetCalculatedPayoffs(model, percentages, finalPercentages, groundMoney, hasFinals));

                    result.Success = true;
                }
            }
            return result;
        }

        /// <summary>
        /// A zero multiplier counts as 1, and a zero divider leaves the multiplier undivided. For
        /// example, (0, 4) gives 0.25, (3, 4) gives 0.75, and (2, 0) gives 2.
        /// </summary>
        public decimal CalculateMultiplier(decimal multiplier, decimal divider)
        {
            multiplier = multiplier == decimal.Zero ? decimal.One : multiplier;

            if (divider != decimal.Zero)
            {
                multiplier = multiplier / divider;
            }
            return multiplier;
        }

        /// <summary>
        /// A negative purse pays nothing. Without an average, an event with finals and a single go
        /// keeps the whole purse. Otherwise the purse is scaled by multiplier over divider: 1,000
        /// with divider 4 and multiplier 3 gives 750.00, rounded down to cents.
        /// </summary>
        public decimal CalculateTotalPurse(decimal purse, RuleSetPayoffMasterModel calculatedMultiplier, decimal finalsTotalPurse, bool useAverage, bool hasFinals, int goCount)
        {
            if (purse < 0)
            {
                return 0;
            }

            // The single & still yields the same result as && here; all three conditions must
            // hold.
            if (!useAverage & hasFinals && goCount == 1)
            {
                return purse.RoundDown(2);
            }

            purse = purse / calculatedMultiplier.PayoffDivider * calculatedMultiplier.PayoffMultiplier;
            return purse.RoundDown(2);
        }

        /// <summary>
        /// A negative purse is clamped to 0. The average keeps the divider shares not used by the
        /// go rounds: 1,000 with divider 4, multiplier 1 and 3 gos gives 1,000 / 4 × (4 − 3) =
        /// 250.00.
        /// </summary>
        public decimal CalculateAggregateTotalPurse(decimal purse, RuleSetPayoffMasterModel calculatedMultiplier, int goCount)
        {
            if (purse < 0)
            {
                purse = 0;
            }

            purse = purse / calculatedMultiplier.PayoffDivider * (calculatedMultiplier.PayoffDivider - (calculatedMultiplier.PayoffMultiplier * goCount));
            return purse.RoundDown(2);
        }

        /// <summary>
        /// With existing aggregate rows, each member gets the same ground money plus prize money
        /// for their place, split among rows sharing that place. With none, each ride gets an entry
        /// with id 0 and zero prize money, carrying only ground money. groundMoney must not be
        /// null.
        /// </summary>
        private IEnumerable<AggregateDataPayoffModel> GetCalculatedAveragePayoffs(PayoffCalculationModel model, List<RuleSetPayoffAmountModel> percentages, GroundMoneyPayoff groundMoney)
        {
            List<AggregateDataPayoffModel> payoffs = new List<AggregateDataPayoffModel>();
            if (model.AggregateData.Count > 0)
            {
                foreach (AggregateDataPayoffModel data in model.AggregateData)
                {
                    AggregateDataPayoffModel model1 = new AggregateDataPayoffModel
                    {
                        AggregateDataId = data.AggregateDataId,
                        MemberId = data.MemberId,
                        GroundMoney = groundMoney.GroundMoney,

                        PayoffMoney = FindPayoffAmountForContestant(model.CalculatedAggregateTotalPursePerMan, data.Place,
                            percentages,
                            model.AggregateData.Count(r => r.Place == data.Place))
                    };

                    payoffs.Add(model1);
                }
            }
            else
            {
                foreach (RideResultPayoffModel ride in model.Rides)
                {
                    AggregateDataPayoffModel model1 = new AggregateDataPayoffModel
                    {
                        AggregateDataId = 0,
                        MemberId = ride.MemberId,
                        GroundMoney = groundMoney.GroundMoney,
                        PayoffMoney = 0M
                    };
                    payoffs.Add(model1);
                }
            }

            return payoffs;
        }

        /// <summary>
        /// Prize money comes from the finals purse and finals table when isFinal is set, otherwise
        /// from the go purse and go table. Finals pay no day money.
        /// </summary>
        private IEnumerable<RideResultPayoffModel> GetCalculatedPayoffs(PayoffCalculationModel model, List<RuleSetPayoffAmountModel> amounts,
            List<RuleSetPayoffAmountModel> finalAmounts, GroundMoneyPayoff groundMoney, bool isFinal)
        {
            int count = 0;
            decimal prizeMoney = isFinal ? model.CalculatedFinalTotalPursePerMan : model.CalculatedTotalPursePerMan;
            if (groundMoney == null)
            {
                groundMoney = new GroundMoneyPayoff();
            }

            if (isFinal)
            {
                amounts = finalAmounts;
            }

            // count++ runs once per ride in list order, and ToList runs it at once. With
            // groundMoney.Places of 3, the first three rides of model.Rides get ground money and
            // the rest get 0. A ride that isn't completed passes a null place, which matches no
            // amount row, so its prize money is 0.
            return model.Rides.Select(ride => new RideResultPayoffModel
            {
                DayMoney = isFinal ? 0 : FindDayMoney(model.DayMoneyPayoffs.DayMoneyPayouts, ride),
                GroundMoney = groundMoney.Places > count++ ? groundMoney.GroundMoney : 0M,
                MemberId = ride.MemberId, PayoffMoney = FindPayoffAmountForContestant(prizeMoney, ride.IsCompletedRide ? ride.Place : (int?)null, amounts,
                    model.Rides.Count(r =>r.Place == ride.Place)),
                Place = ride.Place, RideResultId = ride.RideResultId
            }).ToList();
        }

        /// <summary>
        /// Average data is saved only when the average payout isn't overwritten, and ride payoffs
        /// only when the go payout isn't; the two flags act independently.
        /// </summary>
        private async Task SaveAsync(PayoffCalculationResultModel result)
        {
            // write aggregate data
            if (!result.IsAveragePayoutOverwritten)
            {
                // Once the aggregate is complete, the calculated average money is saved as real
                // payoff money.
                if (result.UseAverage && result.AggregateComplete)
                {
                    await AggregateDataService.SaveAveragePayoffsAsync(result.AggregateData);
                }
                // we're not calculating the average (aggregate) yet, but need
                // to now that we have a qualified ride... they are eligible for it...
                else if (result.UseAverage)
                {
                    result.AggregateData.ForEach(a =>
                    {
                        a.WhatIfMoney = a.PayoffMoney;
                        a.PayoffMoney = 0;
                    });

                    await AggregateDataService.SaveAveragePayoffsAsync(result.AggregateData);
                }
            }

            if (!result.IsPayoutOverwritten)
            {
                await RideResultService.SavePayoffs(result.Payoffs);
            }
        }

        /// <summary>
        /// Ground money is the money for places beyond the qualified rides, split evenly. For
        /// example, with 8 places, 5 qualified rides and places 6 to 8 worth 8 + 6 + 4 = 18% of
        /// 2,000.00, the 360.00 is split over 5 rides, giving 72.00 each. When qualified rides fill
        /// all places, GroundMoney is left unset.
        /// </summary>
        private GroundMoneyPayoff CalculateGroundMoney(int placesCount, int qualifiedRideCount, int totalRideCount,  decimal totalPurse, List<RuleSetPayoffAmountModel> percentages)
        {
            GroundMoneyPayoff groundMoney = new GroundMoneyPayoff {Places = qualifiedRideCount};

            // A non-positive value means no unpaid places, so no ground money; capping at the
            // table size keeps the skip below inside the table.
            int groundMoneyPlaceCount = Math.Min(placesCount - qualifiedRideCount, percentages.Count);
            // True only when nothing qualified and the places cover the whole table, so the entire
            // table's money becomes ground money.
            bool gmForHighRank = qualifiedRideCount == 0 && groundMoneyPlaceCount > 0 && groundMoneyPlaceCount == percentages.Count;

            if (gmForHighRank)
            {
                // gmForHighRank is mostly the aggregate calculation where there are no aggregation wins yet. 
                // Then the places average includes all contestant for the gm computation

                // for some instances with gm for high rank (like the aggregate 3+ gos)
                // if we don't exclude 0 and negative scores, then the aggregate gm will
                // be misscalculated. basically said, we're going to set the qualifiedridecount
                // to the scored ride count
                 groundMoney.Places = totalRideCount;
            }

            // Both paths into this block need groundMoneyPlaceCount > 0, which needs a non-empty
            // percentages list, so First() below has a row.
            if ((groundMoneyPlaceCount > 0 && qualifiedRideCount > 0) || gmForHighRank)
            {
                // Rows are ordered by place and the qualified places skipped, so only places left
                // unpaid are summed.
                decimal groundMoneyTotalPercentage = percentages.OrderBy(p => p.ActualPlace).Skip(qualifiedRideCount)
                    .Sum(p => p.Percentage);
                decimal groundMoneyTotalMoney = 0;

                if (groundMoneyTotalPercentage != decimal.Zero)
                {
                    // if one or more percentages are populated that is what we use to calculate their pay
                    groundMoneyTotalMoney = totalPurse * groundMoneyTotalPercentage / 100;
                }
                else
                {
                    // if the percentages are empty then the dollar amount is what counts so we look for amounts if percentages are zero
                    decimal groundMoneyTotalAmount = percentages.OrderBy(p => p.ActualPlace).Skip(qualifiedRideCount).Sum(p => p.Amount);

                    // The payout type is read from the first row only and applied to the whole
                    // sum.
                    if (percentages.First().OverridePayoutType == OverridePayoutType.Dollars)
                    {
                        groundMoneyTotalMoney = groundMoneyTotalAmount;
                    }
                    else
                    {
                        // the dollar amount is a percentage of the total purse money
                        groundMoneyTotalMoney = ((groundMoneyTotalAmount / 100) * totalPurse);
                    }
                }

                // store the calculated prize money so that the whole money
                // calculation does not have to be repeated to show this info to the user
                if (groundMoney.Places != 0)
                {
                    // Places can be 0 only on the high-rank path when there are no rides; the
                    // division is skipped and GroundMoney is left unset.
                    groundMoney.GroundMoney = (groundMoneyTotalMoney / groundMoney.Places).RoundDown(2);
                }
            }
            return groundMoney;
        }

        /// <summary>
        /// A calculated day money payout for the ride takes precedence; otherwise the ride's own
        /// DayMoney is used, and null counts as 0.
        /// </summary>
        private decimal FindDayMoney(IEnumerable<DayMoneyPayoffModel> modelDayMoney, RideResultPayoffModel ride)
        {
            DayMoneyPayoffModel enddayMoney = modelDayMoney.FirstOrDefault(m => m.RideResultId == ride.RideResultId);
            if (enddayMoney == null)
            {
                return ride.DayMoney == null ? 0 : (decimal)ride.DayMoney;
            }
            return enddayMoney.DayMoney;
        }

        /// <summary>
        /// Rows with a positive Amount are kept for any place count; other rows are kept only when
        /// their table's NumberPlaces equals placesCount. A count of 6 therefore selects the
        /// 6-place percentage table.
        /// </summary>
        private List<RuleSetPayoffAmountModel> FindPayoffAmounts(int placesCount,
            List<RuleSetPayoffAmountModel> modelPayoffPercentages)
        {
            // ToList() to avoid the Collection was modified; enumeration operation may not execute. exception
            return modelPayoffPercentages.Where(p => p.Amount > 0 || p.NumberPlaces == placesCount).ToList();
        }

        /// <summary>
        /// Three or fewer paid entries pay that many places. Otherwise any positive amount row
        /// means one place per amount row. Failing that, the places row for the finals flag whose
        /// go and money ranges contain the go count and purse is used; if none matches, 0 places
        /// are paid.
        /// </summary>
        private int FindPayoffPlaces(PayoffCalculationModel model, bool finals)
        {
            int go = model.GoCount;
            decimal purse = finals ? model.CalculatedFinalTotalPursePerMan : model.CalculatedTotalPursePerMan;
            List<RuleSetPayoffPlacesModel> places = model.PayoffPlaces;
            List<RuleSetPayoffAmountModel> amounts = model.PayoffAmounts;
            int prizePlaceCount = 0;

            //  if 3 or fewer prize places then it doesn't matter how everything else is setup (unless over ridden)
            if (model.PaidEntries > 3)
            {
                if (amounts.Any(a => a.Amount > decimal.Zero))
                {
                    return amounts.Count;
                }
                // With rows (gos 1–3, money 0–999, 4 places) and (gos 1–3, money 1,000–4,999, 6
                // places), go 2 and a 1,200 purse give 6. When ranges overlap, the lowest UpperGo
                // wins, then the lowest UpperMoney.
                RuleSetPayoffPlacesModel ruleSetPayoffPlace = places.Where(p => p.HasFinals == finals).Where(p => p.LowerGo <= go && p.UpperGo >= go && p.LowerMoney <= purse && p.UpperMoney >= purse)
                    .OrderBy(p => p.UpperGo)
                    .ThenBy(p => p.UpperMoney)
                    .FirstOrDefault();
                prizePlaceCount = ruleSetPayoffPlace?.NumberPlaces ?? 0;
            }
            else
            {
                prizePlaceCount = model.PaidEntries;
            }
            return prizePlaceCount;
        }

        /// <summary>
        /// Placed rides come first by ascending place, followed by rides with no place or a place
        /// of 0 or below.
        /// </summary>
        private List<RideResultPayoffModel> SortRides(List<RideResultPayoffModel> rides)
        {
            return rides.Where(r => r.Place > 0).OrderBy(r => r.Place).Union(rides.Where(r => r.Place == null || r.Place <= 0).OrderBy(r => r.Place)).ToList();
        }

        /// <summary>
        /// A tie shares the money of tiedCount places starting at the tied place. Positive amounts
        /// are split with half-away rounding; the percentage fallbacks round down.
        /// </summary>
        private decimal FindPayoffAmountForContestant(decimal purse, int? place, List<RuleSetPayoffAmountModel> amounts, int tiedCount)
        {
            if (tiedCount <= 0)
            {
                tiedCount = 1;
            }

            // Takes the first tiedCount rows, in list order, whose ActualPlace is at or after the
            // place; a null place matches nothing.
            IEnumerable<RuleSetPayoffAmountModel> tiedPlaces = amounts.Where(p => p.ActualPlace >= place).Take(tiedCount);

            if (!tiedPlaces.Any())
            {
                return 0;
            }

            decimal amount = tiedPlaces.Sum(p => p.Amount);

            if (tiedPlaces.First().OverridePayoutType == OverridePayoutType.Percentage && amount > decimal.Zero)
            {
                // Three riders tied for 2nd with percentage rows of 20, 15 and 10 on a 1,000.00
                // purse give 450.00, which is split into 150.00 each.
                amount = purse * (amount / new decimal(100));
            }

            if (amount > decimal.Zero)
            {
                return Math.Round(amount / tiedCount, 2, MidpointRounding.AwayFromZero);
            }

            if (tiedPlaces.First().OverridePayoutType == OverridePayoutType.Percentage)
            {
                return (purse * tiedPlaces.Sum(p => p.Amount) / new decimal(100) / tiedCount).RoundDown(2);
            }
            // Percentage-table rows carry their share in Percentage: two riders tied for 1st with
            // 30% and 20% of 1,000.00 get 250.00 each.
            return (purse * tiedPlaces.Sum(p => p.Percentage) / new decimal(100) / tiedCount).RoundDown(2);
        }

        /// <summary>
        /// Builds everything CalculatePayoff reads. Throws ArgumentException for an unknown rodeo,
        /// and the rodeo's RodeoTypeId must have a value for the amount and place lookups.
        /// </summary>
        private async Task<PayoffCalculationModel> GetPayoffCalculationModelAsync(PayoffCalculationParametersModel input)
        {
            Ensure.ArgumentNotNull(input, "input");

            PayoffCalculationModel model = new PayoffCalculationModel();

            Rodeo rodeo = await UnitOfWork.Rodeos.FirstOrDefaultAsync(r => r.RodeoId == input.RodeoId);

            bool isRodeoCompleted = await RodeoService.IsRodeoComplete(input.RodeoId);

            if (rodeo == null)
            {
                throw new ArgumentException($"Rodeo with id {input.RodeoId} not found", nameof(input));
            }

            EventConfiguration config = EventConfigurationService.GetEventConfigForRodeoEvent(input.RodeoId, input.EventId);
            // The effective go count used for master and places lookups is the number of long gos,
            // plus progressive gos when progressive payout overrides exist.
            int longGoCount = await EventConfigurationService.GetLongGoCount(input.RodeoId, input.EventId);

            //for progressive muliplier, take into account the progressive go count
            List<RulesetPayoffOverride> overrides = await RulesetPayoffOverrideService.GetForEvent(input.RodeoId, input.EventId, RodeoPayoffType.Progressive);
            int progressiveGoCount = 0;
            // The progressive go count is added only when overrides are returned. An empty list
            // skips the lookup.
            if (overrides != null && overrides.Any())
            {
                //if we have overrides then we need to get the Progressive go count.  
                progressiveGoCount = await EventConfigurationService.GetProgressiveGoCount(input.RodeoId, input.EventId);
            }

            RodeoTypeIds? rodeoTypeid = rodeo.RodeoTypeId;
            model.RodeoId = input.RodeoId;
            model.EventId = input.EventId;
            model.GoType = input.GoType;
            model.Finals = config.HasFinal;
            model.GoCount = longGoCount + progressiveGoCount;
            model.GoNumber = input.GoNumber;
            model.IsTimedEvent = input.EventType == EventType.Timed;
            model.InitialEntries = config.InitialEntries;
            // GoType is set before this call, but CalculateAverage is assigned only afterwards, so
            // the master lookup sees the model's CalculateAverage as it stands at this point.
            await GetPayoffMasterAndCopyToModelAsync(model, rodeo, input.EventId, model.GoCount, config.HasFinal);
            // The average is calculated on long gos, and also on progressive, finals and shoot-out
            // gos when short gos count toward it; short gos alone never trigger it.
            bool customAverageCalc = config.HasAverage && input.GoType == GoType.LongGo;
            bool standardAverageCalc = config.HasAverage && config.AverageIncludesShortGos && (input.GoType == GoType.Progressive || input.GoType == GoType.Final || input.GoType == GoType.ShootOut);
            model.CalculateAverage = customAverageCalc || standardAverageCalc;

            if (model.CalculateAverage)
            {
                model.AggregateData = await AggregateDataService.GetAggregateDataForCompetitionEvents(config.RodeoId, input.CompetitionEventId);
            }

            // Amounts for the average and the places table use the aggregate type whenever the
            // average is calculated, while go prize amounts always use the go type's own table.
            RodeoPayoffType payoffType = GetPayoffType(model.GoType, model.CalculateAverage);
            RodeoPayoffType nonAggregatePayoffType = GetPayoffType(model.GoType, false);
            model.Rides = await StandingsService.GetStandingsForRelatedCompetitionEvents(input.CompetitionEventId);
            model.PaidEntries = await StandingsService.GetEntriesForRelatedCompetitionEvents(input.CompetitionEventId);

            List<int> cIds = CompetitionEventService.GetCompetitionEventIds(input);
            
            model.AllRidesComplete = await StandingsService.AllRidesComplete(cIds);
           
            model.IsRodeoComplete = isRodeoCompleted;
            model.NoRideDeferGroundMoney = config.NoRideDeferredPayout;
            model.PayoffAmounts = await GetPayoffMasterAmountsAsync(input.RodeoId, rodeoTypeid.Value, input.EventId, nonAggregatePayoffType);
            model.AggregatePayoffAmounts = await GetPayoffMasterAmountsAsync(input.RodeoId, rodeoTypeid.Value, input.EventId, payoffType);
            model.PayoffPlaces = await GetPayoffMasterPlacesAsync(input.RodeoId, rodeoTypeid.Value, input.EventId, payoffType);
            model.Purse = await PayoffPurseCalculationService.GetPayoffPurseAsync(input.RodeoId, input.EventId);
            // Day money is loaded only for long gos; other go types keep whatever DayMoneyPayoffs
            // the model starts with.
            if (input.GoType == GoType.LongGo)
            {
                model.DayMoneyPayoffs = await DayMoneyCalculationService.GetDayMoneyAsync(input.RodeoId, input.EventId, new List<int> { input.CompetitionEventId });
            }
            model.GroundMoneyIncludedInChampionshipPoints = config.GroundMoneyIncludedInChampionshipPoints;
            model.UseAverage = config.HasAverage;
            // Passing a single go number looks up that go's unclaimed day money, or the whole
            // event's total when the go number is 0.
            model.UnclaimedDayMoney = await GetUnclaimedDayMoney(config, input.RodeoId, input.EventId, input.GoNumber);
            // Events with more than one go put unclaimed day money into the average purse;
            // single-go events add it to the go purse.
            model.UnclaimedDayMoneyGoesInAverage = config.GoCount > 1;
            model.IsPayoutOverwritten = input.IsPayoutOverwritten;
            model.IsAveragePayoutOverwritten = config.IsAveragePayoutOverwritten;
            List<CompetitionEvent> x = await CompetitionEventService.GetByEventRodeo(input.RodeoId, new List<EventIds> { input.EventId }, config.AverageIncludesShortGos, false);
            // The aggregate counts as complete when standings report every competition event of
            // the event complete, short gos included only when they count toward the average.
            model.AggregateComplete = await StandingsService.IsAggregateComplete(x.Select(c => c.CompetitionEventId).ToList());

            return model;
        }

        /// <summary>
        /// A single go number of 0 sums unclaimed day money over every go of the event. Otherwise
        /// only the first matching row is returned: for gos 2 and 3 worth 40 and 60, the result is
        /// whichever row is found first. An empty go list returns 0.
        /// </summary>
        public async Task<decimal> GetUnclaimedDayMoney(EventConfiguration config, int rodeoId,
            EventIds eventId, params int[] goNumbers)
        {
            decimal unclaimedDayMoney = 0.0M;

            List<RecapDayMoneyData> dayMoneyData = await PayoffPurseCalculationService.GetDayMoneyData(rodeoId);

            if (goNumbers.Length == 1 && goNumbers[0] == 0)
            {
                unclaimedDayMoney = dayMoneyData.Where(a => a.EventId == eventId).Sum(x => x.UnclaimedDayMoney);
            }
            else
            {
                RecapDayMoneyData uncDayMoney = dayMoneyData.Where(a => a.EventId == eventId && goNumbers.Contains(a.GoNumber)).FirstOrDefault();
                unclaimedDayMoney = uncDayMoney != null ? uncDayMoney.UnclaimedDayMoney : 0.0M;
            }
            return unclaimedDayMoney;
        }

        /// <summary>
        /// Rides with a null competition event id are excluded, so a null argument returns an empty
        /// list.
        /// </summary>
        private async Task<List<RideResultPayoffModel>> GetRides(int? competitionEventId)
        {
            return (await UnitOfWork.Rides.Where(r => r.CompetitionEventId == competitionEventId && r.CompetitionEventId.HasValue).ToListAsync())
                .Select(r => r.Copy<RideResult, RideResultPayoffModel>()).ToList();
        }

        /// <summary>
        /// Master overrides must match the rodeo, event, go count and finals flag. Because the
        /// aggregate override falls back to the first override, both are null or both set, so
        /// rodeo-type masters load only when no override exists, falling back to the Standard rodeo
        /// type.
        /// </summary>
        private async Task GetPayoffMasterAndCopyToModelAsync(PayoffCalculationModel model, Rodeo rodeo, EventIds eventId,
            int goCount, bool hasFinals)
        {
            List<RuleSetPayoffMasterOverride> overrides =
                await UnitOfWork.RuleSetPayoffMastersOverride.Where(o => o.RodeoId == rodeo.RodeoId && o.EventId == eventId && o.GoCount == goCount && o.Finals == hasFinals).ToListAsync();

            RodeoPayoffType payoffType = GetPayoffType(model.GoType, model.CalculateAverage);
            RuleSetPayoffMasterOverride masterOverride = overrides.FirstOrDefault();
            RuleSetPayoffMasterOverride aggregateMasterOverride = overrides.FirstOrDefault(o => o.RodeoPayoffType == RodeoPayoffType.Aggregate) ?? masterOverride;

            List<RodeoTypePayoffMaster> masters = new List<RodeoTypePayoffMaster>();
            if (aggregateMasterOverride == null || masterOverride == null)
            {
                masters = await UnitOfWork.RodeoTypePayoffMasters.Where(m => (int)m.RodeoTypeId == (int)rodeo.RodeoTypeId && m.EventId == eventId && m.GoCount == goCount).ToListAsync();
                if (!masters.Any())
                {
                    masters = await UnitOfWork.RodeoTypePayoffMasters.Where(m => (int)m.RodeoTypeId == (int)RodeoTypeIds.Standard && m.EventId == eventId && m.GoCount == goCount).ToListAsync();
                }
            }

            model.AggregatePayoffMaster = GetPayoffMaster(aggregateMasterOverride, masters, RodeoPayoffType.Aggregate, model.Finals);
            model.PayoffMaster = GetPayoffMaster(masterOverride, masters, payoffType, model.Finals);
        }

        /// <summary>
        /// Uses the override when given. Otherwise it takes the master of the requested type and
        /// finals flag, then the aggregate master with that flag, and returns null if neither
        /// exists. The derived multiplier is set on whichever model is found.
        /// </summary>
        private RuleSetPayoffMasterModel GetPayoffMaster(RuleSetPayoffMasterOverride masterOverride, List<RodeoTypePayoffMaster> masters, RodeoPayoffType type, bool hasFinals)
        {
            RuleSetPayoffMasterModel model;

            if (masterOverride != null)
            {
                model = masterOverride.Copy<RuleSetPayoffMasterOverride, RuleSetPayoffMasterModel>();
            }
            else
            {
                RodeoTypePayoffMaster master = masters.FirstOrDefault(m => m.RodeoPayoffType == type && m.Finals == hasFinals);

                if (master == null)
                {
                    master = masters.FirstOrDefault(m => m.RodeoPayoffType == RodeoPayoffType.Aggregate && m.Finals == hasFinals);
                }

                model = master?.Copy<RodeoTypePayoffMaster, RuleSetPayoffMasterModel>();
            }

            if (model != null)
            {
                model.CalculatedMultiplier = CalculateMultiplier(model.PayoffMultiplier, model.PayoffDivider);
            }

            return model;
        }

        /// <summary>
        /// Averaging always selects the aggregate tables, whatever the go type; go types not listed
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private RodeoPayoffType GetPayoffType(GoType goType, bool calculateAverage)
        {
            if (calculateAverage)
            {
                return RodeoPayoffType.Aggregate;
            }
            switch (goType)
            {
                case GoType.LongGo:
                    return RodeoPayoffType.LongGo;
                case GoType.Average:
                    return RodeoPayoffType.Aggregate;
                case GoType.Final:
                    return RodeoPayoffType.Finals;
                case GoType.Progressive:
                    return RodeoPayoffType.Progressive;
                case GoType.Short:
                    return RodeoPayoffType.ShortRound;
                case GoType.ShootOut:
                    return RodeoPayoffType.ShootOut;
                default:
                    throw new ArgumentOutOfRangeException("goType", goType, null);
            }
        }

        /// <summary>
        /// Payout overrides from RulesetPayoffOverrideService replace everything, with one row per
        /// place and NumberPlaces equal to their count. Otherwise percentage overrides are merged
        /// with base percentages. Each lookup falls back to aggregate rows when its own type has
        /// none.
        /// </summary>
        private async Task<List<RuleSetPayoffAmountModel>> GetPayoffMasterAmountsAsync(int rodeoId, RodeoTypeIds? rodeoTypeId, EventIds eventId, RodeoPayoffType payoffType)
        {
            List<RuleSetPayoffAmountModel> models = new List<RuleSetPayoffAmountModel>();
            List<RulesetPayoffOverride> overrides = await RulesetPayoffOverrideService.GetForEvent(rodeoId, eventId, payoffType);
            if (overrides.Any())
            {
                int numberOfPlaces = overrides.Count;
                models = overrides.Select(o => new RuleSetPayoffAmountModel { OverridePayoutType = o.OverridePayoutType, NumberPlaces = numberOfPlaces, ActualPlace = o.Place, Amount = o.PlaceAmount })
                .ToList();
            }
            else
            {
                List<RuleSetPayoffPercentageOverride> percentageOverrides = await UnitOfWork.RuleSetPayoffPercentagesOverride.Where(p => p.RodeoId == rodeoId && p.EventId == eventId && p.RodeoTypeId == rodeoTypeId && p.RodeoPayoffType == payoffType).ToListAsync();
                if (!percentageOverrides.Any())
                {
                    percentageOverrides = await UnitOfWork.RuleSetPayoffPercentagesOverride.Where(p => p.RodeoId == rodeoId && p.EventId == eventId && p.RodeoTypeId == rodeoTypeId && p.RodeoPayoffType == RodeoPayoffType.Aggregate).ToListAsync();
                }
                percentageOverrides.ForEach(p => models.Add(p.Copy<RuleSetPayoffPercentageOverride, RuleSetPayoffAmountModel>()));

                // Base tables whose place count is overridden are dropped. With overrides for the
                // 6-place table and base tables for 4, 6 and 8 places, the result holds the
                // overridden 6-place rows plus base 4 and 8.
                List<int> overriddenPlaceCounts = percentageOverrides.Select(p => p.NumberPlaces).Distinct().ToList();

                List<RuleSetPayoffPercentage> percentages = await UnitOfWork.RuleSetPayoffPercentages.Where(p => p.EventId == eventId && p.RodeoTypeId == rodeoTypeId && p.RulesetPayoffType == payoffType).ToListAsync();
                if (!percentages.Any())
                {
                    percentages = await UnitOfWork.RuleSetPayoffPercentages.Where(p => p.EventId == eventId && p.RodeoTypeId == rodeoTypeId && p.RulesetPayoffType == RodeoPayoffType.Aggregate).ToListAsync();
                }

                percentages.Where(p => !overriddenPlaceCounts.Contains(p.NumberPlaces)).ToList().ForEach(p => models.Add(p.Copy<RuleSetPayoffPercentage, RuleSetPayoffAmountModel>()));
            }

            return models;
        }

        /// <summary>
        /// Searches four sources in turn: overrides for the payoff type, aggregate overrides, base
        /// places for the type, and base aggregate places. Only the first non-empty source is used.
        /// </summary>
        private async Task<List<RuleSetPayoffPlacesModel>> GetPayoffMasterPlacesAsync(int rodeoId, RodeoTypeIds? rodeoTypeId, EventIds eventId, RodeoPayoffType payoffType)
        {
            List<RuleSetPayoffPlacesModel> models = new List<RuleSetPayoffPlacesModel>();

            List<RuleSetPayoffPlacesOverride> overrides = await UnitOfWork.RuleSetPayoffPlacesOverride.Where(p => p.RodeoId == rodeoId && p.EventId == eventId && p.RodeoTypeId == rodeoTypeId && p.RodeoPayoffType == payoffType).ToListAsync();
            overrides.ForEach(p => models.Add(p.Copy<RuleSetPayoffPlacesOverride, RuleSetPayoffPlacesModel>()));

            if (!overrides.Any())
            {
                overrides = await UnitOfWork.RuleSetPayoffPlacesOverride.Where(p => p.RodeoId == rodeoId && p.EventId == eventId && p.RodeoTypeId == rodeoTypeId && p.RodeoPayoffType == RodeoPayoffType.Aggregate).ToListAsync();
                overrides.ForEach(p => models.Add(p.Copy<RuleSetPayoffPlacesOverride, RuleSetPayoffPlacesModel>()));
            }

            // overrides now holds the aggregate fallback when the first query was empty, so base
            // places load only when both override queries came back empty.
            if (!overrides.Any())
            {
                List<RuleSetPayoffPlaces> places = await UnitOfWork.RuleSetPayoffPlaces.Where(p => p.RodeoTypeId == rodeoTypeId && p.EventId == eventId && p.RodeoPayoffType == payoffType).ToListAsync();
                if (!places.Any())
                {
                    places = await UnitOfWork.RuleSetPayoffPlaces.Where(p => p.RodeoTypeId == rodeoTypeId && p.EventId == eventId && p.RodeoPayoffType == RodeoPayoffType.Aggregate).ToListAsync();
                }
                places.ForEach(p => models.Add(p.Copy<RuleSetPayoffPlaces, RuleSetPayoffPlacesModel>()));
            }

            return models;
        }

        /// <summary>
        /// Each configured event is processed on its own; a failure is logged under the event's
        /// description and the loop moves on to the next event.
        /// </summary>
        public async Task UpdateStoredPayoffDataAsync(int rodeoId)
        {
            List<EventIds> eventIds = UnitOfWork.EventConfigurations.Where(e => e.RodeoId == rodeoId).Select(e => e.EventId).ToList();
            foreach (EventIds eventId in eventIds)
            {
                try
                {
                    if (!await UpdateStoredPayoffDataAsync(rodeoId, eventId))
                    {
                        LoggerService.Instance.Error($"Could not store payoff calculations for {eventId.GetDescription()}.", rodeoId, null);
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.Instance.Log(LogLevel.Error, ex, $"Could not store payoff calculations for {eventId.GetDescription()}.", null, rodeoId);
                }
            }
        }

        /// <summary>
        /// Upserts the LongGo, Aggregate and Finals parameter rows for the event configuration,
        /// then recalculates payoffs. Parameter errors are logged and swallowed, so true is
        /// returned whenever the input was found. The recalculation runs outside the try, so its
        /// exceptions reach the caller.
        /// </summary>
        public async Task<bool> UpdateStoredPayoffDataAsync(int rodeoId, EventIds eventId)
        {
            ISecretarySystemUnitOfWork uow = UnitOfWork;
            try
            {
                // Input comes from the first competition event of the event; entry-level fields
                // such as GoPosition and the overwrite flag are left at their defaults.
                PayoffCalculationParametersModel input = await uow.CompetitionEvents.Where(ce => ce.RodeoId == rodeoId && ce.EventId == eventId)
                    .Select(ce => new PayoffCalculationParametersModel
                    {
                        CompetitionEventId = ce.CompetitionEventId,
                        CompetitionType = ce.Competition.CompetitionType,
                        GoNumber = ce.GoNumber,
                        GoType = ce.GoType,
                        EventType = ce.Event.EventType,
                        RodeoId = rodeoId,
                        EventId = ce.EventId,
                        AllRidesComplete = ce.AllRidesComplete
                    })
                    .FirstOrDefaultAsync();

                if (input == null)
                {
                    LoggerService.Instance.Error("Expected TR event calc error", null);
                    return false;
                }

                PayoffCalculationModel model = await GetPayoffCalculationModelAsync(input);
                EventConfiguration eventConfig = uow.EventConfigurations.FirstOrDefault(ec => ec.RodeoId == rodeoId && ec.EventId == eventId);

                if (model == null || eventConfig == null)
                {
                    LoggerService.Instance.Error("Payoff and/or Event Configuration info not found for Stored Payoff Calculation Parameters.", null);
                    return false;
                }
                IQueryable<StoredPayoutCalculationParameter> storedPayoutCalcParams = uow.StoredPayoutCalculationParameters.Where(spcp => spcp.EventConfigurationId == eventConfig.EventConfigurationId);
                // These rows are loaded from the unit of work, so changes to existing rows are
                // saved by SaveChangesAsync without being added again.
                StoredPayoutCalculationParameter equal = storedPayoutCalcParams.FirstOrDefault(r => r.RulesetPayoffType == RodeoPayoffType.LongGo);

                // for the Payoff type (Equal, Aggregate, Final) see if those parameters already exist in the DB
                //* if they do, update them.
                //* if they don't populate them and then saving.

                // calculating the equal payoff sub-object for Stored Payoff Calculation Parameters based on the calc model
                if (equal == null || equal.EventConfigurationId < 1 || equal.RulesetPayoffType != RodeoPayoffType.LongGo)
                {
                    equal = new StoredPayoutCalculationParameter { EventConfigurationId = eventConfig.EventConfigurationId, RulesetPayoffType = RodeoPayoffType.LongGo };
                }
                equal.LongGoCount = model.GoCount;
                // A missing payoff master throws here; the catch logs it, and the recalculation
                // after the catch still runs.
                equal.CalculatedMultiplier = model.PayoffMaster.CalculatedMultiplier;
                equal.PayoffMultiplier = model.PayoffMaster.PayoffMultiplier;
                equal.PayoffDivider = model.PayoffMaster.PayoffDivider;
                equal.CalculateAverage = model.CalculateAverage;
                // The rodeo must exist and its RodeoTypeId must have a value, or this throws into
                // the catch.
                equal.RodeoTypeId = (int)uow.Rodeos.FirstOrDefault(r => r.RodeoId == rodeoId).RodeoTypeId.Value;
                equal.PrizeMoneyPerMan = model.Purse.TotalPayoutPerMan;
                equal.MembersPerTeam = model.Purse.MembersPerTeam;

                // calculating the average payoff sub-object for Stored Payoff Calculation Parameters based on the calc model
                StoredPayoutCalculationParameter average = storedPayoutCalcParams.FirstOrDefault(r => r.RulesetPayoffType == RodeoPayoffType.Aggregate);
                // Without an average, no Aggregate row is created, and an existing one is left
                // unchanged.
                if (eventConfig.HasAverage)
                {
                    if (average == null || average.EventConfigurationId < 1 || average.RulesetPayoffType != RodeoPayoffType.Aggregate)
                    {
                        average = new StoredPayoutCalculationParameter { EventConfigurationId = eventConfig.EventConfigurationId, RulesetPayoffType = RodeoPayoffType.Aggregate };
                    }
                    average.LongGoCount = model.GoCount;
                    average.CalculatedMultiplier = model.AggregatePayoffMaster.CalculatedMultiplier;
                    average.PayoffMultiplier = model.AggregatePayoffMaster.PayoffMultiplier;
                    average.PayoffDivider = model.AggregatePayoffMaster.PayoffDivider;
                    average.CalculateAverage = true;
                    average.RodeoTypeId = equal.RodeoTypeId;
                    average.PrizeMoneyPerMan = model.Purse.TotalPayoutPerMan;
                    average.MembersPerTeam = model.Purse.MembersPerTeam;
                }

                // calculating the finals/shootout payoff sub-object for Stored Payoff Calculation Parameters based on the calc model
                StoredPayoutCalculationParameter final = storedPayoutCalcParams.FirstOrDefault(r => r.RulesetPayoffType == RodeoPayoffType.Finals);
                if (eventConfig.HasFinal)
                {
                    if (final == null || final.EventConfigurationId < 1 || final.RulesetPayoffType != RodeoPayoffType.Finals)
                    {
                        final = new StoredPayoutCalculationParameter { EventConfigurationId = eventConfig.EventConfigurationId, RulesetPayoffType = RodeoPayoffType.Finals };
                    }

                    final.LongGoCount = model.GoCount;
                    // Finals parameters use a fixed multiplier, multiplier and divider of 1, with
                    // the finals purse per man as the prize money.
                    final.CalculatedMultiplier = decimal.One;
                    final.PayoffMultiplier = decimal.One;
                    final.PayoffDivider = decimal.One;
                    final.CalculateAverage = model.CalculateAverage;
                    final.RodeoTypeId = equal.RodeoTypeId;
                    final.PrizeMoneyPerMan = model.Purse.FinalPursePerMan;
                    final.MembersPerTeam = model.Purse.MembersPerTeam;
                }

                // Only rows not yet stored (id below 1) are added; existing rows are updated in
                // place.
                if (equal != null && equal.StoredPayoutCalculationParameterId < 1)
                {
                    uow.StoredPayoutCalculationParameters.Add(equal);
                }

                if (average != null && average.StoredPayoutCalculationParameterId < 1)
                {
                    uow.StoredPayoutCalculationParameters.Add(average);
                }

                if (final != null && final.StoredPayoutCalculationParameterId < 1)
                {
                    uow.StoredPayoutCalculationParameters.Add(final);
                }

                await uow.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Error(ex, $"This error occured saving StorePayoutCalculationParameters.", rodeoId, null);
            }

            // Recalculates with the ids of every competition event whose EventId matches, even
            // when saving the parameters failed and was logged.
            await CalculateAndSavePayoffForEventAsync(rodeoId, uow.CompetitionEvents.Where(x => x.EventId == eventId).Select(x => x.CompetitionEventId).ToList());
            return true;
        }
    }
}
