/*
 * Declares one synchronous, void call that posts an EmailMessageModel.
 */
using Jalranor.Common.Models;

namespace Jalranor.SecretarySystem.Services.Contracts.WebApi
{
    public interface INotificationApiClient
    {
        void PostSendEmailMessage(EmailMessageModel model);
    }
}
