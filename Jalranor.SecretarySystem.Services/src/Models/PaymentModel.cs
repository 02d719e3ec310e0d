/*
 * Carries a payment for one contestant's fee at a rodeo. PaymentType is plain text here, not the
 * enum used by Payment entities.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class PaymentModel
    {
        public int RodeoId { get; set; }
        public int ContestantId { get; set; }
        public string PaymentType { get; set; }
        public string Comment { get; set; }
        public int FeeId { get; set; }
    }
}
