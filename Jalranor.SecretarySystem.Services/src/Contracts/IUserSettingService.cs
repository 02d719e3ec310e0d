using System.Data.Entity;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Per-user settings stored as strings and keyed by setting type.
    /// </summary>
    public interface IUserSettingService
    {
        /// <summary>
        /// Gets the user setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <param name="username"></param>
        /// <returns></returns>
        Task<ServiceResponse<string>> GetUserSetting(UserSettingType setting, string username = "");

        /// <summary>
        /// Saves the user setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        ServiceResponse SaveUserSetting(UserSettingType setting, string value);

        /// <summary>
        /// Generic overload for values that are not already strings.
        /// </summary>
        ServiceResponse SaveUserSetting<T>(UserSettingType setting, T value);

        /// <summary>
        /// Deletes the user setting.
        /// </summary>
        /// <param name="setting">The setting.</param>
        /// <returns></returns>
        ServiceResponse DeleteUserSetting(UserSettingType setting);
    }
}
