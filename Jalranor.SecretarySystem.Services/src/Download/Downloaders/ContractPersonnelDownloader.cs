/*
 * Copies the contract personnel records for one rodeo from the download API into local entities.
 * Each incoming record is matched to a local row by rodeo, personnel type and the member's server
 * person id. Process lets the base class map the record first, then sets the rodeo id and turns
 * the server member id into a local MemberId. It uses the Members list, which
 * EnsureReferenceDataLoadedAsync loads once and reuses across calls. Deletions go through the base
 * class's restore id list, and this downloader handles only the partial rodeo contract personnel
 * download.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;      // ILogWebApiClient
using Jalranor.SecretarySystem.Services.Download.Common;
using System;
using System.Collections.Generic;
using System.Data.Entity;    // .Include<>(...)
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// Handles downloading officers/judges records from the server to local SQLite DB.
    /// </summary>
    public class ContractPersonnelDownloader : DownloaderBase<ContractPersonnelModel, Data.Local.Entity.ContractPersonnel>
    {
        #region Construction

        public ContractPersonnelDownloader(ISecretarySystemUnitOfWork unitOfWork,
            IDownloadApiClient downloadApiClient,
            ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Setting DeleteRecords makes GetItemsToDeleteCriteria take the id-list branch even
            // when the run is not a restore.
            DeleteRecords = true;
        }

        #endregion

        protected override DownloadAction DownloadAction => DownloadAction.ContractPersonnel;
        protected override RestoreAction RestoreAction => RestoreAction.ContractPersonnel;

        #region Abstract method implementation - Downloading

        public override List<Type> GetDependencies()
        {
            return new List<Type>()
            {
                typeof(RodeoDownloader),
                typeof(MemberDownloader)
            };
        }

        protected override int GetPrimaryKey(Data.Local.Entity.ContractPersonnel item)
        {
            return item.ContractPersonnelId;
        }

        protected override System.Linq.Expressions.Expression<Func<Data.Local.Entity.ContractPersonnel, bool>> GetDestinationCriteria()
        {
            return c => c.RodeoId == DestinationRodeoId;
        }

        protected override IQueryable<Data.Local.Entity.ContractPersonnel> GetDestinationItemsSet()
        {
            // The Member navigation is loaded because GetDestinationItemExpression reads
            // d.Member.ZensavanPersonId in memory. If Member were not loaded, the null-conditional
            // would give null and no existing row would match, so every record would look new.
            return base.GetDestinationItemsSet()
                .Include(x => x.Member);
        }

        protected override Func<Data.Local.Entity.ContractPersonnel, bool> GetDestinationItemExpression(ContractPersonnelModel source)
        {
            // For example, a source with type 3 and MemberId 500 matches only a row in the
            // destination rodeo with type 3 whose Member has ZensavanPersonId 500.
            return d =>
                    d.RodeoId == DestinationRodeoId &&
                    d.ContractPersonnelTypeId == source.ContractPersonnelTypeId &&
                    d.Member?.ZensavanPersonId == source.MemberId;
        }

        protected override System.Linq.Expressions.Expression<Func<Data.Local.Entity.ContractPersonnel, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || DeleteRecords)
            {
                List<int> ids = GetRestoreItemsToDeleteCriteria();

                return c => ids.Contains(c.ContractPersonnelId);
            }
            else
            {
                // The lambda reads DeleteRecords when the query is evaluated, not when it is
                // built.
                return c => DeleteRecords;  // Use the scope member variable.
            }
        }

        protected override async Task<DownloaderResult> Process(ContractPersonnelModel source, Data.Local.Entity.ContractPersonnel destination)
        {
            // The base mapping runs first, so the rodeo and member values set below take
            // precedence over whatever it copied.
            var retval =  await base.Process(source, destination);

            var rodeoId = DestinationRodeoId;

            try
            {
                await EnsureReferenceDataLoadedAsync();

                // With no destination rodeo, the RodeoId set by the base mapping is left as it is.
                if (rodeoId != null)
                {
                    destination.RodeoId = rodeoId.Value;
                }

                // If no loaded member has this server person id, MemberId becomes null rather than
                // throwing. For example, a source MemberId of 0 never matches, because members
                // with id 0 are not loaded.
                destination.MemberId = Members
                    .FirstOrDefault(m => m.ZensavanPersonId == source.MemberId)
                    ?.MemberId;
            }
            catch (Exception ex)
            {
                // An error is recorded on the base result instead of being thrown, so the caller
                // sees a failed item while other fields of that result stay as the base set them.
                retval.Success = false;
                retval.ErrorMessage = $"ContractPersonnelDownloader: {ex.Message}";
            }

            return retval;
        }

        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.PartialRodeoContractPersonnel;
        }

        #endregion

        #region Local members

        /// <summary>
        /// This list is cached across Process calls. The loader refills it only when it is null or
        /// empty.
        /// </summary>
        public List<Data.Local.Entity.Member> Members { get; set; }

        #endregion

        #region Loading additional data

        private async Task EnsureReferenceDataLoadedAsync()
        {
            // An empty result reloads the list on every call, because an empty list counts as not
            // loaded.
            if (Members == null || !Members.Any())
            {
                // This is a deferred query over SourceItems, and it is evaluated when the Contains
                // below runs.
                var memberIds = SourceItems.Where(e => e.MemberId != 0).Select(e => e.MemberId);

                // The members are read without tracking because they are used only to look up ids.
                // Only members of the destination rodeo are loaded, so the same person in another
                // rodeo is ignored.
                Members = await UnitOfWork.Members
                    .AsNoTracking()
                    .Where(m => memberIds.Contains(m.ZensavanPersonId) && m.RodeoId == DestinationRodeoId)
                    .ToListAsync();
            }
        }

        #endregion
    }
}
