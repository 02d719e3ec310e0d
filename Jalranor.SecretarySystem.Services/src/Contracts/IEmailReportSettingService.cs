/*
 * Declares asynchronous email report setting operations: reading a rodeo's settings or the
 * collection settings under one setting, adding or updating a setting and getting it back,
 * deleting by id or as a range, and setting subscriptions from a list of ids.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{

    public interface IEmailReportSettingService
    {
        Task<IList<EmailReportSetting>> GetByRodeoAsync(int rodeoId);

        Task<IList<EmailReportCollectionSetting>> GetByEmailReportSettingAsync(int emailReportSettingId);

        Task<EmailReportSetting> AddOrUpdate(EmailReportSetting setting);

        Task DeleteRange(IEnumerable<EmailReportSetting> settings);

        Task DeleteEmailReportSettingById(int id);

        Task SetSubscriptions(int emailReportSettingId, IList<int> ids);

        Task DeleteEmailReportSettingAsync(int emailReportSettingId);
    }
}
