/*
 * Sends an email message model by posting it to the score service's notification email endpoint. A
 * failed response is raised as the exception that response carries.
 */
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;


namespace Jalranor.SecretarySystem.Services.WebApi
{
    public class NotificationApiClient : WebApiServiceBase, INotificationApiClient
    {
        protected override string ServiceUrl => Jalranor.Common.Util.Settings.ScoreServiceUrl;

        public void PostSendEmailMessage(EmailMessageModel model)
        {
            var response = WebApiHelper.Post(ServiceUrl + "/api/notification/email", model);
            if (!response.Success)
            {
                throw response.Exception;
            }
        }
    }
}
