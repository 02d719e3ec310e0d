/*
 * An email attachment as a file name plus its raw bytes.
 */
namespace Jalranor.Common.Models
{
    public class EmailAttachmentModel
    {
        public string FileName { get; set; }
        public byte[] File { get; set; }
    }
}
