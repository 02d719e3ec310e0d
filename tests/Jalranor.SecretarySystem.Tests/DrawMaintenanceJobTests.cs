/*
 * Drives the draw maintenance services the way the draw screen does, against a freshly created
 * test database, and checks stored results after each step. Each test rebuilds the database and
 * the IoC registrations, seeds a one-go draw through AddDraw, and then resolves every service
 * through IoC.Get. LoadRows rebuilds the screen's row models from entries, rerides, contestant
 * events, rides and the rodeo's stock. It is called again after every change, so the assertions
 * see stored state rather than stale models. AddDraw also sets ApplicationState.ActiveRodeo, and
 * the Collection attribute puts these tests in the shared TestDatabase collection, which xUnit
 * runs one test at a time.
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
using Jalranor.SecretarySystem.Services.Models;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Draw maintenance: the screen loads a go's draw (entries, rerides, contestants, the rodeo's
    /// stock), assigns stock to a draw row, adds an extra ride and clears all stock, calling the
    /// services as DrawMaintenanceViewModel does.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class DrawMaintenanceJobTests
    {
        [Fact]
        public async Task DrawMaintenance_AssignsStock_AddsAnExtra_AndClearsAllStock()
        {
            // The database and service registrations are rebuilt before seeding because everything
            // below, including AddDraw's units of work and every IoC.Get call, works against them.
            TestDatabase.CreateFresh();
            AppServices.Create();
            var (rodeoId, competitionEventId) = AddDraw();
            // Competition and Event are included eagerly because the unit of work is disposed on
            // return, and selected[0].Competition.StartDate is read later outside it.
            var selected = LoadCompetitionEvents(competitionEventId);
            var eventEntryService = IoC.Get<IEventEntryService>();
            var rerideService = IoC.Get<IRerideService>();

            // LoadData
            var rows = await LoadRows(rodeoId, selected);
            // AddDraw made one entry and no rerides, so exactly one row is expected, and it starts
            // with no stock.
            var row = Assert.Single(rows);
            Assert.Equal(7, row.ContestantList.Single().ContestantNumber);
            Assert.Null(row.StockId);

            // BuildStockList, then AssignStock with the brand typed in the brand box.
            var stockList = eventEntryService.GetStockList(rodeoId, selected[0].Competition.StartDate.Value, selected[0], false);
            Assert.Equal(new[] { "B1", "B2" }, stockList.Select(s => s.StockBrand).OrderBy(b => b));
            var chosen = stockList.Single(s => s.StockBrand == "B1");
            // The row's ItemIds hold its single event entry id; one result comes back per item,
            // and each must be Success.
            var response = await eventEntryService.SetStockIdForEntries(row.ItemIds, chosen.StockId);
            Assert.All(response, r => Assert.Equal(StockEventResultType.Success, r.Result));

            // The row is rebuilt instead of reusing the old model, so StockId, brand and
            // contractor initials are read from the stored entry and the rodeo's stock list.
            row = Assert.Single(await LoadRows(rodeoId, selected));
            Assert.Equal(chosen.StockId, row.StockId);
            Assert.Equal("B1", row.StockBrand);
            Assert.Equal("ZZ", row.ContractorInitials);
            // Once B1 is assigned, the stock list offers only B2.
            Assert.Equal(new[] { "B2" }, eventEntryService.GetStockList(rodeoId, selected[0].Competition.StartDate.Value, selected[0], false).Select(s => s.StockBrand));

            // AddStock: an extra ride on the other stock (CreateRerides, SaveRerideEntries).
            var extraStock = stockList.Single(s => s.StockBrand == "B2");
            // Existing rerides of the selected go feed the next reride number.
            var existing = rerideService.GetRerideEntries(selected);
            // RerideNumber is one past the highest existing number, or 1 when the list is null or
            // empty; here none exist, so 0 + 1 = 1, which shows up as "Reride: 1" on the reloaded
            // row.
            var extra = new RerideEntry
            {
                RerideNumber = (existing != null && existing.Count > 0 ? existing.Max(x => x.RerideNumber) : 0) + 1,
                StockId = extraStock.StockId.Value,
                RodeoId = rodeoId,
                CompetitionEventId = competitionEventId,
                CompetitionEvent = selected[0],
                Stock = new Stock { Name = extraStock.StockName, Brand = extraStock.StockBrand, Contractor = new Contractor { Name = extraStock.ContractorName, Initials = extraStock.ContractorInitials } }
            };
            // SaveRerideEntries takes the navigation properties off for AddNew and puts them back.
            var (tempStock, tempCompetitionEvent) = (extra.Stock, extra.CompetitionEvent);
            // Nulling both navigation properties keeps the new Stock and Contractor objects out of
            // AddNew; the counts at the end of the test check that no stock or contractor row was
            // inserted.
            extra.Stock = null;
            extra.CompetitionEvent = null;
            Assert.True(await rerideService.AddNew(extra));
            // The navigation properties are put back afterwards so the object again carries its
            // display data.
            extra.Stock = tempStock;
            extra.CompetitionEvent = tempCompetitionEvent;

            // Two rows are now expected: the original entry and the reride, told apart by
            // EntryType.
            rows = await LoadRows(rodeoId, selected);
            Assert.Equal(2, rows.Count);
            var extraRow = rows.Single(r => r.EntryType == StockEntryType.RerideEntry);
            Assert.Equal("Reride: 1", extraRow.Position);
            Assert.Equal("B2", extraRow.StockBrand);

            // The contestant has re-ridden on B1; clearing still reports each row once.
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The history hangs on the entry row's only item id, with both StockId and
                // OriginalStockId set to B1.
                unitOfWork.RerideHistories.Add(new RerideHistory { EventEntryId = rows.Single(r => r.EntryType != StockEntryType.RerideEntry).ItemIds.Single(), StockId = chosen.StockId.Value, OriginalStockId = chosen.StockId.Value, RerideCodeId = RerideCodeIds.InferiorPerformance });
                unitOfWork.SaveChanges();
            }

            // ClearAllStock
            var requests = rows.Select(m => new UpdateStockEventRequest { EntryType = m.EntryType, ItemIds = m.ItemIds, StockId = null }).ToList();
            var cleared = await IoC.Get<IDrawMaintenanceService>().UpdateStockEventId(rodeoId, requests);

            // Two results are expected, one per request, even though the entry also has a reride
            // history.
            Assert.Equal(2, cleared.Count);
            Assert.All(cleared, r => Assert.Equal(StockEventResultType.Success, r.Result));
            // After clearing, only the entry row is left, now with no stock, so the reride row is
            // gone.
            row = Assert.Single(await LoadRows(rodeoId, selected));
            Assert.Null(row.StockId);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // No stock or contractor was added by the extra ride's stock put back on it.
                Assert.Equal(new[] { "B1", "B2", "XXXX" }, unitOfWork.Stock.Select(x => x.Brand).OrderBy(b => b));
                // Exactly one contractor is expected, the seeded one, so the Contractor built for
                // the extra ride was never stored.
                Assert.Equal(1, unitOfWork.StockContractors.Count());
            }
        }

        [Fact]
        public async Task SetStockIdForEntries_LeavesARepeatRideUnassigned_AndClearsStockBesideAnUnstockedEntry()
        {
            // Same setup as the first test; the extra go and the second contestant are added
            // below.
            TestDatabase.CreateFresh();
            AppServices.Create();
            var (rodeoId, competitionEventId) = AddDraw();
            int firstId, secondId, partnerId, b1;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The same contestant in the second go of the event, already on B1.
                var first = unitOfWork.EventEntries.Single();
                var competition = unitOfWork.Competitions.Single();
                // The second go shares the first go's competition and event but has GoNumber 2.
                var go2 = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = competition, EventId = EventIds.BB, GoNumber = 2, GoType = GoType.LongGo });
                b1 = unitOfWork.Stock.Single(x => x.Brand == "B1").StockId;
                // The same member is entered in go 2 and already has B1 there.
                var second = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = go2, MemberId = first.MemberId, CompetitionPosition = 1, GoPosition = 1, StockId = b1 });
                // A second contestant on the same go 1 row.
                var partner = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeoId, FirstName = "Al", LastName = "Rider", PublishName = "Al Rider", MemberNumber = 13 });
                // A second member on the go 1 row, in position 2, with no stock.
                var partnerEntry = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEventId = competitionEventId, Member = partner, CompetitionPosition = 2, GoPosition = 2 });
                unitOfWork.SaveChanges();
                (firstId, secondId, partnerId) = (first.EventEntryId, second.EventEntryId, partnerEntry.EventEntryId);
            }
            var eventEntryService = IoC.Get<IEventEntryService>();

            // AssignStock: B1 again for Jo's go 1 is a repeat ride; when the secretary answers No
            // Jo's entry must still have no stock.
            var response = await eventEntryService.SetStockIdForEntries(new List<int> { firstId, partnerId }, b1);
            Assert.Equal(StockEventResultType.ExistingRide, response.Single(r => r.ItemId == firstId).Result);
            // Clearing go 2's stock while go 1 has none is no repeat ride.
            response = await eventEntryService.SetStockIdForEntries(new List<int> { secondId }, null);
            Assert.Equal(StockEventResultType.Success, Assert.Single(response).Result);

            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The ExistingRide result left the go 1 entry without stock, and go 2's entry is
                // now cleared too.
                Assert.Null(unitOfWork.EventEntries.Single(x => x.EventEntryId == firstId).StockId);
                Assert.Null(unitOfWork.EventEntries.Single(x => x.EventEntryId == secondId).StockId);
            }
        }

        /// <summary>
        /// What LoadData and its FillItemModels build for the selected competition events.
        /// </summary>
        private static async Task<List<DrawMaintenanceItemModel>> LoadRows(int rodeoId, List<CompetitionEvent> selected)
        {
            // Only the first selected event's EventId is used for rerides and stock, so every
            // selected competition event is assumed to share that event.
            var eventIds = new List<EventIds> { selected[0].EventId };
            var entries = await IoC.Get<IEventEntryService>().GetByCompetitionEvent(selected);
            var rerides = IoC.Get<IRerideService>().GetReridesForCompetitionEvents(selected, eventIds);
            // The service's wrappers are unwrapped to their ContestantEvent property.
            var contestantEvents = (await IoC.Get<IContestantEventService>().GetForCompetitionEvents(rodeoId, selected.Select(c => c.CompetitionEventId).ToList())).Select(c => c.ContestantEvent).ToList();
            var stockResponse = await IoC.Get<IStockService>().GetListForRodeo(rodeoId, eventIds, true, false);
            // The stock response must succeed because its Result feeds the stock fields of every
            // row.
            Assert.True(stockResponse.Success);

            var rows = new List<DrawMaintenanceItemModel>();
            foreach (var entry in entries)
            {
                // Rides are fetched separately for each entry.
                var rides = await IoC.Get<IRideResultService>().GetByEventEntries(new List<int> { entry.EventEntryId });
                var row = new DrawMaintenanceItemModel();
                // Each event entry becomes its own row, given only the contestant events of that
                // entry's member.
                row.FillObject(new List<EventEntry> { entry }, contestantEvents.Where(c => c.MemberId == entry.MemberId).ToList(), stockResponse.Result, rides);
                rows.Add(row);
            }

            // Reride rows are appended after all entry rows, so entries always come first.
            foreach (var reride in rerides)
            {
                var row = new DrawMaintenanceItemModel();
                row.FillObject(reride, stockResponse.Result);
                rows.Add(row);
            }

            return rows;
        }

        private static List<CompetitionEvent> LoadCompetitionEvents(int competitionEventId)
        {
            // The query matches a single key, so the list has at most one competition event.
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                return unitOfWork.CompetitionEvents.Include(c => c.Competition).Include(c => c.Event)
                    .Where(c => c.CompetitionEventId == competitionEventId).ToList();
            }
        }

        /// <summary>
        /// A rodeo with one bareback go holding one contestant's entry, and two stock of the
        /// rodeo's contractor drawn for bareback.
        /// </summary>
        private static (int rodeoId, int competitionEventId) AddDraw()
        {
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Rodeo, competition and competition event are saved first so rodeo.RodeoId has a
                // value for the member and contestant events, which link by key rather than by
                // navigation property.
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Draw Rodeo", StartDate = new DateTime(2024, 6, 1), EndDate = new DateTime(2024, 6, 2) });
                var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1", SequenceNumber = 1, StartDate = new DateTime(2024, 6, 1, 19, 0, 0) });
                var competitionEvent = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                unitOfWork.SaveChanges();
                var member = unitOfWork.Members.Add(new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeo.RodeoId, FirstName = "Jo", LastName = "Rider", PublishName = "Jo Rider", MemberNumber = 12 });
                // Saved again so member.MemberId is set for the contestant events.
                unitOfWork.SaveChanges();
                // The member gets contestant number 7 in two events; the draw itself is only for
                // BB.
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = member.MemberId, EventId = EventIds.BB, ContestantNumber = 7, GoNumber = 1 });
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = member.MemberId, EventId = EventIds.SB, ContestantNumber = 7, GoNumber = 1 });
                // The entry is created without StockId, so the draw starts unassigned.
                unitOfWork.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionEvent = competitionEvent, Member = member, CompetitionPosition = 1, GoPosition = 1 });
                var contractor = unitOfWork.StockContractors.Add(new Contractor { Name = "Zed Rodeo Co", Initials = "ZZ" });
                unitOfWork.RodeoStockContractors.Add(new RodeoStockContractor { Rodeo = rodeo, Contractor = contractor, Name = contractor.Name, Initials = contractor.Initials });
                foreach (var brand in new[] { "B1", "B2" })
                {
                    // Each brand gets a Stock row of the seeded contractor and a RodeoStock row
                    // tying it to this rodeo for BB.
                    var stock = unitOfWork.Stock.Add(new Stock { Brand = brand, Name = "Horse " + brand, EventId = EventIds.BB, Contractor = contractor, AnimalTypeId = AnimalTypeIds.Horse, Active = true });
                    unitOfWork.RodeoStock.Add(new RodeoStock { Rodeo = rodeo, Stock = stock, EventId = EventIds.BB, Brand = brand, Name = stock.Name });
                }

                unitOfWork.SaveChanges();
                // The active rodeo is set only after SaveChanges, so the entity it holds already
                // has its key.
                ApplicationState.ActiveRodeo = rodeo;
                return (rodeo.RodeoId, competitionEvent.CompetitionEventId);
            }
        }
    }
}
