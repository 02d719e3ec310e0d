/*
 * Summarizes a rodeo's stock charge fees per event selection for a report. Fees and event
 * selection links are loaded untracked, then matched, grouped and totalled in memory, with groups
 * ordered by display order.
 */
using System;
using System.Collections;
using System.Data.Entity;
using System.Linq;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Extensions;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class StockChargeSummaryDataSource : IDataSource
    {
        public Type DataType
        {
            get { return typeof(StockChargeSummaryData); }
        }

        /// <summary>
        /// The service argument is ignored; the call only awaits the single-argument overload.
        /// </summary>
        public async Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return await GetData(report);
        }

        /// <summary>
        /// One row per event selection with the rodeo's stock charge fees: their total amount,
        /// how many were charged and how many of those were refunded.
        /// </summary>
        public async Task<IEnumerable> GetData(Report report)
        {
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();

            var fees = await uow.Fees.AsNoTracking()
                .Where(f => f.RodeoId == rodeoId && f.FeeCodeId == FeeCodeIds.StockCharge)
                .ToListAsync();
            // Every link is loaded, not only this rodeo's, because matching to fees happens in
            // memory below.
            var links = await uow.EventSelectionLinks.AsNoTracking().Include(l => l.EventSelection).ToListAsync();

            // Each fee takes the first link with its event id; unlinked fees group under their
            // event id text with order int.MaxValue, so they sort last. Three fees of 10 with one
            // refunded give TotalAmount 20, TotalCount 3, RefundedCount 1.
            return fees
                .Select(f => new { Fee = f, Selection = links.FirstOrDefault(l => l.EventID == f.EventId)?.EventSelection })
                .GroupBy(x => new { DisplayValue = x.Selection?.DisplayValue ?? x.Fee.EventId.ToString(), DisplayOrder = x.Selection?.DisplayOrder ?? int.MaxValue })
                .OrderBy(g => g.Key.DisplayOrder)
                .Select(g => new StockChargeSummaryData
                {
                    EventDisplayValue = g.Key.DisplayValue,
                    TotalAmount = g.Where(x => !x.Fee.Refunded).Sum(x => x.Fee.Amount),
                    TotalCount = g.Count(),
                    RefundedCount = g.Count(x => x.Fee.Refunded)
                })
                .ToList();
        }
    }
}
