/*
 * Downloads rodeo data, restore data and turnout trade counts from the score service, and posts
 * the secretary of record and new stock contractor ids back to it. Each GET URL is the base with a
 * trailing slash plus an app-settings template. The template's placeholders get the rodeo id, an
 * action name, a formatted date, a page and the current user name stripped of URL-reserved
 * characters. Standings downloads are paged and accumulated, while everything else is a single
 * request. Every failed request surfaces as an exception: the response's own exception when
 * present, otherwise one built from its user message or status code.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Util;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Services.Common;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.WebApi
{
    public class DownloadApiClient : WebApiServiceBase, IDownloadApiClient
    {
        protected override string ServiceUrl => Settings.ScoreServiceUrl;

        /// <summary>
        /// Gets the download data for a rodeo
        /// </summary>
        /// <typeparam name="T">Type of Model to get</typeparam>
        /// <param name="rodeoId">Current rodeo id</param>
        /// <param name="action">Type of download</param>
        /// <param name="lastDownload">Date of last download. Date min will bring back all records</param>
        /// <returns></returns>
        public List<T> GetDownloadData<T>(int rodeoId, DownloadAction action, DateTime lastDownload, bool isFullDownload)
        {
            // A slash is added only when missing, so the template is appended directly after one
            // slash.
            var api = ServiceUrl;
            if (!api.EndsWith("/"))
            {
                api += "/";
            }

            var pagesRequestCount = 0;

            // Reserved characters are removed, not escaped, so the name can sit in a path segment
            // as is.
            var currentUserUserName = StripReservedChars(ApplicationState.UserName);
            // The first request always asks for page 0. The date is formatted as yyyy-MM-dd-HHmmss
            // by ToUrlSafeString.
            var url = api + ConfigurationManager.AppSettings["RodeoDownloadUrl"]
                .Replace("{zensavanId}", rodeoId.ToString())
                .Replace("{dltype}", action.ToString())
                .Replace("{baseDownload}", lastDownload.ToUrlSafeString("yyyy-MM-dd-HHmmss"))
                .Replace("{page}", pagesRequestCount.ToString())
                .Replace("{username}", currentUserUserName);

            // Partial downloads add "/partial" to the URL. Standings pages after page 0 add it
            // again when rebuilt.
            if (!isFullDownload)
            {
                url = url + "/partial";
            }

            // Pages start at 0 and are requested until a page comes back empty or fails. A failed
            // page throws, as a failed request of any other action does.
            if (action == DownloadAction.Standing) //get paged data
            {
                var result = new List<T>();
                var response = WebApiHelper.Get<List<T>>(url, true);
                // For example, if pages 0 and 1 return 50 and 20 rows and page 2 returns none, the
                // loop makes three requests and returns 70 rows in page order.
                while (response.Success && response.Result.Count > 0)
                {
                    result.AddRange(response.Result);
                    pagesRequestCount += 1;
                    // The whole URL is rebuilt from the template for each page, with only the page
                    // number changed.
                    url = api + ConfigurationManager.AppSettings["RodeoDownloadUrl"]
                        .Replace("{zensavanId}", rodeoId.ToString())
                        .Replace("{dltype}", action.ToString())
                        .Replace("{baseDownload}", lastDownload.ToUrlSafeString("yyyy-MM-dd-HHmmss"))
                        .Replace("{page}", pagesRequestCount.ToString())
                        .Replace("{username}", currentUserUserName);
                    if (!isFullDownload)
                    {
                        url = url + "/partial";
                    }
                    response = WebApiHelper.Get<List<T>>(url, true);
                }

                // A failure on a later page discards the rows already gathered from earlier pages,
                // because the exception replaces the return.
                if (!response.Success)
                {
                    // The fallback message uses the trimmed user message, or the status code when
                    // that message is null or blank.
                    throw response.Exception ?? new Exception($"Error in {action} Download: {(string.IsNullOrWhiteSpace(response.UserMessage) ? response.StatusCode.ToString() : response.UserMessage.Trim())}");
                }

                return result;
            }
            else
            {
                // Other actions are fetched in one request with the page placeholder left at 0.
                // The list is returned as the service sent it.
                var response = WebApiHelper.Get<List<T>>(url, true);
                if (response.Success)
                {
                    return response.Result;
                }
                else
                {
                    throw response.Exception ?? new Exception($"Error in {action} Download: {(string.IsNullOrWhiteSpace(response.UserMessage) ? response.StatusCode.ToString() : response.UserMessage.Trim())}");
                }
            }
        }

        /// <summary>
        /// Follows the same single-request pattern as a non-paged download, but is built from
        /// RodeoRestoreUrl, which takes no date and no page.
        /// </summary>
        public List<T> GetRestoreData<T>(int rodeoId, RestoreAction action)
        {
            var api = ServiceUrl;
            if (!api.EndsWith("/"))
            {
                api += "/";
            }

            var currentUserUserName = StripReservedChars(ApplicationState.UserName);
            var url = api + ConfigurationManager.AppSettings["RodeoRestoreUrl"]
                .Replace("{zensavanId}", rodeoId.ToString())
                .Replace("{dltype}", action.ToString())
                .Replace("{username}", currentUserUserName);
            var response = WebApiHelper.Get<List<T>>(url, true);

            if (response.Success)
            {
                return response.Result;
            }
            else
            {
                throw response.Exception ?? new Exception($"Error in {action} Restore: {(string.IsNullOrWhiteSpace(response.UserMessage) ? response.StatusCode.ToString() : response.UserMessage.Trim())}");
            }
        }

        /// <summary>
        /// Posts the secretary of record.
        /// Sends the current member number or 0 if no secretary selected.
        /// </summary>
        /// <param name="rodeoId">Rodeo id.</param>
        /// <param name="memberNumber">Member number to upload for sec of record.</param>
        public void PostSecretaryOfRecord(int rodeoId, int memberNumber)
        {
            // The member number is placed both in the URL path and, serialised to JSON, in the
            // body. An int serialises to its bare digits, so 1234 becomes the body 1234.
            var url = $"{ServiceUrl}/api/rodeo/setSoR/{rodeoId}/{memberNumber}";
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(memberNumber, Newtonsoft.Json.Formatting.None,
                new Newtonsoft.Json.JsonSerializerSettings
                {
                    ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore,
                    ContractResolver = new ChildObjectContractResolver()
                });
            var serviceResult = WebApiHelper.Post(url, json);
            // On failure the response's exception is thrown if there is one. Otherwise the thrown
            // exception carries the user message, or the fixed text when that message is blank.
            if (!serviceResult.Success)
                throw serviceResult.Exception ?? new Exception(string.IsNullOrWhiteSpace(serviceResult.UserMessage) ? "Set SoR failed" : serviceResult.UserMessage);
        }

        /// <summary>
        /// Checks for new turnout trade counts for a rodeo
        /// </summary>
        /// <param name="rodeoId">Current rodeo id</param>
        /// <param name="lastCheckedDateUTC">Date of last check in UTC. Must be UTC date format.</param>
        /// <returns></returns>
        public TradeCountsModel CheckNewTurnoutTradeCounts(int rodeoId, DateTime lastCheckedDateUTC)
        {
            var response = new TradeCountsModel();

            var api = ServiceUrl;
            if (!api.EndsWith("/"))
            {
                api += "/";
            }

            var currentUserUserName = StripReservedChars(ApplicationState.UserName);
            // The check time is formatted like the download date, yyyy-MM-dd-HHmmss, and filled
            // into the RodeoTurnoutCheckUrl template.
            var url = api + ConfigurationManager.AppSettings["RodeoTurnoutCheckUrl"]
                .Replace("{zensavanId}", rodeoId.ToString())
                .Replace("{lastCheckedUtc}", lastCheckedDateUTC.ToUrlSafeString("yyyy-MM-dd-HHmmss"))
                .Replace("{username}", currentUserUserName);
            var apiResponse = WebApiHelper.Get<TradeCountsModel>(url, true);

            if (apiResponse.Success)
            {
                return apiResponse.Result;
            }
            else
            {
                throw apiResponse.Exception ?? new Exception($"Error in Check for new Turnouts: {(string.IsNullOrWhiteSpace(apiResponse.UserMessage) ? apiResponse.StatusCode.ToString() : apiResponse.UserMessage.Trim())}");
            }
        }

        /// <summary>
        /// stripping out all reserved characters from the username for use in api endpoints
        /// </summary>        
        private string StripReservedChars(string currentUserUserName)
        {
            // Each character in the reserved set, space included, is dropped; for example
            // "j.doe@mail" becomes "jdoemail". A null or empty name gives an empty string. Names
            // that differ only in reserved characters map to the same segment.
            var reserved = "!*'();:@&=+$,./?%#[] ";
            if (string.IsNullOrEmpty(currentUserUserName)) return string.Empty;
            var buf = new StringBuilder();
            foreach (var c in currentUserUserName)
            {
                if (reserved.IndexOf(c) == -1) buf.Append(c);
            }
            return buf.ToString();
        }

        public async Task<Dictionary<int, int>> PostStockContractorIds(int rodeoId, List<int> ids, string userName)
        {
            var url = $"{ServiceUrl}/api/rodeo/{rodeoId}/newContractors/{userName}";
            // ConfigureAwait(false) lets the rest of the method resume off the caller's context,
            // and nothing after the await needs that context.
            var response = await WebApiHelper.PostAsyncSafe<Dictionary<int, int>>(url, ids, true).ConfigureAwait(false);
            // Here the status code replaces the user message only when the message is null, not
            // when it is blank.
            if (!response.Success)
                throw response.Exception ?? new Exception("Partial stock post failed: " + (response.UserMessage ?? response.StatusCode.ToString()));
            // A successful response with no body yields an empty map rather than null.
            return response.Result ?? new Dictionary<int, int>();
        }
    }
}
