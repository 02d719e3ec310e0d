/*
 * One credit-due report row per contestant and organization. It holds fees, payments, cash back,
 * mount money and credits, plus flags for competed, paid and the check destination. Nothing is
 * derived here, so Credits must be supplied by the caller.
 */
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class CreditDueData
    {
        public OrganizationIds OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public int MemberId { get; set; }
        public string ContestantName { get; set; }
        public string LegacyPrefix { get; set; }
        public int MemberNumber { get; set; }
        public string Events { get; set; }
        public decimal Fees { get; set; }
        public decimal Payments { get; set; }
        public decimal Cashback { get; set; }
        public decimal MountMoney { get; set; }
        public bool Competed { get; set; }
        public bool Paid { get; set; }
        public bool CheckToJALRANOR { get; set; }
        public decimal Credits { get; set; }
    }
}
