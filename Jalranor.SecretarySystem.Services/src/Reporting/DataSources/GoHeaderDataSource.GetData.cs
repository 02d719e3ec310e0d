/*
 * Builds the one header row of a go-round report from the report's parameters. The event selection
 * is expanded to its linked event ids, and the rodeo's competition events for those events are
 * loaded, narrowed to the go when one is given. Among these, the event with the lowest go number
 * supplies the event and go details, taken from within the requested competition when one is
 * given. GoComplete is checked over the loaded go events and PerfComplete over every event of the
 * selected competition; both are false when nothing is found.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public partial class GoHeaderDataSource
    {
        /// <summary>
        /// The single header row of a go-round report: the report's display options, the event
        /// and go, and whether the go and the performance have all their rides complete.
        /// </summary>
        public async Task<IEnumerable> GetData(Report report)
        {
            // @RodeoId is required: if the parameter is missing, reading its Value throws.
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;
            var eventSelectionId = (EventSelectionIds?)report.Parameters.FirstOrDefault(p => p.Name == "@EventSelectionId")?.Value;
            // A missing @GoNumber or @CompetitionId becomes 0, which the filters below treat as
            // every go or competition.
            var goNumber = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@GoNumber")?.Value ?? 0;
            var competitionId = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@CompetitionId")?.Value ?? 0;

            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            // One selection can link to several events, and all of them are used.
            var eventIds = await uow.EventSelectionLinks
                .Where(l => l.EventSelectionID == eventSelectionId)
                .Select(l => l.EventID)
                .ToListAsync();
            var competitionEvents = await uow.CompetitionEvents.AsNoTracking()
                .Include(c => c.Event)
                .Where(c => c.RodeoId == rodeoId && eventIds.Contains(c.EventId) && (goNumber == 0 || c.GoNumber == goNumber))
                .ToListAsync();
            // The competition filter is applied in memory only here, so GoComplete still covers
            // every competition of the go. Example: with competitionId 0 and gos 2 and 1 found,
            // the go 1 event is picked.
            var selected = competitionEvents
                .Where(c => competitionId == 0 || c.CompetitionId == competitionId)
                .OrderBy(c => c.GoNumber)
                .FirstOrDefault();
            // The performance is every event of the selected competition, not only this one.
            var performanceEvents = selected == null
                ? new List<CompetitionEvent>()
                : await uow.CompetitionEvents.AsNoTracking().Where(c => c.CompetitionId == selected.CompetitionId).ToListAsync();
            // The selection's display value is preferred over the event description for EventName.
            var eventSelection = await uow.EventSelections.AsNoTracking().FirstOrDefaultAsync(e => e.EventSelectionID == eventSelectionId);

            return new List<GoHeaderData>
            {
                new GoHeaderData
                {
                    // With no event selected, the go number falls back to the requested one and
                    // the event and go types to Unknown.
                    RodeoId = rodeoId,
                    // As on the go-round report, a missing WhatIf means false and a missing Show
                    // option means true.
                    WhatIf = GetFlag(report, "@WhatIf", false),
                    ShowAggregateData = GetFlag(report, "@ShowAggregateData", true),
                    ShowMemberNumber = GetFlag(report, "@ShowMemberNumber", true),
                    ShowPayoff = GetFlag(report, "@ShowPayoff", true),
                    ShowWorldEarnings = GetFlag(report, "@ShowWorldEarnings", true),
                    ShowAllContestants = GetFlag(report, "@ShowAllContestants", true),
                    EventType = selected?.Event?.EventType ?? EventType.Unknown,
                    EventName = eventSelection?.DisplayValue ?? selected?.Event?.Description,
                    GoType = selected?.GoType ?? GoType.Unknown,
                    GoNumber = selected?.GoNumber ?? goNumber,
                    GoComplete = competitionEvents.Any() && competitionEvents.All(c => c.AllRidesComplete),
                    PerfComplete = performanceEvents.Any() && performanceEvents.All(c => c.AllRidesComplete)
                }
            };
        }

        /// <summary>
        /// Reads a boolean report parameter and gives whenMissing when the parameter or its value
        /// is absent; a value of another type throws on the cast.
        /// </summary>
        private static bool GetFlag(Report report, string name, bool whenMissing)
        {
            var value = report.Parameters.FirstOrDefault(p => p.Name == name)?.Value;
            return value == null ? whenMissing : (bool)value;
        }
    }
}
