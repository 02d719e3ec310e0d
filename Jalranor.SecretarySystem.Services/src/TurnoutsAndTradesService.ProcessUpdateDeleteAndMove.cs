/*
 * Applies deletes, updates and moves of rodeo event entries for one turnout list item at a time,
 * recording outcomes on the item through summary messages, error messages and success flags.
 * ProcessUpdate sets the item's trade fields to its original ones and then runs ProcessMove.
 * ProcessMove finds the member's entry and the target competition event and position, then moves
 * the entry, or its whole team, there. ProcessDelete removes the member's event entry and
 * contestant event record and refunds fees when no other open entry remains. All three share the
 * caller's cached lists (entries, competition events, contestant events), and ProcessDelete
 * removes what it deletes from them so later items in the same batch see current data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services
{
    public partial class TurnoutsAndTradesService  : ServiceBase, ITurnoutsAndTradesService
	{
        /// <summary>
        /// An update is handled as a move whose target is the entry's original performance, go, go
        /// position and competition position, so ProcessMove runs with its destination equal to its
        /// origin.
        /// </summary>
        private async Task ProcessUpdate(int rodeoId, TurnoutListServiceModel nextItem, string processMsg, List<EventEntry> existingEventEntries, List<CompetitionEvent> compEvents, List<RodeoContestantModel> contestants, List<Member> members, string eventString, CardTypeIds defaultCardTypeId, List<TeamMember> teamMembers){
            // These assignments overwrite any trade values already on the MoveItem.
            nextItem.MoveItem.TradeCompetitionPosition = nextItem.MoveItem.OriginalCompetitionPosition;
            nextItem.MoveItem.TradeGoNumber = nextItem.MoveItem.OriginalGoNumber;
            nextItem.MoveItem.TradeGoPosition = nextItem.MoveItem.OriginalGoPosition;
            nextItem.MoveItem.TradePerfNumber = nextItem.MoveItem.OriginalPerfNumber;
            await ProcessMove(rodeoId, nextItem, processMsg, existingEventEntries, compEvents,  contestants,  members,  eventString, defaultCardTypeId, teamMembers);
        }
        
        /// <summary>
        /// Outcomes differ by case: missing data, a started event or a failed delete is recorded
        /// through AddErrorMessageToProcessItem, while a member or record that cannot be found is
        /// recorded as a summary message with ProcessedSuccess set to true.
        /// </summary>
        private async Task ProcessDelete(int rodeoId, TurnoutListServiceModel nextItem, string processMsg, List<EventEntry> existingEventEntries, List<CompetitionEvent> compEvents, List<RodeoContestantModel> contestants, List<Member> members, string eventString, CardTypeIds defaultCardTypeId, List<TeamMember> teamMembers, List<Event> events, List<ContestantEvent> contestantEvents, List<RideResult> rideResults){
            // The item is skipped when it has no MoveItem, or when PersonId, the item's
            // MemberNumber and the MoveItem's MemberNumber are all 0; any one of them being
            // nonzero lets it through.
            if (nextItem.MoveItem == null 
                || ((nextItem.MoveItem.PersonId == 0 && nextItem.MemberNumber == 0 )
                    &&  nextItem.MoveItem.MemberNumber == 0)){
                AddErrorMessageToProcessItem(nextItem, 
                    "Skipped processing "+nextItem.Description+", Removal information such as Member number is missing");
                return;
            }
            
            // Every later filter in this method uses these ids from
            // EventService.GetMappedChildEvents, so records under any of them count as belonging
            // to the item's event.
            var eventIds = EventService.GetMappedChildEvents(nextItem.EventId);
            var relevantCompEventIds = compEvents.Where(x => eventIds.Contains(x.EventId)).Select(x => x.CompetitionEventId).ToList() ?? new List<int>();
            var relevantRideResults = rideResults.Where(x => x.CompetitionEventId.HasValue && relevantCompEventIds.Contains(x.CompetitionEventId.Value)).ToList();
            var relevantRideResultsExist = false;
            // A single result with a ride or a ride code is enough to block the delete, and the
            // user is told to turn the member out instead.
            if (relevantRideResults != null && relevantRideResults.Any()){
                foreach (var rr in relevantRideResults){
                    if (rr.HasRide() || rr.RideCodeId != null){
                        relevantRideResultsExist = true;
                        break;
                    }
                }
            }

            if (relevantRideResultsExist){
                AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, {eventString} appears to have already started, please Turnout Member #{nextItem.MemberNumber} to remove them from Go {nextItem.MoveItem.OriginalGoNumber}" );
                return;
            }
            
            // The member lookup uses the MoveItem's card type and falls back to JALRANORCard,
            // while the contestant lookup below uses the item's CardTypeId.
            var member = FindMember(nextItem.MoveItem.PersonId, nextItem.MemberNumber, nextItem.MoveItem.MemberCardTypeId ?? CardTypeIds.JALRANORCard, members);
            if (member == null){
                nextItem.ProcessedSummaryMessages.Add($"Skipped processing {nextItem.Description}, could not find Member #{nextItem.MemberNumber} to remove from {eventString} Go {nextItem.MoveItem.OriginalGoNumber}" );
                nextItem.ProcessedSuccess = true;
                return;
            }
            
            var contestant = FindRodeoContestant(nextItem.MoveItem.PersonId, nextItem.MemberNumber, nextItem.CardTypeId, contestants, members);
            EventEntry findEventEntry = null;
            var actualEventId = nextItem.EventId;
            // The contestant event is searched separately from the event entry, so either record
            // alone lets the delete go ahead.
            var findContestantEvent = contestantEvents?.FirstOrDefault(x => x.MemberId == member.MemberId && eventIds.Contains(x.EventId.Value));

            // Without a rodeo contestant no event entry is looked up, and only a contestant event
            // can be removed.
            if (contestant != null){
                findEventEntry = FindEventEntry(0,  contestant?.Contestant?.MemberId ?? 0, nextItem.EventId, nextItem.MoveItem.OriginalGoNumber, 0, existingEventEntries: existingEventEntries, compEvents: compEvents);
            }
            if (findEventEntry == null && findContestantEvent == null){
                nextItem.ProcessedSummaryMessages.Add($"Skipped processing {nextItem.Description}, could not find Event Entry or Contestant Event record for Member #{nextItem.MemberNumber} Go {nextItem.MoveItem.OriginalGoNumber}, cannot remove from Event" );
                nextItem.ProcessedSuccess = true;
                return;
            }
            
            // When no entry was found this is 0, so only entries with id 0 are left out of the
            // filter below.
            var findEventEntryId = findEventEntry?.EventEntryId ?? 0;
            // Only open entries count here: those with no turnout code or with
            // TurnoutCodeIds.Unknown, for this rodeo, this member and any of the mapped events.
            var memberEventEntries = existingEventEntries.Where(x => x.RodeoId == rodeoId
                                                                && x.MemberId == member.MemberId
                                                                && eventIds.Contains(x.CompetitionEvent.EventId)
                                                                && x.EventEntryId != findEventEntryId 
                                                                && (x.TurnoutCodeId == null || (x.TurnoutCodeId != null && x.TurnoutCodeId == TurnoutCodeIds.Unknown))).ToList();
            // An empty result means the member has no other open entry in these events, and their
            // fees are refunded below.
            var otherEventEntries = findEventEntry != null
                ? memberEventEntries.Where(x => x.EventEntryId != findEventEntry.EventEntryId).ToList()
                : memberEventEntries;
            
            // Team id and number are taken before the delete; the number comes from EventTeam,
            // else from a team member with the same TeamId, else 0.
            if (findEventEntry != null){
                nextItem.TeamId = findEventEntry?.TeamId ?? 0;
                nextItem.TeamNumber = findEventEntry?.EventTeam?.Number
                                      ?? teamMembers?.FirstOrDefault(x => x.TeamId == nextItem.TeamId)
                                          ?.Team?.Number ?? 0;
                try{
                    // The entry's own event id replaces the item's event id, so the refund below
                    // targets the event the entry actually belonged to.
                    actualEventId = findEventEntry.CompetitionEvent.EventId;
                    await EventEntryService.DeleteEventEntry(findEventEntry, rodeoId);
                    // The entry is removed from the shared cache so later items in the batch
                    // cannot find it again.
                    existingEventEntries.Remove(findEventEntry);
                    nextItem.ProcessedSummaryMessages.Add($"Successfully deleted Event Entry record for {eventString} Member #{member.MemberNumber} Go {nextItem.MoveItem.OriginalGoNumber}");
                }catch (Exception e){
                    AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not Delete Event Entry record for Member #{nextItem.MemberNumber} {eventString} Go {nextItem.MoveItem.OriginalGoNumber}: {e.Message}" );
                    return;
                }
            }
            
            // This runs after any event entry delete, so if it fails the entry stays deleted, the
            // method returns early and no fees are refunded.
            if (findContestantEvent != null){
                try{
                    // The contestant event's EventId replaces the id from the entry only when it
                    // is set.
                    actualEventId = findContestantEvent.EventId ?? actualEventId;
                    await ContestantEventService.Delete(findContestantEvent);
                    existingEventEntries.Remove(findEventEntry);
                    contestantEvents.Remove(findContestantEvent);
                    nextItem.ProcessedSummaryMessages.Add($"Successfully removed Member #{member.MemberNumber} from {eventString}");
                }catch (Exception e){
                    AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not Delete Event Entry record for Member #{nextItem.MemberNumber} {eventString} Go {nextItem.MoveItem.OriginalGoNumber}: {e.Message}" );
                    return;
                }
            }
            
            // If RefundEventFees returns false, or throws, only an error message is added; the
            // deletes above are already done and stay done.
            if (otherEventEntries == null || !otherEventEntries.Any()){
                try{
                    if (await FeeMaintenanceService.RefundEventFees(new RefundEventFeesModel(){MemberId = member.MemberId, RodeoId = rodeoId, EventId = actualEventId, RefundFee = true, TurnoutCodeId = TurnoutCodeIds.Unknown})){
                        nextItem.ProcessedSummaryMessages.Add($"Successfully removed Fees for Member #{member.MemberNumber} for {eventString}" );
                    }else{
                        AddErrorMessageToProcessItem(nextItem, $"Processed {nextItem.Description}, but could not Delete Fees for Member #{nextItem.MemberNumber} for {eventString}, please check their Fees");
                    }
                }catch (Exception e){
                    AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not Delete Fees for Member #{nextItem.MemberNumber} for {eventString} due to Error: {e.Message}, please check their Fees" );
                }
            }
        }

        /// <summary>
        /// Every failure, whether a lookup, section selection or move, ends in an error message and
        /// an early return, and nothing is rethrown to the caller.
        /// </summary>
        private async Task ProcessMove(int rodeoId, TurnoutListServiceModel nextItem, string processMsg, List<EventEntry> existingEventEntries, List<CompetitionEvent> compEvents, List<RodeoContestantModel> contestants, List<Member> members, string eventString, CardTypeIds defaultCardTypeId, List<TeamMember> teamMembers){
            // The name only sets the wording of the messages.
            var actionName = nextItem.MoveItem?.IsUpdate?? false ? "Update" : "Move";
            try{
                // Same missing-data rule as in ProcessDelete: PersonId, the item's MemberNumber
                // and the MoveItem's MemberNumber must not all be 0.
                if (nextItem.MoveItem == null
                    || ((nextItem.MoveItem.PersonId == 0 && nextItem.MemberNumber == 0 )
                        &&  nextItem.MoveItem.MemberNumber == 0)){
                    AddErrorMessageToProcessItem(nextItem, 
                        "Skipped processing "+nextItem.Description+", "+ actionName + " information such as Member number is missing");
                    return;
                }

                // The replacement list is local, so the LINQ queries below run against an empty
                // list rather than on null.
                if (existingEventEntries == null){
                    existingEventEntries = new List<EventEntry>();
                }
                var contestant = FindRodeoContestant(nextItem.MoveItem.PersonId, nextItem.MemberNumber, nextItem.MoveItem.MemberCardTypeId ?? CardTypeIds.JALRANORCard, contestants, members);
                // The entry is matched by the contestant's member id, or 0 when no contestant is
                // found, plus the item's event and the original go number.
                var findEventEntry = FindEventEntry(0,  contestant?.Contestant?.MemberId ?? 0, nextItem.EventId, nextItem.MoveItem.OriginalGoNumber, 0, compEvents: compEvents, existingEventEntries: existingEventEntries);
                // An entry with EventEntryId 0 is treated the same as no entry and is not moved.
                if (findEventEntry == null || findEventEntry.EventEntryId == 0){
                    AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not locate a corresponding Event Entry record for {eventString} Go {nextItem.MoveItem.OriginalGoNumber} Member #{nextItem.MemberNumber}" );
                    return;
                }
                
                nextItem.TeamId = findEventEntry?.TeamId ?? 0;
                nextItem.TeamNumber = findEventEntry?.EventTeam?.Number
                                   ?? teamMembers?.FirstOrDefault(x => x.TeamId == nextItem.TeamId)
                                       ?.Team?.Number ?? 0;
                // Candidates are the target's sections: the entry's own event, the trade go
                // number, and a competition whose CompetitionNumber equals TradePerfNumber as
                // text; for example, 3 matches "3" but not "03".
                var compEvs = compEvents
                           .Where(x =>  x.EventId == findEventEntry.CompetitionEvent.EventId
                                        && x.GoNumber == nextItem.MoveItem.TradeGoNumber 
                                        && x.Competition.CompetitionNumber == nextItem.MoveItem.TradePerfNumber.ToString()).ToList() ?? new List<CompetitionEvent>();
                // The entry's current competition event is preferred when it is a candidate, as in
                // an update; otherwise the first candidate is used.
                var findCompEvent = compEvs.FirstOrDefault(x => x.CompetitionEventId == findEventEntry.CompetitionEventId) ?? compEvs.FirstOrDefault() ;
                var compEventIds = compEvs.Select(x => x.CompetitionEventId).ToList();
                var findGoPosition = nextItem.MoveItem.TradeGoPosition;
                var compEventId = findCompEvent?.CompetitionEventId ?? 0;
                // A competition position of 0 means append to the end: with positions 1, 2 and 5
                // taken it becomes 6, and with none taken it becomes 1.
                if (nextItem.MoveItem.TradeCompetitionPosition == 0){
                    var maxPosition = existingEventEntries
                                         .Where(x=> x.CompetitionEventId.HasValue 
                                                    && compEventIds.Contains(x.CompetitionEventId.Value)
                                                    && x.CompetitionPosition > 0)
                                         .Select(x=>x.CompetitionPosition)
                                         .DefaultIfEmpty(0)
                                         .Max();
                    nextItem.MoveItem.TradeCompetitionPosition = maxPosition + 1;
                }
                // When another entry already holds the target position, the moved entry takes that
                // entry's go position and section.
                var findEventEntryAtPos = existingEventEntries.FirstOrDefault(x=> x.CompetitionEventId.HasValue 
                                                                                  && compEventIds.Contains(x.CompetitionEventId.Value)
                                                                                  && x.CompetitionPosition == nextItem.MoveItem.TradeCompetitionPosition);
                if (findEventEntryAtPos != null){
                    findGoPosition = findEventEntryAtPos.GoPosition;
                    compEventId = findEventEntryAtPos.CompetitionEventId ?? compEventId;
                    findCompEvent = compEvs.FirstOrDefault(x => x.CompetitionEventId == compEventId);
                }

                // If no entry holds the position and there are several sections, FigureOutSections
                // picks the go position and section. When it returns false the item is left
                // without a move.
                if (findEventEntryAtPos == null 
                    && compEvs != null 
                    && compEvs.Count() > 1 ){
                    var foundGoPosition = 0;
                    var foundCompEventId = 0;
                    CompetitionEvent foundCompEvent = null;
                    if (!FigureOutSections(nextItem, nextItem.MoveItem.TradeGoNumber, nextItem.MoveItem.TradeCompetitionPosition, eventString, findEventEntryAtPos, compEvs, existingEventEntries, out foundGoPosition, out foundCompEvent, out foundCompEventId)){
                        return;
                    }
                    findGoPosition = foundGoPosition;
                    findCompEvent = foundCompEvent;
                    compEventId = foundCompEventId;
                }
                // The go position is raised to at least 1 and then written back as
                // TradeGoPosition, which the move below uses.
                if (findGoPosition < 1){
                    findGoPosition = 1;
                }
                if (findGoPosition > 0){
                    nextItem.MoveItem.TradeGoPosition = findGoPosition;
                }

                
                // This happens when there are no candidates, or when the occupying entry's section
                // is not among them.
                if (findCompEvent == null){
                    AddErrorMessageToProcessItem(nextItem, $"Skipped processing {nextItem.Description}, could not locate a corresponding Competition Event record for {eventString} Go {nextItem.MoveItem.OriginalGoNumber} Perf/Slack #{nextItem.MoveItem.TradePerfNumber}" );
                    return;
                }

                try{
                    var entriesToMove = new List<EventEntry>(){findEventEntry};
                    // A team action moves every entry of the found entry's team in its competition
                    // event, found through GetRelatedByTeam; otherwise only the found entry moves.
                    if (nextItem.IsTeamAction){
                        entriesToMove = await EventEntryService.GetRelatedByTeam(rodeoId, findEventEntry.TeamId ?? 0, findEventEntry.CompetitionEventId.Value);
                    }
                    findEventEntry.Copy(true);
                    foreach (var nextEntry in entriesToMove){
                        // Ids are recorded before each move, and only saved entries with a
                        // positive id are recorded.
                        if (nextEntry.EventEntryId > 0){
                            nextItem.ProcessedLocalEventEntryIDs.Add(nextEntry.EventEntryId);
                        }
                        // Each entry moves into its own event's section (a heeler among the
                        // heelers) of the target performance, go and section number.
                        var entryCompEvent = nextEntry.CompetitionEvent.EventId == findCompEvent.EventId ? findCompEvent : compEvents.First(x => x.EventId == nextEntry.CompetitionEvent.EventId && x.CompetitionId == findCompEvent.CompetitionId && x.GoNumber == findCompEvent.GoNumber && x.SectionNumber == findCompEvent.SectionNumber);
                        // Every entry gets the same competition position and go position; the last
                        // argument is true only when the original go number is 1.
                        await EventEntryService.MoveToPosition(nextEntry, entryCompEvent.CompetitionEventId, nextItem.MoveItem.TradeCompetitionPosition, nextItem.MoveItem.TradeGoPosition, nextItem.MoveItem.OriginalGoNumber == 1);
                    }
                }catch (Exception e){
                    AddErrorMessageToProcessItem(nextItem, $"Error performing {actionName}: {e.Message}, processing of this item failed, please check the related Event Entry records" );
                    return;
                }
            }catch (Exception e){
                AddErrorMessageToProcessItem(nextItem, $"Error performing {actionName}: {e.Message}, processing of this item failed, please check the related Event Entry records" );
                return;
            }
        }

    }
}
