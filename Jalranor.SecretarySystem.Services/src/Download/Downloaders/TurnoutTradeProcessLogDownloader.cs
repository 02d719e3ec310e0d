/*
 * Downloads turnout-trade process log rows into the local database for the destination rodeo by
 * overriding DownloaderBase hooks. It scopes local rows to the destination rodeo, matches an
 * incoming row to a local row by rodeo and TurnoutTradeProcessLogId, and takes the primary key
 * from that id. Deletion is enabled in the constructor, so the delete criteria use the id list
 * from GetRestoreItemsToDeleteCriteria. After the base processing, each row gets the destination
 * rodeo id when one is set. It applies only to rodeo downloads.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using EntityTurnoutTradeProcessLog = Jalranor.SecretarySystem.Data.Local.Entity.TurnoutTradeProcessLog;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// Downloads the turnout-trade process log rows for the destination rodeo.
    /// </summary>
    public class TurnoutTradeProcessLogDownloader : DownloaderBase<TurnoutTradeProcessLogModel, EntityTurnoutTradeProcessLog>
    {
        // Interface methods
        #region INITIALIZATION

        public TurnoutTradeProcessLogDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // While this flag stays true, GetItemsToDeleteCriteria takes its id-list branch on
            // every call, restore or not.
            this.DeleteRecords = true;
        }

        protected override DownloadAction DownloadAction => DownloadAction.TurnoutTradeProcessLog;

        protected override RestoreAction RestoreAction => RestoreAction.TurnoutTradeProcessLog;

        /// <summary>
        /// Declares the rodeo, member, competition event, contestant event, stock, event entry,
        /// team and team member downloaders as dependencies of this one.
        /// </summary>
        public override List<Type> GetDependencies()
        {
            return new List<Type>
            {
                typeof(RodeoDownloader),
                typeof(MemberDownloader),
                typeof(CompetitionEventDownloader),
                typeof(ContestantEventDownloader),
                typeof(StockDownloader),
                typeof(EventEntryDownloader),
                typeof(TeamDownloader),
                typeof(TeamMemberDownloader)
            };
        }

        protected override int GetPrimaryKey(EntityTurnoutTradeProcessLog item)
        {
            return item.TurnoutTradeProcessLogId;
        }

        protected override Expression<Func<EntityTurnoutTradeProcessLog, bool>> GetDestinationCriteria()
        {
            return c => c.RodeoId == this.DestinationRodeoId;
        }

        protected override IQueryable<EntityTurnoutTradeProcessLog> GetDestinationItemsSet()
        {
            return base.GetDestinationItemsSet();
        }

        protected override Func<EntityTurnoutTradeProcessLog, bool> GetDestinationItemExpression(TurnoutTradeProcessLogModel source)
        {
            // Matches on the same log id within the destination rodeo, so a row with that id under
            // another rodeo never matches.
            return d => d.RodeoId == this.DestinationRodeoId && d.TurnoutTradeProcessLogId == source.TurnoutTradeProcessLogId;
        }

        /// <summary>
        /// On a restore, or when records are to be deleted, deletes the rows whose ids are returned
        /// by GetRestoreItemsToDeleteCriteria.
        /// </summary>
        protected override Expression<Func<EntityTurnoutTradeProcessLog, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            if (isRestore || this.DeleteRecords)
            {
                // The id list is fetched once when the criteria are built and captured by the
                // lambda, so later changes to the source are not seen by it.
                var ids = this.GetRestoreItemsToDeleteCriteria();
                return c => ids.Contains(c.TurnoutTradeProcessLogId);
            }

            // Reached only when DeleteRecords is false, so this predicate selects no rows.
            return c => this.DeleteRecords;
        }

        /// <summary>
        /// Runs the base processing, then copies the destination rodeo id onto the row.
        /// </summary>
        protected override async Task<DownloaderResult> Process(TurnoutTradeProcessLogModel source, EntityTurnoutTradeProcessLog destination)
        {
            // The base processing runs first and its result is the one returned; the steps below
            // change it only when an exception is thrown.
            DownloaderResult retval = await base.Process(source, destination);
            int? rodeoId = this.DestinationRodeoId;

            try
            {
                await this.EnsureReferenceDataLoadedAsync();
                // The rodeo id is copied only when present; with a null DestinationRodeoId the row
                // keeps whatever RodeoId the base processing left.
                if (rodeoId.HasValue)
                {
                    destination.RodeoId = rodeoId.Value;
                }
            }
            catch (Exception e)
            {
                // A failure here marks the whole result failed and replaces any error message the
                // base processing set with this prefixed one.
                retval.Success = false;
                retval.ErrorMessage = $"TurnoutTradeProcessLogDownloader: {e.Message}";
            }

            return retval;
        }

        public override bool AppliesTo(DownloadType type)
        {
            // Returns false for every DownloadType other than Rodeo.
            return type == DownloadType.Rodeo;
        }

        #endregion

        // Class methods
        #region METHODS

        private async Task EnsureReferenceDataLoadedAsync()
        {
        }

        #endregion
    }
}
