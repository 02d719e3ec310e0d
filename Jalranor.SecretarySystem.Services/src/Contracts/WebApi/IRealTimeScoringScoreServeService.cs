/*
 * Declares calls that post or remove scores and post rodeo and world standings. The score calls
 * return ScoreResultModel lists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.Common.Models;

namespace Jalranor.SecretarySystem.Services.Contracts.WebApi
{
    public interface IRealTimeScoringScoreServeService
    {
        Task<List<ScoreResultModel>> PostScores(List<RodeoScoreModel> model);

        /// <summary>
        /// Records to remove are given as a Dictionary keyed by int with a bool value.
        /// </summary>
        Task<List<ScoreResultModel>> RemoveScores(Dictionary<int, bool> recordsToRemove);

        Task PostStandings(List<RodeoStandingRecord> rodeoStandings);

        Task PostWorldStandings(List<WorldStandingRecord> worldStandings, int rodeoSeason);
    }
}
