using Newtonsoft.Json;
using Jalranor.Common.Logging;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Common;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.WebApi;
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Provide security methods
    /// </summary>
    public class SecurityService : ISecurityService
    {
        /// <summary>
        /// The constructor for SecurityService
        /// </summary>
        /// <param name="accountWebApiClient"></param>
        /// <param name="applicationSettingService"></param>
        public SecurityService(IAccountWebApiClient accountWebApiClient, IApplicationSettingService applicationSettingService, IHeartbeatWebApiClient heartbeatWebApiClient)
        {
            // The heartbeat client is accepted but not kept; only the account client and the
            // setting service are stored.
            AccountWebApiClient = accountWebApiClient;
            ApplicationSettingService = applicationSettingService;
        }

        private IAccountWebApiClient AccountWebApiClient { get; }

        private IApplicationSettingService ApplicationSettingService { get; set; }

        /// <summary>
        /// Login method authenticate the credentials with online DB (if there is connection) or local DB
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="securedPassword">Password (secured type)</param>
        /// <returns>True if the credentials are correct, otherwise false</returns>        
        public ServiceResponse<Account> Login(string username, SecureString securedPassword)
        {
            // Convert secure string into plain string
            var password = GetUnsecuredString(securedPassword);
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return new ServiceResponse<Account>()
                {
                    Success = false,
                    Message = "Please enter Username and Password!"
                };
            }

            // Check the internet connectivity exist or not
            if (ApplicationState.IsNetworkConnected)
            {
                var result = AccountWebApiClient.Login(username, password);

                // If the credentials are valid return success
                if (result.Success)
                {
                    return new ServiceResponse<Account>()
                    {
                        Success = true,
                        Message = "You are logged in successfully!",
                        Result = result.Result
                    };
                }

                // If the credentials are invalid show error
                if (result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ServiceResponse<Account>()
                    {
                        Success = false,
                        Message = "Invalid Username or Password"
                    };
                }

                // otherwise show the user message for given keywords
                return new ServiceResponse<Account>()
                {
                    Success = false,
                    Message = result.UserMessage
                };
            }
            else
            {
                // Get the existing records from database (if any): the encrypted accounts the
                // offline file of the last online login holds.
                var resultFromDB = ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.ContestantOnlineFile);
                // A failed settings read is treated the same as no stored users, which leads to
                // the first-time-online message below.
                var usersEncrypted = resultFromDB.Success ? resultFromDB.Result : null;
                // Decryption runs before the null check, so it receives null when nothing was
                // read.
                var usersJson = SecurityUtil.DecryptString(usersEncrypted);

                // If there is no existing user so far show an error
                if (string.IsNullOrEmpty(usersEncrypted) || string.IsNullOrEmpty(usersJson))
                {
                    return new ServiceResponse<Account>()
                    {
                        Success = false,
                        Message = "You must be online first time logging in!"
                    };
                }

                // Deserialize the data
                var users = JsonConvert.DeserializeObject<System.Collections.Generic.List<Account>>(usersJson);

                // Get the corresponding Account based on username
                var account = users.FirstOrDefault(a =>
                        a.UserName.ToLower() == username.ToLower());

                // If the username or password is not correct return an error
                if (account == null || account.Password != SecurityUtil.HashPassword(password, account.Salt))
                {
                    return new ServiceResponse<Account>()
                    {
                        Success = false,
                        Message = "Invalid Username or Password!"
                    };
                }

                // Return the successful result and the loggined in user
                return new ServiceResponse<Account>()
                {
                    Success = true,
                    Message = "You are logged in successfully!",
                    Result = account
                };
            }
        }

        /// <summary>
        /// Runs only when a user is signed in but holds no access token. Otherwise it returns true
        /// without calling the service.
        /// </summary>
        public async Task<bool> RefreshLogin()
        {
            // If the current user availale but does not have the access token
            if (ApplicationState.CurrentUser != null && ApplicationState.CurrentUser.AccessToken == null)
            {
                // Try to refresh the access token
                var response = await AccountWebApiClient.RefreshLogin(ApplicationState.CurrentUser.UserName, ApplicationState.CurrentUser.Password);
                // A missing response, a missing account or a missing token all count as a failed
                // refresh, and the current state is left unchanged.
                if (response == null || response.Result == null || response.Result.AccessToken == null)
                {
                    return false;
                }

                // Replace the new access token with existing one
                WebApiHelper.SecurityToken = response.Result.AccessToken;
                ApplicationState.CurrentUser = response.Result;
                // Keeps the logger's user name in step with the account the service returned.
                LoggerService.Instance.UserName = ApplicationState.CurrentUser.UserName;
            }
            return true;
        }

        public Task<bool> ChangePassword(string username, string currentPassword, string newPasswrod)
        {
            return Task.FromResult(currentPassword == newPasswrod);
        }

        /// <summary>
        /// Convert secure string into string
        /// </summary>
        /// <param name="input">Input string</param>
        /// <returns></returns>
        private string GetUnsecuredString(SecureString input)
        {
            IntPtr bstr = IntPtr.Zero;
            try
            {
                // Marshal.SecureStringToBSTR throws on a null SecureString. The catch then returns
                // an empty string, which Login rejects as a missing password.
                bstr = Marshal.SecureStringToBSTR(input);
                return Marshal.PtrToStringBSTR(bstr);
            }
            catch
            {
                return "";
            }
            finally
            {
                // Marshal.ZeroFreeBSTR clears the unmanaged copy of the password before freeing
                // it, even when conversion fails partway.
                if (bstr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(bstr);
                }
            }
        }
    }
}
