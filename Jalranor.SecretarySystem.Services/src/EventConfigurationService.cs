/*
 * Reads and writes per-rodeo event configurations and added winnings through the shared
 * UnitOfWork, and derives go counts from competition event rows. Read methods build Entity
 * Framework queries filtered by rodeo and event, and return lists, single rows or counts. Each
 * write method logs an audit entry, stages its changes and saves them in one call. On failure it
 * hands the exception to HandleException and then rethrows it to the caller.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    public class EventConfigurationService : ServiceBase, IEventConfigurationService
    {
        /// <summary>
        /// Loads every configuration of the rodeo with its Event. Rows whose event code is TRHD or
        /// TRHL are dropped unless includeTRHX is true. ToList runs the query at once.
        /// </summary>
        public List<EventConfiguration> GetEventConfigForRodeo(int rodeoId, bool includeTRHX = false)
        {
            var configurations =   UnitOfWork.EventConfigurations.Where(i => i.RodeoId == rodeoId)
                                    .Include(t => t.Event)
                                    .Where(t => includeTRHX || (t.Event.Code != "TRHD" && t.Event.Code != "TRHL"))
                                    .ToList();

            return configurations;
        }

        public EventConfiguration GetEventConfigForRodeoEvent(int rodeoId, EventIds eventId)
        {
            // Runs the shared query synchronously and returns the first match, or null when the
            // rodeo has no configuration for that event.
            return GetConfigForRodeoEventQuery(rodeoId, eventId).Include(t=>t.Event).FirstOrDefault();
        }

        public async Task UpdateEventConfig(EventConfiguration configuration)
        {
            try
            {
                LoggerService.Instance.Audit($"Updating event configuration with id: {configuration.EventConfigurationId}", configuration);
                // Keeping one reference means the staged change and the save go through the same
                // context object.
                var unitOfWork = UnitOfWork;

                // AddOrUpdate matches on the entity key, inserting the row when none exists and
                // overwriting it otherwise.
                unitOfWork.EventConfigurations.AddOrUpdate(configuration);
                await unitOfWork.SaveChangesAsync();
            }
            catch (System.Exception e)
            {
                HandleException(e);
                // A bare throw rethrows the original exception with its stack trace after
                // HandleException has dealt with it.
                throw;
            }
        }

        public Task<EventConfiguration> GetEventConfigForRodeoEventAsync(int rodeoId, EventIds eventId)
        {
            return GetConfigForRodeoEventQuery(rodeoId, eventId)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// The query is left unexecuted so callers choose the sync or async terminal call; Event is
        /// included here for both.
        /// </summary>
        private IQueryable<EventConfiguration> GetConfigForRodeoEventQuery(int rodeoId, EventIds eventId)
        {
            return UnitOfWork.EventConfigurations
                .Include(q => q.Event)
                .Where(i => i.RodeoId == rodeoId && i.EventId == eventId);
        }

        public Task<List<AddedWinnings>> GetAdditionalWinningsForRodeoEventAsync(int rodeoId, EventIds eventId)
        {
            return UnitOfWork.AddedWinnings.Where(i => i.RodeoId == rodeoId
                                                        && i.EventId == eventId).ToListAsync();
        }

        /// <summary>
        /// Awaits one query per event in turn and concatenates the results; an empty event list
        /// gives an empty list.
        /// </summary>
        public async Task<List<AddedWinnings>> GetAdditionalWinningsForRodeoEventAsync(int rodeoId, List<Event> events)
        {
            var retval = new List<AddedWinnings>();

            foreach (var rodeoEvent in events)
            {
                var winnings =  await GetAdditionalWinningsForRodeoEventAsync(rodeoId, rodeoEvent.EventId);
                retval.AddRange(winnings);
            }

            return retval;
        }

        /// <summary>
        /// Returns the highest GoNumber, not a row count: long-go rows numbered 1, 2 and 3 give 3.
        /// The nullable cast lets Max yield null on no rows instead of throwing.
        /// </summary>
        public async Task<int> GetLongGoCount(int rodeoId, EventIds eventId)
        {
            // The highest long-go number; a rodeo event with no long-go rows gives zero.
            var longGoCount = await UnitOfWork.CompetitionEvents.Where(ce => 
                                            ce.EventId == eventId
                                            && ce.GoType == GoType.LongGo
                                            && ce.RodeoId == rodeoId)
                                            .MaxAsync(ce => (int?)ce.GoNumber);

            return longGoCount ?? 0;
        }

        /// <summary>
        /// Counts distinct go numbers among progressive rows, so rows numbered 1, 1 and 2 give 2,
        /// and no rows give zero.
        /// </summary>
        public async Task<int> GetProgressiveGoCount(int rodeoId, EventIds eventId)
        {
            var progressiveGoCount = await UnitOfWork.CompetitionEvents.Where(ce => 
                                            ce.EventId == eventId
                                            && ce.GoType == GoType.Progressive
                                            && ce.RodeoId == rodeoId)
                                            .Select(ce => ce.GoNumber)
                                            .Distinct()
                                            .CountAsync();
            return progressiveGoCount;
        }

        public async Task UpdateAddedWinnings(AddedWinnings addedWinnings)
        {
            try
            {
                LoggerService.Instance.Audit("Updating addedwinnings", addedWinnings);
                var unitOfWork = UnitOfWork;

                unitOfWork.AddedWinnings.AddOrUpdate(addedWinnings);
                await unitOfWork.SaveChangesAsync();
            }
            catch (System.Exception e)
            {
                HandleException(e);
                throw;
            }
        }

        public async Task UpdateAddedWinnings(IEnumerable<AddedWinnings> addedWinnings)
        {
            try
            {
                LoggerService.Instance.Audit("Updating addedwinnings", addedWinnings);
                var unitOfWork = UnitOfWork;

                foreach(var addedWinning in addedWinnings)
                {
                    // An id above zero marks a row already stored: it is attached and flagged
                    // Modified so every column is updated. Otherwise it is added as a new row.
                    if(addedWinning.AddedWinningsId > 0)
                    {
                        unitOfWork.AddedWinnings.Attach(addedWinning);
                        unitOfWork.Entry(addedWinning).State = EntityState.Modified;
                    }
                    else
                    {
                        unitOfWork.AddedWinnings.Add(addedWinning);
                    }
                }

                // One save writes all the inserts and updates staged by the loop.
                await unitOfWork.SaveChangesAsync();
            }
            catch (System.Exception e)
            {
                HandleException(e);
                throw;
            }
        }

        public async Task RemoveAddedWinnings(int rodeoId, EventIds eventId)
        {
            try
            {
                LoggerService.Instance.Audit("Removing addedwinnings", eventId, rodeoId);
                var unitOfWork = UnitOfWork;
                // The query is deferred and runs when the loop enumerates it; each match is marked
                // for deletion until the save, and no matches leave nothing to delete.
                var addedWinnings =  unitOfWork.AddedWinnings.Where(i => i.RodeoId == rodeoId
                                                            && i.EventId == eventId);

                foreach (var winning in addedWinnings)
                {
                    unitOfWork.AddedWinnings.Remove(winning);
                }

                await unitOfWork.SaveChangesAsync();
            }
            catch (System.Exception e)
            {
                HandleException(e);
                throw;
            }
        }
    }
}
