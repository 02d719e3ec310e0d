/*
 * Builds one payoff recap row per event selection for a single rodeo. GetData reads the rodeo id
 * from the report's "@RodeoId" parameter, which Initialize sets to the active rodeo. It loads all
 * event selection links grouped by selection, plus the rodeo's event configuration, fee details
 * and day money. Each group that has a configured event gets a row whose fee figures are summed
 * across the group's events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class RecapPayoffDataSource: IDataSource, IFinancialDataSource
    {
        public Type DataType => typeof(RecapPayoffData);

        /// <summary>
        /// The service argument is ignored; both overloads produce the same rows.
        /// </summary>
        public Task<IEnumerable> GetData(Data.Local.Entity.Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Data.Local.Entity.Report report)
        {
            // A parameter whose Value is null yields rodeo id 0.
            var rodeoId = (int)(report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value ?? 0);


            var context = IoC.Get<ISecretarySystemUnitOfWork>();
            // Entity Framework reads CommandTimeout in seconds, so queries on this context may run
            // up to two minutes.
            context.Database.CommandTimeout = 120;

            var payoffCalculationService = IoC.Get<IPayoffCalculationService>(); ;
            var payoffPurseCalculationService = IoC.Get<IPayoffPurseCalculationService>();
            var eventConfigurationService = IoC.Get<IEventConfigurationService>();
            var rideResultService = IoC.Get<IRideResultService>();
            var standingsService = IoC.Get<IStandingsService>();


            // The grouping is not limited to the rodeo; rows are filtered later against the
            // rodeo's event configuration. The code, order and organization come from the first
            // link in each group, and the code keeps only its first two characters.
            var evtq = context.EventSelectionLinks
                .Include(nameof(Data.Local.Entity.EventSelectionLink.Event))
                .Include(nameof(Data.Local.Entity.EventSelectionLink.EventSelection))
                .GroupBy(esl => esl.EventSelectionID)
                .Select(g => new
                {
                    EventIds = g.Select(esl => esl.Event.EventId).ToList(),
                    EventCode = g.FirstOrDefault().Event.Code.Substring(0, 2),
                    EventOrder = g.FirstOrDefault().EventSelection.DisplayOrder,
                    OrganizationId = g.FirstOrDefault().Event.OrganizationId
                })
                .ToList();

            var eventConfig = eventConfigurationService.GetEventConfigForRodeo(rodeoId, true);
            var eventIds = eventConfig.Select(e => e.EventId).Distinct().ToList();

            var feeDetails = await payoffPurseCalculationService.GetFeeDetailForEvents(rodeoId, eventIds);
            var results = new List<RecapPayoffData>();

            var dayMoney = await payoffPurseCalculationService.GetDayMoneyData(rodeoId);
            foreach (var evt in evtq)
            {
                // A selection group is kept only if at least one of its events appears in the
                // rodeo's configuration.
                var eventInfo = eventConfig.FirstOrDefault(c => evt.EventIds.Contains(c.EventId));
                if (eventInfo != null)
                {
                    var payoffDefered = false;
                    if (eventInfo.NoRideDeferredPayout)
                    {
                        // Only the group's first event is checked. The && short-circuits, so
                        // standings are queried only when there are no qualified rides.
                        payoffDefered = !await rideResultService.HasQualifiedRides(rodeoId, evt.EventIds.First()) &&
                                        await standingsService.AllRidesCompleteForEvent(rodeoId, evt.EventIds.First());
                    }


                    var result = new RecapPayoffData
                    {
                        EventId = evt.EventIds.FirstOrDefault(),
                        EventCode = evt.EventCode,
                        EventOrder = evt.EventOrder,
                        UnclaimedDayMoney = Decimal.Zero,

                        OrganizationId = evt.OrganizationId ?? OrganizationIds.RMCPRA,
                        OrganizationName = (evt.OrganizationId ?? OrganizationIds.RMCPRA).ToString(),
                    };

                    // The first fee detail is the seed, and the others are added with the fee
                    // type's + operator. For a group with details A and B, fee becomes A + B. With
                    // no details, fee is null, and the row keeps only its identifying fields.
                    var fees = feeDetails.Where(x => evt.EventIds.Contains(x.EventId)).ToList();
                    var fee = fees.FirstOrDefault();
                    fees.Remove(fee);
                    foreach (var f in fees)
                    {
                        fee += f;
                    }

                    if (fee != null)
                    {
                        result.DeferredPayout = payoffDefered;
                        // Entries are net of adjustments: 20 entries with 2 adjustments report 18.
                        result.Entries = fee.EntryCount - fee.FeeAdjustmentCount;
                        result.Fees = fee.PerEntryFee;
                        result.TotalFees = fee.EntryFees - fee.FeeAdjustments;
                        result.PurseMoney = fee.PurseMoney;
                        result.CompMoney = fee.CompMoney;
                        result.TotalPurse = fee.TotalPurse;
                        result.TotalPurseFees = fee.TotalPurseFees;
                        // A deferred payout zeroes the percent, the total less percent and the
                        // payoff, but fees and purse amounts are still reported.
                        result.Percent = payoffDefered ? Decimal.Zero : fee.Percent;
                        result.TotalLessPercent = payoffDefered ? Decimal.Zero : fee.TotalLessPercent;
                        result.SponsorPurse = fee.SponsorPurse;
                        result.TotalPayoff = payoffDefered ? Decimal.Zero : fee.TotalCalculatedPurse;
                        result.UnclaimedDayMoney = fee.UnclaimedDayMoney;
                        // Day money is matched on the combined fee's EventId and counts only the
                        // claimed part: 500 total with 100 unclaimed gives 400.
                        result.DayMoney = dayMoney
                            .Where(d => d.EventId == fee.EventId)
                            .Select(d => d.TotalDayMoney - d.UnclaimedDayMoney)
                            .Sum();
                    }

                    results.Add(result);
                }
            }

            return results;
        }

        /// <summary>
        /// GetData reads the rodeo id from the same parameter this method writes.
        /// </summary>
        public async Task Initialize(Data.Local.Entity.Report report, int activeRodeoId)
        {
            // The report's rodeo parameter is set to the active rodeo, so later data requests for
            // this report (a re-run or an export) read that rodeo.
            foreach (var parameter in report.Parameters.Where(p => p.Name == "@RodeoId"))
            {
                parameter.Value = activeRodeoId;
            }
        }
    }
}
