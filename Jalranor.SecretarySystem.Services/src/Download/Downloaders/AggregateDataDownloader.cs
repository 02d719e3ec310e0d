using Jalranor.Common.Enum;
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
    /// <summary>
    /// Downloads aggregate member data for the current rodeo, replacing the local set on each
    /// download.
    /// </summary>
    public class AggregateDataDownloader : DownloaderBase<AggregateDataModel, AggregateData>
    {
        public AggregateDataDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logApiClient)
            : base(unitOfWork, downloadApiClient, logApiClient)
        {
            // this downloader deletes ALL Aggregate Data for the current Rodeo because the data is always sent as new
            // from the webservice.
            DeleteRecords = true;
        }

        public List<Member> Members { get; set; }

        protected override DownloadAction DownloadAction => DownloadAction.Winnings;
        protected override RestoreAction RestoreAction => RestoreAction.AggregateData;

        /// <summary>
        /// Members and events must exist locally before aggregate rows can be linked to them.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type> {
                typeof(RodeoDownloader),
                typeof(MemberDownloader),
                typeof(EventDownloader),
            };
        }

        #region overrides

        protected override int GetPrimaryKey(AggregateData item)
        {
            return item.AggregateDataId;
        }

        protected override Expression<Func<AggregateData, bool>> GetDestinationCriteria()
        {
            // this downloader should only retrieve records for the current rodeo (i.e. ignore the zensavanRodeoId)
            // This is because we retrieve all records for the rodeo and then delete them in bulk (also for the rodeo)
            // since all records from the web service are new each time.

            return c => c.RodeoId == DestinationRodeoId;
        }

        protected override Expression<Func<AggregateData, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();

                return c => ids.Contains(c.AggregateDataId);
            }

            return c => DeleteRecords;
        }

        protected override async Task<DownloaderResult> Process(AggregateDataModel source, AggregateData destination)
        {
            // do standard download procedure steps (map fields)
            var retval = await base.Process(source, destination);

            var rodeoId = DestinationRodeoId;

            try
            {
                await EnsureReferenceDataLoadedAsync();

                if (rodeoId.HasValue)
                {
                    destination.RodeoId = rodeoId.Value;
                }

                // An unmatched member is stored as 0 rather than null, so the MemberId column must
                // accept that value.
                destination.MemberId = Members.FirstOrDefault(m => m.ZensavanPersonId == source.MemberId)?.MemberId ?? 0;
            }
            catch (Exception e)
            {
                retval.Success = false;
                retval.ErrorMessage = "AggregateDataDownloader: " + e.Message;
            }

            return retval;
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.All;
        }

        private async Task EnsureReferenceDataLoadedAsync()
        {
            // Also reloads whenever the cached list is empty, which repeats the query per item
            // when no members match.
            if (Members == null || !Members.Any())
            {
                var memberIds = SourceItems.Where(e => e.MemberId != 0).Select(e => e.MemberId);
                var memberRefs = await UnitOfWork.Members.AsNoTracking().Where(m => memberIds.Contains(m.ZensavanPersonId) && m.RodeoId == DestinationRodeoId).ToListAsync();

                Members = memberRefs;
            }
        }

        #endregion
    }
}
