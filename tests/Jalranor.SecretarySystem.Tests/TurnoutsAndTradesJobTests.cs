/*
 * Runs the turnouts, trades and moves list from download to apply. The list is written where the
 * central web API download reads it, fetched through IDownloadRunner, given a process log entry,
 * and applied to local entries through ITurnoutsAndTradesService.ProcessTurnoutOrTradeOrMove.
 * Every test seeds a rodeo with AddRodeo, which also makes it ApplicationState.ActiveRodeo, and
 * then calls ApplyAsync. ApplyAsync loads the inputs the apply step hands the service and resets
 * the row's results. Most tests build a single MoveItemModel or TradeItemModel row by hand and
 * afterwards check positions, goes, fees or refusals through a new unit of work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Download;
using Jalranor.SecretarySystem.Services.Models;
using Xunit;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// The turnouts and trades list, as TurnoutsAndTradesListViewModel runs it: DownloadTurnouts
    /// fetches the list from the central web API stand-in through the download runner and logs
    /// each row as viewed; ApplySelectedList applies the selected turnout to the local entry.
    /// </summary>
    [Collection(TestDatabase.Collection)]
    public class TurnoutsAndTradesJobTests
    {
        /// <summary>
        /// AddRodeo's rodeo, the download path written in the first test and the list built by
        /// TurnoutList all use this value. That way the written list, the requested download and
        /// the local rodeo refer to the same rodeo.
        /// </summary>
        private const int ZensavanRodeoId = 9201;

        /// <summary>
        /// Follows the list screen's order: download the list, record the row as viewed, save the
        /// download date, apply the row, then save the processed date.
        /// </summary>
        [Fact]
        public async Task DownloadAndApply_TurnsTheEntryOut_AndLogsTheTurnoutProcessed()
        {
            // SignIn returns the container that the download runner and the settings are resolved
            // from. The other tests call it only for its effect and resolve their services through
            // IoC.
            var container = RodeoDownloadTests.SignIn();
            var (rodeoId, entryId) = AddRodeo();
            // The list is written as a one-element array under the rodeo's download path before
            // RunAsync asks for it.
            CentralWebApi.Write($"rodeos/{ZensavanRodeoId}/download/TradeAndTurnoutList.json", new[] { TurnoutList() });
            var service = container.GetInstance<ITurnoutsAndTradesService>();
            var settings = container.GetInstance<IApplicationSettingService>();

            // DownloadTurnouts
            var result = await container.GetInstance<IDownloadRunner>().RunAsync(ZensavanRodeoId, DateTime.MinValue, new List<DownloadType> { DownloadType.PartialTurnoutsAndTrades });
            Assert.True(result.Success, result.ErrorMessage);
            // The first result's DownloadData must be a list holding exactly one
            // TurnoutTradeListModel with exactly one turnout. Any other type makes the as cast
            // give null, and the assertion fails.
            var turnout = Assert.Single(Assert.Single(result.ResultSet.First().DownloadData as List<TurnoutTradeListModel>).Turnouts);
            // The display rows' names, performances and go positions.
            Assert.Equal("Hale", Assert.Single(await IoC.Get<IContestantService>().GetMembersByPersonId(rodeoId, new List<int> { turnout.PersonId })).LastName);
            // The display data is checked the way the list shows it. The turnout's PersonId must
            // resolve to the member seeded with the same ZensavanPersonId, and the bareback go
            // must come back with its performance, number 1. The go's single entry must belong to
            // that same person.
            var shown = await IoC.Get<ICompetitionEventService>().GetByEventRodeo(rodeoId, new List<EventIds> { EventIds.BB }, true, includeCompetitions: true);
            Assert.Equal("1", Assert.Single(shown).Competition.CompetitionNumber);
            Assert.Equal(turnout.PersonId, Assert.Single(await IoC.Get<IEventEntryService>().GetByCompetitionEvent(shown, true)).Member.ZensavanPersonId);
            // The rodeo has no teams, so the team lookup the list makes comes back empty.
            Assert.Empty(await IoC.Get<ITeamService>().GetTeamsAsync(rodeoId));
            var row = new TurnoutListServiceModel(turnout);
            row.AssociatedLogEntry = service.FindAssociatedLogEntry(row, await service.GetProcessLogsByRodeo(rodeoId));
            // No logs are stored for the rodeo yet, so FindAssociatedLogEntry must hand back a
            // new, unsaved entry with id 0. The next lines fill it in the way the list does when a
            // row is viewed.
            Assert.Equal(0, row.AssociatedLogEntry.TurnoutTradeProcessLogId);
            row.AssociatedLogEntry.RodeoId = rodeoId;
            row.AssociatedLogEntry.FirstViewedDate = DateTime.Now;
            row.AssociatedLogEntry.LastViewedDate = DateTime.Now;
            // The saved entry replaces the unsaved one on the row. ApplyAsync keeps a log that is
            // already set on the row, so the single log asserted after processing shows that the
            // apply step updated this entry instead of adding another.
            row.AssociatedLogEntry = await service.SaveProcessLog(row.AssociatedLogEntry);
            await settings.SaveRodeoLastTurnoutTradesDownloadDate(rodeoId);
            // The stored date is compared with UtcNow, so it must be no more than five minutes old
            // in UTC terms.
            Assert.True(settings.GetRodeoLastTurnoutTradeListDownload(rodeoId) > DateTime.UtcNow.AddMinutes(-5));

            // ApplySelectedList
            await ApplyAsync(rodeoId, row, turnout.MemberNumber);
            // The processed date is saved as the screen does after applying; nothing asserts it.
            await settings.SaveRodeoLastTurnoutTradesProcessedDate(rodeoId);

            Assert.True(row.ProcessedSuccess, string.Join("; ", row.ProcessedErrorMessages));
            // The row must report exactly the seeded entry as the one it changed. That entry's
            // TurnoutCodeId must now be the turnout's NewTurnoutId, DoctorRelease.
            Assert.Equal(new[] { entryId }, row.ProcessedLocalEventEntryIDs);
            Assert.Equal(TurnoutCodeIds.DoctorRelease, Assert.Single(await IoC.Get<IEventEntryService>().GetList(row.ProcessedLocalEventEntryIDs)).TurnoutCodeId);
            var log = Assert.Single(await service.GetProcessLogsByRodeo(rodeoId));
            Assert.True(log.IsProcessed);
            Assert.False(log.IsError);
            // A new row built from the same turnout must match the stored log instance itself.
            // Matching therefore goes by the turnout's data, not by the row object.
            Assert.Same(log, service.FindAssociatedLogEntry(new TurnoutListServiceModel(turnout), new List<TurnoutTradeProcessLog> { log }));
        }

        [Fact]
        public async Task ApplyMove_ToAnotherPerformance_ClosesTheGapAndMakesRoom()
        {
            RodeoDownloadTests.SignIn();
            var (rodeoId, entryId) = AddRodeo();
            int behindId, otherId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The starting layout: perf 1 holds the mover at competition position 1, go
                // position 1, and a second contestant at 2, 2. Perf 2 holds one contestant at 1,
                // 3. Moving the mover into place 1 of perf 2 should leave the mover at 1, 3 and
                // the displaced contestant at 2, 4. The contestant left in perf 1 rises to
                // position 1.
                var competitionEvent = unitOfWork.CompetitionEvents.Single(c => c.RodeoId == rodeoId);
                var competition = unitOfWork.Competitions.Add(new Competition { RodeoId = rodeoId, CompetitionType = CompetitionType.Performance, CompetitionNumber = "2", Description = "Perf 2", SequenceNumber = 2, StartDate = new DateTime(2024, 9, 2, 19, 0, 0) });
                var other = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                // This entry links its go by CompetitionEventId, which is already set because
                // AddRodeo saved that go. The perf 2 entry instead uses navigation to the go added
                // just above. The inline members have no person id and are saved together with
                // their entries.
                var behind = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEventId = competitionEvent.CompetitionEventId, Member = new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeoId, LastName = "Vance", MemberNumber = 2002 }, CompetitionPosition = 2, GoPosition = 2 });
                var first = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = other, Member = new Member { CardTypeId = CardTypeIds.JALRANORCard, RodeoId = rodeoId, LastName = "Wu", MemberNumber = 2003 }, CompetitionPosition = 1, GoPosition = 3 });
                unitOfWork.SaveChanges();
                (behindId, otherId) = (behind.EventEntryId, first.EventEntryId);
            }

            // The office moved the contestant from the first place of perf 1 to the first of perf 2.
            var move = new MoveItemModel { IsMove = true, Description = "Move to perf 2", EventId = EventIds.BB.ToZensavanEventId(), MemberNumber = 2001, PersonId = 92011, MemberCardTypeId = CardTypeIds.JALRANORCard, OriginalGoNumber = 1, OriginalPerfNumber = 1, OriginalCompetitionPosition = 1, TradeGoNumber = 1, TradePerfNumber = 2, TradeCompetitionPosition = 1, MoveTime = DateTime.Now };
            // The move names the seeded contestant by member number and person id. It names the
            // places by performance, go and competition position, with EventId converted from the
            // local event by ToZensavanEventId.
            var row = new TurnoutListServiceModel(move);
            // Only the mover's number is passed, so the members, contestant events and rides that
            // ApplyAsync loads cover that contestant alone.
            await ApplyAsync(rodeoId, row, move.MemberNumber);

            Assert.True(row.ProcessedSuccess, string.Join("; ", row.ProcessedErrorMessages));
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var entries = unitOfWork.EventEntries.Where(e => e.RodeoId == rodeoId).ToDictionary(e => e.EventEntryId);
                // The mover must now share the displaced entry's go.
                Assert.Equal(entries[otherId].CompetitionEventId, entries[entryId].CompetitionEventId);
                Assert.Equal(new[] { 1, 2 }, new[] { entries[entryId].CompetitionPosition, entries[otherId].CompetitionPosition });
                // The mover takes the go position of the entry it displaced.
                Assert.Equal(new[] { 3, 4 }, new[] { entries[entryId].GoPosition, entries[otherId].GoPosition });
                // The entry left in perf 1 must close the gap by moving from position 2 up to 1.
                Assert.Equal(1, entries[behindId].CompetitionPosition);
            }
        }

        [Fact]
        public async Task ApplyTeamMove_MovesEachPartnerIntoItsOwnEvent()
        {
            RodeoDownloadTests.SignIn();
            var (rodeoId, _) = AddRodeo();
            int headerId, heelerId, heading2Id, heeling2Id;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // AddRodeo created a single competition for this rodeo, so Single finds perf 1.
                var perf1 = unitOfWork.Competitions.Single(c => c.RodeoId == rodeoId);
                var perf2 = unitOfWork.Competitions.Add(new Competition { RodeoId = rodeoId, CompetitionType = CompetitionType.Performance, CompetitionNumber = "2", Description = "Perf 2", SequenceNumber = 2, StartDate = new DateTime(2024, 9, 2, 19, 0, 0) });
                CompetitionEvent Go(Competition c, EventIds e) => unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = c, EventId = e, GoNumber = 1, GoType = GoType.LongGo });
                // Perf 1 and perf 2 each get a heading go and a heeling go. The team's header and
                // heeler are drawn first in perf 1's two goes.
                var (heading1, heeling1, heading2, heeling2) = (Go(perf1, EventIds.TRHD), Go(perf1, EventIds.TRHL), Go(perf2, EventIds.TRHD), Go(perf2, EventIds.TRHL));
                var team = unitOfWork.Teams.Add(new Team { RodeoId = rodeoId, Name = "Team 1", Number = 1, TeamTypeId = TeamTypeIds.Event });
                var hale = unitOfWork.Members.Single(m => m.RodeoId == rodeoId && m.MemberNumber == 2001);
                var header = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = heading1, Member = hale, EventTeam = team, CompetitionPosition = 1, GoPosition = 1 });
                // The heeler is created inline with no person id, and the move below never names
                // it.
                var heeler = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = heeling1, Member = new Member { RodeoId = rodeoId, LastName = "Lou", MemberNumber = 2004, CardTypeId = CardTypeIds.JALRANORCard }, EventTeam = team, CompetitionPosition = 1, GoPosition = 1 });
                unitOfWork.SaveChanges();
                (headerId, heelerId, heading2Id, heeling2Id) = (header.EventEntryId, heeler.EventEntryId, heading2.CompetitionEventId, heeling2.CompetitionEventId);
            }

            // The move names only the header, in the heading event, with IsTeamMove set, and
            // ApplyAsync is given only that member number.
            var move = new MoveItemModel { IsMove = true, IsTeamMove = true, Description = "Team to perf 2", EventId = EventIds.TRHD.ToZensavanEventId(), MemberNumber = 2001, PersonId = 92011, MemberCardTypeId = CardTypeIds.JALRANORCard, OriginalGoNumber = 1, OriginalPerfNumber = 1, OriginalCompetitionPosition = 1, TradeGoNumber = 1, TradePerfNumber = 2, TradeCompetitionPosition = 1, MoveTime = DateTime.Now };
            var row = new TurnoutListServiceModel(move);
            await ApplyAsync(rodeoId, row, move.MemberNumber);

            Assert.True(row.ProcessedSuccess, string.Join("; ", row.ProcessedErrorMessages));
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // Each partner must land in perf 2's go of its own event: the header in heading
                // and the heeler in heeling.
                Assert.Equal(heading2Id, unitOfWork.EventEntries.Single(e => e.EventEntryId == headerId).CompetitionEventId);
                Assert.Equal(heeling2Id, unitOfWork.EventEntries.Single(e => e.EventEntryId == heelerId).CompetitionEventId);
            }
        }

        [Fact]
        public async Task ApplyTeamTrade_WithTeamsOfDifferentSizes_MovesTheSpareHeelerAmongTheHeelers()
        {
            RodeoDownloadTests.SignIn();
            var (rodeoId, _) = AddRodeo();
            int heelerId, heeling1Id, heeling2Id;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var perf1 = unitOfWork.Competitions.Single(c => c.RodeoId == rodeoId);
                var perf2 = unitOfWork.Competitions.Add(new Competition { RodeoId = rodeoId, CompetitionType = CompetitionType.Performance, CompetitionNumber = "2", Description = "Perf 2", SequenceNumber = 2, StartDate = new DateTime(2024, 9, 2, 19, 0, 0) });
                CompetitionEvent Go(Competition c, EventIds e) => unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = c, EventId = e, GoNumber = 1, GoType = GoType.LongGo });
                var (heading1, heeling1, heading2, heeling2) = (Go(perf1, EventIds.TRHD), Go(perf1, EventIds.TRHL), Go(perf2, EventIds.TRHD), Go(perf2, EventIds.TRHL));
                Team Team(int number) => unitOfWork.Teams.Add(new Team { RodeoId = rodeoId, Name = $"Team {number}", Number = number, TeamTypeId = TeamTypeIds.Event });
                var hale = unitOfWork.Members.Single(m => m.RodeoId == rodeoId && m.MemberNumber == 2001);
                var ng = unitOfWork.Members.Add(new Member { RodeoId = rodeoId, LastName = "Ng", MemberNumber = 2005, ZensavanPersonId = 92051, CardTypeId = CardTypeIds.JALRANORCard });
                // Both teams are event teams: team 1 is drawn fully in perf 1, and team 2 is drawn
                // in perf 2.
                var (team1, team2) = (Team(1), Team(2));
                unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = heading1, Member = hale, EventTeam = team1, CompetitionPosition = 1, GoPosition = 1 });
                // The perf 1 heeler is the entry followed through both trade rounds.
                var heeler = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = heeling1, Member = new Member { RodeoId = rodeoId, LastName = "Lou", MemberNumber = 2004, CardTypeId = CardTypeIds.JALRANORCard }, EventTeam = team1, CompetitionPosition = 1, GoPosition = 1 });
                // The team in perf 2 has only its header drawn.
                unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = heading2, Member = ng, EventTeam = team2, CompetitionPosition = 1, GoPosition = 1 });
                // The save sets the perf 2 header's MemberId, which its heading contestant event
                // below needs.
                unitOfWork.SaveChanges();
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, MemberId = ng.MemberId, EventId = EventIds.TRHD, ContestantNumber = 10, GoNumber = 1 });
                unitOfWork.SaveChanges();
                (heelerId, heeling1Id, heeling2Id) = (heeler.EventEntryId, heeling1.CompetitionEventId, heeling2.CompetitionEventId);
            }

            // The pair trades into perf 2 (its spare heeler unpaired), then back (the other side's spare).
            foreach (var (from, to, heelingId) in new[] { (2001, 2005, heeling2Id), (2005, 2001, heeling1Id) })
            {
                // Each round is a team trade in the heading event between the two headers, at
                // place 1 of go 1 on both sides. Only the member numbers swap roles between the
                // rounds.
                var trade = new TradeItemModel { IsTeamTrade = true, Description = "Team trade", EventId = EventIds.TRHD.ToZensavanEventId(), OriginalMemberNumber = from, OriginalMemberCardTypeId = CardTypeIds.JALRANORCard, OriginalGoNumber = 1, OriginalCompetitionPosition = 1, TradeMemberNumber = to, TradeMemberCardTypeId = CardTypeIds.JALRANORCard, TradeGoNumber = 1, TradeCompetitionPosition = 1, TradeTime = DateTime.Now };
                var row = new TurnoutListServiceModel(trade);
                // Both member numbers are loaded because a trade involves two contestants. Each
                // round builds a new row, so ApplyAsync looks up its log entry afresh.
                await ApplyAsync(rodeoId, row, from, to);

                Assert.True(row.ProcessedSuccess, string.Join("; ", row.ProcessedErrorMessages));
                using (var unitOfWork = new SecretarySystemUnitOfWork())
                {
                    // After the first round, the perf 1 heeler must sit in perf 2's heeling go
                    // even though perf 2's team had no heeler there. After the second round, it
                    // must be back in perf 1's heeling go.
                    Assert.Equal(heelingId, unitOfWork.EventEntries.Single(e => e.EventEntryId == heelerId).CompetitionEventId);
                }
            }
        }

        [Fact]
        public async Task ApplyTeamTrade_WithOnlyTheHeelerDrawn_TradesHeelerWithHeeler()
        {
            RodeoDownloadTests.SignIn();
            var (rodeoId, _) = AddRodeo();
            int haleId, ngId, heeling1Id, heading2Id;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // AddRodeo created a single competition for this rodeo, so Single finds perf 1.
                var perf1 = unitOfWork.Competitions.Single(c => c.RodeoId == rodeoId);
                var perf2 = unitOfWork.Competitions.Add(new Competition { RodeoId = rodeoId, CompetitionType = CompetitionType.Performance, CompetitionNumber = "2", Description = "Perf 2", SequenceNumber = 2, StartDate = new DateTime(2024, 9, 2, 19, 0, 0) });
                CompetitionEvent Go(Competition c, EventIds e) => unitOfWork.CompetitionEvents.Add(new CompetitionEvent { RodeoId = rodeoId, Competition = c, EventId = e, GoNumber = 1, GoType = GoType.LongGo });
                var (heading1, heeling1, heading2, heeling2) = (Go(perf1, EventIds.TRHD), Go(perf1, EventIds.TRHL), Go(perf2, EventIds.TRHD), Go(perf2, EventIds.TRHL));
                Team Team(int number) => unitOfWork.Teams.Add(new Team { RodeoId = rodeoId, Name = $"Team {number}", Number = number, TeamTypeId = TeamTypeIds.Event });
                var ng = unitOfWork.Members.Add(new Member { RodeoId = rodeoId, LastName = "Ng", MemberNumber = 2005, ZensavanPersonId = 92051, CardTypeId = CardTypeIds.JALRANORCard });
                var (team1, team2) = (Team(1), Team(2));
                // This variable holds the header's event entry, not the member, and its id is the
                // one checked at the end.
                var hale = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = heading1, Member = unitOfWork.Members.Single(m => m.RodeoId == rodeoId && m.MemberNumber == 2001), EventTeam = team1, CompetitionPosition = 1, GoPosition = 1 });
                unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = heeling1, Member = new Member { RodeoId = rodeoId, LastName = "Lou", MemberNumber = 2004, CardTypeId = CardTypeIds.JALRANORCard }, EventTeam = team1, CompetitionPosition = 1, GoPosition = 1 });
                // The team in perf 2 has only its heeler drawn.
                var ngEntry = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = heeling2, Member = ng, EventTeam = team2, CompetitionPosition = 1, GoPosition = 1 });
                unitOfWork.SaveChanges();
                // The lone heeler gets its heeling contestant event once the save has set its
                // MemberId.
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, MemberId = ng.MemberId, EventId = EventIds.TRHL, ContestantNumber = 10, GoNumber = 1 });
                unitOfWork.SaveChanges();
                (haleId, ngId, heeling1Id, heading2Id) = (hale.EventEntryId, ngEntry.EventEntryId, heeling1.CompetitionEventId, heading2.CompetitionEventId);
            }

            // The trade is in the heeling event, from the lone perf 2 heeler to member 2001, who
            // holds only a heading entry in perf 1. The expected result trades the perf 2 heeler
            // into perf 1's heeling go and moves the header into perf 2's heading go.
            var trade = new TradeItemModel { IsTeamTrade = true, Description = "Team trade", EventId = EventIds.TRHL.ToZensavanEventId(), OriginalMemberNumber = 2005, OriginalMemberCardTypeId = CardTypeIds.JALRANORCard, OriginalGoNumber = 1, OriginalCompetitionPosition = 1, TradeMemberNumber = 2001, TradeMemberCardTypeId = CardTypeIds.JALRANORCard, TradeGoNumber = 1, TradeCompetitionPosition = 1, TradeTime = DateTime.Now };
            var row = new TurnoutListServiceModel(trade);
            await ApplyAsync(rodeoId, row, 2005, 2001);

            Assert.True(row.ProcessedSuccess, string.Join("; ", row.ProcessedErrorMessages));
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The heeler takes the other heeler's place; the header moves among the headers.
                Assert.Equal(new[] { heeling1Id, heading2Id }, new[] { ngId, haleId }.Select(id => unitOfWork.EventEntries.Single(e => e.EventEntryId == id).CompetitionEventId ?? 0));
            }
        }

        [Fact]
        public async Task ApplyTrade_WithALocalContestantWithoutPersonId_SwapsTheTradedContestants()
        {
            RodeoDownloadTests.SignIn();
            var (rodeoId, entryId) = AddRodeo();
            int localId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // AddRodeo's bareback go is the rodeo's only go, so Single finds it.
                var competitionEvent = unitOfWork.CompetitionEvents.Single(c => c.RodeoId == rodeoId);
                // A contestant added locally has no ZENSAVAN person id.
                var vance = unitOfWork.Members.Add(new Member { RodeoId = rodeoId, LastName = "Vance", MemberNumber = 2002, CardTypeId = CardTypeIds.JALRANORCard });
                // The local contestant holds position 2 in the same go where the seeded contestant
                // holds position 1.
                var local = unitOfWork.EventEntries.Add(new EventEntry { RodeoId = rodeoId, CompetitionEvent = competitionEvent, Member = vance, CompetitionPosition = 2, GoPosition = 2 });
                unitOfWork.SaveChanges();
                // The contestant event needs the MemberId that the save above set.
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeoId, MemberId = vance.MemberId, EventId = EventIds.BB, ContestantNumber = 10, GoNumber = 1 });
                unitOfWork.SaveChanges();
                localId = local.EventEntryId;
            }

            var trade = new TradeItemModel { Description = "Trade", EventId = EventIds.BB.ToZensavanEventId(), OriginalMemberNumber = 2001, OriginalMemberCardTypeId = CardTypeIds.JALRANORCard, OriginalGoNumber = 1, OriginalCompetitionPosition = 1, TradeMemberNumber = 2002, TradeMemberCardTypeId = CardTypeIds.JALRANORCard, TradeGoNumber = 1, TradeCompetitionPosition = 2, TradeTime = DateTime.Now };
            // The trade carries member numbers and sets no person id. ApplyAsync looks both
            // members up by number, so the contestant without a person id can still be matched.
            var row = new TurnoutListServiceModel(trade);
            await ApplyAsync(rodeoId, row, 2001, 2002);

            Assert.True(row.ProcessedSuccess, string.Join("; ", row.ProcessedErrorMessages));
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // The two must swap places: the seeded entry goes from 1 to 2 and the local one
                // from 2 to 1.
                Assert.Equal(new[] { 2, 1 }, new[] { entryId, localId }.Select(id => unitOfWork.EventEntries.Single(e => e.EventEntryId == id).CompetitionPosition));
            }
        }

        [Fact]
        public async Task ApplyRemoval_OfAGoWithoutAnEntry_KeepsTheFeesOfTheEntryStillInTheEvent()
        {
            RodeoDownloadTests.SignIn();
            var (rodeoId, _) = AddRodeo();
            int feeId;
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var hale = unitOfWork.Members.Single(m => m.RodeoId == rodeoId && m.MemberNumber == 2001);
                // The entry fee is tied only to the member and the event, not to a go. The removal
                // from go 2 must therefore leave it unrefunded while the go 1 entry stays.
                var fee = unitOfWork.Fees.Add(new Fee { RodeoId = rodeoId, MemberId = hale.MemberId, EventId = EventIds.BB, FeeCodeId = FeeCodeIds.Entry, Amount = 150m });
                unitOfWork.SaveChanges();
                feeId = fee.FeeId;
            }

            // The office removes the contestant from go 2, where no entry was drawn; the go 1 entry stays.
            var removal = new MoveItemModel { IsDelete = true, Description = "Remove from go 2", EventId = EventIds.BB.ToZensavanEventId(), MemberNumber = 2001, PersonId = 92011, MemberCardTypeId = CardTypeIds.JALRANORCard, OriginalGoNumber = 2, OriginalPerfNumber = 1, MoveTime = DateTime.Now };
            var row = new TurnoutListServiceModel(removal);
            // IsDelete makes the move a removal. It names go 2, where the contestant has no entry,
            // and gives no target place.
            await ApplyAsync(rodeoId, row, removal.MemberNumber);

            Assert.True(row.ProcessedSuccess, string.Join("; ", row.ProcessedErrorMessages));
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                Assert.False(unitOfWork.Fees.Single(f => f.FeeId == feeId).Refunded);
            }
        }

        [Fact]
        public async Task ApplyRemoval_OfAGoWithAScoreButNoRideCode_IsRefusedAndKeepsTheEntry()
        {
            RodeoDownloadTests.SignIn();
            var (rodeoId, entryId) = AddRodeo();
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                var entry = unitOfWork.EventEntries.Single(e => e.EventEntryId == entryId);
                // The ride result scores the entry 80 and gives no ride code. MemberId is nullable
                // on the entry, hence .Value. ApplyAsync loads rides for this member's id, so the
                // service receives this result.
                unitOfWork.Rides.Add(new RideResult { RodeoId = rodeoId, CompetitionEventId = entry.CompetitionEventId, EventEntry = entry, MemberId = entry.MemberId.Value, JudgesSheetNumber = 1, TotalScore = 80m });
                unitOfWork.SaveChanges();
            }

            // The go has been ridden (a score, no ride code), so the office's removal must be turned down.
            var removal = new MoveItemModel { IsDelete = true, Description = "Remove from go 1", EventId = EventIds.BB.ToZensavanEventId(), MemberNumber = 2001, PersonId = 92011, MemberCardTypeId = CardTypeIds.JALRANORCard, OriginalGoNumber = 1, OriginalPerfNumber = 1, MoveTime = DateTime.Now };
            var row = new TurnoutListServiceModel(removal);
            await ApplyAsync(rodeoId, row, removal.MemberNumber);

            // A refused row reports ProcessedSuccess false, and the entry must still exist
            // afterwards.
            Assert.False(row.ProcessedSuccess);
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                Assert.True(unitOfWork.EventEntries.Any(e => e.EventEntryId == entryId));
            }
        }

        /// <summary>
        /// What ApplySelectedList loads up front and hands to the service for one selected row.
        /// </summary>
        private static async Task ApplyAsync(int rodeoId, TurnoutListServiceModel row, params int[] memberNumbers)
        {
            var service = IoC.Get<ITurnoutsAndTradesService>();
            // The list load gives each row its log entry for the rodeo.
            row.AssociatedLogEntry = row.AssociatedLogEntry ?? service.FindAssociatedLogEntry(row, await service.GetProcessLogsByRodeo(rodeoId));
            // A log entry already on the row, as in the download test, is kept; otherwise one is
            // found among the rodeo's logs. Either way, it is pointed at this rodeo before
            // processing.
            row.AssociatedLogEntry.RodeoId = rodeoId;
            // The events returned for a null filter supply the ids used to load the goes, the
            // rides and the event list handed to the service.
            var eventIds = IoC.Get<IEventService>().GetList(null).Select(x => x.EventId).ToList();
            var competitionEvents = await IoC.Get<ICompetitionEventService>().GetByEventRodeo(rodeoId, eventIds);
            var entries = await IoC.Get<IEventEntryService>().GetByCompetitionEvent(competitionEvents.Select(x => x.CompetitionEventId).ToList());
            // Members are looked up by member number at this rodeo, so only the numbers passed in
            // are loaded. The contestant events and rides below cover those members alone.
            var members = await IoC.Get<IContestantService>().GetMembersByMemberNumber(rodeoId, memberNumbers.ToList());
            var memberIds = members.Select(m => m.MemberId).ToList();
            // Marks the row selected and gives it empty message and entry id lists for the service
            // to fill. The tests read these lists afterwards.
            row.IsSelected = true;
            row.ProcessedErrorMessages = new List<string>();
            row.ProcessedSummaryMessages = new List<string>();
            row.ProcessedLocalEventEntryIDs = new List<int>();
            // Contestants come from ApplicationState.ActiveRodeo, which AddRodeo sets, so AddRodeo
            // has to run before this call. Team members, contestant events, rides and process logs
            // are all read at this point, so rows seeded and logs saved earlier in the test are
            // included.
            await service.ProcessTurnoutOrTradeOrMove(rodeoId, row, "Processing " + row.Description, entries, competitionEvents,
                IoC.Get<IContestantService>().GetContestantsAtRodeo(ApplicationState.ActiveRodeo), members,
                await IoC.Get<ITeamService>().GetTeamMembersForRodeo(rodeoId, TeamTypeIds.Event), IoC.Get<IEventService>().GetList(eventIds),
                await IoC.Get<IContestantEventService>().GetByMemberIds(rodeoId, memberIds),
                await IoC.Get<IRideResultService>().GetRidesForContestant(rodeoId, memberIds, eventIds),
                await service.GetProcessLogsByRodeo(rodeoId));
        }

        /// <summary>
        /// The office's list for the rodeo: one doctor release of the rodeo's contestant in go 1.
        /// </summary>
        private static TurnoutTradeListModel TurnoutList()
        {
            // A fixed UTC time: TurnoutTime gets its local equivalent and TurnoutTimeUTC the UTC
            // value itself.
            var time = new DateTime(2024, 9, 1, 15, 30, 0, DateTimeKind.Utc);
            return new TurnoutTradeListModel
            {
                ZensavanId = ZensavanRodeoId,
                RodeoId = ZensavanRodeoId,
                Trades = new List<TradeItemModel>(),
                Moves = new List<MoveItemModel>(),
                Turnouts = new List<TurnoutItemModel>
                {
                    new TurnoutItemModel
                    {
                        // Member number, person id, go 1 and perf 1 match the contestant and go
                        // that AddRodeo seeds. NewTurnoutId is the code the first test expects to
                        // find on the entry afterwards.
                        Description = "Doctor release", EventId = EventIds.BB.ToZensavanEventId(), MemberNumber = 2001, MemberName = "Cy Hale",
                        MemberCardTypeId = CardTypeIds.JALRANORCard, PersonId = 92011, GoNumber = 1, PerfNumber = 1,
                        TurnoutTime = time.ToLocalTime(), TurnoutTimeUTC = time, NewTurnoutId = TurnoutCodeIds.DoctorRelease
                    }
                }
            };
        }

        /// <summary>
        /// A downloaded rodeo with one contestant entered in its bareback go.
        /// </summary>
        private static (int rodeoId, int entryId) AddRodeo()
        {
            using (var unitOfWork = new SecretarySystemUnitOfWork())
            {
                // ZensavanRodeoId ties this local rodeo to the downloaded list and the download
                // request.
                var rodeo = unitOfWork.Rodeos.Add(new Rodeo { RodeoSeasonId = 1, ZensavanRodeoId = ZensavanRodeoId, Name = "Turnout Rodeo", StartDate = new DateTime(2024, 9, 1), EndDate = new DateTime(2024, 9, 2) });
                var competition = unitOfWork.Competitions.Add(new Competition { Rodeo = rodeo, CompetitionType = CompetitionType.Performance, CompetitionNumber = "1", Description = "Perf 1", SequenceNumber = 1, StartDate = new DateTime(2024, 9, 1, 19, 0, 0) });
                var competitionEvent = unitOfWork.CompetitionEvents.Add(new CompetitionEvent { Rodeo = rodeo, Competition = competition, EventId = EventIds.BB, GoNumber = 1, GoType = GoType.LongGo });
                // Saved in stages: the member needs the rodeo's RodeoId and the contestant event
                // needs the member's MemberId, and each key is set only by the save before it.
                unitOfWork.SaveChanges();
                var member = unitOfWork.Members.Add(new Member { RodeoId = rodeo.RodeoId, FirstName = "Cy", LastName = "Hale", MemberNumber = 2001, ZensavanPersonId = 92011, CardTypeId = CardTypeIds.JALRANORCard });
                unitOfWork.SaveChanges();
                unitOfWork.ContestantEvents.Add(new ContestantEvent { RodeoId = rodeo.RodeoId, MemberId = member.MemberId, EventId = EventIds.BB, ContestantNumber = 9, GoNumber = 1 });
                // The entry is first in both competition position and go position, and the apply
                // tests place their other entries around it.
                var entry = unitOfWork.EventEntries.Add(new EventEntry { Rodeo = rodeo, CompetitionEvent = competitionEvent, Member = member, CompetitionPosition = 1, GoPosition = 1 });
                unitOfWork.SaveChanges();
                // ApplyAsync reads the contestants of ApplicationState.ActiveRodeo, so the rodeo
                // seeded here becomes the active one.
                ApplicationState.ActiveRodeo = rodeo;
                return (rodeo.RodeoId, entry.EventEntryId);
            }
        }
    }
}
