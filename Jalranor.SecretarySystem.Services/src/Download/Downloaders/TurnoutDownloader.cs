/*
 * Defines a preview downloader for the turnout and trade list. It is tied to the
 * TradeAndTurnoutList download action and runs only for the partial turnouts-and-trades download
 * type. Source and destination share the TurnoutTradeListModel type. Every criterion handed to the
 * base class evaluates to false, so no existing item is matched and none is chosen for deletion.
 * Process skips the base mapping and reports a fixed success for each item, and the downloader
 * declares no dependency and no restore action.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Download.Common;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders
{
    /// <summary>
    /// Downloader specifically for handling Turnout and Trial Entry Form as a client-only preview.
    /// </summary>
    public class TurnoutDownloader : DownloaderBase<TurnoutTradeListModel, TurnoutTradeListModel>
    {
        public TurnoutDownloader(ISecretarySystemUnitOfWork unitOfWork, IDownloadApiClient downloadApiClient, ILogWebApiClient logApiClient)
            : base(unitOfWork, downloadApiClient, logApiClient)
        {
            // Kept false, although the delete criterion below returns false whatever this flag
            // holds.
            DeleteRecords = false;
        }

        protected override bool IsPreviewOnly => true;

        protected override DownloadAction DownloadAction
        {
            get { return DownloadAction.TradeAndTurnoutList; }
        }

        protected override RestoreAction RestoreAction
        {
            // NotApplicable, because no restore data is linked to this preview list.
            get { return RestoreAction.NotApplicable; }
        }

        /// <summary>
        /// Gets a list of downloader types that must be processed before this one
        /// </summary>
        /// <returns></returns>
        public override List<Type> GetDependencies()
        {
            // Empty, so nothing has to be ordered before this downloader.
            List<Type> dependency = new List<Type>();

            return dependency;
        }

        //  delegated functions
        protected override int GetPrimaryKey(TurnoutTradeListModel item)
        {
            // Every item gets key 0, so the key cannot tell items apart; matching never relies on
            // it because the criteria below reject everything.
            return 0;
        }
        
        protected override Expression<Func<TurnoutTradeListModel, bool>> GetDestinationCriteria()
        {
            return c => false;
        }

        protected override Func<TurnoutTradeListModel, bool> GetDestinationItemExpression(TurnoutTradeListModel source)
        {
            // Always false, so no source item ever finds an existing destination item to update.
            return d => false;
        }

        protected override Expression<Func<TurnoutTradeListModel, bool>> GetItemsToDeleteCriteria(bool isRestore)
        {
            // The isRestore argument is ignored, so neither a restore nor a normal download
            // selects anything to delete.
            return c => false;
        }
        //  delegated functions

        /// <summary>
        /// Executed after a GetAsync operation is completed
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
        protected override async Task<DownloaderResult> Process(TurnoutTradeListModel source, TurnoutTradeListModel destination)
        {
            // Preview-only: this downloader output is not persisted locally.
            return new DownloaderResult
            {
                DownloaderType = GetType().Name,
                ReturnValue = 0,
                Success = true,
                ErrorMessage = string.Empty
            };
        }

        public override bool AppliesTo(DownloadType type)
        {
            // Only PartialTurnoutsAndTrades selects this downloader, and a full Rodeo download
            // does not.
            return type == DownloadType.PartialTurnoutsAndTrades;
        }
    }
}
