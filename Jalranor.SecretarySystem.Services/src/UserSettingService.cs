using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Data.Contracts;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Stores per-user settings as string values, keyed by the UserSettingType name and the user
    /// name.
    /// </summary>
    public class UserSettingService : ServiceBase, IUserSettingService
    {
        /// <summary>
        /// Gets a user setting
        /// </summary>
        /// <param name="setting">UserSettingType enum value</param>
        /// <param name="username">User name for whom the settingss has to fetched</param>
        public async Task<ServiceResponse<string>> GetUserSetting(UserSettingType setting, string username = "")
        {
            ServiceResponse<string> serviceResponse = new ServiceResponse<string>
            {
                Success = true,
                Message = string.Empty,
                Result = string.Empty,
                Cancelled = false
            };

            try
            {
                //Fall back to logged in user if not passed as parameter, this could be the usual case
                if (string.IsNullOrEmpty(username))
                {
                    username = ApplicationState.UserName;
                }

                // Matches on the enum name as text, so renaming an enum member orphans its stored
                // rows.
                var userExist = await UnitOfWork.UserSettings
                        .FirstOrDefaultAsync(x => x.Key == setting.ToString() && x.UserName == username);

                //If record exists for the given user then return it
                if (userExist != null)
                {
                    serviceResponse.Result = userExist.Value;
                    serviceResponse.Success = true;
                }
                else
                {
                    serviceResponse.Result = String.Empty;
                    // A missing setting is reported as a failure with an empty result, the same
                    // way an error is reported. Only Message tells the two apart.
                    serviceResponse.Success = false;
                }
            }
            catch (Exception ex)
            {
                serviceResponse.Message = ex.Message;
                serviceResponse.Success = false;
            }

            return serviceResponse;
        }

        /// <summary>
        /// Saves user setting
        /// </summary>
        /// <param name="setting">UserSettingType enum value</param>
        /// <param name="value">Setting value to be saved</param>
        public ServiceResponse SaveUserSetting(UserSettingType setting, string value)
        {
            ServiceResponse<string> serviceResponse = new ServiceResponse<string>
            {
                Success = true,
                Message = string.Empty,
                Result = string.Empty,
                Cancelled = false
            };

            try
            {
                // If ApplicationState.CurrentUser is null, i.e. no user is logged in
                // just return an empty object for consistency.
                if (ApplicationState.CurrentUser == null)
                {
                    // Nothing is saved while no user is logged in, and the response still reports
                    // success with an empty result.
                    return serviceResponse;
                }

                var uow = UnitOfWork;
                var userSetting = uow.UserSettings
                     .FirstOrDefault(x => x.Key == setting.ToString() && x.UserName == ApplicationState.UserName);

                if (userSetting != null)
                {
                    userSetting.Value = value;
                }
                else
                {
                    userSetting = new UserSetting
                    {
                        Key = setting.ToString(),
                        Value = value,
                        UserName = ApplicationState.UserName
                    };

                    uow.UserSettings.Add(userSetting);
                }

                // When the current user is "Guest", this lookup finds the same row as the lookup
                // above, a row just added above included, as it looks among the tracked rows.
                if (userSetting.UserName == "Guest")
                {
                    var guestUserSetting = uow.UserSettings.Local
                        .FirstOrDefault(x => x.Key == setting.ToString() && x.UserName == "Guest");

                    //Check if setting exist then update it
                    if (guestUserSetting != null)
                    {
                        guestUserSetting.Value = value;
                    }
                    else
                    {
                        //If setting dosent exist then save
                        guestUserSetting = new UserSetting
                        {
                            Key = setting.ToString(),
                            Value = value,
                            UserName = "Guest"
                        };
                        uow.UserSettings.Add(guestUserSetting);
                    }
                }

                uow.SaveChanges();

                // Returns the value saved for the current user. A null value is stored as null.
                serviceResponse.Result = userSetting.Value;
                serviceResponse.Success = true;
            }
            catch (Exception ex)
            {
                serviceResponse.Message = ex.Message;
                serviceResponse.Success = false;
            }

            return serviceResponse;
        }

        /// <summary>
        /// Saves user setting
        /// </summary>
        /// <param name="setting">UserSettingType enum value</param>
        /// <param name="value">Setting value to be saved</param>
        public ServiceResponse SaveUserSetting<T>(UserSettingType setting, T value)
        {
            // A null value is saved as null. Other values are saved through ToString, so
            // formatting depends on the type and the current culture.
            string savedValue = null;

            if (value != null)
            {
                savedValue = value.ToString();
            }

            return SaveUserSetting(setting, savedValue);
        }

        /// <summary>
        /// Deletes an user setting
        /// </summary>
        /// <param name="setting">UserSettingType enum value to be deleted</param>
        public ServiceResponse DeleteUserSetting(UserSettingType setting)
        {
            ServiceResponse<string> serviceResponse = new ServiceResponse<string>
            {
                Success = true,
                Message = string.Empty,
                Result = string.Empty,
                Cancelled = false
            };

            // Matches on the key alone, not the user name, so it removes the first row for this
            // setting from any user. Missing rows are ignored, and it still reports success.
            // Exceptions are not caught here.
            var uow = UnitOfWork;
            var userSetting = uow.UserSettings.Where(x => x.Key == setting.ToString()).FirstOrDefault();

            if (userSetting != null)
            {
                uow.UserSettings.Remove(userSetting);
                uow.SaveChanges();
            }

            return serviceResponse;
        }
    }
}
