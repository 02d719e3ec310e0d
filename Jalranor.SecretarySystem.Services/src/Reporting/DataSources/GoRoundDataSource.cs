/*
 * Turns a report's named parameters into a go round data request for the IGoRoundService resolved
 * from Caliburn.Micro's IoC container. Initialize rewrites the @RodeoId parameter that GetData
 * later reads, so calling it changes which rodeo subsequent requests load. The static helpers work
 * on GoRoundData lists: AssignPlaceStrings labels paying places so that tied rows share one label,
 * and the team roping sort orders rows team by team.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    public class GoRoundDataSource : IDataSource, IFinancialDataSource
    {
        public Type DataType => typeof(GoRoundData);

        public Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            return GetData(report);
        }

        public async Task<IEnumerable> GetData(Report report)
        {
            // Parameters values
            int rodeoId = (int)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;
            // A present parameter whose Value is null yields a null event selection, which is
            // passed on unchanged.
            EventSelectionIds? eventSelectionId = (EventSelectionIds?)report.Parameters.FirstOrDefault(p => p.Name == "@EventSelectionId").Value;

            // A missing @GoNumber gives 0; the lookup is repeated so the cast runs only when the
            // parameter exists.
            int goNumber = report.Parameters.FirstOrDefault(p => p.Name == "@GoNumber") == null
                ? 0
                : (int)report.Parameters.FirstOrDefault(p => p.Name == "@GoNumber").Value;
            // @WhatIf defaults to false when absent, while the three show flags below default to
            // true when absent; short-circuiting skips the cast in those cases.
            bool whatIf = report.Parameters.FirstOrDefault(p => p.Name == "@WhatIf") != null &&
                          (bool)report.Parameters.FirstOrDefault(p => p.Name == "@WhatIf")?.Value;
            bool showAllContestants = report.Parameters.FirstOrDefault(p => p.Name == "@ShowAllContestants") == null ||
                                      (bool)report.Parameters.FirstOrDefault(p => p.Name == "@ShowAllContestants")?.Value;
            bool showWorldEarnings = report.Parameters.FirstOrDefault(p => p.Name == "@ShowWorldEarnings") == null ||
                                      (bool)report.Parameters.FirstOrDefault(p => p.Name == "@ShowWorldEarnings")?.Value;
            bool showAllBracketPayouts = report.Parameters.FirstOrDefault(p => p.Name == "@ShowAllBracketPayouts") == null ||
                                     (bool)report.Parameters.FirstOrDefault(p => p.Name == "@ShowAllBracketPayouts")?.Value;
            // Both a missing parameter and a null Value give competition id 0.
            int competitionId = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@CompetitionId")?.Value ?? 0;

            IGoRoundService goRoundService = IoC.Get<IGoRoundService>();
            // The service is looked up on every call, so it must be registered with the container
            // by then; showAllBracketPayouts comes from the report here.
            return await goRoundService.GetGoRoundData(rodeoId, eventSelectionId, competitionId, null, goNumber, whatIf, showAllContestants, showWorldEarnings, true, showAllBracketPayouts);
        }

        /// <summary>
        /// Issues the same request as GetData, but from plain arguments, with no report, and with
        /// bracket payouts always shown.
        /// </summary>
        public static async Task<IEnumerable> RetrieveGoRoundData(int rodeoId,
            EventSelectionIds? eventSelectionId, int competitionId, int goNumber, bool whatIf, bool showAllContestants, bool showWorldEarnings)
        {
            IGoRoundService goRoundService = IoC.Get<IGoRoundService>();

            return await goRoundService.GetGoRoundData(rodeoId, eventSelectionId, competitionId, null, goNumber, whatIf,
                                                       showAllContestants, showWorldEarnings, true, true);
        }

        /// <summary>
        /// Only rows with positive PayoffMoney and a Place get a label; other rows keep their
        /// PlaceString. Rows sharing a place form one group: for example, two rows at place 3 both
        /// become "3/4", or "3" for team roping.
        /// </summary>
        public static void AssignPlaceStrings(IEnumerable<GoRoundData> roundData, bool isTeamRoping)
        {
            IEnumerable<IGrouping<int, GoRoundData>> groups = roundData.Where(d => d.PayoffMoney > 0m && d.Place.HasValue).ToList().GroupBy(d => d.Place.Value).OrderBy(g => g.Key);

            foreach (IGrouping<int, GoRoundData> group in groups)
            {
                int place = group.Key;
                int placeCount = group.Count();
                string placeStr = BuildPlaceString(place, placeCount, isTeamRoping);

                foreach (GoRoundData d in group)
                {
                    d.PlaceString = placeStr;
                }
            }
        }

        /// <summary>
        /// Outside team roping, ties list every place they span: place 5 with count 3 gives
        /// Range(5,3) = 5,6,7, joined as "5/6/7".
        /// </summary>
        private static string BuildPlaceString(int place, int count, bool isTeamRoping)
        {
            if (isTeamRoping || count == 1) return place.ToString();

            return string.Join("/", Enumerable.Range(place, count));
        }

        /// <summary>
        /// Teams are ordered by their lowest ContestantNumber, so a team holding 7 and 4 precedes
        /// one holding 5. Within a team the TRHD row comes first, because false sorts before true,
        /// and the rest follow by EventId.
        /// </summary>
        private static List<GoRoundData> SortTeamRopingByMinContestantNumber(IEnumerable<GoRoundData> roundData)
        {
            return roundData
                .GroupBy(g => g.TeamId)
                .OrderBy(team => team.Min(g => g.ContestantNumber))
                .SelectMany(team =>
                    team.OrderBy(g => g.EventId != EventIds.TRHD)
                        .ThenBy(g => g.EventId))
                .ToList();
        }

        public async Task Initialize(Report report, int activeRodeoId)
        {
            // The report's rodeo parameter is set to the active rodeo, so later data requests for
            // this report (a re-run or an export) read that rodeo.
            foreach (var parameter in report.Parameters.Where(p => p.Name == "@RodeoId"))
            {
                parameter.Value = activeRodeoId;
            }
        }
    }
}
