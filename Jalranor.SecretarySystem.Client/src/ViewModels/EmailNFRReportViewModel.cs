/*
 * Lets the user email the NFR media reports for the selected competition events. LoadInit fills
 * the recipient list from a comma-separated application setting and sets a default body.
 * Competition-change events from the aggregator set the subject from the selected go. Send fetches
 * a news release and go-round data from the media report service and posts both as attachments
 * through the notification client. The embedded EventCompetitionSelectionViewModel is shared state
 * that both Handle and Send read, and CanClose is true only while the recipient list holds at
 * least one entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class EmailNFRReportViewModel : ViewModelBase, IDialogViewModel, IHandle<EventCompetitionChangedEvent>
    {
        private EventCompetitionSelectionViewModel _eventCompetitionSelection;
        private INotificationApiClient NotificationClient { get; }

        public EmailNFRReportViewModel(INotificationApiClient notificationClient, IApplicationSettingService applicationSettingService,
            IMediaReportService mediaReportService)
        {
            // Subscribing here, not only in OnActivate, lets competition-change events update the
            // subject before the first activation.
            EventAggregator.Subscribe(this);
            Title = "Email NFR Reports";
            NotificationClient = notificationClient;
            // The selection view model is resolved from the container, not injected; Send and
            // Handle both read its selected events and go.
            EventCompetitionSelection = IoC.Get<EventCompetitionSelectionViewModel>();
            ApplicationSettingService = applicationSettingService;
            MediaReportService = mediaReportService;
        }

        public void LoadInit()
        {

            // Load the Reports Email Settings, if any
            var reportEmailSetting = ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.MediaToEmailAddress).Result;

           
            if (!string.IsNullOrEmpty(reportEmailSetting))
            {
                // A value equal to the setting type's own name counts as no addresses, which
                // leaves EmailList unchanged, and still null if it was never set.
                if (!reportEmailSetting.Equals(ApplicationSettingType.MediaToEmailAddress.ToString()))
                {
                    // Split does not trim: "first, second" yields "first" and " second" with a
                    // leading space, and each piece becomes one recipient.
                    EmailList = new ObservableCollection<string>(reportEmailSetting.Split(','));
                }
                    
            }

            
            EmailBody = "Attached is the All-Around file from the NFR";
        }

        public EventCompetitionSelectionViewModel EventCompetitionSelection
        {
            get { return _eventCompetitionSelection; }
            set
            {
                _eventCompetitionSelection = value;
                NotifyOfPropertyChange(nameof(EventCompetitionSelection));
            }
        }

        public IApplicationSettingService ApplicationSettingService { get; set; }
        private IMediaReportService MediaReportService { get; }

        private string _warningText;
        public string WarningText
        {
            get { return _warningText; }
            set
            {
                _warningText = value;
                NotifyOfPropertyChange(nameof(WarningText));
            }
        }

        private ObservableCollection<string> _emailList;

        public ObservableCollection<string> EmailList
        {
            get { return _emailList; }
            set
            {
                _emailList = value;
                NotifyOfPropertyChange(nameof(EmailList));
                // CanClose is derived from EmailList, so it is re-raised here; adding or removing
                // items in the existing collection does not re-raise it.
                NotifyOfPropertyChange(() => CanClose);
            }
        }

        private int _selectedIndex;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                _selectedIndex = value;
                NotifyOfPropertyChange(nameof(SelectedIndex));
            }
        }

        private string _emailSubject;

        public string EmailSubject
        {
            get { return _emailSubject; }
            set
            {
                _emailSubject = value;
                NotifyOfPropertyChange(nameof(EmailSubject));
            }
        }

        private string _emailBody;

        public string EmailBody
        {
            get { return _emailBody; }
            set
            {
                _emailBody = value;
                NotifyOfPropertyChange(nameof(EmailBody));
            }
        }

        private string _recipientEntry;

        public string RecipientEntry
        {
            get { return _recipientEntry; }
            set
            {
                _recipientEntry = value;
                // Any change to the entry clears the current warning text.
                WarningText = string.Empty;
                NotifyOfPropertyChange(nameof(RecipientEntry));
            }
        }

        public IViewAware ParentScreen => this;

        public bool CanClose => EmailList != null && EmailList.Count > 0;

        public bool CanCancel => true;


        public async Task Send()
        {
            // When no competition events are selected, nothing is audited, fetched or sent.
            if (EventCompetitionSelection.AllSelectedCompetitionEvents == null || EventCompetitionSelection.AllSelectedCompetitionEvents.Count <= 0)
                return;

            // The audit takes the event id from the first item of the full competition collection,
            // not from the selected list, and adds the selected go.
            LoggerService.Instance.Audit($"Sending NFR Media Reports for event {EventCompetitionSelection.AllCompetitionEventsCollection.First().EventId} go {EventCompetitionSelection.SelectedGo}", rodeoId: RodeoId);

            // The two report buffers are fetched one after the other, and both become attachments
            // with the news release first.
            var newsBuffer = await MediaReportService.GetNewsRelease(EventCompetitionSelection.AllSelectedCompetitionEvents);
            var roundDataBuffer = await MediaReportService.GetGoRoundData(RodeoId, EventCompetitionSelection.AllSelectedCompetitionEvents);


            // The sender comes from the NFR_Reports_From_Email setting, read synchronously, and
            // each EmailList entry becomes one recipient.
            var emailMessage = new EmailMessageModel
            {
                From = ApplicationSettingService.GetApplicationSetting(ApplicationSettingType.NFR_Reports_From_Email).Result,
                Recipients = EmailList.Select(e => new EmailRecipientModel { EmailAddress = e }).ToList(),
                Subject = EmailSubject,
                Message = EmailBody,
                Attachments = new System.Collections.Generic.List<EmailAttachmentModel>
                {
                    new EmailAttachmentModel
                    {
                        File = newsBuffer
                    },
                    new EmailAttachmentModel
                    {
                        File = roundDataBuffer
                    }
                }
            };

            try
            {
                // Only exceptions thrown by this call are caught; on failure the user sees an
                // error message and the exception is logged with the rodeo id.
                NotificationClient.PostSendEmailMessage(emailMessage);
                AddMessage(MessageType.Success, "Email Sent", "");
            }
            catch (Exception e)
            {
                AddMessage(MessageType.Error, "Error while sending email", "");
                LoggerService.Instance.Log(LogLevel.Error, e, "Error while sending NFR Media reports", rodeoId: RodeoId);
            }
        }

        public void Handle(EventCompetitionChangedEvent message)
        {
            if (EventCompetitionSelection != null)
            {
                // For example, SelectedGo 3 gives "All-Around NFR Media File For Round 3"; the
                // null check covers events that arrive before the constructor has set the
                // selection.
                EmailSubject = $"All-Around NFR Media File For Round {EventCompetitionSelection.SelectedGo}";
            }
        }

        protected override void OnActivate()
        {
            EventAggregator.Subscribe(this);
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {

            // Unsubscribing stops subject updates while the dialog is inactive, and OnActivate
            // subscribes again.
            EventAggregator.Unsubscribe(this);
            base.OnDeactivate(close);
        }
    }
}
