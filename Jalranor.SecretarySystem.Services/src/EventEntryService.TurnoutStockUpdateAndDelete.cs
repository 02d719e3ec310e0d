using Jalranor.Common.Enum;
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
    /// <summary>
    /// A service that handles all application logic for managing event entries. This includes adding entrants to the
    /// evet, turning out entrants, and other actions involving the event entries table. There are multiple evet entries
    /// to one record in the event entries table for a team event.
    /// </summary>
    public partial class EventEntryService : ServiceBase, IEventEntryService
    {
        /// <summary>
        /// This method will mark an entrant as turned out in the specified event.
        /// </summary>
        /// <param name="eventEntryId"></param>
        /// <param name="turnoutCode"></param>
        /// <returns></returns>
        public async Task<EventEntry> Turnout(int eventEntryId, TurnoutCodeIds turnoutCode)
        {
            LoggerService.Instance.Audit($"Turning out evententryId {eventEntryId} with code {turnoutCode}");
            var uow = this.UnitOfWork;
            var eventEntry = await uow.EventEntries
                .AsQueryable()
                .Include(nameof(EventEntry.CompetitionEvent))
                .FirstOrDefaultAsync(e => e.EventEntryId == eventEntryId);

            if (eventEntry == null)
            {
                LoggerService.Instance.Audit($"Could not find event entry with id {eventEntryId}");
                return null;
            }

            // Switching from one turnout code to another clears the old turnout first, which
            // reverses refunds already taken, so the new code can refund again without a double
            // count.
            if (eventEntry.TurnoutCodeId != null && eventEntry.TurnoutCodeId != turnoutCode)
            {
                await this.ClearTurnouts(new List<int> { eventEntryId });
            }

            eventEntry.TurnoutCodeId = turnoutCode;

            var turnout = await uow.TurnoutCodes.FirstOrDefaultAsync(x => x.TurnoutCodeId == turnoutCode);
            // An unknown code counts as not adjusting payoff. The value is not used further in
            // this method.
            bool adjustsPayoff = turnout?.AdjustsPayoff ?? false;
            // These are the member's other entries in the same event across all non-performance
            // go-rounds, with this entry left out. If this entry has no competition event, the
            // query returns nothing.
            var eventId = eventEntry.CompetitionEvent?.EventId;
            var allTurnoutEntries =
                await uow.EventEntries.AsQueryable().Include(nameof(EventEntry.CompetitionEvent)).Where(x =>
                    eventEntry.CompetitionEventId != null && x.CompetitionEventId != null &&
                    x.CompetitionEvent.EventId == eventId &&
                    x.MemberId == eventEntry.MemberId &&
                    x.EventEntryId != eventEntry.EventEntryId &&
                    x.CompetitionEvent.GoType != GoType.LongGo).ToListAsync();

            // These codes carry forward: every later go-round entry for the same member and event
            // gets the same code. Entries in earlier gos keep their own codes.
            if (new List<TurnoutCodeIds>
                {
                    TurnoutCodeIds.Disqualified, TurnoutCodeIds.Suspended, TurnoutCodeIds.NoCorral, TurnoutCodeIds.NoCorrespondenceCourse
                }.Contains(turnoutCode))
            {
                foreach (var evententry in allTurnoutEntries)
                {
                    if (eventEntry.CompetitionEvent != null &&
                        evententry.CompetitionEvent != null &&
                        evententry.CompetitionEvent.GoNumber > eventEntry.CompetitionEvent.GoNumber)
                    {
                        evententry.TurnoutCodeId = turnoutCode;
                    }
                }
            }

            // Fees are refunded only when no other non-performance entry this member has in the
            // same event is still active (null or None turnout). Example: with entries in go 1 and
            // go 2, turning out go 1 while go 2 is still active refunds nothing; the refund comes
            // when the last active entry is turned out.
            if (allTurnoutEntries.Count(x => x.TurnoutCodeId == null || x.TurnoutCodeId == TurnoutCodeIds.Unknown) == 0 && eventEntry.CompetitionEvent != null)
            {
                await this.FeeMaintenanceService.RefundEventFees(new RefundEventFeesModel
                {
                    RodeoId = eventEntry.RodeoId,
                    MemberId = eventEntry.MemberId ?? 0,
                    EventId = eventEntry.CompetitionEvent.EventId,
                    TurnoutCodeId = turnoutCode,
                    OtherTurnoutCodeIds = allTurnoutEntries.Where(x => x.TurnoutCodeId != null).Select(x => (TurnoutCodeIds)x.TurnoutCodeId).ToList(),
                    RefundFee = true,
                    GoNumber = eventEntry.GoNumber.ToString()
                }, new List<FeeCodeIds>
                {
                    FeeCodeIds.AggregateEntryFees
                });
            }

            // One save commits this entry's code, the codes carried to later gos, and any refund
            // rows added through the unit of work.
            await uow.SaveChangesAsync();
            return eventEntry;
        }

        /// <summary>
        /// The rodeo's stock for the competition event's event that is not yet drawn in it, each
        /// with how often it was drawn in the rodeo's performances up to perfDateTime;
        /// showAllStock adds the active stock of the rodeo's contractors for that event that is not
        /// attached to the rodeo.
        /// </summary>
        public List<DrawMaintenanceItemModel> GetStockList(int rodeoId, DateTime perfDateTime, CompetitionEvent compEvent, bool showAllStock)
        {
            var uow = this.UnitOfWork;
            var drawnStockIds = uow.EventEntries.Where(e => e.CompetitionEventId == compEvent.CompetitionEventId && e.StockId != null)
                .Select(e => e.StockId.Value).ToList();
            var usage = uow.EventEntries.Where(e => e.RodeoId == rodeoId && e.StockId != null && e.CompetitionEvent.EventId == compEvent.EventId
                                                    && e.CompetitionEvent.Competition.StartDate <= perfDateTime)
                .GroupBy(e => e.StockId.Value).Select(g => new { StockId = g.Key, Count = g.Count() }).ToList();

            // One row per stock; the rodeo's own brand, name and tag come before the stock record's.
            var items = uow.RodeoStock.Include(s => s.Stock.Contractor)
                .Where(s => s.RodeoId == rodeoId && s.EventId == compEvent.EventId && s.Stock.Active).ToList()
                .GroupBy(s => s.StockId).Select(g => g.First())
                .Select(s => new DrawMaintenanceItemModel
                {
                    StockId = s.StockId,
                    StockBrand = string.IsNullOrEmpty(s.Brand) ? s.Stock.Brand : s.Brand,
                    StockName = string.IsNullOrEmpty(s.Name) ? s.Stock.Name : s.Name,
                    TagNumber = s.TagNumber,
                    ContractorInitials = s.Stock.Contractor?.Initials,
                    ContractorName = s.Stock.Contractor?.Name
                }).ToList();

            if (showAllStock)
            {
                var contractorIds = uow.RodeoStockContractors.Where(c => c.RodeoId == rodeoId).Select(c => c.ContractorId).ToList();
                var attachedStockIds = items.Select(i => i.StockId.Value).ToList();
                items.AddRange(uow.Stock.Include(s => s.Contractor)
                    .Where(s => s.Active && s.EventId == compEvent.EventId && contractorIds.Contains(s.ContractorId ?? 0) && !attachedStockIds.Contains(s.StockId)).ToList()
                    .Select(s => new DrawMaintenanceItemModel
                    {
                        StockId = s.StockId,
                        StockBrand = s.Brand,
                        StockName = s.Name,
                        ContractorInitials = s.Contractor?.Initials,
                        ContractorName = s.Contractor?.Name
                    }));
            }

            items.RemoveAll(i => drawnStockIds.Contains(i.StockId.Value));
            items.ForEach(i => i.UsageCount = usage.FirstOrDefault(u => u.StockId == i.StockId)?.Count ?? 0);
            return items;
        }

        /// <summary>
        /// Updates StockId on a set of EventEntries for a team event (Team Roping, Team Tie, Team Cattle Penning)
        /// </summary>
        /// <param name="eventEntryIds"></param>
        /// <param name="stockId"></param>
        /// <returns></returns>
        public async Task<List<UpdateStockEventResponse>> SetStockIdForEntries(List<int> eventEntryIds, int? stockId)
        {
            // The extra false argument selects the overload's default behaviour for this public
            // entry point.
            return await this.SetStockIdForEntries(eventEntryIds, stockId, false);
        }

        /// <summary>
        /// This method will reset a turnout back to no turnout for the specified event entries.
        /// </summary>
        /// <param name="eventEntryIds"></param>
        /// <returns></returns>
        public async Task<bool> ClearTurnouts(List<int> eventEntryIds)
        {
            // A null or empty list does nothing, and the method still returns true.
            if (eventEntryIds != null && eventEntryIds.Any())
            {
                LoggerService.Instance.Audit($"Clearing turnout for EventEntryIds: " + string.Join(",", eventEntryIds) + ";");
                var uow = this.UnitOfWork;
                var eventEntries = await uow.EventEntries.Where(x => eventEntryIds.Contains(x.EventEntryId)).ToListAsync();
                if (eventEntries.Any())
                {
                    // Turnout codes are saved before refunds are reversed, so the entries read as
                    // active whatever happens during the reversal.
                    eventEntries.ForEach(x => x.TurnoutCodeId = default);
                    await uow.SaveChangesAsync();
                }

                // Only the first entry is used to find the member, rodeo and event, so all ids
                // passed in are expected to share them.
                var eventEntry = eventEntries.FirstOrDefault();
                if (eventEntry != null)
                {
                    var eventId = uow.CompetitionEvents.Where(x => x.CompetitionEventId == eventEntry.CompetitionEventId).Select(x => x.EventId).FirstOrDefault();
                    // Every refunded fee for this member at this rodeo is read, but only fees for
                    // this event, plus rodeo fees, are reversed below. Rodeo fees are reversed
                    // even when the turnout cleared was in a different event.
                    var fees = uow.Fees.AsQueryable().Include(nameof(Fee.FeeType)).Where(x =>
                        x.MemberId == eventEntry.MemberId && x.Refunded && x.RodeoId == eventEntry.RodeoId);
                    foreach (var refundFee in fees)
                    {
                        LoggerService.Instance.Info(
                            $"Cleared Turnout removed refund {refundFee.Amount} - {refundFee.FeeType?.Description ?? "N/A"} record for member {eventEntry.MemberId} and Rodeo {eventEntry.RodeoId}");
                        if (refundFee.EventId == eventId || refundFee.FeeCodeId == FeeCodeIds.RodeoFees)
                        {
                            await this.FeeMaintenanceService.ReverseRefundEventFee(refundFee);
                        }
                    }

                    await uow.SaveChangesAsync();
                }
            }

            return true;
        }

        /// <summary>
        /// This method will update the event entry specified. This update should keep track of old values and new ones.
        /// </summary>
        /// <param name="eventEntry"></param>
        /// <param name="rodeoId"></param>
        /// <param name="updateStock"></param>
        /// <param name="updatePosition"></param>
        /// <returns></returns>
        public async Task UpdateEventEntry(EventEntry eventEntry, int rodeoId, bool updateStock = false, bool updatePosition = false)
        {
            LoggerService.Instance.Audit($"Updating evententry with id: {eventEntry.EventEntryId}", eventEntry, rodeoId);
            var uow = this.UnitOfWork;

            var entrantToUpdate = uow.EventEntries.FirstOrDefault(e => e.EventEntryId == eventEntry.EventEntryId);

            if (entrantToUpdate == null)
            {
                return;
            }

            entrantToUpdate.MemberId = eventEntry.MemberId;
            entrantToUpdate.OldMemberId = eventEntry.OldMemberId;
            entrantToUpdate.TeamId = eventEntry.TeamId;
            // The turnout code is copied directly here. Refunds are not adjusted, unlike Turnout
            // and ClearTurnouts.
            entrantToUpdate.TurnoutCodeId = eventEntry.TurnoutCodeId;
            // Set the original values if they aren't already set
            entrantToUpdate.OriginalCompetitionEventId =
                !entrantToUpdate.OriginalCompetitionEventId.HasValue
                    ? eventEntry.CompetitionEventId
                    : entrantToUpdate.OriginalCompetitionEventId;
            // Original position values that are zero or less count as unset and are filled from
            // the incoming entry once. After that they stay fixed, so the first placement is kept.
            entrantToUpdate.OriginalCompetitionPosition = entrantToUpdate.OriginalCompetitionPosition <= 0
                ? eventEntry.OriginalCompetitionPosition
                : entrantToUpdate.OriginalCompetitionPosition;
            entrantToUpdate.OriginalGoPosition = entrantToUpdate.OriginalGoPosition <= 0
                ? eventEntry.OriginalGoPosition
                : entrantToUpdate.OriginalGoPosition;

            // Event and positions change only when asked for, so a plain update never moves an
            // entrant in the run order.
            if (updatePosition)
            {
                entrantToUpdate.CompetitionEventId = eventEntry.CompetitionEventId;
                entrantToUpdate.CompetitionPosition = eventEntry.CompetitionPosition;
                entrantToUpdate.GoPosition = eventEntry.GoPosition;
            }

            if (updateStock)
            {
                entrantToUpdate.StockId = eventEntry.StockId;
            }

            await uow.SaveChangesAsync();
        }

        /// <summary>
        /// This method will remove an entrant from an event.
        /// </summary>
        /// <param name="eventEntry"></param>
        /// <param name="rodeoId"></param>
        /// <returns></returns>
        public async Task DeleteEventEntry(EventEntry eventEntry, int rodeoId)
        {
            LoggerService.Instance.Audit($"Deleting evententry with id {eventEntry.EventEntryId}", eventEntry, rodeoId);
            var uow = this.UnitOfWork;
            var matchingEntry = uow.EventEntries.FirstOrDefault(e => e.EventEntryId == eventEntry.EventEntryId);

            if (matchingEntry == null)
            {
                return;
            }

            // Every entry behind the removed one moves up by one place, so positions stay
            // contiguous. The position and event come from the passed-in entry, not the stored
            // row, so the two must match.
            var entriesAfterCurrent = await uow.EventEntries.AsQueryable().Include(nameof(EventEntry.Member))
                .Where(e => e.CompetitionEventId == eventEntry.CompetitionEventId && e.RodeoId == rodeoId && e.CompetitionPosition > eventEntry.CompetitionPosition).OrderBy(e => e.CompetitionPosition)
                .ToListAsync();
            foreach (var entry in entriesAfterCurrent)
            {
                // GoPosition is lowered by the same amount as CompetitionPosition. This assumes
                // the go and competition orders line up for the shifted entries.
                entry.GoPosition = entry.GoPosition - 1;
                entry.CompetitionPosition = entry.CompetitionPosition - 1;
            }

            uow.EventEntries.Remove(matchingEntry);
            await uow.SaveChangesAsync();
        }

        /// <summary>
        /// This method will remove all event entries for a competition event.
        /// </summary>
        /// <param name="competitionEventId"></param>
        /// <returns></returns>
        public Task DeleteEventEntriesForCompetitionEvent(int competitionEventId)
        {
            LoggerService.Instance.Audit($"Deleting event entries for competition event {competitionEventId}");
            var uow = this.UnitOfWork;
            // Removing entries while enumerating the query works because EF only marks them
            // deleted. Nothing is sent until the save below.
            foreach (var entry in uow.EventEntries.Where(e => e.CompetitionEventId == competitionEventId))
            {
                uow.EventEntries.Remove(entry);
            }

            return uow.SaveChangesAsync();
        }

        /// <summary>
        /// This method will delete event entries for the team id.
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="teamId"></param>
        /// <returns></returns>
        public Task DeleteEventEntriesForTeam(int rodeoId, int teamId)
        {
            LoggerService.Instance.Audit($"deleting event entries for team {teamId}", rodeoId: rodeoId);
            var uow = this.UnitOfWork;
            foreach (var entry in uow.EventEntries.Where(e => e.RodeoId == rodeoId && e.TeamId == teamId))
            {
                uow.EventEntries.Remove(entry);
            }

            return uow.SaveChangesAsync();
        }

        /// <summary>
        /// This method will find the previous evententry to a specified competition event based upon go
        /// </summary>
        /// <param name="competitionEvent"></param>
        /// <param name="memberId"></param>
        /// <param name="excludedCompEvtIds"></param>
        /// <returns></returns>
        public async Task<EventEntry> GetPreviousEventEntry(CompetitionEvent competitionEvent, int memberId, List<int> excludedCompEvtIds)
        {
            // The member's entry in the same rodeo, event and go, outside the excluded competition
            // events (EventEntryService.CompletedEventsAndPreviousEntry.cs).
            return await this.GetPreviousCompetitionEvent(memberId, competitionEvent, excludedCompEvtIds);
        }

        /// <summary>
        /// Updates StockId on a set of EventEntries
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="eventEntryAndStockIds"></param>
        /// <returns>Tuple: EventEntryId, Success </returns>
        public async Task<Dictionary<int, bool>> SetStockIdForEntriesAsync(int rodeoId, Dictionary<int, int?> eventEntryAndStockIds)
        {
            var list = new Dictionary<int, bool>();
            var uow = this.UnitOfWork;

            var eventEntryIds = eventEntryAndStockIds.Select(e => e.Key);
            // Null stock values are left out of this conflict lookup, so clearing stock is always
            // allowed.
            var stockIds = eventEntryAndStockIds.Where(e => e.Value.HasValue).Select(e => e.Value).Distinct();
            var stockEntries = await uow.EventEntries
                .Where(e => e.RodeoId == rodeoId && stockIds.Contains(e.StockId))
                .ToListAsync();
            var eventEntries = await uow.EventEntries
                .Where(e => eventEntryIds.Contains(e.EventEntryId))
                .ToListAsync();

            foreach (var item in eventEntryAndStockIds)
            {
                var entry = eventEntries.FirstOrDefault(e => e.EventEntryId == item.Key);

                // Stock is refused if another entry at this rodeo outside this batch, with a
                // member, already holds it. Entries inside the batch do not block each other, so
                // swapping stock within one call works. Unknown entry ids report false.
                var success = !stockEntries.Any(e => e.StockId == item.Value && e.MemberId > 0 && !eventEntryIds.Contains(e.EventEntryId)) &&
                       entry != null;

                if (success)
                {
                    entry.StockId = item.Value;
                }

                list.Add(item.Key, success);
            }

            // Successful rows are saved together. Failed rows stay unchanged, and each outcome is
            // reported in the returned dictionary.
            await uow.SaveChangesAsync();

            return list;
        }
    }
}
