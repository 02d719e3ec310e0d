/*
 * One email recipient as an address and a display name.
 */
namespace Jalranor.Common.Models
{
    public class EmailRecipientModel
    {
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
    }
}
