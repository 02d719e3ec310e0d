/*
 * Builds the one-row data set behind a contestant financial report. It reads the rodeo id from the
 * report parameters and fetches that rodeo's financial summary from an IRodeoFinancialService
 * resolved through the Caliburn.Micro IoC container. It then copies the per-organization fees,
 * gross counts, draw-outs, adjusted counts and total fees due onto a single
 * ContestantFinancialData, returned in a one-element list. The overload that takes a ServiceBase
 * ignores that argument and delegates.
 */
namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using Contracts;
    using Data.Local.Entity;

    class ContestantFinancialDataSource : IDataSource
    {
        public Type DataType
        {
            get
            {
                return typeof(ContestantFinancialData);
            }
        }

        public async Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return await GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            // "@RodeoId" must be present and hold a boxed int, because the value is cast straight
            // to a non-nullable int; a missing parameter makes the cast throw instead of yielding
            // a default.
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId")?.Value;

            var rodeoFinanicalService = IoC.Get<IRodeoFinancialService>();
            var financial = await rodeoFinanicalService.GetRodeoFinancials(rodeoId);
            var data = new ContestantFinancialData();

            data.JalranorProcomCharge = financial.JalranorFee;
            data.JalranorTRprocomCharge = financial.TrJalranorFee;
            data.WpraProcomCharge = financial.WpraFee;
            data.GrossJalranorContestants = financial.GrossJalranorContestants;
            data.GrossNonStdJalranorContestants = financial.GrossTRContestants;
            data.GrossWpraContestants = financial.GrossWpraContestants;
            data.JalranorDrawOuts = financial.JalranorDrawOuts;
            data.JalranorTRDrawOuts = financial.TotalTRdrawouts;
            data.WpraDrawOuts = financial.WpraDrawOuts;
            data.AdjustedJalranorContestants = financial.AdjustedJalranorContestants;
            data.AdjustedTRContestants = financial.AdjustedTRContestants;
            data.AdjustedTotalJALRANOR = financial.AdjustedTotalJALRANOR;
            data.AdjustedWpraContestants = financial.AdjustedWpraContestants;
            data.CalculatedProcomFees = financial.TotalProComFeesDue;

            // The list holds exactly one row, so the report sees a single financial summary
            // record.
            var finDataList = new List<ContestantFinancialData>();
            finDataList.Add(data);

            return finDataList;
        }
    }
}
