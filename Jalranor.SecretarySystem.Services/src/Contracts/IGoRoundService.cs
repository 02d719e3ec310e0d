/*
 * Extends IServiceBase with one async call that builds go-round data for a rodeo. The data can be
 * narrowed by optional selection, competition and competition event ids, and is shaped by a go
 * number and several display flags.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Reporting;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface IGoRoundService : IServiceBase
    {
        Task<List<GoRoundData>> GetGoRoundData(int rodeoId, EventSelectionIds? eventSelectionId, int? competitionId,
            int? competitionEventId, int goNumber, bool whatIf, bool showAllContestants, bool showWorldEarnings,
            bool allContestantsInGo = true, bool showAllBracketPayouts = true);
    }
}
