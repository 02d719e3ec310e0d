using Jalranor.Common.Models;
using System.Security;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for sign-in. The password reaches Login as a SecureString, while ChangePassword
    /// takes plain strings.
    /// </summary>
    public interface ISecurityService
    {
        /// <summary>
        /// Authenticates the user based on the passed in username and password.
        /// </summary>
        /// <param name="username">Member id of the user.</param>
        /// <param name="password">The password.</param>
        /// <returns>True or false depending on authentication status.</returns>
        ServiceResponse<Account> Login(string username, SecureString password);

        /// <summary>
        /// Attempts to refresh the current access token to prevent errors and login prompts.
        /// </summary>
        /// <returns>True if successful, false if security service was null or a login prompt was needed.</returns>
        Task<bool> RefreshLogin();

        /// <summary>
        /// Changes the user's password. The result tells the caller whether the change succeeded.
        /// </summary>
        Task<bool> ChangePassword(string username, string currentPassword, string newPasswrod);
    }
}
