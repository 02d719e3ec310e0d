/*
 * Report data source that returns the rodeo data fetched by the data service for the id in the
 * report's @RodeoId parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Reporting.DataSources;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class RodeoDataSource : IDataSource
    {
        public Type DataType => typeof(RodeoData);

        /// <summary>
        /// The service argument is ignored; both overloads read only the report.
        /// </summary>
        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            return await DataService.GetRodeoData((int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value);
        }
    }
}
