/*
 * Copies competition flows from download models into local entities for the destination rodeo,
 * only for the initial download type. Through its DownloaderBase overrides it supplies the action
 * codes, the primary key, a filter scoping existing rows to the destination rodeo, a matcher
 * pairing each source with a local row by rodeo and ZensavanId, and the deletion rule. Process
 * lets the base copy its fields, then stamps the rodeo id, and fails the item when no destination
 * rodeo is set. It names five downloaders, from rodeos through event entries, as dependencies.
 */
namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    #region References

    using Jalranor.Common.Enum;
    using Jalranor.Common.Models;
    using Jalranor.SecretarySystem.Services.Contracts;
    using Jalranor.SecretarySystem.Services.Contracts.WebApi;
    using Data.Local.Contracts;
    using Data.Local.Entity;
    using Download.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using System.Data.Entity;

    #endregion

    public class CompetitionFlowDownloader : DownloaderBase<CompetitionFlowModel, CompetitionFlow>
    {
        #region Constructor
        /// <summary>
        /// Turns DeleteRecords on for every instance, so the id-list branch of
        /// GetItemsToDeleteCriteria is taken unless the flag is cleared later.
        /// </summary>
        public CompetitionFlowDownloader(ISecretarySystemUnitOfWork unitOfWork,
                                         IDownloadApiClient downloadApiClient,
                                         ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient) => DeleteRecords = true;
        #endregion

        #region Methods
        protected override DownloadAction DownloadAction => DownloadAction.CompetitionFlow;
        protected override RestoreAction RestoreAction => RestoreAction.CompetitionFlow;
        protected override int GetPrimaryKey(CompetitionFlow item) => item.CompetitionFlowId;

        #region Criteria
        /// <summary>
        /// A null DestinationRodeoId makes this int-to-nullable comparison false in C#, so the
        /// compiled predicate selects nothing.
        /// </summary>
        protected override Expression<Func<CompetitionFlow, bool>> GetDestinationCriteria() => c => c.RodeoId == DestinationRodeoId;
        /// <summary>
        /// Locates the destination <see cref="CompetitionFlow"/> based on the <see cref="ZensavanEntityBase.ZensavanId"/>  
        /// </summary>
        /// <param name="source">Source <see cref="CompetitionFlowModel"/></param>
        /// <returns>Expression that locates <see cref="CompetitionFlow"/> based on <see cref="ZensavanEntityBase.ZensavanId"/></returns>
        protected override Func<CompetitionFlow, bool> GetDestinationItemExpression(CompetitionFlowModel source) 
            => d => d.RodeoId == DestinationRodeoId && d.ZensavanId == source.ZensavanId;

        protected override Expression<Func<CompetitionFlow, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // The ids come from the base and are matched on CompetitionFlowId, the same key
            // GetPrimaryKey returns.
            if(isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.CompetitionFlowId);
            }

            // Reached only with DeleteRecords false; the property is read when the lambda runs, so
            // no row matches unless the flag changes before evaluation.
            return c => DeleteRecords;
        }

        #endregion
        public override List<Type> GetDependencies()
            => new List<Type>
            {
                typeof(RodeoDownloader),
                typeof(EventConfigurationDownloader),
                typeof(CompetitionDownloader),
                typeof(CompetitionEventDownloader),
                typeof(EventEntryDownloader)
            };
        protected override async Task<DownloaderResult> Process(CompetitionFlowModel source, CompetitionFlow destination)
        {
            // The base result is returned as is, except that a missing rodeo below turns Success
            // to false; nothing here sets it back to true.
            var retval = await base.Process(source, destination);

            // Only RodeoId is written here; every other field stays as base.Process left it.
            if(DestinationRodeoId.HasValue)
            {
                destination.RodeoId = DestinationRodeoId.Value;
            }
            else
            {
                retval.Success = false;
                retval.ErrorMessage = $"CompetitionFlowDownloader: rodeoId is null";
            }

            return retval;
        }

        /// <summary>
        /// Returns false for every DownloadType other than Initial.
        /// </summary>
        public override bool AppliesTo(DownloadType type) => type == DownloadType.Initial;
        #endregion
    }
}
