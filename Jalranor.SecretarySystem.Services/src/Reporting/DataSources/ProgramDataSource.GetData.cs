/*
 * Builds the rows of a rodeo's program report. It reads the rodeo, all event selection links, the
 * rodeo's entries with their related data, its contestant events and its rodeo stock, each without
 * change tracking. The reads run one after another on a single unit of work. The entries are then
 * sorted and turned into ProgramData rows in memory, using lookups against the lists loaded first.
 */
using System.Collections;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public partial class ProgramDataSource
    {
        /// <summary>
        /// The program: each performance's draw, event by event in go, section and position order,
        /// with the contestant's number, name and hometown and the drawn animal. The rodeo's own
        /// name, brand, delivery and tag number of the stock win over the stock's base values.
        /// </summary>
        public async Task<IEnumerable> GetData(Report report)
        {
            // First throws when no parameter is named @RodeoId, and the cast throws unless the
            // value is a boxed int.
            var rodeoId = (int)report.Parameters.First(p => p.Name == "@RodeoId").Value;
            // Throws InvalidOperationException until the IoC hooks are pointed at a container.
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            // Can be null; then every row gets TagNumber 0.
            var rodeo = await uow.Rodeos.AsNoTracking().FirstOrDefaultAsync(r => r.RodeoId == rodeoId);
            // Loaded whole, not filtered by rodeo. An event with no link gets
            // EventSelectionIds.Unknown, and with several links the first one found wins.
            var links = await uow.EventSelectionLinks.AsNoTracking().ToListAsync();
            // Entries without a member or competition event are left out. The includes bring in
            // every navigation the projection reads, though Stock can still be null.
            var entries = await uow.EventEntries.AsNoTracking()
                .Include(e => e.CompetitionEvent.Event)
                .Include(e => e.CompetitionEvent.Competition)
                .Include(e => e.Member.HometownState)
                .Include(e => e.Stock.Contractor)
                .Include(e => e.TurnoutData)
                .Where(e => e.RodeoId == rodeoId && e.MemberId != null && e.CompetitionEventId != null)
                .ToListAsync();
            // Used to look up each row's contestant number by member and event; the number is null
            // when there is no match.
            var contestantEvents = await uow.ContestantEvents.AsNoTracking().Where(ce => ce.RodeoId == rodeoId).ToListAsync();
            // Per-rodeo stock values that override the stock's own values when they are set.
            var rodeoStock = await uow.RodeoStock.AsNoTracking().Where(s => s.RodeoId == rodeoId).ToListAsync();

            // Sorts in memory: by competition sequence first, then event display order, go,
            // section and position. So every row of competition 1 comes before any row of
            // competition 2.
            return entries
                .OrderBy(e => e.CompetitionEvent.Competition.SequenceNumber)
                .ThenBy(e => e.CompetitionEvent.Event.DisplayOrder)
                .ThenBy(e => e.CompetitionEvent.GoNumber)
                .ThenBy(e => e.CompetitionEvent.SectionNumber)
                .ThenBy(e => e.CompetitionPosition)
                .Select(e =>
                {
                    var competitionEvent = e.CompetitionEvent;
                    // Null when the stock has no rodeo entry for this event; then brand, name and
                    // delivery fall back to the stock's own values. An empty rodeo brand or name,
                    // or an Unassigned rodeo delivery, also falls back.
                    var rs = rodeoStock.FirstOrDefault(s => s.StockId == e.StockId && s.EventId == competitionEvent.EventId);
                    // Hometown skips empty parts: city "Ada" with state code "OK" gives "Ada, OK",
                    // and an empty city gives just "OK".
                    return new ProgramData
                    {
                        RodeoId = rodeoId,
                        CompetitionId = competitionEvent.CompetitionId,
                        CompetitionDescription = competitionEvent.Competition.Description,
                        GoPosition = e.GoPosition,
                        GoNumber = competitionEvent.GoNumber,
                        GoType = competitionEvent.GoType,
                        EventSelectionId = links.FirstOrDefault(l => l.EventID == competitionEvent.EventId)?.EventSelectionID ?? EventSelectionIds.Unknown,
                        EventOrder = competitionEvent.Event.DisplayOrder,
                        EventName = competitionEvent.Event.Description,
                        EventType = competitionEvent.Event.EventType.ToString(),
                        TeamId = e.TeamId,
                        ContestantNumber = contestantEvents.FirstOrDefault(ce => ce.MemberId == e.MemberId && ce.EventId == competitionEvent.EventId)?.ContestantNumber,
                        ContestantName = e.Member.GetPublishName(),
                        Hometown = string.Join(", ", new[] { e.Member.HometownCity, e.Member.HometownState?.Code }.Where(s => !string.IsNullOrEmpty(s))),
                        Brand = string.IsNullOrEmpty(rs?.Brand) ? e.Stock?.Brand : rs.Brand,
                        Delivery = rs == null || rs.DeliveryType == DeliveryType.Unassigned ? e.Stock?.DeliveryType ?? DeliveryType.Unassigned : rs.DeliveryType,
                        StockName = string.IsNullOrEmpty(rs?.Name) ? e.Stock?.Name : rs.Name,
                        ContractorInitials = e.Stock?.Contractor?.Initials,
                        ContractorName = e.Stock?.Contractor?.Name,
                        ContestantSequence = e.CompetitionPosition.ToString(),
                        TurnoutCode = e.TurnoutCodeId,
                        // As on the judges sheet, aqua marks a turnout whose code adjusts payoff
                        // and yellow any other turnout.
                        TurnoutColor = e.TurnoutData == null ? null : (e.TurnoutData.AdjustsPayoff ? "Aqua" : "Yellow"),
                        Section = competitionEvent.SectionNumber,
                        TagNumber = rodeo != null && rodeo.UseTagNumber ? rs?.TagNumber ?? 0 : 0
                    };
                })
                .ToList();
        }
    }
}
