using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Services.Reporting;

namespace Jalranor.SecretarySystem.Services.Contracts.Judging
{
    /// <summary>
    /// Contract for the rows of the position report: each entry's current and original go and
    /// competition positions.
    /// </summary>
    public interface IJudgingSheetReportService
    {
        /// <summary>
        /// Gets the position rows of the rodeo's event selection, narrowed to the go and the
        /// competition when they are given (null or 0 means all).
        /// </summary>
        Task<List<PositionData>> GetOasData(int? rodeoId, int? eventSelectionId, int? goNumber, int? competitionId);
    }
}
