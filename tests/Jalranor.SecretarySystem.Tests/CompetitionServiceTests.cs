/*
 * Runs the event flow query against a freshly created database, through the services as the
 * program registers them. The test seeds one rodeo with a performance and a finals competition and
 * three events, then two flows. Flow 7 links the performance BB event as source to the finals BB
 * event as destination, and flow 8 links only an SB event. Asking for BB alone must give flow 7's
 * two links and drop flow 8. The source row must also carry the destination's go type, so each row
 * draws on its flow's other links as well as its own.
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
    /// Event flow: the rodeo event flow screen reads the flows of the selected events through
    /// ICompetitionService.CompetitionFlowsForRodeo.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class CompetitionServiceTests
    {
        [Fact]
        public async Task CompetitionFlowsForRodeo_ReturnsOneRowPerFlowLinkOfTheSelectedEvents()
        {
            // The database is rebuilt before the container is built, so the services never see
            // rows left by an earlier test in the collection.
            TestDatabase.CreateFresh();
            // IoC resolves from this container from here on, so this call must come before the
            // IoC.Get below.
            AppServices.Create();

            int rodeoId, performanceEventId, finalsEventId;
            // The seeding unit of work is disposed before the query, so the service must read the
            // saved rows through its own per-request unit of work.
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // First() throws on an empty table, so the test relies on the fresh database
                // already holding a season.
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo
                {
                    RodeoSeasonId = unitOfWork.RodeoSeasons.First().RodeoSeasonId,
                    Name = "Flow Rodeo",
                    StartDate = new DateTime(2024, 6, 1),
                    EndDate = new DateTime(2024, 6, 2)
                });
                // The rows link through navigation properties, so SaveChanges inserts them all
                // together and assigns their ids.
                var performance = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, Description = "Perf 1", SequenceNumber = 1 });
                var finals = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Finals, Description = "Finals", SequenceNumber = 2 });
                var performanceEvent = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = performance, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                var finalsEvent = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = finals, EventId = EventIds.BB, GoNumber = 2, GoType = GoType.Final });
                // A third event, an SB in the same performance, lets the test check that the event
                // filter drops flow 8.
                var otherEvent = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = performance, EventId = EventIds.SB, GoNumber = 1, GoType = GoType.LongGo });
                unitOfWork.CompetitionFlows.Add(new CompetitionFlow
                {
                    Rodeo = rodeo,
                    FlowNumber = 7,
                    FillOrder = OrderOfFillType.TopToBottom,
                    PlacementType = PlacementType.Place,
                    CompetitionEventFlows = new List<CompetitionEventFlow>
                    {
                        new CompetitionEventFlow { CompetitionEvent = performanceEvent, ChildType = EventFlowChildType.Source, Entries = 10 },
                        new CompetitionEventFlow { CompetitionEvent = finalsEvent, ChildType = EventFlowChildType.Destination, Entries = 10 }
                    }
                });
                // This flow's only link is to the SB event, so a BB query must return no row for
                // it.
                unitOfWork.CompetitionFlows.Add(new CompetitionFlow
                {
                    Rodeo = rodeo,
                    FlowNumber = 8,
                    CompetitionEventFlows = new List<CompetitionEventFlow>
                    {
                        new CompetitionEventFlow { CompetitionEvent = otherEvent, ChildType = EventFlowChildType.Source, Entries = 5 }
                    }
                });
                // The ids are read only after saving, because the database assigns them.
                unitOfWork.SaveChanges();
                rodeoId = rodeo.RodeoId;
                performanceEventId = performanceEvent.CompetitionEventId;
                finalsEventId = finalsEvent.CompetitionEventId;
            }

            var models = await IoC.Get<ICompetitionService>().CompetitionFlowsForRodeo(rodeoId, new List<EventIds> { EventIds.BB });

            // Flow 7 gives one row per link, a source and a destination, which makes 2. Flow 8
            // gives none.
            Assert.Equal(2, models.Count);
            var source = models.Single(m => m.CompetitionChildType == EventFlowChildType.Source);
            Assert.Equal(performanceEventId, source.CompetitionEventId);
            // The source row's event id list holds only its own event, not the destination's.
            Assert.Equal(new List<int> { performanceEventId }, source.CompetitionEventIds);
            Assert.Equal(7, source.FlowNumber);
            Assert.Equal(10, source.Entries);
            Assert.Equal("Perf 1", source.CompetitionName);
            Assert.Equal(GoType.LongGo, source.SourceGoType);
            // The destination go type comes from flow 7's other link, the finals event.
            Assert.Equal(GoType.Final, source.DestinationGoType);
            var destination = models.Single(m => m.CompetitionChildType == EventFlowChildType.Destination);
            Assert.Equal(finalsEventId, destination.CompetitionEventId);
            // Both rows come from flow 7, so they share its flow id.
            Assert.Equal(source.CompetitionFlowId, destination.CompetitionFlowId);
        }
    }
}
