/*
 * Passes the id from the report's @RodeoId parameter to the data service and returns its
 * unofficial walk-up rows unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Reporting.DataSources;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class WalkupUnofficialDataSource : IDataSource
    {
        public Type DataType => typeof(WalkupUnofficialData);

        public async Task<IEnumerable> GetData(Report report)
        {
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;

            return await Services.DataService.GetUnofficialWalkupData(rodeoId);
        }

        /// <summary>
        /// The service argument is unused; this overload just forwards to the one taking only the
        /// report.
        /// </summary>
        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }
    }
}
