/*
 * Applies downloaded trade and turnout items to the local event entries, and asks the download
 * client how many new turnouts and trades exist since the rodeo's last download. ProcessTrade and
 * ProcessTurnout each take one item and resolve its contestant with FindRodeoContestant and its
 * entry with FindEventEntry from lists loaded beforehand. They record team ids and numbers on the
 * item, then call TradeService, EventEntryService and FeeMaintenanceService. A failed step writes
 * an error to the item through AddErrorMessageToProcessItem and ends that item, while notes and
 * warnings go to its ProcessedSummaryMessages. CheckForNewTurnoutsAndTrades runs the count check
 * on a pool thread under the _cts field, which CancelTurnoutTradeCheck reads and which is cleared
 * when the check returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    public partial class TurnoutsAndTradesService : ServiceBase, ITurnoutsAndTradesService
    {
        /// <summary>
        /// Finds both members' contestants and entries, has TradeService validate the trade, then
        /// swaps the entries one by one, or the whole teams for a team action.
        /// </summary>
        private async Task ProcessTrade(int rodeoId, TurnoutListServiceModel nextItem, string processMsg, List<EventEntry> existingEventEntries, List<CompetitionEvent> compEvents,
            List<RodeoContestantModel> contestants, List<Member> members, string eventString, CardTypeIds defaultCardTypeId, List<TeamMember> teamMembers)
        {
            // A trade needs trade details, a trading member number, and an original member number
            // from either the item or the trade details. If the item number is set but the trade's
            // original number is 0, this check passes, and the lookup below then uses the item number.
            if (nextItem.TradeItem == null || (nextItem.MemberNumber == 0 && nextItem.TradeItem.OriginalMemberNumber == 0) || nextItem.TradeItem.TradeMemberNumber == 0)
            {
                AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, Trade information such as one of the Member numbers is missing");
                return;
            }

            // The first argument is 0 here, where ProcessTurnout passes the turnout's PersonId. An
            // original member number of 0 falls back to the item's MemberNumber, and a missing
            // card type becomes CardTypeIds.Unknown.
            var contestant = FindRodeoContestant(0,
                nextItem.TradeItem.OriginalMemberNumber == 0 ? nextItem.MemberNumber : nextItem.TradeItem.OriginalMemberNumber,
                nextItem.TradeItem.OriginalMemberCardTypeId ?? CardTypeIds.Unknown,
                contestants, members);

            if (contestant == null)
            {
                AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not locate a corresponding Contestant record for Member #{nextItem.TradeItem.OriginalMemberNumber} {nextItem.TradeItem.OriginalMemberName}");
                return;
            }

            var tradingContestant = FindRodeoContestant(0,
                nextItem.TradeItem.TradeMemberNumber,
                nextItem.TradeItem.TradeMemberCardTypeId ?? CardTypeIds.Unknown,
                contestants, members);

            if (tradingContestant == null)
            {
                AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not locate a corresponding Contestant record for Member #{nextItem.TradeItem.TradeMemberNumber} {nextItem.TradeItem.TradeMemberName}");
                return;
            }

            // Both lookups first require the exact go and competition position from the trade. A
            // first argument of 0 is passed here, where ProcessTurnout passes the turnout's
            // EventEntryId.
            var findEventEntry = FindEventEntry(0, contestant?.Contestant?.MemberId ?? 0, nextItem.EventId, nextItem.TradeItem.OriginalGoNumber, nextItem.TradeItem.OriginalCompetitionPosition, existingEventEntries, compEvents);
            var findTradeEventEntry = FindEventEntry(0, tradingContestant?.Contestant?.MemberId ?? 0, nextItem.EventId, nextItem.TradeItem.TradeGoNumber, nextItem.TradeItem.TradeCompetitionPosition, existingEventEntries, compEvents);

            // The retry passes 0 for the position. If the trade says position 3 but the member
            // sits in position 5, the retry returns that entry, the warning reads "was in position
            // 5, not 3", and the trade goes on with it.
            if (findEventEntry == null)
            {
                findEventEntry = FindEventEntry(0, contestant?.Contestant?.MemberId ?? 0, nextItem.EventId, nextItem.TradeItem.OriginalGoNumber, 0, existingEventEntries, compEvents);

                if (findEventEntry != null)
                {
                    nextItem.ProcessedSummaryMessages.Add($"*** Warning: For Go {nextItem.TradeItem.OriginalGoNumber} Member #{nextItem.TradeItem.OriginalMemberNumber} {nextItem.TradeItem.OriginalMemberName} was in position {findEventEntry.CompetitionPosition}, not {nextItem.TradeItem.OriginalCompetitionPosition}");
                }
            }

            // Team ids are set before the entry checks below, so a skipped item still carries
            // them, or 0 when no entry was found. The team number falls back to the teamMembers
            // list by TeamId and then to 0; the trade side below uses only the entry's EventTeam.
            nextItem.TeamId = findEventEntry?.TeamId ?? 0;
            nextItem.TeamNumber = findEventEntry?.EventTeam?.Number ?? teamMembers?.FirstOrDefault(x => x.TeamId == nextItem.TeamId)?.Team?.Number ?? 0;

            if (findTradeEventEntry == null)
            {
                findTradeEventEntry = FindEventEntry(0, tradingContestant?.Contestant?.MemberId ?? 0, nextItem.EventId, nextItem.TradeItem.TradeGoNumber, 0, existingEventEntries, compEvents);

                if (findTradeEventEntry != null)
                {
                    nextItem.ProcessedSummaryMessages.Add($"*** Warning: For Go {nextItem.TradeItem.TradeGoNumber} Member #{nextItem.TradeItem.TradeMemberNumber} {nextItem.TradeItem.TradeMemberName} was in position {findTradeEventEntry.CompetitionPosition}, not {nextItem.TradeItem.TradeCompetitionPosition}");
                }
            }

            nextItem.TradeTeamId = findTradeEventEntry?.TeamId ?? 0;
            nextItem.TradeTeamNumber = findTradeEventEntry?.EventTeam?.Number ?? 0;

            // An entry with an EventEntryId or MemberId of 0 counts as not found, and the item is
            // skipped before any validation or change.
            if (findEventEntry == null || findEventEntry.EventEntryId == 0 || findEventEntry.MemberId == 0)
            {
                AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not locate a corresponding Event Entry record for {eventString} Go {nextItem.TradeItem.OriginalGoNumber} for Member #{nextItem.TradeItem.OriginalMemberNumber} {nextItem.TradeItem.OriginalMemberName}");
                return;
            }

            if (findTradeEventEntry == null || findTradeEventEntry.EventEntryId == 0 || findTradeEventEntry.MemberId == 0)
            {
                AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not locate a corresponding Event Entry record for {eventString} Go {nextItem.TradeItem.TradeGoNumber} for Member #{nextItem.TradeItem.TradeMemberNumber} {nextItem.TradeItem.TradeMemberName}");
                return;
            }

            // Step 1: Is the proposed trade valid?
            ServiceResponse tradeValidResult = await TradeService.GetDataAndValidateTradeAsync((int)findEventEntry.MemberId, findEventEntry.CompetitionEvent, findTradeEventEntry.EventEntryId, true);

            // On failure nothing is changed, and the validation message is written to the item at
            // the end of this method.
            if (tradeValidResult.Success)
            {
                // If there are any warnings, e.g. team sizes will not be the same, then add the messages as additional process messages, then continue and process
                if (tradeValidResult.WarningMessages?.Any() == true)
                {
                    nextItem.ProcessedSummaryMessages.Add("Going to process item with warnings:");

                    foreach (var warning in tradeValidResult.WarningMessages)
                    {
                        nextItem.ProcessedSummaryMessages.Add(warning);
                    }
                }

                // For a single trade each side is just its own entry. For a team action both sides
                // become every entry of their team in their competition event, and a missing
                // TeamId is looked up as 0.
                var eventEntries = new List<EventEntry> { findEventEntry };
                var tradeEventEntries = new List<EventEntry> { findTradeEventEntry };

                if (nextItem.IsTeamAction)
                {
                    eventEntries = await EventEntryService.GetRelatedByTeam(rodeoId, findEventEntry.TeamId ?? 0, (int)findEventEntry.CompetitionEventId);
                    tradeEventEntries = await EventEntryService.GetRelatedByTeam(rodeoId, findTradeEventEntry.TeamId ?? 0, (int)findTradeEventEntry.CompetitionEventId);
                }

                // Take a copy so we can switch the source and destination since move does not guarantee the orders so we get clashses otherwise
                var sourceCopy = findEventEntry.Copy<EventEntry, EventEntry>(true);
                // destCopy keeps the trade entry's original event, position and go position, the
                // target for unpaired source entries. sourceCopy is the target for unpaired trade
                // entries in the second loop.
                var destCopy = findTradeEventEntry.Copy<EventEntry, EventEntry>(true);
                // An unpaired entry goes into its own event's section (a heeler among the heelers)
                // of the other side's performance, go and section number.
                int OwnCompEventId(EventEntry entry, EventEntry slot) => entry.CompetitionEvent.EventId == slot.CompetitionEvent.EventId ? slot.CompetitionEventId ?? 0 : compEvents.First(x => x.EventId == entry.CompetitionEvent.EventId && x.CompetitionId == slot.CompetitionEvent.CompetitionId && x.GoNumber == slot.CompetitionEvent.GoNumber && x.SectionNumber == slot.CompetitionEvent.SectionNumber).CompetitionEventId;

                // Each source entry is paired with the remaining trade entry of its own event (a
                // header with the header, a heeler with the heeler). Each paired trade entry is
                // removed, so each one is used at most once. Source entries left without a
                // partner are moved into the trade entry's original slot, taken from destCopy.
                foreach (var sourceEntry in eventEntries)
                {
                    // Only positive ids are recorded as processed.
                    if (sourceEntry.EventEntryId > 0)
                    {
                        nextItem.ProcessedLocalEventEntryIDs.Add(sourceEntry.EventEntryId);
                    }

                    // Example: a source team of a header and a heeler traded against a team entry
                    // holding only a header. The headers are traded, the heeler finds no partner,
                    // and OwnCompEventId places it in the heeler section matching destCopy's
                    // competition, go and section.
                    var destinationEventEntry = tradeEventEntries.FirstOrDefault(x => x.CompetitionEvent.EventId == sourceEntry.CompetitionEvent.EventId);

                    // If no specific destination entry available to swap with
                    if (destinationEventEntry == null)
                    {
                        try
                        {
                            // The final flag is true only for an original go of 1. The same flag
                            // is passed in every Trade and MoveToPosition call in this method.
                            await EventEntryService.MoveToPosition(sourceEntry, OwnCompEventId(sourceEntry, destCopy), destCopy.CompetitionPosition, destCopy.GoPosition, nextItem.TradeItem.OriginalGoNumber == 1);
                        }
                        catch (Exception ex)
                        {
                            // Returning here leaves any entries already moved or traded in this
                            // loop as they are; nothing in this method reverses them.
                            AddErrorMessageToProcessItem(nextItem, $"Error performing Trade: {ex.Message}, aborted processing of this item");
                            return;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Perform the trade
                            await TradeService.Trade(sourceEntry, sourceEntry.CompetitionEvent, destinationEventEntry.EventEntryId, nextItem.TradeItem.OriginalGoNumber == 1);

                            // Whatever stays in tradeEventEntries after this loop had no source
                            // partner and is moved by the loop below.
                            tradeEventEntries.Remove(destinationEventEntry);
                        }
                        catch (Exception ex)
                        {
                            AddErrorMessageToProcessItem(nextItem, $"Error performing Trade: {ex.Message}, processing of this item failed, please check the related Event Entry records");
                            return;
                        }
                    }
                }

                // Moves the unpaired trade entries into the source entry's original slot from
                // sourceCopy, each in its own event's section. With a single source header and a
                // trade team of header and heeler, the heeler goes into the source's go and
                // section here.
                foreach (var destinationEntry in tradeEventEntries)
                {
                    try
                    {
                        if (destinationEntry.EventEntryId > 0)
                        {
                            nextItem.ProcessedLocalEventEntryIDs.Add(destinationEntry.EventEntryId);
                        }

                        await EventEntryService.MoveToPosition(destinationEntry, OwnCompEventId(destinationEntry, sourceCopy), sourceCopy.CompetitionPosition, sourceCopy.GoPosition, nextItem.TradeItem.OriginalGoNumber == 1);
                    }
                    catch (Exception ex)
                    {
                        // Earlier trades and moves stay applied; the message asks for the related
                        // entries to be checked.
                        AddErrorMessageToProcessItem(nextItem, $"Error performing Trade: {ex.Message}, processing of this item failed, please check the related Event Entry records");
                        return;
                    }
                }
            }
            else
            {
                AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, trade was not valid: {tradeValidResult.Message}");
            }
        }

        /// <summary>
        /// Resolves the contestant and event entry for one turnout item, then clears the entry's
        /// turnout or applies the new one and refunds its event fees.
        /// </summary>
        private async Task ProcessTurnout(int rodeoId, TurnoutListServiceModel nextItem, string processMsg, List<EventEntry> existingEventEntries, List<CompetitionEvent> compEvents,
            List<RodeoContestantModel> contestants, List<Member> members, string eventString, CardTypeIds defaultCardTypeId, List<TeamMember> teamMembers)
        {
            // At least one of the turnout's PersonId, the item's MemberNumber or the turnout's
            // MemberNumber must be nonzero.
            if (nextItem.TurnoutItem == null || (nextItem.TurnoutItem.PersonId == 0 && nextItem.MemberNumber == 0 && nextItem.TurnoutItem.MemberNumber == 0))
            {
                AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, Turnout information such as Member number is missing");
                return;
            }

            // The item's MemberNumber wins over the turnout's when both are set, and a card type
            // of 0 falls back to defaultCardTypeId.
            var contestant = FindRodeoContestant(nextItem.TurnoutItem.PersonId, (nextItem.MemberNumber == 0 ? nextItem.TurnoutItem.MemberNumber : nextItem.MemberNumber), (nextItem.TurnoutItem.MemberCardTypeId == 0 ? defaultCardTypeId : nextItem.TurnoutItem.MemberCardTypeId), contestants, members);

            if (contestant == null)
            {
                AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not locate a corresponding Contestant record for Member #{nextItem.MemberNumber} {nextItem.MemberName}");
                return;
            }

            // The turnout's own EventEntryId is passed to the lookup, with 0 for the position.
            var findEventEntry = FindEventEntry(nextItem.TurnoutItem.EventEntryId, contestant?.Contestant?.MemberId ?? 0, nextItem.EventId, nextItem.TurnoutItem.GoNumber, 0, existingEventEntries, compEvents);

            // An entry with an EventEntryId of 0 also counts as not found.
            if (findEventEntry == null || findEventEntry.EventEntryId == 0)
            {
                AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not locate a corresponding Event Entry record for {eventString} Go {nextItem.TurnoutItem.GoNumber}");
                return;
            }

            // Team id and number are derived as in ProcessTrade, with the same teamMembers
            // fallback.
            nextItem.TeamId = findEventEntry?.TeamId ?? 0;
            nextItem.TeamNumber = findEventEntry?.EventTeam?.Number ?? teamMembers?.FirstOrDefault(x => x.TeamId == nextItem.TeamId)?.Team?.Number ?? 0;

            try
            {
                if (findEventEntry.EventEntryId > 0)
                {
                    nextItem.ProcessedLocalEventEntryIDs.Add(findEventEntry.EventEntryId);
                }

                if (nextItem.TurnoutItem.IsTurnoutRemoval)
                {
                    // ClearTurnouts reports success as a bool; false ends the item with an error.
                    if (await EventEntryService.ClearTurnouts(new List<int> { findEventEntry.EventEntryId }))
                    {
                        nextItem.ProcessedSummaryMessages.Add("Successfully cleared Turnout");
                    }
                    else
                    {
                        AddErrorMessageToProcessItem(nextItem, "Error clearing Turnout, processing of this item failed, please check the related Event Entry records");
                        return;
                    }
                }
                else
                {
                    // A missing NewTurnoutId is sent as 0.
                    var turnoutResult = await EventEntryService.Turnout(findEventEntry.EventEntryId, nextItem.TurnoutItem.NewTurnoutId.GetValueOrDefault());

                    // The refund model is built before the result is checked. Without a
                    // CompetitionEvent its EventId is the enum default and its GoNumber is "0";
                    // the go number is passed as text.
                    var refundModel = new RefundEventFeesModel
                    {
                        RodeoId = rodeoId,
                        MemberId = (int)findEventEntry.MemberId,
                        TurnoutCodeId = nextItem.TurnoutItem.NewTurnoutId.GetValueOrDefault(),
                        EventId = findEventEntry.CompetitionEvent?.EventId ?? default(EventIds),
                        RefundFee = true,
                        GoNumber = findEventEntry.CompetitionEvent?.GoNumber.ToString() ?? "0"
                    };

                    // The fee refund is requested only once the turnout result is confirmed.
                    if (turnoutResult != null && turnoutResult.EventEntryId > 0 && turnoutResult.TurnoutCodeId == nextItem.TurnoutItem.NewTurnoutId)
                    {
                        // The response of RefundEventFees is not inspected here. An exception from
                        // it lands in the catch below after the turnout has already been applied.
                        await FeeMaintenanceService.RefundEventFees(refundModel);

                        nextItem.ProcessedSummaryMessages.Add("Successfully applied Turnout");
                    }
                    else
                    {
                        AddErrorMessageToProcessItem(nextItem, "Error applying Turnout, processing of this item failed, please check the related Event Entry records");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch covers the clear, the turnout, the refund and the record of the
                // processed id.
                AddErrorMessageToProcessItem(nextItem, $"Error performing Turnout: {ex.Message}, processing of this item failed, please check the related Event Entry records");
            }
        }

        /// <summary>
        /// Checking for new turnouts and trades at the ZENSAVAN
        /// </summary>
        /// <param name="zensavanRodeoId">The ZENSAVAN Rodeo Id</param>
        /// <param name="localRodeoId">The local rodeo id</param>
        public async Task<ServiceResponse<TradeCountsModel>> CheckForNewTurnoutsAndTrades(int zensavanRodeoId, int localRodeoId)
        {
            // The response starts as a success with a null Result, and stays that way when the
            // client returns no counts.
            ServiceResponse<TradeCountsModel> countsResponse = new ServiceResponse<TradeCountsModel>()
            {
                Success = true,
                Message = string.Empty,
                Result = null
            };

            try
            {
                // A new token source is made when none exists or the last one was cancelled.
                if (_cts == null || _cts.IsCancellationRequested)
                {
                    _cts = new System.Threading.CancellationTokenSource();
                }

                // The token decides only whether Task.Run starts the delegate, which never checks
                // it. If it is cancelled before the start, awaiting throws and the outer catch
                // marks the response failed.
                await Task.Run(() =>
                {
                    try
                    {
                        // The last download time stored for the local rodeo bounds which turnouts
                        // and trades count as new.
                        var lastDownload = ApplicationSettingService.GetRodeoLastTurnoutTradeListDownload(localRodeoId);

                        var counts = DownloadApiClient.CheckNewTurnoutTradeCounts(zensavanRodeoId, lastDownload);

                        if (counts != null)
                        {
                            countsResponse.Result = counts;
                        }
                    }
                    catch (Exception ex)
                    {
                        countsResponse.Success = false;
                        // The inner exception's message is appended after a line break; the line
                        // is empty when there is none.
                        countsResponse.Message = ex.Message + "\r\n" + ex.InnerException?.Message;
                    }

                }, _cts.Token);
            }
            catch (Exception ex)
            {
                countsResponse.Success = false;
                countsResponse.Message = ex.Message + "\r\n" + ex.InnerException?.Message;
            }
            finally
            {
                // Cleared after every call, so a cancel that comes after this point finds no
                // source and does nothing.
                _cts = null;
            }

            return countsResponse;
        }

        /// <summary>
        /// Cancels the ongoing turnout and trade check
        /// </summary>
        public void CancelTurnoutTradeCheck()
        {
            // Cancels the running check's token source if one exists; any exception from Cancel is
            // ignored.
            try
            {
                if (_cts != null)
                {
                    _cts.Cancel();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
