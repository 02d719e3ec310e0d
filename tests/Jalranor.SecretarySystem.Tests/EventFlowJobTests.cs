/*
 * Replays the flow screens over a seeded rodeo with one event in three rounds: Perf 1 and Perf 2
 * as go 1, and Finals as go 2. The first test saves a flow from Perf 1 through Perf 2 to the
 * finals, edits it by deleting its event flows and saving new ones, and reads it back as headers.
 * It also loads the competitors, standings, rides and advancement text of the feeding rounds. The
 * second test puts each round in its own bracket, then saves, edits, lists and deletes bracket
 * overrides. Both tests share AddRodeo, which returns the keys of the three competition events in
 * round order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Event flow: the flow configuration screen (FlowConfigurationViewModel) saves a flow, the
    /// event flow screen (RodeoEventFlowViewModel with its CompetitionFlowViewModel nodes) reads it
    /// with the competitors and standings of its rounds, and the flow override screen
    /// (FlowOverrideViewModel) saves, lists and deletes overrides, which the event flow screen
    /// then shows in place of the flows.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class EventFlowJobTests
    {
        [Fact]
        public async Task EventFlow_SavedFlowIsShownWithTheCompetitorsOfItsRounds()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            var (rodeoId, perf1, perf2, finals) = AddRodeo();
            var competitionService = IoC.Get<ICompetitionService>();
            var competitionEventService = IoC.Get<ICompetitionEventService>();

            // FlowConfigurationViewModel: Loaded, a new row (perf 1 through perf 2 to the finals), Save.
            var competitions = await competitionEventService.GetCompetitionsForEventAsync(rodeoId, EventIds.BB, null);
            Assert.Equal(3, competitions.Count);
            Assert.Empty(await competitionService.CompetitionFlowsForRodeo(rodeoId, (int)EventIds.BB));
            var source = competitions.Single(c => c.CompetitionEventId == perf1);
            // Before any flow is saved, each competition event has no child other than itself.
            foreach (var id in new[] { perf1, perf2, finals })
            {
                Assert.DoesNotContain(competitionEventService.GetChildCompetitionEvents(rodeoId, competitions.Single(c => c.CompetitionEventId == id)), c => c.CompetitionEventId != id);
            }
            // The flow number is derived by LegacyUtil.GetAFlowNumber from the source and
            // destination keys, the event and the source's go type and number; its value is only
            // checked by being carried onto the headers.
            var flow = new CompetitionFlow
            {
                RodeoId = rodeoId,
                FlowNumber = LegacyUtil.GetAFlowNumber(perf1, finals, EventIds.BB, source.GoType, source.GoNumber),
                AdvancementType = BracketAdvanceType.TopNAverage,
                FillOrder = OrderOfFillType.TopToBottom,
                PlacementType = PlacementType.Place,
                AdvanceTopN = 2,
                CompetitionEventFlows = new List<CompetitionEventFlow>
                {
                    new CompetitionEventFlow { CompetitionEventId = perf1, Entries = 2, ChildType = EventFlowChildType.Source },
                    new CompetitionEventFlow { CompetitionEventId = finals, Entries = 2, ChildType = EventFlowChildType.Destination },
                    new CompetitionEventFlow { CompetitionEventId = perf2, Entries = 2, ChildType = EventFlowChildType.Through }
                }
            };
            // Saving must succeed and leave exactly one flow for this rodeo and event.
            Assert.True(await competitionService.SaveCompetitionFlow(new List<CompetitionFlow> { flow }));
            var saved = Assert.Single(await competitionService.CompetitionFlowsForRodeo(rodeoId, (int)EventIds.BB));

            // The row edited (top 3) and saved again: its event flows are cleared and written anew.
            await competitionService.DeleteCompetitionEventFlows(saved.CompetitionFlowId);
            var edited = await competitionService.GetCompetitionFlow(saved.CompetitionFlowId);
            edited.AdvanceTopN = 3;
            edited.CompetitionEventFlows = new List<CompetitionEventFlow>
            {
                new CompetitionEventFlow { CompetitionFlowId = edited.CompetitionFlowId, CompetitionEventId = perf1, Entries = 3, ChildType = EventFlowChildType.Source },
                new CompetitionEventFlow { CompetitionFlowId = edited.CompetitionFlowId, CompetitionEventId = finals, Entries = 3, ChildType = EventFlowChildType.Destination },
                new CompetitionEventFlow { CompetitionFlowId = edited.CompetitionFlowId, CompetitionEventId = perf2, Entries = 3, ChildType = EventFlowChildType.Through }
            };
            Assert.True(await competitionService.SaveCompetitionFlow(new List<CompetitionFlow> { edited }));
            // Still a single flow, so the second save updated the flow rather than adding another.
            saved = Assert.Single(await competitionService.CompetitionFlowsForRodeo(rodeoId, (int)EventIds.BB));
            Assert.Equal(3, saved.AdvanceTopN);
            // Ordering by ChildType yields Source, Destination, Through, the enum's own order,
            // regardless of the order the event flows were written in.
            Assert.Equal(new[] { EventFlowChildType.Source, EventFlowChildType.Destination, EventFlowChildType.Through }, saved.CompetitionEventFlows.OrderBy(f => f.ChildType).Select(f => f.ChildType));
            Assert.All(saved.CompetitionEventFlows, f => Assert.Equal(3, f.Entries));

            // RodeoEventFlowViewModel.EventSelected: no overrides, so the flows.
            var events = new List<EventIds> { EventIds.BB };
            // The seeded configuration has a final, which the event flow screen reads.
            Assert.True(IoC.Get<IEventConfigurationService>().GetEventConfigForRodeoEvent(rodeoId, EventIds.BB).HasFinal);
            // With no overrides, the screen shows the flows instead.
            Assert.Empty(competitionService.CompetitionFlowOverridesForRodeo(rodeoId, events));
            var headers = await competitionService.CompetitionFlowsForRodeo(rodeoId, events);
            // Headers come back in route order, Source then Through then Destination, even though
            // the event flows were saved in a different order.
            Assert.Equal(new[] { (perf1, EventFlowChildType.Source), (perf2, EventFlowChildType.Through), (finals, EventFlowChildType.Destination) },
                headers.Select(h => (h.CompetitionEventId, h.CompetitionChildType)));
            // Every header carries the flow number, the source's LongGo go type and the finals'
            // Final go type.
            Assert.All(headers, h => Assert.Equal((saved.FlowNumber, GoType.LongGo, GoType.Final), (h.FlowNumber, h.SourceGoType, h.DestinationGoType)));
            Assert.Equal(new[] { "Perf 1", "Perf 2", "Finals" }, (await competitionEventService.GetByEventRodeo(rodeoId, events)).OrderBy(c => c.CompetitionEventId).Select(c => c.Competition.Description));

            // CompetitionFlowViewModel.LoadCompetitors of the feeding node (perf 1 and perf 2).
            var feeding = new List<int> { perf1, perf2 };
            // The feeding node covers both go 1 rounds, so all three seeded members are entered.
            var entries = await IoC.Get<IEventEntryService>().GetByCompetitionEvent(feeding, null, true, true);
            Assert.Equal(new[] { "Ada", "Bo", "Cy" }, entries.Select(e => e.Member.FirstName).OrderBy(n => n));
            // Standings for go 1 across the feeding rounds place the 82 ride first, then 79, then
            // 75, across both performances.
            var standings = await IoC.Get<IStandingsService>().GetRodeoEventStandings(rodeoId, events, new List<int>(), new List<int> { 1 }, feeding, false, false);
            // A member found in no standing's contestant events gets a null place through the
            // null-conditional.
            var places = entries.ToDictionary(e => e.Member.FirstName, e => standings.FirstOrDefault(s => s.ContestantEvents.Any(c => c.MemberId == e.MemberId))?.Place);
            Assert.Equal((1, 2, 3), (places["Cy"], places["Ada"], places["Bo"]));
            // Three rides were seeded, and no event teams exist.
            Assert.Equal(3, (await IoC.Get<IRideResultService>().GetRidesForRodeo(rodeoId)).Count);
            Assert.Empty(await IoC.Get<ITeamService>().GetTeamMembersForRodeo(rodeoId, TeamTypeIds.Event));

            // The flow graph (FlowGraphBuilder) and its advancement explanation (FlowManualOverrideService).
            Assert.Equal(3, (await IoC.Get<IRideResultService>().GetRidesForContestant(rodeoId, null, events, false, null, null)).Count);
            // Explaining Perf 2, the Through node, must show the edited top-3 target and a line
            // naming where it advances to.
            var explanation = await competitionService.ExplainEventAdvancement(rodeoId, perf2);
            Assert.Contains("- Target: Top 3", explanation);
            Assert.Contains("- Advances to:", explanation);
        }

        [Fact]
        public async Task FlowOverride_SavedOverridesReplaceTheFlowsOnTheEventFlowScreen_UntilDeleted()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            var (rodeoId, perf1, perf2, finals) = AddRodeo();
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Each round is its own bracket.
                foreach (var (id, bracket) in new[] { (perf1, 1), (perf2, 2), (finals, 3) })
                {
                    unitOfWork.CompetitionEvents.Single(c => c.CompetitionEventId == id).BracketId = bracket;
                }
                unitOfWork.SaveChanges();
            }
            var competitionService = IoC.Get<ICompetitionService>();

            // FlowOverrideViewModel: two new rows (the top 2 of brackets 1 and 2 to bracket 3), Save, LoadData.
            var rows = new[] { 1, 2 }.Select(bracket => new CompetitionEventFlowOverride
            {
                RodeoId = rodeoId,
                EventId = EventIds.BB,
                FlowNumber = 1,
                SourceBracketId = bracket,
                DestinationBracketId = 3,
                Position = 1,
                DestinationPosition = bracket,
                AdvanceTopN = 2,
                AdvancementType = BracketAdvanceType.TopNAverage,
                FillOrder = OrderOfFillType.TopToBottom,
                PlacementType = PlacementType.Place
            }).ToList();
            // Saving must succeed, and both rows must come back for the rodeo and event.
            Assert.True(await competitionService.SaveCompetitionEventFlowOverride(rows));
            var overrides = await competitionService.CompetitionFlowOverridesForRodeo(rodeoId, (int)EventIds.BB);
            Assert.Equal(new int?[] { 1, 2 }, overrides.Select(o => o.SourceBracketId).OrderBy(b => b));

            // An edit of the first row, saved again.
            var edited = overrides.Single(o => o.SourceBracketId == 1);
            edited.AdvanceTopN = 4;
            Assert.True(await competitionService.SaveCompetitionEventFlowOverride(new List<CompetitionEventFlowOverride> { edited }));
            Assert.Equal(4, (await competitionService.CompetitionFlowOverridesForRodeo(rodeoId, (int)EventIds.BB)).Single(o => o.SourceBracketId == 1).AdvanceTopN);

            // RodeoEventFlowViewModel.EventSelected: one source row per bracket, each leading to the finals.
            var headers = competitionService.CompetitionFlowOverridesForRodeo(rodeoId, new List<EventIds> { EventIds.BB });
            Assert.Equal(new[] { (perf1, EventFlowChildType.Source), (finals, EventFlowChildType.Destination), (perf2, EventFlowChildType.Source), (finals, EventFlowChildType.Destination) },
                headers.Select(h => (h.CompetitionEventId, h.CompetitionChildType)));
            // Flow number 1 comes from the overrides; the go types come from the competition
            // events the brackets map to.
            Assert.All(headers, h => Assert.Equal((1, GoType.LongGo, GoType.Final), (h.FlowNumber, h.SourceGoType, h.DestinationGoType)));

            // Delete both rows: the screen falls back to the flows (none here).
            foreach (var row in overrides)
            {
                // Overrides are deleted one at a time by key; afterwards both lookups must be
                // empty.
                await competitionService.DeleteCompetitionEventFlowOverride(row.CompetitionEventFlowOverrideId);
            }
            Assert.Empty(await competitionService.CompetitionFlowOverridesForRodeo(rodeoId, (int)EventIds.BB));
            Assert.Empty(competitionService.CompetitionFlowOverridesForRodeo(rodeoId, new List<EventIds> { EventIds.BB }));
        }

        /// <summary>
        /// A rodeo with bareback in two performances (go 1) and a finals (go 2); Ada (79) and Bo (75)
        /// ride in perf 1, Cy (82) in perf 2.
        /// </summary>
        private static (int RodeoId, int Perf1, int Perf2, int Finals) AddRodeo()
        {
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Flow Rodeo", StartDate = new DateTime(2024, 11, 1), EndDate = new DateTime(2024, 11, 3) });
                // Saved first so rodeo.RodeoId has a value for the members, which take RodeoId as
                // a key.
                unitOfWork.SaveChanges();
                unitOfWork.EventConfigurations.Add(new EventConfiguration { Rodeo = rodeo, EventId = EventIds.BB, GoCount = 1, HasFinal = true });
                var goRounds = new List<CompetitionEvent>();
                // SequenceNumber and the start day both come from goRounds.Count + 1, giving 1, 2
                // and 3 in round order.
                foreach (var (description, go, goType) in new[] { ("Perf 1", 1, GoType.LongGo), ("Perf 2", 1, GoType.LongGo), ("Finals", 2, GoType.Final) })
                {
                    var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, Description = description, SequenceNumber = goRounds.Count + 1, StartDate = new DateTime(2024, 11, goRounds.Count + 1) });
                    goRounds.Add(unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.BB, GoNumber = go, GoType = goType }));
                }

                // Each member rides once in one round, so Perf 1 has two competed rides and Perf 2
                // has one.
                foreach (var (name, goRound, score) in new[] { ("Ada", goRounds[0], 79m), ("Bo", goRounds[0], 75m), ("Cy", goRounds[1], 82m) })
                {
                    // name[0] converts from char to int, so member and contestant numbers are each
                    // name's first character code, distinct here because the first letters differ.
                    var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeo.RodeoId, FirstName = name, LastName = "Rider", MemberNumber = name[0] });
                    unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, Member = member, EventId = EventIds.BB, ContestantNumber = name[0] });
                    // OriginalCompetitionEvent is the same round as CompetitionEvent, so no entry
                    // has been moved.
                    var entry = unitOfWork.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionEvent = goRound, OriginalCompetitionEvent = goRound, Member = member, CompetitionPosition = 1 });
                    unitOfWork.Rides.Add(new RideResult { Rodeo = rodeo, CompetitionEvent = goRound, EventEntry = entry, Member = member, JudgesSheetNumber = 1, TotalScore = score, RideCodeId = RideCodeIds.Competed });
                }

                unitOfWork.SaveChanges();
                // The keys are read after the final SaveChanges, when the database has assigned
                // them.
                return (rodeo.RodeoId, goRounds[0].CompetitionEventId, goRounds[1].CompetitionEventId, goRounds[2].CompetitionEventId);
            }
        }
    }
}
