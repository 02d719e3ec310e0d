using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    /// <summary>
    /// One receipt row for the requested payment.
    /// </summary>
    public class PaymentReceiptDataSource : IDataSource
    {
        public Type DataType => typeof(PaymentReceiptData);

        public async Task<IEnumerable> GetData(Report report)
        {
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            // First throws when @PaymentId is absent, so this report cannot run without it. The
            // fee screen hands the id over as the parameter's default text.
            var paymentId = Convert.ToInt32(report.Parameters.First(p => p.Name == "@PaymentId").Value);

            var payment = uow.Payments.Include(p => p.Member).FirstOrDefault(p => p.PaymentId == paymentId);
            var query = new List<PaymentReceiptData>();
            if (payment != null)
            {
                // The back number and events entered are the contestant's for the payment's rodeo.
                var contestantEvents = uow.ContestantEvents.Include(ce => ce.Event)
                    .Where(ce => ce.RodeoId == payment.RodeoId && ce.MemberId == payment.MemberId)
                    .ToList();
                query.Add(new PaymentReceiptData
                {
                    ContestantName = payment.Member?.GetName() ?? string.Empty,
                    BackNumber = contestantEvents.Select(ce => ce.ContestantNumber).FirstOrDefault(),
                    EventsEntered = string.Join(", ", contestantEvents.OrderBy(ce => ce.Event?.DisplayOrder).Select(ce => ce.Event?.Code).Distinct()),
                    // The amount tendered is the payment's amount; what is kept is that less the
                    // cash handed back.
                    TenderedAmount = payment.Amount,
                    CashBack = payment.CashBack,
                    PaymentAmount = payment.Amount - payment.CashBack,
                    PayMethod = payment.PaymentMethod,
                    Comments = payment.Comment
                });
            }

            // Comments are hidden unless @DisplayComment is present and true.
            var showComment = report.Parameters.FirstOrDefault(p => p.Name == "@DisplayComment") != null && (bool)report.Parameters.FirstOrDefault(p => p.Name == "@DisplayComment")?.Value;

            var result = query.ToList();
            // Blanking happens after materialising, on the in-memory rows, not in the query.
            if (!showComment)
            {
                foreach (var item in result)
                {
                    item.Comments = string.Empty;
                }
            }

            foreach (var item in result)
            {
                item.DisplayComment = showComment;
            }

            return result;
        }

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }
    }
}
