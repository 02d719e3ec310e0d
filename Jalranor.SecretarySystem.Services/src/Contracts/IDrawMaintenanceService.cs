/*
 * Declares stock-event updates for a rodeo's draw, with overloads taking one
 * UpdateStockEventRequest or a list of them, both returning a list of UpdateStockEventResponse
 * results.
 */
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface IDrawMaintenanceService
    {
        Task<List<UpdateStockEventResponse>> UpdateStockEventId(int rodeoId, UpdateStockEventRequest request);
        Task<List<UpdateStockEventResponse>> UpdateStockEventId(int rodeoId, List<UpdateStockEventRequest> requests);
    }
}
