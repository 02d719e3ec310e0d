using System;
using System.Collections.Generic;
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
    /// Stock maintenance (StockMaintenanceViewModel Save/SaveBackground, UpdateData, DeleteStock)
    /// and contractor maintenance (ContractorMaintenanceViewModel Save/HandleEventConfig/Handle,
    /// ContractorListViewModel AddAsContractorType/Delete, ContractorStockViewModel,
    /// MasterListStockViewModel), calling the services as those view models do.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class StockAndContractorJobTests
    {
        [Fact]
        public async Task StockMaintenance_AddsEditsAndDeletesTheRodeosStock()
        {
            var (rodeoId, contractorId) = CreateRodeoWithContractor();
            var stockService = IoC.Get<IStockService>();
            var bareback = new List<EventIds> { EventIds.BB };
            Assert.Equal("Zed Rodeo Co", IoC.Get<IContractorService>().GetListForRodeoAndEvent(rodeoId, bareback).Single().Name);

            // Save (add), as SaveBackground does it.
            var model = new StockModel { RodeoId = rodeoId, AnimalTypeId = AnimalTypeIds.Horse, Name = "Night Train", Brand = "N7", ContractorId = contractorId, DeliveryType = DeliveryType.Unassigned, AttachedToRodeo = true, Active = true, AnimalNumber = 12 };
            Assert.Null(await stockService.Find(model.StockRepresentation));
            var response = await stockService.AddOrUpdateStock(model, EventIds.BB);
            Assert.True(response.Success);
            model.StockId = (await stockService.GetStockIdFromRodeoStockIdAsync(response.Result)).Value;
            Assert.True((await stockService.LinkToRodeoEvent(model, rodeoId, bareback, false, false)).Success);

            // UpdateData, and the master list dialog.
            var listed = (await stockService.GetListForRodeo(rodeoId, bareback, true, false)).Result.Single(s => s.StockId == model.StockId);
            Assert.Equal(("N7", "Night Train", 12, "ZZ"), (listed.Brand, listed.Name, listed.AnimalNumber, listed.ContractorInitials));
            Assert.Contains((await stockService.GetListForRodeo(rodeoId, bareback, true, true)).Result, s => s.StockId == model.StockId);

            // Save (edit): a new brand, checked for a duplicate within the contractor first.
            var edited = listed.ShallowCopy();
            edited.Brand = "N8";
            Assert.False((await stockService.IsDuplicateBrand(edited.StockRepresentation)).Result);
            Assert.True((await stockService.AddOrUpdateStock(edited, EventIds.BB)).Success);
            listed = (await stockService.GetListForRodeo(rodeoId, bareback, true, false)).Result.Single(s => s.StockId == model.StockId);
            Assert.Equal("N8", listed.Brand);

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
                availableId = unitOfWork.StockContractors.Add(new Contractor { Name = "Avail Stock", Initials = "AV", LegacyContractorId = 77 }).ContractorId;
                unitOfWork.SaveChanges();
                availableId = unitOfWork.StockContractors.Single(c => c.LegacyContractorId == 77).ContractorId;
            }

            // Save (add) of a new contractor as contractor of record, then its bareback event.
            var item = new ContractorModel { RodeoId = rodeoId, Name = "New Bucking Co ", Initials = "NB", City = "Elko", MemberNumber = 55, StateId = StateIds.Unknown, ContractorType = StockContractorTypeIds.Primary };
            var result = await contractorService.AddOrUpdate(item);
            Assert.True(result.Success);
            item.ContractorId = result.Result;
            Assert.True((await contractorService.AddToRodeo(item.ContractorId, rodeoId, item.ContractorType)).Success);
            var barebackConfiguration = contractorService.GetEventConfigurations(rodeoId).Single(c => c.EventId == EventIds.BB);

            // A riding event is not linked while the rodeo's contractor link has no ZensavanId.
            Assert.True((await contractorService.SetEventConfigurationLinks(item.ContractorId, rodeoId, new[] { barebackConfiguration.EventConfigurationId })).Success);
            Assert.Empty(await IoC.Get<IRodeoStockContractorEventConfigurationService>().GetActiveEventRodeoStockByContractor(item, rodeoId));
            await contractorService.UpdateRodeoStockContractorZensavanId(rodeoId, item.ContractorId, 900);
            Assert.True((await contractorService.SetEventConfigurationLinks(item.ContractorId, rodeoId, new[] { barebackConfiguration.EventConfigurationId })).Success);
            var links = await IoC.Get<IRodeoStockContractorEventConfigurationService>().GetActiveEventRodeoStockByContractor(item, rodeoId);
            Assert.Equal(barebackConfiguration.EventConfigurationId, Assert.Single(links).EventConfigurationId);

            // Handle(ContractorListChangedEvent): one contractor of record; the old one is demoted.
            var inRodeo = contractorService.GetListForRodeo(rodeoId);
            Assert.Equal(item.ContractorId, inRodeo.Single(c => c.ContractorType == StockContractorTypeIds.Primary).ContractorId);
            Assert.Equal(StockContractorTypeIds.Co, inRodeo.Single(c => c.ContractorId == primaryId).ContractorType);
            var available = Assert.Single(contractorService.GetListNotInRodeo(rodeoId));
            Assert.Equal(availableId, available.ContractorId);

            // AddAsContractorType: the available contractor dragged to the subs.
            available.ContractorType = StockContractorTypeIds.Sub;
            var saved = await contractorService.AddOrUpdate(available);
            Assert.Equal(availableId, saved.Result);
            Assert.True((await contractorService.AddToRodeo(saved.Result, rodeoId, StockContractorTypeIds.Sub)).Success);
            Assert.Empty(contractorService.GetListNotInRodeo(rodeoId));

            // ContractorStockViewModel: the stock of the old contractor of record, which keeps it on the rodeo.
            Assert.Equal("Zed Rodeo Co", (await contractorService.GetById(primaryId)).Name);
            Assert.Equal("Z1", Assert.Single((await IoC.Get<IStockService>().GetListForContractor(primaryId, rodeoId)).Result).Brand);
            Assert.False((await contractorService.RemoveFromRodeo(primaryId, rodeoId)).Success);

            // Delete: the sub is removed from the rodeo, then deleted for good.
            Assert.True((await contractorService.RemoveFromRodeo(availableId, rodeoId)).Success);
            Assert.Null((await IoC.Get<IStockService>().GetListForContractor(availableId, null, null)).Result);
            var lookUp = await contractorService.GetContractorByName("Avail Stock", "AV");
            Assert.True((await IoC.Get<IStockService>().DeleteStockForContractor(lookUp.ContractorId)).Success);
            Assert.True(await contractorService.Delete(lookUp.ContractorId) > 0);
            Assert.Null(await contractorService.GetById(availableId));
        }

        /// <summary>
        /// A fresh database with a rodeo configured for bareback, whose contractor of record
        /// supplies bareback and owns one horse drawn at the rodeo (Z1).
        /// </summary>
        private static (int rodeoId, int contractorId) CreateRodeoWithContractor()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Stock Rodeo", StartDate = new DateTime(2024, 6, 1), EndDate = new DateTime(2024, 6, 2) });
                var configuration = unitOfWork.EventConfigurations.Add(new EventConfiguration { Rodeo = rodeo, EventId = EventIds.BB, GoCount = 1, LeftRightJudgesSets = 1 });
                var contractor = unitOfWork.StockContractors.Add(new Contractor { Name = "Zed Rodeo Co", Initials = "ZZ", LegacyContractorId = 5 });
                var link = unitOfWork.RodeoStockContractors.Add(new RodeoStockContractor { Rodeo = rodeo, Contractor = contractor, ContractorTypeId = StockContractorTypeIds.Primary, Name = contractor.Name, Initials = contractor.Initials });
                var stock = unitOfWork.Stock.Add(new Stock { Brand = "Z1", Name = "Old Zed", EventId = EventIds.BB, Contractor = contractor, AnimalTypeId = AnimalTypeIds.Horse, Active = true });
                unitOfWork.RodeoStock.Add(new RodeoStock { Rodeo = rodeo, Stock = stock, EventId = EventIds.BB, Name = stock.Name });
                unitOfWork.SaveChanges();
                unitOfWork.RodeoStockContractorEventConfiguration.Add(new RodeoStockContractorEventConfiguration { RodeoStockContractorId = link.RodeoStockContractorId, EventConfigurationId = configuration.EventConfigurationId });
                unitOfWork.SaveChanges();
                ApplicationState.ActiveRodeo = rodeo;
                return (rodeo.RodeoId, contractor.ContractorId);
            }
        }
    }
}
