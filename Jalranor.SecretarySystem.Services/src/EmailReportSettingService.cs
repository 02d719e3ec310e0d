/*
 * Reads, saves and deletes a rodeo's e-mail report settings and their report subscriptions through
 * the service's UnitOfWork. The read methods return a rodeo's settings ordered by group name, or a
 * setting's subscriptions with their Report loaded. AddOrUpdate and SetSubscriptions each end with
 * one SaveChangesAsync. Every delete method funnels into DeleteSettingsAsync, which removes the
 * subscriptions before the settings.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Keeps a rodeo's e-mail report groups (name and recipients) and the reports each group
    /// subscribes to.
    /// </summary>
    public class EmailReportSettingService : ServiceBase, IEmailReportSettingService
    {
        public async Task<IList<EmailReportSetting>> GetByRodeoAsync(int rodeoId)
        {
            return await UnitOfWork.EmailReportSettings
                .Where(s => s.RodeoId == rodeoId)
                .OrderBy(s => s.ReportGroupName)
                .ToListAsync();
        }

        public async Task<IList<EmailReportCollectionSetting>> GetByEmailReportSettingAsync(int emailReportSettingId)
        {
            // Include loads each subscription's Report in the same query, so callers can read
            // report details without a further load.
            return await UnitOfWork.EmailReportCollectionSettings
                .Include(c => c.Report)
                .Where(c => c.EmailReportSettingId == emailReportSettingId)
                .ToListAsync();
        }

        /// <summary>
        /// Adds a setting without an id, otherwise updates the stored one; returns the saved row.
        /// </summary>
        public async Task<EmailReportSetting> AddOrUpdate(EmailReportSetting setting)
        {
            var uow = UnitOfWork;
            // An id of 0 or less counts as new without a query, and a positive id that is no
            // longer stored also falls through to an add.
            var stored = setting.EmailReportSettingId > 0
                ? await uow.EmailReportSettings.FirstOrDefaultAsync(s => s.EmailReportSettingId == setting.EmailReportSettingId)
                : null;
            if (stored == null)
            {
                // Add returns the tracked new entity, so the copy below fills it and, after the
                // save, the returned row carries its generated id.
                stored = uow.EmailReportSettings.Add(new EmailReportSetting());
            }

            // Only these three fields are copied; the passed-in object is never attached, so the
            // caller's instance is left as it was.
            stored.RodeoId = setting.RodeoId;
            stored.ReportGroupName = setting.ReportGroupName;
            stored.RecipientList = setting.RecipientList;
            await uow.SaveChangesAsync();
            return stored;
        }

        public async Task DeleteRange(IEnumerable<EmailReportSetting> settings)
        {
            await DeleteSettingsAsync(settings.Select(s => s.EmailReportSettingId).ToList());
        }

        public async Task DeleteEmailReportSettingById(int id)
        {
            await DeleteSettingsAsync(new List<int> { id });
        }

        /// <summary>
        /// The given report ids become the setting's whole subscription list: reports not in it
        /// are unsubscribed and new ones subscribed.
        /// </summary>
        public async Task SetSubscriptions(int emailReportSettingId, IList<int> ids)
        {
            var uow = UnitOfWork;
            var current = await uow.EmailReportCollectionSettings
                .Where(c => c.EmailReportSettingId == emailReportSettingId)
                .ToListAsync();
            // Example: with reports {1, 2, 3} subscribed and ids {2, 4}, reports 1 and 3 are
            // removed, 2 is kept and 4 is added.
            uow.EmailReportCollectionSettings.RemoveRange(current.Where(c => !ids.Contains(c.ReportId)));
            // Distinct keeps an id repeated in the list from adding the same report twice, and ids
            // that are already subscribed are skipped.
            foreach (var reportId in ids.Distinct().Where(id => current.All(c => c.ReportId != id)))
            {
                uow.EmailReportCollectionSettings.Add(new EmailReportCollectionSetting
                {
                    EmailReportSettingId = emailReportSettingId,
                    ReportId = reportId
                });
            }

            await uow.SaveChangesAsync();
        }

        public async Task DeleteEmailReportSettingAsync(int emailReportSettingId)
        {
            await DeleteSettingsAsync(new List<int> { emailReportSettingId });
        }

        /// <summary>
        /// Removes the settings together with their subscriptions, which refer to them.
        /// </summary>
        private async Task DeleteSettingsAsync(List<int> ids)
        {
            var uow = UnitOfWork;
            // Subscriptions are removed first because they refer to the settings; both removals
            // are saved together by one SaveChangesAsync.
            uow.EmailReportCollectionSettings.RemoveRange(
                await uow.EmailReportCollectionSettings.Where(c => ids.Contains(c.EmailReportSettingId)).ToListAsync());
            uow.EmailReportSettings.RemoveRange(
                await uow.EmailReportSettings.Where(s => ids.Contains(s.EmailReportSettingId)).ToListAsync());
            await uow.SaveChangesAsync();
        }
    }
}
