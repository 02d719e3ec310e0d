/*
 * Lists the locally stored rodeos and reports two kinds of status to the remote score service: an
 * upload-complete message and a log message. GetUploadList sorts the rodeos by name and marks each
 * one the current member is secretary of. Both upload methods build a new HttpClient on the
 * configured score-service base address and send the user's access token as a "Token" header. They
 * fill a URL template from app settings with the rodeo id and a cleaned user name, then PUT the
 * message as JSON. Failures come back in a ServiceResponse instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    public class RodeoUploadService : ServiceBase, IRodeoUploadService
    {
        public ICollection<Rodeo> GetUploadList()
        {
            var list = UnitOfWork.Rodeos.OrderBy(r => r.Name).ToList();

            // The flag is set on each loaded object after the query has run, by comparing the
            // rodeo's secretary member number with the signed-in member number.
            foreach (var rodeo in list)
                rodeo.UserIsSecretaryOfRecord = (rodeo.SecretaryMemberNumber == ApplicationState.MemberNumber);

            return list;
        }

        public async Task<ServiceResponse> SetUploadComplete(int rodeoId, string message, CancellationToken token)
        {
            LoggerService.Instance.Info(LogTaskType.Upload,
                $"Setting Upload Complete message for rodeo: {rodeoId} Message: {message}");

            // The result starts as a success with an empty message, and every path below
            // overwrites it.
            var result = new ServiceResponse { Success = true, Message = string.Empty };

            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Settings.ScoreServiceUrl);

                    // With no current user the header is an empty string, and the request is still
                    // sent.
                    client.DefaultRequestHeaders.Add("Token",
                        ApplicationState.CurrentUser == null ? "" : ApplicationState.CurrentUser.AccessToken);

                    // The user name goes into the URL, so reserved URL characters are removed
                    // first; for example "j.smith@x" becomes "jsmithx".
                    var userName = StripReservedChars(ApplicationState.UserName);
                    // The configured template must contain the {rodeoId} and {userName}
                    // placeholders. If the key is absent, Replace is called on null, and the
                    // general catch below turns that into a failed response.
                    var uri = System.Configuration.ConfigurationManager.AppSettings["RodeoUploadCompleteUrl"]
                        .Replace("{rodeoId}", rodeoId.ToString())
                        .Replace("{userName}", userName);

                    // The message is serialized as a JSON string body. The token lets a
                    // cancellation abort the request with an OperationCanceledException, which the
                    // first catch handles.
                    var task = client.PutAsJsonAsync(uri, message, token);
                    var response = await task;

                    if (response.IsSuccessStatusCode)
                    {
                        result.Success = true;
                        result.Message = response.ReasonPhrase;

                        // This check is made after the server has accepted the call, so a late
                        // cancellation makes the method return Cancelled even though the PUT
                        // succeeded.
                        if (token.IsCancellationRequested) throw new OperationCanceledException();

                        LoggerService.Instance.Info($"Successfully set UploadComplete message: {message} for rodeo: {rodeoId}");
                    }
                    else
                    {
                        result.Success = false;
                        // On a non-success status the response body text becomes the message shown
                        // to the caller.
                        result.Message = await response.Content.ReadAsStringAsync();
                        LoggerService.Instance.Error($"Error with {message}: {result.Message}");
                    }
                }
                catch (OperationCanceledException)
                {
                    result.Success = false;
                    result.Cancelled = true;
                    result.Message = "User cancelled rodeo update.";
                    LoggerService.Instance.Info("Setting rodeo upload complete Cancelled by user");
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.Message = ex.Message;

                    // Up to two levels of inner exception messages are appended, each trimmed and
                    // on its own line.
                    if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                        result.Message += Environment.NewLine + StringUtil.SafeTrim(ex.InnerException.Message);

                    if (ex.InnerException != null && ex.InnerException.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.InnerException.Message))
                        result.Message += Environment.NewLine + StringUtil.SafeTrim(ex.InnerException.InnerException.Message);

                    LoggerService.Instance.Error(ex, "Setting rodeo upload complete Error");
                }
            }
            return result;
        }
        
        /// <summary>
        /// This works like SetUploadComplete, but it takes no cancellation token and does not log
        /// on success. forceDb is written into the URL as "True" or "False".
        /// </summary>
        public async Task<ServiceResponse> UploadLogMessage(int rodeoId, string message, bool forceDb = false)
        {
            var result = new ServiceResponse { Success = true, Message = string.Empty };

            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Settings.ScoreServiceUrl);

                    client.DefaultRequestHeaders.Add("Token",
                        ApplicationState.CurrentUser == null ? "" : ApplicationState.CurrentUser.AccessToken);

                    var userName = StripReservedChars(ApplicationState.UserName);
                    var uri = System.Configuration.ConfigurationManager.AppSettings["RodeoLogMessageUrl"]
                        .Replace("{rodeoId}", rodeoId.ToString())
                        .Replace("{userName}", userName)
                        .Replace("{forceDb}", forceDb.ToString());

                    var task = client.PutAsJsonAsync(uri, message);
                    var response = await task;

                    if (response.IsSuccessStatusCode)
                    {
                        result.Success = true;
                        result.Message = response.ReasonPhrase;
                    }
                    else
                    {
                        result.Success = false;
                        result.Message = await response.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception ex)
                {
                    result.Success = false;
                    result.Message = ex.Message;

                    if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                        result.Message += Environment.NewLine + StringUtil.SafeTrim(ex.InnerException.Message);

                    if (ex.InnerException != null && ex.InnerException.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.InnerException.Message))
                        result.Message += Environment.NewLine + StringUtil.SafeTrim(ex.InnerException.InnerException.Message);
                    
                    LoggerService.Instance.Error(ex, "Setting rodeo log message Error");
                }
            }
            return result;
        }

        private string StripReservedChars(string currentUserUserName)
        {
            // The space character is also in this set, so names with spaces are joined together.
            var reservedCharacters = "!*'();:@&=+$,./?%#[] ";

            // A null or empty name gives an empty string, so the {userName} placeholder is
            // replaced with nothing.
            if (string.IsNullOrEmpty(currentUserUserName)) return string.Empty;

            var stringBuilder = new System.Text.StringBuilder();

            foreach (var character in currentUserUserName)
            {
                // Characters are kept in their original order, and only those not found in the
                // reserved set are kept.
                if (reservedCharacters.IndexOf(character) == -1)
                    stringBuilder.Append(character);
            }

            return stringBuilder.ToString();
        }

        public RodeoUploadService()
        {
        }
    }
}
