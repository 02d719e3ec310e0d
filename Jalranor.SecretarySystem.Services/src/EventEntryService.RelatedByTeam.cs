/*
 * Loads a team's entries in one rodeo across every competition event that shares the go number of
 * a given competition event, ordered by event id. The go number is looked up first; the entries
 * are then joined to their competition events to filter on it, with member, card type and
 * competition event loaded eagerly. Any failure is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    public partial class EventEntryService : ServiceBase, IEventEntryService
    {
        public async Task<List<EventEntry>> GetRelatedByTeam(int rodeoId, int teamId, int competitionEventId, ISecretarySystemUnitOfWork uow = null)
        {
            // Callers that pass their own unit of work share its context; otherwise the service's
            // own is used.
            if (uow == null)
            {
                uow = UnitOfWork;
            }

            try
            {
                var goNum = (await CompetitionEventService.GetCompetitionEvent(competitionEventId)).GoNumber;

                // The join exists only to reach GoNumber; for example, go 2 yields the team's
                // entries in all go-2 events of the rodeo.
                return await uow.EventEntries.AsQueryable()
                     .Include(pn => pn.Member)
                     .Include(ct => ct.Member.CardType)
                     .Include(ce => ce.CompetitionEvent)
                     .Join(uow.CompetitionEvents,
                         ee => ee.CompetitionEventId,
                         ce => ce.CompetitionEventId,
                         (ee, ce) => new { EventEntries = ee, CompetitionEvents = ce })
                     .Where(e => e.EventEntries.RodeoId == rodeoId
                         && e.EventEntries.TeamId == teamId
                         && e.CompetitionEvents.GoNumber == goNum).OrderBy(e => e.CompetitionEvents.EventId)
                     .Select(e => e.EventEntries).ToListAsync();
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Log(LogLevel.Error, ex, "Error in GetRelatedByTeam");
                throw;
            }
        }
    }
}
