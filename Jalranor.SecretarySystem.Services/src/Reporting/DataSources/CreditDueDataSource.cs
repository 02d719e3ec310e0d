namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    #region

    using System;
    using System.Linq;
    using System.Collections;
    using System.Data.Entity;
    using System.Threading.Tasks;

    using Jalranor.Common;
    using Jalranor.Common.Enum;

    using Data.Local.Entity;

    #endregion

    /// <summary>
    /// Collects, for one rodeo, every member whose payments exceed cashback plus fees, with
    /// organization, card prefix and the codes of the events entered.
    /// </summary>
    public class CreditDueDataSource : IDataSource
    {
        #region Public Properties
        public Type DataType
        {
            get
            {
                return typeof(CreditDueData);
            }
        }
        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// The service argument is not used; both overloads return the same rows.
        /// </summary>
        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return this.GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            // A missing "@RodeoId" or a value that is not an int falls back to rodeo 0.
            var rodeoId = report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId")?.Value as int? ?? 0;

            // Each contestant's fees, payments and cash back come from the same fee model the fee
            // screen shows. Credits is payments less cash back less fees, e.g. 300 paid, 20 cash
            // back, 250 fees gives 30 in credit; only contestants with credit above zero are
            // listed, ordered by organization and then by published name.
            var balances = await DataService.GetContestantBalancesAsync(rodeoId);
            return balances
                .Select(b => new { b, Credits = b.Balance.TotalPayments - b.Balance.TotalCashBack - b.Balance.TotalFees })
                .Where(x => x.Credits > 0)
                .Select(x => new CreditDueData
                {
                    OrganizationId = x.b.Member.CardType?.OrganizationId ?? x.b.Member.OrganizationId,
                    OrganizationName = x.b.Member.CardType?.Organization?.Code,
                    ContestantName = x.b.Member.GetPublishName(),
                    MemberId = x.b.Member.MemberId,
                    LegacyPrefix = x.b.Member.CardType?.LegacyPrefix,
                    MemberNumber = x.b.Member.MemberNumber,
                    Fees = x.b.Balance.TotalFees,
                    Payments = x.b.Balance.TotalPayments,
                    Credits = x.Credits,
                    Cashback = x.b.Balance.TotalCashBack,
                    MountMoney = x.b.Balance.Fees.Where(f => f.FeeCodeId == FeeCodeIds.MountMoney).Sum(f => f.Amount),
                    Paid = x.b.Balance.Payments.Any(p => p.PaymentMethod == PaymentMethodType.PayAtJalranorOffice),
                    Competed = x.b.Competed,
                    CheckToJALRANOR = false,
                    Events = string.Join(", ", x.b.Events)
                })
                .OrderBy(c => c.OrganizationId)
                .ThenBy(c => c.ContestantName)
                .ToList();
        }
        #endregion
    }
}
