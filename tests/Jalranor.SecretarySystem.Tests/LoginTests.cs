using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Login online: LoginViewModel.DoLogin calls SecurityService.Login, which signs in at the
    /// central web API (here its stand-in) when the network is up.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class LoginTests
    {
        [Fact]
        public void Login_Online_RightPasswordGivesAccountAndToken_WrongPasswordIsRefused()
        {
            CentralWebApi.WriteUsers();
            var securityService = AppServices.Create().GetInstance<ISecurityService>();
            ApplicationState.IsNetworkConnected = true;

            var response = securityService.Login(CentralWebApi.UserName, CentralWebApi.Secure(CentralWebApi.Password));

            Assert.True(response.Success, response.Message);
            Assert.Equal(CentralWebApi.UserName, response.Result.UserName);
            Assert.Equal(4242, response.Result.MemberNumber);
            Assert.False(string.IsNullOrEmpty(response.Result.AccessToken));

            var refused = securityService.Login(CentralWebApi.UserName, CentralWebApi.Secure("wrong"));

            Assert.False(refused.Success);
            Assert.Null(refused.Result);
            Assert.Equal("Invalid Username or Password", refused.Message);
        }
    }
}
