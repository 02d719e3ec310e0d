/*
 * Reads the ruleset payoff override rows from the local unit of work that match one rodeo, event
 * and payoff type, and returns them asynchronously as a list.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    public class RulesetPayoffOverrideService : ServiceBase, IRulesetPayoffOverrideService
    {
        /// <summary>
        /// A row must match all three values; when none do, an empty list is returned.
        /// </summary>
        public async Task<List<RulesetPayoffOverride>> GetForEvent(int rodeoId, EventIds eventId, RodeoPayoffType payoffType)
        {
            return await UnitOfWork.RulesetPayoffOverrides
                .Where(o => o.RodeoId == rodeoId && o.EventId == eventId && o.RodeoPayoffType == payoffType)
                .ToListAsync();
        }
    }
}
