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
    /// Downloads added winnings for a rodeo and links each one to a local member by its central
    /// person id.
    /// </summary>
    public class AddedWinningsDownloader : DownloaderBase<AddedWinningsModel, AddedWinnings>
    {
        public AddedWinningsDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logApiClient)
            : base(unitOfWork, downloadApiClient, logApiClient)
        {
            // Added Winnings needs a special structure that mimics DeleteRecords/SourceItems because
            // we don't collect the Added Winnings for each Rodeo; instead, we purge all Added Winnings that are not
            // in the set of new ones for each Rodeo. So we bypass the built-in deletion logic and send all Added Winnings
            // for the Rodeo, then delete the unmatched ones from the local database.
            DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.Winnings;
        protected override RestoreAction RestoreAction => RestoreAction.AddedWinnings;

        /// <summary>
        /// Rodeos, members and events must be downloaded first, since the rodeo id and member
        /// lookup depend on them.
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

        protected override int GetPrimaryKey(AddedWinnings item)
        {
            return item.AddedWinningsId;
        }

        protected override Expression<Func<AddedWinnings, bool>> GetDestinationCriteria()
        {
            // this downloader should only retrieve records for the current rodeo (i.e. ignore the zensavanRodeoId)
            // This is because we retrieve all records for the rodeo and then delete them one by one for not being present
            // in the web service set - to preserve compatibility with previously-active records.

            return c => c.RodeoId == DestinationRodeoId;
        }

        protected override Expression<Func<AddedWinnings, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // With DeleteRecords set in the constructor this branch is always taken, so deletion
            // is driven by the ids the base class reports as unmatched.
            if (isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();

                return c => ids.Contains(c.AddedWinningsId);
            }

            return c => DeleteRecords;
        }

        protected override async Task<DownloaderResult> Process(AddedWinningsModel source, AddedWinnings destination)
        {
            // do standard download procedure steps (map fields)
            var retval = await base.Process(source, destination);

            var rodeoId = DestinationRodeoId;

            try
            {
                // Loaded lazily on the first processed item, so SourceItems must already hold the
                // full download set at that point.
                await EnsureReferenceDataLoadedAsync();

                if (rodeoId.HasValue)
                {
                    // With no destination rodeo the record keeps whatever RodeoId it already had.
                    destination.RodeoId = rodeoId.Value;
                }

                // MemberId stays null when no local member matches, unlike aggregate data, which
                // stores 0.
                destination.MemberId = Members.FirstOrDefault(m => m.ZensavanPersonId == source.MemberId)?.MemberId;
            }
            catch (Exception ex)
            {
                retval.Success = false;
                retval.ErrorMessage = "AddedWinningsDownloader: " + ex.Message;
            }

            return retval;
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.All;
        }

        public List<Member> Members { get; set; }

        #endregion

        #region private methods

        private async Task EnsureReferenceDataLoadedAsync()
        {
            // An empty list is reloaded on every item, so a rodeo with no matching members queries
            // the database once per record.
            if (Members == null || !Members.Any())
            {
                var memberIds = SourceItems.Where(e => e.MemberId != 0).Select(e => e.MemberId);
                // Members are restricted to the destination rodeo, because the same person id can
                // exist under several rodeos.
                var memberRefs = await UnitOfWork.Members.AsNoTracking().Where(m => memberIds.Contains(m.ZensavanPersonId) && m.RodeoId == DestinationRodeoId).ToListAsync();

                Members = memberRefs;
            }
        }

        #endregion
    }
}
