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
    /// <summary>
    /// Points entry sheet: one row per contestant with go-round points, stock details and team
    /// grouping.
    /// </summary>
    public class PointsEntryDataSource : IDataSource
    {
        public Type DataType => typeof(PointsEntryData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            var rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId")?.Value;
            // Absent or null CompetitionId and GoNumber become 0, which the filters below treat as
            // "all".
            var competitionId = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@CompetitionId")?.Value ?? 0;
            // A missing @EventSelectionId fails this non-nullable cast.
            var eventSelectionId = (EventSelectionIds)report.Parameters.FirstOrDefault(p => p.Name == "@EventSelectionId")?.Value;
            var goNumber = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@GoNumber")?.Value ?? 0;
            var whatIf = report.Parameters.FirstOrDefault(p => p.Name == "@WhatIf") != null && (bool)report.Parameters.FirstOrDefault(p => p.Name == "@WhatIf")?.Value;
            var showAllContestants = report.Parameters.FirstOrDefault(p => p.Name == "@ShowAllContestants") == null || (bool)report.Parameters.FirstOrDefault(p => p.Name == "@ShowAllContestants")?.Value;
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();

            // Read before building the query, so the flag becomes a constant inside the SQL rather
            // than a per-row lookup.
            var useTagNumberSetting = await GetUseTagNumberSettingAsync(rodeoId);

            var stockQuery = from se in uow.StockEntries
                             where se.RodeoId == rodeoId
                             select new
                             {
                                 se.StockEntryId,
                                 se.Stock.Brand,
                                 se.Stock.StockName,
                                 ContestantNumber = useTagNumberSetting ? se.StockNumberProvided : se.ContestantNumber,
                                 se.TurnoutCode,
                                 DeliveryType = se.SecondContestant == null
                                                    ? se.Stock.DeliveryTypeId
                                                    : DeliveryType.Team,
                                 TurnoutColor = se.StockColor
                             };

            var uowMembers = from sm in uow.StockMemberships
                             select new
                             {
                                 sm.StockEntryId,
                                 Name = sm.Member.SortableName != null && sm.Member.SortableName != string.Empty ? sm.Member.SortableName : sm.Member.ResultsName != null && sm.Member.ResultsName != string.Empty ? sm.Member.ResultsName : sm.Member.FirstName + "," + sm.Member.LastName
                             };

            var members = from sm in uowMembers
                          group sm by sm.StockEntryId
                              into x
                          select new
                          {
                              StockEntryId = x.Key,
                              Inverted = x.Select(s => s.Name).Aggregate((current, next) => current + " & " + next)
                          };

            var entryEvents = from ee in uow.EntryEvents
                              where ee.StockEntry.RodeoId == rodeoId
                                    &&
                                    (!ee.MoneyWonRowUpdatedById.HasValue || ee.MoneyWonRowUpdatedById == ee.RodeoId ||
                                     whatIf)
                                    &&
                                    (ee.StockEntry.RodeoId == rodeoId) &&
                                    (eventSelectionId == EventSelectionIds.None || eventSelectionId == EventSelectionIds.AllAround || ee.EventId == (int)eventSelectionId) &&
                                    ((int)ee.EventOutcome == (int)EventEntryResult.Scratched) == false &&
                                    (String.IsNullOrEmpty(ee.ContestantNumber2) || String.IsNullOrEmpty(ee.ContestantNumber2.Trim()))
                              select new
                              {
                                  ee.StockEntryId,
                                  Name = ee.EntrantMember.FirstName + " " + ee.EntrantMember.LastName,
                                  InvertedName = ee.EntrantMember.SortableName != null && ee.EntrantMember.SortableName != string.Empty ? ee.EntrantMember.SortableName :
                                    ee.EntrantMember.ResultsName != null && ee.EntrantMember.ResultsName != string.Empty ? ee.EntrantMember.ResultsName :
                                    ee.EntrantMember.FirstName + "," + ee.EntrantMember.LastName,
                                  Abbreviation = ee.Event.EventAbbreviation
                              };

            // Latest go-round row per member, by highest GoRoundId, limited to rounds up to
            // goNumber when one is set.
            var goRoundData = uow.GoRounds.Where(x => x.RodeoId == rodeoId && (competitionId == 0 || x.CompetitionId == competitionId) && (goNumber == 0 || x.GoNumber <= goNumber)).GroupBy(g => g.MemberId).Select(gnx => gnx.OrderByDescending(g => g.GoRoundId).FirstOrDefault());

            // Same filter, but latest row per stock entry, used for turnout and brand overrides.
            var goStockData = uow.GoRounds.Where(x => x.RodeoId == rodeoId && (competitionId == 0 || x.CompetitionId == competitionId) && (goNumber == 0 || x.GoNumber <= goNumber)).GroupBy(g => g.StockEntryId).Select(gnx => gnx.OrderByDescending(g => g.GoRoundId).FirstOrDefault());

            var finishData =
                from m in uow.FinishRoundResults
                where
                    m.RodeoId == rodeoId &&
                    (m.FinishRounds.EventId == (int)eventSelectionId ||
                     eventSelectionId == EventSelectionIds.None ||
                     eventSelectionId == EventSelectionIds.AverageValue || eventSelectionId == EventSelectionIds.StockReining)
                select m;

            // Non-short-circuit & so both the rodeo's points flag and ShowAllContestants must be
            // true.
            var acaUsePointSystem = uow.Rodeos.Any(r => r.RodeoId == rodeoId && r.UsePointsSystem == true) & showAllContestants;

            var query =
                from se in uowMembers
                from s in stockQuery.Where(s => s.StockEntryId == se.StockEntryId).DefaultIfEmpty()
                from m in members.Where(m => se.StockEntryId == m.StockEntryId).DefaultIfEmpty()
                from ee in entryEvents.Where(ee => se.StockEntryId == ee.StockEntryId).DefaultIfEmpty()
                from g in goRoundData.Where(g => ee.StockEntryId == g.StockEntryId).DefaultIfEmpty()
                from f in finishData.Where(f => ee.StockEntryId == f.StockEntryId).DefaultIfEmpty()
                from st in goStockData.Where(st => s.StockEntryId == st.StockEntryId).DefaultIfEmpty()
                where g.MemberId != null && g.MemberId != 0
                select new PointsEntryData
                {
                    MemberId = g.MemberId,
                    AAPoints = g == null && f == null ? (int?)null : f == null ? g.GoTimeHundredths : f.AAPoints,
                    AARank = g == null && f == null ? (int?)null : f == null ? g.AARank : f.AARank,
                    Go1 = g.Go1,
                    Go2 = g.Go2,
                    Go3 = g.Go3,
                    Go4 = g.Go4,
                    Go5 = g.Go5,
                    AAveragePoints = g == null ? (int?)null : g.AAveragePoints,
                    AAverageRank = g == null ? (int?)null : g.AAveragePoints == 0 && g.GoTimeHundredths == 0 ? (int?)null : g.AAverageRank,
                    PercentileRank = g == null ? (int?)null : g.AAveragePoints == 0 && g.GoTimeHundredths == 0 ? (int?)null : g.PercentileRank,
                    PercentilePoints = g == null ? (int)EventSelectionIds.Percentile == (int)eventSelectionId ? 0 : (int?)null : g.PercentilePoints,
                    PercentileEquiRank = g == null ? (int?)null : g.AAveragePoints == 0 && g.GoTimeHundredths == 0 ? (int?)null : g.PercentileEquiRank,
                    AAverageTravel = g == null ? (int?)null : g.AAveragePoints == 0 && g.GoTimeHundredths == 0 ? (int?)null : g.AAverageTravel,
                    AvgValue = g == null ? (int)EventSelectionIds.AverageValue == (int)eventSelectionId ? 0 : (int?)null : g.AvgValue,
                    EventAbbreviation = ee.Abbreviation,
                    ContestantName = g == null ? m == null ? se.Name : m.Inverted : g.Member.SortableName,
                    ContestantNumber = g == null ? ee.StockEntryId.ToString() : g.StockEntryId.ToString(),
                    TurnoutCode = st == null ? s.TurnoutCode : st.AddedMoney == null ? s.TurnoutCode : st.AddedMoney.StockEntry.TurnoutCode,
                    TurnoutColor = st == null ? s.TurnoutColor : st.AddedMoney == null ? s.TurnoutColor : st.AddedMoney.StockEntry.StockColor,
                    Brand = st != null && st.AddedMoney != null && st.AddedMoney.StockEntry != null ? st.AddedMoney.StockEntry.Stock.Brand : s == null ? string.Empty : s.Brand,
                    AcaUsePointSystem = acaUsePointSystem
                };

            var teamService = IoC.Get<ITeamService>();
            var data = query.ToList();
            // Team-name suffixes are added first; team merging then rebuilds names from members.
            ProcessSpecialTeams(data, rodeoId, teamService);

            return await ProcessEventTeams(data, teamService);
        }

        /// <summary>
        /// Defaults to false when the rodeo is not found.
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
                // Only the first team with a real team type is appended; rodeoId must not be null
                // here.
                var team = teamService.GetTeamsForMember(rodeoId.Value, record.MemberId).FirstOrDefault(t => t.TeamTypeId != TeamTypeIds.None);
                if (team != null && !string.IsNullOrEmpty(record.ContestantName))
                {
                    record.ContestantName = $"{record.ContestantName} - {team.Name}";
                }
            }
        }

        /// <summary>
        /// Collapses rows sharing a TeamId into one row naming all members, separated by "/", kept
        /// in first-seen position.
        /// </summary>
        private async Task<List<PointsEntryData>> ProcessEventTeams(List<PointsEntryData> data, ITeamService teamService)
        {
            var tempSheet = new List<PointsEntryData>();
            foreach (var record in data)
            {
                if (record.TeamId.HasValue)
                {
                    // Members are fetched again for every row of the same team; only the first
                    // resulting row is kept below.
                    var teamMembers = await teamService.GetTeamMembersForTeam(record.TeamId, null);
                    var isFirstMember = true;
                    // Works on a copy so the original rows stay intact for the member lookups in
                    // the loop.
                    var item = record.Copy<PointsEntryData, PointsEntryData>(true);
                    item.ContestantName = string.Empty;
                    item.ContestantNumber = string.Empty;

                    foreach (var member in teamMembers)
                    {
                        // A member with no row on the sheet still adds a name but an empty number
                        // slot, e.g. "12/".
                        var teamRecord = data.FirstOrDefault(t => t.MemberId == member.MemberId);
                        var contestantNumber = teamRecord?.ContestantNumber;

                        if (!isFirstMember)
                        {
                            item.ContestantName += "/";
                            item.ContestantNumber += "/";
                        }

                        item.ContestantName += member.Member.GetInvertedName();
                        item.ContestantNumber += contestantNumber;
                        // The first non-empty code wins, so stock details come from the earliest
                        // member that has them.
                        item.TurnoutCode = GetTeamTurnoutCode(item, teamRecord);
                        item.TurnoutColor = GetTeamTurnoutColor(item, teamRecord);
                        item.Brand = GetTeamStockBrand(item, teamRecord);
                        isFirstMember = false;
                    }

                    // Rows whose team is already on the sheet are discarded.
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

            // Returns the record's own value, possibly null, rather than an empty string.
            return record.Brand;
        }
    }
}
