/*
 * Looks up a rodeo's event entries joined to their competition events. Two methods take a list of
 * competition event ids and, for each, find entries now in that event but originally from another
 * one whose rides are all complete; the qualified variant also leaves out original events with
 * EventId 8, 9 or 10. A third method finds a member's entry in the same rodeo, event and GoNumber
 * as a given competition event. Each method takes UnitOfWork once for both sides of its join.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    public partial class EventEntryService : ServiceBase, IEventEntryService
    {
        /// <summary>
        /// Runs one query per id and concatenates the results without removing duplicates. For
        /// example, two entries moved from 5 into 7 give [5, 5], and an empty compEvtIds gives an
        /// empty list.
        /// </summary>
        public async Task<List<int>> GetEventsCompletedThatShouldntBeById(int rodeoId, List<int> compEvtIds)
        {
            var eventList = new List<int>();
            var uow = UnitOfWork;

            foreach (var ceId in compEvtIds)
            {
                // The join is on the entry's original competition event, so AllRidesComplete is
                // checked on the event the entry came from, not the one it sits in now.
                eventList.AddRange(await uow.EventEntries.Join(uow.CompetitionEvents,
                    ee => ee.OriginalCompetitionEventId,
                    ce => ce.CompetitionEventId,
                    (ee, ce) => new {ee, ce}).Where(x => x.ee.RodeoId == rodeoId && x.ee.OriginalCompetitionEventId != ceId && x.ee.CompetitionEventId == ceId && x.ce.AllRidesComplete == true)
                    .Select(ee => ee.ee.OriginalCompetitionEventId ?? 0).ToListAsync());
            }
            return eventList;
        }

        /// <summary>
        /// Works like the method above, with the original event's EventId also required to be none
        /// of 8, 9 or 10.
        /// </summary>
        public async Task<List<int>> GetQualifiedEventsCompletedThatShouldntBeById(int rodeoId, List<int> compEvtIds)
        {
            var eventList = new List<int>();
            var uow = UnitOfWork;

            foreach (var ceId in compEvtIds)
            {
                eventList.AddRange(await uow.EventEntries.Join(uow.CompetitionEvents,
                    ee => ee.OriginalCompetitionEventId,
                    ce => ce.CompetitionEventId,
                    (ee, ce) => new { ee, ce }).Where(x => x.ee.RodeoId == rodeoId && x.ee.OriginalCompetitionEventId != ceId && x.ee.CompetitionEventId == ceId && x.ce.AllRidesComplete == true && ((int)x.ce.EventId != 8 && (int)x.ce.EventId != 9 && (int)x.ce.EventId != 10))
                    .Select(ee => ee.ee.OriginalCompetitionEventId ?? 0).ToListAsync());
            }
            return eventList;
        }

        /// <summary>
        /// When nothing matches, FirstOrDefault replaces the placeholder with null, so callers get
        /// null rather than an empty entry.
        /// </summary>
        public async Task<Data.Local.Entity.EventEntry> GetPreviousCompetitionEvent(int memberId, CompetitionEvent competitionEvent, List<int> excludedCompEvtIds)
        {
            var previousEvent = new Data.Local.Entity.EventEntry();

            try
            {
                // The filter keeps only entries of the same member in the same rodeo, event and
                // GoNumber, skipping excludedCompEvtIds. If there are several, the first from an
                // unordered query is taken. One unit of work serves both sides of the join.
                var uow = UnitOfWork;
                // All matching rows are loaded by ToListAsync before the first one is picked in
                // memory.
                previousEvent = (await uow.EventEntries.Join(uow.CompetitionEvents,
                    ee => ee.CompetitionEventId,
                    ce => ce.CompetitionEventId,
                    (ee, ce) => new { ee, ce }).Where(x => x.ee.MemberId == memberId && x.ce.GoNumber == competitionEvent.GoNumber && x.ee.RodeoId == competitionEvent.RodeoId && x.ce.EventId == competitionEvent.EventId && !excludedCompEvtIds.Contains((int)x.ee.CompetitionEventId))
                    .Select(ce => ce.ee).ToListAsync()).FirstOrDefault();

            }
            catch (System.Exception ex)
            {

                // Logs at Fatal, then rethrows with the original stack trace.
                Jalranor.Common.Logging.LoggerService.Instance.Log(Jalranor.Common.Logging.Models.LogLevel.Fatal, $"Error Getting previous Competition event: {ex.Message}", ex);
                throw;
            }

            return previousEvent;

        }
    }
}
