/*
 * Copies replacement contestant records into the local store for one rodeo. The shared download
 * base runs the general flow, and this class adds the rodeo scope, the primary key, the delete
 * criteria and the member mapping. Each Process call lets the base handle the item first, then
 * loads local members once for all source items and maps the item's person to a local MemberId. It
 * runs for datafile and event downloads, and rodeos and members are loaded before it.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class ReplacementContestantDownloader : DownloaderBase<ReplacementContestantModel, ReplacementContestant>
    {
        public ReplacementContestantDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient) : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
        }

        /// <summary>
        /// These two values tell the base which remote action to request for download and for
        /// restore.
        /// </summary>
        protected override DownloadAction DownloadAction => DownloadAction.ReplacementContestant;
        protected override RestoreAction RestoreAction => RestoreAction.ReplacementContestant;
        public List<Member> Members { get; set; }
        public override List<Type> GetDependencies()
        {
            // table dependencies - tables that need to be load first
            return new List<Type>
            {
                typeof(RodeoDownloader),
                typeof(MemberDownloader)
            };
        }

        public override bool AppliesTo(DownloadType type)
        {
            // Other download types skip this downloader.
            return type == DownloadType.Datafile || type == DownloadType.Event;
        }

        protected override int GetPrimaryKey(ReplacementContestant item)
        {
            return item.ReplacementContestantId;
        }

        protected override Expression<Func<ReplacementContestant, bool>> GetDestinationCriteria()
        {
            // Destination rows are limited to the current destination rodeo.
            return c => c.RodeoId == DestinationRodeoId;
        }

        protected override Expression<Func<ReplacementContestant, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // Return all replacement contestants for a restore
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                // On restore, or when DeleteRecords is set, rows are deleted by the IDs the base
                // gathers.
                return c => ids.Contains(c.ReplacementContestantId);
            }
            // This branch is reached only when DeleteRecords is false, so the criteria then
            // matches no rows.
            return c => DeleteRecords;
        }

        protected override IQueryable<ReplacementContestant> GetDestinationItemsSet()
        {
            // Existing destination rows are loaded together with their Member.
            return base.GetDestinationItemsSet().Include(x => x.Member);
        }

        protected override async Task<DownloaderResult> Process(ReplacementContestantModel source, ReplacementContestant destination)
        {
            DownloaderResult result = await base.Process(source, destination);

            try
            {
                await EnsureReferenceDataLoadedAsync();

                // With no destination rodeo, RodeoId keeps whatever value the base gave it.
                if (DestinationRodeoId.HasValue)
                {
                    destination.RodeoId = DestinationRodeoId.Value;
                }
                // The source MemberId holds the remote person ID and is compared to ZensavanPersonId;
                // an unmatched person maps to 0.
                destination.MemberId = Members.FirstOrDefault(m => m.ZensavanPersonId == source.MemberId)?.MemberId ?? 0;
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Error(LogTaskType.Download, ex, "Error processing Replacement Contestants");
                result.Success = false;
                // A failure is logged and returned as an unsuccessful result instead of thrown,
                // with a message such as "ReplacementContestantDownloader: <message>".
                result.ErrorMessage = GetType().Name + ": " + ex.Message;
            }

            return result;
        }

        private async Task EnsureReferenceDataLoadedAsync()
        {
            // Members are cached across items. An empty result is queried again on the next call,
            // because Any() is false.
            if (Members == null || !Members.Any())
            {
                // Person IDs of 0 are excluded, and matches are limited to the destination rodeo.
                var ids = SourceItems.Where(e => e.MemberId != 0).Select(e => e.MemberId).ToList() ?? new List<int>();
                var members = UnitOfWork.Members.AsNoTracking().Where(m => ids.Contains(m.ZensavanPersonId) && m.RodeoId == DestinationRodeoId).ToListAsync();
                Members = await members;
            }
        }
    }
}
