/*
 * Declares account calls to the web API, each returning a WebApiServiceResponse. GetOffline, Login
 * and Heartbeat are synchronous; only RefreshLogin returns a Task.
 */
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Services.Common;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts.WebApi
{
    public interface IAccountWebApiClient
    {
        WebApiServiceResponse<string> GetOffline();

        WebApiServiceResponse<Account> Login(string username, string password);

        Task<WebApiServiceResponse<Account>> RefreshLogin(string username, string password);

        WebApiServiceResponse Heartbeat();
    }
}
