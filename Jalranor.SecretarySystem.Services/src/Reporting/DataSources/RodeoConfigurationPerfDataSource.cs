/*
 * Summarises each competition event of a rodeo, meaning an event in one go of one performance. A
 * row gives the performance, its start date, the go, entry counts and added money. The competition
 * events, a two-field projection of the entries and the event configurations are each loaded once;
 * counting and lookup then happen in memory.
 */
using System;
using System.Collections;
using System.Data.Entity;
using System.Linq;
using Caliburn.Micro;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    /// <summary>
    /// Performance summary rows (event, go, entries and added money of each performance) sorted
    /// by entries, largest first.
    /// </summary>
    public class RodeoConfigurationPerfDataSource : IDataSource
    {
        public Type DataType => typeof(RodeoConfigurationPerfData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            // @RodeoId must be present; a missing parameter makes the unboxing to int throw.
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId")?.Value;

            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            var competitionEvents = await uow.CompetitionEvents.AsNoTracking()
                .Include(c => c.Competition)
                .Include(c => c.Event)
                .Where(c => c.RodeoId == rodeoId)
                .ToListAsync();
            // Only entries placed in a competition event and held by a member or a team are
            // counted. TotalEntries counts the whole event across every performance, while Entries
            // counts only this competition event. For example, 30 entries split 10 and 20 between
            // two performances show TotalEntries 30 on both rows and Entries 10 and 20.
            var entries = await uow.EventEntries.AsNoTracking()
                .Where(e => e.RodeoId == rodeoId && e.CompetitionEventId != null && (e.MemberId != null || e.TeamId != null))
                .Select(e => new { e.CompetitionEventId, e.CompetitionEvent.EventId })
                .ToListAsync();
            // An event with no configuration gets the default value for AddedMoney, because
            // FirstOrDefault finds nothing.
            var configs = IoC.Get<IEventConfigurationService>().GetEventConfigForRodeo(rodeoId, true);

            // One row per event and go of each performance; the added money is the event's
            // committee and sponsor purse.
            var data = competitionEvents.Select(c => new RodeoConfigurationPerfData
            {
                EventName = c.Event?.Description,
                TotalEntries = entries.Count(e => e.EventId == c.EventId),
                Performance = c.Competition?.Description,
                StartDate = c.Competition?.StartDate,
                GoNumber = c.GoNumber,
                Entries = entries.Count(e => e.CompetitionEventId == c.CompetitionEventId),
                AddedMoney = configs.Where(e => e.EventId == c.EventId).Select(e => e.CommitteePurse + e.SponsorPurse).FirstOrDefault(),
                DisplayOrder = c.Event?.DisplayOrder ?? 0
            }).OrderByDescending(x => x.Entries);

            // Sorting is by this performance's Entries only. OrderByDescending is stable, so ties
            // keep the order of the query; DisplayOrder is filled in but not used for sorting.
            return data.ToList();
        }
    }
}
