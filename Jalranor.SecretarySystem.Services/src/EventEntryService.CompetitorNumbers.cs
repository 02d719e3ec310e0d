/*
 * Finds the highest positions already taken by entries for a competition event within its rodeo:
 * the competition position among its own sections, and the go position across the whole event and
 * go. Returns the pair as (goNumber, compNumber), with 0 meaning no entries yet.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Provides functionality for SecretarySystemUnitOfWork.EventEntry.
    /// </summary>
    public partial class EventEntryService : ServiceBase, IEventEntryService
    {
        public async Task<(int goNumber, int compNumber)> GetCompetitorNumbersForCompetitionEvent(CompetitionEvent compEvent)
        {
            var compEvtIds = new List<int>();
            // A sectioned event shares one position sequence with every nonzero section of the
            // same rodeo, event, competition and go; an unsectioned one counts only its own
            // entries.
            if (compEvent.SectionNumber > 0)
            {
                compEvtIds.AddRange(this.UnitOfWork.CompetitionEvents.Where(v => v.EventId == compEvent.EventId && v.CompetitionId == compEvent.CompetitionId && v.GoNumber == compEvent.GoNumber && v.RodeoId == compEvent.RodeoId && v.SectionNumber != 0).Select(v => v.CompetitionEventId));
            }
            else
            {
                compEvtIds.Add(compEvent.CompetitionEventId);
            }

            try
            {
                // Casting to int? makes MaxAsync yield null on an empty set instead of throwing,
                // so no entries gives 0.
                int compNumber = await this.UnitOfWork.EventEntries.Where(ee => ee.RodeoId == compEvent.RodeoId && ee.CompetitionEventId.HasValue && compEvtIds.Contains(ee.CompetitionEventId.Value)).Select(ee => (int?)ee.CompetitionPosition).MaxAsync() ?? 0;

                var unitOfWork = this.UnitOfWork;
                // Unlike compNumber, this spans every competition with the same event and go
                // number.
                int goNumber = await (from ee in unitOfWork.EventEntries
                                      join ce in unitOfWork.CompetitionEvents on ee.CompetitionEventId equals ce.CompetitionEventId
                                      where ee.RodeoId == compEvent.RodeoId && ce.GoNumber == compEvent.GoNumber && ce.EventId == compEvent.EventId
                                      select (int?)ee.GoPosition).MaxAsync() ?? 0;

                return (goNumber, compNumber);
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
                
                // A failed query also returns (0, 0), which callers cannot tell apart from having
                // no entries.
                return (0, 0);
            }
        }
    }
}
