using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for the stock a contractor has per event at a rodeo. EnsureContractorsForRodeoAsync
    /// accepts a null rodeo id.
    /// </summary>
    public interface IRodeoStockContractorEventConfigurationService
    {
        /// <summary>
        /// Gets the event specific stock by stock contractor.
        /// </summary>
        /// <param name="contractor">The contractor.</param>
        /// <param name="rodeoId"></param>
        /// <returns>A list of the event specific stock, plus all of the available stcok.</returns>
        Task<List<RodeoStockContractorEventConfiguration>> GetActiveEventRodeoStockByContractor(ContractorModel contractor, int rodeoId);

        /// <summary>
        /// Creates all missing contractor event records for the contractors of a given rodeo.
        /// </summary>
        /// <param name="rodeoId">Rodeo to create records for.</param>
        /// <returns>Awatible task.</returns>
        Task EnsureContractorsForRodeoAsync(int? rodeoId);
    }
}
