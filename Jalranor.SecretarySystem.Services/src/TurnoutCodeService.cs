using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    public class TurnoutCodeService : ServiceBase, ITurnoutCodeService
    {
        /// <summary>
        ///     Gets all TurnoutCodes from the BillingRunner DataStore
        /// </summary>
        /// <returns>
        ///     A <see cref="List{TurnoutCode}" /> containing all <see cref="TurnoutCode" /> items from the Billing Runner
        ///     DataStore
        /// </returns>
        public List<TurnoutCode> GetAll()
        {
            // Loads the whole table with no filter, in one synchronous call.
            return UnitOfWork.TurnoutCodes.ToList();
        }

        /// <summary>
        ///     Gets a subset of the <see cref="TurnoutCode" />(s) from the Billing Runner DataStore according to the specific
        ///     <see cref="EventIds" />'s applicable to the specific <see cref="TurnoutCode" />(s) fetched
        /// </summary>
        /// <param name="eventId">A <see cref="EventIds" /> that defines the <see cref="Event" /> to fetch the TurnoutCodes for</param>
        public async Task<List<TurnoutCode>> GetTurnoutCodesForEvent(EventIds eventId)
        {
            // Holds the codes to hide for this event. CBS is kept only for the bus event and is
            // added here for every other event.
            var excludedCodes = new List<TurnoutCodeIds>();
            // bus rider
            if (eventId != EventIds.Bus)
                excludedCodes.Add(TurnoutCodeIds.CBS);

            // Entity Framework turns Contains on the local list into a SQL IN clause. When the
            // list is empty, as for the bus event, every code is returned. Building the list
            // outside the query keeps the filter in the database.
            return await UnitOfWork.TurnoutCodes.Where(c => !excludedCodes.Contains(c.TurnoutCodeId)).ToListAsync();
        }
    }
}
