using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for generating competition flow records for a rodeo's events.
    /// </summary>
    public interface IFlowAutomationService
    {
        // --- Data lookup helpers ---

        /// <summary>Returns the rodeos in the local database.</summary>
        Task<List<Rodeo>> GetRodeosAsync();

        /// <summary>
        /// Returns the events for a rodeo.
        /// </summary>
        Task<List<Event>> GetEventsForRodeoAsync(int rodeoId);

        // --- Flow generation ---

        /// <summary>
        /// Generates competition flow/schedule records based on a pre-defined scenario name.
        /// </summary>
        /// <param name="rodeoId">The target rodeo.</param>
        /// <param name="eventIds">Events to include in the generated flow.</param>
        /// <param name="scenarioName">Scenario name.</param>
        Task<List<CompetitionFlow>> GenerateFlowsFromScenarioAsync(
            int rodeoId,
            List<EventIds> eventIds,
            string scenarioName);

        /// <summary>
        /// Generates competition flow records from a natural-language ground rule string.
        /// </summary>
        /// <param name="rodeoId">The target rodeo.</param>
        /// <param name="eventIds">Events to apply the ground rule to.</param>
        /// <param name="groundRuleText">Raw ground rule text.</param>
        Task<List<CompetitionFlow>> GenerateFlowsFromGroundRuleAsync(
            int rodeoId,
            List<EventIds> eventIds,
            string groundRuleText);
    }
}
