using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Common;
using Jalranor.SecretarySystem.Services.Download.Common;

namespace Jalranor.SecretarySystem.Services.Download.Downloaders.Contracts
{
    /// <summary>
    /// One downloader for one record type. Dependencies must run first, and UpdatedIds maps source
    /// ids to local ids for the downloaders that depend on it.
    /// </summary>
    public interface IDownloader
    {
        /// <summary>
        /// Dependencies of this Downloader
        /// </summary>
        List<IDownloader> Dependencies { get; }

        /// <summary>
        /// The updated ids
        /// </summary>
        List<SourceAndDestinationAssociation> UpdatedIds { get; set; }

        /// <summary>
        /// The unit of work
        /// </summary>
        ISecretarySystemUnitOfWork UnitOfWork { get; set; }

        /// <summary>
        /// If source items are loaded
        /// </summary>
        bool SourceItemsLoaded { get; set; }


        /// <summary>
        /// The process Download method
        /// </summary>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <param name="lastDownload">The last download.</param>
        /// <param name="isRestore">if set to <c>true</c> [is restore].</param>
        Task<DownloaderResult> Download(int rodeoId,
                                        DateTime lastDownload,
                                        bool isRestore,
                                        bool isFullDownload);

        /// <summary>
        /// Lists dependency types so the runner can order downloaders before any of them run.
        /// </summary>
        List<Type> GetDependencies();


        Task<DownloaderResult> DoManualAdd(int rodeoId,
                                        IList recordsToAdd);

        /// <summary>
        /// Supplies source items directly so a manual add skips the remote load.
        /// </summary>
        void SetSourceItemsForManualSave(IList items);
        /// <summary>
        /// Deletes the specified is restore.
        /// </summary>
        void Delete(bool isRestore);

        /// <summary>
        /// Downloaded central office ids that are negative are reset here.
        /// </summary>
        void ResetNegativeDownloadedZENSAVANIds();
        
        /// <summary>
        /// Fills the source items; SourceItemsLoaded shows whether this has already run.
        /// </summary>
        void LoadSourceitems(int rodeoId, DateTime lastDownload, bool isRestore, bool isFullDownload);

        /// <summary>
        /// Called with beginTask true at the start and false at the end of a download.
        /// </summary>
        void LogTask(int rodeoId, bool isRestore, bool isFull, bool beginTask);

        /// <summary>
        /// Loads local rows that a restore or full download will clear.
        /// </summary>
        void LoadExistingDestinationItemsForClearing(int rodeoId);

        bool AppliesTo(DownloadType type);

        bool AppliesToRestore();

        /// <summary>
        /// True when this downloader's data is reset on a base download.
        /// </summary>
        bool ResetOnBaseDownload();
    }
}
