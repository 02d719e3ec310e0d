/*
 * Builds the position report rows for a rodeo from three reads and an in-memory join. It first
 * looks up the event ids of the event selection. It then loads the rodeo's matching entries with
 * their event, competition and member. Finally it loads every contestant event of the rodeo and
 * matches each entry to its contestant number.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Contracts.Judging;
using Jalranor.SecretarySystem.Services.Reporting;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Reads the position report rows from the event entries of a rodeo.
    /// </summary>
    public class JudgingSheetReportService : ServiceBase, IJudgingSheetReportService
    {
        public async Task<List<PositionData>> GetOasData(int? rodeoId, int? eventSelectionId, int? goNumber, int? competitionId)
        {
            var uow = UnitOfWork;
            // A missing selection becomes 0 cast to EventSelectionIds. A missing go or competition
            // becomes 0, which the query below treats as no filter.
            var selection = (EventSelectionIds)(eventSelectionId ?? 0);
            var goFilter = goNumber ?? 0;
            var competitionFilter = competitionId ?? 0;

            // Only the event ids of the selection are read here, and the list then goes into the
            // entries query as a Contains filter.
            var eventIds = await uow.EventSelectionLinks
                .Where(l => l.EventSelectionID == selection)
                .Select(l => l.EventID)
                .ToListAsync();
            // Example: go 2 with competition 0 keeps the entries of every competition in go 2.
            var entries = await uow.EventEntries.AsNoTracking()
                .Include(e => e.CompetitionEvent.Event)
                .Include(e => e.CompetitionEvent.Competition)
                .Include(e => e.Member)
                .Where(e => e.RodeoId == rodeoId &&
                            eventIds.Contains(e.CompetitionEvent.EventId) &&
                            (goFilter == 0 || e.CompetitionEvent.GoNumber == goFilter) &&
                            (competitionFilter == 0 || e.CompetitionEvent.CompetitionId == competitionFilter))
                .ToListAsync();
            // Contestant numbers are matched in memory by member and event. When no row matches,
            // FirstOrDefault leaves the number at its default value.
            var contestantEvents = await uow.ContestantEvents.AsNoTracking()
                .Where(ce => ce.RodeoId == rodeoId)
                .ToListAsync();

            // Rows follow the go and then the go position, so the sheet reads in running order.
            return entries
                .OrderBy(e => e.CompetitionEvent.GoNumber)
                .ThenBy(e => e.GoPosition)
                .Select(e => new PositionData
                {
                    GoPosition = e.GoPosition,
                    OriginalGoPosition = e.OriginalGoPosition,
                    CompPosition = e.CompetitionPosition,
                    OriginalCompPosition = e.OriginalCompetitionPosition,
                    ContestantNumber = contestantEvents
                        .Where(ce => ce.MemberId == e.MemberId && ce.EventId == e.CompetitionEvent.EventId)
                        .Select(ce => ce.ContestantNumber)
                        .FirstOrDefault(),
                    ContestantName = e.Member?.GetName() ?? string.Empty,
                    GoNumber = e.CompetitionEvent.GoNumber,
                    EventName = e.CompetitionEvent.Event?.Description,
                    PerformanceDescription = e.CompetitionEvent.Competition?.Description
                })
                .ToList();
        }
    }
}
