using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// A queued e-mail; its attachments are rows in EmailAttachment linked by EmailMessageId.
    /// </summary>
    public class EmailMessage
    {
        /// <summary>
        /// The primary key for this table.
        /// </summary>
        [Key()]
        public int EmailMessageId { get; set; }

        /// <summary>
        /// The subject of the email message.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// The body of the email message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Email recipients, seperated by commas or semicolons.
        /// </summary>
        public string Recipients { get; set; }

        /// <summary>
        /// A collection of files attached to this email message.
        /// </summary>
        public List<EmailAttachment> Attachments { get; set; }
    }
}
