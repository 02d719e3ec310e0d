/*
 * Identifies a payment to void by its id, together with comments that go with it.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class VoidPaymentModel
    {
        public int PaymentId { get; set; }
        public string Comments { get; set; }
    }
}
