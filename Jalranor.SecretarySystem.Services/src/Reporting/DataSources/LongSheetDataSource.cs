/*
 * Builds the data rows for reports. It reads the rodeo id and the event selections from the
 * report's parameters and gets a unit of work from the IoC container. It then sends
 * "StockRunReport.rdlc" to GetStockRunData and every other report to the general GetData overload.
 * Static helpers turn stock ids into draw text and stock names, and map each event to its score
 * format string.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Data.Local.Entity.Extensions;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public partial class LongSheetDataSource : IDataSource
    {
        public Type DataType { get { return typeof(LongSheetDataRow); } }

        public Task<IEnumerable> GetData(Report report)
        {
            // Without a service, the overload below gets null.
            return GetData(report, null);
        }

        public async Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            // A missing or null @RodeoId becomes 0.
            var rodeoId = report.GetParameterValue<int?>("@RodeoId") ?? 0;
            var eventSelectionIds = report.GetParameterValue<object[]>("@EventSelections").Cast<EventSelectionIds>().ToArray();
            var context = IoC.Get<ISecretarySystemUnitOfWork>();

            // The report name must match exactly; any other name falls through to the general
            // loader.
            if (report.Name == "StockRunReport.rdlc")
                return await GetStockRunData(context, rodeoId, eventSelectionIds, service);

            return await GetData(context, rodeoId, eventSelectionIds, service);
        }

        /// <summary>
        /// Stock ids are taken in order, and null or unmatched ids are skipped. For example, ids
        /// [5, null, 7] where only 5 matches, with brand "A1" and initials "XY", give "A1 XY".
        /// Initials are left off only for timed events when withInitials is false.
        /// </summary>
        private static string GetStockDraws(List<int?> scoreRecords, List<StockData> stockData, bool isTimed, bool withInitials)
        {
            var drawsb = new List<string>();
            foreach (var record in scoreRecords)
            {
                if (record != null)
                {
                    var data = stockData.FirstOrDefault(s => s.StockId == record);
                    if (data != null)
                    {
                        if (!isTimed)
                            drawsb.Add(data.Brand + " " + data.ContractorInitials);
                        else if (withInitials)
                            drawsb.Add(data.Brand + " " + data.ContractorInitials);
                        else
                            drawsb.Add(data.Brand);
                    }
                }
            }

            return drawsb.Count > 0 ? string.Join(", ", drawsb) : string.Empty;
        }

        private static string GetStockName(EventType eventType, string brand, string contractorInitials, string stockName)
        {
            // Riding events get markup: the initials, the brand in bold, a line break, then the
            // stock name. Other events get only the brand, with null turned into "".
            if (eventType == EventType.Riding)
                return contractorInitials + " <b>" + brand + "</b><br />" + stockName;

            return brand ?? "";
        }

        private static IDictionary<EventIds, string> GetEventScoreFormats(int rodeoId)
        {
            // ToDictionary throws if the rodeo's configuration lists the same EventId twice.
            return IoC.Get<IEventConfigurationService>().GetEventConfigForRodeo(rodeoId, true).Select(s => new { s.EventId, Format = s.GetScorePrecisionStringFormat() }).ToDictionary(d => d.EventId, d => d.Format);
        }
    }
}
