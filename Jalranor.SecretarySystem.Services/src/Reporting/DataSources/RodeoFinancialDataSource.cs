/*
 * Builds a one-row financial summary for the rodeo named by the report's @RodeoId parameter.
 * GetData resolves its services and unit of work from the Caliburn.Micro IoC container and loads
 * fee details, day money, unrefunded fee records, unpaid fees and credits. It splits them by
 * organization by looking up each event's OrganizationId. Deferred no-ride events are marked in a
 * loop before the row is assembled. The overload that takes a ServiceBase ignores it and returns
 * the same result.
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
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class RodeoFinancialDataSource : IDataSource
    {
        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        /// <summary>
        /// Tells report consumers that each returned item is a RodeoFinancialData.
        /// </summary>
        public Type DataType => typeof(RodeoFinancialData);

        /// <summary>
        /// The rodeo's one financial statement row: the money each organization's events took in
        /// (purse, paid and unpaid fees) and what is paid out of it (prize money, secretary and
        /// stock charges, credits and pro/com fees), from the payoff and day money calculations,
        /// the fee records and the contestants' balances.
        /// </summary>
        public async Task<IEnumerable> GetData(Report report)
        {
            // First throws when the report has no @RodeoId parameter, and the cast needs the value
            // to be a boxed int.
            var rodeoId = (int)report.Parameters.First(p => p.Name == "@RodeoId").Value;
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            var payoffPurseCalculationService = IoC.Get<IPayoffPurseCalculationService>();
            var rideResultService = IoC.Get<IRideResultService>();
            var standingsService = IoC.Get<IStandingsService>();

            var configs = IoC.Get<IEventConfigurationService>().GetEventConfigForRodeo(rodeoId, true);
            // Every event is loaded, not only this rodeo's, because the list only serves Org as an
            // EventId-to-organization lookup.
            var events = await uow.Events.AsNoTracking().ToListAsync();
            var fees = await payoffPurseCalculationService.GetFeeDetailForEvents(rodeoId, configs.Select(c => c.EventId).ToList());
            var dayMoney = await payoffPurseCalculationService.GetDayMoneyData(rodeoId);
            var charges = await uow.Fees.AsNoTracking().Where(f => f.RodeoId == rodeoId && !f.Refunded).ToListAsync();
            var unpaid = await DataService.GetUnpaidFeesData(rodeoId);
            // Credits come from running the credit due data source on the same report, so they use
            // the same @RodeoId.
            var credits = (await new CreditDueDataSource().GetData(report)).Cast<CreditDueData>().ToList();
            RodeoFinancialModel stats = await IoC.Get<IRodeoFinancialService>().GetRodeoFinancials(rodeoId);

            // Returns null for an event missing from the table, so such rows match neither
            // organization and drop out of every per-organization sum.
            OrganizationIds? Org(EventIds eventId) => events.FirstOrDefault(e => e.EventId == eventId)?.OrganizationId;
            // Sums the unrefunded fee records with one fee code whose event belongs to the given
            // organization.
            decimal Charges(OrganizationIds org, FeeCodeIds feeCodeId) =>
                charges.Where(f => f.FeeCodeId == feeCodeId && Org(f.EventId) == org).Sum(f => f.Amount);

            // As on the recap report, a no-ride event's payoff is deferred once its rides are all
            // complete without a qualified ride.
            var deferred = new List<EventIds>();
            foreach (var config in configs.Where(c => c.NoRideDeferredPayout))
            {
                // The && short-circuits, so completeness is checked only for events without a
                // qualified ride, and each check is awaited in turn.
                if (!await rideResultService.HasQualifiedRides(rodeoId, config.EventId) &&
                    await standingsService.AllRidesCompleteForEvent(rodeoId, config.EventId))
                {
                    deferred.Add(config.EventId);
                }
            }

            // Fees of events belonging to any organization other than these two appear in no purse
            // or fee total.
            var jalranor = fees.Where(f => Org(f.EventId) == OrganizationIds.JALRANOR).ToList();
            var wpra = fees.Where(f => Org(f.EventId) == OrganizationIds.WPRA).ToList();
            var jalranorDayMoney = dayMoney.Where(d => Org(d.EventId) == OrganizationIds.JALRANOR).ToList();

            return new List<RodeoFinancialData>
            {
                new RodeoFinancialData
                {
                    // As a worked case, a committee day purse of 500 over 3 performances gives
                    // 1,500, and entry fees of 1,200 less 100 in adjustments give 1,100 paid.
                    // Prize money adds the calculated purse to total day money. The deferred
                    // payout is the calculated purse of deferred events, so it is also counted in
                    // prize money. Mount money sums such records of any organization.
                    // CreditsPercent takes the highest deduction percent, and DefaultIfEmpty keeps
                    // Max from throwing when there are no configurations.
                    JALRANORPurse = jalranor.Sum(f => f.TotalPurse),
                    WPRAPurse = wpra.Sum(f => f.TotalPurse),
                    JALRANORCommitteeDayMoneyPurse = jalranorDayMoney.Sum(d => d.CommitteePurse * d.NumPerfs),
                    JALRANORPaidFees = jalranor.Sum(f => f.EntryFees - f.FeeAdjustments),
                    WPRAPaidFees = wpra.Sum(f => f.EntryFees - f.FeeAdjustments),
                    JALRANORUnpaidFees = unpaid.Where(u => u.OrganizationId == OrganizationIds.JALRANOR).Sum(u => u.Fees),
                    WPRAUnpaidFees = unpaid.Where(u => u.OrganizationId == OrganizationIds.WPRA).Sum(u => u.Fees),
                    JALRANOREventMountMoney = charges.Where(f => f.FeeCodeId == FeeCodeIds.MountMoney).Sum(f => f.Amount),
                    JALRANORPrizeMoney = jalranor.Sum(f => f.TotalCalculatedPurse) + jalranorDayMoney.Sum(d => d.TotalDayMoney),
                    EventDeferredPayout = jalranor.Where(f => deferred.Contains(f.EventId)).Sum(f => f.TotalCalculatedPurse),
                    FeesDueRodeoSecretary = jalranorDayMoney.Sum(d => d.SecretaryFee),
                    JALRANORStockChargeDue = Charges(OrganizationIds.JALRANOR, FeeCodeIds.StockCharge),
                    WPRAStockChargeDue = Charges(OrganizationIds.WPRA, FeeCodeIds.StockCharge),
                    WPRAGroundFeeDue = Charges(OrganizationIds.WPRA, FeeCodeIds.GBGroundFee),
                    JALRANORCreditDueContestants = credits.Where(c => c.OrganizationId == OrganizationIds.JALRANOR).Sum(c => c.Credits),
                    CreditsPercent = configs.Select(c => c.DeductionPercent).DefaultIfEmpty().Max(),
                    JALRANORCreditsPercent = jalranor.Sum(f => f.Percent),
                    WPRACreditsPercent = wpra.Sum(f => f.Percent),
                    JALRANORCreditsPROCOM = stats.TotalProComFeesDue,
                    JALRANORCreditsWPRAPROCOM = stats.AdjustedTotalWPRA
                }
            };
        }
    }
}
