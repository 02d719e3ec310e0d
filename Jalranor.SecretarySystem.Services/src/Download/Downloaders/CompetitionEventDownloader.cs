/*
 * Copies competition-event records from the external source into the local store for the
 * destination rodeo. It names the rodeo, event, team and competition downloaders as its
 * dependencies. After the base mapping, Process sets the local rodeo id and translates the
 * source's competition id, a central id, into the local CompetitionId through a cached list of
 * competitions. It also copies the event id and the completion flag. When a batch ends,
 * FinalProcessing asks RodeoService whether the rodeo is complete, then hands over to the base
 * class.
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
    public class CompetitionEventDownloader : DownloaderBase<CompetitionEventModel, CompetitionEvent>
    {
        /// <summary>
        /// Cache of local competitions for the destination rodeo, filled lazily by
        /// EnsureReferenceDataLoadedAsync and searched by ZensavanId in Process.
        /// </summary>
        public List<Competition> Competitions { get; set; }

        public CompetitionEventDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ICompetitionEventService competitionEventService, ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            DeleteRecords = true;
            CompetitionEventService = competitionEventService;
            // Kept here as well as in the base class so FinalProcessing can build a RodeoService
            // with it.
            DownloadApiClient = downloadApiClient;
        }

        public override List<Type> GetDependencies()
        {
            return new List<Type> {
                typeof(RodeoDownloader),
                typeof(EventDownloader),
                typeof(TeamDownloader),
                typeof(CompetitionDownloader)
            };
        }

        private IDownloadApiClient DownloadApiClient { get; }
        private ICompetitionEventService CompetitionEventService { get; }

        private async Task EnsureReferenceDataLoadedAsync()
        {
            // The cache counts as loaded only when it holds rows, so a query that finds no
            // competitions runs again for the next item.
            if (Competitions == null || !Competitions.Any())
            {
                //filter the ZensavanKeys so we only get the ids that we need
                var ids = SourceItems.Where(e => e.CompetitionId != 0).Select(e => e.CompetitionId)?.ToList() ?? new List<int>();
                // Source CompetitionId values are central ids, so they are matched against
                // ZensavanId rather than CompetitionId. Example: source ids [0, 41, 41] become
                // [41, 41] and select the destination-rodeo competition whose ZensavanId is 41.
                var competitions = await UnitOfWork.Competitions.AsNoTracking().Where(m => m.RodeoId == DestinationRodeoId && ids.Contains(m.ZensavanId))
                                       .ToListAsync();

                Competitions = competitions;
            }
        }

        protected override async Task FinalProcessing(IList<CompetitionEvent> destinationItems)
        {
            if (destinationItems != null && destinationItems.Any())
            {
                var rodeoService = new RodeoService(DownloadApiClient, CompetitionEventService);
                // Only the first item's RodeoId is passed, since Process gives items the same
                // DestinationRodeoId when it has a value; the call's result is not used here.
                await rodeoService.IsRodeoComplete(destinationItems.First().RodeoId);
            }
            await base.FinalProcessing(destinationItems);
        }

        protected override DownloadAction DownloadAction => DownloadAction.CompetitionEvent;
        protected override RestoreAction RestoreAction => RestoreAction.CompetitionEvent;

        protected override int GetPrimaryKey(CompetitionEvent item)
        {
            return item.CompetitionEventId;
        }

        protected override Expression<Func<CompetitionEvent, bool>> GetDestinationCriteria()
        {
            return e => e.RodeoId == DestinationRodeoId;
        }

        protected override Expression<Func<CompetitionEvent, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.CompetitionEventId);
            }

            return c => DeleteRecords;
        }

        protected override Func<CompetitionEvent, bool> GetDestinationItemExpression(CompetitionEventModel source)
        {
            // There is no fallback match as for competitions, so a local row with ZensavanId 0
            // pairs only with a source whose ZensavanId is also 0.
            return d => d.RodeoId == DestinationRodeoId && d.ZensavanId == source.ZensavanId;
        }

        protected override async Task<DownloaderResult> Process(CompetitionEventModel source, CompetitionEvent destination)
        {
            var retval = await base.Process(source, destination);
            try
            {
                await EnsureReferenceDataLoadedAsync();

                var rodeoId = DestinationRodeoId;
                if (rodeoId.HasValue)
                {
                    destination.RodeoId = rodeoId.Value;
                }

                // When no cached competition has that central id, CompetitionId keeps the value
                // the base mapping left, and the item is not marked failed.
                var competition = Competitions?.FirstOrDefault(c => c.ZensavanId == source.CompetitionId);
                if (competition != null)
                {
                    destination.CompetitionId = competition.CompetitionId;
                }

                // EventId is copied unchanged, with no local lookup like the one used for the
                // competition.
                destination.EventId = source.EventId;
                destination.AllRidesComplete = source.AllRidesComplete;

            }
            catch (Exception e)
            {
                retval.Success = false;
                retval.ErrorMessage = "CompetitionEventDownloader: " + e.Message;
            }
            return retval;
        }

        public override bool AppliesTo(DownloadType type)
        {
            var retval = type == DownloadType.ExternalToLocal;
            return retval;
        }
    }
}
