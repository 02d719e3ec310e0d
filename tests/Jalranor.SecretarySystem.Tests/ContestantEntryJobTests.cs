/*
 * Integration tests that replay, against a freshly built test database, the service calls that the
 * hold back, replacement, trade and turnout dialogs make, then read back what was stored. Every
 * test starts with CreateRodeo, which recreates the database, sets up the services and returns a
 * rodeo with two performances of one go of the same event. AddEntry and AddRoper then seed
 * members, contestant events and entries through a unit of work that is saved and disposed before
 * any service runs. Results are checked through new units of work, often via Slots, so the
 * assertions see persisted rows rather than objects the services still hold. Because every test
 * recreates the shared database, the xUnit collection attribute keeps these tests from running in
 * parallel with each other.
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
using Jalranor.SecretarySystem.Services.Models;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// The contestant list's dialogs that move or change a contestant's entries: hold back
    /// (ContestantHoldBackViewModel), replacement (ContestantReplacementViewModel), trade
    /// (ContestantTradeViewModel) and turnout (ContestantTurnoutViewModel, then the list's
    /// recalculation), each calling the services in the order its view model does.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class ContestantEntryJobTests
    {
        /// <summary>
        /// Seeds Ada (1,1) and Bo (2,2) in perf 1 and Cy (1,3) and Di (2,4) in perf 2, as
        /// (competition position, go position). Ada is first held back Before Di, then Bo is held
        /// back After Di, the last of the go. Competition positions restart in each performance
        /// while go positions run across the whole go, and both are renumbered by each hold back.
        /// </summary>
        [Fact]
        public async Task HoldBack_MovesTheEntryBeforeTheSelectedEntryOfALaterPerformance_OrAfterTheLastOfTheGo()
        {
            // The two ids are the competition events of perf 1 and perf 2, and they are compared
            // directly with stored CompetitionEventId values below.
            var (rodeoId, perf1, perf2) = CreateRodeo();
            int adaId;
            // The seeding unit of work is disposed before the services run, so they read only what
            // SaveChanges has committed.
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The last two arguments are the competition position and the go position. Ada
                // holds the first slot of both.
                var ada = AddEntry(unitOfWork, rodeoId, perf1, "Ada", 1, 1, 1);
                AddEntry(unitOfWork, rodeoId, perf1, "Bo", 2, 2, 2);
                // Cy is first in perf 2 but third in the go, because go positions carry on from
                // perf 1.
                AddEntry(unitOfWork, rodeoId, perf2, "Cy", 3, 1, 3);
                AddEntry(unitOfWork, rodeoId, perf2, "Di", 4, 2, 4);
                unitOfWork.SaveChanges();
                // The member id is read only after SaveChanges has run.
                adaId = ada.MemberId.Value;
            }
            // Services are resolved only after CreateRodeo has called AppServices.Create.
            var eventEntryService = IoC.Get<IEventEntryService>();
            var competitionEventService = IoC.Get<ICompetitionEventService>();

            // LoadData: the contestant's entry, then the performances after it.
            Assert.Equal("Ada", (await IoC.Get<IContestantService>().GetMember(rodeoId, adaId)).FirstName);
            // Single also asserts that Ada has exactly one entry in this rodeo.
            var contestantEvent = (await eventEntryService.GetEventsForContestant(rodeoId, adaId)).Single();
            Assert.Equal("BB", contestantEvent.CompetitionEvent.Event.Code);
            // The list holds both performances in order, so the entry's own performance is
            // included. The next line picks perf 2 by index.
            var rodeoEvents = await competitionEventService.GetCompetitionsAfterEventAsync(rodeoId, contestantEvent.EventEntryId);
            Assert.Equal(new[] { perf1, perf2 }, rodeoEvents.Select(c => c.CompetitionEventId));
            // Index 1 is perf 2, the performance that holds Cy and Di.
            var rodeoEvent = rodeoEvents[1];

            // LoadContestantsForSelectedEvent, then Before on Di's row.
            var models = (await eventEntryService.GetByCompetitionEventAsync(rodeoId, new List<int> { rodeoEvent.CompetitionEventId }))
                .Select(e => new ContestantHoldBackModel { RodeoId = rodeoId, Primary = e.Member, EventEntries = new List<EventEntry> { e }, CompetitionPosition = e.CompetitionPosition }).ToList();
            // The rows are built the way the dialog lists the contestants of the chosen
            // performance, and Di's row is the one the hold back is aimed at.
            var model = models.Single(m => m.Primary.FirstName == "Di");
            model.SourceEventEntry = await eventEntryService.Get(contestantEvent.EventEntryId, false, false);
            // Before takes the selected row's competition position. The assertion below shows Ada
            // taking 2 and Di moving on to 3.
            model.CompetitionPosition = model.PrimaryEvent.CompetitionPosition;
            // The destination sections are perf 2's child competition events, which HoldBack
            // receives through the model.
            model.DestinationCompetitionEvents = await competitionEventService.GetChildCompetitionEventsAsync(model.RodeoId, rodeoEvent);
            await eventEntryService.HoldBack(model, HoldBackContestant.Before);

            // Both performances are read back so that Bo's leftover slot in perf 1 can be checked
            // as well.
            var entries = await eventEntryService.GetByCompetitionEventAsync(rodeoId, new List<int> { perf1, perf2 });
            // Traced: Ada leaves perf 1, so Bo moves up to (1,1). Cy keeps competition position 1
            // in perf 2, but its go position drops from 3 to 2. Ada takes (2,3) and Di moves to
            // (3,4). Ordering by go position gives the expected sequence.
            Assert.Equal(new[] { ("Bo", perf1, 1, 1), ("Cy", perf2, 1, 2), ("Ada", perf2, 2, 3), ("Di", perf2, 3, 4) },
                entries.OrderBy(e => e.GoPosition).Select(e => (e.Member.FirstName, e.CompetitionEventId.Value, e.CompetitionPosition, e.GoPosition)));

            // Then After on Di's row, the last of the go: Bo goes behind Di, and the go closes up.
            var di = entries.Single(e => e.Member.FirstName == "Di");
            // After is given Di's position plus one. Di now sits at 3, so Bo is aimed at
            // competition position 4.
            model = new ContestantHoldBackModel { RodeoId = rodeoId, Primary = di.Member, EventEntries = new List<EventEntry> { di }, CompetitionPosition = di.CompetitionPosition + 1, DestinationCompetitionEvents = model.DestinationCompetitionEvents };
            // The source is Bo's entry, loaded fresh so that it carries the positions HoldBack
            // just stored.
            model.SourceEventEntry = await eventEntryService.Get(entries.Single(e => e.Member.FirstName == "Bo").EventEntryId, false, false);
            await eventEntryService.HoldBack(model, HoldBackContestant.After);
            // Slots reads through a new unit of work, so it reflects only what was saved.
            var slots = Slots(rodeoId);
            // Bo leaves perf 1 empty, and the go closes up to 1 to 4. The competition position and
            // the go position now match for everyone, because only perf 2 has entries.
            Assert.Equal(new[] { (perf2, 1, 1), (perf2, 2, 2), (perf2, 3, 3), (perf2, 4, 4) }, new[] { "Cy", "Ada", "Di", "Bo" }.Select(n => slots[n]));
        }

        /// <summary>
        /// Perf 2 has no entries, so the hold back uses First with position 1 and no selected row.
        /// The entry lands after the last go position, not at go position 1.
        /// </summary>
        [Fact]
        public async Task HoldBack_IntoAnEmptyLaterPerformance_PutsTheEntryAtTheEndOfTheGo()
        {
            var (rodeoId, perf1, perf2) = CreateRodeo();
            int adaId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var ada = AddEntry(unitOfWork, rodeoId, perf1, "Ada", 1, 1, 1);
                AddEntry(unitOfWork, rodeoId, perf1, "Bo", 2, 2, 2);
                unitOfWork.SaveChanges();
                adaId = ada.MemberId.Value;
            }
            var eventEntryService = IoC.Get<IEventEntryService>();
            var competitionEventService = IoC.Get<ICompetitionEventService>();

            // Perf 2 has no contestants, so the button reads "Add Contestant" (First, no row).
            var contestantEvent = (await eventEntryService.GetEventsForContestant(rodeoId, adaId)).Single();
            // Single both picks perf 2 and asserts that it appears exactly once among the later
            // performances.
            var rodeoEvent = (await competitionEventService.GetCompetitionsAfterEventAsync(rodeoId, contestantEvent.EventEntryId)).Single(c => c.CompetitionEventId == perf2);
            // No row exists to copy from, so the model is built straight from the contestant's
            // entry, with IsTeam false.
            var model = new ContestantHoldBackModel { RodeoId = rodeoId, Primary = contestantEvent.Member, IsTeam = false };
            model.SourceEventEntry = await eventEntryService.Get(contestantEvent.EventEntryId, false, false);
            // First with an empty performance places the entry at competition position 1.
            model.CompetitionPosition = 1;
            model.DestinationCompetitionEvents = await competitionEventService.GetChildCompetitionEventsAsync(model.RodeoId, rodeoEvent);
            await eventEntryService.HoldBack(model, HoldBackContestant.First);

            var slots = Slots(rodeoId);
            // Bo is the only one left in perf 1, so both of his positions close up to 1.
            Assert.Equal((perf1, 1, 1), slots["Bo"]);
            // Ada is first in perf 2 but second in the go, behind Bo.
            Assert.Equal((perf2, 1, 2), slots["Ada"]);
        }

        /// <summary>
        /// A turnout is cleared for a member who has two entry fees, only one of them refunded.
        /// Reversing credits back a payment for the refunded fee alone and clears every refund
        /// flag.
        /// </summary>
        [Fact]
        public async Task ClearingATurnout_CreditsBackOnlyTheFeesThatWereRefunded()
        {
            var (rodeoId, perf1, _) = CreateRodeo();
            int adaId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var ada = AddEntry(unitOfWork, rodeoId, perf1, "Ada", 1, 1, 1);
                unitOfWork.SaveChanges();
                adaId = ada.MemberId.Value;
                // This 150 fee counts as refunded by the earlier turnout.
                unitOfWork.Fees.Add(new Fee { RodeoId = rodeoId, MemberId = adaId, EventId = EventIds.BB, FeeCodeId = FeeCodeIds.Entry, Amount = 150m, Refunded = true });
                // This 40 fee was never refunded. The single 150 payment asserted below shows that
                // it is left out of the credit.
                unitOfWork.Fees.Add(new Fee { RodeoId = rodeoId, MemberId = adaId, EventId = EventIds.BB, FeeCodeId = FeeCodeIds.Entry, Amount = 40m });
                unitOfWork.SaveChanges();
            }

            // ContestantTurnoutViewModel.ReverseReturnFees.
            Assert.True(await IoC.Get<IFeeMaintenanceService>().ReverseRefundEventFees(new RefundEventFeesModel { RodeoId = rodeoId, MemberId = adaId, TurnoutCodeId = TurnoutCodeIds.DoctorRelease, EventId = EventIds.BB, RefundFee = true, GoNumber = "1" }));

            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Exactly one payment exists, and its amount equals the refunded fee, not the sum
                // of both fees.
                Assert.Equal(150m, unitOfWork.Payments.Single().Amount);
                // After reversal no fee is left flagged as refunded, the fee that was never
                // refunded included.
                Assert.All(unitOfWork.Fees.ToList(), f => Assert.False(f.Refunded));
            }
        }

        /// <summary>
        /// A single-go entry is turned out with a refundable entry fee, and the list's follow-up
        /// run is then replayed: completing the go, calculating the payout, updating standings and
        /// saving the payoff. The refund must show as a negative payment that brings the balance to
        /// zero, and the contestant list must show the turnout description.
        /// </summary>
        [Fact]
        public async Task Turnout_RefundsTheEntryFee_AndTheListRecalculatesTheGo()
        {
            var (rodeoId, perf1, _) = CreateRodeo();
            int adaId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var ada = AddEntry(unitOfWork, rodeoId, perf1, "Ada", 1, 1, 1);
                unitOfWork.SaveChanges();
                adaId = ada.MemberId.Value;
                // The member owes one 150 entry fee for the event.
                unitOfWork.Fees.Add(new Fee { RodeoId = rodeoId, MemberId = adaId, EventId = EventIds.BB, FeeCodeId = FeeCodeIds.Entry, Amount = 150m });
                // The fee configuration is marked Refundable, and the refund asserted below
                // depends on it.
                unitOfWork.EventFeeConfigurations.Add(new EventFeeConfiguration { RodeoId = rodeoId, EventId = EventIds.BB, FeeCodeId = FeeCodeIds.Entry, Amount = 150m, Refundable = true });
                // One go with performance payoff, which the payout calls below read through
                // GetEventConfigForRodeoEvent.
                unitOfWork.EventConfigurations.Add(new EventConfiguration { RodeoId = rodeoId, EventId = EventIds.BB, GoCount = 1, PayoffActionEnum = PayoffAction.Performance });
                unitOfWork.SaveChanges();
            }
            var rodeo = await IoC.Get<IRodeoService>().Get(rodeoId);
            // The list row is captured before the turnout, and its EventEntryData later supplies
            // the competition events to recalculate.
            var listRow = IoC.Get<IContestantService>().GetContestantsAtRodeo(rodeo).Single();
            var eventEntryService = IoC.Get<IEventEntryService>();
            var feeMaintenanceService = IoC.Get<IFeeMaintenanceService>();
            var rideResultService = IoC.Get<IRideResultService>();

            // The dialog: the contestant's events, the codes of the chosen event, the refund default.
            Assert.False(await IoC.Get<IContestantEventService>().HasPointsInAllAssignedPerfs(rodeoId, adaId));
            var entry = (await eventEntryService.GetEventsForContestant(rodeoId, adaId)).Single();
            // No ride results exist yet for the entry, the state in which the dialog allows a
            // turnout.
            Assert.Empty(await rideResultService.GetByEventEntries(new List<int> { entry.EventEntryId }));
            var code = (await IoC.Get<ITurnoutCodeService>().GetTurnoutCodesForEvent(EventIds.BB)).Single(c => c.TurnoutCodeId == TurnoutCodeIds.DoctorRelease);
            // Fees are refunded only when the chosen code adjusts payoff and the member has no
            // points in the event, matching the dialog's default.
            var refundFees = code.AdjustsPayoff && !await IoC.Get<IContestantEventService>().HasPointsInEvent(rodeoId, EventIds.BB, adaId);

            // Save.
            Assert.False(await rideResultService.HasScore(entry.EventEntryId));
            // The refund runs before the entry is marked turned out. GoNumber is passed as a
            // string.
            await feeMaintenanceService.RefundEventFees(new RefundEventFeesModel { RodeoId = rodeoId, MemberId = adaId, TurnoutCodeId = code.TurnoutCodeId, EventId = EventIds.BB, RefundFee = refundFees, GoNumber = entry.CompetitionEvent.GoNumber.ToString() });
            await eventEntryService.Turnout(entry.EventEntryId, code.TurnoutCodeId);
            await feeMaintenanceService.UpdateProcomFeeAsync(rodeoId, adaId);

            // ContestantListViewModel.TurnoutContestant: complete the go, then its payoff.
            var competitionEventService = IoC.Get<ICompetitionEventService>();
            // Each entry's competition event is expanded into its child competition events. Here
            // that gives perf 1 alone.
            var selectedCompEvents = listRow.EventEntryData.SelectMany(e => competitionEventService.GetChildCompetitionEvents(rodeoId, e.CompetitionEvent)).ToList();
            Assert.Equal(new[] { perf1 }, selectedCompEvents.Select(c => c.CompetitionEventId));
            foreach (var compEvt in selectedCompEvents)
            {
                // Every selected section must report success before the payout is calculated.
                Assert.True(await competitionEventService.SetComplete(compEvt.CompetitionEventId));
            }
            var config = IoC.Get<IEventConfigurationService>().GetEventConfigForRodeoEvent(rodeoId, EventIds.BB);
            // DoCalcPayout receives the rodeo's event configuration together with the same
            // sections.
            Assert.True(await competitionEventService.DoCalcPayout(config, selectedCompEvents));
            var compEvtIds = selectedCompEvents.Select(x => x.CompetitionEventId).ToList();
            // Standings are updated before the payoff is calculated and saved, which is the order
            // the list uses.
            await rideResultService.UpdateStandingsPayoff(rodeoId, compEvtIds);
            await IoC.Get<IPayoffCalculationService>().CalculateAndSavePayoffForEventAsync(rodeoId, compEvtIds);

            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The stored entry carries the chosen turnout code.
                Assert.Equal(TurnoutCodeIds.DoctorRelease, unitOfWork.EventEntries.Single().TurnoutCodeId);
                Assert.True(unitOfWork.Fees.Single().Refunded);
                // The refund is recorded as a negative payment equal to the refunded fee.
                Assert.Equal(-150m, unitOfWork.Payments.Single().Amount);
            }
            var fees = await IoC.Get<IFeeMaintenanceService>().GetFeesForContestant(rodeoId, adaId, true);
            // With the fee refunded and the negative payment recorded, nothing is owing.
            Assert.Equal(0m, fees.Balance);

            // LoadData: the home screen shows the turnout.
            Assert.Equal("(BB)DR:Perf 1", IoC.Get<IContestantService>().GetContestantsAtRodeo(rodeo).Single().TurnoutDesc);
        }

        /// <summary>
        /// Ada in perf 1 trades slots with Cy in perf 2, and undo restores both. Bo, who is not
        /// part of the trade, keeps his slot throughout.
        /// </summary>
        [Fact]
        public async Task Trade_SwapsTheSlotsOfTwoContestants_AndUndoSwapsThemBack()
        {
            var (rodeoId, perf1, perf2) = CreateRodeo();
            int adaId, cyId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var ada = AddEntry(unitOfWork, rodeoId, perf1, "Ada", 1, 1, 1);
                AddEntry(unitOfWork, rodeoId, perf1, "Bo", 2, 2, 2);
                // Cy holds (1,3): first in perf 2 and third in the go.
                var cy = AddEntry(unitOfWork, rodeoId, perf2, "Cy", 3, 1, 3);
                unitOfWork.SaveChanges();
                (adaId, cyId) = (ada.MemberId.Value, cy.MemberId.Value);
            }
            var eventEntryService = IoC.Get<IEventEntryService>();
            var tradeService = IoC.Get<ITradeService>();

            // LoadData, LoadCompetitions, then Perf 2 chosen (LoadContestants).
            var contestantEntry = (await eventEntryService.GetEventsForContestant(rodeoId, adaId)).Single();
            // Eligible competitions include Ada's own perf 1 as well as perf 2. Sorting by
            // description keeps the assertion independent of the order returned.
            var competitions = (await tradeService.GetEligibleCompetitions(rodeoId, contestantEntry.CompetitionEvent)).ToList();
            Assert.Equal(new[] { "Perf 1", "Perf 2" }, competitions.Select(c => c.Description).OrderBy(d => d));
            var perf2Competition = competitions.Single(c => c.Description == "Perf 2");
            // Entries of the chosen competition are narrowed to the event and to Ada's go number.
            // Single then requires exactly Cy.
            var targets = (await eventEntryService.GetByCompetition(new List<int> { perf2Competition.CompetitionId }, new List<EventIds> { EventIds.BB }, null)).Where(x => x.GoNumber == contestantEntry.GoNumber).ToList();
            var target = Assert.Single(targets);
            Assert.Equal("Cy", target.Member.FirstName);
            // No trade history exists yet, so the dialog would offer a trade rather than an undo.
            Assert.Null(tradeService.GetTradeHistory(rodeoId, perf2Competition.CompetitionId, adaId, EventIds.BB));

            // Save: a first-go trade warns (PROCOM), then the trade.
            var validation = await tradeService.GetDataAndValidateTradeAsync(adaId, contestantEntry.CompetitionEvent, target.EventEntryId);
            // The validation message is shown only if the check fails.
            Assert.True(validation.Success, validation.Message);
            // The service is cast to its concrete class to read the first-go warning text, which
            // the validation must return as a warning, not as a failure.
            Assert.Contains(((Jalranor.SecretarySystem.Services.TradeService)tradeService).MessageTradeFirstGo, validation.WarningMessages);
            var source = await eventEntryService.Get(contestantEntry.EventEntryId);
            // The trade uses the freshly loaded source entry and the target's entry id.
            await tradeService.Trade(source, contestantEntry.CompetitionEvent, target.EventEntryId, true);

            var slots = Slots(rodeoId);
            // Ada takes Cy's exact slot and Cy takes Ada's. Neither slot is renumbered.
            Assert.Equal((perf2, 1, 3), slots["Ada"]);
            Assert.Equal((perf1, 1, 1), slots["Cy"]);

            // Reopened on Perf 1, Cy's row holds the trade, so Save undoes it.
            var perf1Competition = competitions.Single(c => c.Description == "Perf 1");
            // The history is now found under perf 1, the performance Cy was traded into, and it
            // names Cy as the destination member.
            var history = tradeService.GetTradeHistory(rodeoId, perf1Competition.CompetitionId, adaId, EventIds.BB);
            Assert.Equal(cyId, history.DestinationMemberId);
            await tradeService.Undo(history);

            slots = Slots(rodeoId);
            Assert.Equal((perf1, 1, 1), slots["Ada"]);
            Assert.Equal((perf2, 1, 3), slots["Cy"]);
            // Once undone, the history no longer exists, so the dialog would go back to offering a
            // trade.
            Assert.Null(tradeService.GetTradeHistory(rodeoId, perf1Competition.CompetitionId, adaId, EventIds.BB));
        }

        /// <summary>
        /// Hank, the header of a heading and heeling team, is turned out and replaced by Rex. Rex
        /// and Lou must end up on a new team in Hank's heading slot, Hank moves behind them, and
        /// Lou gains a second heeling entry. Undo must remove Rex's entries and the new team and
        /// leave Lou with one entry.
        /// </summary>
        [Fact]
        public async Task Replacement_PutsTheNewRoperOnANewTeamWithThePartner_AndUndoRemovesIt()
        {
            var (rodeoId, _, _) = CreateRodeo();
            int hankId, louId, rexId, headingId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Both roping sections are added to the perf 1 created by CreateRodeo.
                var competition = unitOfWork.Competitions.Single(c => c.RodeoId == rodeoId && c.Description == "Perf 1");
                var heading = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = competition, EventId = EventIds.TRHD, GoNumber = 1, GoType = GoType.LongGo });
                var heeling = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = competition, EventId = EventIds.TRHL, GoNumber = 1, GoType = GoType.LongGo });
                // The seeded team is Hank and Lou's original team.
                var team = unitOfWork.Teams.Add(new Team { RodeoId = rodeoId, Name = "Team 1", Number = 1, TeamTypeId = TeamTypeIds.Event });
                var hank = AddRoper(unitOfWork, rodeoId, "Hank", 21, EventIds.TRHD);
                var lou = AddRoper(unitOfWork, rodeoId, "Lou", 22, EventIds.TRHL);
                // Rex is entered in heading at this rodeo but belongs to no team and has no entry,
                // which makes him a replacement candidate.
                var rex = AddRoper(unitOfWork, rodeoId, "Rex", 23, EventIds.TRHD);
                unitOfWork.TeamMembers.Add(new TeamMember { Team = team, Member = hank, EventId = EventIds.TRHD, SequenceNumber = 1 });
                unitOfWork.TeamMembers.Add(new TeamMember { Team = team, Member = lou, EventId = EventIds.TRHL, SequenceNumber = 2 });
                // Hank's entry carries a turnout code, and it is the slot the replacement fills.
                unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = heading, OriginalCompetitionEvent = heading, Member = hank, EventTeam = team, CompetitionPosition = 1, GoPosition = 1, TurnoutCodeId = TurnoutCodeIds.VisibleInjury });
                unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = heeling, OriginalCompetitionEvent = heeling, Member = lou, EventTeam = team, CompetitionPosition = 1, GoPosition = 1 });
                unitOfWork.SaveChanges();
                (hankId, louId, rexId, headingId) = (hank.MemberId, lou.MemberId, rex.MemberId, heading.CompetitionEventId);
            }
            var replacementService = IoC.Get<IReplacementService>();
            var contestantService = IoC.Get<IContestantService>();
            var teamService = IoC.Get<ITeamService>();

            // SetValues: the team, no history yet, the competitions not yet roped, the candidates.
            var hank2 = await contestantService.GetMember(rodeoId, hankId);
            // The team is found through Hank and lists both roping members.
            Assert.Equal(2, teamService.GetTeamForMember(rodeoId, hankId, true).Members.Count);
            Assert.Null(await replacementService.GetReplacementHistory(rodeoId, hankId));
            var contestantEvents = await IoC.Get<IContestantEventService>().GetEventsForContestant(rodeoId, hankId);
            // Single asserts that exactly one competition in Hank's event is still to be roped.
            var selectedCompetition = (await IoC.Get<ICompetitionService>().GetNonCompetedCompetitionsForContestant(rodeoId, hankId, new List<EventIds> { contestantEvents.First().EventId.Value })).Single();
            var candidates = await replacementService.GetAllEligibleTeammateEntries(rodeoId, false, EventIds.TRHD, hankId);
            // LoadContestants groups the candidates by their member and lists their events.
            var candidate = candidates.Single(c => c.MemberId == rexId);
            // The candidate carries Rex as its member and heading as its event.
            Assert.Equal((rexId, EventIds.TRHD), (candidate.Member.MemberId, candidate.EventId.Value));
            var rex2 = candidate.Member;
            // Lou is found as the team member entered in heeling, the partner who stays on the new
            // team.
            var lou2 = (await teamService.GetTeamMembersForMemberAndType(rodeoId, hankId, TeamTypeIds.Event)).Single(t => t.EventId == EventIds.TRHL).Member;

            // Save: validate, then replace in each unscored roping go from the selected one.
            var validation = await replacementService.GetDataAndValidateReplacementAsync(hank2, selectedCompetition.CompetitionId, rex2, lou2, rodeoId);
            Assert.True(validation.Success, validation.Message);
            // The replacement is applied to each unscored entry of Hank whose go is at or after
            // the selected competition's go. Here that is the one heading go.
            foreach (var compEvent in (await replacementService.GetUnscoredEventEntriesForContestantAsync(hankId, rodeoId)).Select(x => x.CompetitionEvent))
            {
                if (compEvent.GoNumber >= selectedCompetition.GoNumber)
                {
                    await replacementService.Replace(hank2, compEvent.CompetitionEventId, rex2, rodeoId, lou2.MemberId, compEvent.CompetitionId);
                }
            }

            // AreMembersTeammates returns the team Rex and Lou now share, or null when there is
            // none.
            var newTeam = teamService.AreMembersTeammates(rodeoId, rexId, louId);
            Assert.NotNull(newTeam);
            var entries = await IoC.Get<IEventEntryService>().GetEventsForContestant(rodeoId, rexId);
            // Rex takes heading position 1 on the new team.
            Assert.Equal((headingId, 1, newTeam.TeamId), (entries.Single().CompetitionEventId.Value, entries.Single().CompetitionPosition, entries.Single().TeamId.Value));
            // Hank is moved behind Rex, to position 2.
            Assert.Equal(2, (await IoC.Get<IEventEntryService>().GetEventsForContestant(rodeoId, hankId)).Single().CompetitionPosition);
            // Lou has two heeling entries: position 1 on the new team, and position 2 on the old
            // one. The old team's id is taken as whichever of 1 and 2 the new team is not, which
            // holds on the fresh database where these are the first two teams.
            Assert.Equal(new[] { (1, newTeam.TeamId), (2, newTeam.TeamId == 1 ? 2 : 1) }, (await IoC.Get<IEventEntryService>().GetEventsForContestant(rodeoId, louId)).OrderBy(e => e.CompetitionPosition).Select(e => (e.CompetitionPosition, e.TeamId.Value)));

            // Undo, from the history the dialog shows.
            var history = await replacementService.GetReplacementHistory(rodeoId, hankId);
            // The history names Rex as the second member and the new team as the second team.
            Assert.Equal((rexId, newTeam.TeamId), (history.MemberId2.Value, history.TeamId2.Value));
            await replacementService.Undo(history);
            // After undo the new team is gone, so Rex and Lou share no team.
            Assert.Null(teamService.AreMembersTeammates(rodeoId, rexId, louId));
            Assert.Empty(await IoC.Get<IEventEntryService>().GetEventsForContestant(rodeoId, rexId));
            Assert.Single(await IoC.Get<IEventEntryService>().GetEventsForContestant(rodeoId, louId));
            // Undo also removes the history record, so the dialog would offer a new replacement
            // again.
            Assert.Null(await replacementService.GetReplacementHistory(rodeoId, hankId));
        }

        /// <summary>
        /// Rex is entered in heading here as number 23 and at another rodeo as number 99. The
        /// candidate must carry 23, which shows that only this rodeo's contestant event is used.
        /// </summary>
        [Fact]
        public async Task ReplacementCandidates_ForAnEvent_TakeOnlyThisRodeosEntries()
        {
            var (rodeoId, _, _) = CreateRodeo();
            int hankId, rexId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // A second rodeo in the same season, used only to hold Rex's other contestant
                // event.
                var otherRodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, RodeoTypeId = RodeoTypeIds.Standard, Name = "Other Rodeo", StartDate = new DateTime(2024, 8, 1), EndDate = new DateTime(2024, 8, 2) });
                var hank = AddRoper(unitOfWork, rodeoId, "Hank", 21, EventIds.TRHD);
                var rex = AddRoper(unitOfWork, rodeoId, "Rex", 23, EventIds.TRHD);
                unitOfWork.SaveChanges();
                // Rex is entered in heading at another rodeo too, under another number.
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = otherRodeo.RodeoId, Member = rex, EventId = EventIds.TRHD, ContestantNumber = 99 });
                // The other rodeo's contestant event is saved separately, after Rex has been
                // stored.
                unitOfWork.SaveChanges();
                (hankId, rexId) = (hank.MemberId, rex.MemberId);
            }

            var candidates = await IoC.Get<IReplacementService>().GetAllEligibleTeammateEntries(rodeoId, false, EventIds.TRHD, hankId);

            // The candidate carries this rodeo's number, 23, not the other rodeo's 99.
            Assert.Equal(23, candidates.Single(c => c.MemberId == rexId).ContestantNumber);
        }

        /// <summary>
        /// Rex is on a team at another rodeo, where his partner turned out of the first go. Asking
        /// for this rodeo's heading members must still return Rex, and only Rex.
        /// </summary>
        [Fact]
        public async Task ReplacementEventMembers_PassOverTeamsOfAnotherRodeo()
        {
            var (rodeoId, _, _) = CreateRodeo();
            int rexId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var otherRodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, RodeoTypeId = RodeoTypeIds.Standard, Name = "Other Rodeo", StartDate = new DateTime(2024, 8, 1), EndDate = new DateTime(2024, 8, 2) });
                var rex = AddRoper(unitOfWork, rodeoId, "Rex", 23, EventIds.TRHD);
                // Rex roped on a team at another rodeo.
                var team = unitOfWork.Teams.Add(new Team { Rodeo = otherRodeo, Name = "Team 1", Number = 1, TeamTypeId = TeamTypeIds.Event });
                // Rex's team membership is linked to the other rodeo's team.
                unitOfWork.TeamMembers.Add(new TeamMember { Team = team, Member = rex, EventId = EventIds.TRHD, SequenceNumber = 1 });
                unitOfWork.SaveChanges();
                rexId = rex.MemberId;
                // There his partner turned out of the first go, and he did not.
                var heeling = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = otherRodeo, Competition = unitOfWork.Competitions.Add(new Competition { Rodeo = otherRodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1", SequenceNumber = 1, StartDate = otherRodeo.StartDate }), EventId = EventIds.TRHL, GoNumber = 1, GoType = GoType.LongGo });
                // Lou is created under the other rodeo, so he is not a heading member of this one.
                var lou = AddRoper(unitOfWork, otherRodeo.RodeoId, "Lou", 22, EventIds.TRHL);
                // Lou's turned-out entry and Rex's active entry sit together in the other rodeo's
                // heeling section.
                unitOfWork.EventEntries.Add(new EventEntry { RodeoId = otherRodeo.RodeoId, CompetitionEvent = heeling, OriginalCompetitionEvent = heeling, Member = lou, EventTeam = team, CompetitionPosition = 1, GoPosition = 1, TurnoutCodeId = TurnoutCodeIds.VisibleInjury });
                unitOfWork.EventEntries.Add(new EventEntry { RodeoId = otherRodeo.RodeoId, CompetitionEvent = heeling, OriginalCompetitionEvent = heeling, Member = rex, EventTeam = team, CompetitionPosition = 2, GoPosition = 2 });
                unitOfWork.SaveChanges();
            }

            // The method is reached through the concrete ReplacementService, and the event is
            // passed as an int.
            var members = await ((Jalranor.SecretarySystem.Services.ReplacementService)IoC.Get<IReplacementService>()).GetReplacementEventMembersAsync(rodeoId, (int)EventIds.TRHD, 0);

            // Single asserts that exactly one member comes back, and that it is Rex.
            Assert.Equal(rexId, members.Single().MemberId);
        }

        /// <summary>
        /// Each contestant's competition event, competition position and go position, as stored.
        /// </summary>
        private static Dictionary<string, (int, int, int)> Slots(int rodeoId)
        {
            // A new unit of work is used so that only saved rows are read.
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Entries are loaded with ToList and keyed by first name. ToDictionary throws if
                // two entries of the rodeo share a first name, so each test seeds distinct names
                // and one entry per member.
                return unitOfWork.EventEntries.Where(e => e.RodeoId == rodeoId).ToList().ToDictionary(e => e.Member.FirstName, e => (e.CompetitionEventId.Value, e.CompetitionPosition, e.GoPosition));
            }
        }

        /// <summary>
        /// Adds a member and its contestant event in the given event without saving. The caller
        /// saves, and the member number doubles as the person id and the contestant number.
        /// </summary>
        private static Member AddRoper(SecretarySystemUnitOfWork unitOfWork, int rodeoId, string firstName, int memberNumber, EventIds eventId)
        {
            // The member is created active with a full card of the organisation's card type, the
            // same as AddEntry's riders.
            var member = unitOfWork.Members.Add(new Member { RodeoId = rodeoId, FirstName = firstName, LastName = "Roper", MemberNumber = memberNumber, ZensavanPersonId = memberNumber, OrganizationId = OrganizationIds.JALRANOR, CardTypeId = CardTypeIds.JALRANORCard, CardLevelId = CardLevelIds.CardFull, Active = true });
            unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, Member = member, EventId = eventId, ContestantNumber = memberNumber });
            return member;
        }

        /// <summary>
        /// Recreates the database and the services, then adds a rodeo with perf 1 and perf 2. Each
        /// has one long-go section of the same event in go 1, and the returned ids are those two
        /// competition events.
        /// </summary>
        private static (int RodeoId, int Perf1, int Perf2) CreateRodeo()
        {
            TestDatabase.CreateFresh();
            // Services are set up after the database is recreated and before any are resolved
            // through IoC.
            AppServices.Create();
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, RodeoTypeId = RodeoTypeIds.Standard, Name = "Entry Rodeo", StartDate = new DateTime(2024, 7, 4), EndDate = new DateTime(2024, 7, 5) });
                var competition1 = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1", SequenceNumber = 1, StartDate = new DateTime(2024, 7, 4) });
                // Competition numbers are strings. Perf 2 is numbered "2" and follows perf 1 in
                // sequence.
                var competition2 = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "2", Description = "Perf 2", SequenceNumber = 2, StartDate = new DateTime(2024, 7, 5) });
                var perf1 = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition1, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                var perf2 = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition2, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                // Saving here gives the competition events their ids before they are returned.
                unitOfWork.SaveChanges();
                return (rodeo.RodeoId, perf1.CompetitionEventId, perf2.CompetitionEventId);
            }
        }

        /// <summary>
        /// Adds a member, its contestant event in the event and an entry at the given slot, without
        /// saving. The original positions are set equal to the current ones, so the seeded entries
        /// look as if they had never been moved.
        /// </summary>
        private static EventEntry AddEntry(SecretarySystemUnitOfWork unitOfWork, int rodeoId, int competitionEventId, string firstName, int memberNumber, int competitionPosition, int goPosition)
        {
            var member = unitOfWork.Members.Add(new Member { RodeoId = rodeoId, FirstName = firstName, LastName = "Rider", MemberNumber = memberNumber, ZensavanPersonId = memberNumber, OrganizationId = OrganizationIds.JALRANOR, CardTypeId = CardTypeIds.JALRANORCard, CardLevelId = CardLevelIds.CardFull, Active = true });
            unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, Member = member, EventId = EventIds.BB, ContestantNumber = memberNumber });
            // The section is set by id, not by navigation, so the entry links to a competition
            // event already saved by CreateRodeo.
            return unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEventId = competitionEventId, OriginalCompetitionEventId = competitionEventId, Member = member, CompetitionPosition = competitionPosition, GoPosition = goPosition, OriginalCompetitionPosition = competitionPosition, OriginalGoPosition = goPosition });
        }
    }
}
