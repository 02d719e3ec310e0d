/*
 * Declares log posting to the web API: Post sends an ApplicationLogItem synchronously, and
 * PostSecSysLog sends a rodeo, a task type and a user name asynchronously.
 */
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Services.Common;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts.WebApi
{
    public interface ILogWebApiClient
    {
        WebApiServiceResponse Post(ApplicationLogItem log);

        Task<WebApiServiceResponse> PostSecSysLog(int rodeoId, SecSysTaskType taskType, string userName);
    }
}
