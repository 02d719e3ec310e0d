using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    public class EventService : ServiceBase, IEventService
    {
        public async Task<ICollection<Event>> GetContestantEvents(int rodeoId, int contestantId)
        {
            // Each contestant entry yields its Event, so an event entered more than once appears
            // more than once.
            return await UnitOfWork.ContestantEvents
                .Where(e => e.RodeoId == rodeoId && e.MemberId == contestantId)
                .Select(c => c.Event)
                .ToListAsync();
        }

        /// <summary>
        /// Gets a single Event from the database
        /// </summary>
        public Event Get(int eventId)
        {
            // Returns null when no event has this id.
            return UnitOfWork.Events.FirstOrDefault(e => (int)e.EventId == eventId);
        }

        /// <summary>
        /// Gets a list of all the events in the database. If a list of EventIds is specified then only these
        /// events are returned.
        /// </summary>
        public List<Event> GetList(List<EventIds> eventIds)
        {
            var unitOfWork = UnitOfWork;

            // A null or empty list means no filter, so every event is returned rather than none.
            if (eventIds != null && eventIds.Any())
            {
                return unitOfWork.Events
                    .Where(e => eventIds.Contains(e.EventId))
                    .OrderBy(x => x.DisplayOrder)
                    .ToList();
            }
            else
            {
                return unitOfWork.Events
                    .OrderBy(x => x.DisplayOrder)
                    .ToList();
            }
        }

        /// <summary>
        /// Handles the rule that Team Roping, its headers and its heelers all map to the headers
        /// and heelers. Anything else is just returned as is.
        /// </summary>
        public List<EventIds> GetMappedChildEvents(EventIds eventId)
        {
            // Team roping, its headers and its heelers all give the headers and heelers (each side's
            // partner side), so Team Roping never appears in its own result.
            if (eventId == EventIds.TR || eventId == EventIds.TRHD || eventId == EventIds.TRHL)
            {
                return new List<EventIds> { EventIds.TRHD, EventIds.TRHL};
            }
            else
            {
                // Any other event maps only to itself, giving a one-item list.
                return new List<EventIds> { eventId };
            }
        }

        public List<Event> GetEventsForRodeo(int rodeoId, bool includeTeamRoping)
        {
            return UnitOfWork.CompetitionEvents
                .Where(c => c.RodeoId == rodeoId && (includeTeamRoping || c.EventId != EventIds.TR))
                .Select(c => c.Event)
                .AsEnumerable()
                .DistinctBy(c => c.EventId)
                .OrderBy(c => c.DisplayOrder)
                .ToList();
        }

        public List<EventConfiguration> GetEventConfigurationForRodeo(int rodeoId)
        {
            return UnitOfWork.EventConfigurations
                .Where(c => c.RodeoId == rodeoId)
                .ToList();
        }
    }
}
