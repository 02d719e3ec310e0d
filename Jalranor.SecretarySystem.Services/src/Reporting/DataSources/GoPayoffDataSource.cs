/*
 * Report data source for GoPayoffData; the service-taking overload ignores the service and
 * forwards the report to this partial class's single-argument GetData.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public partial class GoPayoffDataSource : IDataSource
    {
        public Type DataType => typeof(GoPayoffData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }
    }
}
