/*
 * Declares async reads of a rodeo's event selections, either all as a list or one by
 * EventSelectionIds, and a call that saves the order of a list of selections.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface IEventSelectionService
    {
        Task<List<EventSelectionModel>> GetEventSelectionListAsync(int rodeoId);

        Task<EventSelectionModel> GetEventSelectionForRodeo(int rodeoId, EventSelectionIds eventId);

        Task UpdateEventOrder(List<EventSelectionModel> events);
    }
}
