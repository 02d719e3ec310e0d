/*
 * Holds one contestant row of an unpaid fees report. Each row carries the organization, member
 * identity and card prefix/number, events entered, the fee amount, and flags for office payment
 * and competing.
 */
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class UnpaidFeesData
    {
        public OrganizationIds OrganizationId { get; set; }

        public string OrganizationName { get; set; }

        public int MemberId { get; set; }

        public string ContestantName { get; set; }

        public string LegacyPrefix { get; set; }

        public int MemberNumber { get; set; }

        public string Events { get; set; }

        public decimal Fees { get; set; }

        public bool PaidAtOffice { get; set; }

        public bool Competed { get; set; }
    }
}
