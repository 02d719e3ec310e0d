/*
 * Builds the rows of a judges sheet for one rodeo and event selection. Entries of the linked
 * events are loaded together with their event, competition, member, stock and turnout. They are
 * sorted and turned into rows by CreateRow, and each member's details are then added.
 * ProcessSpecialTeams and ProcessEventTeams adjust the rows for teams. Reride entries become rows
 * whose position starts with R, and after each section of entry rows UpdateRerideSections supplies
 * the reride rows to list. CreateRow reads the _rodeo field, so that field must be set before any
 * row is built.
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
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public partial class JudgesSheetDataSource
    {
        /// <summary>
        /// One row per entry of the selected event's competition events (narrowed to the go and
        /// competition when given), in event, performance, go, section and position order. Team
        /// entries are merged into one row per team and the go's rerides are listed again under
        /// every section.
        /// </summary>
        public async Task<IEnumerable> GetData(Report report)
        {
            // The report screen hands the event selection over as an EventSelectionIds and the
            // others as ints.
            int? rodeoId = (int?)report.Parameters.First(p => p.Name == "@RodeoId").Value;
            // @RodeoId and @EventSelectionId are required, and First throws if either is missing;
            // the go and competition are optional.
            var eventSelectionId = (EventSelectionIds?)report.Parameters.First(p => p.Name == "@EventSelectionId").Value;
            int? goNumber = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@GoNumber")?.Value;
            int? competitionId = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@CompetitionId")?.Value;

            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            var teamService = IoC.Get<ITeamService>();

            // The rodeo is kept in the _rodeo field because CreateRow reads its UseTagNumber
            // setting.
            _rodeo = await uow.Rodeos.AsNoTracking().FirstOrDefaultAsync(r => r.RodeoId == rodeoId);
            // An unknown rodeo yields an empty sheet before any entries are loaded.
            if (_rodeo == null)
            {
                return new List<JudgesSheetData>();
            }

            var eventIds = await uow.EventSelectionLinks
                .Where(l => l.EventSelectionID == eventSelectionId)
                .Select(l => l.EventID)
                .ToListAsync();
            // A go or competition of 0 or null means every go or competition of the event.
            var goFilter = goNumber ?? 0;
            var competitionFilter = competitionId ?? 0;

            // Rodeo, linked event, go and competition are all filtered in the query. The includes
            // load the event, competition, member, stock contractor and turnout that CreateRow and
            // the member block read.
            var entries = await uow.EventEntries.AsNoTracking()
                .Include(e => e.CompetitionEvent.Event)
                .Include(e => e.CompetitionEvent.Competition)
                .Include(e => e.Member)
                .Include(e => e.Stock.Contractor)
                .Include(e => e.TurnoutData)
                .Where(e => e.RodeoId == _rodeo.RodeoId &&
                            eventIds.Contains(e.CompetitionEvent.EventId) &&
                            (goFilter == 0 || e.CompetitionEvent.GoNumber == goFilter) &&
                            (competitionFilter == 0 || e.CompetitionEvent.CompetitionId == competitionFilter))
                .ToListAsync();

            // Rodeo stock and contestant events are loaded once for the whole rodeo and searched
            // in memory for each row.
            var rodeoStock = await uow.RodeoStock.AsNoTracking().Where(s => s.RodeoId == _rodeo.RodeoId).ToListAsync();
            var contestantEvents = await uow.ContestantEvents.AsNoTracking().Where(ce => ce.RodeoId == _rodeo.RodeoId).ToListAsync();

            var rows = entries
                .OrderBy(e => e.CompetitionEvent.Event.DisplayOrder)
                .ThenBy(e => e.CompetitionEvent.Competition.SequenceNumber)
                .ThenBy(e => e.CompetitionEvent.GoNumber)
                .ThenBy(e => e.CompetitionEvent.SectionNumber)
                .ThenBy(e => e.CompetitionPosition)
                .Select(e =>
                {
                    // Rows are built after sorting, so the list keeps event display order,
                    // competition sequence, go, section and position.
                    var row = CreateRow(e.CompetitionEvent, e.StockId, e.Stock, rodeoStock);
                    // Position is text so that reride rows can show R numbers in the same column.
                    row.Position = e.CompetitionPosition.ToString();
                    row.TeamId = e.TeamId;
                    row.TurnoutCode = e.TurnoutData?.Code;
                    // As on the standings report, aqua marks a turnout whose code adjusts payoff
                    // and yellow any other turnout.
                    row.TurnoutColor = e.TurnoutData == null ? null : (e.TurnoutData.AdjustsPayoff ? "Aqua" : "Yellow");
                    // An entry without a member keeps its member fields at their defaults.
                    if (e.Member != null)
                    {
                        row.MemberId = e.Member.MemberId;
                        row.Fullname = e.Member.GetName();
                        row.PublishName = e.Member.GetPublishName();
                        row.FirstName = e.Member.FirstName;
                        row.LastName = e.Member.LastName;
                        row.Suffix = e.Member.Suffix;
                        row.Nickname = e.Member.Nickname;
                        // The contestant number is looked up for this member in this entry's
                        // event; if none is found it is null.
                        row.ContestantNumber = contestantEvents
                            .Where(ce => ce.MemberId == e.Member.MemberId && ce.EventId == e.CompetitionEvent.EventId)
                            .Select(ce => ce.ContestantNumber.ToString())
                            .FirstOrDefault();
                    }

                    return row;
                })
                .ToList();

            // Contestants entered alone show their team name; team entries become one row each.
            ProcessSpecialTeams(rows.Where(r => !r.TeamId.HasValue && r.MemberId > 0).ToList(), teamService, _rodeo.RodeoId);
            // ProcessEventTeams returns a new list that replaces rows, so team rows are already
            // merged when the rows are grouped by section.
            rows = await ProcessEventTeams(rows, teamService, _rodeo.RodeoId);

            // Rerides are narrowed by go but not by competition. They are ordered by reride
            // number, and that order carries into each section.
            var rerides = await uow.RerideEntries.AsNoTracking()
                .Include(r => r.CompetitionEvent.Event)
                .Include(r => r.CompetitionEvent.Competition)
                .Include(r => r.Stock.Contractor)
                .Where(r => r.RodeoId == _rodeo.RodeoId &&
                            eventIds.Contains(r.CompetitionEvent.EventId) &&
                            (goFilter == 0 || r.CompetitionEvent.GoNumber == goFilter))
                .OrderBy(r => r.RerideNumber)
                .ToListAsync();
            var rerideRows = rerides.Select(r =>
            {
                var row = CreateRow(r.CompetitionEvent, r.StockId, r.Stock, rodeoStock);
                // Reride rows have no member; the position is R plus the reride number, e.g. R2.
                row.Position = "R" + r.RerideNumber;
                return row;
            }).ToList();

            var result = new List<JudgesSheetData>();
            // GroupBy keeps sections in the order they first appear in the sorted rows. Each
            // section's rows are followed by the reride rows UpdateRerideSections returns for that
            // section number.
            foreach (var section in rows.GroupBy(r => r.Section))
            {
                result.AddRange(section);
                result.AddRange(UpdateRerideSections(rerideRows, section.Key));
            }

            return result;
        }

        /// <summary>
        /// The event, performance and stock part of a row. The rodeo's own name, brand, delivery
        /// and tag number of the stock win over the stock's base values.
        /// </summary>
        private JudgesSheetData CreateRow(CompetitionEvent competitionEvent, int? stockId, Stock stock, List<RodeoStock> rodeoStock)
        {
            // A rodeo stock record for this stock in this event is preferred, and otherwise any
            // record of the stock at the rodeo is used.
            var rs = rodeoStock.FirstOrDefault(s => s.StockId == stockId && s.EventId == competitionEvent.EventId)
                     ?? rodeoStock.FirstOrDefault(s => s.StockId == stockId);
            // An empty rodeo brand or name falls back to the stock's own value, and an Unassigned
            // delivery type falls back to the stock's type. The tag number shows only when the
            // rodeo uses tag numbers.
            return new JudgesSheetData
            {
                EventName = competitionEvent.Event?.Description,
                EventOrder = competitionEvent.Event?.DisplayOrder ?? 0,
                EventType = competitionEvent.Event?.EventType.ToString(),
                Performance = competitionEvent.Competition?.Description,
                GoNumber = competitionEvent.GoNumber.ToString(),
                Section = competitionEvent.SectionNumber,
                StockNumber = stockId,
                Brand = string.IsNullOrEmpty(rs?.Brand) ? stock?.Brand : rs.Brand,
                StockName = string.IsNullOrEmpty(rs?.Name) ? stock?.Name : rs.Name,
                ContractorInitials = stock?.Contractor?.Initials,
                ContractorName = stock?.Contractor?.Name,
                DeliveryType = (rs == null || rs.DeliveryType == DeliveryType.Unassigned ? stock?.DeliveryType : rs.DeliveryType)?.ToString(),
                TagNumber = _rodeo.UseTagNumber ? rs?.TagNumber : null
            };
        }
    }
}
