/*
 * Declares reads and writes of per-rodeo event configuration and added winnings, plus long-go and
 * progressive-go counts for one event. Lookups take a rodeo id with an EventIds value or a list of
 * Event entities, and the single-event config read comes in both synchronous and asynchronous
 * forms.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Contracts
{

    public interface IEventConfigurationService
    {
        List<EventConfiguration> GetEventConfigForRodeo(int rodeoId, bool includeTRHX = false);

        EventConfiguration GetEventConfigForRodeoEvent(int activeRodeoId, EventIds activeEventId);

        Task<EventConfiguration> GetEventConfigForRodeoEventAsync(int rodeoId, EventIds eventId);

        Task UpdateEventConfig(EventConfiguration selectedRodeoEvent);

        Task<List<AddedWinnings>> GetAdditionalWinningsForRodeoEventAsync(int rodeoId, EventIds eventId);
        /// <summary>
        /// This overload takes Event entities instead of one EventIds value, so added winnings for
        /// several events come back from a single call.
        /// </summary>
        Task<List<AddedWinnings>> GetAdditionalWinningsForRodeoEventAsync(int rodeoId, List<Event> events);

        Task<int> GetLongGoCount(int rodeoId, EventIds eventId);
        Task<int> GetProgressiveGoCount(int rodeoId, EventIds eventId);
        /// <summary>
        /// UpdateAddedWinnings has a single-record overload and an IEnumerable overload for
        /// batches.
        /// </summary>
        Task UpdateAddedWinnings(AddedWinnings addedWinnings);
        Task UpdateAddedWinnings(IEnumerable<AddedWinnings> addedWinnings);
        Task RemoveAddedWinnings(int rodeoId, EventIds eventId);
    }
}
