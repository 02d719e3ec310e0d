/*
 * Stores, reads and deletes the turnout and trade process log rows for a rodeo through the shared
 * UnitOfWork, and matches incoming records to local contestants, members and event entries.
 * SaveProcessLog is an upsert: it loads the row by id or creates one, copies every field across,
 * then saves. The private finders each try a ZENSAVAN id first and fall back to member number and
 * card type, or to go number and position. GetLogEntityFromTurnoutListModel builds an unsaved log
 * row from a trade item, in the same shape that SaveProcessLog accepts.
 */
using Caliburn.Micro;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.ComponentModel;
using System.Threading;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Newtonsoft.Json.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.IO;
using System.Xml.Serialization;

namespace Jalranor.SecretarySystem.Services
{
    public partial class TurnoutsAndTradesService : ServiceBase, ITurnoutsAndTradesService
    {
        private CancellationTokenSource _cts = null;

        /// <summary>
        /// All collaborators are injected here and held in private properties. Of these, only
        /// EventService is used in this part of the class, by FindEventEntry.
        /// </summary>
        public TurnoutsAndTradesService(
            IFeeMaintenanceService feeMaintenanceService
            , ITeamService teamService
            , ITradeService tradeService
            , IEventService eventService
            , IEventEntryService eventEntryService
            , IEventFeeConfigurationService eventFeeConfigurationService
            , IContestantService contestantService
            , IContestantEventService contestantEventService
            , IApplicationSettingService applicationSettingService
            ,IDownloadApiClient downloadApiClient
            )
        {
            FeeMaintenanceService = feeMaintenanceService;
            TeamService = teamService;
            TradeService = tradeService;
            EventService = eventService;
            EventEntryService = eventEntryService;
            ContestantService = contestantService;
            ContestantEventService = contestantEventService;
            EventFeeConfigurationService = eventFeeConfigurationService;
            ApplicationSettingService = applicationSettingService;
            DownloadApiClient = downloadApiClient;
        }

        private IFeeMaintenanceService FeeMaintenanceService { get; }

        private ITeamService TeamService { get; }
        private ITradeService TradeService { get; }
        private IEventService EventService { get; }
        private IEventEntryService EventEntryService { get; }
        private IEventFeeConfigurationService EventFeeConfigurationService { get; }
        private IContestantService ContestantService { get; }
        private IContestantEventService ContestantEventService { get; }
        private IApplicationSettingService ApplicationSettingService { get; }
        private IDownloadApiClient DownloadApiClient { get; set; }

        /// <summary>
        /// Filters on RodeoId alone and passes noTracking through to AsNoTrackingIf. A rodeo with
        /// no logs yields an empty list rather than null.
        /// </summary>
        public Task<List<TurnoutTradeProcessLog>> GetProcessLogsByRodeo(int rodeoId, bool noTracking)
        {
            return UnitOfWork.TurnoutTradeProcessLogs.Where(x => x.RodeoId == rodeoId).AsNoTrackingIf(noTracking).ToListAsync();
        }

        /// <summary>
        /// Returns true when nothing needed deleting, and false only when loading or saving throws.
        /// The exception is logged and not rethrown, so callers must check the result.
        /// </summary>
        public async Task<bool> DeleteProcessLogsByRodeo(int rodeoId)
        {
            LoggerService.Instance.Audit("Deleting Turnouts Process Logs", rodeoId: rodeoId);

            var success = true;
            try
            {
                var uow = UnitOfWork;
                // Passes false for noTracking so the loaded rows are tracked and can be handed to
                // RemoveRange.
                var existing = await GetProcessLogsByRodeo(rodeoId, false);
                if (existing != null && existing.Any())
                {
                    uow.TurnoutTradeProcessLogs.RemoveRange(existing);
                    await uow.SaveChangesAsync();
                }
            }
            catch (Exception e)
            {
                success = false;
                LoggerService.Instance.Error(LogTaskType.TurnoutTradeProcessLog, e, "Error Deleting Turnouts Process Logs", rodeoId: rodeoId);
            }

            return success;
        }

        /// <summary>
        /// Looks the row up by primary key through FindAsync, which resolves to null when no row
        /// has that id.
        /// </summary>
        public Task<TurnoutTradeProcessLog> GetProcessLog(int turnoutTradeProcessLogId, bool notTracked, bool baseRecordOnly)
        {
            return UnitOfWork.TurnoutTradeProcessLogs.FindAsync(turnoutTradeProcessLogId);
        }

        /// <summary>
        /// An id of zero or less, or an id with no matching row, leads to a new row being created
        /// and added. For example, id 0 inserts a new row, while id 42 updates row 42 if it exists.
        /// The returned object is the tracked entity, not the argument passed in.
        /// </summary>
        public async Task<TurnoutTradeProcessLog> SaveProcessLog(TurnoutTradeProcessLog item)
        {
            LoggerService.Instance.Audit("Saving Turnouts Process Log", item, rodeoId: item.RodeoId);

            var uow = UnitOfWork;

            TurnoutTradeProcessLog newItem = null;
            if (item.TurnoutTradeProcessLogId > 0)
            {
                newItem = await uow.TurnoutTradeProcessLogs.FindAsync(item.TurnoutTradeProcessLogId);
            }

            if (newItem == null)
            {
                // Create is followed by Add so the new entity is tracked for insert when
                // SaveChangesAsync runs.
                newItem = uow.TurnoutTradeProcessLogs.Create();
                uow.TurnoutTradeProcessLogs.Add(newItem);
            }

            // Update
            newItem.RodeoId = item.RodeoId;
            newItem.ActualLegacyDate = item.ActualLegacyDate;
            newItem.ActionType = item.ActionType;
            newItem.Description = item.Description;
            // EventIds.Unknown is stored as null so the log row holds no event rather than a
            // placeholder value.
            newItem.EventId = item.EventId == EventIds.Unknown ? null : item.EventId;
            newItem.IsTeamAction = item.IsTeamAction;
            newItem.Go = item.Go;
            newItem.PerfNumber = item.PerfNumber;
            newItem.PerfDescription = item.PerfDescription;
            newItem.PerfPosition = item.PerfPosition;
            newItem.MemberNumber = item.MemberNumber;
            newItem.MemberPrefix = item.MemberPrefix;
            // Here zero means "not set" and is stored as null. The same mapping is used for every
            // card type id, ZENSAVAN person id, turnout id and team id below.
            newItem.MemberCardTypeId = item.MemberCardTypeId == 0 ? null : item.MemberCardTypeId;
            newItem.MemberContestantNo = item.MemberContestantNo;
            newItem.MemberName = item.MemberName;
            newItem.MemberZensavanPersonId = item.MemberZensavanPersonId == 0 ? null : item.MemberZensavanPersonId;
            newItem.PartnerNumber = item.PartnerNumber;
            newItem.PartnerPrefix = item.PartnerPrefix;
            newItem.PartnerCardTypeId = item.PartnerCardTypeId == 0 ? null : item.PartnerCardTypeId;
            newItem.PartnerContestantNo = item.PartnerContestantNo;
            newItem.PartnerName = item.PartnerName;
            newItem.PartnerZensavanPersonId = item.PartnerZensavanPersonId == 0 ? null : item.PartnerZensavanPersonId;
            newItem.TradeGo = item.TradeGo;
            newItem.TradePerfNumber = item.TradePerfNumber;
            newItem.TradePerfDescription = item.TradePerfDescription;
            newItem.TradePerfPosition = item.TradePerfPosition;
            newItem.TradeMemberNumber = item.TradeMemberNumber;
            newItem.TradeMemberPrefix = item.TradeMemberPrefix;
            newItem.TradeMemberCardTypeId = item.TradeMemberCardTypeId == 0 ? null : item.TradeMemberCardTypeId;
            newItem.TradeMemberContestantNo = item.TradeMemberContestantNo;
            newItem.TradeMemberName = item.TradeMemberName;
            newItem.TradeMemberZensavanPersonId = item.TradeMemberZensavanPersonId == 0 ? null : item.TradeMemberZensavanPersonId;
            newItem.TradePartnerNumber = item.TradePartnerNumber;
            newItem.TradePartnerPrefix = item.TradePartnerPrefix;
            newItem.TradePartnerCardTypeId = item.TradePartnerCardTypeId == 0 ? null : item.TradePartnerCardTypeId;
            newItem.TradePartnerContestantNo = item.TradePartnerContestantNo;
            newItem.TradePartnerName = item.TradePartnerName;
            newItem.TradePartnerZensavanPersonId = item.TradePartnerZensavanPersonId == 0 ? null : item.TradePartnerZensavanPersonId;
            newItem.TurnoutId = item.TurnoutId == 0 ? null : item.TurnoutId;
            newItem.NewTurnoutId = item.NewTurnoutId == 0 ? null : item.NewTurnoutId;
            newItem.TurnoutDateUTC = item.TurnoutDateUTC;
            newItem.PartnerPlanId = item.PartnerPlanId;
            newItem.PartnerPlanDesc = item.PartnerPlanDesc;
            newItem.TeamId = item.TeamId == 0 ? null : item.TeamId;
            newItem.TeamNumber = item.TeamNumber;
            newItem.TradeTeamId = item.TradeTeamId;
            newItem.TradeTeamNumber = item.TradeTeamNumber;
            newItem.FirstViewedDate = item.FirstViewedDate;
            newItem.LastViewedDate = item.LastViewedDate;
            newItem.IsProcessed = item.IsProcessed;
            newItem.ProcessedDate = item.ProcessedDate;
            newItem.IsError = item.IsError;
            newItem.ErrorDate = item.ErrorDate;
            newItem.ErrorResolved = item.ErrorResolved;
            newItem.Error = item.Error;

            // Any save failure is rethrown unchanged with throw, so the caller sees the original
            // exception and stack trace.
            try
            {
                await uow.SaveChangesAsync();
            }
            catch (Exception e)
            {
                e.Message.ToString();
                throw;
            }

            return newItem;
        }

        /// <summary>
        /// Matching happens in two stages. First comes an exact ZENSAVAN person id match. Failing
        /// that, the member is looked up by number and card type, then the contestant whose
        /// Contestant.MemberId equals it is chosen. For example, with person id 0, member number
        /// 1234 and ProcaMember, the first stage is skipped and the match rests on member 1234.
        /// Null is returned when neither stage finds a match.
        /// </summary>
        private RodeoContestantModel FindRodeoContestant(int zensavanPersonId, int memberNumber, CardTypeIds cardTypeId, List<RodeoContestantModel> contestants, List<Member> members)
        {
            // The first attempt matches on ZENSAVAN person id, when one is given (trades pass 0).
            // Contestants without a Contestant record are skipped here.
            RodeoContestantModel rodeoContestant = contestants.FirstOrDefault(x => zensavanPersonId > 0 && x.Contestant != null && x.Contestant.ZensavanPersonId == zensavanPersonId);

            if (rodeoContestant == null)
            {
                // FindMember is given 0 so it skips its own person id check and goes straight to
                // the member number and card type search.
                Member member = FindMember(0, memberNumber, cardTypeId, members);
                if (member != null)
                {
                    rodeoContestant = contestants.FirstOrDefault(x => x.Contestant != null && x.Contestant.MemberId == member.MemberId);
                }
            }

            return rodeoContestant;
        }

        /// <summary>
        /// A positive zensavanPersonId is tried first against Member.ZensavanPersonId. When that
        /// finds nothing, or the id is 0, the search falls back to member number plus card type.
        /// </summary>
        private Member FindMember(int zensavanPersonId, int memberNumber, CardTypeIds cardTypeId, List<Member> members)
        {
            Member result = zensavanPersonId > 0 ? members.FirstOrDefault(x => x.ZensavanPersonId == zensavanPersonId) : null;

            if (result == null)
            {
                var jalranorCardTypeIds = new List<CardTypeIds>() { CardTypeIds.ProcaMember, CardTypeIds.ProcaMemberAndRcaCardholder };
                bool isJalranor = jalranorCardTypeIds.Contains(cardTypeId);
                // The two Jalranor card types count as one group. For example, a number searched
                // with ProcaMember also matches a member holding ProcaMemberAndRcaCardholder with
                // the same number. Any other card type must match exactly. If several members
                // qualify, the first in list order wins.
                result = members.Where(x => x.MemberNumber == memberNumber && (((isJalranor && jalranorCardTypeIds.Contains(x.CardTypeId))) || (!isJalranor && x.CardTypeId == cardTypeId))).ToList().FirstOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Records a failure on the item in three places: a summary line prefixed "DEBUG ERROR: ",
        /// the ProcessedSuccess flag cleared, and the plain message in ProcessedErrorMessages. Only
        /// the error list is created when missing. ProcessedSummaryMessages must already exist on
        /// the item.
        /// </summary>
        private void AddErrorMessageToProcessItem(TurnoutListServiceModel nextItem, string errorMessage)
        {
            nextItem.ProcessedSummaryMessages.Add("DEBUG ERROR: " + errorMessage);
            nextItem.ProcessedSuccess = false;
            if (nextItem.ProcessedErrorMessages == null)
            {
                nextItem.ProcessedErrorMessages = new List<string>();
            }

            nextItem.ProcessedErrorMessages.Add(errorMessage);
        }

        private EventEntry FindEventEntry(int zensavanEventEntryId, int memberId, EventIds eventId, int goNumber, int competitionPosition, List<EventEntry> existingEventEntries, List<CompetitionEvent> compEvents)
        {
            EventEntry eventEntry = null;

            // Lets first try to match on the ZENSAVAN Event Entry Id
            eventEntry = existingEventEntries != null ? existingEventEntries.FirstOrDefault(x => x.ZensavanId > 0 && x.ZensavanId == zensavanEventEntryId) : null;

            // The event id is widened to its mapped child events, so entries filed under any of
            // those events can match.
            var eventIds = EventService.GetMappedChildEvents(eventId);

            if (eventEntry == null)
            {
                // Collects the competition events that belong to those events and run in the
                // requested go. An entry matches only if it sits in one of these.
                List<int> findCompetitionEvents = compEvents.Where(x => eventIds.Contains(x.EventId) && x.GoNumber == goNumber).Select(x => x.CompetitionEventId).ToList() ?? new List<int>();

                // Since we didn't match on the ZENSAVAN Id which has been the more flawed one, lets next look for the competition event
                var evtEntries = existingEventEntries != null ? existingEventEntries.Where(x => x.CompetitionEventId > 0 && findCompetitionEvents.Contains(x.CompetitionEventId.Value) && x.MemberId == memberId) : null;

                // With a position, only an exact position match counts. For example, go 2 and
                // position 3 need an entry at position 3. With position 0, the member's first
                // entry in any matching go 2 event is taken, in list order.
                if (competitionPosition > 0)
                {
                    // Use the competition position if the record has one
                    eventEntry = evtEntries != null ? evtEntries.FirstOrDefault(x => x.CompetitionPosition == competitionPosition) : null;
                }
                else
                {
                    eventEntry = evtEntries != null ? evtEntries.FirstOrDefault() : null;
                }
            }

            return eventEntry;
        }

        /// <summary>
        /// Builds a new, untracked log row describing a trade. Original-side fields come from the
        /// item's Original* values and trade-side fields from its Trade* values. The performance
        /// descriptions come from the caller because the item does not supply them. Nothing is
        /// saved here.
        /// </summary>
        public TurnoutTradeProcessLog GetLogEntityFromTurnoutListModel(TradeItemModel item, string originalPerfDescription, string tradePerfDescription)
        {
            var processLog = new TurnoutTradeProcessLog();

            // DateTime.MinValue on TradeTimeUTC means no time and becomes null. Any other value is
            // converted from UTC to local time.
            processLog.ActualLegacyDate = item.TradeTimeUTC != DateTime.MinValue ? item.TradeTimeUTC.ToLocalTime() : new DateTime?();
            processLog.ActionType = TurnoutTradeProcessLogActionType.Trade;
            processLog.Description = item.Description;
            processLog.EventId = item.EventId.ToEventId();
            processLog.IsTeamAction = item.IsTeamTrade;
            processLog.Go = item.OriginalGoNumber;
            processLog.PerfNumber = item.OriginalPerfNumber;
            processLog.PerfDescription = originalPerfDescription;
            processLog.PerfPosition = item.OriginalCompetitionPosition;
            processLog.MemberNumber = item.OriginalMemberNumber;
            // The prefix is the default member code for the card type, or an empty string when no
            // card type is given. The nullable card type id follows the same rule on the next
            // line, and each of the four member slots repeats the pattern.
            processLog.MemberPrefix = item.OriginalMemberCardTypeId != null ? item.OriginalMemberCardTypeId.Value.GetDefaultMemberCode() : "";
            processLog.MemberCardTypeId = item.OriginalMemberCardTypeId != null ? (int?)item.OriginalMemberCardTypeId : null;
            processLog.MemberContestantNo = item.OriginalContestantNumber;
            processLog.MemberName = item.OriginalMemberName;
            // Person ids are copied as given. A zero here is only turned into null later, when the
            // row goes through SaveProcessLog.
            processLog.MemberZensavanPersonId = item.OriginalPersonId;
            processLog.PartnerNumber = item.OriginalPartnerMemberNumber;
            processLog.PartnerPrefix = item.OriginalPartnerCardTypeId != null ? item.OriginalPartnerCardTypeId.Value.GetDefaultMemberCode() : "";
            processLog.PartnerCardTypeId = item.OriginalPartnerCardTypeId != null ? (int?)item.OriginalPartnerCardTypeId : null;
            processLog.PartnerContestantNo = item.OriginalPartnerContestantNumber;
            processLog.PartnerName = item.OriginalPartnerName;
            processLog.PartnerZensavanPersonId = item.OriginalPartnerPersonId;
            processLog.TradeGo = item.TradeGoNumber;
            processLog.TradePerfNumber = item.TradePerfNumber;
            processLog.TradePerfDescription = tradePerfDescription;
            processLog.TradePerfPosition = item.TradeCompetitionPosition;
            processLog.TradeMemberNumber = item.TradeMemberNumber;
            processLog.TradeMemberPrefix = item.TradeMemberCardTypeId != null ? item.TradeMemberCardTypeId.Value.GetDefaultMemberCode() : "";
            processLog.TradeMemberCardTypeId = item.TradeMemberCardTypeId != null ? (int?)item.TradeMemberCardTypeId : null;
            processLog.TradeMemberContestantNo = item.TradeContestantNumber;
            processLog.TradeMemberName = item.TradeMemberName;
            processLog.TradeMemberZensavanPersonId = item.TradePersonId;
            processLog.TradePartnerNumber = item.TradePartnerMemberNumber;
            processLog.TradePartnerPrefix = item.TradePartnerCardTypeId != null ? item.TradePartnerCardTypeId.Value.GetDefaultMemberCode() : "";
            processLog.TradePartnerCardTypeId = item.TradePartnerCardTypeId != null ? (int?)item.TradePartnerCardTypeId : null;
            processLog.TradePartnerContestantNo = item.TradePartnerContestantNumber;
            processLog.TradePartnerName = item.TradePartnerName;
            processLog.TradePartnerZensavanPersonId = item.TradePartnerPersonId;
            // Fields that only apply to a turnout are left null because this row records a trade.
            processLog.TurnoutId = null;
            processLog.NewTurnoutId = null;
            processLog.TurnoutDateUTC = null;
            processLog.PartnerPlanId = null;
            processLog.PartnerPlanDesc = null;
            processLog.TeamId = item.OriginalTeamId;
            processLog.TeamNumber = item.OriginalTeamNumber;
            processLog.TradeTeamId = item.TradeTeamId;
            processLog.TradeTeamNumber = item.TradeTeamNumber;
            // A new row starts unviewed and unprocessed with no error. A later SaveProcessLog call
            // can set these status fields.
            processLog.FirstViewedDate = null;
            processLog.LastViewedDate = null;
            processLog.IsProcessed = false;
            processLog.ProcessedDate = null;
            processLog.IsError = false;
            processLog.ErrorDate = null;
            processLog.ErrorResolved = false;
            processLog.Error = null;

            return processLog;
        }
    }
}
