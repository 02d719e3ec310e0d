/*
 * Checks login through the security service taken from a freshly built container.
 * CentralWebApi.WriteUsers writes the user data that the online path signs in against. The online
 * test tries the right and a wrong password. The offline test first logs in online, fetches the
 * offline file through the account web API client, stores it as an application setting, then
 * clears the network flag and logs in again. The guest test saves a user setting as a guest and
 * reads it back through a second container.
 */
using System.Threading.Tasks;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Login online: LoginViewModel.DoLogin calls SecurityService.Login, which signs in at the
    /// central web API (here its stand-in) when the network is up; LoadOffline then saves the
    /// offline file that SecurityService.Login checks when the network is down. Login as guest:
    /// LoginAsGuest reads the guest's user settings.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class LoginTests
    {
        [Fact]
        public void Login_Online_RightPasswordGivesAccountAndToken_WrongPasswordIsRefused()
        {
            CentralWebApi.WriteUsers();
            var securityService = AppServices.Create().GetInstance<ISecurityService>();
            // The network flag is shared application state. It must be set before Login, which
            // chooses the online or the offline path from it.
            ApplicationState.IsNetworkConnected = true;

            // The password is passed through CentralWebApi.Secure rather than as the plain text.
            var response = securityService.Login(CentralWebApi.UserName, CentralWebApi.Secure(CentralWebApi.Password));

            Assert.True(response.Success, response.Message);
            Assert.Equal(CentralWebApi.UserName, response.Result.UserName);
            // The member number comes from the user data written by WriteUsers.
            Assert.Equal(4242, response.Result.MemberNumber);
            Assert.False(string.IsNullOrEmpty(response.Result.AccessToken));

            var refused = securityService.Login(CentralWebApi.UserName, CentralWebApi.Secure("wrong"));

            Assert.False(refused.Success);
            Assert.Null(refused.Result);
            // The online refusal message has no trailing '!', unlike the offline refusal checked
            // in the next test.
            Assert.Equal("Invalid Username or Password", refused.Message);
        }

        [Fact]
        public async Task Login_Offline_AfterAnOnlineLoginSavedTheOfflineFile_RightPasswordIn_WrongRefused()
        {
            TestDatabase.CreateFresh();
            CentralWebApi.WriteUsers();
            var container = AppServices.Create();
            var securityService = container.GetInstance<ISecurityService>();
            ApplicationState.IsNetworkConnected = true;
            // The online login must succeed before the offline file is fetched.
            Assert.True(securityService.Login(CentralWebApi.UserName, CentralWebApi.Secure(CentralWebApi.Password)).Success);

            // LoadOffline
            var offline = container.GetInstance<IAccountWebApiClient>().GetOffline();
            Assert.True(offline.Success, offline.UserMessage);
            // The file is stored under ContestantOnlineFile, the setting that the offline login
            // reads.
            await container.GetInstance<IApplicationSettingService>().SaveApplicationSetting(ApplicationSettingType.ContestantOnlineFile, offline.Result);

            // With the flag false, the same Login call checks the saved offline file instead.
            ApplicationState.IsNetworkConnected = false;
            var response = securityService.Login(CentralWebApi.UserName, CentralWebApi.Secure(CentralWebApi.Password));

            Assert.True(response.Success, response.Message);
            Assert.Equal(4242, response.Result.MemberNumber);
            Assert.Equal("Invalid Username or Password!", securityService.Login(CentralWebApi.UserName, CentralWebApi.Secure("wrong")).Message);
        }

        [Fact]
        public async Task LoginAsGuest_SelectedRodeoSaved_ReadBackAtTheNextGuestLogin()
        {
            TestDatabase.CreateFresh();
            // CurrentUser is set to a guest before each container, so the setting is stored and
            // read as a guest's.
            ApplicationState.CurrentUser = new Account { IsGuest = true };
            // The rodeo id is saved as the int 2.
            var saved = AppServices.Create().GetInstance<IUserSettingService>().SaveUserSetting(UserSettingType.SelectedRodeoID, 2);
            Assert.True(saved.Success, saved.Message);

            ApplicationState.CurrentUser = new Account { IsGuest = true };
            // A second container reads the setting back; the empty string is the default argument
            // passed to GetUserSetting.
            var setting = await AppServices.Create().GetInstance<IUserSettingService>().GetUserSetting(UserSettingType.SelectedRodeoID, "");

            // The int that was saved comes back as the string "2".
            Assert.Equal("2", setting.Result);
        }
    }
}
