/*
 * Downloads events for full downloads only, declaring RodeoDownloader as its dependency. Every
 * local event is a match candidate, and because DeleteRecords is false, unmatched events are
 * selected for deletion only on a restore.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class EventDownloader : DownloaderBase<EventModel, Event>
    {
        public EventDownloader(
            ISecretarySystemUnitOfWork unitOfWork,
            IDownloadApiClient downloadApiClient,
            ILogWebApiClient logWebApiClient
            ) : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            DeleteRecords = false;
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type> {
                typeof(RodeoDownloader),
            };
        }

        protected override DownloadAction DownloadAction => DownloadAction.Event;
        /// <summary>
        /// Restore uses RestoreAction.Event, so AppliesToRestore returns true.
        /// </summary>
        protected override RestoreAction RestoreAction => RestoreAction.Event;

        protected override int GetPrimaryKey(Event item)
        {
            return (int)item.EventId;
        }

        protected override Expression<Func<Event, bool>> GetDestinationCriteria()
        {
            return m => true;
        }

        /// <summary>
        /// On a restore this selects the events whose EventId is among the unmatched keys.
        /// Otherwise it selects nothing, since DeleteRecords is false.
        /// </summary>
        protected override Expression<Func<Event, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || DeleteRecords)
            {
                List<int> ids = GetRestoreItemsToDeleteCriteria();

                return c => ids.Contains((int)c.EventId);
            }
            else
            {
                return c => DeleteRecords;
            }
        }

        protected override Func<Event, bool> GetDestinationItemExpression(EventModel source)
        {
            // Events match on EventId and not ZensavanId, so a source EventId must equal the local key
            // for an update to happen.
            return m => m.EventId == source.EventId;
        }

        /// <summary>
        /// Partial downloads skip events.
        /// </summary>
        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.Full;
        }
    }
}
