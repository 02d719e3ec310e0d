/*
 * Builds the program report files for the performances picked in the embedded event competition
 * selection and writes them into a folder. LoadData fills ExportPath from the scoreboard export
 * path setting. Run checks that performances are selected and a folder is given, asks the media
 * report service for the files, writes each one under its file name, then audits and reports the
 * names. Done returns to the home screen.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// The program report: for the chosen event, go and performance the program files (part 1
    /// and part 2) are built and saved to the export folder, which starts as the scoreboard
    /// export path of the rodeo configuration.
    /// </summary>
    public class ProgramReportSettingsViewModel : ViewModelBase
    {
        private string _exportPath;

        public ProgramReportSettingsViewModel(IMediaReportService mediaReportService, IApplicationSettingService applicationSettingService)
        {
            MediaReportService = mediaReportService;
            ApplicationSettingService = applicationSettingService;
            Title = "Program Report";

            // The selection panel is taken from the IoC container instead of the constructor, with
            // its section choice hidden.
            EventCompetitionSelection = IoC.Get<EventCompetitionSelectionViewModel>();
            EventCompetitionSelection.HideSection = true;
        }

        private IMediaReportService MediaReportService { get; }
        private IApplicationSettingService ApplicationSettingService { get; }

        public EventCompetitionSelectionViewModel EventCompetitionSelection { get; }

        public string ExportPath
        {
            get => _exportPath;
            set
            {
                _exportPath = value;
                NotifyOfPropertyChange(nameof(ExportPath));
            }
        }

        public void LoadData()
        {
            // A setting never saved reads back as its own name, as the rodeo configuration treats it.
            var path = ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.ScoreboardExportPath).Result;
            // Blocks on the setting's task with .Result, so LoadData itself stays synchronous.
            ExportPath = path == ApplicationSettingType.ScoreboardExportPath.ToString() ? string.Empty : path;
        }

        public async Task Run()
        {
            var competitionEvents = EventCompetitionSelection.AllSelectedCompetitionEvents;
            if (competitionEvents == null || !competitionEvents.Any())
            {
                AddMessage(MessageType.Warning, "Select a performance first");
                return;
            }

            if (string.IsNullOrWhiteSpace(ExportPath))
            {
                AddMessage(MessageType.Warning, "Enter the folder the program files are saved to");
                return;
            }

            var files = await MediaReportService.GetProgramReports(RodeoId, competitionEvents);
            // CreateDirectory makes any missing folders on the path and does nothing when the
            // folder already exists, so the writes below find it.
            Directory.CreateDirectory(ExportPath);
            foreach (var file in files)
            {
                // WriteAllBytes overwrites a file of the same name, so running the report twice
                // replaces the earlier files.
                File.WriteAllBytes(Path.Combine(ExportPath, file.FileName), file.Content);
            }

            // The same comma-separated file names go to the audit log, tagged with the rodeo, and
            // to the success message.
            LoggerService.Instance.Audit($"Program report saved: {string.Join(", ", files.Select(f => f.FileName))}", rodeoId: RodeoId);
            AddMessage(MessageType.Success, "Program report saved", string.Join(", ", files.Select(f => f.FileName)));
        }

        public void Done()
        {
            GoHome();
        }
    }
}
