/*
 * Declares a single synchronous check that returns a bool.
 */
namespace Jalranor.SecretarySystem.Services.Contracts.WebApi
{
    public interface IHeartbeatWebApiClient
    {
        bool IsOnline();
    }
}
