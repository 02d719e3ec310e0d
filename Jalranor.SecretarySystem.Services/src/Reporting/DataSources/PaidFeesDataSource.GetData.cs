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

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public partial class PaidFeesDataSource
    {
        /// <summary>
        /// One row per payment taken at the rodeo between @FromDate and @ToDate (either may be
        /// left empty), with the amount split by how it was paid. Voided payments are left out.
        /// </summary>
        public async Task<IEnumerable> GetData(Report report)
        {
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;
            var fromDate = AsDate(report.Parameters.FirstOrDefault(p => p.Name == "@FromDate")?.Value);
            var toDate = AsDate(report.Parameters.FirstOrDefault(p => p.Name == "@ToDate")?.Value);
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();

            var rodeo = await uow.Rodeos.AsNoTracking()
                .Include(r => r.RodeoSeason)
                .Include(r => r.RodeoState)
                .FirstOrDefaultAsync(r => r.RodeoId == rodeoId);
            if (rodeo == null)
            {
                return new List<PaidFeesData>();
            }

            var payments = await uow.Payments.AsNoTracking()
                .Include(p => p.Member.CardType.Organization)
                .Where(p => p.RodeoId == rodeoId && p.PaymentType != PaymentType.Voided)
                .ToListAsync();
            // The end date is taken as the whole day, e.g. a ToDate of the 10th includes
            // payments made on the 10th.
            payments = payments
                .Where(p => (!fromDate.HasValue || p.CreatedTime >= fromDate.Value.Date) &&
                            (!toDate.HasValue || p.CreatedTime < toDate.Value.Date.AddDays(1)))
                .ToList();
            var events = await uow.ContestantEvents.AsNoTracking()
                .Where(ce => ce.RodeoId == rodeoId)
                .Select(ce => new { ce.MemberId, ce.Event.Code, ce.Event.DisplayOrder })
                .ToListAsync();

            return payments
                .OrderBy(p => p.Member?.CardType?.OrganizationId)
                .ThenBy(p => p.Member?.GetPublishName())
                .ThenBy(p => p.CreatedTime)
                .Select(p => new PaidFeesData
                {
                    RodeoId = rodeo.RodeoId,
                    FromDate = fromDate,
                    ToDate = toDate,
                    SeasonYear = rodeo.RodeoSeason?.SeasonYear ?? rodeo.StartDate.Year,
                    RodeoName = rodeo.Name,
                    City = rodeo.RodeoCity,
                    State = rodeo.RodeoState?.Code,
                    RodeoNumber = rodeo.Number,
                    StartDate = rodeo.StartDate,
                    EndDate = rodeo.EndDate,
                    OrganizationId = p.Member?.CardType?.OrganizationId ?? p.Member?.OrganizationId ?? OrganizationIds.Unknown,
                    OrganizationName = p.Member?.CardType?.Organization?.Code,
                    MemberId = p.MemberId,
                    ContestantName = p.Member?.GetPublishName(),
                    LegacyPrefix = p.Member?.CardType?.LegacyPrefix,
                    MemberNumber = p.Member?.MemberNumber ?? 0,
                    Events = string.Join(", ", events.Where(e => e.MemberId == p.MemberId).OrderBy(e => e.DisplayOrder).Select(e => e.Code).Distinct()),
                    Cash = p.PaymentMethod == PaymentMethodType.Cash || p.PaymentMethod == PaymentMethodType.CashOnly ? p.Amount : 0m,
                    Check = p.PaymentMethod == PaymentMethodType.PersonalCheck ? p.Amount : 0m,
                    CheckNumber = p.CheckNumber,
                    PrizeMoney = p.PaymentMethod == PaymentMethodType.PrizeMoneyCheck ? p.Amount : 0m,
                    OtherMoney = p.PaymentMethod == PaymentMethodType.OtherPaymentMethod || p.PaymentMethod == PaymentMethodType.None ? p.Amount : 0m,
                    OfficeMoney = p.PaymentMethod == PaymentMethodType.PayAtJalranorOffice ? p.Amount : 0m,
                    CashBack = p.CashBack,
                    // What the rodeo keeps: the amount tendered less the cash handed back.
                    TotalMoney = p.Amount - p.CashBack,
                    Comments = p.Comment
                })
                .ToList();
        }

        /// <summary>
        /// A date parameter as the report screen gives it: a date, or the text of the parameter
        /// box or of the seeded default; empty text is no date.
        /// </summary>
        private static DateTime? AsDate(object value)
        {
            return value == null || value is string text && string.IsNullOrWhiteSpace(text) ? (DateTime?)null : Convert.ToDateTime(value);
        }
    }
}
