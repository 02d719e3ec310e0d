/*
 * Copies competition event flow overrides from download models into local entities for the
 * destination rodeo, and only for the initial download type. Through its DownloaderBase overrides
 * it supplies the action codes, the primary key, a filter scoping existing rows to the destination
 * rodeo, a matcher pairing each source with a local row by rodeo and ZensavanId, and the rule for
 * which rows are deleted. Process lets the base copy its fields first, then sets the rodeo, flow
 * number and event id, and fails the item when no destination rodeo is set.
 */
namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    #region
    using Jalranor.Common.Enum;
    using Jalranor.Common.Models;
    using Jalranor.Common.Util;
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

    public class CompetitionEventFlowOverrideDownloader : DownloaderBase<CompetitionEventFlowOverrideModel, CompetitionEventFlowOverride>
    {
        #region Constructor
        /// <summary>
        /// Turns DeleteRecords on for every instance, so GetItemsToDeleteCriteria takes its id-list
        /// branch unless the flag is cleared later.
        /// </summary>
        public CompetitionEventFlowOverrideDownloader(ISecretarySystemUnitOfWork unitOfWork,
                                                      IDownloadApiClient downloadApiClient,
                                                      ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient) => DeleteRecords = true;
        #endregion

        #region Methods
        protected override DownloadAction DownloadAction => DownloadAction.CompetitionEventFlowOverride;
        protected override RestoreAction RestoreAction => RestoreAction.CompetitionEventFlowOverride;
        protected override int GetPrimaryKey(CompetitionEventFlowOverride item) => item.CompetitionEventFlowOverrideId;

        #region Criteria
        /// <summary>
        /// With a null DestinationRodeoId, C# equality between an int and a null int? is false, so
        /// the compiled predicate matches no row.
        /// </summary>
        protected override Expression<Func<CompetitionEventFlowOverride, bool>> GetDestinationCriteria() => c => c.RodeoId == DestinationRodeoId;
        protected override Expression<Func<CompetitionEventFlowOverride, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // Since the constructor sets DeleteRecords, this is the usual branch; the ids come
            // from the base and are compared with the same key GetPrimaryKey returns.
            if(isRestore || DeleteRecords)
            {
                var ids = GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.CompetitionEventFlowOverrideId);
            }

            // Reached only when DeleteRecords is false; the lambda reads the property when
            // evaluated, not when built, so it matches no row unless the flag is set again before
            // then.
            return c => DeleteRecords;
        }

        /// <summary>
        /// Locates the destination <see cref="CompetitionEventFlowOverride"/> based on the <see cref="ZensavanEntityBase.ZensavanId"/>  
        /// </summary>
        /// <param name="source">Source <see cref="CompetitionEventFlowOverrideModel"/></param>
        /// <returns>Expression that locates <see cref="CompetitionEventFlowOverride"/> based on <see cref="ZensavanEntityBase"/></returns>
        protected override Func<CompetitionEventFlowOverride, bool> GetDestinationItemExpression(
            CompetitionEventFlowOverrideModel source) => d => d.RodeoId == DestinationRodeoId && d.ZensavanId == source.ZensavanId;
        #endregion

        public override List<Type> GetDependencies() => new List<Type> { typeof(RodeoDownloader) };
        protected override async Task<DownloaderResult> Process(CompetitionEventFlowOverrideModel source, CompetitionEventFlowOverride destination)
        {
            // The base result is the one returned; the checks below can only turn Success to
            // false, never back to true.
            var retval = await base.Process(source, destination);
            await EnsureReferenceDataLoadedAsync();

            // A null DestinationRodeoId leaves the destination fields unchanged here and marks the
            // item failed with a message naming the class.
            if(DestinationRodeoId.HasValue)
            {
                destination.RodeoId = DestinationRodeoId.Value;
                destination.FlowNumber = source.FlowNumber;
                destination.EventId = source.EventId.ToEventId();
            }
            else
            {
                retval.Success = false;
                retval.ErrorMessage = $"CompetitionEventFlowOverrideDownloader: Rodeo is null.";
            }

            return retval;
        }

        /// <summary>
        /// Returns false for every DownloadType other than Initial.
        /// </summary>
        public override bool AppliesTo(DownloadType type) => type == DownloadType.Initial;

        #region Lookup Data
        private Rodeo RodeoRecord { get; set; }

        /// <summary>
        /// Ensures the reference data is loaded.
        /// </summary>
        private async Task EnsureReferenceDataLoadedAsync()
        {
            // Queried again while RodeoRecord is null or has a zero id, so a lookup where
            // FirstOrDefaultAsync finds nothing and returns null is retried on the next item
            // rather than cached.
            if(RodeoRecord is null || RodeoRecord.RodeoId == 0)
            {
                RodeoRecord = await UnitOfWork.Rodeos.AsNoTracking().FirstOrDefaultAsync(c => c.RodeoId == DestinationRodeoId);
            }
        }

        #endregion
        #endregion
    }
}
