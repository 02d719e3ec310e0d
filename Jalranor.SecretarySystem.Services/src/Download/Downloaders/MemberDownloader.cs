/*
 * Copies downloaded person models into local Member rows scoped to the destination rodeo, using
 * ContestantService.CopyPersonToMember. The copy needs contract personnel types, which are loaded
 * once and cached. An incoming person is matched to an existing member by ZENSAVAN id. Deletion
 * happens only on restore or when DeleteRecords is set. Even then it skips members still
 * referenced by event entries, contestant events or fees. The only dependency is the rodeo
 * download.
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
    public class MemberDownloader : DownloaderBase<PersonModel, Member>
    {
        public MemberDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // With DeleteRecords off, a normal download takes the final branch of
            // GetItemsToDeleteCriteria, which matches no member.
            DeleteRecords = false;
        }
        protected override DownloadAction DownloadAction => DownloadAction.Member;

        protected override RestoreAction RestoreAction => RestoreAction.Member;

        public List<ContractPersonnelType> ContractPersonnelTypes { get; set; }

        #region Entity specific overrides
        protected override int GetPrimaryKey(Member item)
        {
            return item.MemberId;
        }

        protected override Expression<Func<Member, bool>> GetDestinationCriteria()
        {
            return e => e.RodeoId == this.DestinationRodeoId;
        }

        protected override void AddItemToRepository(Member item)
        {
            this.UnitOfWork.Members.Add(item);
        }

        /// <summary>
        /// Process delegates to DoProcess, which runs the base processing first and then the
        /// member-specific copy.
        /// </summary>
        protected override async Task<DownloaderResult> Process(PersonModel source, Member destination)
        {
            return await this.DoProcess(source, destination);
        }

        private async Task<DownloaderResult> DoProcess(PersonModel source, Member destination)
        {
            var retval = await base.Process(source, destination);
            await this.EnsureDataRetreivedAsync();
            try
            {
                // The current rodeo id is passed so the copied member is tied to the destination
                // rodeo.
                destination = ContestantService.CopyPersonToMember(source, destination, this.ContractPersonnelTypes,
                    this.DestinationRodeoId);
                

            }
            catch (Exception e)
            {
                // Any exception from the copy is caught and reported as a failed result prefixed
                // with the downloader name instead of being rethrown.
                retval.Success = false;
                retval.ErrorMessage = "MemberDownloader: " + e.Message;
            }
            return retval;
        }

        protected override Expression<Func<Member, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || this.DeleteRecords)
            {
                var ids = this.GetRestoreItemsToDeleteCriteria();
                
                //Exclude the event entries from deletion
                var excludeEventEntries = this.UnitOfWork.EventEntries.Include(x => x.Member).Where(x => ids.Contains(x.MemberId??0)).Select(x => x.MemberId??0).ToList();
                //Exclude Contestant Events
                var excludeContestantEvents = this.UnitOfWork.ContestantEvents.Include(x => x.Member).Where(x => ids.Contains(x.MemberId)).Select(x => x.MemberId).ToList();
                //Exclude fees
                var excludeContestantFees = this.UnitOfWork.Fees.Include(x => x.Member).Where(x => ids.Contains(x.MemberId)).Select(x => x.MemberId).ToList();

                // For example, with candidate ids {1, 2, 3}, if member 2 has an event entry and
                // member 3 has a fee, only member 1 is deleted. The exclusion lists are read from
                // the database once, when the criteria are built. Entries with a null MemberId
                // count as 0.
                return c => ids.Except(excludeEventEntries).Except(excludeContestantEvents).Except(excludeContestantFees).Contains(c.MemberId);

            }
            return c => DeleteRecords;
        }

        protected override void DeleteChildItems(List<Member> itemsToDelete)
        {
            if (itemsToDelete.Any())
            {
                var rodeoId = itemsToDelete.First().RodeoId;
            }
        }

        protected override IQueryable<Member> GetDestinationItemsSet()
        {
            return base.GetDestinationItemsSet();
        }

        protected override Func<Member, bool> GetDestinationItemExpression(PersonModel source)
        {
            // Matching uses the ZENSAVAN person id, the same key fees use to find their member.
            return m => m.ZensavanPersonId == source.ZensavanId;
        }

        #endregion

        /// <summary>
        /// Members depend only on the rodeo being downloaded first.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            
            return new List<Type> { typeof(RodeoDownloader)  };
        }

        /// <summary>
        /// Only the SecretarySystem download type includes members.
        /// </summary>
        public override bool AppliesTo(DownloadType type)
        {
            return type == DownloadType.SecretarySystem;
        }

        /// <summary>
        /// All contract personnel types are loaded, with no rodeo filter, the first time they are
        /// needed or whenever the cached list is empty.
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
