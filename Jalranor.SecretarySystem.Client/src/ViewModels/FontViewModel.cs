/*
 * Lets the user pick one of three font sizes. Each button saves its size word to the FontSize
 * application setting, reads that setting back into the static AppViewModel.UniversalFontSize and
 * then closes the screen. The save must finish before the read-back, or the shared size would keep
 * the old value.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class FontViewModel : ViewModelBase
    {
        private string _lowButtonText;
        private string _midButtonText;
        private string _highButtonText;

        public FontViewModel(IEventAggregator eventAggregator, IApplicationSettingService applicationSettingService)
        {
            // The button labels are the same words that the matching buttons save as the font size
            // setting.
            LowButtonText = "Small";
            MidButtonText = "Medium";
            HighButtonText = "Large";
            ApplicationSettingService = applicationSettingService;
        }

        private IApplicationSettingService ApplicationSettingService { get; }

        public string LowButtonText
        {
            get { return _lowButtonText; }
            set
            {
                _lowButtonText = value;
                NotifyOfPropertyChange(nameof(LowButtonText));
            }
        }

        public string MidButtonText
        {
            get { return _midButtonText; }
            set
            {
                _midButtonText = value;
                NotifyOfPropertyChange(nameof(MidButtonText));
            }
        }

        public string HighButtonText
        {
            get { return _highButtonText; }
            set
            {
                _highButtonText = value;
                NotifyOfPropertyChange(nameof(HighButtonText));
            }
        }

        public async Task LoadData()
        {
        }

        public async Task Low()
        {
            // Awaiting the save first means setUniversalFont reads "Small" back rather than the
            // previous value.
            await SaveFontSize("Small");
            setUniversalFont();
            // The three buttons differ only in the size they save and the TryClose argument: Low
            // passes true, Mid passes nothing and High passes false.
            TryClose(true);
        }

        public async Task Mid()
        {
            await SaveFontSize("Medium");
            setUniversalFont();
            TryClose();
        }

        public async Task High()
        {
            await SaveFontSize("Large");
            setUniversalFont();
            TryClose(false);
        }


        private async Task SaveFontSize(string size)
        {
            // The size is stored as the plain word, so the FontSize setting holds "Small",
            // "Medium" or "Large" after any button.
            await ApplicationSettingService.SaveApplicationSetting(ApplicationSettingType.FontSize, size);
        }

        /// <summary>
        /// Sets the static AppViewModel.UniversalFontSize, which is shared by every view model
        /// reading it, from whatever value the setting holds now.
        /// </summary>
        public void setUniversalFont()
        {
            //get font size from settings and assign it to the application-wide font size used by the other viewmodels.
            AppViewModel.UniversalFontSize = ApplicationSettingService.CheckApplicationSetting(ApplicationSettingType.FontSize);
        }


        /// <summary>
        /// This button is to close the screen it opened. 
        /// </summary>
        public void OkButton()
        {
            // Closing goes through a published PopupCloseEvent instead of TryClose, so whichever
            // subscriber handles that event closes the popup.
            EventAggregator.Publish(new PopupCloseEvent(true));
        }
    }
}
