/*
 * Builds the rows for a standings report from the report's parameters. It finds the events linked
 * to the chosen event selection and can pull aggregate totals for them. It then asks the standings
 * service for go-round standings, scoped to the chosen competition's competition events unless the
 * report has a @HideCompetition parameter. Each standing becomes a StandingData row with a score
 * or time formatted to the event's precision, a turnout highlight color, optional ride details and
 * aggregate data. The rows are sorted by ranking or aggregate place and then cut to a top count or
 * a place cutoff. Services and the unit of work are resolved from the Caliburn.Micro IoC
 * container.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources
{
    /// <summary>
    /// Report data source whose rows are StandingData, as DataType tells the report engine.
    /// </summary>
    public class StandingDataSource : IDataSource
    {
        public Type DataType => typeof(StandingData);

        /// <summary>
        /// Resolves the registered IStandingsService and passes it to the overload below, which
        /// casts it to StandingsService, so the registration must be that concrete type.
        /// </summary>
        public Task<IEnumerable> GetData(Report report)
        {
            return GetData(report, (ServiceBase)IoC.Get<Contracts.IStandingsService>());
        }

        public async Task<IEnumerable> GetData(Report report, ServiceBase service)
        {
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();

            // These parameters are read without a null check, so a report lacking any of them
            // throws here; only @HighlightTurnouts is optional and defaults to false.
            var rodeoId = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId").Value;
            var eventSelectionId = (EventSelectionIds?)report.Parameters.FirstOrDefault(p => p.Name == "@EventSelectionId").Value;
            var goNumber = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@GoNumber").Value;
            var showAggregate = (bool?)report.Parameters.FirstOrDefault(p => p.Name == "@ShowAggregate").Value;
            var standingsReport = report.Parameters.FirstOrDefault(p => p.Name == "@StandingsReport").SelectedChoices;
            var sortOrder = (string)report.Parameters.FirstOrDefault(p => p.Name == "@SortOrder").Value;
            var highlightTurnouts = (bool?)report.Parameters.FirstOrDefault(p => p.Name == "@HighlightTurnouts")?.Value ?? false;
            // Only the presence of @HideCompetition matters, not its value; when it is absent, the
            // report must also supply @CompetitionId.
            var useCompId = report.Parameters.FirstOrDefault(p => p.Name == "@HideCompetition") == null;

            var standingsService = (StandingsService)service;

            int placeCount = 0, topCount = 0;

            // SelectedChoices "1" makes the parameter's Value a place cutoff, and "2" makes it a
            // top-N count; a failed parse leaves 0, which turns off trimming.
            if (!string.IsNullOrEmpty(standingsReport))
            {
                if (standingsReport == "1")
                {
                    int.TryParse((string)report.Parameters.FirstOrDefault(p => p.Name == "@StandingsReport").Value, out placeCount);
                }
                if (standingsReport == "2")
                {
                    int.TryParse((string)report.Parameters.FirstOrDefault(p => p.Name == "@StandingsReport").Value, out topCount);
                }
            }

            // The event ids linked to the selection scope both the aggregate calculation and the
            // standings query.
            var ids = uow.EventSelectionLinks
                .Where(e => e.EventSelectionID == eventSelectionId)
                .Select(e => e.EventID)
                .ToList();

            var adList = new List<AggregateData>();
            if (showAggregate == true)
            {
                adList.AddRange(await standingsService.CalcRodeoEventAggregate(rodeoId.Value, ids, false));
            }

            // @GoNumber must have a value here, even though later code falls back when it is null.
            var goNumbers = new List<int>() { goNumber.Value };
            var compEventIds = new List<int>();
            if (useCompId)
            {
                int perf = (int)report.Parameters.FirstOrDefault(p => p.Name == "@CompetitionId").Value;
                var eventSelectionCode = eventSelectionId.Value.ToString();
                List<CompetitionEvent> compEvents;
                // The "TR" selection matches competition events under both TRHD and TRHL; any
                // other selection matches the event whose code equals its name.
                if (eventSelectionCode == "TR")
                {
                    compEvents = uow.CompetitionEvents.Where(x => x.RodeoId == rodeoId && x.CompetitionId == perf && x.GoNumber == goNumber && (x.EventId.ToString() == "TRHD" || x.EventId.ToString() == "TRHL")).ToList();
                }
                else
                {
                    compEvents = uow.CompetitionEvents.Where(x => x.RodeoId == rodeoId && x.CompetitionId == perf && x.GoNumber == goNumber && x.EventId.ToString() == eventSelectionCode).ToList();
                }
                foreach (var ce in compEvents)
                {
                    compEventIds.Add(ce.CompetitionEventId);
                }
            }

            List<StandingModel> standings;
            if (useCompId)
            {
                // With a competition, the collected ids are passed and may be empty; without one,
                // null is passed instead.
                standings = await standingsService.GetRodeoEventStandings(rodeoId.Value, ids, null, goNumbers, compEventIds, false, false);
            }
            else
            {
                standings = await standingsService.GetRodeoEventStandings(rodeoId.Value, ids, null, goNumbers, null, false, false);
            }
            var data = new List<StandingData>();

            var turnOutCodes = uow.TurnoutCodes.ToList();

            foreach (var sm in standings)
            {
                // Builds the numeric format from DecimalPrecision: precision 2 gives "0.00", and
                // precision 0 gives "0" with no decimal point.
                var mask = "0";
                if (sm.DecimalPrecision > 0)
                {
                    mask += ".";
                }
                for (var p = 1; p <= sm.DecimalPrecision; p++)
                {
                    mask += "0";
                }

                var color = "";
                if (highlightTurnouts && sm.HasTurnout)
                {
                    // Takes the turnout of the first member, in team order, who has one; Aqua
                    // marks a code that adjusts payoff, and Yellow marks any other code, including
                    // one missing from the turnout code list.
                    var firstTurnout = sm.OrderedTeamMembers.Select(x => sm.Turnouts.ContainsKey(x.Member) ? sm.Turnouts[x.Member] : null).FirstOrDefault(t => t != null);
                    if (firstTurnout != null)
                    {
                        var teamTocode = turnOutCodes.FirstOrDefault(x => x.TurnoutCodeId == firstTurnout.TurnoutCodeId);
                        color = teamTocode?.AdjustsPayoff == true ? "Aqua" : "Yellow";
                    }
                }

                // Team rows put one line per member, joined by CRLF; a member with no hometown
                // state is formatted with Texas.
                var sd = new StandingData {
                    ContestantNumberString = string.Join("\r\n", sm.ContestantEvents.Select(x => x.ContestantNumber.ToString())),
                    MemberName = string.Join("\r\n", sm.OrderedTeamMembers.Select(x => x.Member.GetName())),
                    HomeTown = string.Join("\r\n", sm.OrderedTeamMembers.Select(x => FormatAddress(x.Member.HometownCity, x.Member.HometownStateId ?? Jalranor.Common.Enum.StateIds.Texas) ?? "")),
                    EventName = eventSelectionId.GetDescription(),
                    ShowAggregate = showAggregate.Value,
                    GoNumber = goNumber ?? 1,
                    TurnoutColor = color
                };

                if (useCompId)
                {
                    var memberIds = new List<int>();
                    foreach (var tm in sm.OrderedTeamMembers)
                    {
                        memberIds.Add(tm.MemberId);
                    }
                    // Only the first collected competition event id is searched, and a ride by any
                    // team member counts; if no ids were found, the comparison is against 0.
                    var firstRide = uow.Rides.Where(x => x.RodeoId == rodeoId.Value && x.CompetitionEventId.Value == compEventIds.FirstOrDefault() && memberIds.Contains(x.MemberId))
                                             .ToList()
                                             .FirstOrDefault();

                    if (firstRide != null) {
                        sd.BaseTime = firstRide.RideElapseTime?.ToString(mask) ?? "";
                        sd.BarrierPen = firstRide.BarrierPenalty;
                        sd.FieldPen = firstRide.FieldPenalty == true || firstRide.JerkDownPenalty == true;
                        // The stock brand comes from the ride's own stock, then from the entry's
                        // stock, then falls back to an empty string.
                        sd.StockNo = firstRide.Stock?.Brand ?? firstRide.EventEntry.Stock?.Brand ?? "";
                        sd.BarrelPen = firstRide.BarrelPenaltyCount;
                        sd.StockAndContractor = sd.StockNo + "/" + firstRide.StockName + "/" + firstRide.ContractorName;
                        sd.LeftRide = firstRide.LeftRide.ToString(mask) ?? "";
                        sd.RightRide = firstRide.RightRide.ToString(mask) ?? "";
                        sd.LeftStock = firstRide.LeftStock.ToString(mask) ?? "";
                        sd.RightStock = firstRide.RightStock.ToString(mask) ?? "";
                        sd.LeftSubtotal = firstRide.LeftTotal.ToString(mask) ?? "";
                        sd.RightSubtotal = firstRide.RightTotal.ToString(mask) ?? "";
                        sd.Competition = firstRide.CompetitionEvent.Competition.Description;
                        // The report's go number wins, and the ride's go number is used only when
                        // the parameter is null.
                        sd.GoNumber = goNumber ?? firstRide.GoNumber;
                    }
                }

                if (sm.TotalPayoff != null)
                {
                    sd.Winnings = (decimal)sm.TotalPayoff;
                }

                //determine judges sets and average result if applicable
                var judgesSets = 1;
                // This lookup runs once per standing with the same inputs; if it throws, the
                // message goes to the console and one judges set is assumed.
                try
                {
                    judgesSets = await uow.EventConfigurations
                    .Join(uow.EventSelectionLinks,
                        ec => ec.EventId,
                        esl => esl.EventID,
                        (ec, esl) => new { ec, esl })
                    .Where(x => x.ec.RodeoId == rodeoId && x.esl.EventSelectionID == eventSelectionId)
                    .Select(x => x.ec.LeftRightJudgesSets)
                    .FirstOrDefaultAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

                //default # of judges sets is 1
                if (judgesSets < 1)
                {
                    judgesSets = 1;
                }

                // A team with a turnout shows each member's turnout code on its own line instead
                // of a score, and a member without one gets an empty line.
                if (sm.HasTurnout)
                {
                    foreach (var member in sm.OrderedTeamMembers.Select(x => x.Member))
                    {
                        if (sd.TotalScoreOrTime != null)
                        {
                            sd.TotalScoreOrTime += "\r\n";
                        }
                        if (sm.Turnouts[member] == null)
                        {
                            sd.TotalScoreOrTime += string.Empty;
                        }
                        else
                        {
                            sd.TotalScoreOrTime += sm.Turnouts[member].Code;
                        }
                    }
                }
                else
                {
                    if (sm.GoScoreOrTime != null)
                    {
                        // Averages the score over the judges sets; for example, 150 with 2 sets
                        // gives 75, shown as "75.00" at precision 2.
                        var value = (decimal)sm.GoScoreOrTime / judgesSets;
                        sd.TotalScoreOrTime = value.ToString(mask);
                    }
                }

                // The row is keyed to the first ordered member, and First throws if the team has
                // no members.
                sd.MemberId = sm.OrderedTeamMembers.First().MemberId;

                if (sm.Place != null)
                {
                    sd.Ranking = (int)sm.Place;
                }

                // Aggregates are attached only to teams without a turnout; if several members
                // match entries, the last match in adList wins, and a place of 0 or below is shown
                // as none.
                if (showAggregate == true)
                {
                    foreach (var ad in adList)
                    {
                        if (!sm.HasTurnout)
                        {
                        sm.OrderedTeamMembers.ForEach(x =>
                        {
                            if (ad.MemberId == x.MemberId)
                            {
                                sd.Aggregate = string.Format("{0}/{1}", ad.SummaryScore, ad.NumberScores);
                                sd.AggregatePlace = ad.Place > 0 ? ad.Place : null;
                            }
                        });
                        }
                    }
                }

                data.Add(sd);
            }

            // Rows with no place sort as 999, which puts them last; OrderBy keeps ties in
            // standings order.
            if (sortOrder == "Aggregate Place")
            {
                data = data.OrderBy(x => x.AggregatePlace ?? 999).ToList();
            }
            else
            {
                data = data.OrderBy(x => x.Ranking ?? 999).ToList();
            }

            // The top count is applied after sorting; since the choice is either "1" or "2", at
            // most one of the two trims is active.
            if(topCount > 0)
            {
                data = data.Take(topCount).ToList();
            }

            if (placeCount > 0)
            {
                if (sortOrder == "Aggregate Place")
                {
                    // TakeWhile stops at the first row past the cutoff, so ties are kept; with a
                    // cutoff of 3 and places 1, 2, 2, 4, three rows remain.
                    data = data.TakeWhile(x => x.AggregatePlace <= placeCount && x.AggregatePlace != null).ToList();
                }
                else
                {
                    data = data.TakeWhile(x => x.Ranking <= placeCount && x.Ranking != null).ToList();
                }
            }

            return data;
        }

        /// <summary>
        /// Returns "City, Code" for a non-empty city and an empty string otherwise; the state row
        /// is loaded first with First, which throws when no state matches stateid.
        /// </summary>
        private string FormatAddress(string City, StateIds stateid)
        {
            var uow = IoC.Get<ISecretarySystemUnitOfWork>();
            var states = uow.States.Where(s => s.StateId == stateid).First();

            if (City == string.Empty)
            {
                return "";
            }

            if (!String.IsNullOrEmpty(City))
            {
                if ((states != null))
                {
                    return City + ", " + states.Code;
                }
                return City;
            }

            return string.Empty;
        }
    }
}
