/*
 * Declares the event entry operations: fetching entries by id, competition event, stock or
 * contestant, recording turnouts and hold-backs, assigning stock, adding, updating and deleting
 * entries, and keeping each entry's competition position and go position in order. It extends
 * IServiceBase. Most members are asynchronous, but GetByCompetitionEventAndStock, GetStockList,
 * HideTeamEventEntries and IsContestantInAllLongGos are synchronous.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface IEventEntryService : IServiceBase
    {
        Task Save();

        /// <summary>
        /// notTracked and baseRecordOnly both default to false; GetList takes the same two flags
        /// for a list of ids.
        /// </summary>
        Task<EventEntry> Get(int eventEntryId, bool notTracked = false, bool baseRecordOnly = false);

        Task<List<EventEntry>> GetList(List<int> eventEntryIds, bool notTracked = false, bool baseRecordOnly = false);

        /// <summary>
        /// GetByCompetitionEvent has four overloads, keyed either by CompetitionEvent entities or
        /// by their ids, and includeMember defaults to false in each of them.
        /// </summary>
        Task<List<EventEntry>> GetByCompetitionEvent(List<CompetitionEvent> competitionEvents, bool includeMember = false);

        Task<List<EventEntry>> GetByCompetitionEvent(List<int> competitionEventIds, bool includeMember = false);

        /// <summary>
        /// Returns an IQueryable rather than a Task of a list, so the caller can add filters before
        /// the query runs.
        /// </summary>
        IQueryable<EventEntry> GetByCompetitionEventAndStock(int compEventId, int stockId);

        Task<List<EventEntry>> GetByCompetitionEvent(List<int> competitionEventIds, List<int> memberIds, bool readOnly, bool includeMember = false);

        /// <summary>
        /// includeTurnouts has no default, so a call such as GetByCompetitionEvent(events, true)
        /// binds to the two-parameter overload, where true becomes includeMember, because that
        /// overload needs no default to be filled in.
        /// </summary>
        Task<List<EventEntry>> GetByCompetitionEvent(List<CompetitionEvent> competitionEvents, bool includeTurnouts, bool includeMember = false);

        Task<List<EventEntry>> GetDropsByCompetitionEvent(List<CompetitionEvent> competitionEvents, bool includeMember = false);

        Task<List<EventEntry>> GetByCompetition(List<int> competitionEventIds, List<EventIds> eventIds, List<int> stockIdsFilter);

        Task<bool> IsContestantTurnedOut(int rodeoId, int memberId, EventIds eventId);

        Task<List<EventEntry>> GetByEventIdsWithoutSection(int rodeoId, List<EventIds> eventIds);

        Task<List<EventEntry>> GetByCompetitionEventAsync(int rodeoId, List<int> competitionEventIds);

        Task HoldBack(ContestantHoldBackModel model, HoldBackContestant placement);

        Task<List<EventEntry>> GetEventsForContestant(int rodeoId, int contestantId);

        Task<EventEntry> Turnout(int eventEntryId, TurnoutCodeIds turnoutCode);

        Task<bool> ClearTurnouts(List<int> eventEntryIds);

        List<DrawMaintenanceItemModel> GetStockList(int rodeoId, DateTime perfDateTime, CompetitionEvent compEvent, bool showAllStock);

        /// <summary>
        /// stockId is nullable; the two-argument overload omits overrideValidation, and
        /// SetStockIdForEntriesAsync instead takes a map from event entry id to stock id and
        /// returns a bool for each entry id.
        /// </summary>
        Task<List<UpdateStockEventResponse>> SetStockIdForEntries(List<int> eventEntryIds, int? stockId);
        Task<List<UpdateStockEventResponse>> SetStockIdForEntries(List<int> eventEntryIds, int? stockId, bool overrideValidation);
        Task<Dictionary<int, bool>> SetStockIdForEntriesAsync(int rodeoId, Dictionary<int, int?> eventEntryAndStockIds);

        /// <summary>
        /// recalculatePayouts defaults to true and turnedoutContestant to false, so a plain add
        /// passes only the entry and the rodeo id.
        /// </summary>
        Task<EventEntry> AddEventEntry(EventEntry droppedItem, int rodeoId, bool recalculatePayouts = true, bool turnedoutContestant = false);

        Task UpdateEventEntry(EventEntry eventEntry, int rodeoId, bool updateStock = false, bool updatePosition = false);

        Task DeleteEventEntry(EventEntry entry, int rodeoId);

        Task DeleteEventEntriesForCompetitionEvent(int competitionEventId);

        Task DeleteEventEntriesForTeam(int rodeoid, int teamId);

        Task<EventEntry> GetPreviousEventEntry(CompetitionEvent competitionEvent, int memberId, List<int> excludedCompEvtIds);

        Task UpdatePosition(int eventEntryId, int position);

        Task<List<EventEntry>> GetRelatedByTeam(int rodeoId, int teamId, int competitionEventId, ISecretarySystemUnitOfWork uow = null);

        void HideTeamEventEntries(int rodeoId, int teamId);

        Task CreateBlankEntries(int entriesToCreate, List<int> selectedCompetitionEventIds, int rodeoId);

        Task SetFeatured(ICollection<EventEntry> eventEntries);

        /// <summary>
        /// Start positions are passed competition first, then go, while GetMaxPositions returns its
        /// tuple go first as (MaxGoPos, MaxCompPos), so feeding its values in means swapping the
        /// order.
        /// </summary>
        Task ReorderEntriesOnAdd(int rodeoId, int? competitionEventId, List<int> excludeEventEntryIds, int startCompetitionPosition, int startGoPosition, bool increment = true);
        Task ReorderEntries(int rodeoId, int? competitionEventId, bool updateGoPositions = true);
        /// <summary>
        /// Returns the highest go position and competition position, to be used as starting values
        /// for the reorder methods.
        /// </summary>
        Task<(int MaxGoPos, int MaxCompPos)> GetMaxPositions(CompetitionEvent compEvent);
        /// <summary>
        /// After rodeoId and the nullable competitionEventId come the moving entry id and four
        /// position ints, each pair given competition position before go position: starting values,
        /// then destination values.
        /// </summary>
        Task ReorderEntriesAfterMove(int rodeoId, int? competitionEventId, int movingEventEntryId, int startingCompetitionPosition, int startingGoPosition, int destinationCompetitionPosition, int destinationGoPosition);
        /// <summary>
        /// updateOriginalPositions defaults to false.
        /// </summary>
        Task MoveToPosition(EventEntry eventEntry, int competitionEventId, int competitionPosition, int goPosition, bool updateOriginalPositions = false);

        Task UpdateSectionNumbersAsync(SectionListModel model);

        /// <summary>
        /// IsContestantInEvent is async while IsContestantInAllLongGos is synchronous, though both
        /// take rodeoId, memberId and an EventIds value.
        /// </summary>
        Task<bool> IsContestantInEvent(int rodeoId, int memberId, EventIds eventId);

        bool IsContestantInAllLongGos(int rodeoId, int memberId, EventIds eventId);
        Task<List<int>> GetNonMatchingOriginalCEs(List<int> compEvtIds, int rodeoId);
    }
}
