using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    /// <summary>
    /// Financial report sources must be initialized before their data is fetched.
    /// </summary>
    public interface IFinancialDataSource
    {
        /// <summary>
        /// Initializes the specified report.
        /// Saves the ZensavanRodeoId and the ActiveRodeoId
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="activeRodeoId">The active rodeo id.</param>
        Task Initialize(Report report, int activeRodeoId);
    }
}
