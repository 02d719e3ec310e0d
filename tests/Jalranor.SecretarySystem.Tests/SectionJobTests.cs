/*
 * Walks a go through being split into sections, having a competitor moved into a section and
 * having that section deleted, using the same service calls as the section screens. The setup adds
 * a slack competition with one TD go, a flow that uses the go as a source of 12 entries, and three
 * competitors in positions 1 to 3 whose original positions match. Sections are new competition
 * events that copy the go's fields, take a section number and are linked into the go's flow.
 * Moving an entry rewrites its event and position, then reorders both events. Deleting a section
 * first sends its entries back to the go at their original positions, and each step is checked by
 * reading back through the services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Sections: SectionConfigurationViewModel splits a go into sections (AddSections), the section
    /// tree's SectionViewModel nodes list and move competitors (LoadCompetitors, Drop), and
    /// DeleteSection moves a section's entries back to the go and removes the section.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class SectionJobTests
    {
        [Fact]
        public async Task Sections_AddMoveAndDelete()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            int rodeoId, competitionId, flowId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Section Rodeo", StartDate = new DateTime(2024, 9, 1), EndDate = new DateTime(2024, 9, 1) });
                var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Slack, Description = "Slack", SequenceNumber = 1, StartDate = new DateTime(2024, 9, 1) });
                var go = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.TD, GoNumber = 1, GoType = GoType.LongGo });
                // The go is the flow's only source, with 12 entries; the sections added below are
                // expected to join this flow with the same child type and entry count.
                var flow = unitOfWork.CompetitionFlows.Add(new CompetitionFlow { Rodeo = rodeo, FlowNumber = 1, CompetitionEventFlows = new List<CompetitionEventFlow> { new CompetitionEventFlow { CompetitionEvent = go, ChildType = EventFlowChildType.Source, Entries = 12 } } });
                var names = new[] { "Ada", "Bo", "Cy" };
                for (var i = 0; i < names.Length; i++)
                {
                    var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeo.RodeoId, FirstName = names[i], LastName = "Roper", MemberNumber = i + 1 });
                    // Original position equals current position, so a section's entries can later
                    // be put back where they started.
                    unitOfWork.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionEvent = go, OriginalCompetitionEvent = go, Member = member, CompetitionPosition = i + 1, OriginalCompetitionPosition = i + 1, GoPosition = i + 1 });
                }
                unitOfWork.SaveChanges();
                (rodeoId, competitionId, flowId) = (rodeo.RodeoId, competition.CompetitionId, flow.CompetitionFlowId);
            }
            var competitionService = IoC.Get<ICompetitionService>();
            var competitionEventService = IoC.Get<ICompetitionEventService>();
            var eventEntryService = IoC.Get<IEventEntryService>();

            // AddSections with 2 chosen.
            var sections = (await competitionService.SectionsForCompetition(competitionId, EventIds.TD, 1)).OrderBy(c => c.SectionNumber).ToList();
            // Section number 0 is the go itself.
            var main = sections.Single(c => c.SectionNumber == 0);
            for (var number = 1; number <= 2; number++)
            {
                // Each section copies the go's event, bracket, go number, go type and rodeo, and
                // differs only in its section number.
                var section = new CompetitionEvent { CompetitionId = competitionId, EventId = main.EventId, BracketId = main.BracketId, GoNumber = main.GoNumber, GoType = main.GoType, RodeoId = main.RodeoId, SectionNumber = number };
                await competitionEventService.AddOrUpdateCompetitionEvent(section);
                // The flow link uses the id the section received when it was saved just above, so
                // the save has to come first.
                await competitionService.SaveCompetitionEventFlow(main.CompetitionEventId, section.CompetitionEventId);
            }

            // CreateSectionTree: the go and its two sections, each section feeding the go's flow.
            sections = (await competitionService.SectionsForCompetition(competitionId, EventIds.TD, 1)).OrderBy(c => c.SectionNumber).ToList();
            // The go plus the two new sections, numbered 0, 1 and 2.
            Assert.Equal(new[] { 0, 1, 2 }, sections.Select(s => s.SectionNumber));
            var flows = await competitionService.CompetitionFlowsForRodeo(rodeoId, (int)EventIds.TD);
            // The flow's 12-entry sources are now exactly the go and both sections.
            Assert.Equal(sections.Select(s => s.CompetitionEventId).OrderBy(i => i), flows.Single(f => f.CompetitionFlowId == flowId).CompetitionEventFlows.Where(f => f.ChildType == EventFlowChildType.Source && f.Entries == 12).Select(f => f.CompetitionEventId).OrderBy(i => i));

            // SectionViewModel.LoadCompetitors of the go, then a drop of "Bo" on section 1 (Drop).
            var goEntries = await eventEntryService.GetByCompetitionEvent(new List<int> { main.CompetitionEventId });
            // GetName gives "Last, First", and entries come back in position order.
            Assert.Equal(new[] { "Roper, Ada", "Roper, Bo", "Roper, Cy" }, goEntries.Select(e => e.Member.GetName()));
            var section1 = sections.Single(s => s.SectionNumber == 1);
            var moved = goEntries.Single(e => e.Member.FirstName == "Bo");
            // Bo has no entry in section 1 before the move.
            Assert.DoesNotContain(await eventEntryService.GetEventsForContestant(rodeoId, moved.MemberId.Value), e => e.CompetitionEventId == section1.CompetitionEventId);
            var oldCompetitionEventId = moved.CompetitionEventId;
            moved.CompetitionEventId = section1.CompetitionEventId;
            moved.CompetitionPosition = 1;
            // Clearing the navigation leaves CompetitionEventId as the only reference to the new
            // section.
            moved.CompetitionEvent = null;
            await eventEntryService.UpdateEventEntry(moved, rodeoId, false, true);
            // The section Bo joined is reordered with the flag true, and the go he left is
            // reordered with the flag false.
            await eventEntryService.ReorderEntries(rodeoId, moved.CompetitionEventId.Value, true);
            await eventEntryService.ReorderEntries(rodeoId, oldCompetitionEventId, false);

            Assert.Equal(new[] { "Ada", "Cy" }, (await eventEntryService.GetByCompetitionEvent(new List<int> { main.CompetitionEventId })).Select(e => e.Member.FirstName));
            // Cy moves from position 3 to 2, closing the gap Bo left.
            Assert.Equal(new[] { 1, 2 }, (await eventEntryService.GetByCompetitionEvent(new List<int> { main.CompetitionEventId })).Select(e => e.CompetitionPosition));
            var sectionEntries = await eventEntryService.GetByCompetitionEvent(new List<int> { section1.CompetitionEventId });
            Assert.Equal("Bo", sectionEntries.Single().Member.FirstName);

            // DeleteSection of section 1: its entries go back to the go at their original position.
            var toDelete = await competitionEventService.GetCompetitionEvent(section1.CompetitionEventId);
            // Section 0 is looked up again from the deleted section's own competition and event.
            var zero = (await competitionService.SectionsForCompetition(toDelete.CompetitionId, toDelete.EventId, 1)).Single(c => c.SectionNumber == 0);
            foreach (var entry in sectionEntries)
            {
                entry.CompetitionEventId = zero.CompetitionEventId;
                // Bo returns to his original position, 2.
                entry.CompetitionPosition = entry.OriginalCompetitionPosition;
                // The entry's original event is also set to the go before the section is deleted.
                entry.OriginalCompetitionEventId = zero.CompetitionEventId;
                await eventEntryService.UpdateEventEntry(entry, rodeoId, false, true);
            }
            // Deleted only after every entry has been moved out.
            await competitionEventService.DeleteCompetitionEvent(section1.CompetitionEventId);

            // The remaining sections keep their numbers, so section 2 is not renumbered to 1.
            Assert.Equal(new[] { 0, 2 }, (await competitionService.SectionsForCompetition(competitionId, EventIds.TD, 1)).Select(s => s.SectionNumber).OrderBy(n => n));
            // The go again lists all three competitors in their starting order.
            Assert.Equal(new[] { "Ada", "Bo", "Cy" }, (await eventEntryService.GetByCompetitionEvent(new List<int> { main.CompetitionEventId })).Select(e => e.Member.FirstName));
        }
    }
}
