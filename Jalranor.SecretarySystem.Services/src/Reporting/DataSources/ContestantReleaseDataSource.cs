/*
 * Supplies ContestantReleaseData rows to the reporting layer. The overload that takes a
 * ServiceBase ignores the service and forwards to GetData(report), which builds the rows from the
 * report's parameters.
 */
namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using Contracts;
    using Data.Local.Contracts;
    using Data.Local.Entity;

    public partial class ContestantReleaseDataSource: IDataSource
    {
        public Type DataType => typeof(ContestantReleaseData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }
    }
}
