/*
 * Declares event lookups: a contestant's events at a rodeo, which is the only async member, and
 * synchronous reads of events by id or list, mapped child events, a rodeo's events and its event
 * configurations.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface IEventService
    {
        Task<ICollection<Event>> GetContestantEvents(int rodeoId, int contestantId);

        Event Get(int activeEventId);

        List<Event> GetList(List<EventIds> eventIds = null);

        List<EventIds> GetMappedChildEvents(EventIds eventId);

        List<Event> GetEventsForRodeo(int rodeoId, bool includeTeamRoping = true);

        List<EventConfiguration> GetEventConfigurationForRodeo(int rodeoId);
    }
}
