/*
 * Manages the rodeo's e-mail report groups. LoadData fills the report check list and the group
 * list, then selects the first group, and each selection reloads which reports are checked for it.
 * Save stores the selected group, replaces its subscriptions with the checked reports and reloads
 * everything. Delete asks first, removes a stored group through the service and drops it from the
 * list. A group added here keeps id 0 until saved, so its reports all start unchecked.
 */
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// The rodeo's e-mail report groups: each group has a name, its recipients and the reports it
    /// subscribes to. Groups are added, changed, subscribed and deleted here.
    /// </summary>
    public class EmailReportSettingsViewModel : ViewModelBase
    {
        private EmailReportSetting _selectedSetting;

        public EmailReportSettingsViewModel(IEmailReportSettingService emailReportSettingService, IReportService reportService)
        {
            EmailReportSettingService = emailReportSettingService;
            ReportService = reportService;
            Settings = new BindableCollection<EmailReportSetting>();
            Reports = new BindableCollection<SelectionModelBase<int>>();
            Title = "Email Report Settings";
        }

        private IEmailReportSettingService EmailReportSettingService { get; }
        private IReportService ReportService { get; }

        public BindableCollection<EmailReportSetting> Settings { get; }

        /// <summary>
        /// Every report, checked when the selected group subscribes to it.
        /// </summary>
        public BindableCollection<SelectionModelBase<int>> Reports { get; }

        public EmailReportSetting SelectedSetting
        {
            get => _selectedSetting;
            set
            {
                _selectedSetting = value;
                NotifyOfPropertyChange(nameof(SelectedSetting));
                NotifyOfPropertyChange(nameof(CanSave));
                NotifyOfPropertyChange(nameof(CanDelete));
                // The setter does not wait for the task, so the check marks change only after the
                // subscription lookup completes.
                LoadSubscriptions().ContinueWith(t => { });
            }
        }

        public bool CanSave => SelectedSetting != null;

        public bool CanDelete => SelectedSetting != null;

        public async Task LoadData()
        {
            // ActiveRodeo is needed too, for its rodeo type, so either one being unset fetches the
            // active rodeo. With no active rodeo, both lists are left as they were.
            if (ActiveRodeoID == null || ActiveRodeo == null) await GetActiveRodeo();
            if (ActiveRodeoID == null) return;

            Reports.Clear();
            Reports.AddRange(ReportService.GetReports((int?)ActiveRodeo.RodeoTypeId, true)
                .Select(r => new SelectionModelBase<int> { SelectionItem = r.ReportId, DisplayText = r.Title, IsEnabled = true }));

            Settings.Clear();
            Settings.AddRange(await EmailReportSettingService.GetByRodeoAsync(ActiveRodeoID.Value));
            SelectedSetting = Settings.FirstOrDefault();
        }

        private async Task LoadSubscriptions()
        {
            // Only a stored group (id above 0) has subscriptions to look up. A null or unsaved
            // group gets an empty list, which unchecks every report.
            var subscribed = SelectedSetting != null && SelectedSetting.EmailReportSettingId > 0
                ? (await EmailReportSettingService.GetByEmailReportSettingAsync(SelectedSetting.EmailReportSettingId)).Select(s => s.ReportId).ToList()
                : new System.Collections.Generic.List<int>();

            foreach (var report in Reports)
            {
                report.IsSelected = subscribed.Contains(report.SelectionItem);
            }
        }

        public void Add()
        {
            // The new group takes RodeoId and keeps id 0 until Save. LoadSubscriptions and Delete
            // use that 0 to tell that it is unsaved.
            var setting = new EmailReportSetting { RodeoId = RodeoId, ReportGroupName = "New Group", RecipientList = string.Empty };
            Settings.Add(setting);
            SelectedSetting = setting;
        }

        public async Task Save()
        {
            // The entity returned by AddOrUpdate supplies the id, which a new group only has after
            // this call. Subscriptions are then set for that id.
            var setting = await EmailReportSettingService.AddOrUpdate(SelectedSetting);
            await EmailReportSettingService.SetSubscriptions(setting.EmailReportSettingId,
                Reports.Where(r => r.IsSelected).Select(r => r.SelectionItem).ToList());

            AddMessage(MessageType.Success, $"Email report group '{setting.ReportGroupName}' saved");
            // Reloading replaces the entries in Settings and selects the first one, so the saved
            // group is found again by its id rather than kept as the old reference.
            await LoadData();
            SelectedSetting = Settings.FirstOrDefault(s => s.EmailReportSettingId == setting.EmailReportSettingId);
        }

        public async Task Delete()
        {
            if (!AskYesNoQuestion("Delete Group", $"Delete the email report group '{SelectedSetting.ReportGroupName}'?"))
            {
                return;
            }

            // An unsaved group exists only in the list, so only stored groups are deleted through
            // the service.
            if (SelectedSetting.EmailReportSettingId > 0)
            {
                await EmailReportSettingService.DeleteEmailReportSettingAsync(SelectedSetting.EmailReportSettingId);
            }

            Settings.Remove(SelectedSetting);
            SelectedSetting = Settings.FirstOrDefault();
        }

        public void Done()
        {
            GoHome();
        }
    }
}
