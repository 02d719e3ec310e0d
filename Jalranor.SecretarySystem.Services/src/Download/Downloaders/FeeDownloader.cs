/*
 * Turns downloaded fee models into local Fee rows for the destination rodeo and links each row to
 * a local member. The member is found by comparing the source PersonId with the members' ZENSAVAN
 * person id. Those members are loaded once per downloader, limited to persons that appear in
 * SourceItems and belong to the destination rodeo. On runs that are not restores, the final step
 * sets InitialEntries on each of the rodeo's event configurations. The value is the number of
 * newly added early-entry fees for that configuration's event.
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
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    public class FeeDownloader : DownloaderBase<FeeModel, Fee>
    {
        public FeeDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Both delete flags are switched on, so GetItemsToDeleteCriteria takes its id-list
            // branch on every run, not only on restores.
            this.DeleteRecords = true;
            this.DeleteBeforeDownload = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.Fee;
        protected override RestoreAction RestoreAction => RestoreAction.Fee;

        public List<Member> Members { get; set; }

        #region Entity Specific Overrides

        protected override int GetPrimaryKey(Fee item)
        {
            return item.FeeId;
        }

        protected override Expression<Func<Fee, bool>> GetDestinationCriteria()
        {
            return f => f.RodeoId == this.DestinationRodeoId;
        }

        /// <summary>
        /// When the id-list branch is skipped, the returned predicate reads DeleteRecords at
        /// evaluation time, so it matches either every fee or none.
        /// </summary>
        protected override Expression<Func<Fee, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || this.DeleteRecords)
            {
                var ids = this.GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.FeeId);

            }
            return c => DeleteRecords;
        }
        /// <summary>
        /// Fee rows refer to the rodeo, member, fee code, event, entry and configuration data named
        /// here, and Process expects the rodeo's members to be present locally.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type>
            {
                typeof(RodeoDownloader),
                typeof(MemberDownloader),
                typeof(FeeCodeDownloader),
                typeof(EventDownloader),
                typeof(EventEntryDownloader),
                typeof(EventFeeConfigurationDownloader),
                typeof(EventConfigurationDownloader)
            };
        }
        protected override async Task<DownloaderResult> Process(FeeModel source, Fee destination)
        {
            var retval = await base.Process(source, destination);
            await this.EnsureReferenceDataLoadedAsync();
            // The destination rodeo id must be set here, because Value on an empty nullable
            // throws.
            destination.RodeoId = DestinationRodeoId.Value;
            // A missing Refunded value becomes the type's default.
            destination.Refunded = source.Refunded.GetValueOrDefault();
            // If no loaded member has a matching ZENSAVAN person id, MemberId becomes 0, which the
            // next check reports as an error.
            destination.MemberId = this.Members.FirstOrDefault(m => m.ZensavanPersonId == source.PersonId)?.MemberId ?? 0;
            if (destination.MemberId == 0)
            {
                retval.Success = false;
                retval.ErrorMessage =
                    $"FeeDownloader: Member with ZENSAVAN ID of {source.ZensavanId} and member id of {source.PersonId}, was not found";
            }

            return retval;
        }

        /// <summary>
        /// The load runs only while Members is null or empty. A list assigned from outside is used
        /// as is, and a rodeo with no matching members is queried again for every fee.
        /// </summary>
        private async Task EnsureReferenceDataLoadedAsync()
        {
            if (this.Members == null ||
                !this.Members.Any())
            {
                // Persons with id 0 are skipped. This deferred sequence becomes a Contains filter
                // inside the database query.
                var memberIds = this.SourceItems.Where(e => e.PersonId != 0).Select(e => e.PersonId);
                this.Members = await this.UnitOfWork.Members.AsNoTracking().Where(
                    m => memberIds.Contains(m.ZensavanPersonId) &&
                         m.RodeoId == this.DestinationRodeoId).ToListAsync();

            }
        }

        /// <summary>
        /// The counts are set before base.FinalProcessing runs, and only on non-restore runs.
        /// </summary>
        protected override async Task FinalProcessing(IList<Fee> destinationItems)
        {
            if (!this.IsRestore)
            {
                SetInitialEntries(
                    await this.UnitOfWork.EventConfigurations.Where(c => c.RodeoId == this.DestinationRodeoId).ToListAsync(),
                    this.AddedItems);
            }
            await base.FinalProcessing(destinationItems);
        }

       /// <summary>
       /// Each configuration's InitialEntries is overwritten with a count taken only from the given
       /// fees. For example, two early-entry fees for event 5 and one for event 7 give
       /// configuration 5 a count of 2, configuration 7 a count of 1 and every other configuration
       /// 0. Null fees give 0 everywhere.
       /// </summary>
       public static void SetInitialEntries(IEnumerable<EventConfiguration> configurations, IEnumerable<Fee> fees)
        {
            var initialEntryFees = fees?.Where(f => f.FeeCodeId == FeeCodeIds.EarlyEntry)?.ToList() ?? new List<Fee>();

            foreach (var configuration in configurations)
            {
                configuration.InitialEntries = initialEntryFees.Count(f => f.EventId == configuration.EventId);
            }
        }

        #endregion

        /// <summary>
        /// Fees are downloaded only for the SecretarySystem download type.
        /// </summary>
        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.SecretarySystem;
        }
    }
}
