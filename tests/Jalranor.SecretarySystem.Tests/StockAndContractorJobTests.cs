/*
 * Integration tests that run the stock and contractor services, resolved through IoC, against the
 * local SQLite database, calling them in the order the maintenance screens do. Every test begins
 * with CreateRodeoWithContractor, which resets the database, recreates the services and sets the
 * active rodeo, so no test sees another's rows. The collection attribute keeps these tests from
 * running at once on that one file. Each step asserts the state the next step depends on, such as
 * the id an add returns or the ZensavanId a contractor link needs before its events can be linked.
 * The download test also writes the server's responses through CentralWebApi before running the
 * download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Download;
using Jalranor.SecretarySystem.Services.Models;
using Xunit;
using ServerStockModel = Jalranor.Common.Models.StockModel;
using StockModel = Jalranor.SecretarySystem.Services.Models.StockModel;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Stock maintenance (StockMaintenanceViewModel Save/SaveBackground, UpdateData, DeleteStock)
    /// and contractor maintenance (ContractorMaintenanceViewModel Save/HandleEventConfig/Handle/UpdateStockList,
    /// ContractorListViewModel AddAsContractorType/Delete, ContractorStockViewModel,
    /// MasterListStockViewModel), calling the services as those view models do.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class StockAndContractorJobTests
    {
        [Fact]
        public async Task StockMaintenance_AddsEditsAndDeletesTheRodeosStock()
        {
            // The seeded contractor of record is the only one linked to bareback, so Single on
            // this list shows the setup's event link took effect.
            var (rodeoId, contractorId) = CreateRodeoWithContractor();
            var stockService = IoC.Get<IStockService>();
            var bareback = new List<EventIds> { EventIds.BB };
            Assert.Equal("Zed Rodeo Co", IoC.Get<IContractorService>().GetListForRodeoAndEvent(rodeoId, bareback).Single().Name);

            // Save (add), as SaveBackground does it.
            var model = new StockModel { RodeoId = rodeoId, AnimalTypeId = AnimalTypeIds.Horse, Name = "Night Train", Brand = "N7", ContractorId = contractorId, DeliveryType = DeliveryType.Unassigned, AttachedToRodeo = true, Active = true, AnimalNumber = 12 };
            // Find must return null for the new animal's representation, meaning nothing with that
            // brand and contractor exists yet, before the add is made.
            Assert.Null(await stockService.Find(model.StockRepresentation));
            var response = await stockService.AddOrUpdateStock(model, EventIds.BB);
            Assert.True(response.Success);
            // AddOrUpdateStock answers with a rodeo stock id, not a stock id, so it is translated
            // before the model can be linked or matched by StockId.
            model.StockId = (await stockService.GetStockIdFromRodeoStockIdAsync(response.Result)).Value;
            // Linking to the rodeo's bareback event is what makes the animal appear in
            // GetListForRodeo below.
            Assert.True((await stockService.LinkToRodeoEvent(model, rodeoId, bareback, false, false)).Success);

            // UpdateData, and the master list dialog.
            var listed = (await stockService.GetListForRodeo(rodeoId, bareback, true, false)).Result.Single(s => s.StockId == model.StockId);
            // ContractorInitials "ZZ" comes from the seeded contractor, which shows the list joins
            // each animal to its contractor.
            Assert.Equal(("N7", "Night Train", 12, "ZZ"), (listed.Brand, listed.Name, listed.AnimalNumber, listed.ContractorInitials));
            // The same call with the last flag true is the master list dialog's query, and the new
            // animal must be in it too.
            Assert.Contains((await stockService.GetListForRodeo(rodeoId, bareback, true, true)).Result, s => s.StockId == model.StockId);

            // Save (edit): a new brand, checked for a duplicate within the contractor first.
            var edited = listed.ShallowCopy();
            edited.Brand = "N8";
            // The duplicate check must not count the animal itself: N8 is new to this contractor,
            // so the result is false.
            Assert.False((await stockService.IsDuplicateBrand(edited.StockRepresentation)).Result);
            Assert.True((await stockService.AddOrUpdateStock(edited, EventIds.BB)).Success);
            listed = (await stockService.GetListForRodeo(rodeoId, bareback, true, false)).Result.Single(s => s.StockId == model.StockId);
            Assert.Equal("N8", listed.Brand);
            // The contractor's other horse can't take the new brand.
            var other = (await stockService.GetListForRodeo(rodeoId, bareback, true, false)).Result.Single(s => s.Brand == "Z1");
            other.Brand = "N8";
            Assert.True((await stockService.IsDuplicateBrand(other.StockRepresentation)).Result);

            // DeleteStock
            Assert.False(listed.HasParticipated);
            Assert.True((await stockService.UnlinkFromRodeoEvent(listed, rodeoId, bareback)).Success);
            Assert.Equal(new[] { "Z1" }, (await stockService.GetListForRodeo(rodeoId, bareback, true, false)).Result.Select(s => s.Brand));
        }

        [Fact]
        public async Task ContractorMaintenance_AddsAContractorWithItsEvents_AddsASub_AndRemovesAndDeletesIt()
        {
            var (rodeoId, primaryId) = CreateRodeoWithContractor();
            var contractorService = IoC.Get<IContractorService>();
            int availableId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // This contractor is added outside the rodeo, so it can show up as the one
                // available contractor later.
                availableId = unitOfWork.StockContractors.Add(new Contractor { Name = "Avail Stock", Initials = "AV", LegacyContractorId = 77 }).ContractorId;
                unitOfWork.SaveChanges();
                // The id is read again by LegacyContractorId after SaveChanges, so the test holds
                // the id the database stored.
                availableId = unitOfWork.StockContractors.Single(c => c.LegacyContractorId == 77).ContractorId;
            }

            // Save (add) of a new contractor as contractor of record, then its bareback event.
            var item = new ContractorModel { RodeoId = rodeoId, Name = "New Bucking Co ", Initials = "NB", City = "Elko", MemberNumber = 55, StateId = StateIds.Unknown, ContractorType = StockContractorTypeIds.Primary };
            // AddOrUpdate returns the new contractor's id, which AddToRodeo and the event links
            // below need.
            var result = await contractorService.AddOrUpdate(item);
            Assert.True(result.Success);
            item.ContractorId = result.Result;
            Assert.True((await contractorService.AddToRodeo(item.ContractorId, rodeoId, item.ContractorType)).Success);
            // The bareback configuration made by the setup; its id is what the links below point
            // at.
            var barebackConfiguration = contractorService.GetEventConfigurations(rodeoId).Single(c => c.EventId == EventIds.BB);

            // A riding event is not linked while the rodeo's contractor link has no ZensavanId.
            Assert.True((await contractorService.SetEventConfigurationLinks(item.ContractorId, rodeoId, new[] { barebackConfiguration.EventConfigurationId })).Success);
            Assert.Empty(await IoC.Get<IRodeoStockContractorEventConfigurationService>().GetActiveEventRodeoStockByContractor(item, rodeoId));
            // Once the link holds a ZensavanId, the same call repeated below does create the
            // bareback link.
            await contractorService.UpdateRodeoStockContractorZensavanId(rodeoId, item.ContractorId, 900);
            Assert.True((await contractorService.SetEventConfigurationLinks(item.ContractorId, rodeoId, new[] { barebackConfiguration.EventConfigurationId })).Success);
            var links = await IoC.Get<IRodeoStockContractorEventConfigurationService>().GetActiveEventRodeoStockByContractor(item, rodeoId);
            Assert.Equal(barebackConfiguration.EventConfigurationId, Assert.Single(links).EventConfigurationId);

            // Handle(ContractorListChangedEvent): one contractor of record; the old one is demoted.
            var inRodeo = contractorService.GetListForRodeo(rodeoId);
            Assert.Equal(item.ContractorId, inRodeo.Single(c => c.ContractorType == StockContractorTypeIds.Primary).ContractorId);
            Assert.Equal(StockContractorTypeIds.Co, inRodeo.Single(c => c.ContractorId == primaryId).ContractorType);
            // Only the contractor added straight through the unit of work is outside the rodeo, so
            // it is the single available one.
            var available = Assert.Single(contractorService.GetListNotInRodeo(rodeoId));
            Assert.Equal(availableId, available.ContractorId);

            // AddAsContractorType: the available contractor dragged to the subs.
            available.ContractorType = StockContractorTypeIds.Sub;
            var saved = await contractorService.AddOrUpdate(available);
            // For an existing contractor AddOrUpdate returns the same id, so no second contractor
            // is made.
            Assert.Equal(availableId, saved.Result);
            Assert.True((await contractorService.AddToRodeo(saved.Result, rodeoId, StockContractorTypeIds.Sub)).Success);
            // Once it joins as a sub, no contractor is left outside the rodeo.
            Assert.Empty(contractorService.GetListNotInRodeo(rodeoId));

            // ContractorStockViewModel: the stock of the old contractor of record, which keeps it on the rodeo.
            Assert.Equal("Zed Rodeo Co", (await contractorService.GetById(primaryId)).Name);
            Assert.Equal("Z1", Assert.Single((await IoC.Get<IStockService>().GetListForContractor(primaryId, rodeoId)).Result).Brand);
            // Removing the old contractor of record fails while Z1 is still linked to the rodeo.
            Assert.False((await contractorService.RemoveFromRodeo(primaryId, rodeoId)).Success);

            // Delete: the sub is removed from the rodeo, then deleted for good.
            Assert.True((await contractorService.RemoveFromRodeo(availableId, rodeoId)).Success);
            // With no rodeo given, a contractor that has no stock yields a null Result rather than
            // an empty list.
            Assert.Null((await IoC.Get<IStockService>().GetListForContractor(availableId, null, null)).Result);
            // The contractor is found again by name and initials, and its stock is deleted before
            // the contractor itself.
            var lookUp = await contractorService.GetContractorByName("Avail Stock", "AV");
            Assert.True((await IoC.Get<IStockService>().DeleteStockForContractor(lookUp.ContractorId)).Success);
            // Delete reports success as a count above zero; GetById then finds nothing.
            Assert.True(await contractorService.Delete(lookUp.ContractorId) > 0);
            Assert.Null(await contractorService.GetById(availableId));
        }

        [Fact]
        public async Task UpdateStockList_PostsTheNewContractorAndDownloadsTheRodeosStock()
        {
            // The server's id for the rodeo; the download responses below are written under its
            // folder.
            const int zensavanRodeoId = 9701;
            // The post and the download below run as a signed-in user.
            RodeoDownloadTests.SignIn();
            var (rodeoId, contractorId) = CreateRodeoWithContractor();
            int steerConfigurationId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The rodeo and its contractor of record as the server knows them, and steer
                // wrestling, a WPCA event, configured.
                unitOfWork.Rodeos.Single(r => r.RodeoId == rodeoId).ZensavanRodeoId = zensavanRodeoId;
                // 501 ties the local contractor of record to the contractor in Contractor.json and
                // to ContractorId in Stock.json.
                unitOfWork.StockContractors.Single(c => c.ContractorId == contractorId).ZensavanId = 501;
                // Steer wrestling is given WPCA before its configuration is added for this rodeo.
                unitOfWork.Events.Single(e => e.EventId == EventIds.SW).OrganizationId = OrganizationIds.WPCA;
                var steers = unitOfWork.EventConfigurations.Add(new EventConfiguration { RodeoId = rodeoId, EventId = EventIds.SW, GoCount = 1 });
                unitOfWork.SaveChanges();
                // Read after SaveChanges, once the database has given the configuration its id.
                steerConfigurationId = steers.EventConfigurationId;
            }
            // The server lists only the contractor of record; Ridge Line is not in this download.
            CentralWebApi.Write($"rodeos/{zensavanRodeoId}/download/Contractor.json", new[] { new StockContractorModel { ZensavanId = 501, Name = "Zed Rodeo Co", RodeoContractor = new RodeoContractorModel { ZensavanId = 501 } } });
            // The server's stock holds one horse, H21, and not the seeded Z1.
            CentralWebApi.Write($"rodeos/{zensavanRodeoId}/download/Stock.json", new[] { new RodeoStockModel { ZensavanId = 8001, EventId = ZensavanEventIds.BB, Name = "Smoke Signal", Stock = new ServerStockModel { ZensavanId = 8001, Brand = "H21", Name = "Smoke Signal", ContractorId = 501, AnimalTypeId = AnimalTypeIds.Horse } } });

            // Contractor maintenance: Ridge Line added here for steer wrestling.
            var contractorService = IoC.Get<IContractorService>();
            var ridgeLine = new ContractorModel { RodeoId = rodeoId, Name = "Ridge Line", Initials = "RL", StateId = StateIds.Unknown, ContractorType = StockContractorTypeIds.Sub };
            ridgeLine.ContractorId = (await contractorService.AddOrUpdate(ridgeLine)).Result;
            Assert.True((await contractorService.AddToRodeo(ridgeLine.ContractorId, rodeoId, ridgeLine.ContractorType)).Success);
            Assert.True((await contractorService.SetEventConfigurationLinks(ridgeLine.ContractorId, rodeoId, new[] { steerConfigurationId })).Success);

            // UpdateStockList: the new contractor posted, its web id applied, then the stock downloaded.
            var rodeoService = IoC.Get<IRodeoService>();
            // No contractor may be unattached before posting, and Ridge Line, which has no web id
            // yet, must be the only new one.
            Assert.Empty(await rodeoService.GetUnattchedContractors(rodeoId));
            var newIds = await rodeoService.GetNewStockContractorIds(rodeoId);
            Assert.Equal(new[] { ridgeLine.ContractorId }, newIds);
            // The post answers with pairs of local contractor id and web id.
            var response = await rodeoService.PostStockContractorIds(zensavanRodeoId, newIds, ApplicationState.UserName);
            Assert.True(response.Success, response.Message);
            foreach (var rsci in response.Result)
            {
                // Each web id is written to that contractor's rodeo link before the download runs.
                await contractorService.UpdateRodeoStockContractorZensavanId(rodeoId, rsci.Key, rsci.Value);
            }
            // Only PartialStock is downloaded, from the earliest possible date.
            var result = await IoC.Get<IDownloadRunner>().RunAsync(zensavanRodeoId, DateTime.MinValue, new List<DownloadType> { DownloadType.PartialStock });
            Assert.True(result.Success, result.ErrorMessage);

            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The test expects the post to have given Ridge Line web id 502, now stored on its
                // rodeo link.
                Assert.Equal(502, unitOfWork.RodeoStockContractors.Single(r => r.ContractorId == ridgeLine.ContractorId).ZensavanId);
            }
            // The contractor's stock the server no longer lists (Z1) is made inactive.
            var stock = (await IoC.Get<IStockService>().GetListForRodeo(rodeoId, new List<EventIds> { EventIds.BB }, true, false)).Result;
            // H21 is the only active bareback animal left, so both calls to Single succeed.
            Assert.Equal(("H21", "Smoke Signal"), (stock.Single().Brand, stock.Single().Name));
        }

        /// <summary>
        /// A fresh database with a rodeo configured for bareback, whose contractor of record
        /// supplies bareback and owns one horse drawn at the rodeo (Z1).
        /// </summary>
        private static (int rodeoId, int contractorId) CreateRodeoWithContractor()
        {
            // The seeded template is copied over the file first, and the services are created
            // after it, so what IoC resolves runs on the fresh database.
            TestDatabase.CreateFresh();
            AppServices.Create();
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Stock Rodeo", StartDate = new DateTime(2024, 6, 1), EndDate = new DateTime(2024, 6, 2) });
                var configuration = unitOfWork.EventConfigurations.Add(new EventConfiguration { Rodeo = rodeo, EventId = EventIds.BB, GoCount = 1, LeftRightJudgesSets = 1 });
                var contractor = unitOfWork.StockContractors.Add(new Contractor { Name = "Zed Rodeo Co", Initials = "ZZ", LegacyContractorId = 5 });
                // The link copies the contractor's name and initials and makes it the contractor
                // of record.
                var link = unitOfWork.RodeoStockContractors.Add(new RodeoStockContractor { Rodeo = rodeo, Contractor = contractor, ContractorTypeId = StockContractorTypeIds.Primary, Name = contractor.Name, Initials = contractor.Initials });
                var stock = unitOfWork.Stock.Add(new Stock { Brand = "Z1", Name = "Old Zed", EventId = EventIds.BB, Contractor = contractor, AnimalTypeId = AnimalTypeIds.Horse, Active = true });
                unitOfWork.RodeoStock.Add(new RodeoStock { Rodeo = rodeo, Stock = stock, EventId = EventIds.BB, Name = stock.Name });
                // This first save gives the link and the configuration their ids, which the
                // event-configuration row below needs, so a second save follows.
                unitOfWork.SaveChanges();
                unitOfWork.RodeoStockContractorEventConfiguration.Add(new RodeoStockContractorEventConfiguration { RodeoStockContractorId = link.RodeoStockContractorId, EventConfigurationId = configuration.EventConfigurationId });
                unitOfWork.SaveChanges();
                // The test steps that follow run with this rodeo as ApplicationState.ActiveRodeo.
                ApplicationState.ActiveRodeo = rodeo;
                return (rodeo.RodeoId, contractor.ContractorId);
            }
        }
    }
}
