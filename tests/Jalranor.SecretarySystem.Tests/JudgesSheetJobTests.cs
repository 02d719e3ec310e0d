/*
 * Tests the judges sheet flow against a fresh database. AddGo seeds one go with two contestants, a
 * blank entry and two rerides. The test then reads the entries through PopulateEntries, rewrites
 * their running positions, deletes the blank entry and swaps the two reride numbers. After each
 * change it checks the stored rows by reading them in a new unit of work. TestDatabase.CreateFresh
 * and AppServices.Create must run first, because AddGo writes to that database and every service
 * is resolved through IoC.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Judges sheet: the screen lists a go's running order and rerides, moves a contestant down,
    /// removes a blank entry and swaps two rerides, calling the services as JudgesSheetViewModel
    /// (PopulateEntries, MoveDown/ReorderEntries, Remove, PopulateRerides, MoveRRDown) does.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class JudgesSheetJobTests
    {
        [Fact]
        public async Task JudgesSheet_ReordersTheRunningOrder_RemovesABlankEntry_AndSwapsRerides()
        {
            // A new database and service container come first, because AddGo and each IoC.Get
            // below depend on them.
            TestDatabase.CreateFresh();
            AppServices.Create();
            // AddGo also sets ApplicationState.ActiveRodeo, so any service that reads the active
            // rodeo sees this rodeo.
            var (rodeoId, competitionEventId) = AddGo();
            // The services take a list of competition event ids; here the list holds only the
            // seeded go.
            var compIds = new List<int> { competitionEventId };
            var eventEntryService = IoC.Get<IEventEntryService>();
            var rerideService = IoC.Get<IRerideService>();

            var entries = await PopulateEntries(rodeoId, compIds);
            // The blank entry has no Member, so Member?.FirstName yields null for it; the seeded
            // positions 1, 2 and 3 give this order.
            Assert.Equal(new[] { "Ann", "Bo", null }, entries.Select(e => e.Member?.FirstName));

            // MoveDown on Ann: the list order becomes Bo, Ann, blank and is written 1..n.
            var order = new List<EventEntry> { entries[1], entries[0], entries[2] };
            // Each entry gets position i + 1, so the list order Bo, Ann, blank is stored as
            // positions 1, 2 and 3.
            for (var i = 0; i < order.Count; i++)
            {
                await eventEntryService.UpdatePosition(order[i].EventEntryId, i + 1);
            }

            // Remove on the blank entry (it has no stock).
            var blank = (await PopulateEntries(rodeoId, compIds)).Last();
            // Taking Last relies on PopulateEntries sorting by position, and the blank entry still
            // holds position 3 after the move.
            Assert.Null(blank.MemberId);
            // The rodeo id is passed along with the entry taken from the reload.
            await eventEntryService.DeleteEventEntry(blank, blank.RodeoId);

            // A separate unit of work reads the rows as stored, independent of the entities the
            // services returned.
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Include loads Member so FirstName can be read. Only the two contestants remain,
                // so this one check covers both the deletion and the new positions.
                var saved = unitOfWork.EventEntries.Include(e => e.Member).Where(e => e.CompetitionEventId == competitionEventId).OrderBy(e => e.CompetitionPosition).ToList();
                Assert.Equal(new[] { ("Bo", 1), ("Ann", 2) }, saved.Select(e => (e.Member.FirstName, e.CompetitionPosition)));
            }

            // PopulateRerides, then MoveRRDown on reride 1.
            var rerides = rerideService.GetRerideEntries(compIds);
            var rerideStock = await IoC.Get<IStockService>().GetRerideStockByCompetitionEventAsync(compIds);
            // Each brand comes from the reride stock list when a StockId matches, and otherwise
            // from the entry's own Stock. The seeded reride numbers 1 and 2 give R1, then R2.
            Assert.Equal(new[] { "R1", "R2" }, rerides.Select(r => rerideStock.FirstOrDefault(s => s.StockId == r.StockId)?.Brand ?? r.Stock.Brand));
            // Reading Contractor.Name requires each reride's Stock and its Contractor to be loaded
            // by GetRerideEntries.
            Assert.All(rerides, r => Assert.Equal("Zed Rodeo Co", r.Stock.Contractor.Name));
            // The swap takes two calls: the second reride becomes number 1, then the first becomes
            // number 2. Each call must return true.
            Assert.True(await rerideService.UpdateRerideOrder(rerides.ElementAt(1).RerideEntryId, 1));
            Assert.True(await rerideService.UpdateRerideOrder(rerides.ElementAt(0).RerideEntryId, 2));

            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Ordering by RerideNumber after the swap should put R2 first.
                var saved = unitOfWork.RerideEntries.Include(r => r.Stock).Where(r => r.CompetitionEventId == competitionEventId).OrderBy(r => r.RerideNumber).ToList();
                Assert.Equal(new[] { "R2", "R1" }, saved.Select(r => r.Stock.Brand));
            }
        }

        /// <summary>
        /// What PopulateEntries reads: the go's entries with their stock, contestants, rides and
        /// teams, in running order.
        /// </summary>
        private static async Task<List<EventEntry>> PopulateEntries(int rodeoId, List<int> compIds)
        {
            // Returns every entry of the listed competition events, including the blank one.
            var eventEntries = await IoC.Get<IEventEntryService>().GetByCompetitionEvent(compIds, false);
            await IoC.Get<IStockService>().GetByCompetitionEventAsync(compIds);
            // Only entries with a member give ids. Distinct looks up a contestant entered twice
            // only once. With the seed this is two ids.
            var members = eventEntries.Where(e => e.MemberId.HasValue).Select(e => e.MemberId.Value).Distinct().ToList();
            var contestantEvents = await IoC.Get<IContestantEventService>().GetByMemberIds(rodeoId, members);
            // The number of contestant events for this rodeo must equal the number of distinct
            // members, which is two here.
            Assert.Equal(members.Count, contestantEvents.Count);
            await IoC.Get<IRideResultService>().GetByEventEntries(eventEntries.Select(e => e.EventEntryId).ToList());
            foreach (var memberId in members)
            {
                // Every team of each member must be of the Default type; any other team type fails
                // the test.
                Assert.DoesNotContain(IoC.Get<ITeamService>().GetTeamsForMember(rodeoId, memberId), t => !t.TeamTypeId.Equals(TeamTypeIds.Default));
            }

            // The sort is done here, so callers get running order: index 0 is position 1.
            return eventEntries.OrderBy(e => e.CompetitionPosition).ToList();
        }

        /// <summary>
        /// A bareback go with Ann, Bo and a blank entry in that order, and two rerides (R1, R2)
        /// on the rodeo's contractor's stock.
        /// </summary>
        private static (int rodeoId, int competitionEventId) AddGo()
        {
            // All seeding goes through one unit of work. Entities are linked by navigation where
            // possible, and SaveChanges is called where an id is needed.
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Judges Rodeo", StartDate = new DateTime(2024, 6, 1), EndDate = new DateTime(2024, 6, 2) });
                var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1", SequenceNumber = 1 });
                var competitionEvent = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                var contractor = unitOfWork.StockContractors.Add(new Contractor { Name = "Zed Rodeo Co", Initials = "ZZ" });
                // This save assigns rodeo.RodeoId, which Member and ContestantEvent below set by
                // id rather than by navigation.
                unitOfWork.SaveChanges();
                var position = 1;
                foreach (var firstName in new[] { "Ann", "Bo" })
                {
                    // MemberNumber is 100 + position, so the members are 101 and 102.
                    var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeo.RodeoId, FirstName = firstName, LastName = "Rider", MemberNumber = 100 + position });
                    // Saved at once so that member.MemberId is set before the ContestantEvent uses
                    // it.
                    unitOfWork.SaveChanges();
                    // The contestant numbers come out as 11 and 12.
                    unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = member.MemberId, EventId = EventIds.BB, ContestantNumber = 10 + position, GoNumber = 1 });
                    // Running order and go order start out equal: 1 and 2.
                    unitOfWork.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionEvent = competitionEvent, Member = member, CompetitionPosition = position, GoPosition = position });
                    position++;
                }

                // The loop leaves position at 3, so the blank entry, which has no Member and no
                // Stock, runs last.
                unitOfWork.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionEvent = competitionEvent, CompetitionPosition = position, GoPosition = position });
                var number = 1;
                foreach (var brand in new[] { "R1", "R2" })
                {
                    var stock = unitOfWork.Stock.Add(new Stock { Brand = brand, Name = "Horse " + brand, EventId = EventIds.BB, Contractor = contractor, AnimalTypeId = AnimalTypeIds.Horse, Active = true });
                    unitOfWork.RodeoStock.Add(new RodeoStock { Rodeo = rodeo, Stock = stock, EventId = EventIds.BB, Name = stock.Name });
                    // number++ gives reride numbers 1 for R1 and 2 for R2, which sets the order
                    // the test later swaps.
                    unitOfWork.RerideEntries.Add(new RerideEntry { Rodeo = rodeo, CompetitionEvent = competitionEvent, Stock = stock, RerideNumber = number++ });
                }

                unitOfWork.SaveChanges();
                ApplicationState.ActiveRodeo = rodeo;
                // The ids are read after the final SaveChanges, so they are the stored keys.
                return (rodeo.RodeoId, competitionEvent.CompetitionEventId);
            }
        }
    }
}
