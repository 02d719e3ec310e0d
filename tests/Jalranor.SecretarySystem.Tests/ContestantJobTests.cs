/*
 * Integration tests that each start from a freshly recreated database and a rebuilt service
 * container, seed rows directly through a unit of work, then resolve the contestant services from
 * Caliburn's IoC and drive them in sequence. Each test reads the results back through the services
 * or a new unit of work. CreateRodeo must run first in every test, because it resets the database
 * and calls AppServices.Create before any service is resolved. It also seeds one performance
 * competition holding a single long-go BB competition event. AddMember only stages member rows, so
 * callers save before using their ids.
 */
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
    /// The contestant screens: the list (ContestantListViewModel, the home screen), the add dialog
    /// (ContestantAddViewModel and the list's Add), the editor (ContestantEditViewModel.Save) and
    /// the events dialog (ContestantEventViewModel LoadData, SaveEventEntry and Cancel), each
    /// calling the services in the order its view model does.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class ContestantJobTests
    {
        /// <summary>
        /// Seeds three members: Ada with BB and SB contestant events, a turnout-coded entry, a fee
        /// and a payment; Bo with one BB event and entry; Cy only as a replacement. The list must
        /// show each member once, sorted by last name.
        /// </summary>
        [Fact]
        public void ContestantList_ShowsEachContestantOnceWithEventsEntriesFeesBalanceAndReplacements()
        {
            // competitionEventId is the single long-go BB event that CreateRodeo made, and both
            // entries below are placed in it.
            var rodeo = CreateRodeo(out var competitionEventId);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var ada = AddMember(unitOfWork, rodeo.RodeoId, "Ada", "Zane", 11);
                var bo = AddMember(unitOfWork, rodeo.RodeoId, "Bo", "Abel", 12);
                var cy = AddMember(unitOfWork, rodeo.RodeoId, "Cy", "Moss", 13);
                // Members are saved first so that their generated MemberIds exist before the
                // contestant events, entries, fees and payments below copy them.
                unitOfWork.SaveChanges();
                // Ada gets two contestant events with the same number, so the single row asserted
                // for her proves that rows are grouped per member, not per event.
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = ada.MemberId, EventId = EventIds.BB, ContestantNumber = 7 });
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = ada.MemberId, EventId = EventIds.SB, ContestantNumber = 7 });
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = bo.MemberId, EventId = EventIds.BB, ContestantNumber = 8 });
                // Only Ada's entry carries a turnout code; this feeds the TurnoutDesc asserted for
                // her row.
                unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeo.RodeoId, CompetitionEventId = competitionEventId, OriginalCompetitionEventId = competitionEventId, MemberId = ada.MemberId, CompetitionPosition = 1, GoPosition = 1, TurnoutCodeId = TurnoutCodeIds.DoctorRelease });
                unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeo.RodeoId, CompetitionEventId = competitionEventId, OriginalCompetitionEventId = competitionEventId, MemberId = bo.MemberId, CompetitionPosition = 2, GoPosition = 2 });
                // Cy has no contestant events or entries and is in the rodeo only as a
                // replacement, yet he is expected in the list as "Moss".
                unitOfWork.ReplacementContestants.Add(new ReplacementContestant { RodeoId = rodeo.RodeoId, MemberId = cy.MemberId });
                // A 150 fee against a 100 payment gives the 50 balance asserted below.
                unitOfWork.Fees.Add(new Fee { RodeoId = rodeo.RodeoId, MemberId = ada.MemberId, EventId = EventIds.BB, FeeCodeId = FeeCodeIds.Entry, Amount = 150m });
                unitOfWork.Payments.Add(new Payment { RodeoId = rodeo.RodeoId, MemberId = ada.MemberId, Amount = 100m, PaymentType = PaymentType.Payment, PaymentMethod = PaymentMethodType.Cash, CreatedTime = DateTime.Now, LastModifiedTime = DateTime.Now });
                unitOfWork.SaveChanges();
            }

            // LoadDataBackground, with the active rodeo.
            var rows = IoC.Get<IContestantService>().GetContestantsAtRodeo(rodeo);

            // Members were added as Zane, Abel, Moss, so this order shows sorting by last name.
            // Three names for three members also shows that no member is repeated.
            Assert.Equal(new[] { "Abel", "Moss", "Zane" }, rows.Select(r => r.Contestant.LastName));
            var adaRow = rows.Single(r => r.Contestant.LastName == "Zane");
            // The row's number comes from Ada's contestant events, both of which hold 7.
            Assert.Equal(7, adaRow.ContestantNumber);
            // The Fees Balance column: the balance the fees dialog shows, fees less payments.
            Assert.Equal(50m, adaRow.FeesBalance);
            // Each event flag is a string: the event code when the member has a contestant event
            // for it, otherwise a single space. Ada has BB and SB but not BR.
            Assert.Equal(("BB", "SB", " "), (adaRow.IsBB, adaRow.IsSB, adaRow.IsBR));
            // The expected text is built from the entry's event code in parentheses, a short form
            // of the turnout code and the competition description "Perf 1" that CreateRodeo seeds.
            Assert.Equal("(BB)DR:Perf 1", adaRow.TurnoutDesc);
            // UpdateEvents shows the selected row's entries as "Code: Competition".
            Assert.Equal(new[] { "BB: Perf 1" }, adaRow.EventEntryData.Select(x => x.CompetitionEvent.Event.Code + ": " + x.CompetitionEvent.Competition.Description));
            // Assert.Empty throws on null, so a member without entries must get an empty list
            // rather than a null one.
            Assert.Empty(rows.Single(r => r.Contestant.LastName == "Moss").EventEntryData);
        }

        /// <summary>
        /// Ada exists both as a rodeo member and as a master record, while Bo exists only as a
        /// master. Only Bo may be offered. Adding him as a replacement twice must leave one member
        /// row and one replacement row.
        /// </summary>
        [Fact]
        public async Task ContestantAdd_ListsTheMasterFileLessRodeoMembers_AndAddsAReplacementOnce()
        {
            var rodeo = CreateRodeo(out _);
            int masterId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                AddMember(unitOfWork, rodeo.RodeoId, "Ada", "Zane", 11);
                // This master matches the rodeo member above on name, number and person id, and it
                // is expected to be left out of the available list.
                unitOfWork.MemberMasters.Add(new MemberMaster { FirstName = "Ada", LastName = "Zane", MemberNumber = 11, ZensavanPersonId = 11, OrganizationId = OrganizationIds.JALRANOR, CardTypeId = CardTypeIds.JALRANORCard, CardLevelId = CardLevelIds.CardFull });
                var master = unitOfWork.MemberMasters.Add(new MemberMaster { FirstName = "Bo", LastName = "Abel", MemberNumber = 12, ZensavanPersonId = 12, OrganizationId = OrganizationIds.JALRANOR, CardTypeId = CardTypeIds.JALRANORCard, CardLevelId = CardLevelIds.CardFull });
                unitOfWork.SaveChanges();
                // The master id is read after SaveChanges, once the database has assigned it.
                masterId = master.MemberMasterId;
            }
            var contestantService = IoC.Get<IContestantService>();

            // ContestantAddViewModel.LoadData pages through the available contestants.
            var contestants = new List<ContestantModel>();
            // Pages of 1000 are fetched from offset idx until an empty page comes back. With one
            // available master, the first call returns Bo and the second returns nothing, which
            // ends the loop.
            List<ContestantModel> page;
            var idx = 0;
            do
            {
                page = await contestantService.GetAvailableContestantsForRodeo(rodeo.RodeoId, false, null, 1000, idx, false);
                contestants.AddRange(page);
                idx += 1000;
            } while (page.Count > 0);
            // Assert.Single both checks the count and returns the one model, which the add loop
            // below reuses.
            var selected = Assert.Single(contestants);
            // At this point the model's MemberId holds the master id, not a rodeo member id.
            Assert.Equal((masterId, "Abel"), (selected.MemberId, selected.LastName));
            // Before any add, no rodeo member is linked to this master.
            Assert.Null(await contestantService.GetMemberFromMaster(rodeo.RodeoId, masterId));

            // ContestantListViewModel.Add with "Add as replacement", done twice.
            for (var i = 0; i < 2; i++)
            {
                // The id is reset to the master id on each pass, because the end of the previous
                // pass replaced it with the rodeo member's id. This makes the second pass repeat
                // the first pass's calls exactly.
                selected.MemberId = masterId;
                var contestantMM = await contestantService.GetMemberMaster(selected.MemberId.Value);
                // The rodeo ends with two members, Ada and Bo, so on the second pass this call
                // must return the existing member rather than insert another one.
                var member = await contestantService.AddMemberMasterAsMember(contestantMM, rodeo.RodeoId);
                selected.MemberId = member.MemberId;
                // A member who has just been added has no contestant events, so the codes string
                // is expected to be empty rather than null.
                Assert.Equal("", await IoC.Get<IContestantEventService>().GetEventCodesForMemberAsync(rodeo.RodeoId, member.MemberId));
                // The second call must not add another replacement row, since the Single check
                // below fails on two rows.
                await contestantService.AddReplacementContestant(rodeo.RodeoId, selected);
            }

            // After the add, the master id resolves to the rodeo member, unlike the null checked
            // before the loop.
            var member2 = await contestantService.GetMemberFromMaster(rodeo.RodeoId, masterId);
            Assert.Equal("Abel", member2.LastName);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Two members: Ada, seeded directly, and one Bo despite two add passes.
                Assert.Equal(2, unitOfWork.Members.Count(m => m.RodeoId == rodeo.RodeoId));
                Assert.Equal(member2.MemberId, unitOfWork.ReplacementContestants.Single().MemberId);
            }
            // Like Cy in the list test, the replacement appears in the contestant list even though
            // he has no contestant events.
            Assert.Contains(contestantService.GetContestantsAtRodeo(rodeo), r => r.Contestant.MemberId == member2.MemberId);
        }

        /// <summary>
        /// Ada holds number 7 and Bo holds 8. Saving Ada with 8 must fall back to the next free
        /// number, and assigning the special-type team must create a team member row for each of
        /// her events.
        /// </summary>
        [Fact]
        public async Task ContestantEdit_SavesNameNumberAndTeam()
        {
            var rodeo = CreateRodeo(out _);
            int teamId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var ada = AddMember(unitOfWork, rodeo.RodeoId, "Ada", "Zane", 11);
                var bo = AddMember(unitOfWork, rodeo.RodeoId, "Bo", "Abel", 12);
                unitOfWork.SaveChanges();
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = ada.MemberId, EventId = EventIds.BB, ContestantNumber = 7 });
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = ada.MemberId, EventId = EventIds.SB, ContestantNumber = 7 });
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = bo.MemberId, EventId = EventIds.BB, ContestantNumber = 8 });
                var team = unitOfWork.Teams.Add(new Team { RodeoId = rodeo.RodeoId, Name = "Blue", Number = 1, TeamTypeId = TeamTypeIds.Special });
                // This event-type team exists so that the team query below can be seen leaving it
                // out.
                unitOfWork.Teams.Add(new Team { RodeoId = rodeo.RodeoId, Name = "Roping", Number = 2, TeamTypeId = TeamTypeIds.Event });
                unitOfWork.SaveChanges();
                teamId = team.TeamId;
            }
            var teamService = IoC.Get<ITeamService>();
            var contestantEventService = IoC.Get<IContestantEventService>();

            // The list's selected row goes to the editor (Model setter, LoadData).
            var model = IoC.Get<IContestantService>().GetContestantsAtRodeo(rodeo).Single(r => r.Contestant.LastName == "Zane");
            // Before the save, Ada has no team.
            Assert.Null(teamService.GetTeamForMember(rodeo.RodeoId, model.Contestant.MemberId));
            var teams = await teamService.GetTeamsAsync(rodeo.RodeoId, true);
            // With the flag passed here, only the special-type team "Blue" is returned; "Roping"
            // is not.
            Assert.Equal(new[] { "Blue" }, teams.Select(t => t.Name));

            // Save: number 8 is Bo's, the next free one is 9.
            model.Contestant.FirstName = "Adah";
            model.ContestantNumber = 8;
            model.RodeoId = rodeo.RodeoId;
            // True means the number is already held, here by Bo.
            Assert.True(await contestantEventService.CheckForContestantNumber(model.RodeoId, model.ContestantNumber, model.Contestant.MemberId));
            // With 7 and 8 in use, the next number is 9, which the check below confirms is free.
            model.ContestantNumber = await contestantEventService.GetNextContestantNumber(model.RodeoId);
            Assert.False(await contestantEventService.CheckForContestantNumber(model.RodeoId, model.ContestantNumber, model.Contestant.MemberId));
            // Saving the name and number happens before the team update, matching the order of the
            // editor's Save.
            await IoC.Get<IContestantService>().UpdateContestant(model);
            // teams[0] is "Blue", the only team the query returned.
            await teamService.UpdateTeamForMember(rodeo.RodeoId, model.Contestant.MemberId, teams[0].TeamId, TeamTypeIds.Special);

            var saved = IoC.Get<IContestantService>().GetContestantsAtRodeo(rodeo).Single(r => r.Contestant.LastName == "Zane");
            Assert.Equal(("Adah", 9), (saved.Contestant.FirstName, saved.ContestantNumber));
            Assert.Equal(teamId, teamService.GetTeamForMember(rodeo.RodeoId, model.Contestant.MemberId).TeamId);
            // The team gets one member row for each of Ada's contestant events, BB and SB. The
            // rows are sorted because no order is asserted on the query.
            Assert.Equal(new[] { EventIds.BB, EventIds.SB }, (await teamService.GetTeamMembersForTeam(teamId)).Select(m => m.EventId).OrderBy(e => e));
        }

        /// <summary>
        /// Bo holds BB number 4 and the only entry in the long go, at position 1/1. Ada exists only
        /// as a master. Importing her, entering her before Bo and charging fees must total 175, and
        /// the 50 appearance fee must be stored as added winnings.
        /// </summary>
        [Fact]
        public async Task ContestantEvents_ImportsTheMemberEntersThemBeforeTheSelectedEntryAndChargesTheFees()
        {
            var rodeo = CreateRodeo(out var competitionEventId);
            int masterId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var bo = AddMember(unitOfWork, rodeo.RodeoId, "Bo", "Abel", 12);
                var master = unitOfWork.MemberMasters.Add(new MemberMaster { FirstName = "Ada", LastName = "Zane", MemberNumber = 11, ZensavanPersonId = 11, OrganizationId = OrganizationIds.JALRANOR, CardTypeId = CardTypeIds.JALRANORCard, CardLevelId = CardLevelIds.CardFull });
                unitOfWork.SaveChanges();
                masterId = master.MemberMasterId;
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = bo.MemberId, EventId = EventIds.BB, ContestantNumber = 4 });
                // Bo's original positions are both 1, so the maximum positions computed later give
                // Ada original positions of 2 and 2.
                unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeo.RodeoId, CompetitionEventId = competitionEventId, OriginalCompetitionEventId = competitionEventId, MemberId = bo.MemberId, CompetitionPosition = 1, GoPosition = 1, OriginalCompetitionPosition = 1, OriginalGoPosition = 1 });
                // Of these three fee rows, Ada's card type and level should select the 150 entry
                // fee and the 25 stock charge, but not the 200 row that has no card. Together they
                // give the 175 total asserted at the end.
                unitOfWork.EventFeeConfigurations.Add(new EventFeeConfiguration { RodeoId = rodeo.RodeoId, EventId = EventIds.BB, FeeCodeId = FeeCodeIds.Entry, CardTypeId = CardTypeIds.JALRANORCard, CardLevelId = CardLevelIds.CardFull, Amount = 150m, Refundable = true });
                unitOfWork.EventFeeConfigurations.Add(new EventFeeConfiguration { RodeoId = rodeo.RodeoId, EventId = EventIds.BB, FeeCodeId = FeeCodeIds.Entry, Amount = 200m });
                unitOfWork.EventFeeConfigurations.Add(new EventFeeConfiguration { RodeoId = rodeo.RodeoId, EventId = EventIds.BB, FeeCodeId = FeeCodeIds.StockCharge, Amount = 25m });
                // The default appearance fee of 50 ends up as an added-winnings amount, not as a
                // fee.
                unitOfWork.EventConfigurations.Add(new EventConfiguration { RodeoId = rodeo.RodeoId, EventId = EventIds.BB, GoCount = 1, DefaultAppearanceFee = 50m });
                unitOfWork.SaveChanges();
            }
            var contestantService = IoC.Get<IContestantService>();
            var contestantEventService = IoC.Get<IContestantEventService>();
            var eventEntryService = IoC.Get<IEventEntryService>();
            var feeMaintenanceService = IoC.Get<IFeeMaintenanceService>();

            // LoadData: the master record becomes a member of the rodeo; the next number is 5.
            var member = await contestantService.AddMemberMasterAsMember(await contestantService.GetMemberMaster(masterId), rodeo.RodeoId);
            // Bo's 4 is the only number in use, so the next one is 5.
            var contestantNumber = await contestantEventService.GetNextContestantNumber(rodeo.RodeoId);
            Assert.Equal(5, contestantNumber);
            // Events are filtered to the imported member's organization, which leaves only BB.
            var events = IoC.Get<IEventService>().GetEventsForRodeo(rodeo.RodeoId, false).Where(e => e.OrganizationId == member.OrganizationId);
            Assert.Equal(new[] { EventIds.BB }, events.Select(e => e.EventId));

            // The event, then the competition, then the entries of that go (LoadContestantsForSelectedEvent).
            var rodeoEvent = (await IoC.Get<ICompetitionService>().GetCompetionsForRodeoEvent(rodeo.RodeoId, EventIds.BB)).Single(x => x.GoType == GoType.LongGo);
            Assert.False(await IoC.Get<ICompetitionEventService>().ContestantAlreadyInGo(rodeoEvent.CompetitionEventId, member.MemberId, rodeo.RodeoId));
            // Bo's entry is the only one in the go, so it serves as the selected row.
            var selectedEntry = (await eventEntryService.GetByCompetitionEventAsync(rodeo.RodeoId, new List<int> { rodeoEvent.CompetitionEventId })).Single();
            // The shown identifier is the card type's legacy prefix followed by the member number,
            // here 12.
            Assert.Equal("C12", $"{selectedEntry.Member.CardType.LegacyPrefix}{selectedEntry.Member.MemberNumber}");

            // SaveEventEntry(isBefore: true) with Bo's entry selected.
            Assert.DoesNotContain(await eventEntryService.GetEventsForContestant(rodeo.RodeoId, member.MemberId), e => e.CompetitionEvent.EventId == EventIds.BB);
            // Number 5, taken from GetNextContestantNumber, is still free.
            Assert.False(await contestantEventService.CheckForContestantNumber(rodeo.RodeoId, contestantNumber, member.MemberId));
            await contestantEventService.Add(new ContestantEvent { ContestantNumber = contestantNumber, EventId = EventIds.BB, MemberId = member.MemberId, RodeoId = rodeo.RodeoId, Unofficial = false });
            // The first item of the pair feeds the original go position and the second feeds the
            // original competition position. With Bo at 1 and 1, both become 2.
            var orgPos = await eventEntryService.GetMaxPositions(rodeoEvent);
            // Entering "before" gives the new entry the selected entry's current positions, 1 and
            // 1, while its original positions go to the end.
            var entry = await eventEntryService.AddEventEntry(new EventEntry { CompetitionEventId = rodeoEvent.CompetitionEventId, OriginalCompetitionEventId = rodeoEvent.CompetitionEventId, MemberId = member.MemberId, CompetitionPosition = selectedEntry.CompetitionPosition, GoPosition = selectedEntry.GoPosition, OriginalCompetitionPosition = orgPos.Item2 + 1, OriginalGoPosition = orgPos.Item1 + 1, RodeoId = rodeo.RodeoId, IsFeatured = false }, rodeo.RodeoId, true, false);
            // The new entry's id and positions are passed in. Afterwards Ada is at 1/1 and Bo has
            // moved to 2/2, as asserted below.
            await eventEntryService.ReorderEntriesOnAdd(entry.RodeoId, entry.CompetitionEventId.Value, new List<int> { entry.EventEntryId }, entry.CompetitionPosition, entry.GoPosition);
            // This reads the navigation on the entry that AddEventEntry returned; the seeded
            // competition is a performance.
            Assert.Equal(CompetitionType.Performance, entry.CompetitionEvent.Competition.CompetitionType);

            // CreateFees: the card's entry fee (not the card-free one) and the stock charge.
            var feeMember = await contestantService.GetMember(rodeo.RodeoId, member.MemberId);
            var fees = await IoC.Get<IEventFeeConfigurationService>().GetAll(rodeo.RodeoId, EventIds.BB, new List<CardTypeIds> { feeMember.CardTypeId }, new List<CardLevelIds> { feeMember.CardLevelId.Value });
            var userFees = await feeMaintenanceService.GetFeesForContestant(rodeo.RodeoId, member.MemberId, true);
            // A freshly imported member starts with no fees.
            Assert.Empty(userFees.Fees);
            // One Fee is added per configuration returned, here 150 and 25.
            foreach (var fee in fees)
            {
                await feeMaintenanceService.AddFee(new Fee { MemberId = member.MemberId, Amount = fee.Amount, EventId = EventIds.BB, FeeCodeId = fee.FeeCodeId, RodeoId = rodeo.RodeoId, CreatedTime = DateTime.Now });
            }

            // AddFees: the appearance fee is an added winning; then the procom fee.
            var config = await IoC.Get<IEventConfigurationService>().GetEventConfigForRodeoEventAsync(entry.RodeoId, EventIds.BB);
            // The appearance fee is stored as markup-type added winnings using the configured
            // amount of 50.
            await IoC.Get<IEventConfigurationService>().UpdateAddedWinnings(new AddedWinnings { AddedWinningsTypeId = AddedWinningsType.Markup, Amount = config.DefaultAppearanceFee, EventId = EventIds.BB, MemberId = entry.MemberId, RodeoId = rodeo.RodeoId });
            // The final total of 175 equals the two configured fees, so in this setup the procom
            // update adds nothing to the total.
            await feeMaintenanceService.UpdateProcomFeeAsync(rodeo.RodeoId, member.MemberId);

            Assert.Equal("BB", await contestantEventService.GetEventCodesForMemberAsync(rodeo.RodeoId, member.MemberId));
            var goEntries = await eventEntryService.GetByCompetitionEventAsync(rodeo.RodeoId, new List<int> { rodeoEvent.CompetitionEventId });
            // Ada took the first positions and Bo was shifted down by one in both.
            Assert.Equal(new[] { ("Zane", 1, 1), ("Abel", 2, 2) }, goEntries.Select(e => (e.Member.LastName, e.CompetitionPosition, e.GoPosition)));
            // Ada's original positions stay at the computed 2 and 2, not the 1 and 1 she took
            // over.
            Assert.Equal((2, 2), (goEntries[0].OriginalCompetitionPosition, goEntries[0].OriginalGoPosition));
            var charged = await feeMaintenanceService.GetFeesForContestant(rodeo.RodeoId, member.MemberId, true);
            // 150 + 25 = 175. With no payments, the balance equals the total.
            Assert.Equal((175m, 175m, "BB"), (charged.TotalFees, charged.Balance, charged.Events));
            // The 50 appears here, and only here, as the single added-winnings row for BB.
            Assert.Equal(50m, (await IoC.Get<IEventConfigurationService>().GetAdditionalWinningsForRodeoEventAsync(rodeo.RodeoId, EventIds.BB)).Single().Amount);
        }

        /// <summary>
        /// Cancelling right after the import deletes the new contestant event and, because the
        /// member is not a replacement, removes the member from the rodeo.
        /// </summary>
        [Fact]
        public async Task ContestantEvents_CancelBeforeTheAddIsComplete_RemovesTheNewContestantFromTheRodeo()
        {
            var rodeo = CreateRodeo(out _);
            int masterId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var master = unitOfWork.MemberMasters.Add(new MemberMaster { FirstName = "Ada", LastName = "Zane", MemberNumber = 11, ZensavanPersonId = 11, OrganizationId = OrganizationIds.JALRANOR, CardTypeId = CardTypeIds.JALRANORCard, CardLevelId = CardLevelIds.CardFull });
                unitOfWork.SaveChanges();
                masterId = master.MemberMasterId;
            }
            var contestantService = IoC.Get<IContestantService>();
            var contestantEventService = IoC.Get<IContestantEventService>();
            var member = await contestantService.AddMemberMasterAsMember(await contestantService.GetMemberMaster(masterId), rodeo.RodeoId);
            // Add returns the saved contestant event, which is the object later handed to Delete.
            var added = await contestantEventService.Add(new ContestantEvent { ContestantNumber = 1, EventId = EventIds.BB, MemberId = member.MemberId, RodeoId = rodeo.RodeoId });

            // Cancel: not a replacement, so the new contestant event and the member go.
            Assert.False(await contestantService.IsContestantReplacement(member.MemberId, rodeo.RodeoId));
            // The contestant event is deleted before the member is removed.
            await contestantEventService.Delete(added);
            // True reports that the member was removed.
            Assert.True(await contestantService.RemoveMemberFromRodeo(member.MemberId, rodeo.RodeoId));

            Assert.False(await contestantEventService.HasEvents(rodeo.RodeoId, member.MemberId));
            // A removed member is looked up as null rather than causing a throw.
            Assert.Null(await contestantService.GetMember(rodeo.RodeoId, member.MemberId));
        }

        /// <summary>
        /// Names, number, organization and card type must come through from the person model; the
        /// hometown state is set but not asserted.
        /// </summary>
        [Fact]
        public async Task AddPersonAsMember_SavesThePersonsNamesNumberAndOrganization()
        {
            var rodeo = CreateRodeo(out _);
            var person = new Jalranor.Common.Models.PersonModel { FirstName = "Ada", LastName = "Zane", MemberNumber = 11, OrganizationId = OrganizationIds.WPRA, CardTypeId = CardTypeIds.WPRACard, HometownStateId = StateIds.Wyoming };

            // AddPersonAsMember is reached through the concrete ContestantService, so the cast
            // fails if the container resolves the interface to another type.
            var member = await ((ContestantService)IoC.Get<IContestantService>()).AddPersonAsMember(person, rodeo.RodeoId);

            var saved = await IoC.Get<IContestantService>().GetMember(rodeo.RodeoId, member.MemberId);
            Assert.Equal(("Ada", "Zane", 11, OrganizationIds.WPRA, CardTypeIds.WPRACard), (saved.FirstName, saved.LastName, saved.MemberNumber, saved.OrganizationId, saved.CardTypeId));
        }

        /// <summary>
        /// Member number 11 already held in another rodeo must not block adding it here, but a
        /// second add to this rodeo must throw.
        /// </summary>
        [Fact]
        public async Task AddContestant_AddsAMemberNumberHeldInAnotherRodeo_ToThisRodeo()
        {
            var rodeo = CreateRodeo(out _);
            int otherRodeoId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The other rodeo is saved first so that its generated id exists for the member
                // added to it.
                var other = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Other Rodeo", StartDate = new DateTime(2024, 8, 1), EndDate = new DateTime(2024, 8, 1) });
                unitOfWork.SaveChanges();
                AddMember(unitOfWork, other.RodeoId, "Ada", "Zane", 11);
                unitOfWork.SaveChanges();
                otherRodeoId = other.RodeoId;
            }
            // The model sets only names, number and card type; nothing else is needed for the add.
            var model = new RodeoContestantModel { RodeoId = rodeo.RodeoId, Contestant = new Member { FirstName = "Ada", LastName = "Zane", MemberNumber = 11, CardTypeId = CardTypeIds.JALRANORCard } };

            var member = await IoC.Get<IContestantService>().AddContestant(rodeo.RodeoId, model);

            Assert.Equal(rodeo.RodeoId, member.RodeoId);
            Assert.NotNull(await IoC.Get<IContestantService>().GetMember(rodeo.RodeoId, member.MemberId));
            // The second add of the same model into the same rodeo is rejected with
            // ApplicationException.
            await Assert.ThrowsAsync<ApplicationException>(() => IoC.Get<IContestantService>().AddContestant(rodeo.RodeoId, model));
        }

        [Fact]
        public async Task ContestantAdd_ContractPersonnelOfATypeWithNoRow_ListsNoOne()
        {
            // The rodeo is not used; the call only resets the database and services.
            CreateRodeo(out _);

            // A type with no rows gives an empty collection, not null.
            Assert.Empty(await IoC.Get<IContestantService>().GetAvailableContractPersonnel(ContractPersonnelTypeIds.Unknown));
        }

        /// <summary>
        /// Resets the database, rebuilds the services and seeds one rodeo holding one performance
        /// with a single long-go BB competition event. It returns a new Rodeo carrying only key and
        /// date fields, not the tracked entity, and passes the competition event's id out.
        /// </summary>
        private static Rodeo CreateRodeo(out int competitionEventId)
        {
            // The database is recreated before the services are built, so no resolved service runs
            // before the reset.
            TestDatabase.CreateFresh();
            AppServices.Create();
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, Name = "Contestant Rodeo", StartDate = new DateTime(2024, 7, 4), EndDate = new DateTime(2024, 7, 4) });
                // The competition and competition event reference the rodeo through navigations,
                // so one SaveChanges inserts all three and fills their keys.
                var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1", SequenceNumber = 1, StartDate = new DateTime(2024, 7, 4) });
                var competitionEvent = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                unitOfWork.SaveChanges();
                // The id is read only after SaveChanges, once it has been generated.
                competitionEventId = competitionEvent.CompetitionEventId;
                return new Rodeo { RodeoId = rodeo.RodeoId, Name = rodeo.Name, RodeoSeasonId = 1, StartDate = rodeo.StartDate, EndDate = rodeo.EndDate };
            }
        }

        /// <summary>
        /// Stages an active member with full card level and sets the person id equal to the member
        /// number. It does not save; callers must call SaveChanges before reading MemberId.
        /// </summary>
        private static Member AddMember(SecretarySystemUnitOfWork unitOfWork, int rodeoId, string firstName, string lastName, int memberNumber)
        {
            return unitOfWork.Members.Add(new Member { RodeoId = rodeoId, FirstName = firstName, LastName = lastName, MemberNumber = memberNumber, ZensavanPersonId = memberNumber, OrganizationId = OrganizationIds.JALRANOR, CardTypeId = CardTypeIds.JALRANORCard, CardLevelId = CardLevelIds.CardFull, Active = true });
        }
    }
}
