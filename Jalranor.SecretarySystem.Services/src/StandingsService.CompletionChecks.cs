using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Reporting;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// An EntityFramework implementation of <see cref="IStandingsService"/>
    /// </summary>
    public partial class StandingsService : ServiceBase, IStandingsService
    {
        /// <summary>
        /// Gets a value indicating whether or not the aggregate for the competition events is complete.
        /// </summary>
        /// <param name="competitionEventIds">The competition event ids.</param>
        /// <returns>
        /// Returns a value indicating whether or not the aggregate for the competition events is complete.
        /// </returns>
        public async Task<bool> IsAggregateComplete(List<int> competitionEventIds)
        {
            // Rides are checked first, so the flow and entry queries run only when every ride is
            // finished.
            if (!await AllRidesComplete(competitionEventIds))
            {
                return false;
            }

            // Keeps only those given ids that have a flow whose child type is Destination;
            // ids without such a flow need no entries.
            var destinationCompIds = 
                await UnitOfWork.CompetitionEventFlows.Where(f => competitionEventIds.Contains(f.CompetitionEventId) && f.ChildType == EventFlowChildType.Destination)
                    .Select(f => f.CompetitionEventId).Distinct().ToListAsync();

            List<int> destinationEntryIds;

            var destinationIds = destinationCompIds;

            // With no such flows there is nothing left to wait on, so finished rides alone make
            // the aggregate complete.
            if (!destinationIds.Any())
            {
                return true;
            }

            // Only entries with a non-null CompetitionEventId can match, and Distinct keeps one id
            // per event.
            destinationEntryIds = await UnitOfWork.EventEntries
                .Where(e => e.CompetitionEventId.HasValue && destinationIds.Contains(e.CompetitionEventId.Value))
                .Select(e => e.CompetitionEventId.Value).Distinct()
                .ToListAsync();

            // Every collected id needs at least one entry; ids {4, 7} with entries only for 4 give
            // false.
            return destinationIds.All(destinationEntryIds.Contains);
        }

        /// <summary>
        /// Gets a value indicating whether or not all rides for the event are complete.
        /// </summary>
        /// <param name="rodeoId">The rodeo id.</param>
        /// <param name="eventId">The event id.</param>
        /// <returns>
        /// Returns a value indicating whether or not all rides for the event are complete.
        /// </returns>
        public async Task<bool> AllRidesCompleteForEvent(int rodeoId, EventIds eventId)
        {
            // AllAsync is true over an empty set, so a rodeo and event with no competition events
            // reports complete.
            return await UnitOfWork.CompetitionEvents.Where(c => c.RodeoId == rodeoId && c.EventId == eventId).AllAsync(c => c.AllRidesComplete);
        }
    }
}
