/*
 * Assigns stock to event entries and reports a result per entry, and keeps the running order of
 * entries consistent when entries are added, moved or renumbered. SetStockIdForEntries checks each
 * requested entry through IsExistingRideForStockAndMember. It then flags entries whose stock is
 * already on other entries of the rodeo, using StockUsedEventEntries, and writes stock and fees
 * only for entries that pass. In the position methods, CompetitionPosition orders entries within
 * one competition event, while GoPosition runs across the competition events that share a go.
 * MoveToPosition saves the moved entry first and then calls ReorderEntriesAfterMove to shift its
 * neighbours by one.
 */
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    public partial class EventEntryService : ServiceBase, IEventEntryService
    {
        /// <summary>
        /// Returns one response per requested id, and the stock is written only to entries whose
        /// result is Success or StockUsed. A null stockId clears the stock from the entries. An
        /// ExistingRide result blocks the update for that entry, but StockUsed is only a warning:
        /// those entries are still updated.
        /// </summary>
        public async Task<List<UpdateStockEventResponse>> SetStockIdForEntries(
            List<int> eventEntryIds,
            int? stockId,
            bool overrideValidation)
        {
            var response = new List<UpdateStockEventResponse>();
            // A null or empty id list returns an empty list without touching the database, fees or
            // stock.
            if (eventEntryIds?.Any() != true)
            {
                return response;
            }

            var uow = UnitOfWork;
            var eventEntries = await uow.EventEntries
                .Where(x => eventEntryIds.Contains(x.EventEntryId)).ToListAsync();

            if (!overrideValidation)
            {
                var memberIds = eventEntries.Select(e => e.MemberId).Distinct();
                // Produces one Success or ExistingRide response per id, in the order of
                // eventEntryIds.
                response = await IsExistingRideForStockAndMember(eventEntryIds, stockId, memberIds);

                // See if any of the event entries are already attached to other stock. If so, return stock used
                var rodeoId = eventEntries.First().RodeoId;
                var updatedIds = response.Where(r => r.Result == StockEventResultType.Success).Select(r => r.ItemId).ToList();
                // Only ids that passed the ride check are excluded, so the stock-used query looks
                // at every other entry in the rodeo that already carries this stock.
                var stockUsedEventEntries = await StockUsedEventEntries(updatedIds, rodeoId, stockId);

                // If any other entry uses the stock, every still-successful response is downgraded
                // to StockUsed. All of them report the go and competition number of the first
                // conflicting entry, not a per-entry match.
                if (stockUsedEventEntries.Any())
                {
                    foreach (var updateStockEventResponse in response
                        .Where(r => r.Result == StockEventResultType.Success))
                    {
                        updateStockEventResponse.Result = StockEventResultType.StockUsed;
                        var eEntry = stockUsedEventEntries.First();
                        updateStockEventResponse.GoNumber = eEntry.CompetitionEvent.GoNumber;
                        // Reading CompetitionEvent.Competition here relies on the Include calls in
                        // StockUsedEventEntries.
                        updateStockEventResponse.CompetitionNumber = eEntry.CompetitionEvent.Competition.CompetitionNumber;
                    }
                }
            }
            else
            {
                // With validation overridden, every id counts as Success, including ids that match
                // no loaded entry; those ids simply receive no update below.
                response = eventEntryIds.Select(id => new UpdateStockEventResponse
                {
                    ItemId = id,
                    Result = StockEventResultType.Success,
                }).ToList();
            }

            // StockUsed is included on purpose, so a stock already in use elsewhere still gets
            // assigned.
            var ids = response.Where(r => r.Result == StockEventResultType.Success || r.Result == StockEventResultType.StockUsed).Select(r => r.ItemId);
            var successUpdate = eventEntries.Where(e => ids.Contains(e.EventEntryId)).ToList();

            if (successUpdate.Any())
            {
                // The fee service runs before StockId is overwritten, so it still sees each
                // entry's previous stock. The flag is true when stock is being removed.
                await FeeMaintenanceService.AddStockFeeForShortGosAsync(successUpdate, !stockId.HasValue);
                successUpdate.ForEach(x => x.StockId = stockId);
                // Fee changes and the new StockId are saved together in this single
                // SaveChangesAsync on the shared unit of work.
                await uow.SaveChangesAsync();
            }

            return response;
        }

        /// <summary>
        /// Returns the entries in the same rodeo that already hold stockId, excluding the given
        /// ids, with CompetitionEvent and its Competition eagerly loaded. A null stockId returns an
        /// empty list without querying.
        /// </summary>
        private async Task<List<EventEntry>> StockUsedEventEntries(List<int> eventEntryIds, int rodeoId, int? stockId)
        {
            var result = new List<EventEntry>();
            if (stockId.HasValue)
            {
                result = await UnitOfWork.EventEntries.AsQueryable()
                    .Include(nameof(CompetitionEvent))
                    .Include($"{nameof(CompetitionEvent)}.{nameof(Competition)}")
                    .Where(e => e.RodeoId == rodeoId && e.StockId == stockId && !eventEntryIds.Contains(e.EventEntryId))
                    .ToListAsync();
            }

            return result;
        }

        private async Task<List<UpdateStockEventResponse>> IsExistingRideForStockAndMember(
            List<int> eventEntryIds,
            int? stockId,
            IEnumerable<int?> memberIds)
        {
            var response = new List<UpdateStockEventResponse>();
            try
            {
                // Loads other entries (not among the requested ids) that already have this stock
                // and belong to one of the members. The stockId != null term makes the result
                // empty when stock is being cleared, so clearing never yields ExistingRide.
                var data = await UnitOfWork.EventEntries
                    .Where(e => stockId != null
                        && e.StockId == stockId
                        && memberIds.Contains(e.MemberId)
                        && !eventEntryIds.Contains(e.EventEntryId))
                    .ToListAsync();

                var updateEntries = await UnitOfWork.EventEntries
                    .Where(e => eventEntryIds.Contains(e.EventEntryId))
                    .ToListAsync();

                // Iterates the requested ids rather than the loaded entries, so an id with no
                // matching entry still gets a Success response. A duplicated id gets one response
                // per occurrence.
                foreach (var eventEntryId in eventEntryIds)
                {
                    var currentEntryResponse = new UpdateStockEventResponse
                    {
                        ItemId = eventEntryId,
                        Result = StockEventResultType.Success
                    };

                    var memberEntry = updateEntries
                        .FirstOrDefault(e => e.EventEntryId == eventEntryId && memberIds.Contains(e.MemberId));

                    if (memberEntry != null)
                    {
                        // A conflict means the same member already rides this stock in the same
                        // event. Example: member 7 requests stock 12 for event 3 while another
                        // entry of member 7 in event 3 already has stock 12, giving ExistingRide.
                        var existingEntry = data.FirstOrDefault(d =>
                            d.MemberId == memberEntry.MemberId &&
                            d.EventId == memberEntry.EventId);

                        if (existingEntry != null)
                        {
                            currentEntryResponse.Result = StockEventResultType.ExistingRide;
                            // Go and competition numbers are filled only when these navigations
                            // are available on the loaded entry, because this query has no
                            // Include.
                            if (existingEntry.CompetitionEvent != null)
                            {
                                currentEntryResponse.GoNumber = existingEntry.CompetitionEvent.GoNumber;
                                if (existingEntry.CompetitionEvent.Competition != null)
                                {
                                    currentEntryResponse.CompetitionNumber =
                                        existingEntry.CompetitionEvent.Competition.CompetitionNumber;
                                }
                            }
                        }
                    }

                    response.Add(currentEntryResponse);
                }
            }
            catch (Exception e)
            {
                // The exception is written to the console and rethrown unchanged, so callers still
                // see the failure.
                Console.WriteLine(e);
                throw;
            }

            return response;
        }

        #region Updating Positions

        /// <summary>
        /// Sets only CompetitionPosition on one entry. GoPosition and the other entries are left as
        /// they are, and an unknown id does nothing.
        /// </summary>
        public async Task UpdatePosition(int eventEntryId, int position)
        {
            LoggerService.Instance.Audit($"Updating position for evententryId {eventEntryId} to position {position}");
            var uow = UnitOfWork;
            var eventEntry = await uow.EventEntries.FirstOrDefaultAsync(e => e.EventEntryId == eventEntryId);
            if (eventEntry != null)
            {
                eventEntry.CompetitionPosition = position;
                await uow.SaveChangesAsync();
            }
        }

        public async Task MoveToPosition(
            EventEntry movingEntry,
            int competitionEventId,
            int competitionPosition,
            int goPosition,
            bool updateOriginalPositions)
        {
            try
            {
                LoggerService.Instance.Audit($"Updating position for evententryId {movingEntry.EventEntryId} to position {competitionPosition}");
                var uow = UnitOfWork;
                // The unit keeps the entries it has loaded, so movingEntry can be the very entry
                // changed below; its slot before the move is kept apart for the reorders.
                movingEntry = new EventEntry { EventEntryId = movingEntry.EventEntryId, RodeoId = movingEntry.RodeoId, CompetitionEventId = movingEntry.CompetitionEventId, CompetitionPosition = movingEntry.CompetitionPosition, GoPosition = movingEntry.GoPosition };
                var eventEntry = await uow.EventEntries.FirstOrDefaultAsync(e => e.EventEntryId == movingEntry.EventEntryId);
                if (eventEntry != null)
                {
                    // A null previous competition event becomes 0 here, so
                    // OriginalCompetitionEventId falls back to the destination event.
                    var originalCompEventId = movingEntry.CompetitionEventId ?? 0;
                    eventEntry.CompetitionEventId = competitionEventId;
                    eventEntry.CompetitionPosition = competitionPosition;
                    eventEntry.GoPosition = goPosition;
                    if (updateOriginalPositions)
                    {
                        // The original positions are reset to the new slot, but
                        // OriginalCompetitionEventId keeps the event the entry came from.
                        eventEntry.OriginalCompetitionPosition = competitionPosition;
                        eventEntry.OriginalGoPosition = goPosition;
                        eventEntry.OriginalCompetitionEventId =
                            originalCompEventId == 0 ? competitionEventId : originalCompEventId;
                    }

                    // Saved before reordering, because ReorderEntriesAfterMove queries the entries
                    // again. The mover is skipped there by id.
                    await uow.SaveChangesAsync();
                    // Compared against the snapshot, because eventEntry may already hold the new
                    // event id.
                    if (competitionEventId != movingEntry.CompetitionEventId)
                    {
                        // Closes the gap in the old event: a destination of int.MaxValue shifts
                        // every entry at or after the old position down by one.
                        await ReorderEntriesAfterMove(
                            movingEntry.RodeoId,
                            movingEntry.CompetitionEventId,
                            movingEntry.EventEntryId,
                            movingEntry.CompetitionPosition,
                            movingEntry.GoPosition,
                            int.MaxValue,
                            int.MaxValue);
                        // Opens a slot in the new event: a start of int.MaxValue shifts every
                        // entry at or after the new position up by one.
                        await ReorderEntriesAfterMove(
                            eventEntry.RodeoId,
                            eventEntry.CompetitionEventId,
                            eventEntry.EventEntryId,
                            int.MaxValue,
                            int.MaxValue,
                            eventEntry.CompetitionPosition,
                            eventEntry.GoPosition);
                    }
                    else
                    {
                        // Within one event, only the entries between the old and new positions
                        // shift. If both positions are equal, nothing moves.
                        await ReorderEntriesAfterMove(
                            eventEntry.RodeoId,
                            eventEntry.CompetitionEventId,
                            eventEntry.EventEntryId,
                            movingEntry.CompetitionPosition,
                            movingEntry.GoPosition,
                            eventEntry.CompetitionPosition,
                            eventEntry.GoPosition);
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged and rethrown, so a failed reorder still surfaces to the
                // caller even though the moved entry may already be saved.
                LoggerService.Instance.Error(e);
                throw;
            }
        }

        public async Task<(int MaxGoPos, int MaxCompPos)> GetMaxPositions(CompetitionEvent compEvent)
        {
            var uow = UnitOfWork;

            // Returns 0 for a null event, and also when the event has no entries, because
            // FirstOrDefaultAsync yields the default 0.
            var maxCompPos = compEvent == null ? 0
                : await uow.EventEntries
                    .Where(m => m.RodeoId == compEvent.RodeoId
                        && m.CompetitionEventId == compEvent.CompetitionEventId)
                    .OrderByDescending(m => m.CompetitionPosition).Select(m => m.CompetitionPosition).FirstOrDefaultAsync();

            // The go maximum spans every entry in the rodeo whose competition event has the same
            // go number, event and competition type. It reads compEvent.Competition, so that must
            // be set on the argument.
            var maxGoPos = compEvent == null ? 0
                : await uow.EventEntries.Where(m => m.RodeoId == compEvent.RodeoId
                    && m.CompetitionEvent.GoNumber == compEvent.GoNumber
                    && m.CompetitionEvent.EventId == compEvent.EventId
                    && m.CompetitionEvent.Competition.CompetitionType == compEvent.Competition.CompetitionType)
                    .OrderByDescending(m => m.GoPosition).Select(m => m.GoPosition).FirstOrDefaultAsync();

            return (maxGoPos, maxCompPos);
        }

        /// <summary>
        /// competitionEventId must have a value and match an existing competition event; tmpce is
        /// dereferenced without a check. Returns the save task without awaiting it.
        /// </summary>
        public Task ReorderEntriesOnAdd(
            int rodeoId,
            int? competitionEventId,
            List<int> excludeEventEntryIds,
            int startCompetitionPosition,
            int startGoPosition,
            bool increment)
        {
            var uow = UnitOfWork;
            var tmpce = uow.CompetitionEvents.Where(w => w.CompetitionEventId == competitionEventId.Value).FirstOrDefault();
            // Collects every competition event of the same go number and event in this rodeo,
            // because go positions run across all of them.
            var compEvtIds = uow
                .CompetitionEvents
                .Where(w => w.GoNumber == tmpce.GoNumber
                         && w.EventId == tmpce.EventId
                         && w.RodeoId == rodeoId)
                .Select(i => i.CompetitionEventId).ToList();

            var data = uow.EventEntries
                 .Where(e => e.RodeoId == rodeoId
                            && compEvtIds.Contains(e.CompetitionEventId.Value));

            foreach (var evtEnt in data)
            {
                // Excluded ids, usually the entries being added or removed, and entries without a
                // member are left untouched.
                if (!excludeEventEntryIds.Contains(evtEnt.EventEntryId) && evtEnt.MemberId != null)
                {
                    // Competition positions shift only inside the target event, while go positions
                    // shift across the whole go. Example: adding at competition position 3 and go
                    // position 8 moves entries at positions 3 and 4 to 4 and 5, and every go
                    // position of 8 or more in the go up by one.
                    if (evtEnt.CompetitionEventId == competitionEventId && evtEnt.CompetitionPosition >= startCompetitionPosition)
                    {
                        // increment true makes room for an added entry; false closes the gap left
                        // by a removed one.
                        evtEnt.CompetitionPosition = increment ? evtEnt.CompetitionPosition + 1 : evtEnt.CompetitionPosition - 1;
                    }

                    if (evtEnt.GoPosition >= startGoPosition)
                    {
                        evtEnt.GoPosition = increment ? evtEnt.GoPosition + 1 : evtEnt.GoPosition - 1;
                    }
                }
            }

            return uow.SaveChangesAsync();
        }

        /// <summary>
        /// Renumbers one competition event to 1..n, keeping its current order. Optionally it
        /// renumbers go positions across the go in competition, section and id order.
        /// competitionEventId must have a value.
        /// </summary>
        public Task ReorderEntries(int rodeoId, int? competitionEventId, bool updateGoPositions = true)
        {
            var uow = UnitOfWork;
            var tmpce = uow.CompetitionEvents
                            .Where(w => w.CompetitionEventId == competitionEventId.Value)
                            .FirstOrDefault();

            var compEvtIds = uow
                .CompetitionEvents
                .Where(w => w.GoNumber == tmpce.GoNumber
                         && w.EventId == tmpce.EventId
                         && w.RodeoId == rodeoId)
                .OrderBy(i => i.Competition.SequenceNumber)
                .ThenBy(i => i.SectionNumber)
                .ThenBy(i => i.CompetitionEventId)
                .Select(i => i.CompetitionEventId).ToList();

            // This pass filters only by competition event and not by member or rodeo, so entries
            // without a member are numbered too.
            var entries = uow.EventEntries
                .Where(e => e.CompetitionEventId == competitionEventId)
                .OrderBy(e => e.CompetitionPosition)
                .ToList();

            int pos = 1;
            foreach (var c in entries)
            {
                c.CompetitionPosition = pos;
                ++pos;
            }

            if (updateGoPositions)
            {
                // The go counter carries over between events. Example: if the first event has 3
                // entries, they get go positions 1 to 3, and the next event starts at 4.
                int gp = 1;
                foreach (var compEvtId in compEvtIds)
                {
                    var entry = uow.EventEntries
                        .Where(e => e.CompetitionEventId == compEvtId)
                        .OrderBy(e => e.CompetitionPosition)
                        .ToList();

                    foreach (var e in entry)
                    {
                        e.GoPosition = gp;
                        ++gp;
                    }
                }
            }

            return uow.SaveChangesAsync();
        }

        /// <summary>
        /// Each affected entry moves by exactly one place. Which entries move is decided only by
        /// competition positions, and GoPosition shifts by the same step.
        /// </summary>
        public Task ReorderEntriesAfterMove(
            int rodeoId,
            int? competitionEventId,
            int movingEventEntryId,
            int startingCompetitionPosition,
            int startingGoPosition,
            int destinationCompetitionPosition,
            int destinationGoPosition)
        {
            var uow = UnitOfWork;
            var data = uow.EventEntries.Where(e => e.CompetitionEventId == competitionEventId
                && e.RodeoId == rodeoId);
            foreach (var evtEnt in data)
            {
                // The moved entry already holds its new slot, and entries without a member are not
                // renumbered.
                if (evtEnt.EventEntryId == movingEventEntryId || !evtEnt.MemberId.HasValue)
                {
                    continue;
                }
                // Moving forward shifts the entries in between back by one. Example: moving from 2
                // to 5 turns 3, 4 and 5 into 2, 3 and 4.
                if (startingCompetitionPosition < destinationCompetitionPosition
                    && evtEnt.CompetitionPosition >= startingCompetitionPosition
                    && evtEnt.CompetitionPosition <= destinationCompetitionPosition)
                {
                    evtEnt.CompetitionPosition--;
                    evtEnt.GoPosition--;
                }
                else if (startingCompetitionPosition > destinationCompetitionPosition
                    && evtEnt.CompetitionPosition >= destinationCompetitionPosition
                    && evtEnt.CompetitionPosition <= startingCompetitionPosition)
                {
                    evtEnt.CompetitionPosition++;
                    evtEnt.GoPosition++;
                }
            }

            return uow.SaveChangesAsync();
        }
        #endregion
    }
}
