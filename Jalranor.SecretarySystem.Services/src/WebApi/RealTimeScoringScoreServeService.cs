/*
 * Uploads real-time scoring data to the score service: posting scores, removing score records, and
 * posting rodeo and world standings. Each call awaits PostAsyncSafe without resuming on the
 * caller's context, and none of them throws on a failed response; failures are only logged. The
 * score calls log the URL, the JSON payload and the full response, then still return the
 * response's Result. The standings calls log a fixed message and return nothing.
 */
using Jalranor.SecretarySystem.Services.Common;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.Common.Models;
using Jalranor.Common.Logging;
using Jalranor.Common.Util;

namespace Jalranor.SecretarySystem.Services.WebApi
{
    public class RealTimeScoringScoreServeService : WebApiServiceBase, IRealTimeScoringScoreServeService
    {
        protected override string ServiceUrl => Jalranor.Common.Util.Settings.ScoreServiceUrl;

        public async Task<List<ScoreResultModel>> PostScores(List<RodeoScoreModel> scores)
        {
            var url = ServiceUrl + "/api/score";
            var response = await WebApiHelper.PostAsyncSafe<List<ScoreResultModel>>(url, scores, true).ConfigureAwait(continueOnCapturedContext: false);
            if (!response.Success)
            {
                // Logging does not stop the method, so callers receive whatever Result the failed
                // response holds.
                HandleErrorSafe(scores, url, response);
            }

            return response.Result;
        }

        public async Task<List<ScoreResultModel>> RemoveScores(Dictionary<int, bool> recordsToRemove)
        {
            var url = ServiceUrl + "/api/score/remove";
            // Failures are handled as in PostScores, so a failed removal is logged with the
            // dictionary as the payload.
            var response = await WebApiHelper.PostAsyncSafe<List<ScoreResultModel>>(url, recordsToRemove, true).ConfigureAwait(continueOnCapturedContext: false);
            if (!response.Success)
            {
                HandleErrorSafe(recordsToRemove, url, response);
            }

            return response.Result;
        }

        public async Task PostStandings(List<RodeoStandingRecord> rodeoStandings)
        {
            var url = ServiceUrl + "/api/standings/rodeo";
            var response = await WebApiHelper.PostAsyncSafe(url, rodeoStandings, true).ConfigureAwait(continueOnCapturedContext: false);
            if (!response.Success)
            {
                // Only a fixed message is logged here; neither the payload nor the response detail
                // is recorded for standings.
                const string errMsgFmt = "Error uploading standings";
                LoggerService.Instance.Error(errMsgFmt, null);
            }
        }

        public async Task PostWorldStandings(List<WorldStandingRecord> worldStandings, int rodeoSeason)
        {
            // The season number becomes the last path segment, so season 7 posts to
            // /api/standings/world/7.
            var url = ServiceUrl + "/api/standings/world/" + rodeoSeason;
            var response = await WebApiHelper.PostAsyncSafe(url, worldStandings, true).ConfigureAwait(continueOnCapturedContext: false);
            if (!response.Success)
            {
                var errMsgFmt = "Error uploading world standings";
                LoggerService.Instance.Error(errMsgFmt, null);
            }
        }

        private static void HandleError(object payload, string url, WebApiServiceResponse<Task<List<ScoreResultModel>>> response)
        {
            var errMsg = $"Error uploading real time scores. " +
                         $"URL: {url}\r\n" +
                         $"Payload: {Newtonsoft.Json.JsonConvert.SerializeObject(payload)}\r\n" +
                         $"Response: {Newtonsoft.Json.JsonConvert.SerializeObject(response)}";
            LoggerService.Instance.Error(errMsg, null);
        }

        /// <summary>
        /// The whole payload and response are serialised into one log entry, so a long score list
        /// produces a long message.
        /// </summary>
        private static void HandleErrorSafe(object payload, string url, WebApiServiceResponse<List<ScoreResultModel>> response)
        {
            var errMsg = $"Error uploading real time scores. " +
                           $"URL: {url}\r\n" +
                           $"Payload: {Newtonsoft.Json.JsonConvert.SerializeObject(payload)}\r\n" +
                           $"Response: {Newtonsoft.Json.JsonConvert.SerializeObject(response)}";
            LoggerService.Instance.Error(errMsg, null);
        }
    }
}
