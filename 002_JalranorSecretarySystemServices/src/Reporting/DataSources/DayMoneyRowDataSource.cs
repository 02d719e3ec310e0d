namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    #region

    using System;
    using System.Collections;
    using System.Linq;
    using System.Threading.Tasks;

    using Jalranor.Common;
    using Jalranor.Common.Enum;

    using Data.Local.Entity;

    #endregion

    /// <summary>
    /// Gives the day money rows of one competition in one rodeo, ordered by score.
    /// </summary>
    internal class DayMoneyRowDataSource : IDataSource,IFinancialDataSource
    {
        public Type DataType
        {
            get
            {
                return typeof(DayMoneyRowData);
            }
        }

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            var rodeoId =
                report.ReportParameters.Single(p => p.Name == "@RodeoId").ParameterValue.ToNullableSafeInt() ?? 0;

            var eventId =
                (EventIds)Enum.Parse(
                    typeof(EventIds) ,
                    report.ReportParameters.Single(p => p.Name == "@CompetitionId").ParameterValue);

            var whatIf =
                report.ReportParameters.Single(p => p.Name == "@WhatIf").ParameterValue.ToNullableSafeInt() ?? 0;

            using (var uow = UnitOfWorkFactory.GetUnitOfWork())
            {
                // Rows are loaded into memory, so sorting below is in memory and no query is left
                // open once the unit of work is disposed.
                var rows = uow.EventSelectionRepository.Query()
                           .Where(e => e.RodeoId == rodeoId && e.EventId == eventId)
                           .Select(
                               e =>
                               new DayMoneyRowData
                                   {
                                       EnteredEventQuantity = e.EnteredEventQuantity ,
                                       Score = e.Score ,
                                       DayMoneyFee = e.DayMoneyFee ,
                                       DayMoneyWon = e.DayMoneyWon
                                   })
                           .ToList();

                // A WhatIf of 1 sorts scores low to high; any other value, including a missing one
                // read as 0, sorts high to low.
                return whatIf == 1
                           ? rows.OrderBy(o => o.Score)
                           : rows.OrderByDescending(o => o.Score);
            }
        }

        /// <summary>
        /// Nothing needs preparing before GetData for this source.
        /// </summary>
        public async Task Initialize(Report report, int activeRodeoId)
        {
        }
    }
}
