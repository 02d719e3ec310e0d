/*
 * Builds unsaved CompetitionFlow objects that link one competition event of a rodeo to another,
 * either from a named scenario or from keywords and numbers found in ground-rule text, and
 * supplies the rodeo and event lists used to choose them. Each generator loads the rodeo's
 * competition events for the requested event ids in one query, with their Competition included. It
 * then splits them per event in memory, usually ordered by start date, and picks sources and
 * destinations by go number, go type and competition type. Every source–destination pair goes
 * through CreateFlow, which builds the flow header and its three child rows. The methods return
 * the flows without saving them.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Service for auto-generating competition flows from various sources.
    /// </summary>
    public class FlowAutomationService : ServiceBase, IFlowAutomationService
    {
        /// <summary>
        /// Gets rodeos for the Flow Helper.
        /// </summary>
        public async Task<List<Rodeo>> GetRodeosAsync()
        {
            // Untracked query of every rodeo, highest id first; changes made to the returned
            // entities are not saved through this context.
            var rodeosQuery = await UnitOfWork.Rodeos.AsNoTracking()
                .OrderByDescending(r => r.RodeoId)
                .ToListAsync();

            return rodeosQuery;
        }

        /// <summary>
        /// Gets events for a rodeo for the Flow Helper.
        /// </summary>
        public async Task<List<Event>> GetEventsForRodeoAsync(int rodeoId)
        {
            // Events are reached through the rodeo's event configurations, and Include brings each
            // Event back in the same query, so the projection below needs no further round trips.
            var eventConfigs = await UnitOfWork.EventConfigurations.AsNoTracking()
                .Where(ec => ec.RodeoId == rodeoId)
                .Include(ec => ec.Event)
                .ToListAsync();

            // Several configurations of one rodeo may reference the same event, which is why
            // Distinct runs before the sort by Description.
            return eventConfigs
                .Select(ec => ec.Event)
                .Distinct()
                .OrderBy(e => e.Description)
                .ToList();
        }

        /// <summary>
        /// Generates competition flows from a selected scenario.
        /// </summary>
        public async Task<List<CompetitionFlow>> GenerateFlowsFromScenarioAsync(
            int rodeoId,
            List<EventIds> eventIds,
            string scenarioName)
        {
            // Route to appropriate scenario handler based on selection
            switch (scenarioName)
            {
                // Scenario names are compared exactly and case-sensitively, so a display string
                // must match one of these labels character for character.
                case "Back to Back":
                return await GenerateBackToBackFlows(rodeoId, eventIds);
                case "Back to Back with Finals":
                return await GenerateBackToBackWithFinalsFlows(rodeoId, eventIds);
                case "Standard 2-Go Average":
                return await GenerateStandardTwoGoAverageFlows(rodeoId, eventIds);
                case "Performances to Finals":
                return await GeneratePerformanceToFinalsFlows(rodeoId, eventIds);
                case "Multi-Go Average to Multi-Perf":
                return await GenerateMultiGoAvgToMultiPerfFlows(rodeoId, eventIds);
                case "Multi-Go to Semi-Finals":
                return await GenerateMultiGoToSemiFinalsFlows(rodeoId, eventIds);
                case "Semi-Final to Final":
                return await GenerateSemiFinalToFinalFlows(rodeoId, eventIds);
                case "NFR":
                return await GenerateNFRFlows(rodeoId, eventIds);
                case "Pendleton":
                return await GeneratePendletonFlows(rodeoId, eventIds);
                case "Sioux Falls Governor":
                return await GenerateSiouxFallsFlows(rodeoId, eventIds);
                // Any unrecognised or null scenario name falls through to here and yields an empty
                // list instead of an error.
                default:
                return new List<CompetitionFlow>();
            }
        }

        /// <summary>
        /// Generates flows for the Back to Back scenario.
        /// </summary>
        private async Task<List<CompetitionFlow>> GenerateBackToBackFlows(int rodeoId, List<EventIds> eventIds)
        {
            var flows = new List<CompetitionFlow>();
            // One round trip covers all requested events. Competition is eagerly loaded because
            // StartDate and CompetitionType are read in memory below.
            var competitionEvents = await UnitOfWork.CompetitionEvents
                .Include(ce => ce.Competition)
                .Where(ce => ce.RodeoId == rodeoId && eventIds.Contains(ce.EventId))
                .ToListAsync();

            foreach (var eventId in eventIds)
            {
                // The start-date order matters: the FirstOrDefault lookups below rely on it to
                // pick the earliest competition that starts after the slack.
                var eventComps = competitionEvents
                    .Where(ce => ce.EventId == eventId)
                    .OrderBy(ce => ce.Competition.StartDate)
                    .ToList();

                // Get Go 1 slack competitions
                var go1Slacks = eventComps
                    .Where(ce => ce.GoNumber == 1 && ce.Competition.CompetitionType == CompetitionType.Slack)
                    .ToList();

                // Get Go 2 performances and Go 2 slacks (average)
                var perf2Comps = eventComps
                    .Where(ce => ce.GoNumber == 2 && ce.Competition.CompetitionType == CompetitionType.Performance)
                    .ToList();

                // Go 2 slacks act as the average destination for everyone who is not pulled into a
                // Go 2 performance.
                var averageComps = eventComps
                    .Where(ce => ce.GoNumber == 2 && ce.Competition.CompetitionType == CompetitionType.Slack)
                    .ToList();

                // Each Go 1 slack pairs with the first later Go 2 performance and the first later
                // Go 2 slack. For example, slacks on Mon and Wed with performances on Tue and Thu
                // give Mon→Tue and Wed→Thu. Slacks on Mon and Tue with one performance on Wed both
                // feed Wed. A destination that starts at the same moment as the slack is not
                // matched, because the test is strictly greater.
                foreach (var slack1 in go1Slacks)
                {
                    // Create Go 1 slack to Performance 2 flows
                    var perf2 = perf2Comps.FirstOrDefault(p => p.Competition.StartDate > slack1.Competition.StartDate);
                    if (perf2 != null)
                    {
                        // The top 10 by place move from the slack into the performance, and the
                        // flow is marked back to back.
                        flows.Add(CreateFlow(rodeoId, slack1, perf2,
                            BracketAdvanceType.StandardTop, 10, PlacementType.Place, true));
                    }

                    // Create Go 1 slack to average flows
                    var average = averageComps.FirstOrDefault(a => a.Competition.StartDate > slack1.Competition.StartDate);
                    if (average != null)
                    {
                        // Everyone left over moves to the average run, keeping their previous
                        // position, so topN is 0 here.
                        flows.Add(CreateFlow(rodeoId, slack1, average,
                            BracketAdvanceType.AllOthers, 0, PlacementType.PreviousPosition, true));
                    }
                }
            }

            return flows;
        }

        /// <summary>
        /// Generates flows for Standard 2-Go Average scenario.
        /// </summary>
        private async Task<List<CompetitionFlow>> GenerateStandardTwoGoAverageFlows(int rodeoId, List<EventIds> eventIds)
        {
            var flows = new List<CompetitionFlow>();
            var competitionEvents = await UnitOfWork.CompetitionEvents
                .Include(ce => ce.Competition)
                .Where(ce => ce.RodeoId == rodeoId && eventIds.Contains(ce.EventId))
                .ToListAsync();

            foreach (var eventId in eventIds)
            {
                var eventComps = competitionEvents
                    .Where(ce => ce.EventId == eventId)
                    .OrderBy(ce => ce.Competition.StartDate)
                    .ToList();

                // The go number alone decides membership here. Slacks and performances are both
                // counted.
                var perf1 = eventComps.Where(ce => ce.GoNumber == 1).ToList();
                var perf2 = eventComps.Where(ce => ce.GoNumber == 2).ToList();

                // A flow is produced only when the event has exactly one Go 1 and one Go 2
                // competition. Two Go 1 entries, or none, skip the event entirely.
                if (perf1.Count == 1 && perf2.Count == 1)
                {
                    // All contestants carry from Go 1 to Go 2 in their previous position, and the
                    // flow is not back to back.
                    flows.Add(CreateFlow(rodeoId, perf1[0], perf2[0],
                        BracketAdvanceType.AllOthers, 0, PlacementType.PreviousPosition, false));
                }
            }

            return flows;
        }

        /// <summary>
        /// Generates flows for Performance to Finals scenario.
        /// </summary>
        private async Task<List<CompetitionFlow>> GeneratePerformanceToFinalsFlows(int rodeoId, List<EventIds> eventIds)
        {
            var flows = new List<CompetitionFlow>();
            var competitionEvents = await UnitOfWork.CompetitionEvents
                .Include(ce => ce.Competition)
                .Where(ce => ce.RodeoId == rodeoId && eventIds.Contains(ce.EventId))
                .ToListAsync();

            foreach (var eventId in eventIds)
            {
                var eventComps = competitionEvents
                    .Where(ce => ce.EventId == eventId)
                    .OrderBy(ce => ce.Competition.StartDate)
                    .ToList();

                // Non-final performances become sources. Slacks are left out even when they have a
                // non-final go type.
                var perfs = eventComps
                    .Where(ce => ce.Competition.CompetitionType == CompetitionType.Performance && ce.GoType != GoType.Final)
                    .ToList();

                // If several finals exist, only the earliest by start date is used as the
                // destination.
                var final = eventComps.FirstOrDefault(ce => ce.GoType == GoType.Final);

                if (final != null && perfs.Any())
                {
                    foreach (var perf in perfs)
                    {
                        // Each performance sends its top 12 by place to the same final. For
                        // example, four performances produce four flows, all with one destination.
                        flows.Add(CreateFlow(rodeoId, perf, final,
                            BracketAdvanceType.StandardTop, 12, PlacementType.Place, false));
                    }
                }
            }

            return flows;
        }

        /// <summary>
        /// Creates a CompetitionFlow with the standard 3-part EventFlow structure.
        /// </summary>
        private CompetitionFlow CreateFlow(
            int rodeoId,
            CompetitionEvent source,
            CompetitionEvent destination,
            BracketAdvanceType advType,
            int topN,
            PlacementType placement,
            bool backToBack,
            int entries = 30)
        {
            // FillOrder is always Rotating. FlowNumber is derived by LegacyUtil from both
            // competition event ids plus the source's event, go type and go number, so swapping
            // source and destination changes its inputs. Entries defaults to 30 unless a caller
            // such as the ground-rule path passes a parsed value.
            var flow = new CompetitionFlow
            {
                RodeoId = rodeoId,
                AdvancementType = advType,
                AdvanceTopN = topN,
                PlacementType = placement,
                BackToBack = backToBack,
                FillOrder = OrderOfFillType.Rotating,
                FlowNumber = LegacyUtil.GetAFlowNumber(
                    source.CompetitionEventId,
                    destination.CompetitionEventId,
                    source.EventId,
                    source.GoType,
                    source.GoNumber),
                CompetitionEventFlows = new List<CompetitionEventFlow>()
            };

            // Child 1: From source competition (with entries count)
            flow.CompetitionEventFlows.Add(new CompetitionEventFlow
            {
                CompetitionEventId = source.CompetitionEventId,
                ChildType = EventFlowChildType.Source,
                Entries = entries
            });

            // Child 2: To destination competition
            flow.CompetitionEventFlows.Add(new CompetitionEventFlow
            {
                CompetitionEventId = destination.CompetitionEventId,
                ChildType = EventFlowChildType.Destination
            });

            // Child 3: Ordering child
            flow.CompetitionEventFlows.Add(new CompetitionEventFlow
            {
                CompetitionEventId = source.CompetitionEventId,
                ChildType = EventFlowChildType.Through
            });

            // The children are added in a fixed order: source, destination, through. The through
            // child reuses the source id, so each flow references its source twice and its
            // destination once, and only the source child carries the entries count.
            return flow;
        }

        /// <summary>
        /// Generates flows from ground rule text (template-based).
        /// Parses the ground rule text to determine appropriate flow pattern.
        /// </summary>
        public async Task<List<CompetitionFlow>> GenerateFlowsFromGroundRuleAsync(
            int rodeoId,
            List<EventIds> eventIds,
            string groundRuleText)
        {
            var flows = new List<CompetitionFlow>();

            // Parse top N from text - "finals to top 10", "top 12", etc.
            int topN = 10; // default
            // Only the first "top N" match is used. The pattern needs exactly one space, so "top
            // 12" gives 12 while "top12" leaves the default of 10.
            var topMatch = Regex.Match(groundRuleText, @"top (\d+)", RegexOptions.IgnoreCase);
            if (topMatch.Success)
            {
                topN = int.Parse(topMatch.Groups[1].Value);
            }

            // Parse entries from text - "30 contestants per event" = 30 entries
            int entries = 30;
            // "N contestants" takes precedence over "N entries". For example, "30 contestants, 40
            // entries" yields 30, and text containing neither phrase keeps 30.
            var entriesMatch = Regex.Match(groundRuleText, @"(\d+) contestants", RegexOptions.IgnoreCase);
            if (!entriesMatch.Success)
            {
                entriesMatch = Regex.Match(groundRuleText, @"(\d+) entries", RegexOptions.IgnoreCase);
            }
            if (entriesMatch.Success)
            {
                entries = int.Parse(entriesMatch.Groups[1].Value);
            }

            // Detect scenario from keywords
            bool isBackToBack = groundRuleText.IndexOf("back to back", StringComparison.OrdinalIgnoreCase) >= 0 ||
                               groundRuleText.IndexOf("back-to-back", StringComparison.OrdinalIgnoreCase) >= 0 ||
                               groundRuleText.IndexOf("each performance", StringComparison.OrdinalIgnoreCase) >= 0;

            // This is a plain case-insensitive substring test, so "finals" need not stand alone as
            // a word. It controls both the Go 2 fallback and the advancement settings in the
            // back-to-back branch.
            bool hasFinals = groundRuleText.IndexOf("finals", StringComparison.OrdinalIgnoreCase) >= 0;

            var competitionEvents = await UnitOfWork.CompetitionEvents
                .Include(ce => ce.Competition)
                .Where(ce => ce.RodeoId == rodeoId && eventIds.Contains(ce.EventId))
                .ToListAsync();

            // Generate flows based on detected pattern
            foreach (var eventId in eventIds)
            {
                var eventComps = competitionEvents
                    .Where(ce => ce.EventId == eventId)
                    .OrderBy(ce => ce.Competition.StartDate)
                    .ToList();

                // Any of the three back-to-back phrases, including "each performance", selects
                // this branch whether or not finals are mentioned. Text with neither a
                // back-to-back phrase nor "finals" produces no flows.
                if (isBackToBack)
                {
                    // Back-to-back pattern: Go 1 to Go 2 (or to Finals)
                    var go1Comps = eventComps.Where(ce => ce.GoNumber == 1).ToList();
                    // Go 2 here includes every competition with go number 2, slack or performance
                    // alike.
                    var go2Comps = eventComps.Where(ce => ce.GoNumber == 2).ToList();

                    // If no Go 2, use the finals
                    if (!go2Comps.Any() && hasFinals)
                    {
                        // Finals replace Go 2 only when the event has no Go 2 at all. If any Go 2
                        // exists, finals are ignored in this branch.
                        go2Comps = eventComps.Where(ce => ce.GoType == GoType.Final).ToList();
                    }

                    foreach (var g1 in go1Comps)
                    {
                        // Unlike the Back to Back scenario, this match uses greater-or-equal, so a
                        // destination starting at the same time as the Go 1 competition still
                        // counts.
                        var matchingGo2 = go2Comps.FirstOrDefault(g2 => g2.Competition.StartDate >= g1.Competition.StartDate);
                        if (matchingGo2 != null)
                        {
                            // With finals the flow advances the parsed top N by place. For
                            // example, "back to back, top 12 to finals" gives StandardTop, 12 and
                            // Place. Without finals, everyone carries over in previous position
                            // with topN 0.
                            var advType = hasFinals ? BracketAdvanceType.StandardTop : BracketAdvanceType.AllOthers;
                            var topNValue = hasFinals ? topN : 0;
                            var placement = hasFinals ? PlacementType.Place : PlacementType.PreviousPosition;
                            flows.Add(CreateFlow(rodeoId, g1, matchingGo2, advType, topNValue, placement, true, entries));
                        }
                    }
                }
                else
                {
                    // Standard pattern: Non-finals to Finals
                    if (hasFinals)
                    {
                        // Get regular performance competitions (not finals)
                        var performances = eventComps.Where(ce =>
                            ce.Competition.CompetitionType == CompetitionType.Performance &&
                            ce.GoType != GoType.Final).ToList();

                        // Find the Finals competition (GoType.Final)
                        var finalsComp = eventComps.FirstOrDefault(ce => ce.GoType == GoType.Final);

                        // An event with "finals" in the text but no final competition gets no
                        // flows.
                        if (finalsComp != null)
                        {
                            foreach (var perf in performances)
                            {
                                flows.Add(CreateFlow(rodeoId, perf, finalsComp,
                                    BracketAdvanceType.StandardTop, topN, PlacementType.Place, false, entries));
                            }
                        }
                    }
                }
            }

            return flows;
        }

        /// <summary>
        /// Generates flows for Back to Back with Finals scenario.
        /// </summary>
        private async Task<List<CompetitionFlow>> GenerateBackToBackWithFinalsFlows(int rodeoId, List<EventIds> eventIds)
        {
            // Start with base Back to Back flows
            var flows = await GenerateBackToBackFlows(rodeoId, eventIds);

            // Add last go to Finals flows
            var competitionEvents = await UnitOfWork.CompetitionEvents
                .Include(ce => ce.Competition)
                .Where(ce => ce.RodeoId == rodeoId && eventIds.Contains(ce.EventId))
                .ToListAsync();

            foreach (var eventId in eventIds)
            {
                var eventComps = competitionEvents
                    .Where(ce => ce.EventId == eventId)
                    .OrderBy(ce => ce.Competition.StartDate)
                    .ToList();

                // Finds the highest non-final go number, or 1 when there is none, because Max over
                // nullable ints returns null on an empty set. For example, goes 1 and 2 plus a
                // final give 2.
                var maxGo = eventComps.Where(ce => ce.GoType != GoType.Final).Max(ce => (int?)ce.GoNumber) ?? 1;
                // Every competition in that last go is a source, both slacks and performances.
                var maxGoComps = eventComps.Where(ce => ce.GoNumber == maxGo && ce.GoType != GoType.Final).ToList();
                var final = eventComps.FirstOrDefault(ce => ce.GoType == GoType.Final);

                // This second query runs after the base Back to Back flows are built, and its
                // flows are appended to that same list.
                if (final != null)
                {
                    foreach (var comp in maxGoComps)
                    {
                        // Each last-go competition sends its top 12 to the earliest final.
                        flows.Add(CreateFlow(rodeoId, comp, final,
                            BracketAdvanceType.StandardTop, 12, PlacementType.Place, false));
                    }
                }
            }

            return flows;
        }

        /// <summary>
        /// Generates flows for Multi-Go Average to Multi-Perf scenario.
        /// </summary>
        private async Task<List<CompetitionFlow>> GenerateMultiGoAvgToMultiPerfFlows(int rodeoId, List<EventIds> eventIds)
        {
            var flows = new List<CompetitionFlow>();
            var competitionEvents = await UnitOfWork.CompetitionEvents
                .Include(ce => ce.Competition)
                .Where(ce => ce.RodeoId == rodeoId && eventIds.Contains(ce.EventId))
                .ToListAsync();

            foreach (var eventId in eventIds)
            {
                var eventComps = competitionEvents
                    .Where(ce => ce.EventId == eventId)
                    .OrderBy(ce => ce.Competition.StartDate)
                    .ToList();

                // Find highest-numbered AVERAGE RUNOFF
                var maxAvgGo = eventComps
                    .Where(ce => ce.GoType == GoType.AverageRunoff)
                    .Max(ce => (int?)ce.GoNumber) ?? 1;

                // When the event has no average runoff, maxAvgGo falls back to 1 but this filter
                // still requires the AverageRunoff type, so the list is empty and the event
                // produces no flows.
                var avgRunoffs = eventComps
                    .Where(ce => ce.GoNumber == maxAvgGo && ce.GoType == GoType.AverageRunoff)
                    .ToList();

                // Find the performances of the next go
                var perf3Comps = eventComps
                    .Where(ce => ce.GoNumber == maxAvgGo + 1 && ce.Competition.CompetitionType == CompetitionType.Performance)
                    .ToList();

                // Both sides must exist. This guard also keeps the division below from dividing by
                // zero.
                if (avgRunoffs.Any() && perf3Comps.Any())
                {
                    // Integer division spreads 32 slots evenly across the next-go performances.
                    // For example, 3 performances give 10 each, 30 slots in total; 5 give 6 each;
                    // more than 32 give 0.
                    int topN = 32 / perf3Comps.Count; // Divide 32 slots among all next-go performances

                    // Every runoff is crossed with every next-go performance. For example, 2
                    // runoffs and 3 performances yield 6 flows, each with the same topN.
                    foreach (var avg in avgRunoffs)
                    {
                        foreach (var perf3 in perf3Comps)
                        {
                            flows.Add(CreateFlow(rodeoId, avg, perf3,
                                BracketAdvanceType.StandardTop, topN, PlacementType.Place, false));
                        }
                    }
                }
            }

            return flows;
        }

        /// <summary>
        /// Generates flows for Multi-Go to Semi-Finals scenario.
        /// </summary>
        private async Task<List<CompetitionFlow>> GenerateMultiGoToSemiFinalsFlows(int rodeoId, List<EventIds> eventIds)
        {
            var flows = new List<CompetitionFlow>();
            var competitionEvents = await UnitOfWork.CompetitionEvents
                .Include(ce => ce.Competition)
                .Where(ce => ce.RodeoId == rodeoId && eventIds.Contains(ce.EventId))
                .ToListAsync();

            foreach (var eventId in eventIds)
            {
                var eventComps = competitionEvents
                    .Where(ce => ce.EventId == eventId)
                    .OrderBy(ce => ce.Competition.StartDate)
                    .ToList();

                // Find highest-numbered AVERAGE RUNOFF round
                var maxLongGo = eventComps
                    .Where(ce => ce.GoType == GoType.AverageRunoff)
                    .Max(ce => (int?)ce.GoNumber) ?? 1;

                // The runoffs at the highest average-runoff go become sources. When there are
                // none, the loop below simply does not run.
                var longGoComps = eventComps
                    .Where(ce => ce.GoNumber == maxLongGo && ce.GoType == GoType.AverageRunoff)
                    .ToList();

                // All semi-final competitions are destinations, regardless of go number or
                // competition type.
                var semiFinalComps = eventComps
                    .Where(ce => ce.GoType == GoType.Semi)
                    .ToList();

                // Each last runoff is crossed with each semi-final, with the top 12 by place
                // advancing. For example, 2 runoffs and 2 semis give 4 flows.
                foreach (var longGo in longGoComps)
                {
                    foreach (var semi in semiFinalComps)
                    {
                        flows.Add(CreateFlow(rodeoId, longGo, semi,
                            BracketAdvanceType.StandardTop, 12, PlacementType.Place, false));
                    }
                }
            }

            return flows;
        }

        /// <summary>
        /// Generates flows for Semi-Final to Final scenario.
        /// </summary>
        private async Task<List<CompetitionFlow>> GenerateSemiFinalToFinalFlows(int rodeoId, List<EventIds> eventIds)
        {
            var flows = new List<CompetitionFlow>();
            var competitionEvents = await UnitOfWork.CompetitionEvents
                .Include(ce => ce.Competition)
                .Where(ce => ce.RodeoId == rodeoId && eventIds.Contains(ce.EventId))
                .ToListAsync();

            foreach (var eventId in eventIds)
            {
                var eventComps = competitionEvents
                    .Where(ce => ce.EventId == eventId)
                    .OrderBy(ce => ce.Competition.StartDate)
                    .ToList();

                // Semi-finals and finals are taken by go type only, so the start-date order
                // affects only the order of the resulting flows.
                var semiFinals = eventComps.Where(ce => ce.GoType == GoType.Semi).ToList();
                var finals = eventComps.Where(ce => ce.GoType == GoType.Final).ToList();

                // Every semi-final is paired with every final, each advancing its top 12 by place.
                foreach (var semi in semiFinals)
                {
                    foreach (var final in finals)
                    {
                        flows.Add(CreateFlow(rodeoId, semi, final,
                            BracketAdvanceType.StandardTop, 12, PlacementType.Place, false));
                    }
                }
            }

            return flows;
        }

        /// <summary>
        /// Generates flows for NFR scenario (sequential go order).
        /// </summary>
        private async Task<List<CompetitionFlow>> GenerateNFRFlows(int rodeoId, List<EventIds> eventIds)
        {
            var flows = new List<CompetitionFlow>();
            // Ordering happens in the database by go number only. Competitions that share a go
            // number have no defined relative order, and there is no start-date sort here.
            var competitionEvents = await UnitOfWork.CompetitionEvents
                .Include(ce => ce.Competition)
                .Where(ce => ce.RodeoId == rodeoId && eventIds.Contains(ce.EventId))
                .OrderBy(ce => ce.GoNumber)
                .ToListAsync();

            foreach (var eventId in eventIds)
            {
                // Where keeps the go-number order from the query, which the chaining loop depends
                // on.
                var eventComps = competitionEvents
                    .Where(ce => ce.EventId == eventId)
                    .ToList();

                // Each competition feeds the next one in go order, finals included. For example,
                // goes 1 to 10 yield 9 flows, and an event with one or no competitions yields
                // none.
                for (int i = 0; i < eventComps.Count - 1; i++)
                {
                    // All contestants carry forward in their previous position at every step.
                    flows.Add(CreateFlow(rodeoId, eventComps[i], eventComps[i + 1],
                        BracketAdvanceType.AllOthers, 0, PlacementType.PreviousPosition, false));
                }
            }

            return flows;
        }

        /// <summary>
        /// Generates flows for Pendleton scenario.
        /// </summary>
        private async Task<List<CompetitionFlow>> GeneratePendletonFlows(int rodeoId, List<EventIds> eventIds)
        {
            var flows = new List<CompetitionFlow>();
            var competitionEvents = await UnitOfWork.CompetitionEvents
                .Include(ce => ce.Competition)
                .Where(ce => ce.RodeoId == rodeoId && eventIds.Contains(ce.EventId))
                .ToListAsync();

            foreach (var eventId in eventIds)
            {
                var eventComps = competitionEvents
                    .Where(ce => ce.EventId == eventId)
                    .OrderBy(ce => ce.Competition.StartDate)
                    .ToList();

                // The earliest competitions with go numbers 1 and 2 are chosen by start date,
                // whatever their competition type.
                var perf1 = eventComps.FirstOrDefault(ce => ce.GoNumber == 1);
                var perf2 = eventComps.FirstOrDefault(ce => ce.GoNumber == 2);
                var final = eventComps.FirstOrDefault(ce => ce.GoType == GoType.Final);

                // Go 1 to Go 2 carries everyone in previous position. This flow and the finals
                // flow below are independent, so either can be produced without the other.
                if (perf1 != null && perf2 != null)
                {
                    flows.Add(CreateFlow(rodeoId, perf1, perf2,
                        BracketAdvanceType.AllOthers, 0, PlacementType.PreviousPosition, false));
                }

                // From Go 2, the top 12 by place advance to the earliest final.
                if (perf2 != null && final != null)
                {
                    flows.Add(CreateFlow(rodeoId, perf2, final,
                        BracketAdvanceType.StandardTop, 12, PlacementType.Place, false));
                }
            }

            return flows;
        }

        /// <summary>
        /// Generates flows for Sioux Falls Governor scenario.
        /// </summary>
        private async Task<List<CompetitionFlow>> GenerateSiouxFallsFlows(int rodeoId, List<EventIds> eventIds)
        {
            var flows = new List<CompetitionFlow>();
            var competitionEvents = await UnitOfWork.CompetitionEvents
                .Include(ce => ce.Competition)
                .Where(ce => ce.RodeoId == rodeoId && eventIds.Contains(ce.EventId))
                .ToListAsync();

            foreach (var eventId in eventIds)
            {
                var eventComps = competitionEvents
                    .Where(ce => ce.EventId == eventId)
                    .OrderBy(ce => ce.Competition.StartDate)
                    .ToList();

                // Same selection as the Performances to Finals scenario: non-final performances
                // only, with slacks left out.
                var perfs = eventComps
                    .Where(ce => ce.Competition.CompetitionType == CompetitionType.Performance && ce.GoType != GoType.Final)
                    .ToList();

                var final = eventComps.FirstOrDefault(ce => ce.GoType == GoType.Final);

                // Each performance sends its top 8 by place to the earliest final. An event
                // missing either side is skipped.
                if (final != null && perfs.Any())
                {
                    foreach (var perf in perfs)
                    {
                        flows.Add(CreateFlow(rodeoId, perf, final,
                            BracketAdvanceType.StandardTop, 8, PlacementType.Place, false));
                    }
                }
            }

            return flows;
        }
    }
}
