using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Dialog for e-mailing a report: subject, body and the recipients, typed as one line of
    /// addresses separated by commas or semicolons.
    /// </summary>
    public class EmailViewModel : ViewModelBase, IDialogViewModel
    {
        private string _emailSubject;
        private string _emailBody;
        private string _recipients;

        public EmailViewModel()
        {
            Title = "Email Report";
        }

        public string EmailSubject
        {
            get => _emailSubject;
            set
            {
                _emailSubject = value;
                NotifyOfPropertyChange(nameof(EmailSubject));
            }
        }

        public string EmailBody
        {
            get => _emailBody;
            set
            {
                _emailBody = value;
                NotifyOfPropertyChange(nameof(EmailBody));
            }
        }

        public string Recipients
        {
            get => _recipients;
            set
            {
                _recipients = value;
                NotifyOfPropertyChange(nameof(Recipients));
                NotifyOfPropertyChange(nameof(CanClose));
            }
        }

        /// <summary>
        /// The addresses in Recipients, trimmed, blanks left out.
        /// </summary>
        public List<string> EmailList => (Recipients ?? string.Empty)
            .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(e => e.Trim())
            .Where(e => e.Length > 0)
            .ToList();

        public bool CanClose => EmailList.Any();

        public bool CanCancel => true;
    }
}
