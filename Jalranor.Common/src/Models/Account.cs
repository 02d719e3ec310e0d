/*
 * Holds a member's sign-in name, optional member number, credential strings and independent role
 * flags as plain settable properties. MemberNumber is nullable, so an account can have none, and
 * any combination of flags may be set.
 */
namespace Jalranor.Common.Models
{
    /// <summary>
    /// Member authentication information and credentials.
    /// </summary>
    public class Account
    {
        public string UserName { get; set; }

        public int? MemberNumber { get; set; }

        public bool IsSecretary { get; set; }
        public bool IsStaff { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsSecSysAdmin { get; set; }
        public bool IsSecretaryTester { get; set; }
        public bool IsSecretaryPowerUser { get; set; }
        public string Password { get; set; }
        public string Salt { get; set; }
        public string AccessToken { get; set; }
        public string RequestKey { get; set; }

        public bool IsGuest { get; set; }
    }
}
