using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for reading the ruleset payoff overrides of a rodeo event, filtered by payoff type.
    /// </summary>
    public interface IRulesetPayoffOverrideService
    {
        /// <summary>
        /// Gets ruleset payoff overrides for a rodeo event.
        /// </summary>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <param name="eventId">The event id.</param>
        /// <param name="payoffType">The payoff types to return.</param>
        /// <returns>ruleset payoff overrides.</returns>
        Task<List<RulesetPayoffOverride>> GetForEvent(int rodeoId, EventIds eventId, RodeoPayoffType payoffType);
    }
}
