using System;
using System.Collections;
using System.Linq;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    /// <summary>
    /// Performance summary rows sorted by entries, largest first.
    /// </summary>
    public class RodeoConfigurationPerfDataSource : IDataSource
    {
        public Type DataType => typeof(RodeoConfigurationPerfData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId")?.Value;

            var rawData = await ServiceBase.GetPerformanceSummaryData(rodeoId);

            // Deferred ordering over rawData, so rows processed below appear with their changes in
            // the returned sequence.
            var data = rawData.OrderByDescending(x => x.Entries);

            // Only events that have a go-round 1 row get go levels processed; every row of such an
            // event is processed, not just round 1.
            foreach (var row in rawData.Where(
                row =>
                    data.FirstOrDefault(
                        x => x.EventName == row.EventName && x.GoNumber == 1) != null))
            {
                await ServiceBase.ProcompGoLevels(row);
            }

            return data;
        }
    }
}
