/*
 * Copies competition-event-flow records from the external source into the local store for the
 * destination rodeo; each record holds a competition flow id and a competition event id. These
 * rows reach their rodeo only through CompetitionEvent, so both the destination query and the
 * ZensavanId match go through that navigation. Process runs the base mapping, fills cached lists
 * once per instance and translates the source's central flow and event ids into local keys. An
 * item with either reference unresolved is reported as failed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Download.Common;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class CompetitionEventFlowDownloader : DownloaderBase<CompetitionEventFlowModel, CompetitionEventFlow>
    {
        public CompetitionEventFlowDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.CompetitionEventFlow;
        protected override RestoreAction RestoreAction => RestoreAction.CompetitionEventFlow;

        protected override int GetPrimaryKey(CompetitionEventFlow item)
        {
            return item.CompetitionEventFlowId;
        }

        protected override Expression<Func<CompetitionEventFlow, bool>> GetDestinationCriteria()
        {
            return c => c.CompetitionEvent.RodeoId == DestinationRodeoId;
        }

        protected override IQueryable<CompetitionEventFlow> GetDestinationItemsSet()
        {
            // GetDestinationItemExpression is a delegate run on loaded rows and reads
            // d.CompetitionEvent.RodeoId, so the navigation is included to be present on those
            // rows.
            return base.GetDestinationItemsSet().Include(r => r.CompetitionEvent);
        }

        protected override Expression<Func<CompetitionEventFlow, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.CompetitionEventFlowId);
            }

            return c => DeleteRecords;
        }

        protected override Func<CompetitionEventFlow, bool> GetDestinationItemExpression(CompetitionEventFlowModel source)
        {
            return d => d.CompetitionEvent.RodeoId == DestinationRodeoId && d.ZensavanId == source.ZensavanId;
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type> {typeof(RodeoDownloader), typeof(CompetitionEventDownloader), typeof(CompetitionFlowDownloader) };
        }

        protected override async Task<DownloaderResult> Process(CompetitionEventFlowModel source, CompetitionEventFlow destination)
        {
            // Process has no try block, so lookup or query exceptions propagate to the caller
            // instead of becoming a failed result.
            var error = false;
            var retval = await base.Process(source, destination);
            await EnsureReferenceDataLoadedAsync();

            // Both lookups run regardless of each other, and an unresolved id leaves the base
            // mapping's value in place.
            var competitionFlow = CompetitionFlows.FirstOrDefault(c => c.ZensavanId == source.CompetitionFlowId);

            if (competitionFlow != null)
            {
                destination.CompetitionFlowId = competitionFlow.CompetitionFlowId;
            }
            else
            {
                error = true;
            }

            var competitionEvent = CompetitionEvents.FirstOrDefault(c => c.ZensavanId == source.CompetitionEventId);

            if (competitionEvent != null)
            {
                destination.CompetitionEventId = competitionEvent.CompetitionEventId;
            }
            else
            {
                error = true;
            }

            if (error)
            {
                // error is true here, so Success becomes false; the message does not say which
                // reference was missing.
                retval.Success = !error;
                retval.ErrorMessage = "CompetitionEventFlowDownloader failed.  CompetitionFlow or CompetitionEvent is null";
            }
            return retval;
        }

        public override bool AppliesTo(DownloadType type)
        {
            var retval = type == DownloadType.ExternalToLocal;
            return retval;
        }

        public List<CompetitionFlow> CompetitionFlows { get; set; }
        public List<CompetitionEvent> CompetitionEvents { get; set; }
        public List<EventConfiguration> EventConfigurations { get; set; }

        /// <summary>
        /// Each list is filled only while null or empty, so a query that returns no rows is
        /// repeated on the next call. Flows and events are limited to the destination rodeo and to
        /// the central ids the source items reference; event configurations cover the whole rodeo.
        /// </summary>
        private async Task EnsureReferenceDataLoadedAsync()
        {
            if (CompetitionFlows == null || !CompetitionFlows.Any())
            {
                //filter the ZensavanKeys so we only get the ids that we need
                var ids = SourceItems.Where(e => e.CompetitionFlowId != 0).Select(e => e.CompetitionFlowId)?.ToList() ?? new List<int>();
                // Example: source flow ids [0, 12, 15] become [12, 15], fetching the destination
                // rodeo's local flows whose ZensavanId is 12 or 15.
                var competitionFlows = await UnitOfWork.CompetitionFlows.AsNoTracking().Where(m => m.RodeoId == DestinationRodeoId && ids.Contains(m.ZensavanId))
                                       .ToListAsync();

                CompetitionFlows = competitionFlows;
            }

            if (CompetitionEvents == null || !CompetitionEvents.Any())
            {
                var ids = SourceItems.Where(e => e.CompetitionEventId != 0).Select(e => e.CompetitionEventId);
                var competitionEvents = await UnitOfWork.CompetitionEvents.AsNoTracking().Where(m => m.RodeoId == DestinationRodeoId && ids.Contains(m.ZensavanId))
                                       .ToListAsync();

                CompetitionEvents = competitionEvents;
            }

            if (EventConfigurations == null || !EventConfigurations.Any())
            {
                var existingEventConfigurations = await UnitOfWork.EventConfigurations.AsNoTracking().Where(m => m.RodeoId == DestinationRodeoId).ToListAsync();
                EventConfigurations = existingEventConfigurations;
            }
        }

        protected override async Task FinalProcessing(IList<CompetitionEventFlow> destinationItems)
        {
            await base.FinalProcessing(destinationItems);
        }

        /// <summary>
        /// Deletes every EventEntry of the given competition event and saves at once; the returned
        /// task completes when the save does.
        /// </summary>
        private Task RemoveSlackRecords(CompetitionEvent competitionEvent)
        {
            var eventEntries = UnitOfWork.EventEntries.Where(e => e.CompetitionEventId == competitionEvent.CompetitionEventId);
            UnitOfWork.EventEntries.RemoveRange(eventEntries);
            return UnitOfWork.SaveChangesAsync();
        }
        private Task SetFeaturedContestants(CompetitionEvent competitionEvent)
        {
            // memberIds stays a query and is composed into the next one, so the database resolves
            // the member list as a subquery.
            var memberIds = UnitOfWork.EventEntries.Where(e => e.CompetitionEventId == competitionEvent.CompetitionEventId).Select(e => e.MemberId);
            // Selects entries of the same EventId in any competition event, the given one
            // included, for members entered in it. Example: member 7, entered here and in another
            // competition event of that event, gets both entries flagged. These entries are
            // tracked, so the save writes the flags.
            var featuredIds = UnitOfWork.EventEntries.Where(e => e.CompetitionEvent.EventId == competitionEvent.EventId && memberIds.Contains(e.MemberId));
            foreach (var ee in featuredIds)
            {
                ee.IsFeatured = true;
            }
            return UnitOfWork.SaveChangesAsync();
        }
    }
}
