/*
 * Report data source for GoHeaderData; the service-taking overload ignores the service and
 * forwards the report to this partial class's single-argument GetData.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public partial class GoHeaderDataSource : IDataSource
    {
        public Type DataType => typeof(GoHeaderData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }
    }
}
