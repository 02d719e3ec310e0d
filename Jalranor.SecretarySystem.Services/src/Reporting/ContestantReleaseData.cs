/*
 * Carries one released contestant's event, membership and turnout fields for a release listing,
 * with a display name built from the name parts.
 */
namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class ContestantReleaseData
    {
        public string EventCode { get; set; }
        public string EventName { get; set; }
        public int? MembershipNumber { get; set; }
        public string MembershipCD { get; set; }
        public string TurnoutDesc { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string NickName { get; set; }

        public string ContestantName
        {
            get
            {
                // When both names are empty, the placeholder is returned. A nickname, when
                // present, replaces the first name, giving "Last, Nick" rather than "Last, First".
                if (string.IsNullOrEmpty(LastName) && string.IsNullOrEmpty(FirstName))
                { return "*** None ***"; }
                else if (!string.IsNullOrEmpty(NickName))
                { return $"{LastName}, {NickName}"; }
                else { return $"{LastName}, {FirstName}"; }
            }
        }
    }
}
