using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for loading report definitions and their data. Reports are looked up by name, and
    /// data is fetched by data source name, so both strings have to match the stored report
    /// definitions. GetReports takes the active rodeo type, which may be null.
    /// </summary>
    public interface IReportService : IServiceBase
    {
        /// <summary>
        /// Gets the report by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>report.</returns>
        Report GetReportByName(string name);

        /// <summary>
        /// Gets the reports.
        /// </summary>
        /// <returns>List of reports.</returns>
        IList<Report> GetReports(int? ActiveRodeoType, bool includeNFRReports = false);

        /// <summary>
        /// Gets the report data.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="dataSourceName">Name of the data source.</param>
        /// <returns>IEnumerable.</returns>
        Task<IEnumerable> GetReportData(Report report, string dataSourceName);

        /// <summary>
        /// Gets the parameter data.
        /// </summary>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="dataSourceName">Name of the data source.</param>
        /// <param name="selectedEvent"></param>
        /// <returns>IEnumerable.</returns>
        IEnumerable GetParameterData(int rodeoId, string dataSourceName, EventSelectionIds selectedEvent = EventSelectionIds.Unknown);

        /// <summary>
        /// For the given report, initializes/loads all of its data in to the report.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="dataSourceName">Name of the data source.</param>
        /// <param name="activeRodeoId">The active rodeo identifier.</param>
        Task InitializeReportData(Report report, string dataSourceName, int activeRodeoId);
    }
}
