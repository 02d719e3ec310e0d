/*
 * Runs the rodeo download and restore paths against files written to the central web API's
 * folders, then checks the rows they leave in the local database. Each test calls SignIn to get a
 * fresh database and a logged-in secretary. It then writes a rodeo with WriteRodeo, which creates
 * a list file plus one JSON file per type under rodeos/{id}/download/ or rodeos/{id}/restore/.
 * Some tests overwrite those files where a case needs other data, and then run IDownloadRunner.
 * Server ids are built as rodeoId * 10 plus an offset so that entries, members and events refer to
 * one another. AssertRodeoRows checks the outcome by the rodeo's central id and the local id the
 * runner returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Download;
using Jalranor.SecretarySystem.Services.Download.Downloaders;
using Jalranor.SecretarySystem.Services.WebApi;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Download and restore of a rodeo, as RodeoDownloadViewModel runs them: the rodeo list from
    /// RodeoService.GetDownloadList, then DownloadRunner.RunAsync (Download All: no types chosen) or
    /// RunRestoreAsync, against the central web API stand-in, into the SQLite stand-in database.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class RodeoDownloadTests
    {
        [Fact]
        public async System.Threading.Tasks.Task DownloadAll_SavesTheRodeoItsContestantsAndTheirEntries()
        {
            const int rodeoId = 9001;
            var container = SignIn();
            var seasonId = CurrentSeasonId();
            // Puts the rodeo in rodeos.json, the list that GetDownloadList reads when its second
            // argument is true.
            WriteRodeo("rodeos.json", "download", rodeoId, seasonId);
            // The contractor's Abbreviation "ZZ" is checked below as the Initials of the local
            // RodeoStockContractors row.
            CentralWebApi.Write($"rodeos/{rodeoId}/download/Contractor.json", new[]
            {
                new StockContractorModel { ZensavanId = 77, Name = "Zed Rodeo Co", Abbreviation = "ZZ", LegacyNumber = 7, RodeoContractor = new RodeoContractorModel { ZensavanId = 78, ContractorId = 77, RodeoId = rodeoId, ContractorTypeId = StockContractorTypeIds.Primary } }
            });

            // 4242 is the secretary's member number; true asks for the download list, while the
            // restore test passes false.
            var list = await container.GetInstance<IRodeoService>().GetDownloadList(4242, true, seasonId, CancellationToken.None);

            Assert.True(list.Success, list.Message);
            var listed = Assert.Single(list.Result);
            Assert.Equal(rodeoId, listed.ZensavanRodeoId);

            // The stored download date for the rodeo is read before the run and passed in as its
            // start date.
            var startDate = container.GetInstance<IApplicationSettingService>().GetRodeoDownloadDate(rodeoId);
            var result = await container.GetInstance<IDownloadRunner>().RunAsync(rodeoId, startDate, new List<DownloadType>());

            Assert.True(result.Success, result.ErrorMessage);
            AssertRodeoRows(rodeoId, result.RodeoId);
            // After a successful run, the date stored for the rodeo is no longer
            // DateTime.MinValue.
            Assert.NotEqual(DateTime.MinValue, container.GetInstance<IApplicationSettingService>().GetRodeoDownloadDate(rodeoId));
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                Assert.Equal("ZZ", unitOfWork.RodeoStockContractors.Single(c => c.RodeoId == result.RodeoId).Initials);
            }

            // A rodeo with its performances but no entries yet.
            WriteRodeo("rodeos.json", "download", rodeoId + 10, seasonId);
            // Overwrites the two entries that WriteRodeo wrote for rodeo 9011 with an empty list,
            // so its competition event is saved without entries.
            CentralWebApi.Write($"rodeos/{rodeoId + 10}/download/EventEntry.json", new EventEntryModel[0]);
            // Reuses the start date that was read for rodeo 9001.
            var empty = await container.GetInstance<IDownloadRunner>().RunAsync(rodeoId + 10, startDate, new List<DownloadType>());

            Assert.True(empty.Success, empty.ErrorMessage);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Expects exactly one competition event (9011 * 10 + 4 = 90114) and no entries for
                // that rodeo.
                Assert.Single(unitOfWork.CompetitionEvents.Where(e => e.RodeoId == empty.RodeoId));
                Assert.Empty(unitOfWork.EventEntries.Where(e => e.RodeoId == empty.RodeoId));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task DownloadAll_LinksEntryStockByIdentifierAndKeepsListedStockActive()
        {
            const int rodeoId = 9003;
            var container = SignIn();
            WriteRodeo("rodeos.json", "download", rodeoId, CurrentSeasonId());
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // An animal the server knows only by its identifier.
                unitOfWork.Stock.Add(new Data.Local.Entity.Stock { Brand = "L1", Name = "Local Horse", EventId = EventIds.BB, AnimalTypeId = AnimalTypeIds.Horse, StockIdentifier = "LOCAL-1", Active = true });
                // Saved before the download, so the entry below, sent with StockId -1 and only
                // StockIdentifier "LOCAL-1", has a local row to link to.
                unitOfWork.SaveChanges();
            }
            var folder = $"rodeos/{rodeoId}/download/";
            CentralWebApi.Write(folder + "Contractor.json", new[]
            {
                new StockContractorModel { ZensavanId = 77, Name = "Zed Rodeo Co", Abbreviation = "ZZ", LegacyNumber = 7, RodeoContractor = new RodeoContractorModel { ZensavanId = 78, ContractorId = 77, RodeoId = rodeoId, ContractorTypeId = StockContractorTypeIds.Primary } }
            });
            // The rodeo stock row's own id (500) is not its animal's id (600).
            CentralWebApi.Write(folder + "Stock.json", new[]
            {
                new RodeoStockModel { ZensavanId = 500, EventId = ZensavanEventIds.BB, Name = "Zed Horse", Brand = "Z1", Stock = new StockModel { ZensavanId = 600, ContractorId = 77, Name = "Zed Horse", Brand = "Z1", EventId = ZensavanEventIds.BB, AnimalTypeId = AnimalTypeIds.Horse, StockIdentifier = "ZED-1" } }
            });
            // Replaces WriteRodeo's entries: the first (90035, Ada) points at the local horse by
            // identifier only, and the second (90036, Bo) has no stock.
            CentralWebApi.Write(folder + "EventEntry.json", new[]
            {
                new EventEntryModel { ZensavanId = rodeoId * 10 + 5, CompetitionEventId = rodeoId * 10 + 4, PersonId = rodeoId * 10 + 1, GoPosition = 1, CompetitionPosition = 1, StockId = -1, StockIdentifier = "LOCAL-1" },
                new EventEntryModel { ZensavanId = rodeoId * 10 + 6, CompetitionEventId = rodeoId * 10 + 4, PersonId = rodeoId * 10 + 2, GoPosition = 2, CompetitionPosition = 2 }
            });
            // Payment 802 reverses 801 through AssociatedPaymentId, and both are for Ada (person
            // 90031).
            CentralWebApi.Write(folder + "Payment.json", new[]
            {
                new PaymentModel { ZensavanId = 801, PaymentId = 801, PersonId = rodeoId * 10 + 1, Amount = 50m },
                new PaymentModel { ZensavanId = 802, PaymentId = 802, PersonId = rodeoId * 10 + 1, Amount = -50m, AssociatedPaymentId = 801 }
            });

            // DateTime.MinValue is passed as the start date, so no stored download date is used.
            var result = await container.GetInstance<IDownloadRunner>().RunAsync(rodeoId, DateTime.MinValue, new List<DownloadType>());

            Assert.True(result.Success, result.ErrorMessage);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                Assert.Equal("LOCAL-1", unitOfWork.EventEntries.Where(e => e.RodeoId == result.RodeoId && e.GoPosition == 1).Select(e => e.Stock.StockIdentifier).Single());
                // The local stock row is keyed by the animal's ZensavanId 600, not the rodeo stock
                // id 500, and is still Active because it is listed in Stock.json.
                Assert.True(unitOfWork.Stock.Single(s => s.ZensavanId == 600).Active);
                var first = unitOfWork.Payments.Single(p => p.ZensavanId == 801);
                // AssociatedPaymentId must hold the local PaymentId of payment 801's row, so the
                // server's link survives the mapping to local ids.
                Assert.Equal(first.PaymentId, unitOfWork.Payments.Single(p => p.ZensavanId == 802).AssociatedPaymentId);
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task DownloadAll_FailsWhenTheServerCannotSendAList()
        {
            const int rodeoId = 9004;
            var container = SignIn();
            WriteRodeo("rodeos.json", "download", rodeoId, CurrentSeasonId());
            // Not a list: the server answers the entry download with an error.
            CentralWebApi.Write($"rodeos/{rodeoId}/download/EventEntry.json", new { Error = "broken" });

            // An object in place of an array makes the whole run report failure.
            var result = await container.GetInstance<IDownloadRunner>().RunAsync(rodeoId, DateTime.MinValue, new List<DownloadType>());

            Assert.False(result.Success);
        }

        [Fact]
        public async System.Threading.Tasks.Task DownloadAll_FailsWhenTheServerCannotSendTheStandings()
        {
            const int rodeoId = 9005;
            var container = SignIn();
            WriteRodeo("rodeos.json", "download", rodeoId, CurrentSeasonId());
            // Not a list: the server answers the paged standings download with an error.
            CentralWebApi.Write($"rodeos/{rodeoId}/download/Standing.json", new { Error = "broken" });

            // Standing.json is not among the files WriteRodeo writes, so this malformed one is the
            // only standings file.
            var result = await container.GetInstance<IDownloadRunner>().RunAsync(rodeoId, DateTime.MinValue, new List<DownloadType>());

            Assert.False(result.Success);
        }

        [Fact]
        public async System.Threading.Tasks.Task Restore_SavesTheRodeoFromTheRestoreLists()
        {
            const int rodeoId = 9002;
            var container = SignIn();
            var seasonId = CurrentSeasonId();
            // The list and per-type files go to restore-rodeos.json and the restore folder instead
            // of the download ones.
            WriteRodeo("restore-rodeos.json", "restore", rodeoId, seasonId);

            // false selects the restore list, restore-rodeos.json.
            var list = await container.GetInstance<IRodeoService>().GetDownloadList(4242, false, seasonId, CancellationToken.None);

            Assert.True(list.Success, list.Message);
            Assert.Equal(rodeoId, Assert.Single(list.Result).ZensavanRodeoId);

            // RunRestoreAsync takes only the central rodeo id, with no start date or type list.
            var result = await container.GetInstance<IDownloadRunner>().RunRestoreAsync(rodeoId);

            Assert.True(result.Success, result.ErrorMessage);
            AssertRodeoRows(rodeoId, result.RodeoId);
        }

        [Fact]
        public async System.Threading.Tasks.Task Restore_RestoresTheRodeosStockContractorsBeforeItsStock()
        {
            const int rodeoId = 9006;
            // Cast to the concrete runner so its Downloaders can be read.
            var runner = (DownloadRunner)SignIn().GetInstance<IDownloadRunner>();
            WriteRodeo("restore-rodeos.json", "restore", rodeoId, CurrentSeasonId());

            Assert.True((await runner.RunRestoreAsync(rodeoId)).Success);

            // Single requires exactly one downloader of each kind, and the stock downloader's
            // Dependencies must hold that same contractor downloader instance.
            Assert.Contains(runner.Downloaders.OfType<RodeoStockContractorDownloader>().Single(), runner.Downloaders.OfType<StockDownloader>().Single().Dependencies);
        }

        /// <summary>
        /// A fresh database, the services, and the secretary logged in as LoginViewModel.DoLogin does.
        /// </summary>
        internal static SimpleContainer SignIn()
        {
            TestDatabase.CreateFresh();
            // Users are written before Login is called, so the secretary's account can be found.
            CentralWebApi.WriteUsers();
            var container = AppServices.Create();
            ApplicationState.IsNetworkConnected = true;

            // The password goes through CentralWebApi.Secure before it is passed to Login.
            var response = container.GetInstance<ISecurityService>().Login(CentralWebApi.UserName, CentralWebApi.Secure(CentralWebApi.Password));
            Assert.True(response.Success, response.Message);
            // The token and the user are set statically, so the service calls made after SignIn
            // run as this secretary.
            WebApiHelper.SecurityToken = response.Result.AccessToken;
            ApplicationState.CurrentUser = response.Result;
            return container;
        }

        private static int CurrentSeasonId()
        {
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Takes the season with the highest SeasonYear; First throws if there are no
                // seasons.
                return unitOfWork.RodeoSeasons.OrderByDescending(s => s.SeasonYear).First().RodeoSeasonId;
            }
        }

        /// <summary>
        /// The rodeo in a rodeo list, and its members, competition, competition event and two
        /// entries as the per-type download or restore lists.
        /// </summary>
        private static void WriteRodeo(string listFile, string kind, int rodeoId, int seasonId)
        {
            var rodeo = new RodeoModel
            {
                ZensavanId = rodeoId,
                Name = "Test Rodeo " + rodeoId,
                Number = rodeoId,
                RodeoSeasonId = seasonId,
                StartDate = new DateTime(2024, 7, 4),
                EndDate = new DateTime(2024, 7, 6),
                RodeoCity = "Amarillo",
                RodeoStateId = StateIds.Texas,
                CountryId = CountryIds.United_States,
                CircuitId = CircuitIds.Montana,
                OrganizationId = OrganizationIds.JALRANOR,
                RodeoType = RodeoTypeIds.Standard
            };
            CentralWebApi.Write(listFile, new[] { rodeo });

            // kind is "download" or "restore", giving rodeos/{id}/download/ or
            // rodeos/{id}/restore/.
            var folder = $"rodeos/{rodeoId}/{kind}/";
            // The server's countries, events, turnout codes and fee codes (the seeded ones): a full
            // download or a restore removes the local rows these lists lack.
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                CentralWebApi.Write(folder + "Country.json", unitOfWork.Countries.Select(c => new CountryModel { CountryId = c.CountryId, Code = c.Code, Description = c.Description }).ToList());
                CentralWebApi.Write(folder + "Event.json", unitOfWork.Events.Select(e => new EventModel { EventId = e.EventId, Code = e.Code, Description = e.Description, DisplayOrder = e.DisplayOrder, OrganizationId = e.OrganizationId }).ToList());
                CentralWebApi.Write(folder + "TurnoutCode.json", unitOfWork.TurnoutCodes.Select(t => new TurnoutCodeModel { TurnoutCodeId = t.TurnoutCodeId, Code = t.Code, Description = t.Description, AdjustsPayoff = t.AdjustsPayoff, EventId = t.EventId }).ToList());
                CentralWebApi.Write(folder + "FeeCode.json", unitOfWork.FeeCodes.Select(f => new FeeCodeModel { FeeCodeId = f.FeeCodeId, Code = f.Code, Description = f.Description, RodeoLevel = f.RodeoLevel, IncludeInPayoff = f.IncludeInPayoff }).ToList());
            }
            // The same rodeo model goes into both the list file and Rodeo.json.
            CentralWebApi.Write(folder + "Rodeo.json", new[] { rodeo });
            // Ids follow rodeoId * 10 + n: for 9001 the members are 90011 and 90012, the
            // competition is 90013, the competition event is 90014, and the entries are 90015 and
            // 90016.
            CentralWebApi.Write(folder + "Member.json", new[]
            {
                new PersonModel { ZensavanId = rodeoId * 10 + 1, MemberNumber = 1001, FirstName = "Ada", LastName = "Reed", HometownStateId = StateIds.Texas, Active = true },
                new PersonModel { ZensavanId = rodeoId * 10 + 2, MemberNumber = 1002, FirstName = "Bo", LastName = "Lane", HometownStateId = StateIds.Oklahoma, Active = true }
            });
            CentralWebApi.Write(folder + "Competition.json", new[]
            {
                new CompetitionModel { ZensavanId = rodeoId * 10 + 3, CompetitionType = CompetitionType.Performance, SequenceNumber = 1, CompetitionNumber = "1", StartDate = new DateTime(2024, 7, 4, 19, 0, 0) }
            });
            CentralWebApi.Write(folder + "CompetitionEvent.json", new[]
            {
                new CompetitionEventModel { ZensavanId = rodeoId * 10 + 4, CompetitionId = rodeoId * 10 + 3, GoNumber = 1, GoType = GoType.LongGo, EventId = EventIds.BB, SectionNumber = 1 }
            });
            // Ada has GoPosition 1 and Bo has GoPosition 2, the order that AssertRodeoRows checks.
            CentralWebApi.Write(folder + "EventEntry.json", new[]
            {
                new EventEntryModel { ZensavanId = rodeoId * 10 + 5, CompetitionEventId = rodeoId * 10 + 4, PersonId = rodeoId * 10 + 1, GoPosition = 1, CompetitionPosition = 1 },
                new EventEntryModel { ZensavanId = rodeoId * 10 + 6, CompetitionEventId = rodeoId * 10 + 4, PersonId = rodeoId * 10 + 2, GoPosition = 2, CompetitionPosition = 2 }
            });
        }

        private static void AssertRodeoRows(int zensavanRodeoId, int localRodeoId)
        {
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Single(r => r.ZensavanRodeoId == zensavanRodeoId);
                // The RodeoId the runner returned must be this local row's id.
                Assert.Equal(rodeo.RodeoId, localRodeoId);
                Assert.Equal("Test Rodeo " + zensavanRodeoId, rodeo.Name);

                // Ordering by GoPosition gives Reed, then Lane.
                var entries = unitOfWork.EventEntries.Where(e => e.RodeoId == rodeo.RodeoId)
                    .OrderBy(e => e.GoPosition)
                    .Select(e => new { e.Member.LastName, e.Member.RodeoId, e.CompetitionEvent.EventId, e.CompetitionEvent.Competition.CompetitionNumber })
                    .ToList();
                Assert.Equal(new[] { "Reed", "Lane" }, entries.Select(e => e.LastName));
                Assert.All(entries, e =>
                {
                    // Each member row belongs to the local rodeo, and each entry sits in the BB
                    // event of competition "1".
                    Assert.Equal(rodeo.RodeoId, e.RodeoId);
                    Assert.Equal(EventIds.BB, e.EventId);
                    Assert.Equal("1", e.CompetitionNumber);
                });
            }
        }
    }
}
