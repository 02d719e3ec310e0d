using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for reading and changing payoff overrides, and the places, percentage and master
    /// rows of a rodeo event. Each lookup takes the rodeo type as well as the event, so rows for
    /// one rodeo type are never applied to another.
    /// </summary>
    public interface IPayoffService
    {
        /// <summary>
        /// Retrieves a list of payoffs from a rodeo and event.
        /// </summary>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <param name="eventId">The event id.</param>
        /// <returns>A list of the rodeo event payoff orverrides.</returns>
        Task<ICollection<RulesetPayoffOverride>> GetPayoffOverrides(int rodeoId, EventIds eventId);

        /// <summary>
        /// Retrieves a particular payoff override from a rodeo and event.
        /// </summary>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <param name="eventId">The event id.</param>
        /// <param name="payoffType">The payoff type.</param>
        /// <returns>The rodeo event payoff override.</returns>
        Task<RulesetPayoffOverride> GetPayoffOverride(int rodeoId, EventIds eventId, RodeoPayoffType payoffType);

        /// <summary>
        /// Adds a new payoff override.
        /// </summary>
        /// <param name="rulesetPayoffOverride">The override to add.</param>
        Task AddPayoffOverride(RulesetPayoffOverride rulesetPayoffOverride);

        /// <summary>
        /// Deletes a payoff override.
        /// </summary>
        /// <param name="payoffOverrideId">The id of the override to delete.</param>
        Task<int> DeletePayoffOverride(int payoffOverrideId);

        /// <summary>
        /// Updates an existing payoff override.
        /// </summary>
        /// <param name="rulesetPayoffOverride">The override to update.</param>
        Task<int> UpdatePayoffOverride(RulesetPayoffOverride rulesetPayoffOverride);

        /// <summary>
        /// Gets the payoff places row for the given parameters.
        /// </summary>
        /// <param name="payoffOverride">the payoff places override record. If null, uses default ruleset.</param>
        /// <param name="goCount">The go count.</param>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <param name="rodeoTypeId">The rodeo type id.</param>
        /// <returns>the payoff places row.</returns>
        RuleSetPayoffPlacesOverride GetPayoffPlaces(RuleSetPayoffPlacesOverride payoffOverride, int goCount, int rodeoId, RodeoTypeIds rodeoTypeId);

        /// <summary>
        /// Gets the payoff places rows for the given parameters.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="rodeoTypeId">The rodeo type id.</param>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <returns>the payoff places rows.</returns>
        Task<List<RuleSetPayoffPlacesOverride>> GetAllPayoffPlacesRecords(EventIds eventId, RodeoTypeIds rodeoTypeId, int rodeoId);

        /// <summary>
        /// Gets the payoff percentage rows for the given parameters.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="rodeoTypeId">The rodeo type id.</param>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <returns>the payoff percentages rows.</returns>
        Task<List<RuleSetPayoffPercentageOverride>> GetAllPayoffPercentageRecords(EventIds eventId, RodeoTypeIds rodeoTypeId, int rodeoId);

        /// <summary>
        /// Gets the payoff percentage row for the given parameters.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="rodeoTypeId">The rodeo type id.</param>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <param name="numberPlaces">The number of places.</param>
        /// <param name="actualPlace">The actual place.</param>
        /// <returns>the payoff percentage row</returns>
        RuleSetPayoffPercentageOverride GetPayoffPercentage(EventIds eventId, RodeoTypeIds rodeoTypeId, int rodeoId, int numberPlaces, int actualPlace);

        /// <summary>
        /// Gets the payoff master row for the given parameters.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="rodeoTypeId">The rodeo type id.</param>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <param name="hasFinals">Flag for rodeo finals.</param>
        /// <param name="goCount">The go count.</param>
        /// <returns>the payoff master row.</returns>
        RuleSetPayoffMasterOverride GetPayoffMaster(EventIds eventId, RodeoTypeIds rodeoTypeId, int rodeoId, bool hasFinals, int goCount);

        /// <summary>
        /// Gets the payoff maters rows for the given parameters.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="rodeoTypeId">The rodeo type id.</param>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <returns>the payoff master rows.</returns>
        Task<List<RuleSetPayoffMasterOverride>> GetAllPayoffMasterRecords(EventIds eventId, RodeoTypeIds rodeoTypeId, int rodeoId);

        /// <summary>
        /// Updates the Payoff places rows.
        /// </summary>
        /// <param name="payoffOverride">the new override row.</param>
        /// <param name="goCount">The go count.</param>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <param name="rodeoTypeId">The rodeo type id.</param>
        Task SavePayoffPlaceOverride(List<RuleSetPayoffPlacesOverride> payoffOverride, int goCount, int rodeoId, RodeoTypeIds rodeoTypeId);

        /// <summary>
        /// Updates the Payoff percentage rows.
        /// </summary>
        /// <param name="payoffOverride">the new override row.</param>
        Task SavePayoffPercentageOverride(List<RuleSetPayoffPercentageOverride> payoffOverride);

        /// <summary>
        /// Updates the Payoff master rows.
        /// </summary>
        /// <param name="payoffOverrides">The new override rows.</param>
        Task SavePayoffMasterOverride(List<RuleSetPayoffMasterOverride> payoffOverrides);

        /// <summary>
        /// Copies payoff values for the given event to all.
        /// </summary>
        /// <param name="rodeoId">Rodeo id.</param>
        /// <param name="eventId">Event id.</param>
        void ApplyToAll(int rodeoId, EventIds eventId);

        /// <summary>
        /// Deletes payoff place override based on id passed.
        /// </summary>
        /// <param name="playoffPlaceOverrideId">Id to be deleted.</param>
        /// <returns>bool task.</returns>
        Task DeletePayoffPlaceOverride(int playoffPlaceOverrideId);
    }
}
