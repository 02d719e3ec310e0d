// Stand-in for the central web API's sign-in: login, token refresh, heartbeat and the offline
// contestant file (App.config LoginUrl, RefreshLoginUrl, HeartbeatUrl, OfflineUrl).
using System;
using System.Collections.Generic;
using System.Linq;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Jalranor.CentralWebApi.Stub
{
    public static class AccountEndpoints
    {
        private const string InvalidLogin = "Invalid Username or Password";

        public static void MapAccountEndpoints(this WebApplication app)
        {
            // The login screen only looks at the status.
            app.MapGet("api/account/heartbeat", () => Results.Ok());

            // The request key is "user\npassword", encrypted with SecurityUtil's key; the password is
            // checked against the account's salted hash, as the program's offline login does.
            app.MapPost("api/account/login", async (HttpRequest request, DataFolder data) =>
            {
                var model = await JsonResults.ReadBodyAsync<TokenRequestModel>(request);
                var credentials = SecurityUtil.DecryptUsername(model?.RequestKey, true);
                return SignIn(data, credentials, (account, password) =>
                    account.Salt != null && account.Password == SecurityUtil.HashPassword(password, account.Salt));
            });

            // The refresh key is "user\npassword" in plain text, the password being the hash the
            // login answered with.
            app.MapPost("api/account/refresh", async (HttpRequest request, DataFolder data) =>
            {
                var model = await JsonResults.ReadBodyAsync<TokenRequestModel>(request);
                var credentials = SecurityUtil.DecryptUsername(model?.RequestKey, false);
                return SignIn(data, credentials, (account, password) => account.Password == password);
            });

            // Answered as a JSON string: the accounts of users.json (with hash and salt), encrypted
            // with SecurityUtil's key as the program's offline login decrypts them.
            app.MapGet("api/account/offline", (DataFolder data) =>
            {
                var text = data.ReadText(data.UsersFile);
                return text == null ? JsonResults.Error(StatusCodes.Status404NotFound, "No offline file") : JsonResults.Ok(SecurityUtil.EncryptString(text));
            });
        }

        /// <summary>
        /// Answers the account from users.json with a new access token, or 401.
        /// </summary>
        private static IResult SignIn(DataFolder data, string[] credentials, Func<Account, string, bool> passwordMatches)
        {
            var users = data.Read<List<Account>>(data.UsersFile) ?? new List<Account>();
            var account = credentials == null
                ? null
                : users.FirstOrDefault(u => string.Equals(u.UserName, credentials[0], StringComparison.OrdinalIgnoreCase));

            if (account == null || !passwordMatches(account, credentials[1]))
            {
                return JsonResults.Error(StatusCodes.Status401Unauthorized, InvalidLogin);
            }

            account.AccessToken = Guid.NewGuid().ToString("N");
            return JsonResults.Ok(account);
        }
    }
}
