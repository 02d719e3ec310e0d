/*
 * Declares media report builders over a list of selected competition events: three return raw
 * bytes, and GetProgramReports returns a list of MediaReportFile entries.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface IMediaReportService
    {
        Task<byte[]> GetGoRoundData(int rodeoId, List<CompetitionEvent> allSelectedCompetitionEvents);
        /// <summary>
        /// The only builder here that takes no rodeoId.
        /// </summary>
        Task<byte[]> GetNewsRelease(List<CompetitionEvent> allSelectedCompetitionEvents);
        Task<List<MediaReportFile>> GetProgramReports(int rodeoId, List<CompetitionEvent> allSelectedCompetitionEvents);
        Task<byte[]> GetMediaDaySheet(int rodeoId, List<CompetitionEvent> allSelectedCompetitionEvents);
    }
}
