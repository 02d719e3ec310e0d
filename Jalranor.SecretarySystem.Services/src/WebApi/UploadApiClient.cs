/*
 * Uploads one payload per call to the score service's upload endpoint, choosing the archive route
 * by upload type. The path carries the rodeo id, the action, the final-item flag and the current
 * user's name stripped of reserved characters. The payload is serialised to JSON before posting,
 * and a failed response becomes an exception.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Services.Common;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using System;
using System.Linq;
using System.Text;

namespace Jalranor.SecretarySystem.Services.WebApi
{
    public class UploadApiClient : WebApiServiceBase, IUploadApiClient
    {
        protected override string ServiceUrl => Jalranor.Common.Util.Settings.ScoreServiceUrl;

        /// <summary>
        /// general Upload purpose uploads
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="rodeoId"></param>
        /// <param name="action"></param>
        /// <param name="payload"></param>
        public void PostUploadData<T>(int rodeoId, UploadType uploadType, UploadAction action, T payload, bool finalItem)
        {
            // Only the default (zero) UploadType takes the plain route, and any other value
            // inserts "archive/". For rodeo 55, a non-default type, final item true and user jdoe,
            // the path is /api/upload/archive/55/{action}/True/jdoe, because a bool formats as
            // True.
            var urlPrefix = uploadType == default(UploadType) ? "" : "archive/";
            // The name comes from ApplicationState.CurrentUser, whereas the download client reads
            // ApplicationState.UserName.
            var currentUserUserName = StripReservedChars(ApplicationState.CurrentUser.UserName);
            var url = $"{ServiceUrl}/api/upload/{urlPrefix}{rodeoId}/{action}/{finalItem}/{currentUserUserName}";
            
            // Reference loops are skipped instead of failing serialisation, and
            // ChildObjectContractResolver supplies the contracts used to write each object.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(payload, Newtonsoft.Json.Formatting.None,
                new Newtonsoft.Json.JsonSerializerSettings
                {
                    ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore,
                    ContractResolver = new ChildObjectContractResolver()
                });

            var response = WebApiHelper.Post<ArchiveResultModel>(url, json, true);

            if (!response.Success)
            {
                // The throw expression after ?? raises the fallback only when the response carries
                // no exception, and names the action by its description.
                throw response.Exception ??
                throw new Exception("Upload failed in " + action.GetDescription());
            }
        }

        /// <summary>
        /// stripping out all reserved characters from the username for use in api endpoints
        /// </summary>        
        private string StripReservedChars(string currentUserUserName)
        {
            var reserved = "!*'();:@&=+$,./?%#[] ";
            if (string.IsNullOrEmpty(currentUserUserName)) return string.Empty;
            var buf = new StringBuilder();
            foreach (var c in currentUserUserName)
            {
                if (reserved.IndexOf(c) == -1) buf.Append(c);
            }
            return buf.ToString();
        }
    }
}
