/*
 * Moves selected contestants from one competition event to another within a rodeo, and builds text
 * explaining how a contestant reached a competition event. MoveContestants loads the source and
 * target events, the members' entries in both, their entries across the rodeo and, for same-go
 * moves, ride results. Each source entry with a member is then skipped with a message, moved
 * itself, replaced by moving the member's other entry in the target go, or answered with a new
 * entry. New positions are reserved past the target's current maxima. ExplainAdvancement finds the
 * flow that has the event as its destination and lists the member's standing in each source event
 * of that flow.
 */
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Client.Services.Flow
{
    public class FlowManualOverrideService : IFlowManualOverrideService
    {
        private readonly IEventEntryService _eventEntryService;
        private readonly ICompetitionEventService _competitionEventService;
        private readonly IStandingsService _standingsService;
        private readonly ICompetitionService _competitionService;
        private readonly IRideResultService _rideResultService;

        public FlowManualOverrideService(
            IEventEntryService eventEntryService, 
            ICompetitionEventService competitionEventService, 
            IStandingsService standingsService, 
            ICompetitionService competitionService, 
            IRideResultService rideResultService)
        {
            _eventEntryService = eventEntryService;
            _competitionEventService = competitionEventService;
            _standingsService = standingsService;
            _competitionService = competitionService;
            _rideResultService = rideResultService;
        }

        /// <summary>
        /// Success starts true and is cleared only by an early exit or when no entry was moved. A
        /// given teamId narrows the source, target and rodeo-wide entries to that team, so a
        /// member's entries on other teams are ignored throughout.
        /// </summary>
        public async Task<ServiceResponse> MoveContestants(int rodeoId, List<int> memberIds, int sourceCompetitionEventId, int targetCompetitionEventId, int? teamId = null)
        {
            var response = new ServiceResponse { Success = true };
            if (memberIds == null || !memberIds.Any())
            {
                response.Success = false;
                response.Message = "No contestants selected.";
                return response;
            }

            var targetCE = await _competitionEventService.GetCompetitionEvent(targetCompetitionEventId);
            if (targetCE == null)
            {
                response.Success = false;
                response.Message = "Target competition not found.";
                return response;
            }

            var sourceCE = await _competitionEventService.GetCompetitionEvent(sourceCompetitionEventId);
            if (sourceCE == null)
            {
                response.Success = false;
                response.Message = "Source competition not found.";
                return response;
            }

            // Only the listed members' entries in the source event are loaded, so members not
            // entered there are silently left out of the loop below.
            var sourceEntries = await _eventEntryService.GetByCompetitionEvent(new List<int> { sourceCompetitionEventId }, memberIds, false, false);
            if (teamId.HasValue)
                sourceEntries = sourceEntries.Where(e => e.TeamId == teamId.Value).ToList();

            // This flag picks the strategy: within one go the source entry itself is relocated,
            // while across goes the member's place in the target go is found or created instead.
            bool sameGo = sourceCE.GoNumber == targetCE.GoNumber;
            var targetEntriesForAll = await _eventEntryService.GetByCompetitionEvent(new List<int> { targetCompetitionEventId }, memberIds, true, false);
            if (teamId.HasValue)
                targetEntriesForAll = targetEntriesForAll.Where(e => e.TeamId == teamId.Value).ToList();
            
            // Get results for relevant members in the source competition
            var sourceEntryIds = sourceEntries.Select(e => e.EventEntryId).ToList();
            // Results are only needed by the same-go check, so the lookup is skipped for cross-go
            // moves and an empty list stands in.
            var rideResults = sameGo ? await _rideResultService.GetByEventEntries(sourceEntryIds) : new List<RideResult>();

            var allEntriesForMembers = new List<EventEntry>();
            // One lookup per member collects all their entries in the rodeo up front, so the
            // cross-go branch can find an entry in another performance of the target go without
            // querying inside the main loop.
            foreach (var mId in memberIds)
            {
                var entries = await _eventEntryService.GetEventsForContestant(rodeoId, mId);
                if (teamId.HasValue)
                    entries = entries.Where(e => e.TeamId == teamId.Value).ToList();
                allEntriesForMembers.AddRange(entries);
            }

            int moveCount = 0;
            var errors = new List<string>();
            // Both counters start at the target's current maxima and are incremented before each
            // use, so placed entries append after existing ones; e.g. maxima go 7 and competition
            // 12 give the first placed entry 8 and 13 and the next 9 and 14.
            var (currentMaxGoPos, currentMaxCompPos) = await _eventEntryService.GetMaxPositions(targetCE);

            foreach (var entry in sourceEntries)
            {
                // Falls back to the member id when the Member navigation is not loaded, so
                // messages stay readable.
                var name = entry.Member?.GetName() ?? $"ID {entry.MemberId}";

                // An entry without a member passes every check and performs no change, yet is
                // still counted in moveCount below.
                if (entry.MemberId.HasValue)
                {
                    // Check if member already has an entry in this exact target performance
                    if (targetEntriesForAll.Any(te => te.MemberId == entry.MemberId))
                    {
                        // A member already in the exact target performance is skipped rather than
                        // given a second entry there.
                        errors.Add($"{name} already has an entry in {targetCE.Performance}.");
                        continue;
                    }

                    if (sameGo)
                    {
                        // Same Go: We want to move them to the new performance in the same go.
                        // Check if they already have results in the source performance
                        if (rideResults.Any(rr => rr.EventEntryId == entry.EventEntryId))
                        {
                            // Once a ride is recorded in the source performance, a same-go move
                            // would detach those results from their performance, so the entry
                            // stays.
                            errors.Add($"{name} has results in {sourceCE.Performance} and cannot be moved within the same Go.");
                            continue;
                        }

                        // Existing members in this target were already checked, so the source entry
                        // can be moved. We use increments to reserve new positions.
                        currentMaxGoPos++;
                        currentMaxCompPos++;
                        // The existing entry is reassigned to the target event at the reserved
                        // positions.
                        await _eventEntryService.MoveToPosition(entry, targetCompetitionEventId, currentMaxCompPos, currentMaxGoPos);
                    }
                    else
                    {
                        // Different Go: Check if they have an entry in the target Go already
                        var existingEntryInTargetGo = allEntriesForMembers.FirstOrDefault(e => 
                            e.MemberId == entry.MemberId && 
                            e.CompetitionEvent?.EventId == targetCE.EventId && 
                            e.CompetitionEvent?.GoNumber == targetCE.GoNumber && 
                            e.CompetitionEventId != sourceCompetitionEventId);

                        if (existingEntryInTargetGo != null)
                        {
                            // Check if other entry has results
                            var otherResults = await _rideResultService.GetByEventEntries(new List<int> { existingEntryInTargetGo.EventEntryId });
                            if (otherResults.Any())
                            {
                                errors.Add($"{name} already has results in {existingEntryInTargetGo.CompetitionEvent?.Performance ?? "another performance"} for Go {targetCE.GoNumber} and cannot be moved.");
                                continue;
                            }

                            // Move the existing one
                            currentMaxGoPos++;
                            currentMaxCompPos++;
                            // The member's entry from the other performance is moved into the
                            // target in place of the source entry, which this code leaves where it
                            // is.
                            await _eventEntryService.MoveToPosition(existingEntryInTargetGo, targetCompetitionEventId, currentMaxCompPos, currentMaxGoPos, true);
                        }
                        else
                        {
                            // Add new entry
                            currentMaxGoPos++;
                            currentMaxCompPos++;
                            // The new entry copies rodeo, member and team from the source entry,
                            // and its original positions equal the reserved ones; the source entry
                            // is not removed here.
                            var newEntry = new EventEntry
                            {
                                RodeoId = entry.RodeoId,
                                MemberId = entry.MemberId,
                                CompetitionEventId = targetCompetitionEventId,
                                CompetitionPosition = currentMaxCompPos,
                                GoPosition = currentMaxGoPos,
                                OriginalCompetitionPosition = currentMaxCompPos,
                                OriginalGoPosition = currentMaxGoPos,
                                TeamId = entry.TeamId
                            };
                            await _eventEntryService.AddEventEntry(newEntry, rodeoId);
                        }
                    }
                }
                // Counts every entry that reached this point without being skipped.
                moveCount++;
            }

            // With nothing moved, whether every entry was skipped or none matched, the call fails
            // with the joined skip reasons as its message, which is empty when no source entry
            // matched.
            if (moveCount == 0 && memberIds.Count > 0)
            {
                response.Success = false;
                response.Message = string.Join("\n", errors);
            }
            else if (errors.Any())
            {
                // A partial move still reports success, listing the skipped contestants after the
                // count.
                response.Message = $"Moved {moveCount} contestants. Some were skipped:\n" + string.Join("\n", errors);
            }

            return response;
        }

        public async Task<string> ExplainAdvancement(int rodeoId, int memberId, int competitionEventId)
        {
            var ce = await _competitionEventService.GetCompetitionEvent(competitionEventId);
            if (ce == null) return "Unknown competition event.";

            // Flows are fetched for the rodeo and this event's EventId, and the first one naming
            // this competition event as a destination is used.
            var flow = (await _competitionService.CompetitionFlowsForRodeo(rodeoId, (int)ce.EventId))
                       .FirstOrDefault(f => f.CompetitionEventFlows.Any(cef => cef.CompetitionEventId == competitionEventId && cef.ChildType == EventFlowChildType.Destination));

            if (flow == null)
            {
                return "This step does not have any defined advancement rules from other steps.";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"Advancement Rule: {flow.AdvancementType}");
            // A rule with no positive top count omits the target line.
            if (flow.AdvanceTopN > 0)
                sb.AppendLine($"Target: Top {flow.AdvanceTopN}");

            var sourceCEIds = flow.CompetitionEventFlows.Where(cef => cef.ChildType == EventFlowChildType.Source).Select(s => s.CompetitionEventId).ToList();

            sb.AppendLine("\nStandings in previous steps:");
            foreach (var srcId in sourceCEIds)
            {
                var srcCE = await _competitionEventService.GetCompetitionEvent(srcId);
                // Standings are requested for the single source event, and the member's standing
                // is the first whose contestant events include that member.
                var standings = await _standingsService.GetRodeoEventStandings(rodeoId, new List<EventIds> { srcCE.EventId }, null, null, new List<int> { srcId });
                var myStanding = standings.FirstOrDefault(s => s.ContestantEvents.Any(e => e.MemberId == memberId));
                
                if (myStanding != null)
                {
                    sb.AppendLine($"- {srcCE.Performance}: Rank {myStanding.Place}, Score/Time {myStanding.GoScoreOrTime}");
                }
                else
                {
                    sb.AppendLine($"- {srcCE.Performance}: No result found.");
                }
            }

            return sb.ToString();
        }

        public async Task<string> ExplainEventAdvancement(int rodeoId, int competitionEventId)
        {
            // Passes straight through to the competition service, which builds the whole
            // explanation.
            return await _competitionService.ExplainEventAdvancement(rodeoId, competitionEventId);
        }
    }
}
