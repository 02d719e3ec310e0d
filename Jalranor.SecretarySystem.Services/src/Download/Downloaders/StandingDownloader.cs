/*
 * Downloads standings for the destination rodeo, matching each source row to a local one by member
 * ZensavanPersonId plus season, type, event, circuit and tour. Process runs the base step, then
 * resolves the local member id from a Members cache that is loaded once for all member ids in
 * SourceItems. Rows are deleted only on restore or when the destination rodeo's type passes
 * IsWorldStandingsFinals. It runs for plain downloads and for world standings finals downloads.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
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
    public class StandingDownloader : DownloaderBase<StandingsModel, Standing>
    {
        /// <summary>
        /// Public cache of local members; reloaded only while null or empty.
        /// </summary>
        public List<Member> Members { get; set; }

        public StandingDownloader(ISecretarySystemUnitOfWork unitOfWork,
            IDownloadApiClient downloadApiClient,
            ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.Standing;
        protected override RestoreAction RestoreAction => RestoreAction.Standing;

        public override List<Type> GetDependencies()
        {
            return new List<Type>() { typeof(RodeoDownloader), typeof(MemberDownloader), typeof(EventDownloader),  typeof(RodeoSeasonDownloader) };
        }

        protected override int GetPrimaryKey(Standing item)
        {
            return item.StandingId;
        }

        protected override Expression<Func<Standing, bool>> GetDestinationCriteria()
        {
            // Copying the rodeo id into a local means the expression captures that local rather
            // than reading the property when the query runs.
            int? rodeoId = DestinationRodeoId;
            return c => c.RodeoId == rodeoId;
        }

        protected override IQueryable<Standing> GetDestinationItemsSet()
        {
            // Member is included because the in-memory match reads d.Member.ZensavanPersonId.
            return base.GetDestinationItemsSet()
                .Include(x => x.Member)
                .Include(x => x.RodeoSeason);
        }

        protected override Func<Standing, bool> GetDestinationItemExpression(StandingsModel source)
        {
            // Matches on the member's ZensavanPersonId plus season, standing type, event, circuit and
            // tour, so two rows differing in any of these stay separate.
            return d => d.Member.ZensavanPersonId == source.MemberId &&
                    d.RodeoSeasonId == source.RodeoSeasonId &&
                    d.StandingTypeId == source.StandingTypeId &&
                    d.EventId == source.EventId &&
                    d.CircuitId == source.CircuitId &&
                    d.TourId == source.TourId;
        }

        protected override Expression<Func<Standing, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // Outside a restore, a rodeo that is not world standings finals deletes nothing.
            if (!isRestore && !IsWorldStandingsFinals())
            {
                return c => false;
            }

            // The else branch is reached only when not restoring and DeleteRecords is false, so
            // its predicate also deletes nothing.
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.StandingId);
            }
            else
            {
                return c => DeleteRecords;
            }
        }

        protected override async Task<DownloaderResult> Process(StandingsModel source, Standing destination)
        {
            var retval = await base.Process(source, destination);

            var destinationRodeoId = DestinationRodeoId;

            try
            {
                await EnsureReferenceDataLoadedAsync();
                // Assigned even when null, unlike the overrides downloader, which skips a null
                // rodeo id.
                destination.RodeoId = destinationRodeoId;
                // A source MemberId with no local member of that ZensavanPersonId in the rodeo
                // resolves to 0; ReturnValue -99 marks this while Success stays as the base left
                // it.
                destination.MemberId = Members.FirstOrDefault(m => m.ZensavanPersonId == source.MemberId)?.MemberId ?? 0;
               
                if (destination.MemberId == 0)
                {
                    retval.ReturnValue = -99;
                }
            }
            catch (Exception exception)
            {
                retval.Success = false;
                retval.ErrorMessage = $"StandingDownloader: {exception.Message}";
            }

            return retval;
        }

        private async Task EnsureReferenceDataLoadedAsync()
        {
            if (Members == null || !Members.Any())
            {
                // Zero member ids are skipped, and the query is limited to members of the
                // destination rodeo; if nothing matches, Members stays empty and the query reruns
                // for the next item.
                var memberIds = SourceItems.Where(e => e.MemberId != 0).Select(e => e.MemberId);
                var list = await UnitOfWork.Members.AsNoTracking()
                    .Where(m => memberIds.Contains(m.ZensavanPersonId) && m.RodeoId == DestinationRodeoId).ToListAsync();

                Members = list;
            }
        }

        public override bool AppliesTo(DownloadType type)
        {
            return  type == DownloadType.Download || type == DownloadType.WorldStandingsFinals;
        }

        private bool IsWorldStandingsFinals()
        {
            int? rodeoId = DestinationRodeoId;
            // A synchronous query on each call; a missing rodeo yields the default type id, and
            // IsWorldStandingsFinals decides on that value.
            var rodeoType = UnitOfWork.Rodeos.AsNoTracking().Where(r => r.RodeoId == rodeoId).Select(r => r.RodeoTypeId).FirstOrDefault();
            return rodeoType.IsWorldStandingsFinals();
        }
    }
}
