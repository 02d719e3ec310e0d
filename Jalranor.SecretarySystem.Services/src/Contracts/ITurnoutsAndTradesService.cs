/*
 * Declares operations on TurnoutTradeProcessLog records and on processing turnouts, trades and
 * moves. Logs are read by rodeo or by event entry, saved one at a time and deleted by rodeo.
 * CheckForNewTurnoutsAndTrades returns the counts in a ServiceResponse.
 */
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface ITurnoutsAndTradesService
    {
        Task<List<TurnoutTradeProcessLog>> GetProcessLogsByRodeo(int rodeoId, bool noTracking = false);

        /// <summary>
        /// Both bool parameters are required, with no defaults.
        /// </summary>
        Task<TurnoutTradeProcessLog> GetProcessLog(int eventEntryId, bool notTracked, bool baseRecordOnly);

        Task<TurnoutTradeProcessLog> SaveProcessLog(TurnoutTradeProcessLog item);

        Task<bool> DeleteProcessLogsByRodeo(int rodeoId);

        TurnoutTradeProcessLog FindAssociatedLogEntry(TurnoutListServiceModel nextItem, List<TurnoutTradeProcessLog> existingLogEntries);

        /// <summary>
        /// The caller passes every related data set as a preloaded list, including the existing log
        /// entries, so one set of lists can be reused across many items.
        /// </summary>
        Task ProcessTurnoutOrTradeOrMove(int rodeoId, TurnoutListServiceModel nextItem, string processMsg, List<EventEntry> existingEventEntries, 
            List<CompetitionEvent> compEvents, List<RodeoContestantModel> contestants, List<Member> members, List<TeamMember> teamMembers, List<Event> events, 
            List<ContestantEvent> contestantEvents, List<RideResult> rideResults, List<TurnoutTradeProcessLog> existingLogEntries);

        /// <summary>
        /// Takes both a zensavanRodeoId and a localRodeoId.
        /// </summary>
        Task<ServiceResponse<TradeCountsModel>> CheckForNewTurnoutsAndTrades(int zensavanRodeoId, int localRodeoId);        
    }
}
