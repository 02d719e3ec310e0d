/*
 * Posts log data to the score service. One method sends an application log item to the LogApi
 * path. The other sends a task log, filling an app-settings URL template with the rodeo id, the
 * task type's enum name and the user name, and posting an empty string as the body. Both return
 * the response to the caller instead of throwing.
 */
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Services.Common;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Configuration;

namespace Jalranor.SecretarySystem.Services.WebApi
{
    public class LogWebApiClient : WebApiServiceBase, ILogWebApiClient
    {
        protected override string ServiceUrl => Settings.ScoreServiceUrl;
        private string LogApi => Settings.LogApi;

        public WebApiServiceResponse Post(ApplicationLogItem log)
        {
            var url = $"{ServiceUrl}/{LogApi}";

            return WebApiHelper.Post(url, log);
        }

        public async Task<WebApiServiceResponse> PostSecSysLog(int rodeoId, SecSysTaskType taskType, string userName)
        {
            // The template is appended straight after the base, so it has to begin with its own
            // slash.
            string url = $"{ServiceUrl}{ConfigurationManager.AppSettings["SecSysLogUrl"]}"
                .Replace("{rodeoId}", rodeoId.ToString())
                .Replace("{taskTypeId}", taskType.ToString())
                .Replace("{userName}", userName);
            
            return await WebApiHelper.PostAsyncSafe(url, String.Empty, true);
        }
    }
}
