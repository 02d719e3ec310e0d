/*
 * Declares world standings queries for a rodeo: per-event standings and all-around standings, each
 * in a stored and a live form, plus season placements. Stored queries take a whatIf flag and live
 * ones do not.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Reporting;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface IWorldStandingsService
    {
        Task<List<WorldStandingModel>> GetWorldStandingsForEvent(int rodeoId, List<EventIds> eventIds, bool isTopGun = false, bool isWhatIf = false);

        Task<List<WorldStandingModel>> GetLiveWorldStandingsForEvent(int rodeoId, List<EventIds> eventIds, bool isTopGun);

        /// <summary>
        /// The only synchronous member here; it returns PlacementModel items and takes the events
        /// before the rodeo id.
        /// </summary>
        List<PlacementModel> GetSeasonStandings(List<EventIds> eventId, int rodeoId);

        Task<List<WorldAllAroundData>> GetWorldAllAroundStandings(int rodeoId, bool whatIf);

        Task<List<WorldAllAroundData>> GetLiveWorldAllAroundStandings(int rodeoId);

        Task<List<WorldAllAroundData>> GetWorldAllAroundStandingsReport(int rodeoId, bool whatIf);
    }
}
