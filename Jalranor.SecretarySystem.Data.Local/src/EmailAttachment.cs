using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// One file per row, stored whole as bytes in the database rather than as a path.
    /// </summary>
    public class EmailAttachment
    {
        /// <summary>
        /// The primary key for this table.
        /// </summary>
        [Key()]
        public int EmailAttachmentId { get; set; }

        /// <summary>
        /// The email message that this attachment is attached to.
        /// </summary>
        [ForeignKey("EmailMessageId")]
        public EmailMessage EmailMessage { get; set; }

        /// <summary>
        /// The primary key of the email message that this attachment is attached to.
        /// </summary>
        public int EmailMessageId { get; set; }

        /// <summary>
        /// Name of the file that is attached. This is just the name of the file, and not the file path.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The actual file that is attached.
        /// </summary>
        public byte[] File { get; set; }
    }
}
