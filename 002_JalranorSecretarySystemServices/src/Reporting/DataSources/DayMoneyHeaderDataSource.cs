namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    #region

    using System;
    using System.Collections;
    using System.Linq;
    using System.Threading.Tasks;

    using Data.Local.Entity;

    using Jalranor.Common;
    using Jalranor.Common.Enum;

    #endregion

    /// <summary>
    /// Builds the single header row of the day money report from the rodeo's event selections and
    /// the report parameters.
    /// </summary>
    internal class DayMoneyHeaderDataSource : IDataSource
    {
        public Type DataType
        {
            get
            {
                return typeof(DayMoneyHeaderData);
            }
        }

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return this.GetData(report);
        }

        /// <summary>
        /// Every listed parameter must appear exactly once, or Single throws; missing numbers fall
        /// back to 0.
        /// </summary>
        public async Task<IEnumerable> GetData(Report report)
        {
            var rodeoId =
                report.ReportParameters.Single(p => p.Name == "@RodeoId")
                    .ParameterValue
                    .ToNullableSafeInt() ?? 0;

            using (var uow = UnitOfWorkFactory.GetUnitOfWork())
            {
                // The selections cover every event in the rodeo, not only the competition named in
                // the parameters.
                var selections = uow.EventSelectionRepository.Query()
                                 .Where(e => e.RodeoId == rodeoId)
                                 .Select(e => new { e.Refunded , e.DayMoneyFee , e.DayMoneyWon , e.EventId })
                                 .ToList();

                // CompetitionId must name or number an EventIds member, or Enum.Parse throws; it
                // is stored as the member name.
                return new[]
                           {
                               new DayMoneyHeaderData
                                   {
                                       // EventId is taken from "@EventSelectionId", not from
                                       // "@CompetitionId".
                                       RodeoId = rodeoId,
                                       EventId =
                                           report.ReportParameters.Single(p => p.Name == "@EventSelectionId")
                                               .ParameterValue
                                               .ToNullableSafeInt() ?? 0,
                                       CompetitionId =
                                           Enum.Parse(
                                               typeof(EventIds) ,
                                               report.ReportParameters.Single(p => p.Name == "@CompetitionId")
                                                   .ParameterValue)
                                               .ToString() ,
                                       GoRound =
                                           report.ReportParameters.Single(p => p.Name == "@GoNumber")
                                               .ParameterValue
                                               .ToNullableSafeInt() ?? 0,
                                       WhatIf =
                                           report.ReportParameters.Single(p => p.Name == "@WhatIf")
                                               .ParameterValue
                                               .ToNullableSafeInt() ?? 0 ,
                                       SlackEntries = 128 - (
                                           from x in selections
                                           where !x.Refunded
                                           select x.DayMoneyFee).Sum() / 40 ,
                                       ContestantsWinning = (from x in selections
                                                             where x.DayMoneyWon > 0
                                                             select x.DayMoneyFee).Sum() / 40 ,
                                       PlaceHolder1 = (from x in selections
                                                      where x.Refunded
                                                      select x.DayMoneyFee).Sum() / 40 ,
                                       PlaceHolder2 = (from x in selections
                                                               where x.Refunded
                                                               select x).Count()
                                   }
                           };
            }
        }
    }
}
