/*
 * Calls the score service's account endpoints: login, refresh login, heartbeat and an offline
 * query. Each URL is the score service base plus a path read from app settings. Login sends a
 * request key that SecurityUtil builds from the credentials. IsOnline reduces the heartbeat
 * response to its Success flag.
 */
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Services.Common;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using System.Configuration;

namespace Jalranor.SecretarySystem.Services.WebApi
{
    public class AccountWebApiClient : WebApiServiceBase, IAccountWebApiClient, IHeartbeatWebApiClient
    {
        protected override string ServiceUrl => Settings.ScoreServiceUrl;
        protected string LoginUrl => ConfigurationManager.AppSettings["LoginUrl"];
        protected string RefreshLoginUrl => ConfigurationManager.AppSettings["RefreshLoginUrl"];
        protected string OfflineUrl => ConfigurationManager.AppSettings["OfflineUrl"];
        private string HeartbeatUrl => ConfigurationManager.AppSettings["HeartbeatUrl"];

        public WebApiServiceResponse<string> GetOffline()
        {
            // The base and OfflineUrl are joined with no separator, so any slash between them has
            // to come from the configured values themselves.
            var url = ServiceUrl + OfflineUrl;
            return WebApiHelper.Get<string>(url, false);
        }

        public WebApiServiceResponse<Account> Login(string username, string password)
        {
            var requestKey = SecurityUtil.EncryptUsername(username, password);

            // Trailing slashes are trimmed from the base before exactly one is added, so "host/"
            // and "host" both give "host/path". A null base leaves just "/path".
            var url = $"{ServiceUrl?.TrimEnd('/')}/{LoginUrl}";

            var model = new TokenRequestModel() { RequestKey = requestKey };

            return WebApiHelper.Post<Account>(url, model, false);
        }

        public async System.Threading.Tasks.Task<WebApiServiceResponse<Account>> RefreshLogin(string username, string password)
        {
            var requestKey = $"{username}\n{password}";

            var url = $"{ServiceUrl?.TrimEnd('/')}/{RefreshLoginUrl}";

            var model = new TokenRequestModel { RequestKey = requestKey };

            return await WebApiHelper.PostAsyncSafe<Account>(url, model, false);
        }

        public WebApiServiceResponse Heartbeat()
        {
            var url = $"{ServiceUrl?.TrimEnd('/')}/{HeartbeatUrl}";

            return WebApiHelper.Get(url, false);
        }

        /// <summary>
        /// The central office service is online when its heartbeat answers with success.
        /// </summary>
        public bool IsOnline()
        {
            return Heartbeat().Success;
        }
    }
}
