/*
 * Declares the contract for reading and saving application settings keyed by
 * ApplicationSettingType, saving window settings, and reading or saving per-rodeo download,
 * turnout-trade download and turnout-trade processing timestamps.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface IApplicationSettingService
    {
        ServiceResponse<string> GetApplicationSetting(ApplicationSettingType setting);

        /// <summary>
        /// Saving returns a task whose outcome comes back in a ServiceResponse, while
        /// GetApplicationSetting is synchronous and wraps the string value in a ServiceResponse.
        /// </summary>
        Task<ServiceResponse> SaveApplicationSetting(ApplicationSettingType setting, string value);

        Task SaveWindowSettings(WindowSettingsModel model);

        Task SaveRodeoDownloadDate(int rodeoId);

        DateTime GetLastDownloadDate();

        DateTime GetRodeoDownloadDate(int rodeoId);

        DateTime GetRodeoLastTurnoutTradeListDownload(int rodeoId);

        DateTime GetRodeoLastTurnoutTradeListProcessDate(int rodeoId);

        string CheckApplicationSetting(ApplicationSettingType setting);

        Task SaveRodeoLastTurnoutTradesDownloadDate(int rodeoId);

        Task SaveRodeoLastTurnoutTradesProcessedDate(int rodeoId);
    }
}
