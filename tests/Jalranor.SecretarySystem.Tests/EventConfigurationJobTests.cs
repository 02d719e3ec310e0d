/*
 * Replays the event configuration screen over a seeded rodeo with two competitions and two linked
 * event configurations, TRHD and TRHL. It adds one competition event for each competition and
 * configuration, then edits go numbers and types on the first configuration's rows. It saves each
 * row and copies its values onto the row's child competition events. Finally it copies the edited
 * settings onto every configuration, keeping each one's own keys. The assertions then read back
 * all four competition events and both configurations.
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
    /// Events: EventConfigurationViewModel adds the selected event's rounds to competitions (CEButton),
    /// lists them, and saves the go numbers and types set in the grid together with the event
    /// settings, for every event linked in the selection (team roping: headers and heelers).
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class EventConfigurationJobTests
    {
        [Fact]
        public async Task EventConfiguration_AddsRounds_AndSavesGoTypesAndSettingsForLinkedEvents()
        {
            TestDatabase.CreateFresh();
            AppServices.Create();
            int rodeoId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Roping Rodeo", StartDate = new DateTime(2024, 8, 1), EndDate = new DateTime(2024, 8, 2) });
                unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, Description = "Perf 1", SequenceNumber = 1, StartDate = new DateTime(2024, 8, 1) });
                unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, Description = "Perf 2", SequenceNumber = 2, StartDate = new DateTime(2024, 8, 2) });
                // Two configurations for the same rodeo; the selection service is expected to
                // return them as a single selection.
                unitOfWork.EventConfigurations.Add(new EventConfiguration { Rodeo = rodeo, EventId = EventIds.TRHD, GoCount = 1 });
                unitOfWork.EventConfigurations.Add(new EventConfiguration { Rodeo = rodeo, EventId = EventIds.TRHL, GoCount = 1 });
                unitOfWork.SaveChanges();
                rodeoId = rodeo.RodeoId;
            }
            var competitionEventService = IoC.Get<ICompetitionEventService>();

            // LoadData: the event picker's selection; the first linked configuration is the one edited.
            var selection = (await IoC.Get<IEventSelectionService>().GetEventSelectionListAsync(rodeoId)).Single();
            var configurations = selection.Events;
            Assert.Equal(new[] { EventIds.TRHD, EventIds.TRHL }, configurations.Select(c => c.EventId).OrderBy(e => e));
            // Events is not sorted, so whichever configuration comes first is the one edited; the
            // assertion sorts only for the comparison.
            var selected = configurations[0];

            // CEButton: both competitions chosen in the competition dialog.
            foreach (var competition in await IoC.Get<ICompetitionService>().GetCompetitionsForRodeoAsync(rodeoId))
            {
                foreach (var configuration in configurations)
                {
                    await competitionEventService.AddOrUpdateCompetitionEvent(new CompetitionEvent { CompetitionId = competition.CompetitionId, EventId = configuration.EventId, RodeoId = rodeoId, BracketId = null });
                }
            }

            // GetCompetitionEvents: the grid rows, then the go numbers and types typed in the grid.
            var rows = (await competitionEventService.GetByEventRodeo(rodeoId, new List<EventIds> { selected.EventId }, true, true))
                .Where(c => c.SectionNumber == 0).OrderBy(c => c.Competition.StartDate).ToList();
            Assert.Equal(new[] { "Perf 1", "Perf 2" }, rows.Select(r => r.Competition.Description));
            rows[0].GoNumber = 1;
            rows[0].GoType = GoType.LongGo;
            rows[1].GoNumber = 2;
            rows[1].GoType = GoType.Final;
            // The deduction is set on the selected configuration only and reaches the other one
            // through the copy loop below.
            selected.DeductionPercent = 5m;

            // UpdateBtn
            foreach (var row in rows)
            {
                // The competition event is fetched fresh to find its child competition events; the
                // row itself is skipped by its id.
                var compEvent = await competitionEventService.GetCompetitionEvent(row.CompetitionEventId);
                var others = competitionEventService.GetChildCompetitionEvents(rodeoId, compEvent);
                // Any row with a Final go marks the selected configuration HasFinal; here that is
                // Perf 2.
                if (row.GoType == GoType.Final)
                {
                    selected.HasFinal = true;
                }

                await competitionEventService.AddOrUpdateCompetitionEvent(row);
                // Each child gets the row's GoNumber, GoType and BracketId, so Perf 2's other
                // competition event also becomes go 2, Final.
                foreach (var other in others.Where(o => o.CompetitionEventId != row.CompetitionEventId))
                {
                    other.GoNumber = row.GoNumber;
                    other.GoType = row.GoType;
                    other.BracketId = row.BracketId;
                    await competitionEventService.AddOrUpdateCompetitionEvent(other);
                }
            }

            foreach (var configuration in configurations)
            {
                // Copy overwrites the whole configuration, so its EventId, ZensavanId and key are
                // saved first and restored afterwards; the selected configuration is copied onto
                // itself unchanged.
                var (eventId, zensavanId, configurationId) = (configuration.EventId, configuration.ZensavanId, configuration.EventConfigurationId);
                selected.Copy(configuration, true);
                configuration.EventId = eventId;
                configuration.ZensavanId = zensavanId;
                configuration.EventConfigurationId = configurationId;
                await IoC.Get<IEventConfigurationService>().UpdateEventConfig(configuration);
            }

            // Headers and heelers of each competition share the go number and type set on the header row.
            var saved = await competitionEventService.GetByEventRodeo(rodeoId, new List<EventIds> { EventIds.TRHD, EventIds.TRHL }, true, true);
            // Four competition events, one per competition and event, with none duplicated by the
            // updates.
            Assert.Equal(4, saved.Count);
            Assert.All(saved.Where(c => c.Competition.Description == "Perf 1"), c => Assert.Equal((1, GoType.LongGo), (c.GoNumber, c.GoType)));
            Assert.All(saved.Where(c => c.Competition.Description == "Perf 2"), c => Assert.Equal((2, GoType.Final), (c.GoNumber, c.GoType)));
            var eventConfigurationService = IoC.Get<IEventConfigurationService>();
            foreach (var eventId in new[] { EventIds.TRHD, EventIds.TRHL })
            {
                var stored = await eventConfigurationService.GetEventConfigForRodeoEventAsync(rodeoId, eventId);
                // Both configurations must carry the copied HasFinal and DeductionPercent.
                Assert.True(stored.HasFinal);
                Assert.Equal(5m, stored.DeductionPercent);
            }
            // The updates must not add configurations, so the rodeo still has two.
            Assert.Equal(2, eventConfigurationService.GetEventConfigForRodeo(rodeoId, true).Count);
        }
    }
}
