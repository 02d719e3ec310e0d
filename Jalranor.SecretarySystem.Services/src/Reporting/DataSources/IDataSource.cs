/*
 * Declares a report data source that exposes its DataType and loads data for a Report as a
 * non-generic IEnumerable.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;
using System;
using System.Collections;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public interface IDataSource
    {
        Type DataType { get; }

        /// <summary>
        /// Get the data..
        /// </summary>
        /// <param name="report">The report.</param>
        /// <returns></returns>
        Task<IEnumerable> GetData(Report report);

        /// <summary>
        /// This overload also takes a ServiceBase instance alongside the report.
        /// </summary>
        Task<IEnumerable> GetData(Report report, ServiceBase service);
    }
}
