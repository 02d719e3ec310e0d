/*
 * Plain holder for one contract person's type, membership number and code, and name on a report.
 */
namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class ContractPersonnelData
    {
        public string ContractorType { get; set; }
        public string MembershipNumber { get; set; }
        public string MembershipCD { get; set; }
        public string ContractorName { get; set; }
    }
}
