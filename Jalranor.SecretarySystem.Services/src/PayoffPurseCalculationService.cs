/*
 * Computes rodeo purse figures: the payoff purse for an event, per-event entry fee detail, and the
 * day money recap for each performance go. A public payoff request expands the event into every
 * event sharing an event selection with it. It then sums their fee details from
 * GetEntryFeeDataAsync and adds the event configuration, ride status and team sizes into a
 * PurseCalculationModel. CalculatePayoffPurse turns that model into the result with no data
 * access. GetEntryFeeDataAsync reads unclaimed day money through GetDayMoneyDataByEvent, which
 * rebuilds the whole rodeo's day money recap on each call.
 */
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Reporting;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    public partial class PayoffPurseCalculationService : ServiceBase, IPayoffPurseCalculationService
    {
        public PayoffPurseCalculationService(
            IEventConfigurationService eventConfigurationService,
            ICompetitionEventService compEvtService,
            IRideResultService rideResultSvc)
        {
            EventConfigurationService = eventConfigurationService;
            CompetitionEventService = compEvtService;
            RideResultService = rideResultSvc;
        }

        private IEventConfigurationService EventConfigurationService { get; }
        private ICompetitionEventService CompetitionEventService { get; }
        private IRideResultService RideResultService { get; }
        
        /// <summary>
        /// Builds one result per EventIds value, awaiting each event in turn rather than in
        /// parallel.
        /// </summary>
        public async Task<Dictionary<EventIds, PurseCalculationResultModel>> GetPayoffPurseAsync(int rodeoId)
        {
            var result = new Dictionary<EventIds, PurseCalculationResultModel>();

            foreach (var eventId in Enum.GetValues(typeof(EventIds)))
            {
                result.Add((EventIds)eventId, await GetPayoffPurseAsync(rodeoId, (EventIds)eventId));
            }

            return result;
        }

        /// <summary>
        /// The self-join on EventSelectionLinks pairs every link with every link in the same
        /// selection, so the list holds all events grouped with eventId, eventId included. It is
        /// empty when eventId has no link, and an event shared through several selections appears
        /// more than once.
        /// </summary>
        public Task<PurseCalculationResultModel> GetPayoffPurseAsync(int rodeoId, EventIds eventId)
        {
            var uow = UnitOfWork;
            var eventIds = uow.EventSelectionLinks.Join(
                      uow.EventSelectionLinks,
                      esl1 => esl1.EventSelectionID,
                      esl2 => esl2.EventSelectionID,
                      (esl1, esl2) => new { esl1, esl2 })
                .Where(h => h.esl1.EventID == eventId).Select(h => h.esl2.EventID).ToList();
            return GetPayoffPurseAsync(rodeoId, eventIds);
        }

        /// <summary>
        /// Sums fee details across all linked events, so grouped events share one pooled purse.
        /// Configuration, competitions and ride checks are read only for the first event in the
        /// list. The list has no ordering, so which event that is depends on the query's row order.
        /// </summary>
        private async Task<PurseCalculationResultModel> GetPayoffPurseAsync(int rodeoId, List<EventIds> eventIds)
        {
            // Get the event config
            var config = await EventConfigurationService.GetEventConfigForRodeoEventAsync(rodeoId, eventIds.FirstOrDefault());

            // Get linked event data
            var fees = await GetFeeDetailForEvents(rodeoId, eventIds);

            // Get the user entered data
            var model = new PurseCalculationModel
            {
                EntryFees = fees.Sum(f => f.EntryFees),
                Contestants = fees.Sum(f => f.EntryCount - f.FeeAdjustmentCount)
            };

            // Without an event configuration the model keeps only entry fees, contestant count and
            // team data, so the purse is built from those values alone.
            if (config != null)
            {
                // Check if payout is deferred due to no rides.
                var noRideDeferred = false;
                var events = await CompetitionEventService.GetCompetitionsForEventAsync(rodeoId, eventIds.First());

                // Check whether all performances are marked complete.
                var perfsComplete = events.All(x => x.AllRidesComplete);

                if (config.ShootOutAmount > 0 && events != null && events.Count() > 0)
                {
                    // Count shootout goes
                    model.ShootOutCount = events.Where(g => g.GoType == GoType.ShootOut).Count();
                }

                // Set model data
                model.CommitteePurse = config.CommitteePurse;
                model.AdditionalCompensation = config.AdditionalCompensation;
                model.DeductionPercent = config.DeductionPercent;
                model.SponsorPurse = config.SponsorPurse;
                model.TurnoutDeductions = fees.Sum(f => f.FeeAdjustments);
                model.FinalsFlag = config.FinalsFlag;
                model.FinalsPayoutFactor = config.FinalsPayoutFactor;
                model.FinalsAmount = config.FinalsAmount;
                model.ShootOutAmount = config.ShootOutAmount;

                if (config.NoRideDeferredPayout && perfsComplete)
                {
                    // Checks if event should be deferred due to no rides
                    var hasQualRides = await RideResultService.HasQualifiedRides(rodeoId, eventIds[0]);

                    // Set no ride deferred data
                    noRideDeferred = !hasQualRides;
                }

                model.PayoutDeferred = noRideDeferred;
            }

            // Select team members grouped by team
            var teams = await UnitOfWork.TeamMembers.Include("Team").Where(t => t.Team.RodeoId == rodeoId && eventIds.Contains(t.EventId))
                  .GroupBy(t => t.TeamId)
                   .Select(t => new {
                       TeamId = t.Key,
                       Members = t.ToList(),
                       Count = t.Count()
                   }).ToListAsync();

            // Any team member row for these events marks a team event, and the largest team sets
            // the per-man divisor. A team with 2 members turns a 1076 payout into 538 each.
            if (teams.Any())
            {
                model.IsTeamEvent = true;
                model.MembersPerTeam = teams.Max(t => t.Count);
            }
            else
            {
                model.IsTeamEvent = false;
                model.MembersPerTeam = 1;
            }

            // Calculate payouts
            return CalculatePayoffPurse(model);
        }

        /// <summary>
        /// Method to calculate payoff purse
        /// </summary>
        /// <param name="model"></param>
        public PurseCalculationResultModel CalculatePayoffPurse(PurseCalculationModel model)
        {
            // A null model returns an empty result rather than failing; negative money inputs are
            // rejected through Ensure instead. TurnoutDeductions and the finals inputs are not
            // checked here.
            var result = new PurseCalculationResultModel();

            // Validate parameters
            if (model == null)
            {
                return result;
            }
            Ensure.IsTrue(model.EntryFees >= Decimal.Zero, nameof(model.EntryFees));
            Ensure.IsTrue(model.CommitteePurse >= Decimal.Zero, nameof(model.CommitteePurse));
            Ensure.IsTrue(model.AdditionalCompensation >= Decimal.Zero, nameof(model.AdditionalCompensation));
            Ensure.IsTrue(model.DeductionPercent >= Decimal.Zero, nameof(model.DeductionPercent));
            Ensure.IsTrue(model.SponsorPurse >= Decimal.Zero, nameof(model.SponsorPurse));

            // Worked example: entry fees 1000, committee purse 500, additional compensation 100
            // and turnout deductions 50 give a Purse of 1550. A 10 percent deduction is 155,
            // leaving TotalLessPercent 1395, and a sponsor purse of 200 raises the working number
            // to 1595. Finals type G with factor 20 gives 319, and two shootouts at 100 give 200,
            // so TotalPayout is 1076.
            var workingNumber = Decimal.Zero;
            result.EntryFees = model.EntryFees;
            result.DeductionPercent = model.DeductionPercent;

            // Calculate working purse
            // Add committee purse
            workingNumber += model.EntryFees;
            workingNumber += model.CommitteePurse;
            workingNumber += model.AdditionalCompensation;
            workingNumber -= model.TurnoutDeductions;
            result.Purse = workingNumber;

            // Deduct secretary fees if payout not deferred
            if (!model.PayoutDeferred)
            {
                // The deduction comes after turnout deductions and before the sponsor purse is
                // added, so sponsor money is never reduced by the percentage. When the payout is
                // deferred, DeductionAmount keeps its default and TotalLessPercent equals Purse.
                result.DeductionAmount = workingNumber * model.DeductionPercent / 100;
                workingNumber -= result.DeductionAmount;
            }

            // Set data to result
            result.TotalLessPercent = workingNumber;

            // Add sponsor purse
            workingNumber += model.SponsorPurse;

            // Get final purse
            switch (model.FinalsFlag)
            {
                // G takes a percentage of the working purse, including sponsor money. T is a flat
                // amount, and P is a per-contestant amount; with a factor of 25 and 30
                // contestants, P gives 750. Any other flag sets no finals purse.
                case FinalType.G:
                    result.FinalPurse = (model.FinalsPayoutFactor / 100) * workingNumber;
                    break;
                case FinalType.T:
                    result.FinalPurse = model.FinalsAmount;
                    break;
                case FinalType.P:
                    result.FinalPurse = model.FinalsPayoutFactor * model.Contestants;
                    break;
                default:
                    result.FinalPurse = decimal.Zero;
                    break;
            }

            // The shootout purse and the finals purse are both taken out of the working number to
            // give TotalPayout.
            result.ShootOutPurse = model.ShootOutAmount * (decimal)model.ShootOutCount;
            result.ShootOutCount = model.ShootOutCount;

            // Get total payout (subtract finals)
            result.TotalPayout = workingNumber - result.FinalPurse - result.ShootOutPurse;

            // Single-member events copy totals unchanged, so per-man values always equal the team
            // values divided by MembersPerTeam, which is 1 here.
            if (model.IsTeamEvent)
            {
                result.TotalPayoutPerMan = result.TotalPayout / model.MembersPerTeam;
                result.FinalPursePerMan = result.FinalPurse / model.MembersPerTeam;
                result.MembersPerTeam = model.MembersPerTeam;
            }
            else
            {
                result.TotalPayoutPerMan = result.TotalPayout;
                result.FinalPursePerMan = result.FinalPurse;
                result.MembersPerTeam = 1;
            }

            return result;
        }

        public async Task<EventFeeDetailModel> GetEntryFeeDataAsync(int rodeoId, EventIds eventId)
        {
            // The two team roping events price entries on the team purchase card type; every other
            // event uses the individual purchase card.
            var cardTypeId = eventId == EventIds.TRHD || eventId == EventIds.TRHL
                ? CardTypeIds.TeamPurchase
                : CardTypeIds.Purchase;

            // Reads the entry fee configuration, the event configuration, all entry fees and the
            // entry count as separate queries. The fee list includes refunded fees, and the
            // refunded ones are queried again as adjustments.
            var config = await UnitOfWork.EventFeeConfigurations.FirstOrDefaultAsync(c => c.RodeoId == rodeoId &&
                                                                        c.EventId == eventId &&
                                                                        c.CardTypeId == cardTypeId &&
                                                                        c.FeeCodeId == FeeCodeIds.Entry);


            // Get purseMoney
            var ec = await UnitOfWork.EventConfigurations.FirstOrDefaultAsync(c => c.RodeoId == rodeoId &&
                                                                                    c.EventId == eventId);

            // Get fees
            var fees = await UnitOfWork.Fees.Where(f => f.RodeoId == rodeoId &&
                                                        f.FeeType.FeeCodeId == FeeCodeIds.Entry &&
                                                        f.EventId == eventId).ToListAsync();
            // Get entry count
            var entryCount = await UnitOfWork.EventEntries.CountAsync(e => e.RodeoId == rodeoId &&
                                                                                   e.CompetitionEvent.EventId == eventId);
            // Get fee adjustments
            var feeAdjustments = await UnitOfWork.Fees.Where(f => f.RodeoId == rodeoId &&
                                                        f.FeeType.FeeCodeId == FeeCodeIds.Entry &&
                                                        f.EventId == eventId &&
                                                        f.Refunded).ToListAsync();
            // Populate model
            var model = new EventFeeDetailModel
            {
                EventId = eventId
            };

            // EntryCount counts fee rows, refunded ones included, not event entries; contestant
            // counts elsewhere subtract FeeAdjustmentCount to allow for refunds.
            if (fees.Any())
            {
                model.EntryCount = fees.Count();
                model.EntryFees = fees.Sum(f => f.Amount);
            }

            // When no entry fee is configured, or it is zero, collected fees are dropped from the
            // purse even though EntryCount keeps the fee row count.
            if (config == null || config.Amount == 0)
            {
                model.EntryFees = 0;
            }

            if (feeAdjustments.Any())
            {
                model.FeeAdjustmentCount = feeAdjustments.Count();
                model.FeeAdjustments = feeAdjustments.Sum(f => f.Amount);
            }

            if (config != null)
            {
                model.PerEntryFee = config.Amount;
            }

            if (ec != null)
            {
                // Committee purse money counts only once the event has at least one entry;
                // otherwise PurseMoney stays at its default.
                if (entryCount > 0)
                    model.PurseMoney = ec.CommitteePurse;

                // Fetches the day money recap for the whole rodeo and keeps the first row for this
                // event, so with several gos only one go's unclaimed day money is used.
                var dmdata = await GetDayMoneyDataByEvent(rodeoId, eventId);

                model.InitialEntries = ec.InitialEntries;
                model.CompMoney = ec.AdditionalCompensation;
                model.TotalPurse = model.PurseMoney + model.CompMoney;
                // Worked example: purse money 500 and comp money 100 give TotalPurse 600. Fees of
                // 500 with 100 refunded give TotalPurseFees 1000, and a 10 percent deduction takes
                // 100, leaving 900. A sponsor purse of 200 makes TotalCalculatedPurse 1100, and
                // unclaimed day money of 50 makes TotalGoPrize 1150.
                model.TotalPurseFees = model.TotalPurse + model.EntryFees - model.FeeAdjustments;
                model.TotalEntryFees = model.EntryFees;
                model.DeductionPercent = ec.DeductionPercent;
                model.Percent = (model.DeductionPercent * model.TotalPurseFees) / 100;
                model.TotalLessPercent = model.TotalPurseFees - model.Percent;
                model.SponsorPurse = ec.SponsorPurse;
                model.UnclaimedDayMoney = dmdata == null ? 0.0M : dmdata.UnclaimedDayMoney;
                model.TotalCalculatedPurse = model.TotalLessPercent + model.SponsorPurse;
                model.TotalGoPrize = model.TotalLessPercent + model.UnclaimedDayMoney + model.SponsorPurse;
            }

            return model;
        }

        /// <summary>
        /// Runs one fee detail lookup per event in turn and keeps the input order, with a model for
        /// each event, including duplicates.
        /// </summary>
        public async Task<List<EventFeeDetailModel>> GetFeeDetailForEvents(int rodeoId, IList<EventIds> events)
        {
            var models = new List<EventFeeDetailModel>();
            foreach (var eventId in events)
            {
                var model = await GetEntryFeeDataAsync(rodeoId, eventId);
                models.Add(model);
            }

            return models;
        }

        /// <summary>
        /// One row per event and go of the rodeo's performances: the contestant fee and the paid
        /// entries that feed day money, the committee day money purse per performance and the
        /// secretary's deduction from it, and, once the go is complete, the day money no ride
        /// claimed. Events and gos with no paid entries are left out.
        /// </summary>
        public async Task<List<RecapDayMoneyData>> GetDayMoneyData(int rodeoId)
        {
            // All needed rows are loaded into memory in five queries, and the per-go grouping and
            // counting below run in LINQ to Objects.
            var uow = UnitOfWork;
            var configs = await uow.EventConfigurations.Include(c => c.Event).Where(c => c.RodeoId == rodeoId).ToListAsync();
            var perfEvents = await uow.CompetitionEvents
                .Where(ce => ce.RodeoId == rodeoId && ce.Competition.CompetitionType == CompetitionType.Performance)
                .Select(ce => new { ce.CompetitionEventId, ce.CompetitionId, ce.EventId, ce.GoNumber, ce.GoType, ce.AllRidesComplete })
                .ToListAsync();
            var entries = await uow.EventEntries
                .Where(e => e.RodeoId == rodeoId && e.CompetitionEventId.HasValue)
                .Select(e => new { e.MemberId, CompetitionEventId = e.CompetitionEventId.Value })
                .ToListAsync();
            // Paid fees are matched by member and event only, so a contestant's unrefunded fee
            // counts toward every go of that event they entered.
            var paidFees = await uow.Fees
                .Where(f => f.RodeoId == rodeoId && f.Refunded == false && f.FeeCodeId == FeeCodeIds.Entry)
                .Select(f => new { f.MemberId, f.EventId })
                .ToListAsync();
            // The contestant fee shown is taken from the first-go entry fee configuration, and the
            // first match per event is used.
            var feeConfigs = await uow.EventFeeConfigurations
                .Where(e => e.RodeoId == rodeoId && e.FeeCodeId == FeeCodeIds.Entry && e.GoNumber == 1)
                .Select(e => new { e.EventId, e.Amount })
                .ToListAsync();
            var claimedDayMoney = await uow.Rides
                .Where(r => r.RodeoId == rodeoId && r.CompetitionEventId.HasValue && r.DayMoney > 0)
                .Select(r => new { CompetitionEventId = r.CompetitionEventId.Value, r.DayMoney })
                .ToListAsync();

            var result = new List<RecapDayMoneyData>();
            foreach (var config in configs)
            {
                // Gos are grouped by number and type across performances, so the same go run in
                // several performances forms one row.
                foreach (var go in perfEvents.Where(ce => ce.EventId == config.EventId).GroupBy(ce => new { ce.GoNumber, ce.GoType }))
                {
                    var compEvtIds = go.Select(ce => ce.CompetitionEventId).ToList();
                    // An entry feeds day money when its contestant has a paid, unrefunded
                    // contestant fee for the event, as in the day money purse calculation.
                    var entryCount = entries.Count(e => compEvtIds.Contains(e.CompetitionEventId)
                                                        && paidFees.Any(f => f.MemberId == e.MemberId && f.EventId == config.EventId));
                    // Skipping gos with no paid entries keeps empty or unpaid gos out of the
                    // recap.
                    if (entryCount == 0)
                    {
                        continue;
                    }

                    var data = new RecapDayMoneyData
                    {
                        RodeoId = rodeoId,
                        EventId = config.EventId,
                        EventCode = config.Event?.Code,
                        EventOrder = config.Event?.DisplayOrder ?? 0,
                        GoType = go.Key.GoType,
                        GoNumber = go.Key.GoNumber,
                        Complete = go.All(ce => ce.AllRidesComplete),
                        Fees = feeConfigs.FirstOrDefault(f => f.EventId == config.EventId)?.Amount ?? 0,
                        Entries = entryCount,
                        CommitteePurse = config.CommitteeDayMoneyPurse,
                        NumPerfs = go.Select(ce => ce.CompetitionId).Distinct().Count()
                    };
                    // DayMoneyDeduction is a percentage taken from the committee day money purse.
                    data.SecretaryFee = data.CommitteePurse * data.NumPerfs * config.DayMoneyDeduction / 100;
                    // Unclaimed day money is figured only for complete gos, subtracting claimed
                    // ride day money from TotalDayMoney and floored at zero. Incomplete gos keep
                    // the property's default.
                    if (data.Complete)
                    {
                        var claimed = claimedDayMoney.Where(r => compEvtIds.Contains(r.CompetitionEventId)).Sum(r => r.DayMoney ?? 0);
                        data.UnclaimedDayMoney = Math.Max(0, data.TotalDayMoney - claimed);
                    }

                    result.Add(data);
                }
            }

            // Rows are ordered by the event's display order, defaulting to 0 when the event is
            // missing, and then by go number.
            return result.OrderBy(r => r.EventOrder).ThenBy(r => r.GoNumber).ToList();
        }

        /// <summary>
        /// Rebuilds the full recap for the rodeo and returns the first row for the event in that
        /// ordering, or null when the event has no row.
        /// </summary>
        public async Task<RecapDayMoneyData> GetDayMoneyDataByEvent(int rodeoId, EventIds eventid)
        {
            var list = await GetDayMoneyData(rodeoId);
            return list.FirstOrDefault(x => x.EventId == eventid);
        }
    }
}
