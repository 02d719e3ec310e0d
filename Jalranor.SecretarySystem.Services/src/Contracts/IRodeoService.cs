using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for local rodeos: download, deletion, completion, personnel, stock contractors and
    /// seasons. Delete is meant only for rodeos that have not been started.
    /// </summary>
    public interface IRodeoService
    {
        /// <summary>
        /// Gets all rodeos.
        /// </summary>
        /// <returns>A list of all rodeos saved to the local database.</returns>
        ICollection<Rodeo> GetAll();

        /// <summary>
        ///  This method set up the rodeo upload for continue action.
        /// </summary>
        /// <param name="rodeoId">Rodeo Id.</param>
        /// <returns>Service response task.</returns>
        Task<ServiceResponse> MarkRodeoDownloaded(int rodeoId);
        /// <summary>
        /// Deletes the specified rodeo without
        /// dealing with personnel or event info
        /// only for rodeos that have not been started.
        /// </summary>
        /// <param name="rodeo">The rodeo.</param>
        Task<ServiceResponse> Delete(Rodeo rodeo);

        /// <summary>
        /// Deletes the specified rodeo without
        /// dealing with personnel or event info
        /// only for rodeos that have not been started.
        /// </summary>
        /// <param name="localRodeoId">The rodeo identifier.</param>
        Task<ServiceResponse> Delete(int localRodeoId);

        /// <summary>
        /// Sets the rodeo up to be reloaded ith the APFormat meatods, calls storeday and calc all.
        /// </summary>
        /// <param name="rodeoId">Rodeo identifier.</param>
        /// <returns></returns>
        Task<ServiceResponse> CallAPFormat(int rodeoId);

        /// <summary>
        /// Fetches the list of rodeos that can be downloaded for the logged-in member and season.
        /// The cancellation token lets the caller abandon the request.
        /// </summary>
        Task<ServiceResponse<ICollection<Rodeo>>> GetDownloadList(int loggedInMemberNumber, bool baseDownload, int rodeoSeasonId, CancellationToken token);

        /// <summary>
        /// Returns the archive upload times for the rodeo wrapped in a service response, so callers
        /// have to check the response before using the model.
        /// </summary>
        Task<ServiceResponse<RodeoModel>> GetArchiveUploadTimes(int rodeoId);
        Task<Rodeo> Get(int id);
        Task<List<Rodeo>> GetOldDownloadLocalRodeos(int rodeoNumber, System.DateTime rodeoStartDate);

        /// <summary>
        /// Gets whether the given download type is enabled for the rodeo.
        /// </summary>
        /// <param name="downloadType">The download type.</param>
        /// <param name="rodeoInfo">Rodeo information.</param>
        /// <returns><c>true</c> if the download type is enabled; otherwise, <c>false</c>.</returns>
        bool GetDownloadTypeEnabled(Jalranor.Common.Enum.DownloadType downloadType, Rodeo rodeoInfo);
        /// <summary>
        /// Takes the rodeo id from the remote system, not the local rodeo id used by the other
        /// members.
        /// </summary>
        Task<bool> RodeoExistsLocally(int scoreServeRodeoId);
        Task<ServiceResponse> UpdateRodeo(Rodeo item);
        List<RodeoType> GetAllRodeoTypes();
        Task<ServiceResponse<ICollection<ContractPersonnel>>> GetPersonnelForRodeo(int rodeoId);
        /// <summary>
        /// The onload flag is passed through when personnel are saved while a rodeo is loading.
        /// CountPersonnel takes the same flag.
        /// </summary>
        Task<ServiceResponse<int>> UpdatePersonnel(ContractPersonnel personnel, bool onload);
        Task<int> CountPersonnel(int rodeoId, ContractPersonnelTypeIds type, bool onload);
        Task<ServiceResponse<int>> RemovePersonnelFromRodeo(ContractPersonnel personnel, int rodeoId);
        Task<bool> HasFinalsAsync(int rodeoId);
        Task<ContractPersonnel> GetExistingBlankPersonnelItem(int savePersonnelRodeoId, ContractPersonnelTypeIds savePersonnelContractPersonnelTypeId);
        string GetRodeoCompleteText(int rodeoId, List<int> competitionEventIds = null);
        /// <summary>
        /// A null list of competition event ids means the check is not narrowed to particular
        /// competition events.
        /// </summary>
        List<RodeoCompletionRecord> CheckRodeoComplete(int rodeoId, List<int> CompetitionEventIds = null);
        Task<ServiceResponse> SetRodeoComplete(int rodeoId, bool complete);
        Task<bool> IsRodeoComplete(int rodeoId);
        StockCompletionRecord CheckStockAssignment(int rodeoId);
        Task<ServiceResponse> SetSecretaryOfRecord(int rodeoId, int memberNumber);
        Task<List<RodeoSeason>> GetRodeoSeasons();
        /// <summary>
        /// Returns a dictionary of ids wrapped in a service response, so callers have to check the
        /// response before reading the map.
        /// </summary>
        Task<ServiceResponse<Dictionary<int, int>>> PostStockContractorIds(int zensavanRodeoId, List<int> ids, string userName);
        Task<List<int>> GetNewStockContractorIds(int rodeoId);
        Task<List<RodeoStockContractor>> GetUnattchedContractors(int rodeoId);
    }
}
