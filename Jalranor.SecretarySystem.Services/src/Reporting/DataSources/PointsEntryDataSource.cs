/*
 * Builds the points entry sheet for a rodeo, filtered by event selection, go and competition, with
 * one row per member entry in draw order. Each row carries stock and contractor details, the
 * contestant number and the scores, times and penalties of the entry's latest ride. GetData loads
 * the entries and all related rides, contestant events and rodeo stock up front, then matches them
 * in memory. It then runs ProcessSpecialTeams, which appends team names to contestant names, and
 * after it ProcessEventTeams, which folds the rows sharing a TeamId into a single row naming every
 * member. The three GetTeam helpers decide which value the folded row keeps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class PointsEntryDataSource : IDataSource
    {
        public Type DataType => typeof(PointsEntryData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            // @RodeoId and @EventSelectionId are unboxed directly, so either one missing throws.
            // The nullable casts on @CompetitionId and @GoNumber turn absence into 0, and 0
            // switches off that filter in the entry query.
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId")?.Value;
            var competitionId = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@CompetitionId")?.Value ?? 0;
            var eventSelectionId = (EventSelectionIds)report.Parameters.FirstOrDefault(p => p.Name == "@EventSelectionId")?.Value;
            var goNumber = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@GoNumber")?.Value ?? 0;
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();

            // When the rodeo uses tag numbers, the animal is shown by its tag number.
            var useTagNumberSetting = await GetUseTagNumberSettingAsync(rodeoId);

            // The event ids are materialised first so the entry query can filter them with
            // Contains on a list.
            var eventIds = await uow.EventSelectionLinks
                .Where(l => l.EventSelectionID == eventSelectionId)
                .Select(l => l.EventID)
                .ToListAsync();
            // Entries without a MemberId are excluded, so every row below has a member. A goNumber
            // or competitionId of 0 keeps all gos or competitions.
            var entries = await uow.EventEntries.AsNoTracking()
                .Include(e => e.CompetitionEvent.Event)
                .Include(e => e.CompetitionEvent.Competition)
                .Include(e => e.Member)
                .Include(e => e.Stock.Contractor)
                .Include(e => e.TurnoutData)
                .Where(e => e.RodeoId == rodeoId && e.MemberId != null &&
                            eventIds.Contains(e.CompetitionEvent.EventId) &&
                            (goNumber == 0 || e.CompetitionEvent.GoNumber == goNumber) &&
                            (competitionId == 0 || e.CompetitionEvent.CompetitionId == competitionId))
                .ToListAsync();
            // Rides are limited to the loaded entries and fetched in one query, then matched per
            // entry in memory.
            var entryIds = entries.Select(e => e.EventEntryId).ToList();
            var rides = await uow.Rides.AsNoTracking().Where(r => entryIds.Contains(r.EventEntryId.Value)).ToListAsync();
            // Contestant events and rodeo stock are loaded for the whole rodeo and filtered per
            // row below.
            var contestantEvents = await uow.ContestantEvents.AsNoTracking().Where(ce => ce.RodeoId == rodeoId).ToListAsync();
            var rodeoStock = await uow.RodeoStock.AsNoTracking().Where(s => s.RodeoId == rodeoId).ToListAsync();

            // One row per entry in draw order, with the marks, times and penalties of its latest
            // ride entered so far.
            var data = entries
                .OrderBy(e => e.CompetitionEvent.Event.DisplayOrder)
                .ThenBy(e => e.CompetitionEvent.Competition.SequenceNumber)
                .ThenBy(e => e.CompetitionEvent.GoNumber)
                .ThenBy(e => e.CompetitionEvent.SectionNumber)
                .ThenBy(e => e.CompetitionPosition)
                .Select(e =>
                {
                    // The latest ride is the one with the highest RideResultId. An entry with no
                    // ride leaves every score, time and penalty field null.
                    var ride = rides.Where(r => r.EventEntryId == e.EventEntryId).OrderByDescending(r => r.RideResultId).FirstOrDefault();
                    // The rodeo's own stock record for this event overrides the stock's brand,
                    // name and delivery type when it has them. With tag numbers on, a missing
                    // record leaves StockNumber null rather than falling back to StockId. The
                    // penalty flags become 1, "Y" or null, so unset penalties print blank.
                    var rs = rodeoStock.FirstOrDefault(s => s.StockId == e.StockId && s.EventId == e.CompetitionEvent.EventId);
                    return new PointsEntryData
                    {
                        EventName = e.CompetitionEvent.Event.Description,
                        EventOrder = e.CompetitionEvent.Event.DisplayOrder,
                        EventType = e.CompetitionEvent.Event.EventType.ToString(),
                        Performance = e.CompetitionEvent.Competition?.Description,
                        GoNumber = e.CompetitionEvent.GoNumber.ToString(),
                        CompetitionPosition = e.CompetitionPosition,
                        Section = e.CompetitionEvent.SectionNumber,
                        Position = e.CompetitionPosition.ToString(),
                        MemberId = e.MemberId.Value,
                        ContestantName = e.Member.GetInvertedName(),
                        ContestantNumber = contestantEvents
                            .Where(ce => ce.MemberId == e.MemberId && ce.EventId == e.CompetitionEvent.EventId)
                            .Select(ce => ce.ContestantNumber.ToString())
                            .FirstOrDefault(),
                        StockNumber = useTagNumberSetting ? rs?.TagNumber : e.StockId,
                        Brand = string.IsNullOrEmpty(rs?.Brand) ? e.Stock?.Brand : rs.Brand,
                        StockName = string.IsNullOrEmpty(rs?.Name) ? e.Stock?.Name : rs.Name,
                        ContractorInitials = e.Stock?.Contractor?.Initials,
                        ContractorName = e.Stock?.Contractor?.Name,
                        DeliveryType = (rs == null || rs.DeliveryType == DeliveryType.Unassigned ? e.Stock?.DeliveryType : rs.DeliveryType)?.ToString(),
                        TeamId = e.TeamId,
                        TurnoutCode = e.TurnoutData?.Code,
                        // As on the judges sheet, aqua marks a turnout whose code adjusts payoff
                        // and yellow any other turnout.
                        TurnoutColor = e.TurnoutData == null ? null : (e.TurnoutData.AdjustsPayoff ? "Aqua" : "Yellow"),
                        LeftRide = ride?.LeftRide,
                        LeftStock = ride?.LeftStock,
                        LeftSubtotal = ride?.LeftTotal,
                        RightRide = ride?.RightRide,
                        RightStock = ride?.RightStock,
                        RightTotal = ride?.RightTotal,
                        TotalScore = ride?.TotalScore,
                        RideTime = ride?.RideElapseTime,
                        BarrierPenalty = ride?.BarrierPenalty == true ? 1 : (int?)null,
                        FieldPenalty = ride?.FieldPenalty == true ? 1 : (int?)null,
                        JerkDownPenalty = ride?.JerkDownPenalty == true ? "Y" : null,
                        TotalTime = ride?.TotalTime,
                        BarrelPenalty = ride?.BarrelPenaltyCount
                    };
                })
                .ToList();

            // ProcessSpecialTeams runs before ProcessEventTeams. Folded team rows rebuild
            // ContestantName from the members, so the appended team name survives only on rows
            // without a TeamId.
            var teamService = IoC.Get<ITeamService>();
            ProcessSpecialTeams(data, rodeoId, teamService);

            return await ProcessEventTeams(data, teamService);
        }

        /// <summary>
        /// A rodeo that is not found counts as not using tag numbers.
        /// </summary>
        private async Task<bool> GetUseTagNumberSettingAsync(int? rodeoId)
        {
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            return (await uow.Rodeos.FirstOrDefaultAsync(r => r.RodeoId == rodeoId))?.UseTagNumber ?? false;
        }

        private void ProcessSpecialTeams(List<PointsEntryData> data, int? rodeoId, ITeamService teamService)
        {
            foreach (var record in data)
            {
                // Takes the member's first team whose type is not Unknown. For example, a team
                // named Blue turns the name X into "X - Blue".
                var team = teamService.GetTeamsForMember(rodeoId.Value, record.MemberId).FirstOrDefault(t => t.TeamTypeId != TeamTypeIds.Unknown);
                if (team != null && !string.IsNullOrEmpty(record.ContestantName))
                {
                    record.ContestantName = $"{record.ContestantName} - {team.Name}";
                }
            }
        }

        /// <summary>
        /// Rows without a TeamId pass through in order. Each team row is replaced by a copy whose
        /// name and number list all team members.
        /// </summary>
        private async Task<List<PointsEntryData>> ProcessEventTeams(List<PointsEntryData> data, ITeamService teamService)
        {
            var tempSheet = new List<PointsEntryData>();
            foreach (var record in data)
            {
                if (record.TeamId.HasValue)
                {
                    // The members are fetched for every team row, even when that team's row is
                    // later discarded at the TeamId check.
                    var teamMembers = await teamService.GetTeamMembersForTeam(record.TeamId, null);
                    var isFirstMember = true;
                    // The copy keeps the ride and stock values of the first row of the team. Its
                    // name and number are blanked so the loop can build them up.
                    var item = record.Copy<PointsEntryData, PointsEntryData>(true);
                    item.ContestantName = string.Empty;
                    item.ContestantNumber = string.Empty;

                    foreach (var member in teamMembers)
                    {
                        // The number comes from the first row anywhere in the sheet with this
                        // member, which may belong to another event. A member with no row adds
                        // nothing after the slash.
                        var teamRecord = data.FirstOrDefault(t => t.MemberId == member.MemberId);
                        var contestantNumber = teamRecord?.ContestantNumber;

                        if (!isFirstMember)
                        {
                            item.ContestantName += "/";
                            item.ContestantNumber += "/";
                        }

                        // For members with numbers 12 and 34, this builds "12/34", with their
                        // names likewise joined by "/". If the second member has no row, the
                        // number is "12/".
                        item.ContestantName += member.Member.GetInvertedName();
                        item.ContestantNumber += contestantNumber;
                        // The turnout code, colour and brand keep the copy's own value when it is
                        // non-empty; otherwise they take the first non-empty value among the
                        // members in order.
                        item.TurnoutCode = GetTeamTurnoutCode(item, teamRecord);
                        item.TurnoutColor = GetTeamTurnoutColor(item, teamRecord);
                        item.Brand = GetTeamStockBrand(item, teamRecord);
                        isFirstMember = false;
                    }

                    // Only the first row for a TeamId across the whole sheet is kept, so each team
                    // appears once even when its entries span several gos or sections.
                    if (tempSheet.All(t => t.TeamId != item.TeamId))
                    {
                        tempSheet.Add(item);
                    }
                }
                else
                {
                    tempSheet.Add(record);
                }
            }

            return tempSheet;
        }

        /// <summary>
        /// Returns an empty string when neither row has a code, so the cell is never null.
        /// </summary>
        private static string GetTeamTurnoutCode(PointsEntryData record, PointsEntryData teamRecord)
        {
            if (!string.IsNullOrEmpty(record.TurnoutCode))
            {
                return record.TurnoutCode;
            }

            if (teamRecord != null && !string.IsNullOrEmpty(teamRecord.TurnoutCode))
            {
                return teamRecord.TurnoutCode;
            }

            return string.Empty;
        }

        private static string GetTeamTurnoutColor(PointsEntryData record, PointsEntryData teamRecord)
        {
            if (!string.IsNullOrEmpty(record.TurnoutColor))
            {
                return record.TurnoutColor;
            }

            if (teamRecord != null && !string.IsNullOrEmpty(teamRecord.TurnoutColor))
            {
                return teamRecord.TurnoutColor;
            }

            return string.Empty;
        }

        /// <summary>
        /// Unlike the code and colour helpers, this falls back to the copy's own brand, which may
        /// be null, instead of an empty string.
        /// </summary>
        private static string GetTeamStockBrand(PointsEntryData record, PointsEntryData teamRecord)
        {
            if (!string.IsNullOrEmpty(record.Brand))
            {
                return record.Brand;
            }

            if (teamRecord != null && !string.IsNullOrEmpty(teamRecord.Brand))
            {
                return teamRecord.Brand;
            }

            return record.Brand;
        }
    }
}
