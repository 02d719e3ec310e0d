/*
 * Exercises the competition service that the performance screens use. It seeds a rodeo with one
 * bareback event configuration, adds two performances, and loads the list together with the event
 * configurations and the finals flag. It then edits one performance and deletes the other,
 * checking the stored list after each step. The service is resolved through IoC, so
 * AppServices.Create must run first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// Performances: the list screen (PerformanceListViewModel) and its edit screen
    /// (PerformanceEditViewModel) add, list, edit and delete the rodeo's competitions.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class PerformanceJobTests
    {
        [Fact]
        public async Task Performances_AddListEditAndDelete()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            int rodeoId;
            // The rodeo is seeded directly, with one event configuration and a single go.
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Perf Rodeo", StartDate = new DateTime(2024, 7, 1), EndDate = new DateTime(2024, 7, 3) });
                unitOfWork.EventConfigurations.Add(new EventConfiguration { Rodeo = rodeo, EventId = EventIds.BB, GoCount = 1 });
                unitOfWork.SaveChanges();
                // The id is kept after the unit of work is disposed, for the service calls below.
                rodeoId = rodeo.RodeoId;
            }
            var competitionService = IoC.Get<ICompetitionService>();

            // Add (twice): PerformanceEditViewModel.Save on a fresh model.
            foreach (var description in new[] { "Perf 1", "Perf 2" })
            {
                // CompetitionNumber is the description from index 5 on, so "Perf 1" gives "1".
                // SequenceNumber is never set on the model.
                var saved = await competitionService.AddOrUpdateAsync(new CompetitionEditModel
                {
                    RodeoId = rodeoId,
                    CompetitionType = CompetitionType.Performance,
                    CompetitionNumber = description.Substring(5),
                    Description = description,
                    StartDate = new DateTime(2024, 7, 1, 19, 0, 0),
                    GoNumber = 1,
                    GoType = GoType.LongGo
                });
                // A positive id shows that the row was inserted.
                Assert.True(saved.CompetitionId > 0);
            }

            // PerformanceListViewModel.LoadData
            var list = competitionService.GetCompetitionsForRodeo(rodeoId);
            var configs = IoC.Get<IEventConfigurationService>().GetEventConfigForRodeo(rodeoId, true);
            var hasFinals = await IoC.Get<IRodeoService>().HasFinalsAsync(rodeoId);
            // Sequence numbers 1 and 2 follow the order in which the performances were added,
            // although the model never set them.
            Assert.Equal(new[] { "Perf 1", "Perf 2" }, list.OrderBy(c => c.SequenceNumber).Select(c => c.Description));
            Assert.Equal(new[] { 1m, 2m }, list.OrderBy(c => c.SequenceNumber).Select(c => c.SequenceNumber));
            // Every configuration must have finals off and no brackets of any kind. With GoCount 1
            // and no brackets seeded, this holds.
            Assert.True(configs.All(c => !hasFinals && !c.UseBrackets && c.FinalsBrackets <= 0 && c.LongGoBrackets <= 0 && !(c.SemiBrackets > 0)));

            // Edit: the selected list item is the edit screen's model.
            var selected = list.Single(c => c.Description == "Perf 2");
            // The item taken from the list is edited in place and passed back as the edit model.
            selected.Description = "Perf 2 (evening)";
            await competitionService.AddOrUpdateAsync(selected);
            list = competitionService.GetCompetitionsForRodeo(rodeoId);
            // The count stays at 2, which shows that the save updated the item instead of adding
            // one.
            Assert.Equal(2, list.Count);
            Assert.Equal("Perf 2 (evening)", list.Single(c => c.CompetitionId == selected.CompetitionId).Description);

            // Delete
            await competitionService.DeleteAsync(list.Single(c => c.Description == "Perf 1").CompetitionId);
            // Only the edited performance remains after the delete.
            Assert.Equal(new[] { "Perf 2 (evening)" }, competitionService.GetCompetitionsForRodeo(rodeoId).Select(c => c.Description));
        }
    }
}
