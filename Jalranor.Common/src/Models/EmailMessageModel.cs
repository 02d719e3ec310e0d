/*
 * An outgoing email: sender, subject, body, recipients, attachments, and the SMTP host, port, user
 * name and password to send it with. The constructor creates empty recipient and attachment lists,
 * so callers can add to them without null checks; Port is held as a string.
 */
using System.Collections.Generic;

namespace Jalranor.Common.Models
{
    public class EmailMessageModel
    {
        public EmailMessageModel()
        {
            Recipients = new List<EmailRecipientModel>();
            Attachments = new List<EmailAttachmentModel>();
        }

        /// <summary>
        /// The sender's address; the server's own when blank.
        /// </summary>
        public string From { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public List<EmailRecipientModel> Recipients { get; set; }
        public List<EmailAttachmentModel> Attachments { get; set; }
        public string SmtpHost { get; set; }
        public string Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
