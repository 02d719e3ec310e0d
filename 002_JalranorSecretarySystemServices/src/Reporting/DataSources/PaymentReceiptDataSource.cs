using System;
using System.Collections;
using System.Collections.Generic;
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
    /// One receipt row per payment detail of the requested payment.
    /// </summary>
    public class PaymentReceiptDataSource : IDataSource
    {
        public Type DataType => typeof(PaymentReceiptData);

        public async Task<IEnumerable> GetData(Report report)
        {
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            // First throws when @PaymentId is absent, so this report cannot run without it.
            var paymentId = (int)report.Parameters.First(p => p.Name == "@PaymentId").Value;

            var query = from pd in uow.PaymentDetails
                        where pd.PaymentId == paymentId
                        group pd by pd into pdg
                        select new PaymentReceiptData
                        {
                            // Payments with no member print an empty name instead of following the
                            // null Member navigation.
                            MemberName = !pdg.Key.Payment.MemberId.HasValue ? string.Empty : pdg.Key.Payment.Member.SortableName,
                            InvoiceNumber = pdg.Key.Payment.InvoiceId,
                            RodeoName = pdg.Key.Payment.Rodeo.RodeoName,
                            PaymentTypeName = EnumExtensions.GetDescription((MethodOfPaymentIds)Enum.Parse(typeof(MethodOfPaymentIds), pdg.Key.Payment.PaymentType.ToString())),
                            MemberId = pdg.Key.Payment.MemberId,
                            RodeoId = pdg.Key.Payment.RodeoId,
                            Invoice = pdg.Key.Payment.Invoice.ToString(),
                            Date = pdg.Key.Payment.Date.ToString(),
                            Comment = pdg.Key.Payment.Comment
                        };

            // Comments are hidden unless @DisplayComment is present and true.
            var showComment = report.Parameters.FirstOrDefault(p => p.Name == "@DisplayComment") != null && (bool)report.Parameters.FirstOrDefault(p => p.Name == "@DisplayComment")?.Value;

            var result = query.ToList();
            // Blanking happens after materialising, on the in-memory rows, not in the query.
            if (!showComment)
            {
                foreach (var item in result)
                {
                    item.Comment = string.Empty;
                }
            }

            return result;
        }

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }
    }
}
