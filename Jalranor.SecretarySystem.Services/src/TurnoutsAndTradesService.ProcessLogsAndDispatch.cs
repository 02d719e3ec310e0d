/*
 * Applies turnout, trade and move items from a turnout list to a rodeo's entries and records each
 * result in a TurnoutTradeProcessLog row. ProcessTurnoutOrTradeOrMove picks the handler for the
 * item's kind, then resolves its log row. It takes the row cached on the item from an earlier
 * pass, or FindAssociatedLogEntry builds a sample row from the item and matches it against
 * existing rows by key fields, falling back to the new sample. The saved row is cached back on the
 * item. AddMembers and FindTeamsForMember are helpers for adding contestants and looking up a
 * member's teams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Download.Common;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    public partial class TurnoutsAndTradesService : ServiceBase, ITurnoutsAndTradesService
    {
        /// <summary>
        /// Builds an unsaved log row for a turnout or turnout removal. It serves both as the
        /// candidate key for FindMatchingLogFromSample and as the new row when nothing matches, so
        /// each matched field must be set the same way on every call. The trade side is always
        /// blank and tradePerfDescription is not read.
        /// </summary>
        public TurnoutTradeProcessLog GetLogEntityFromTurnoutListModel(TurnoutItemModel item, string originalPerfDescription, string tradePerfDescription)
        {
            var log = new TurnoutTradeProcessLog();
            // DateTime.MinValue stands for "no time", so it becomes null rather than being shifted
            // to local time; any other UTC value is stored in local time.
            log.ActualLegacyDate = item.TurnoutTimeUTC == DateTime.MinValue ? (DateTime?)null : item.TurnoutTimeUTC.ToLocalTime();
            log.ActionType = item.IsTurnoutRemoval ? TurnoutTradeProcessLogActionType.TurnoutRemoval : TurnoutTradeProcessLogActionType.Turnout;
            log.Description = item.Description;
            log.EventId = item.EventId.ToEventId();
            log.IsTeamAction = false;
            var turnout = (TurnoutItemModel)item;
            log.Go = turnout.GoNumber;
            log.PerfNumber = turnout.PerfNumber;
            log.PerfDescription = originalPerfDescription;
            // Turnouts carry no competition position, so this is fixed at 0 and matching compares
            // on 0.
            log.PerfPosition = 0;
            log.MemberNumber = turnout.MemberNumber;
            log.MemberPrefix = turnout.MemberCardTypeId.GetDefaultMemberCode();
            log.MemberCardTypeId = (int)turnout.MemberCardTypeId;
            log.MemberContestantNo = turnout.ContestantNumber;
            log.MemberName = turnout.MemberName;
            log.MemberZensavanPersonId = turnout.PersonId;
            log.PartnerNumber = turnout.PartnerMemberNumber;
            log.PartnerPrefix = turnout.PartnerCardTypeId.HasValue ? turnout.PartnerCardTypeId.Value.GetDefaultMemberCode() : "";
            log.PartnerCardTypeId = (int?)turnout.PartnerCardTypeId;
            log.PartnerContestantNo = turnout.PartnerContestantNumber;
            log.PartnerName = turnout.PartnerMemberName;
            log.PartnerZensavanPersonId = turnout.PartnerPersonId;
            // A turnout has no trade counterpart, so every Trade* field is 0 or null; the matcher
            // treats null and 0 alike for these.
            log.TradeGo = 0;
            log.TradePerfNumber = 0;
            log.TradePerfDescription = null;
            log.TradePerfPosition = 0;
            log.TradeMemberNumber = null;
            log.TradeMemberPrefix = null;
            log.TradeMemberCardTypeId = null;
            log.TradeMemberContestantNo = null;
            log.TradeMemberName = null;
            log.TradeMemberZensavanPersonId = null;
            log.TradePartnerNumber = null;
            log.TradePartnerPrefix = null;
            log.TradePartnerCardTypeId = null;
            log.TradePartnerContestantNo = null;
            log.TradePartnerName = null;
            log.TradePartnerZensavanPersonId = null;
            // Only one of the two ids is filled: a removal with OriginalTurnoutId 57 gives
            // TurnoutId 57 and NewTurnoutId 0, while a new turnout gives TurnoutId 0 and
            // NewTurnoutId from the model.
            log.TurnoutId = item.IsTurnoutRemoval ? (int?)turnout.OriginalTurnoutId : 0;
            log.NewTurnoutId = item.IsTurnoutRemoval ? 0 : (int?)turnout.NewTurnoutId;
            log.TurnoutDateUTC = item.TurnoutTimeUTC;
            log.PartnerPlanId = (int?)turnout.PartnerPlanId;
            log.PartnerPlanDesc = turnout.PartnerPlanDescription;
            log.TeamId = item.TeamId;
            log.TeamNumber = item.TeamNumber;
            log.TradeTeamId = null;
            log.TradeTeamNumber = null;
            // Viewed, processed and error fields start cleared; ProcessTurnoutOrTradeOrMove fills
            // them after the item is applied.
            log.FirstViewedDate = null;
            log.LastViewedDate = null;
            log.IsProcessed = false;
            log.ProcessedDate = null;
            log.IsError = false;
            log.ErrorDate = null;
            log.ErrorResolved = false;
            log.Error = null;
            return log;
        }

        /// <summary>
        /// Builds an unsaved log row for a move-list item, which may be an add, delete, update or
        /// plain move. Original and trade go, perf and position are copied so the matcher can tell
        /// two moves of the same member apart.
        /// </summary>
        public TurnoutTradeProcessLog GetLogEntityFromTurnoutListModel(MoveItemModel item, string originalPerfDescription,
            string tradePerfDescription)
        {
            var log = new TurnoutTradeProcessLog();
            log.ActualLegacyDate = item.MoveTimeUTC == DateTime.MinValue ? (DateTime?)null : item.MoveTimeUTC.ToLocalTime();
            // Flags are tested in order Add, Delete, Update, so an item with several set takes the
            // first; with none set it is logged as a Move.
            log.ActionType = item.IsAdd ? TurnoutTradeProcessLogActionType.Add : 
                item.IsDelete ? TurnoutTradeProcessLogActionType.Delete
            : item.IsUpdate ? TurnoutTradeProcessLogActionType.Update
                : TurnoutTradeProcessLogActionType.Move;
            log.Description = item.Description;
            log.EventId = item.EventId.ToEventId();
            // Team moves are kept apart from individual ones because IsTeamAction is part of the
            // match key.
            log.IsTeamAction = item.IsTeamMove;
            var move = (MoveItemModel)item;
            log.Go = move.OriginalGoNumber;
            log.PerfNumber = move.OriginalPerfNumber;
            log.PerfDescription = originalPerfDescription;
            log.PerfPosition = move.OriginalCompetitionPosition;
            log.MemberNumber = move.MemberNumber;
            // Unlike turnouts, a move's member card type may be missing, giving an empty prefix
            // and a null card type id.
            log.MemberPrefix = move.MemberCardTypeId.HasValue ? move.MemberCardTypeId.Value.GetDefaultMemberCode() : "";
            log.MemberCardTypeId = (int?)move.MemberCardTypeId;
            log.MemberContestantNo = move.ContestantNumber;
            log.MemberName = move.Name;
            log.MemberZensavanPersonId = move.PersonId;
            log.PartnerNumber = move.PartnerMemberNumber;
            log.PartnerPrefix = move.PartnerCardTypeId.HasValue ? move.PartnerCardTypeId.Value.GetDefaultMemberCode() : "";
            log.PartnerCardTypeId = (int?)move.PartnerCardTypeId;
            log.PartnerContestantNo = move.PartnerContestantNumber;
            log.PartnerName = move.PartnerName;
            log.PartnerZensavanPersonId = move.PartnerPersonId;
            log.TradeGo = move.TradeGoNumber;
            log.TradePerfNumber = move.TradePerfNumber;
            log.TradePerfDescription = tradePerfDescription;
            log.TradePerfPosition = move.TradeCompetitionPosition;
            log.TradeMemberNumber = null;
            log.TradeMemberPrefix = null;
            log.TradeMemberCardTypeId = null;
            log.TradeMemberContestantNo = null;
            log.TradeMemberName = null;
            log.TradeMemberZensavanPersonId = null;
            log.TradePartnerNumber = null;
            log.TradePartnerPrefix = null;
            log.TradePartnerCardTypeId = null;
            log.TradePartnerContestantNo = null;
            log.TradePartnerName = null;
            log.TradePartnerZensavanPersonId = null;
            // Moves do not reference turnout records or partner plans, so these stay null.
            log.TurnoutId = null;
            log.NewTurnoutId = null;
            log.TurnoutDateUTC = null;
            log.PartnerPlanId = null;
            log.PartnerPlanDesc = null;
            log.TeamId = item.TeamId;
            log.TeamNumber = item.TeamNumber;
            log.TradeTeamId = null;
            log.TradeTeamNumber = null;
            log.FirstViewedDate = null;
            log.LastViewedDate = null;
            log.IsProcessed = false;
            log.ProcessedDate = null;
            log.IsError = false;
            log.ErrorDate = null;
            log.ErrorResolved = false;
            log.Error = null;
            return log;
        }

        /// <summary>
        /// Routes a list item to the overload for its kind, testing turnout, then trade, then move.
        /// The first kind whose flag is set and whose item is present wins. Returns null when none
        /// qualifies, not a sample row.
        /// </summary>
        public TurnoutTradeProcessLog FindAssociatedLogEntry(TurnoutListServiceModel nextItem,
            List<TurnoutTradeProcessLog> existingLogEntries)
        {
            if (nextItem.IsTurnout && nextItem.TurnoutItem != null)
            {
                return FindAssociatedLogEntry(nextItem.TurnoutItem, existingLogEntries,
                    nextItem.OriginalPerfDescription, nextItem.TradePerfDescription);
            }
            else if (nextItem.IsTrade && nextItem.TradeItem != null)
            {
                return FindAssociatedLogEntry(nextItem.TradeItem, existingLogEntries,
                    nextItem.OriginalPerfDescription, nextItem.TradePerfDescription);
            }
            else if (nextItem.IsMove && nextItem.MoveItem != null)
            {
                return FindAssociatedLogEntry(nextItem.MoveItem, existingLogEntries,
                    nextItem.OriginalPerfDescription, nextItem.TradePerfDescription);
            }
            return null;
        }

        /// <summary>
        /// Builds a sample row from the move item and returns the matching existing row, or the
        /// unsaved sample itself when none matches.
        /// </summary>
        public TurnoutTradeProcessLog FindAssociatedLogEntry(
            MoveItemModel nextItem,
            List<TurnoutTradeProcessLog> existingLogEntries,
            string originalPerfDescription,
            string tradePerfDescription)
        {
            var sampleLog = GetLogEntityFromTurnoutListModel(nextItem, originalPerfDescription, tradePerfDescription);
            return FindMatchingLogFromSample(sampleLog, existingLogEntries);
        }

        /// <summary>
        /// Same lookup as the move overload, with the sample built from a turnout item.
        /// </summary>
        public TurnoutTradeProcessLog FindAssociatedLogEntry(
            TurnoutItemModel nextItem,
            List<TurnoutTradeProcessLog> existingLogEntries,
            string originalPerfDescription,
            string tradePerfDescription)
        {
            var sampleLog = GetLogEntityFromTurnoutListModel(nextItem, originalPerfDescription, tradePerfDescription);
            return FindMatchingLogFromSample(sampleLog, existingLogEntries);
        }

        /// <summary>
        /// Same lookup as the other overloads, with the sample built from a trade item.
        /// </summary>
        public TurnoutTradeProcessLog FindAssociatedLogEntry(TradeItemModel nextItem,
            List<TurnoutTradeProcessLog> existingLogEntries,
            string originalPerfDescription,
            string tradePerfDescription)
        {
            var sampleLog = GetLogEntityFromTurnoutListModel(nextItem, originalPerfDescription, tradePerfDescription);
            return FindMatchingLogFromSample(sampleLog, existingLogEntries);
        }

        /// <summary>
        /// Returns the first existing row equal to the sample on action type, legacy date, event,
        /// go, team flag, member and partner number and card type, perf number and position, and
        /// trade go, member, perf and position. Descriptions, names and turnout ids are not
        /// compared. With a null or empty list, or no match, the sample is returned so the caller
        /// always gets a row.
        /// </summary>
        private TurnoutTradeProcessLog FindMatchingLogFromSample(TurnoutTradeProcessLog sampleLog,
            List<TurnoutTradeProcessLog> existingLogEntries)
        {
            TurnoutTradeProcessLog matchedLogEntry = null;
            if (existingLogEntries != null)
            {
                foreach (var nextLog in existingLogEntries)
                {
                    if (nextLog.ActionType != sampleLog.ActionType)
                    {
                        continue;
                    }
                    // Nullable fields are compared after mapping null to a default. A stored row
                    // with null EventId therefore matches a sample with EventId 0, and a null date
                    // matches DateTime.MinValue.
                    if ((nextLog.ActualLegacyDate ?? DateTime.MinValue) != (sampleLog.ActualLegacyDate ?? DateTime.MinValue))
                    {
                        continue;
                    }
                    if ((nextLog.EventId ?? 0) != (sampleLog.EventId ?? 0))
                    {
                        continue;
                    }
                    if (nextLog.Go != sampleLog.Go)
                    {
                        continue;
                    }
                    if (nextLog.IsTeamAction != sampleLog.IsTeamAction)
                    {
                        continue;
                    }
                    if ((nextLog.MemberNumber ?? 0) != (sampleLog.MemberNumber ?? 0))
                    {
                        continue;
                    }
                    if ((nextLog.MemberCardTypeId ?? 0) != (sampleLog.MemberCardTypeId ?? 0))
                    {
                        continue;
                    }
                    if ((nextLog.PartnerNumber ?? 0) != (sampleLog.PartnerNumber ?? 0))
                    {
                        continue;
                    }
                    if ((nextLog.PartnerCardTypeId ?? 0) != (sampleLog.PartnerCardTypeId ?? 0))
                    {
                        continue;
                    }
                    if (nextLog.PerfNumber != sampleLog.PerfNumber)
                    {
                        continue;
                    }
                    if (nextLog.PerfPosition != sampleLog.PerfPosition)
                    {
                        continue;
                    }
                    if (nextLog.TradeGo != sampleLog.TradeGo)
                    {
                        continue;
                    }
                    if ((nextLog.TradeMemberNumber ?? 0) != (sampleLog.TradeMemberNumber ?? 0))
                    {
                        continue;
                    }
                    if ((nextLog.TradeMemberCardTypeId ?? 0) != (sampleLog.TradeMemberCardTypeId ?? 0))
                    {
                        continue;
                    }
                    if (nextLog.TradePerfNumber != sampleLog.TradePerfNumber)
                    {
                        continue;
                    }
                    if (nextLog.TradePerfPosition != sampleLog.TradePerfPosition)
                    {
                        continue;
                    }

                    // The first qualifying row wins, so when duplicates exist the list order
                    // decides which one is updated.
                    matchedLogEntry = nextLog;
                    break;
                }
            }
            return matchedLogEntry ?? sampleLog;
        }

        /// <summary>
        /// Applies one list item to the rodeo, then records the outcome on its log row. Each stage
        /// has its own catch, so a failure while applying still gets logged and a failure while
        /// logging is added to the item's messages. ProcessedStart and ProcessedEnd bracket both
        /// stages.
        /// </summary>
        public async Task ProcessTurnoutOrTradeOrMove(int rodeoId,
            TurnoutListServiceModel nextItem,
            string processMsg,
            List<EventEntry> existingEventEntries,
            List<CompetitionEvent> compEvents,
            List<RodeoContestantModel> contestants,
            List<Member> members,
            List<TeamMember> teamMembers,
            List<Event> events,
            List<ContestantEvent> contestantEvents,
            List<RideResult> rideResults,
            List<TurnoutTradeProcessLog> existingLogEntries)
        {

            try
            {
                var baseEventDesc = nextItem.EventDescription.SafeTrim();
                // Goat tying entries use the goat card type; every other event uses the
                // contestant/member card type, and handlers receive this as the default.
                var baseCardTypeId = nextItem.EventId == EventIds.GoatTying ? CardTypeIds.Goat : CardTypeIds.ContestantOrMember;
                // Success starts as true and is re-read after dispatch; the log step below takes
                // whatever value it then holds.
                nextItem.ProcessedSuccess = true;
                nextItem.ProcessedStart = DateTime.Now;
                // Message and entry id lists are created only when missing, so results from
                // earlier calls on the same item are kept and appended to.
                if (nextItem.ProcessedSummaryMessages == null)
                {
                    nextItem.ProcessedSummaryMessages = new List<string>();
                }

                if (nextItem.ProcessedLocalEventEntryIDs == null)
                {
                    nextItem.ProcessedLocalEventEntryIDs = new List<int>();
                }

                nextItem.ProcessedSummaryMessages.Add(processMsg);


                if (nextItem.IsMove)
                {
                    // Move items branch again on the same Add/Delete/Update precedence used for
                    // the log action type. Only add and delete also receive the events, contestant
                    // events and ride results.
                    if (nextItem.MoveItem.IsAdd)
                    {
                        await this.ProcessAdd(rodeoId, nextItem, processMsg, existingEventEntries, compEvents, contestants, members, baseEventDesc, baseCardTypeId, teamMembers, events, contestantEvents, rideResults);
                    }
                    else if (nextItem.MoveItem.IsDelete)
                    {
                        await this.ProcessDelete(rodeoId, nextItem, processMsg, existingEventEntries, compEvents, contestants, members, baseEventDesc, baseCardTypeId, teamMembers, events, contestantEvents, rideResults);
                    }
                    else if (nextItem.MoveItem.IsUpdate)
                    {
                        await this.ProcessUpdate(rodeoId, nextItem, processMsg, existingEventEntries, compEvents, contestants, members, baseEventDesc, baseCardTypeId, teamMembers);
                    }
                    else
                    {
                        await this.ProcessMove(rodeoId, nextItem, processMsg, existingEventEntries, compEvents, contestants, members, baseEventDesc, baseCardTypeId, teamMembers);
                    }
                }
                else if (nextItem.IsTurnout)
                {
                    await this.ProcessTurnout(rodeoId, nextItem, processMsg, existingEventEntries, compEvents, contestants, members, baseEventDesc, baseCardTypeId, teamMembers);
                }
                else if (nextItem.IsTrade)
                {
                    await this.ProcessTrade(rodeoId, nextItem, processMsg, existingEventEntries, compEvents, contestants, members, baseEventDesc, baseCardTypeId, teamMembers);
                }
                else
                {
                    // An item with no recognised kind is recorded as an error rather than thrown,
                    // so the log step still runs.
                    this.AddErrorMessageToProcessItem(nextItem, "Skipped processing " + nextItem.Description + " because it could not be determined if it was a Move, Turnout or Trade");
                }
            }
            catch (Exception ex)
            {
                // A null MoveItem, TurnoutItem or TradeItem on an item flagged with that kind also
                // lands here, since dereferencing it throws.
                this.AddErrorMessageToProcessItem(nextItem, "Skipped processing " + nextItem.Description + " due to error: " + ex.Message);
            }

            // now store any result information in the log table, and if we can match a log entry item to this one then use it
            try
            {
                // A row cached on the item from an earlier pass is reused directly; otherwise
                // matching either finds an existing row or yields a new sample. For an item of no
                // recognised kind the lookup gives null, and the next line's access throws into
                // the catch below.
                var logEntity = nextItem.AssociatedLogEntry ?? this.FindAssociatedLogEntry(nextItem, existingLogEntries);
                // FirstViewedDate is set only once, while LastViewedDate and ProcessedDate move
                // forward on every pass.
                logEntity.FirstViewedDate = logEntity.FirstViewedDate ?? DateTime.Now;
                logEntity.LastViewedDate = DateTime.Now;
                logEntity.IsProcessed = nextItem.ProcessedSuccess;
                logEntity.ProcessedDate = DateTime.Now;
                // A row that was in error becomes resolved if this pass succeeded; the branches
                // below then set the final error state.
                logEntity.ErrorResolved = logEntity.IsError ? nextItem.ProcessedSuccess : false;
                // Team ids and numbers of zero or less are stored as null. For example, TeamId 0
                // becomes null and TeamId 12 stays 12.
                logEntity.TeamId = nextItem.TeamId <= 0 ? (int?)null : nextItem.TeamId;
                logEntity.TeamNumber = nextItem.TeamNumber <= 0 ? (int?)null : nextItem.TeamNumber;
                logEntity.TradeTeamId = nextItem.TradeTeamId <= 0 ? (int?)null : nextItem.TradeTeamId;
                logEntity.TradeTeamNumber = nextItem.TradeTeamNumber <= 0 ? (int?)null : nextItem.TradeTeamNumber;
                if (!nextItem.ProcessedSuccess)
                {
                    // A row already in error keeps its first error date, falling back to now if
                    // that was never set; otherwise the date is now. The message is the item's
                    // first error message, or "Processing Error" when there is none.
                    logEntity.ErrorDate = logEntity.IsError ? logEntity.ErrorDate ?? DateTime.Now : DateTime.Now;
                    logEntity.IsError = true;
                    logEntity.ErrorResolved = false;
                    logEntity.Error = nextItem.ProcessedErrorMessages?.FirstOrDefault() ?? "Processing Error";
                }
                else
                {
                    // On success a prior error is marked resolved with its original date and
                    // message kept, and IsError is cleared.
                    logEntity.ErrorDate = logEntity.IsError ? logEntity.ErrorDate ?? DateTime.Now : DateTime.Now;
                    logEntity.ErrorResolved = logEntity.IsError ? true : false;
                    logEntity.IsError = false;
                    logEntity.Error = logEntity.Error;
                }
                // The saved entity is cached on the item, so reprocessing the same item updates
                // this row instead of matching again.
                var savedEntity = await this.SaveProcessLog(logEntity);
                nextItem.AssociatedLogEntry = savedEntity;
            }
            catch (Exception ex)
            {
                this.AddErrorMessageToProcessItem(nextItem, "Error updating related Log Entry Record for this item: " + ex.Message);
            }
            nextItem.ProcessedEnd = DateTime.Now;
        }


        /// <summary>
        /// Adds one contestant per person model and returns a result holding a sub-result per
        /// person in input order. Contestant numbers and team ids come from parallel lists by
        /// index, defaulting to 0 past their end. For example, three people with numbers [101, 102]
        /// and no team ids get 101, 102 and 0, each with team 0. Overall success holds only if
        /// every add succeeded.
        /// </summary>
        private async Task<DownloadRunnerResult> AddMembers(int rodeoId,
            List<PersonModel> personModels,
            List<int> contestantNumbers,
            List<int> teamIds
        )
        {
            DownloadRunnerResult results = new DownloadRunnerResult();
            results.Success = true;
            results.ResultSet = new List<DownloaderResult>();
            try
            {
                int idx = 0;
                foreach (var mod in personModels)
                {
                    var subResult = new DownloaderResult() { Success = true, ReturnValue = 0, ErrorMessage = string.Empty };
                    try
                    {
                        Member member = null;
                        // Starts from a null member, so a new Member is built from the person
                        // model for this rodeo.
                        member = Jalranor.SecretarySystem.Services.ContestantService.CopyPersonToMember(mod, member, null, rodeoId);
                        int contNum = 0;
                        int teamId = 0;
                        if (idx < contestantNumbers.Count) { contNum = contestantNumbers[idx]; }
                        if (idx < teamIds.Count) { teamId = teamIds[idx]; }
                        var modContestant = new RodeoContestantModel()
                        {
                            RodeoId = rodeoId,
                            Contestant = member,
                            ContestantEventList = new List<Event>(),
                            ContestantNumber = contNum,
                            EventEntryData = new List<EventEntry>(),
                            FeesBalance = 0.0m,
                            TeamId = teamId
                        };

                        var addResult = await this.ContestantService.AddContestant(rodeoId, modContestant);
                        // An add counts as failed when the service returns null or a member
                        // without a positive id, even if nothing was thrown.
                        subResult.Success = addResult != null && addResult.MemberId > 0;
                        if (!subResult.Success)
                        {
                            subResult.ErrorMessage = string.Format("Unknown error adding Contestant with Member #{0}", mod.MemberNumber);
                        }
                    }
                    catch (Exception ex)
                    {
                        subResult.Success = false;
                        subResult.ErrorMessage = ex.Message;
                    }
                    // The index advances after failures too, so later people still line up with
                    // their contestant number and team id.
                    idx++;
                    results.ResultSet.Add(subResult);
                    results.Success = results.Success && subResult.Success;
                }
            }
            catch (Exception exOuter)
            {
                results.Success = false;
                // Reached when the loop itself cannot run, such as a null person list. Any inner
                // exception message is appended on a new line, which is left empty when there is
                // none.
                results.ErrorMessage = exOuter.Message + "\r\n" + exOuter.InnerException?.Message;
            }
            return results;
        }

        /// <summary>
        /// Returns the team ids of every TeamMember row for the member found by person id (0 when
        /// null), member number and card type. Yields an empty list when no member is found, its id
        /// is not positive, or teamMembers is null. A team listed twice for the member appears
        /// twice.
        /// </summary>
        private List<int> FindTeamsForMember(int? personId, int memberNumber, CardTypeIds cardTypeId, List<Member> members, List<TeamMember> teamMembers)
        {
            var retval = new List<int>();
            var foundMember = this.FindMember(personId ?? 0, memberNumber, cardTypeId, members);
            if (foundMember != null && foundMember.MemberId > 0)
            {
                // A null teamMembers list becomes an empty list, so the lookup returns no teams
                // instead of throwing.
                var memberTeamMembers = teamMembers?.Where(x => x.MemberId == foundMember.MemberId)?.ToList() ?? new List<TeamMember>();
                if (memberTeamMembers != null && memberTeamMembers.Any())
                { 
                    retval.AddRange(memberTeamMembers.Select(x => x.TeamId).ToList());
                }
            }
            return retval;
        }

    }
}
