/*
 * Keeps MemberMaster rows in step with downloaded person models. Unlike rodeo members, these rows
 * are not limited to a rodeo: every existing row is in scope. Rows are matched and deleted by
 * ZENSAVAN person id and loaded together with their contract personnel types. Each row is copied
 * through ContestantService.CopyPersonToMemberMaster, using a cached list of all contract
 * personnel types. Restore does not apply to this downloader. It runs for both the SecretarySystem
 * and SecretarySystemResults download types.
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
    public class MemberMasterDownloader : DownloaderBase<PersonModel, MemberMaster>
    {
        public MemberMasterDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // With DeleteRecords off and no restore, the delete criteria match no master row.
            DeleteRecords = false;
        }
        protected override DownloadAction DownloadAction => DownloadAction.MemberMaster;

        /// <summary>
        /// Master rows have no restore action of their own.
        /// </summary>
        protected override RestoreAction RestoreAction => RestoreAction.NotApplicable;

        public List<ContractPersonnelType> ContractPersonnelTypes { get; set; }

        #region Entity specific overrides
        protected override int GetPrimaryKey(MemberMaster item)
        {
            return item.MemberMasterId;
        }

        protected override Expression<Func<MemberMaster, bool>> GetDestinationCriteria()
        {
            // Every master row is a possible match, because master rows carry no rodeo scope.
            return e => true;
        }

        protected override void AddItemToRepository(MemberMaster item)
        {
            this.UnitOfWork.MemberMasters.Add(item);
        }

        /// <summary>
        /// The base copy runs first, so the explicit ZENSAVAN id assignment overrides anything the
        /// base copy set.
        /// </summary>
        protected override MemberMaster Copy(PersonModel source, MemberMaster destination)
        {
            var retval = base.Copy(source, destination);
            // The ZENSAVAN id is copied explicitly because it is the key used to match later
            // downloads against existing rows.
            retval.ZensavanPersonId = source.ZensavanId;
            return retval;
        }

        protected override async Task<DownloaderResult> Process(PersonModel source, MemberMaster destination)
        {
            return await this.DoProcess(source, destination);
        }

        private async Task<DownloaderResult> DoProcess(PersonModel source, MemberMaster destination)
        {
            var retval = await base.Process(source, destination);
            await this.EnsureDataRetreivedAsync();
            try
            {
                // The source model itself is changed, so any later use of the same PersonModel
                // instance also sees New Mexico instead of Unknown.
                if (source.HometownStateId == StateIds.Unknown)
                {
                    source.HometownStateId = StateIds.New_Mexico;
                }
                // No rodeo id is passed, unlike the member copy.
                destination = ContestantService.CopyPersonToMemberMaster(source, destination, this.ContractPersonnelTypes);
                

            }
            catch (Exception e)
            {
                // Copy failures are reported in the result with a "MemberMaster: " prefix instead
                // of being thrown.
                retval.Success = false;
                retval.ErrorMessage = "MemberMaster: " + e.Message;
            }
            return retval;
        }

        protected override Expression<Func<MemberMaster, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || this.DeleteRecords)
            {
                var ids = this.GetRestoreItemsToDeleteCriteria();
                // Master rows are matched for deletion by ZENSAVAN person id, not by the local
                // primary key.
                return c => ids.Contains(c.ZensavanPersonId);

            }
            // This branch matches every master row or none, depending on DeleteRecords at
            // evaluation time.
            return c => DeleteRecords;
        }

        protected override void DeleteChildItems(List<MemberMaster> itemsToDelete)
        {
            if (itemsToDelete != null)
            {
                if (itemsToDelete.Any())
                {
                }
            }
        }

        protected override IQueryable<MemberMaster> GetDestinationItemsSet()
        {
            // Matched master rows come with their ContractPersonnelTypes collection already
            // loaded, so the copy step can work on that collection for an existing row.
            return this.UnitOfWork.MemberMasters.Include(m => m.ContractPersonnelTypes);
        }

        protected override Func<MemberMaster, bool> GetDestinationItemExpression(PersonModel source)
        {
            // An incoming person updates the master row with the same ZENSAVAN id; with no match a
            // new row is added.
            return m => m.ZensavanPersonId == source.ZensavanId;
        }

        #endregion

        public override List<Type> GetDependencies()
        {
            
            // Only the rodeo download has to run before master rows.
            return new List<Type> { typeof(RodeoDownloader)  };
        }

        public override bool AppliesTo(DownloadType type)
        {
            // Master rows are refreshed by both the full SecretarySystem download and the
            // SecretarySystemResults download.
            return (type == DownloadType.SecretarySystem || type == DownloadType.SecretarySystemResults);
        }

        /// <summary>
        /// The full contract personnel type list is read once and reused for every person. It is
        /// re-read only while the cached list is null or empty.
        /// </summary>
        private async Task EnsureDataRetreivedAsync()
        {
            if (this.ContractPersonnelTypes == null ||
                !this.ContractPersonnelTypes.Any())
            {
                this.ContractPersonnelTypes = await this.UnitOfWork.ContractPersonnelTypes.ToListAsync();
            }
            
        }
    }
}
