using Jalranor.Common.Models;

namespace Jalranor.SecretarySystem.Client.Events
{
    /// <summary>
    /// Published when a user signs in or out.
    /// </summary>
    public class UserChangedEvent
    {
        public UserChangedEvent(Account payload)
        {
            Payload = payload;
        }

        /// <summary>
        /// The user now signed in, or null after a logout.
        /// </summary>
        public Account Payload { get; }
    }
}
