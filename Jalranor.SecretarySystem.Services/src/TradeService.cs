/*
 * Moves contestants between draw positions by swapping two event entries, records each swap as a
 * trade history row, reverses a recorded swap, and checks a proposed trade against a set of rule
 * messages. GetDataAndValidateTradeAsync gathers the two entries, the back-to-back flag, Go
 * completion and per-member trade counts into a TradeValidationModel and passes it to
 * ValidateTrade. ValidateTrade returns warnings and fails outright only for a cross-Go trade in a
 * Long Go. Trade and Undo each work through one captured unit of work, refuse riding entries that
 * already have stock, swap the competition event and both position fields, and save the history
 * change and both entry changes in one call. The trade counts used by validation are read back
 * from the history rows that Trade writes and Undo deletes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    public class TradeService : ServiceBase, ITradeService
    {
        /// <summary>
        /// Used only by IsGoComplete to ask whether every ride in a Go is finished.
        /// </summary>
        private IStandingsService StandingsService { get; }

        private IEventEntryService EventEntryService { get; }

        public TradeService(IStandingsService standingsService)
        {
            StandingsService = standingsService;
        }

        /// <summary>
        /// ValidateTrade uses each of these rule texts. Only MessageLongGoTradeBetweenGos becomes
        /// the response Message on a failed result; all the others are added as warnings.
        /// </summary>
        public string MessageMoveFromPerfToSlack
        {
            get
            {
                return
                    "-R2.10.1 - In the 2nd or subsequent Go attempting a trade to an open position which would move a contestant from a perf to a slack.";
            }
        }

        public string MessageTradeToOpenSpot
        {
            get
            {
                return
                    "-R2.10.1 - On 2nd or subsequent Go, do not allow a trade to an open position in the same perf or slack, UNLESS this open position is related to a turnout or drawout(do not display a warning if related to turnout or drawout).";
            }
        }

        public string MessageBackToBack
        {
            get
            {
                return "-R2.10.1 - No 2nd round trades allowed in a back-to-back rodeo.";
            }
        }

        public string MessageMoreThanTwoTradesInSubsequentGos
        {
            get
            {
                return "-R2.10.1 - Contestant limited to TWO 2nd or subsequent go round trades.";
            }
        }

        public string MessageTimedAfterGoComplete
        {
            get
            {
                return
                    "-R2.10.1.1 - Trades for timed events must occur BEFORE the final score in the GO.  In the case of a Split performance(half the perf is one go and the other half is the next go) then it must happen by the end of the previous performance / slack.";
            }
        }

        public string MessageTimedEventsAfterStockDraw
        {
            get
            {
                return "-R2.10.1.2 - Trade Deadline for riding events must be prior to stock draw.";
            }
        }

        public string MessageTradeFirstGo
        {
            get
            {
                return "R2.10.3.2 - Trades for 1st Go must go through PROCOM.";
            }
        }

        public string MessageMoreThanTwoFirstGoTrades
        {
            get
            {
                return "-R2.10.3 - Contestant limited to TWO 1st Go trades.";
            }
        }

        public string MessageLongGoTradeBetweenGos
        {
            get
            {
                return "You cannot trade from one Go to another Go in a Long Go.";
            }
        }

        /// <summary>
        /// Returns every entry in the same rodeo, competition and event except those of memberId
        /// itself, with the member and its card type loaded. These are the entries the member could
        /// swap with.
        /// </summary>
        public ICollection<EventEntry> GetTradeEligibleEntries(
            int rodeoId,
            int competitionId,
            int memberId,
            EventIds? eventId)
        {
            return UnitOfWork
                .EventEntries.Include(e => e.Member)
                .Include(e => e.Member.CardType)
                .Where(
                    e => e.RodeoId == rodeoId && e.CompetitionEvent.CompetitionId == competitionId
                         && e.MemberId != memberId
                         && e.CompetitionEvent.EventId == eventId).ToList();
        }

        public async Task<IEnumerable<Competition>> GetEligibleCompetitions(
            int activeRodeoId,
            CompetitionEvent selectedCompetitionEvt)
        {
            // The Go number is read from the stored competition event rather than from the passed
            // object; First throws when that id is not in the store.
            var goNumber =
                UnitOfWork.CompetitionEvents.First(
                    c => c.CompetitionEventId == selectedCompetitionEvt.CompetitionEventId).GoNumber;
            // Competitions are collected from every competition event of the same rodeo, event and
            // Go number, so the list stays within the selected Go.
            return await UnitOfWork
                       .CompetitionEvents.Where(
                           e => e.RodeoId ==
                                selectedCompetitionEvt.RodeoId && e.GoNumber == goNumber
                                && e.EventId == selectedCompetitionEvt.EventId).Select(e => e.Competition)
                       .ToListAsync();
        }

        public TradeHistory GetTradeHistory(
            int rodeoId,
            int competitionId,
            int memberId,
            EventIds? eventId)
        {
            // Finds the first history row where memberId was the source in this competition and
            // event, or null when there is none. Both competition events are loaded because Undo
            // reads history.SourceCompetitionEvent and history.DestinationCompetitionEvent.
            return UnitOfWork
                .TradeHistories.Include(e => e.DestinationCompetitionEvent)
                .Include(e => e.SourceCompetitionEvent)
                .FirstOrDefault(
                    e => e.RodeoId == rodeoId && e.SourceCompetitionEvent.CompetitionId == competitionId
                         && e.SourceMember.MemberId == memberId
                         && e.SourceCompetitionEvent.EventId == eventId);
        }

        public async Task Trade(
            EventEntry sourceEventEntry,
            CompetitionEvent competitionEvent,
            int secondEventEntryId,
            bool updateOriginalPositions = false)
        {
            try
            {
                var uow = UnitOfWork;
                // Only the id of sourceEventEntry is used. Both entries are reloaded through uow
                // with their competition event, competition and event, so the type checks below
                // can read them and the changes are saved by the same unit of work. A missing id
                // throws ArgumentException.
                var firstEntry = await GetEventEntryByIdAsync(sourceEventEntry.EventEntryId, uow);
                var secondEntry = await GetEventEntryByIdAsync(secondEventEntryId, uow);
                // A riding entry with a StockId on either side stops the trade before anything is
                // added or changed.
                if (firstEntry.CompetitionEvent.Event.EventType == EventType.Riding && firstEntry.StockId.HasValue
                    || secondEntry.CompetitionEvent.Event.EventType == EventType.Riding && secondEntry.StockId.HasValue)
                {
                    throw new ApplicationException("Riding events cannot be traded after Stock Draw.");
                }

                // The history is built before any field changes, so it keeps the pre-trade spots,
                // stock and turnout codes of both sides.
                var history = BuildHistory(firstEntry, secondEntry);
                uow.TradeHistories.Add(history);
                // Snapshot of the first entry taken before its fields are overwritten; the second
                // entry takes its new spot from this copy. Example: first in competition event 10
                // at positions 3/5 and second in 12 at 1/2 end up as first in 12 at 1/2 and second
                // in 10 at 3/5.
                var copiedFirst = firstEntry.Copy<EventEntry, EventEntry>(true);
                firstEntry.CompetitionEventId = secondEntry.CompetitionEventId;
                firstEntry.CompetitionPosition = secondEntry.CompetitionPosition;
                firstEntry.GoPosition = secondEntry.GoPosition;
                // When updateOriginalPositions is set, the new spot also becomes the recorded
                // original spot, so the Original fields no longer show where the entry was first
                // drawn.
                if (updateOriginalPositions)
                {
                    firstEntry.OriginalGoPosition = secondEntry.GoPosition;
                    firstEntry.OriginalCompetitionPosition = secondEntry.CompetitionPosition;
                    firstEntry.OriginalCompetitionEventId = secondEntry.CompetitionEventId;
                }

                secondEntry.CompetitionEventId = copiedFirst.CompetitionEventId;
                secondEntry.CompetitionPosition = copiedFirst.CompetitionPosition;
                secondEntry.GoPosition = copiedFirst.GoPosition;
                if (updateOriginalPositions)
                {
                    secondEntry.OriginalGoPosition = copiedFirst.GoPosition;
                    secondEntry.OriginalCompetitionPosition = copiedFirst.CompetitionPosition;
                    secondEntry.OriginalCompetitionEventId = copiedFirst.CompetitionEventId;
                }

                // One save writes the new history row and both moved entries together.
                await uow.SaveChangesAsync();
            }
            catch (Exception e)
            {
                // The error is logged and rethrown unchanged, so callers still see the original
                // exception.
                LoggerService.Instance.Error(e);
                throw;
            }
        }

        public async Task Undo(TradeHistory history)
        {
            try
            {
                var uow = UnitOfWork;
                // First throws if the history row is no longer in the store.
                var deleteHistory = uow.TradeHistories.First(h => h.TradeHistoryId == history.TradeHistoryId);
                // After a trade, the destination member sits in the source competition event and
                // the source member sits in the destination one, so each member is looked up where
                // the trade put them. Value throws when either member id is null.
                var firstEntry = await GetEventEntryForContestantCompetitionAsync(
                    history.DestinationMemberId.Value,
                    history.SourceCompetitionEvent,
                    uow);
                var secondEntry = await GetEventEntryForContestantCompetitionAsync(
                    history.SourceMemberId.Value,
                    history.DestinationCompetitionEvent,
                    uow);
                if (firstEntry.CompetitionEvent.Event.EventType == EventType.Riding && firstEntry.StockId.HasValue
                    || secondEntry.CompetitionEvent.Event.EventType == EventType.Riding && secondEntry.StockId.HasValue)
                {
                    throw new ApplicationException("Riding events cannot be traded after Stock Draw.");
                }

                // The swap below exchanges the entries' current values rather than writing back
                // the positions stored in the history row, and it leaves the Original fields as
                // they are.
                uow.TradeHistories.Remove(deleteHistory);
                var copiedFirst = firstEntry.Copy<EventEntry, EventEntry>(true);
                firstEntry.CompetitionEventId = secondEntry.CompetitionEventId;
                firstEntry.CompetitionPosition = secondEntry.CompetitionPosition;
                firstEntry.GoPosition = secondEntry.GoPosition;
                secondEntry.CompetitionEventId = copiedFirst.CompetitionEventId;
                secondEntry.CompetitionPosition = copiedFirst.CompetitionPosition;
                secondEntry.GoPosition = copiedFirst.GoPosition;
                // Removing the history row and swapping back are saved together, which also lowers
                // the trade counts that validation reads.
                await uow.SaveChangesAsync();
            }
            catch (Exception e)
            {
                LoggerService.Instance.Error(e);
                throw;
            }
        }

        public async Task<ServiceResponse> GetDataAndValidateTradeAsync(
            int memberId,
            CompetitionEvent competitionEvent,
            int secondEventEntryId,
            bool isDownloadedTradeFromProcom)
        {
            // Both entries are set on the model first; the queries after that read RodeoId,
            // EventId and FirstGoNumber back from the model.
            var uow = UnitOfWork;
            var model = new TradeValidationModel();
            // The second entry is found by id and the first by member and competition event;
            // either lookup throws ArgumentException when nothing matches.
            model.SecondEventEntry = await GetEventEntryByIdAsync(secondEventEntryId, uow);
            model.FirstEventEntry = await GetEventEntryForContestantCompetitionAsync(
                memberId,
                competitionEvent,
                uow);
            model.IsBackToBack =
                await
                uow.EventConfigurations.AnyAsync(
                    c => c.RodeoId == model.RodeoId && c.BackToBack && c.EventId == model.EventId);
            model.IsGoComplete = await IsGoComplete(model.RodeoId, model.EventId, model.FirstGoNumber);
            // Counts are taken for both sides. A null member on the second entry is counted as
            // member 0.
            model.FirstSubsequentGoTradeCount =
                await GetTradeCountForSecondOrGreaterGo(model.RodeoId, memberId, model.EventId);
            model.SecondSubsequentGoTradeCount =
                await
                GetTradeCountForSecondOrGreaterGo(
                    model.RodeoId,
                    model.SecondEventEntry.MemberId.GetValueOrDefault(),
                    model.EventId);
            model.FirstTradeCount = await GetTradeCountForFirstGo(model.RodeoId, memberId, model.EventId);
            model.SecondTradeCount =
                await
                GetTradeCountForFirstGo(
                    model.RodeoId,
                    model.SecondEventEntry.MemberId.GetValueOrDefault(),
                    model.EventId);
            // This flag only affects the first-Go PROCOM warning.
            model.IsDownloadedTradeFromProcom = isDownloadedTradeFromProcom;

            return ValidateTrade(model);
        }

        /// <summary>
        /// Every check after the first only adds a warning, so Success stays true and the caller
        /// receives all applicable warnings together.
        /// </summary>
        public ServiceResponse ValidateTrade(TradeValidationModel model)
        {
            var response = new ServiceResponse()
                               {
                                   Success = true,
                                   WarningMessages = new List<string>(),
                               };

            // Because && binds tighter than ||, this fails only when the two Go numbers differ and
            // the first entry's competition event is a Long Go. The response then carries a
            // message and no warnings.
            if (model == null || model.FirstEventEntry.GoNumber != model.SecondEventEntry.GoNumber
                && model.FirstEventEntry.CompetitionEvent.GoType == GoType.LongGo)
            {
                response.Success = false;
                response.Message = MessageLongGoTradeBetweenGos;
                return response;
            }

            // Only a move from a performance into slack is flagged; slack to performance or
            // same-type moves add nothing here.
            if (model == null || (model.IsSecondOrGreaterGo
                                  && model.FirstEventEntry.CompetitionEvent.Competition.CompetitionType
                                  == CompetitionType.Performance
                                  && model.SecondEventEntry.CompetitionEvent.Competition.CompetitionType
                                  == CompetitionType.Slack))
            {
                response.AddWarning(MessageMoveFromPerfToSlack);
            }

            // Warns when both entries are in the same competition event in a 2nd or later Go,
            // unless the second entry's turnout code is anything other than NotConfirmed; a null
            // turnout code counts as NotConfirmed here.
            if (model == null || (model.IsSecondOrGreaterGo && model.FirstEventEntry.CompetitionEvent.CompetitionEventId
                                  == model.SecondEventEntry.CompetitionEvent.CompetitionEventId
                                  && model.SecondEventEntry.TurnoutCodeId.GetValueOrDefault(TurnoutCodeIds.NotConfirmed)
                                  == TurnoutCodeIds.NotConfirmed))
            {
                response.AddWarning(MessageTradeToOpenSpot);
            }

            if (model == null || (model.IsBackToBack && model.IsSecondOrGreaterGo))
            {
                response.AddWarning(MessageBackToBack);
            }

            // Counts come from history rows where the member was the source. Two earlier trades
            // give 2 > 1, so the warning shows on the third attempt. Trades in which the member
            // was the destination are not counted.
            if (model == null || (model.FirstSubsequentGoTradeCount > 1 || model.SecondSubsequentGoTradeCount > 1))
            {
                response.AddWarning(MessageMoreThanTwoTradesInSubsequentGos);
            }

            // IsGoComplete covers every competition event in the first entry's Go, so a timed
            // trade after the last ride of that Go is warned.
            if (model == null || (model.IsTimedEvent && model.IsGoComplete))
            {
                response.AddWarning(MessageTimedAfterGoComplete);
            }

            // Same threshold as above, applied to trades whose source was in Go 1.
            if (model == null || (model.FirstTradeCount > 1 || model.SecondTradeCount > 1))
            {
                response.AddWarning(MessageMoreThanTwoFirstGoTrades);
            }

            // A first-Go trade is warned unless it arrived as a PROCOM download.
            if (model == null || (!model.IsSecondOrGreaterGo && !model.IsDownloadedTradeFromProcom))
            {
                response.AddWarning(MessageTradeFirstGo);
            }

            // Repeats as a warning the stock-draw rule that Trade enforces by throwing.
            if (model == null || (model.IsRidingEvent && model.HasStock))
            {
                response.AddWarning(MessageTimedEventsAfterStockDraw);
            }

            return response;
        }

        /// <summary>
        /// Competition event, competition and event are loaded because callers read EventType,
        /// GoType and CompetitionType from them.
        /// </summary>
        private static async Task<EventEntry> GetEventEntryByIdAsync(
            int secondEventEntryId,
            ISecretarySystemUnitOfWork uow)
        {
            var entry =
                await
                uow.EventEntries.Include(e => e.CompetitionEvent).Include(e => e.CompetitionEvent.Competition)
                    .Include(e => e.CompetitionEvent.Event)
                    .FirstOrDefaultAsync(e => e.EventEntryId == secondEventEntryId);
            if (entry == null)
            {
                throw new ArgumentException($"Event Entry with ID {secondEventEntryId} was not found.");
            }

            return entry;
        }

        /// <summary>
        /// Matches on competition event id and member. If the member has more than one entry there,
        /// the first match is used.
        /// </summary>
        private static async Task<EventEntry> GetEventEntryForContestantCompetitionAsync(
            int memberId,
            CompetitionEvent competitionEvent,
            ISecretarySystemUnitOfWork uow)
        {
            var entry = await
                        uow.EventEntries.Include(e => e.CompetitionEvent).Include(e => e.CompetitionEvent.Competition)
                            .Include(e => e.CompetitionEvent.Event)
                            .FirstOrDefaultAsync(
                                e => e.CompetitionEventId == competitionEvent.CompetitionEventId
                                     && e.MemberId == memberId);
            if (entry == null)
            {
                throw new ArgumentException("Source Event Entry was not found.");
            }

            return entry;
        }

        /// <summary>
        /// The trade count reads history rows with this member as source, in this rodeo and event,
        /// whose source competition event is Go 1.
        /// </summary>
        private Task<int> GetTradeCountForFirstGo(int rodeoId, int memberId, EventIds eventId)
        {
            return UnitOfWork.TradeHistories.CountAsync(
                h => h.SourceMemberId == memberId && h.RodeoId == rodeoId
                     && h.SourceCompetitionEvent.EventId == eventId && h.SourceCompetitionEvent.GoNumber == 1);
        }

        /// <summary>
        /// Same count for source Go numbers above 1.
        /// </summary>
        private Task<int> GetTradeCountForSecondOrGreaterGo(int rodeoId, int memberId, EventIds eventId)
        {
            return UnitOfWork.TradeHistories.CountAsync(
                h => h.SourceMemberId == memberId && h.RodeoId == rodeoId
                     && h.SourceCompetitionEvent.EventId == eventId && h.SourceCompetitionEvent.GoNumber > 1);
        }

        /// <summary>
        /// Lists the ids of every competition event sharing the rodeo, event and Go number, for
        /// example all performances and slack of Go 2.
        /// </summary>
        private Task<List<int>> GetCompetitionEventIdsForGo(int rodeoId, EventIds eventId, int goNumber)
        {
            return
                UnitOfWork.CompetitionEvents.Where(
                    c => c.RodeoId == rodeoId && c.EventId == eventId && c.GoNumber == goNumber)
                    .Select(c => c.CompetitionEventId).ToListAsync();
        }

        /// <summary>
        /// A Go counts as complete when the standings service reports all rides complete across
        /// those competition event ids.
        /// </summary>
        private async Task<bool> IsGoComplete(int rodeoId, EventIds eventId, int goNumber)
        {
            var ids = await GetCompetitionEventIdsForGo(rodeoId, eventId, goNumber);
            return await StandingsService.AllRidesComplete(ids);
        }

        /// <summary>
        /// The fields ending in 1 hold the first entry's pre-trade values and those ending in 2
        /// hold the second's. The source side is linked by id, while the destination is linked
        /// through the navigation object.
        /// </summary>
        private TradeHistory BuildHistory(EventEntry firstEntry, EventEntry secondEntry)
        {
            return new TradeHistory()
                       {
                           RodeoId = firstEntry.RodeoId,
                           TeamId = firstEntry.TeamId,
                           SourceCompetitionEventId = firstEntry.CompetitionEventId,
                           CompetitionPosition1 = firstEntry.CompetitionPosition,
                           GoPosition1 = firstEntry.GoPosition,
                           SourceMemberId = firstEntry.MemberId,
                           StockId1 = firstEntry.StockId,
                           TurnoutId1 = firstEntry.TurnoutCodeId,
                           DestinationCompetitionEvent = secondEntry.CompetitionEvent,
                           CompetitionPosition2 = secondEntry.CompetitionPosition,
                           GoPosition2 = secondEntry.GoPosition,
                           DestinationMemberId = secondEntry.MemberId,
                           StockId2 = secondEntry.StockId,
                           TurnoutId2 = secondEntry.TurnoutCodeId
                       };
        }
    }
}
