/*
 * Declares two email calls: an async QueueEmail taking an EmailMessageModel and a synchronous
 * SendQueuedEmails.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{

    public interface INofiticationService
    {
        Task QueueEmail(EmailMessageModel message);

        void SendQueuedEmails();
    }
}
