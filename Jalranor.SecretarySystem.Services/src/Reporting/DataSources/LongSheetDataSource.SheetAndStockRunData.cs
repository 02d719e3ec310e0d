/*
 * Builds the rows of the long sheet and of the stock run for a rodeo's selected events. Both start
 * from GetContestantEntries, which loads entries, rides, rerides, stock and contestant numbers in
 * bulk and groups them by contestant and event in go order. ContestantEntries.Fill copies the
 * contestant, the event, the first go and all draws onto a row. The long sheet adds score blocks
 * two gos to a row, while the stock run makes one row per group and includes contractor initials
 * in the draws.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public partial class LongSheetDataSource
    {
        /// <summary>
        /// The long sheet: each contestant's gos in a selected event, two gos to a row with the
        /// score, stock and rerides of each, and all the contestant's draws.
        /// </summary>
        private static async Task<IEnumerable> GetData(ISecretarySystemUnitOfWork context, int rodeoId, EventSelectionIds[] eventSelectionIds, ServiceBase service)
        {
            // Score formats are looked up by event id; an event without one prints its value with
            // a plain {0}.
            var formats = GetEventScoreFormats(rodeoId);
            var rows = new List<LongSheetDataRow>();
            foreach (var contestant in await GetContestantEntries(context, rodeoId, eventSelectionIds))
            {
                // A go without a ride has a null score. Timed events show the total time and all
                // others the total score. Rerides are shown only when there was at least one.
                var blocks = contestant.Entries.Select(e => new LongSheetScoreBlock
                {
                    Score = e.Ride == null ? null : string.Format(formats.TryGetValue(e.Entry.CompetitionEvent.EventId, out var format) ? format : "{0}",
                        e.Entry.CompetitionEvent.Event.EventType == EventType.Timed ? e.Ride.TotalTime : e.Ride.TotalScore),
                    Stock = GetStockName(e.Entry.CompetitionEvent.Event.EventType, e.Stock?.Brand, e.Stock?.ContractorInitials, e.Stock?.StockName),
                    Rerides = e.Rerides > 0 ? e.Rerides.ToString() : null,
                    TurnoutCode = e.Entry.TurnoutData?.Code,
                    GoNumber = e.Entry.CompetitionEvent.GoNumber
                }).ToList();
                // Blocks are paired into rows: five entries give rows with blocks 1 and 2, 3 and
                // 4, and 5 alone.
                for (var i = 0; i < blocks.Count; i += 2)
                {
                    // Each row of a contestant repeats the same Fill data, including every draw,
                    // without contractor initials.
                    var row = contestant.Fill(new LongSheetDataRow(blocks.Skip(i).Take(2).ToList()), false);
                    row.Turnout = blocks[i].TurnoutCode;
                    // The second turnout is null when the last row has only one block.
                    row.Turnout2 = blocks.ElementAtOrDefault(i + 1)?.TurnoutCode;
                    rows.Add(row);
                }
            }

            return rows;
        }

        /// <summary>
        /// The stock run: one row per contestant and selected event with every animal the
        /// contestant drew, contractor initials included.
        /// </summary>
        private static async Task<IEnumerable> GetStockRunData(ISecretarySystemUnitOfWork context, int rodeoId, EventSelectionIds[] eventSelectionIds, ServiceBase service)
        {
            // The stock run has one row per group, with contractor initials, re-sorted by event id
            // and contestant number.
            return (await GetContestantEntries(context, rodeoId, eventSelectionIds))
                .Select(c => c.Fill(new LongSheetDataRow(), true))
                .OrderBy(r => r.EventId)
                .ThenBy(r => r.ContestantNumber)
                .ToList();
        }

        /// <summary>
        /// The entries of the selected events grouped by contestant (or team) and event, each entry
        /// with its latest ride, its stock and its number of rerides, in go order.
        /// </summary>
        private static async Task<List<ContestantEntries>> GetContestantEntries(ISecretarySystemUnitOfWork context, int rodeoId, EventSelectionIds[] eventSelectionIds)
        {
            // All selection links are read and filtered in memory against the array of selections;
            // events shared by several selections only repeat ids in the Contains list.
            var links = await context.EventSelectionLinks.AsNoTracking().ToListAsync();
            var eventIds = links.Where(l => eventSelectionIds.Contains(l.EventSelectionID)).Select(l => l.EventID).ToList();
            // Entries without a member are left out, so every group has a member id and Fill can
            // read the first entry's member.
            var entries = await context.EventEntries.AsNoTracking()
                .Include(e => e.CompetitionEvent.Event)
                .Include(e => e.CompetitionEvent.Competition)
                .Include(e => e.Member.HometownState)
                .Include(e => e.TurnoutData)
                .Where(e => e.RodeoId == rodeoId && e.MemberId != null && eventIds.Contains(e.CompetitionEvent.EventId))
                .ToListAsync();
            var entryIds = entries.Select(e => e.EventEntryId).ToList();
            // Rides and reride histories are fetched only for these entry ids. The reride
            // histories are reduced to entry ids and counted per entry later.
            var rides = await context.Rides.AsNoTracking().Where(r => entryIds.Contains(r.EventEntryId.Value)).ToListAsync();
            var rerides = await context.RerideHistories.AsNoTracking().Where(r => entryIds.Contains(r.EventEntryId)).Select(r => r.EventEntryId).ToListAsync();
            // Contestant events cover the whole rodeo and are matched to members and events in
            // memory.
            var contestantEvents = await context.ContestantEvents.AsNoTracking().Where(ce => ce.RodeoId == rodeoId).ToListAsync();
            var rodeoStock = await context.RodeoStock.AsNoTracking().Where(s => s.RodeoId == rodeoId).ToListAsync();
            // Stock ids may repeat here, but the stock query returns each stock once.
            var stockIds = entries.Where(e => e.StockId != null).Select(e => e.StockId.Value).ToList();
            var stockData = await context.Stock.AsNoTracking()
                .Where(s => stockIds.Contains(s.StockId))
                .Select(s => new { s.StockId, s.Brand, s.Name, Initials = s.Contractor.Initials, ContractorName = s.Contractor.Name })
                .ToListAsync();

            // Grouping by member and event gives one group per contestant in each event, across
            // every go and competition. Entries within a group sort by go and then by competition
            // sequence. Groups then sort by the event display order, competition sequence and
            // position of their first entry; Entries[0] always exists because a group is never
            // empty.
            return entries
                .GroupBy(e => new { e.MemberId, e.CompetitionEvent.EventId })
                .Select(g => new ContestantEntries
                {
                    Entries = g.OrderBy(e => e.CompetitionEvent.GoNumber).ThenBy(e => e.CompetitionEvent.Competition.SequenceNumber).Select(e =>
                    {
                        // Rodeo stock for the same event overrides brand and name when its values
                        // are not empty. An entry whose stock is not found gets no StockData.
                        var stock = stockData.FirstOrDefault(s => s.StockId == e.StockId);
                        var rs = rodeoStock.FirstOrDefault(s => s.StockId == e.StockId && s.EventId == e.CompetitionEvent.EventId);
                        // The ride with the highest RideResultId is taken as the latest, and
                        // rerides are counted by entry id.
                        return new EntryRide
                        {
                            Entry = e,
                            Ride = rides.Where(r => r.EventEntryId == e.EventEntryId).OrderByDescending(r => r.RideResultId).FirstOrDefault(),
                            Rerides = rerides.Count(id => id == e.EventEntryId),
                            Stock = stock == null ? null : new StockData
                            {
                                EventId = e.CompetitionEvent.EventId,
                                StockId = stock.StockId,
                                TagNumber = rs?.TagNumber,
                                Brand = string.IsNullOrEmpty(rs?.Brand) ? stock.Brand : rs.Brand,
                                StockName = string.IsNullOrEmpty(rs?.Name) ? stock.Name : rs.Name,
                                ContractorName = stock.ContractorName,
                                ContractorInitials = stock.Initials
                            }
                        };
                    }).ToList(),
                    ContestantNumber = contestantEvents.FirstOrDefault(ce => ce.MemberId == g.Key.MemberId && ce.EventId == g.Key.EventId)?.ContestantNumber ?? 0,
                    // A team's partner shows beside the contestant.
                    Partner = entries.FirstOrDefault(p => p.TeamId != null && p.TeamId == g.First().TeamId && p.MemberId != g.Key.MemberId)?.Member
                })
                .Select(c =>
                {
                    // The partner is the first other member entered under the team of the group's
                    // first entry. Their number comes from any of their contestant events at the
                    // rodeo, not only this event, and is 0 when none exists.
                    c.PartnerNumber = c.Partner == null ? 0 : contestantEvents.FirstOrDefault(ce => ce.MemberId == c.Partner.MemberId)?.ContestantNumber ?? 0;
                    return c;
                })
                .OrderBy(c => c.Entries[0].Entry.CompetitionEvent.Event.DisplayOrder)
                .ThenBy(c => c.Entries[0].Entry.CompetitionEvent.Competition.SequenceNumber)
                .ThenBy(c => c.Entries[0].Entry.CompetitionPosition)
                .ToList();
        }

        /// <summary>
        /// One entry together with its latest ride, its stock as shown at the rodeo, and its reride
        /// count.
        /// </summary>
        private class EntryRide
        {
            public EventEntry Entry { get; set; }
            public RideResult Ride { get; set; }
            public StockData Stock { get; set; }
            public int Rerides { get; set; }
        }

        /// <summary>
        /// One contestant's entries in one event, in go order, with the contestant number and any
        /// team partner.
        /// </summary>
        private class ContestantEntries
        {
            public List<EntryRide> Entries { get; set; }
            public int ContestantNumber { get; set; }
            public Member Partner { get; set; }
            public int PartnerNumber { get; set; }

            /// <summary>
            /// Sets the contestant, event and first go of a row, and the draws of all gos.
            /// </summary>
            public LongSheetDataRow Fill(LongSheetDataRow row, bool withInitials)
            {
                // The first entry supplies the contestant, event, position, section and go, so
                // Entries must not be empty.
                var first = Entries[0].Entry;
                var member = first.Member;
                row.MemberId = member.MemberId;
                row.Position = first.CompetitionPosition;
                row.CompetitionEventId = first.CompetitionEvent.CompetitionEventId;
                row.EventType = first.CompetitionEvent.Event.EventType;
                row.EventId = first.CompetitionEvent.EventId;
                // A missing competition gives DateTime.MinValue as the start date.
                row.StartDate = first.CompetitionEvent.Competition?.StartDate ?? DateTime.MinValue;
                row.EventName = first.CompetitionEvent.Event.Description;
                row.FirstName = member.FirstName;
                row.LastName = member.LastName;
                row.NickName = member.Nickname;
                row.SectionNumber = first.CompetitionEvent.SectionNumber;
                row.GoType = (int)first.CompetitionEvent.GoType;
                row.TeamId = first.TeamId;
                // The distinct performance names of all entries are joined with " | ", e.g. two
                // performances give "A | B".
                row.CompetitionNames = string.Join(" | ", Entries.Select(e => e.Entry.CompetitionEvent.Competition?.Description).Distinct());
                row.ContestantNumber = ContestantNumber;
                // The hometown joins city and state code and skips empty parts, so a city with no
                // state shows the city alone.
                row.HomeTown = string.Join(", ", new[] { member.HometownCity, member.HometownState?.Code }.Where(s => !string.IsNullOrEmpty(s)));
                // Draws are built from every entry's stock id and the stock found for it. The
                // timed flag comes from the event type, and withInitials is true only for the
                // stock run.
                row.Draws = GetStockDraws(Entries.Select(e => e.Entry.StockId).ToList(), Entries.Where(e => e.Stock != null).Select(e => e.Stock).ToList(),
                    row.EventType == EventType.Timed, withInitials);
                // Without a team partner, the partner number is 0 and the partner's name and
                // hometown are null.
                row.ContestantNumber2 = PartnerNumber;
                row.MemberName2 = Partner?.GetName();
                row.HomeTown2 = Partner?.HometownCity;
                row.GoNumber = first.CompetitionEvent.GoNumber;
                row.CompetitionSequence = first.CompetitionEvent.Competition?.SequenceNumber ?? 0;
                return row;
            }
        }
    }
}
