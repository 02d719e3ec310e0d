/*
 * Keeps outgoing email in a local database queue and forwards it to a notification web API in the
 * background. QueueEmail turns the model into an entity, joins the recipients into one
 * comma-separated string, saves it and starts a send pass. A static semaphore lets only one pass
 * run at a time across all instances. Each pass posts every queued message and deletes it only
 * after the post succeeds, so failed messages stay queued for a later pass.
 */
using Jalranor.Common.Logging;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    public class NotificationService : ServiceBase, INofiticationService
    {
        public NotificationService(INotificationApiClient notificationApiClient)
        {
            this.NotificationApiClient = notificationApiClient;
        }

        private INotificationApiClient NotificationApiClient { get; set; }

        /// <summary>
        /// Static with a count of one, so a new pass waits for the running one to finish instead of
        /// overlapping it.
        /// </summary>
        private static readonly SemaphoreSlim SendPassGate = new SemaphoreSlim(1, 1);
        private static readonly object EmailQueueLock = new object();

        private async Task RunSendPass()
        {
            await SendPassGate.WaitAsync();
            try
            {
                await SendQueuedEmailsInternal();
            }
            finally
            {
                SendPassGate.Release();
            }
        }
        public async Task QueueEmail(EmailMessageModel message)
        {
            var entity = message.Copy<EmailMessageModel, EmailMessage>(true);
            entity.Attachments = message.Attachments.Select(a => a.Copy<EmailAttachmentModel, EmailAttachment>(true)).ToList();
            entity.Recipients = string.Join(",", message.Recipients.Select(r => r.EmailAddress).ToArray());

            var uow = UnitOfWork;
            uow.EmailMessages.Add(entity);
            await uow.SaveChangesAsync(default(CancellationToken));

            SendQueuedEmails();
        }

        public void SendQueuedEmails()
        {
            // Returns at once and never awaits the pass, so the caller does not see whether
            // sending succeeded.
            Task.Run(new Func<Task>(RunSendPass));
        }

        private async Task SendQueuedEmailsInternal()
        {
            // With no network the pass ends early and leaves the messages queued.
            if (!NetworkInterface.GetIsNetworkAvailable()) return;

            var lockObject = EmailQueueLock;
            var uow = UnitOfWork;

            foreach (var email in await uow.EmailMessages.ToListAsync())
            {
                try
                {
                    var model = email.Copy<EmailMessage, EmailMessageModel>(true);
                    // Reverses the join done in QueueEmail: "a@x,b@y" becomes two recipient
                    // models.
                    model.Recipients = email.Recipients.Split(',').Select(r => new EmailRecipientModel() { EmailAddress = r }).ToList();
                    model.Attachments = email.Attachments.Select(a => a.Copy<EmailAttachment, EmailAttachmentModel>(true)).ToList();

                    NotificationApiClient.PostSendEmailMessage(model);
                    lock (lockObject)
                    {
                        uow.EmailMessages.Remove(email);
                        uow.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    // A failed message is logged, stays queued and the loop goes on to the next
                    // one.
                    LoggerService.Instance.Error(ex, "Error sending email", email);
                }
            }
        }
    }
}
