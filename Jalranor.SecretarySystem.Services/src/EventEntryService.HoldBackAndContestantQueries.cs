/*
 * Holds a contestant back within a rodeo event's running order, and answers lookups about a
 * contestant's entries. HoldBack moves the source entry, or the team's entries, into the
 * destination competition events. It then shifts later competition positions in the target events
 * to open a slot, closes the gap in the source events, and saves after each stage. Moved entries
 * are parked at go position 0 so ResetGoPosition can shift the rest of the go and place them. The
 * query methods filter entries by rodeo, member and event type.
 */
using Caliburn.Micro;
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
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
        /// Holds the specified contestant back.
        /// </summary>
        public async Task HoldBack(ContestantHoldBackModel model, HoldBackContestant placement)
        {
            // The audit is written before any check, so calls that return early are still
            // recorded.
            LoggerService.Instance.Audit($"Holding back contestant with id {model.Primary?.MemberId}", model, model.RodeoId);
            // Stays 0 for end-of-go holds unless the shifting loop finds entries; ResetGoPosition
            // reads 0 as one past the last go position.
            int targetGoPosition = 0;

            var uow = UnitOfWork;
            List<EventEntry> relatedEventEntries = null;

            if (model.SourceEventEntry != null)
            {
                // Team path: every entry of the team in that competition event is moved together.
                if (model.IsTeam && model.SourceEventEntry.TeamId != null && model.SourceEventEntry.CompetitionEventId != null)
                {
                    int rodeoId = model.RodeoId;
                    int teamId = model.SourceEventEntry.TeamId.Value;
                    int compEventId = model.SourceEventEntry.CompetitionEventId.Value;

                    relatedEventEntries = await GetRelatedByTeam(rodeoId, teamId, compEventId, uow);
                }
                else
                {
                    // CompetitionEvent is included because the destination lookup below reads
                    // srcEE.CompetitionEvent.EventId.
                    relatedEventEntries = uow.EventEntries
                        .Where(e => e.EventEntryId == model.SourceEventEntry.EventEntryId)
                        .Include(m => m.Member)
                        .Include(c => c.CompetitionEvent)
                        .ToList();
                }
            }

            try
            {
                //Read comp event IDs from EventEntries model property
                List<int?> targetCompEvetIDs = new List<int?>();

                if (model.EventEntries != null && model.EventEntries.Count > 0)
                {
                    // Null items are skipped, but the IDs themselves may be null; those are
                    // filtered out later.
                    targetCompEvetIDs = model.EventEntries.Where(i => (i != null)).Select(i => i.CompetitionEventId).ToList();
                }

                // If this is a hold until after a particular contestant, but we found none
                // still Holding back to the end of the go is a valid option that doesn't have a primary event
                if (model.PrimaryEvent == null && placement != HoldBackContestant.EndOfGo)
                {
                    // Both early returns sit inside the try, so nothing is saved and no error is
                    // logged.
                    return;
                }

                // If the contestant is not found, cannot hold them back to the end of the go.
                if (relatedEventEntries == null || model.SourceEventEntry == null)
                {
                    return;
                }

                // Captured before the source entry is overwritten below, since the source
                // renumbering depends on its old values.
                int sourcePosition = model.SourceEventEntry.CompetitionPosition;

                //Read source comp event IDsfrom event entries
                List<int?> sourceCompEvtIDs = relatedEventEntries.Where(e => (e != null)).Select(e => e.CompetitionEventId).ToList();

                int sourceGoPosition = model.SourceEventEntry.GoPosition;

                // If the position is not at the end of go, modify the positions of contestants
                // affected by the insert.
                if (placement != HoldBackContestant.EndOfGo)
                {
                    // After the last entry no entry follows, so the target is the go position
                    // behind the primary's; an entry that does follow sets it below.
                    if (placement == HoldBackContestant.After)
                    {
                        // With the primary at go position 4, the target becomes 5.
                        targetGoPosition = model.PrimaryEvent.GoPosition + 1;
                    }

                    foreach (int? tid in targetCompEvetIDs)
                    {
                        if ((tid != null) && (tid.HasValue))
                        {
                            // Before keeps the primary's position and After uses the next one; the
                            // loop leaves targetPosition open. With the primary at 5 and After,
                            // the shifted entries get 7, 8, 9 and position 6 stays free.
                            int targetPosition = model.PrimaryEvent.CompetitionPosition + (placement == HoldBackContestant.After ? 1 : 0);

                            // The filter starts at model.CompetitionPosition, the slot the moved
                            // entries will take, not at targetPosition.
                            var entries = uow.EventEntries
                                .Where(e => e.RodeoId == model.RodeoId && e.CompetitionEventId == tid && e.CompetitionPosition >= model.CompetitionPosition)
                                .OrderBy(e => e.CompetitionPosition);

                            if (entries != null && entries.Any())
                            {
                                EventEntry first = entries.First<EventEntry>();

                                // Overrides the After value above; when several target events have
                                // matches, the last one processed sets the go position.
                                targetGoPosition = first.GoPosition;

                                foreach (EventEntry ee in entries)
                                {
                                    ee.CompetitionPosition = targetPosition + 1;

                                    ++targetPosition;
                                }
                            }
                        }
                    }
                }

                // Update any contestants source position events
                foreach (EventEntry srcEE in relatedEventEntries)
                {
                    // The destination is chosen by matching the event type of the entry's current
                    // competition event, so each team entry lands in its own event's destination.
                    var compEvent = model.DestinationCompetitionEvents.FirstOrDefault(e => e.EventId == srcEE.CompetitionEvent.EventId);
                    srcEE.CompetitionEventId = compEvent.CompetitionEventId;
                    // Every related entry takes the same competition position from the model.
                    srcEE.CompetitionPosition = model.CompetitionPosition;

                    // Zero marks the moved entries; ResetGoPosition looks for this value and
                    // assigns the real go position.
                    srcEE.GoPosition = 0;

                    if (srcEE.RideResults != null && srcEE.RideResults.Any())
                    {
                        foreach (RideResult rr in srcEE.RideResults)
                        {
                            // Ride results follow the entry into its new competition event.
                            rr.CompetitionEventId = srcEE.CompetitionEventId;
                        }
                    }
                }

                // Saving here means the source query below sees the moved entries' new event IDs
                // and leaves them out of the renumbering.
                await uow.SaveChangesAsync();

                // Update the source events so the competition positions are correct
                foreach (int? sid in sourceCompEvtIDs)
                {
                    // If the source sat at position 4, the remaining entries at 5, 6, 7 drop to 4,
                    // 5, 6.
                    IEnumerable<EventEntry> sourceCompEvts = uow.EventEntries
                            .Where(e => e.RodeoId == model.RodeoId && e.CompetitionEventId == sid && e.CompetitionPosition >= sourcePosition)
                                .OrderBy(e => e.CompetitionPosition);

                    foreach (EventEntry sourceEntry in sourceCompEvts)
                    {
                        sourceEntry.CompetitionPosition -= 1;
                    }
                }

                await uow.SaveChangesAsync();

                // Update any ride results where this contestant is at the end of the go

                IQueryable<RideResult> rideResults = uow.Rides.AsQueryable();
                // Include by name; if it yields null, the plain query is kept.
                IQueryable<RideResult> tempRides = rideResults.Include("RerideCode");
                if (tempRides != null) rideResults = tempRides;

                // Only the first ride result of the source entry is considered.
                var sourceRideResult = await rideResults.Where(r => r.EventEntryId == model.SourceEventEntry.EventEntryId).FirstOrDefaultAsync();
                if ((sourceRideResult != null))
                {
                    // Always update the completion and go position, if needed
                    if (sourceRideResult.RerideCodeId != null && model.PrimaryEvent != null)
                    {
                        // Reride data is only realigned when the ride has a reride code and a
                        // primary event exists.
                        RerideHistory sourceRerideHistory = await uow.RerideHistories.FirstOrDefaultAsync(r => r.EventEntryId == model.SourceEventEntry.EventEntryId);

                        if (sourceRerideHistory != null)
                        {
                            sourceRerideHistory.GoPosition = model.PrimaryEvent.GoPosition;
                            sourceRerideHistory.CompetitionPosition = model.PrimaryEvent.CompetitionPosition;

                            // The ride result mirrors the history's positions only when a history
                            // row is found.
                            sourceRideResult.GoPosition = sourceRerideHistory.GoPosition;
                            sourceRideResult.CompetitionPosition = sourceRerideHistory.CompetitionPosition;
                        }

                        // The event ID is moved even without a reride history row.
                        sourceRideResult.CompetitionEventId = model.PrimaryEvent.CompetitionEventId;

                        await uow.SaveChangesAsync();
                    }
                }

                foreach (int? sid in sourceCompEvtIDs)
                {
                    // A null ID becomes 0, which ResetGoPosition ignores; every source event gets
                    // the same source and target go positions.
                    await ResetGoPosition(sourceGoPosition, targetGoPosition, sid.GetValueOrDefault());
                }

                if (targetCompEvetIDs.Any())
                {
                    // Null IDs are dropped before the target competition events are marked
                    // complete in one batch call.
                    List<int> batchTargets = (
                        from t
                        in targetCompEvetIDs
                        where t.HasValue
                        select t.Value).ToList();

                    if (batchTargets.Any())
                    {
                        await CompetitionEventService.SetCompleteBatch(batchTargets);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Log(LogLevel.Error, ex, "Error in HoldBack");
                // The exception is logged here and then rethrown unchanged to the caller.
                throw;
            }
        }

        /// <summary>
        /// Renumbers go positions across every competition event sharing the source event's go
        /// number, rodeo and event type, then places the entry parked at go position 0. A source ID
        /// of 0 or less, a missing competition event, or a go with no entries leaves everything
        /// unchanged.
        /// </summary>
        private async Task ResetGoPosition(int sourceGoPosition, int targetGoPosition, int sourceCompEvtID)
        {
            if (sourceCompEvtID <= 0) return;

            var uow = UnitOfWork;
            CompetitionEvent compEvent = await uow.CompetitionEvents.FirstOrDefaultAsync(c => c.CompetitionEventId == sourceCompEvtID);

            if (compEvent == null) return;

            int go = compEvent.GoNumber;
            int rodeoId = compEvent.RodeoId;
            EventIds eventId = compEvent.EventId;

            // Each matching competition event is included, so the go positions are renumbered
            // across all of them.
            IQueryable<int> compEvts = uow.CompetitionEvents
                .Where(c => c.GoNumber == go && c.RodeoId == rodeoId && c.EventId == eventId)
                .Select(d => d.CompetitionEventId);

            // Sorting by event and then position means that, if several entries sit at 0, the last
            // one in this order is the one that gets placed.
            List<EventEntry> entries = await uow.EventEntries
                .Where(e => e.CompetitionEventId.HasValue && compEvts.Contains(e.CompetitionEventId.Value))
                .OrderBy(x => x.CompetitionEventId)
                .ThenBy(x => x.CompetitionPosition)
                .ToListAsync();

            if (!entries.Any())
            {
                return;
            }

            // A target of 0 means the end of the go, one past the last go position.
            if (targetGoPosition == 0)
            {
                targetGoPosition = entries.Max(e => e.GoPosition) + 1;
            }

            EventEntry ee = null;

            // Moving ahead: with source 3 and an end-of-go target, a maximum of 8 makes the target
            // 9. Entries at 4 to 8 drop to 3 to 7, and the parked entry takes 8.
            if (sourceGoPosition < targetGoPosition)
            {
                //The person was moved ahead
                foreach (EventEntry entry in entries)
                {
                    // Only entries in the range from the source up to, but not including, the
                    // target shift down.
                    if (sourceGoPosition <= entry.GoPosition && targetGoPosition > entry.GoPosition)
                    {
                        entry.GoPosition = entry.GoPosition - 1;
                    }

                    // We might still have 0 go positions here, so we get the last event entry and set its position
                    // and then save everything.
                    if (entry.GoPosition == 0)
                    {
                        ee = entry;
                    }
                }

                if (ee != null)
                {
                    // The target minus one is the slot that the downward shift has just left free.
                    ee.GoPosition = targetGoPosition - 1;
                }
            }
            else
            {
                //The person was moved back
                foreach (EventEntry entry in entries)
                {
                    // Moving back: with source 6 and target 2, entries at 2 to 5 rise to 3 to 6,
                    // and the parked entry takes 2.
                    if (sourceGoPosition > entry.GoPosition && targetGoPosition <= entry.GoPosition)
                    {
                        entry.GoPosition = entry.GoPosition + 1;
                    }

                    // We might still have 0 go positions here, so we get the last event entry and set its position
                    // and then save everything.
                    if (entry.GoPosition == 0)
                    {
                        ee = entry;
                    }
                }

                if (ee != null)
                {
                    // Only one parked entry is placed; any other entry still at 0 keeps that
                    // value.
                    ee.GoPosition = targetGoPosition;
                }
            }

            // A single save commits both the shifted entries and the placed entry.
            await uow.SaveChangesAsync();
        }

        /// <summary>
        /// Returns all of the member's entries at the rodeo, with the competition, turnout and team
        /// navigations loaded.
        /// </summary>
        public async Task<List<EventEntry>> GetEventsForContestant(int rodeoId, int contestantId)
        {
            IQueryable<EventEntry> events = UnitOfWork.EventEntries.AsQueryable();

            // Include any database navigations we need
            foreach (string str in new string[]
            {
                "CompetitionEvent",
                "CompetitionEvent.Competition",
                "TurnoutData",
                "CompetitionEvent.Event",
                "EventTeam"
            })
            {
                // A null result from Include leaves the previous query in place, so the loop never
                // ends up with a null query.
                IQueryable<EventEntry> tempEvents = events.Include(str);

                if (tempEvents != null) events = tempEvents;
            }

            return await events
                .Where(e => e.RodeoId == rodeoId && e.MemberId == contestantId)
                .ToListAsync<EventEntry>();
        }

        /// <summary>
        /// True when the member has at least one entry at the rodeo that is linked to a competition
        /// event of the given event type.
        /// </summary>
        public async Task<bool> IsContestantInEvent(int rodeoId, int memberId, EventIds eventId)
        {
            IQueryable<EventEntry> query = UnitOfWork.EventEntries.AsQueryable();

            // Include any database navigations we need
            foreach (string str in new string[]
            {
                "CompetitionEvent",
                "CompetitionEvent.Competition",
                "TurnoutData",
                "CompetitionEvent.Event"
            })
            {
                IQueryable<EventEntry> tempQuery = query.Include(str);

                if (tempQuery != null) query = tempQuery;
            }

            bool value = await query
                .Where(e => e.RodeoId == rodeoId &&
                e.MemberId == memberId &&
                e.CompetitionEventId != null &&
                e.CompetitionEvent != null &&
                e.CompetitionEvent.EventId == eventId)
                .AnyAsync();

            return value;
        }

        /// <summary>
        /// Runs synchronously and materializes the member's long-go entries before counting them.
        /// </summary>
        public bool IsContestantInAllLongGos(int rodeoId, int memberId, EventIds eventId)
        {
            IQueryable<CompetitionEvent> cevts = UnitOfWork.CompetitionEvents
                .Where(x => x.GoType == GoType.LongGo && x.RodeoId == rodeoId && x.EventId == eventId);

            // The highest long-go number stands in for the number of long gos.
            int goCount = cevts.Max(x => x.GoNumber);

            IQueryable<EventEntry> ee = UnitOfWork.EventEntries
                .Where(e => e.RodeoId == rodeoId && e.MemberId == memberId && e.CompetitionEvent != null && e.CompetitionEvent.EventId == eventId && e.CompetitionEvent.GoType == GoType.LongGo)
                .AsQueryable();

            IQueryable<EventEntry> s = ee.Include("CompetitionEvent");

            if (s != null) ee = s;

            // This counts the member's long-go entries in the event against the highest long-go
            // number. Gos are assumed to be numbered from 1 with no gaps.
            return ee.ToList().Count() == goCount;
        }

        /// <summary>
        /// Returns the query's task directly, without awaiting it; the result is true when any of
        /// the member's entries in this event type has a turnout code.
        /// </summary>
        public Task<bool> IsContestantTurnedOut(int rodeoId, int memberId, EventIds eventId)
        {
            return UnitOfWork.EventEntries
                .Where(e => e.RodeoId == rodeoId &&
                e.MemberId == memberId &&
                e.CompetitionEvent != null &&
                e.CompetitionEvent.EventId == eventId &&
                e.TurnoutCodeId != null)
                .AnyAsync();
        }
    }
}
