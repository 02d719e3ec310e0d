using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for state lookups. GetAll accepts a null country id, and GetByStateId is the only
    /// synchronous lookup.
    /// </summary>
    public interface IStateService
    {
        /// <summary>
        /// Retrieves a list of states for a specified rodeo.
        /// </summary>
        /// <param name="rodeoId">The identifier of the rodeo to return states for.</param>
        /// <returns>The list of states.</returns>
        Task<List<State>> GetForRodeo(int rodeoId);

        /// <summary>
        /// Retrieves all states in the database.
        /// </summary>
        /// <returns>The list of states.</returns>
        Task<List<State>> GetAll(CountryIds? countryId);

        /// <summary>
        /// Gets a specific state by its stateId.
        /// </summary>
        /// <param name="stateId">The state identifier.</param>
        /// <returns>The matching state.</returns>
        State GetByStateId(StateIds stateId);
    }
}
