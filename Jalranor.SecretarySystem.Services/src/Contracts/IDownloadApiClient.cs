using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Client for calls to the central office that download data, restore data and post changes.
    /// </summary>
    public interface IDownloadApiClient
    {
        /// <summary>
        /// Make and API call for a specific download action
        /// </summary>
        /// <typeparam name="T">Class for collections to be return</typeparam>
        /// <param name="rodeoId">Current RodeoId for the context of the call</param>
        /// <param name="action">The download action to be called</param>
        /// <param name="lastDownload">Last Downloaded DateTime</param>
        /// <param name="isFullDownload">Set this flag to true if it's a full download (from the downloader.</param>
        /// <returns></returns>
        List<T> GetDownloadData<T>(int rodeoId, DownloadAction action, DateTime lastDownload, bool isFullDownload);

        /// <summary>
        /// Restores are chosen by a RestoreAction rather than a DownloadAction, and take no
        /// last-download time.
        /// </summary>
        List<T> GetRestoreData<T>(int rodeoId, RestoreAction action);

        /// <summary>
        /// The cutoff is named as UTC, so callers must pass a UTC time and not a local one.
        /// </summary>
        TradeCountsModel CheckNewTurnoutTradeCounts(int rodeoId, DateTime lastCheckedDateUTC);
      
        /// <summary>
        /// Submit the secretary of record member number to FC.
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="memberNumber"></param>
        void PostSecretaryOfRecord(int rodeoId, int memberNumber);

        /// <summary>
        /// Using a Rodeo Id and a list of Stock Contractor Ids, post the contractors to FC
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        Task<Dictionary<int, int>> PostStockContractorIds(int rodeoId, List<int> ids, string userName);
  }
}
