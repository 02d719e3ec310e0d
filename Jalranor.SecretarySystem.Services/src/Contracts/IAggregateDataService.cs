using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Reads, builds and clears the aggregate rows used for average payouts and eligibility.
    /// </summary>
    public interface IAggregateDataService
    {
        /// <summary>
        /// isWhatIf asks for trial aggregates rather than the saved ones.
        /// </summary>
        Task<List<AggregateData>> GetAggregates(int rodeoId, EventIds eventId, bool isWhatIf);

        // Check for memberId ONLY
        Task<bool> IsEligible(int rodeoId, EventIds eventId, int memberId);

        // Check for memberId AND the rideResult passed in
        Task<bool> IsEligible(int rodeoId, EventIds eventId, int memberId, RideResult rideResult);

        // Save the aggregate record(s) with their final payoff values
        Task SaveAveragePayoffsAsync(List<AggregateDataPayoffModel> list);

        // Get the aggregates data for the averaging event json process
        Task<List<AggregateDataPayoffModel>> GetAggregateDataForCompetitionEvents(int rodeoId, int? inputCompetitionEventIds);

        // Get the added winnings for all the competition events in the list that are averaging
        Task<List<AddedWinningsModel>> GetAddedWinningsForCompetitionEvents(int rodeoId, int? inputCompetitionEventIds);

        // Create the input records for aggregating
        Task CreateAggData(List<AggregateData> aggData);

        // Clear the saved inputs for computing averaging payouts
        Task ClearAggData(int rodeoId, EventIds eventId);

        /// <summary>
        /// Loads the eligibility data for many rodeos, members and events in one call, using the
        /// caller's unit of work.
        /// </summary>
        Task<EligibilityCache> LoadEligibilityCache(ISecretarySystemUnitOfWork uow, List<int> rodeoIds, List<int> memberIds, List<EventIds> eventIds);
        /// <summary>
        /// Works only from the cache passed in; a member missing from it cannot be looked up here.
        /// </summary>
        bool IsEligibleFromCache(int rodeoId, EventIds eventId, int memberId, RideResult rideResult, EligibilityCache cache);
    }
}
