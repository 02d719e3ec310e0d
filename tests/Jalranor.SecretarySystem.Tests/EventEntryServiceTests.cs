/*
 * Exercises the event entry service through the IoC container against a freshly built database.
 * Each test seeds its rows in one unit of work and keeps only their store-generated ids. It then
 * calls the service and checks the result, either directly or by reading the stored row back in a
 * new unit of work. A new unit of work reads from the database, not from the objects still tracked
 * by the seeding context. The three tests cover the order of the two maxima from GetMaxPositions,
 * that AddEventEntry keeps an incoming original competition event, and that a turnout is stored on
 * an entry with no competition event.
 */
using System;
using System.Data.Entity;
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
    /// Draw positions: a new entry's original positions are taken one past GetMaxPositions, whose
    /// callers (the contestant events screen, the flow override, the replacement) read the go
    /// position first.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class EventEntryServiceTests
    {
        [Fact]
        public async Task GetMaxPositions_ReturnsGoPositionFirst_ThenCompetitionPosition()
        {
            TestDatabase.CreateFresh();
            // The services are set up after the database is rebuilt and before the first IoC.Get
            // call in the test.
            AppServices.Create();

            int competitionEventId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Test Rodeo", StartDate = DateTime.Today, EndDate = DateTime.Today });
                var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1" });
                var competitionEvent = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                // Go positions run past the competition positions, so the two maxima differ.
                unitOfWork.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionEvent = competitionEvent, CompetitionPosition = 1, GoPosition = 4 });
                unitOfWork.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionEvent = competitionEvent, CompetitionPosition = 2, GoPosition = 3 });
                // SaveChanges assigns the store-generated ids. Only the id is kept, because the
                // entities belong to a unit of work that is disposed at the end of this block.
                unitOfWork.SaveChanges();
                competitionEventId = competitionEvent.CompetitionEventId;
            }

            CompetitionEvent selected;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Include fills Competition before the unit of work is disposed, so the entity
                // reaches the service with that navigation already loaded.
                selected = unitOfWork.CompetitionEvents.Include(c => c.Competition).Single(c => c.CompetitionEventId == competitionEventId);
            }

            // The tuple is read as (go, competition). The go positions are 4 and 3 and the
            // competition positions are 1 and 2, so the maxima are 4 and 2. If the order were
            // swapped, both assertions below would fail.
            var (maxGoPos, maxCompPos) = await IoC.Get<IEventEntryService>().GetMaxPositions(selected);

            Assert.Equal(4, maxGoPos);
            // The competition maximum comes from the entry with competition position 2, even
            // though that entry has the lower go position (3).
            Assert.Equal(2, maxCompPos);
        }

        [Fact]
        public async Task AddEventEntry_KeepsTheIncomingOriginalCompetitionEvent()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();

            int rodeoId, go1Id, go2Id;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Test Rodeo", StartDate = DateTime.Today, EndDate = DateTime.Today });
                var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1" });
                var go1 = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                var go2 = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.BB, GoNumber = 2, GoType = GoType.LongGo });
                // After SaveChanges the rodeo and both goes have ids, and the entry passed to the
                // service refers to them by key only, with no navigation objects.
                unitOfWork.SaveChanges();
                (rodeoId, go1Id, go2Id) = (rodeo.RodeoId, go1.CompetitionEventId, go2.CompetitionEventId);
            }

            // An entry moved on from go 1 (as PlacementService passes a stored entry back) keeps
            // go 1 as its original event.
            var entry = await IoC.Get<IEventEntryService>().AddEventEntry(new EventEntry { RodeoId = rodeoId, CompetitionEventId = go2Id, OriginalCompetitionEventId = go1Id, CompetitionPosition = 1, GoPosition = 1, OriginalCompetitionPosition = 1, OriginalGoPosition = 1 }, rodeoId, false);

            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Reading the row in a new unit of work checks the stored value rather than the
                // object AddEventEntry returned. It must still point at go 1, even though the
                // entry itself sits in go 2.
                Assert.Equal(go1Id, unitOfWork.EventEntries.Single(e => e.EventEntryId == entry.EventEntryId).OriginalCompetitionEventId);
            }
        }

        [Fact]
        public async Task Turnout_OfAnEntryWithoutACompetitionEvent_StoresTheCode()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();

            int entryId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Test Rodeo", StartDate = DateTime.Today, EndDate = DateTime.Today });
                // No CompetitionEvent is set on this entry, which is the case the test name
                // describes.
                var entry = unitOfWork.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionPosition = 1, GoPosition = 1 });
                unitOfWork.SaveChanges();
                entryId = entry.EventEntryId;
            }

            // Turnout is given only the entry id and the code, so the service has to load the
            // entry itself.
            await IoC.Get<IEventEntryService>().Turnout(entryId, TurnoutCodeIds.DoctorRelease);

            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The code is read back from the stored row in a fresh unit of work, so an update
                // that never reached the database would fail here.
                Assert.Equal(TurnoutCodeIds.DoctorRelease, unitOfWork.EventEntries.Single(e => e.EventEntryId == entryId).TurnoutCodeId);
            }
        }
    }
}
