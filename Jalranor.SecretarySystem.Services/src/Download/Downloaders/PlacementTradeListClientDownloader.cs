/*
 * Defines a preview downloader for the placement trade list. Its source and destination are the
 * same model type, so no local entity is involved. Every matching and delete criterion it gives
 * the base class evaluates to false, so no local row is ever matched or picked for deletion.
 * Process does not call base.Process; it returns a fixed success result for each item. It has no
 * dependencies and runs only for the partial placement trade list download type.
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
    /// Client-only preview downloader for Placement trade list.
    /// </summary>
    public class PlacementTradeListClientDownloader : DownloaderBase<PlacementTradeListModel, PlacementTradeListModel>
    {
        public PlacementTradeListClientDownloader(
            ISecretarySystemUnitOfWork unitOfWork,
            IDownloadApiClient downloadApiClient,
            ILogWebApiClient logWebApiClient)
            : base(unitOfWork, downloadApiClient, logWebApiClient)
        {
            // Kept false, although GetItemsToDeleteCriteria here never reads this flag and always
            // returns false.
            DeleteRecords = false;
        }

        protected override bool IsPreviewOnly => true;
        protected override DownloadAction DownloadAction => DownloadAction.PlacementTradeList;
        protected override RestoreAction RestoreAction => RestoreAction.NotApplicable;

        public override List<Type> GetDependencies()
        {
            // An empty list means no other downloader has to be processed before this one.
            return new List<Type>();
        }

        // Delegated functions for preview-only behavior.
        protected override int GetPrimaryKey(PlacementTradeListModel item) => 0;
        protected override Expression<System.Func<PlacementTradeListModel, bool>> GetDestinationCriteria() => c => false;
        protected override System.Func<PlacementTradeListModel, bool> GetDestinationItemExpression(PlacementTradeListModel source) => d => false;
        protected override Expression<System.Func<PlacementTradeListModel, bool>> GetItemsToDeleteCriteria(bool isRestore) => c => false;

        /// <summary>
        /// Leaves destination untouched and reports ReturnValue 0 with an empty error message for
        /// every item.
        /// </summary>
        protected override async Task<DownloaderResult> Process(PlacementTradeListModel source, PlacementTradeListModel destination)
        {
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
            // Only PartialPlacementTradeList selects this downloader, so a full Rodeo download
            // does not run it.
            return type == DownloadType.PartialPlacementTradeList;
        }
    }
}
