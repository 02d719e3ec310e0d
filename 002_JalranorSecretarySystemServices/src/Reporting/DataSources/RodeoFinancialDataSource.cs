using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class RodeoFinancialDataSource : IDataSource
    {
        /// <summary>
        /// This overload always returns null; report data comes only from the single-argument
        /// GetData.
        /// </summary>
        public async Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return null;
        }

        public Type DataType => typeof(RodeoFinancialData);

        public async Task<IEnumerable> GetData(Report report)
        {
            RodeoFinancialData data = new RodeoFinancialData();
            int rodeoId = report.RodeoId;
            using (ISecretarySystemUnitOfWork unitOfWork =
                BuildInjectionContainer.GetBuiltContainer().Resolve<ISecretarySystemUnitOfWork>())
            {

                IRideResultService rideResultService =
                    BuildInjectionContainer.GetBuiltContainer().Resolve<IRideResultService>();

                IStandingsService standingsService =
                    BuildInjectionContainer.GetBuiltContainer().Resolve<IStandingsService>();
                // The net proceeds, entry, fee, purse, sponsor and cost figures all come straight
                // from this model; this method computes only the payout and granted totals.
                RodeoFinancialModel stats = await standingsService.GetEventRodeoFinancialModel(report.RodeoId);

                // Members, card types and organizations are loaded whole and joined in memory,
                // because the join below runs over lists already materialized.
                List<Member> allMembers = await unitOfWork.MemberRepository.SearchFor(x => 1 == 1).ToListAsync();
                List<Payment> rodeoPayments = await unitOfWork.PaymentRepository.SearchFor(x =>
                    x.RodeoId == report.RodeoId
                    && x.PaymentType == PaymentType.Contestant_Payout).ToListAsync();
                List<Organization> organizations =
                    await unitOfWork.OrganizationRepository.SearchFor(x => 1 == 1).ToListAsync();
                List<CardType> cardTypes = await unitOfWork.CardTypeRepository.SearchFor(x => 1 == 1).ToListAsync();
                // Nothing later in this method reads orgMembershipFees or feeCodes, yet both
                // queries still hit the database.
                var orgMembershipFees =
                    await unitOfWork.EventSelectionRepository.SearchFor(x =>
                            x.Rodeo.RodeoId == report.RodeoId &&
                            x.AverageChargePerEvent.HasValue && x.AverageChargePerEvent > 0)
                        .Select(x => new
                                {
                                    EventSelectionId = x.EventSelectionId,
                                    EventId = x.Event.EventId,
                                    CommitteePurse = x.Event.CommitteePurse ?? 0,
                                    AdditionalCompensation = x.AdditionalCompensation ?? 0,
                                    SponsorMoney = x.SponsorMoney ?? 0,
                                    CommitteeDayMoneyPurse = x.Event.ReproCommitteePurse ?? 0,
                                    OrganizationCode = x.Organization.Code
                                }
                            ).ToListAsync();

                var feeCodes =
                    await unitOfWork.MemberPaymentSummaryRepository.SearchFor(x =>
                        x.Rodeo.RodeoId == report.RodeoId && x.FeeCode != FeeCodeIds.Entry_Fee &&
                        x.FeeCode != FeeCodeIds.Membership_Fee && x.FeeCode != FeeCodeIds.Office_Fee)
                        .Select(x =>
                            new
                            {
                                Amount = x.TotalMoney,
                                OrganizationCode = x.Organization.Code,
                                FeeCode = x.FeeCode,
                                EventId = x.Event.EventId
                            }).ToListAsync();

                var manualOrgMemberPayments =
                    await unitOfWork.ManualEntryRepository.SearchFor(x => x.RodeoId == report.RodeoId)
                        .Select(x => new
                        {
                            x.RodeoId,
                            OrganizationCode = x.Organization.Code,
                            x.TotalMoney,
                            x.MemberId
                        })
                        .ToListAsync();

                // Pairs each manual entry with every contestant payout for the same member, then
                // that member's card type's organization. A member with no payment, member record,
                // card type or matching organization drops out here.
                var orgMemberPayments = manualOrgMemberPayments.Join(rodeoPayments,
                        p => p.MemberId,
                        p2 => p2.MemberId,
                        (p, p2) => new {p, p2})
                    .Join(allMembers,
                        a => a.p.MemberId,
                        m => m.MemberId,
                        (a, m) => new {a, m})
                    .Join(cardTypes,
                        a => a.m.CardTypeId,
                        ct => ct.CardTypeId,
                        (a, ct) => new {a, ct})
                    .Join(organizations,
                        a => a.ct.OrganizationId,
                        o => (OrganizationIds?) o.OrganizationId,
                        (a, o) => new {a, o})
                    .Where(a => a.a.a.a.p.RodeoId == rodeoId
                                && a.a.a.a.p2.PaymentType == PaymentType.Contestant_Payout)
                    .GroupBy(a => new {a.a.a.a.p.RodeoId, a.o.Code, a.a.a.a.p.MemberId, a.a.a.a.p.TotalMoney},
                        a => a.a.a.a.p)
                    .Select(g => new
                    {
                        OrganizationCode = g.Key.Code,
                        AmountOwed = g.Key.TotalMoney,
                        MemberId = g.Key.MemberId,
                        TotalMoney = rodeoPayments.Where(p => p.MemberId == g.Key.MemberId)
                            .Sum(p => p.Amount)
                    })
                    .ToList();

                decimal jalranorOrgTotalPayments = 0;
                // Sum on an empty sequence already returns 0, so this check only skips a second
                // pass over the list.
                if (manualOrgMemberPayments.Any(x => x.OrganizationCode == "JALRANOR"))
                {
                    jalranorOrgTotalPayments = manualOrgMemberPayments.Where(x => x.OrganizationCode == "JALRANOR")
                        .Sum(x => x.TotalMoney);
                }

                decimal WprcaOrgTotalPayments = 0;
                if (manualOrgMemberPayments.Any(x => x.OrganizationCode == "WPRA"))
                {
                    WprcaOrgTotalPayments = manualOrgMemberPayments.Where(x => x.OrganizationCode == "WPRA")
                        .Sum(x => x.TotalMoney);
                }

                data.AddTotalPayoutJALRANOR(jalranorOrgTotalPayments);
                data.AddTotalPayoutWPRCA(WprcaOrgTotalPayments);
                // The overall payout counts only the two organization codes; manual entries under
                // any other code are left out of every total. For example, 300 JALRANOR plus 120
                // WPRA gives 420.
                data.AddTotalPayout(jalranorOrgTotalPayments + WprcaOrgTotalPayments);

                data.AddNetProceedsJalranor(stats.NetProceedsJalranor);
                data.AddNetProceedsWpra(stats.NetProceedsWpra);
                data.AddNetProceedsAllOrgs(stats.NetProceedsAllOrgs);

                data.AddNumEntries(stats.NumEntries);
                data.AddTotalFees(stats.TotalFees);
                data.AddTotalPurse(stats.TotalPurse);
                data.AddTotalSponsor(stats.TotalSponsor);
                // TotalPayout must be set before this line, so the three payout calls above have
                // to run first. The outlay is payouts plus the whole production cost, not the
                // per-organization shares.
                data.AddTotalOutlay(data.TotalPayout + stats.ProductionCost);
                data.AddProductionCost(stats.ProductionCost);
                data.AddSharedProductionCost(stats.SharedProductionCost);
                data.AddJalranorProductionCost(stats.JalranorProductionCost);
                data.AddWprcaProductionCost(stats.WprcaProductionCost);
                data.AddSharedAmountAllOrgs(stats.SharedAmountAllOrgs);
                data.AddJalranorAmount(stats.JalranorAmount);
                data.AddWprcaAmount(stats.WprcaAmount);

                decimal memberPaymentsGranted = 0;
                if (orgMemberPayments.Any(x => x.OrganizationCode == "JALRANOR"))
                {
                    // Only JALRANOR members whose manual entry amount is zero or negative count as
                    // granted. With owed amounts of 0 and 40 and payouts of 200 and 90, the result
                    // is 200.
                    memberPaymentsGranted = orgMemberPayments
                        .Where(x => x.OrganizationCode == "JALRANOR" && x.AmountOwed <= 0)
                        .Sum(x => x.TotalMoney);
                }

                data.AddMemberPaymentsGranted(memberPaymentsGranted);
            }

            // The report reads one row per rodeo, so the list always holds exactly one item.
            return new List<RodeoFinancialData> {data};
        }
    }
}
