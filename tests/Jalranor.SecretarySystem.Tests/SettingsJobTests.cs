/*
 * Runs the settings dialog's load and save calls against a fresh database that holds only a
 * database reset mark. The test checks the defaults the dialog reads, saves the font, connection
 * and layout values, deletes the reset mark, then reads everything back through a newly created
 * container. Application settings are written with awaited saves, while the user setting is
 * deleted with a synchronous call.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// The settings dialog, as SettingsViewModel runs it: LoadData reads the connection boxes, the
    /// print and layout switches and the last database reset; a font button and OkButton save
    /// them, and a ticked reset removes the reset mark the next start looks for.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class SettingsJobTests
    {
        [Fact]
        public async Task Settings_LoadDefaults_SaveTheBoxes_AndAskForADatabaseReset()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            // The signed-in user has no secretary flag here.
            ApplicationState.CurrentUser = new Account { UserName = CentralWebApi.UserName, MemberNumber = 4242 };
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The mark the splash screen's AddFlag writes after creating the database.
                unitOfWork.UserSettings.Add(new UserSetting { Key = UserSettingType.ResetDBDate.ToString(), UserName = "system", Value = "2024-05-01 08:00:00" });
                unitOfWork.SaveChanges();
            }
            var settings = IoC.Get<IApplicationSettingService>();
            var userSettings = IoC.Get<IUserSettingService>();

            // LoadData
            Assert.Equal(string.Empty, settings.GetApplicationSetting(ApplicationSettingType.IPAddress).Result);
            Assert.Equal(string.Empty, settings.GetApplicationSetting(ApplicationSettingType.Username).Result);
            // Convert.ToBoolean returns false for null but throws on an empty string, so this
            // default must come back as null or a false word.
            Assert.False(Convert.ToBoolean(settings.GetApplicationSetting(ApplicationSettingType.ShowPrintDialog).Result));
            // CheckApplicationSetting returns the stored text directly, which is an empty string
            // while nothing has been saved.
            Assert.Equal(string.Empty, settings.CheckApplicationSetting(ApplicationSettingType.UseNfrPointsEntryLayout));
            // The reset mark belongs to the user name "system", not to the signed-in user.
            Assert.Equal("2024-05-01 08:00:00", (await userSettings.GetUserSetting(UserSettingType.ResetDBDate, "system")).Result);

            // Low, then OkButton with the reset ticked.
            await settings.SaveApplicationSetting(ApplicationSettingType.FontSize, "Small");
            Assert.Equal("Small", settings.CheckApplicationSetting(ApplicationSettingType.FontSize));
            await settings.SaveApplicationSetting(ApplicationSettingType.IPAddress, "10.0.0.7");
            await settings.SaveApplicationSetting(ApplicationSettingType.Port, "5000");
            await settings.SaveApplicationSetting(ApplicationSettingType.Username, "scoreboard");
            await settings.SaveApplicationSetting(ApplicationSettingType.UseNfrPointsEntryLayout, true.ToString());
            // The delete takes only the setting type, with no user name, yet the final check shows
            // that the mark stored under "system" is gone.
            Assert.True(userSettings.DeleteUserSetting(UserSettingType.ResetDBDate).Success);

            // A new container, so the values are read by a different service instance than the one
            // that saved them.
            settings = AppServices.Create().GetInstance<IApplicationSettingService>();
            Assert.Equal("10.0.0.7", settings.GetApplicationSetting(ApplicationSettingType.IPAddress).Result);
            Assert.Equal("5000", settings.GetApplicationSetting(ApplicationSettingType.Port).Result);
            Assert.Equal("scoreboard", settings.GetApplicationSetting(ApplicationSettingType.Username).Result);
            // The layout switch was stored as "True", which bool.Parse accepts.
            Assert.True(bool.Parse(settings.CheckApplicationSetting(ApplicationSettingType.UseNfrPointsEntryLayout)));
            Assert.False((await IoC.Get<IUserSettingService>().GetUserSetting(UserSettingType.ResetDBDate, "system")).Success);
        }
    }
}
