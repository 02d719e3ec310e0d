/*
 * Reads and updates CompetitionEvent rows through the inherited UnitOfWork, grouping them by
 * rodeo, event, go number, bracket, section and competition. SetComplete and SetCompleteBatch work
 * out each row's AllRidesComplete flag from its event entries, ride results, team turnouts found
 * by GetTORelatedByTeam and the event configuration's judge sets, and store it. The IsGoComplete,
 * IsBracketComplete, IsCompetitionComplete and IsSectionComplete checks, and DoCalcPayout on top
 * of them, only read those stored flags, so their answers follow ride results only after the flag
 * has been recomputed. Many methods log through LoggerService and rethrow on failure, and the
 * write methods call SaveChangesAsync before returning.
 */
using Jalranor.Common.Data.Contracts;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
  /// <summary>
  /// Query and update service for competition events; all data access goes through the UnitOfWork
  /// property inherited from ServiceBase.
  /// </summary>
  public class CompetitionEventService : ServiceBase, ICompetitionEventService
  {
    public CompetitionEventService(IEventService eventService)
    {
      EventService = eventService;
    }

    /// <summary>
    /// Used only to look up the mapped child events of an event in the two
    /// GetChildCompetitionEvents methods.
    /// </summary>
    private IEventService EventService { get; }
    /// <summary>
    /// Returns null, not an empty list, when competitionEventIds is null or empty, so callers must
    /// check for null. baseRecordOnly skips loading Competition, Event and Rodeo, and readOnly is
    /// passed to AsNoTrackingIf before the list is materialised.
    /// </summary>
    public async Task<List<CompetitionEvent>> GetList(List<int> competitionEventIds, bool readOnly, bool baseRecordOnly)
    {
      try
      {
        List<CompetitionEvent> response = null;

        if (competitionEventIds != null && competitionEventIds.Any())
        {
          // Base query
          IQueryable<CompetitionEvent> query = UnitOfWork.CompetitionEvents
            .Where(x => competitionEventIds.Contains(x.CompetitionEventId));

          // Only load navigation properties if needed
          if (!baseRecordOnly)
          {
            // The includes are added to the already filtered query, so they only widen what is
            // loaded per row, not which rows match.
            query = query
              .Include(x => x.Competition)
              .Include(x => x.Event)
              .Include(x => x.Rodeo);
          }

          // Apply readonly mode safely
          response = await query.AsNoTrackingIf(readOnly).ToListAsync();
        }

        return response;
      }
      catch (Exception ex)
      {
        // The error is logged and rethrown unchanged, so callers still see the original exception.
        LoggerService.Instance.Log(LogLevel.Error, $"Error Getting List of Competition events: {ex.Message}", ex);
        throw;
      }
    }


    /// <summary>
    /// Finds the competition event of the given event entry, then returns every competition event
    /// in the same rodeo with the same event and go number, including the entry's own, ordered by
    /// the competition's start date. Any missing piece along the way yields an empty list rather
    /// than an exception.
    /// </summary>
    public async Task<List<CompetitionEvent>> GetCompetitionsAfterEventAsync(int rodeoId, int eventEntryId)
    {
      try
      {
        var uow = UnitOfWork;
        // Both sets are checked up front so that a unit of work without them gives an empty result
        // instead of a NullReferenceException.
        if (uow?.EventEntries == null || uow?.CompetitionEvents == null)
          return new List<CompetitionEvent>();

        var eventEntriesQuery = uow.EventEntries;
        if (eventEntriesQuery == null)
          return new List<CompetitionEvent>();

        var includedEventEntries = eventEntriesQuery.Include(e => e.CompetitionEvent.Competition);
        if (includedEventEntries == null)
          return new List<CompetitionEvent>();

        // The entry must match both the rodeo and the entry id, so an entry id from another rodeo
        // finds nothing and the method returns an empty list.
        var currentEvent = await includedEventEntries
          .FirstOrDefaultAsync(e => e.RodeoId == rodeoId && e.EventEntryId == eventEntryId);
        if (currentEvent?.CompetitionEvent == null)
          return new List<CompetitionEvent>();

        var competitionEventsQuery = uow.CompetitionEvents;
        if (competitionEventsQuery == null)
          return new List<CompetitionEvent>();

        var includedCompetitionEvents = competitionEventsQuery
          .Include(e => e.Competition)
          .Include(e => e.Event);

        if (includedCompetitionEvents == null)
          return new List<CompetitionEvent>();

        // currentEvent was loaded above, so its EventId and GoNumber are sent to the database as
        // fixed values. For example, an entry in go 2 of a given event returns all go 2
        // competition events of that event in the rodeo, earliest competition first.
        return await includedCompetitionEvents
          .Where(e => e.RodeoId == rodeoId &&
                      e.EventId == currentEvent.CompetitionEvent.EventId &&
                      e.GoNumber == currentEvent.CompetitionEvent.GoNumber)
          .OrderBy(e => e.Competition.StartDate)
          .ToListAsync();
      }
      catch (Exception ex)
      {
        LoggerService.Instance.Log(LogLevel.Error, $"Error Getting Competitions after event: {ex.Message}", ex);
        throw;
      }
    }

    /// <summary>
    /// Tells whether the member already has an entry in any competition event that shares the go
    /// number, rodeo and event of competitionEventId. Passing both preloaded lists lets the check
    /// run fully in memory; if either list is null, both are reloaded for the whole rodeo and any
    /// list that was passed is replaced.
    /// </summary>
    public async Task<bool> ContestantAlreadyInGo(int competitionEventId, int memberId, int rodeoId, List<CompetitionEvent> competitionEvents = null, List<EventEntry> eventEntries = null)
    {
      try
      {
        if (competitionEvents == null || eventEntries == null)
        {

          var uow = UnitOfWork;
          //get all competition events for this event/section
          competitionEvents = await uow.CompetitionEvents.Where(r => r.RodeoId == rodeoId).ToListAsync();
          eventEntries = await uow.EventEntries.Where(r => r.RodeoId == rodeoId).ToListAsync();
        }

        // The go is identified from the list, not the database, so competitionEventId has to be
        // one of the supplied or loaded competition events.
        CompetitionEvent compEvt = competitionEvents.Where(e => e.CompetitionEventId == competitionEventId).FirstOrDefault();

        // Collects every competition event id in the same go. For example, a go split over three
        // performances gives three ids, and an entry in any of them counts.
        List<int> competitionIds = competitionEvents.Where(d => d.GoNumber == compEvt.GoNumber && d.RodeoId == compEvt.RodeoId
          && d.EventId == compEvt.EventId).Select(d => d.CompetitionEventId).ToList();

        return eventEntries.Where(v => v.MemberId == memberId && competitionIds.Contains(v.CompetitionEventId.Value)).Count() > 0;
      }
      catch (Exception ex)
      {
        LoggerService.Instance.Log(LogLevel.Error, $"Error Getting CompetitionIds for event and go: {ex.Message}", ex);
        throw;
      }

    }


    /// <summary>
    /// Returns an entry of the member in the same rodeo, event and go number as competitionEvent,
    /// skipping entries whose competition event id is in excludedCompEvtIds. No ordering is
    /// applied, so when several entries match, the database decides which one comes back.
    /// </summary>
    public async Task<EventEntry> GetPreviousEventEntry(CompetitionEvent competitionEvent, int memberId, List<int> excludedCompEvtIds)
    {
      try
      {
        var uow = UnitOfWork;
        // The join to CompetitionEvents is what makes the go number and event of each entry
        // available to the filter.
        var response = await uow.EventEntries
          .Join(uow.CompetitionEvents, ee => ee.CompetitionEventId, ce => ce.CompetitionEventId, (ee, ce) => new { ee, ce })
          .Where(h => h.ee.MemberId == memberId &&
                      h.ce.GoNumber == competitionEvent.GoNumber &&
                      h.ee.RodeoId == competitionEvent.RodeoId &&
                      h.ce.EventId == competitionEvent.EventId &&
                      !excludedCompEvtIds.Contains(h.ee.CompetitionEventId.Value)).Select(h => h.ee)

          .FirstOrDefaultAsync();

        return response;
      }
      catch (Exception ex)
      {
        LoggerService.Instance.Log(LogLevel.Error, $"Error Getting previous Competition event: {ex.Message}", ex);
        throw;
      }

    }

    /// <summary>
    /// Returns the ids of the competition events for the rodeo, event and go given in the payoff
    /// parameters. A BracketNumber above zero narrows the result to that bracket; zero, a negative
    /// value or no value returns every bracket of the go.
    /// </summary>
    public List<int> GetCompetitionEventIds(PayoffCalculationParametersModel input)
    {
      var rodeoId = input.RodeoId;
      var eventId = input.EventId;
      var goNumber = input.GoNumber;
      var bracketId = input.BracketNumber;

      try
      {
        var uow = UnitOfWork;
        // The pattern "is > 0" is false for a null value as well as for zero, so both fall through
        // to the unfiltered query.
        if (bracketId is > 0)
          return uow.CompetitionEvents
          .Where(e => e.RodeoId == rodeoId && e.EventId == eventId && e.GoNumber == goNumber && e.BracketId == bracketId)
          .Select(e => e.CompetitionEventId).ToList();

        return uow.CompetitionEvents
          .Where(e => e.RodeoId == rodeoId && e.EventId == eventId && e.GoNumber == goNumber)
          .Select(e => e.CompetitionEventId).ToList();


      }
      catch (Exception ex)
      {
        LoggerService.Instance.Log(LogLevel.Error, $"Error Getting CompetitionIds for event and go: {ex.Message}", ex);
        throw;
      }

    }

    /// <summary>
    /// Loads competition events of the rodeo and event with their Competition and Event. A null
    /// bracketId matches every bracket, while a value matches only rows with that BracketId.
    /// </summary>
    public async Task<List<CompetitionEvent>> GetCompetitionsForEventAsync(int rodeoId, EventIds eventEntryId, int? bracketId = null)
    {
      try
      {
        return await UnitOfWork.CompetitionEvents
          .Include(e => e.Competition)
          .Include(e => e.Event)
          .Where(e => e.RodeoId == rodeoId && e.EventId == eventEntryId && (bracketId == null || e.BracketId == bracketId))
          .ToListAsync();
      }
      catch (Exception ex)
      {
        LoggerService.Instance.Log(LogLevel.Error, $"Error Getting Competitions for events: {ex.Message}", ex);
        throw;
      }

    }

    /// <summary>
    /// The stored row, read untracked so edits made elsewhere to an instance this service handed out
    /// earlier do not show through; changes are saved with AddOrUpdateCompetitionEvent.
    /// </summary>
    public Task<CompetitionEvent> GetCompetitionEvent(int competitionEventId)
    {
      return UnitOfWork.CompetitionEvents.AsNoTracking()
        .Include(e => e.Event).Include(p => p.Competition)
        .Where(c => c.CompetitionEventId == competitionEventId).FirstOrDefaultAsync();
    }

    /// <summary>
    /// Unlike GetCompetitionEvent, these rows are read with tracking, so changes to them can be
    /// saved by a later SaveChangesAsync on the same unit of work.
    /// </summary>
    public Task<List<CompetitionEvent>> GetCompetitionEvents(List<int> competitionEventIds)
    {
      return UnitOfWork.CompetitionEvents
        .Include(e => e.Event).Include(p => p.Competition)
        .Where(c => competitionEventIds.Contains(c.CompetitionEventId)).ToListAsync();
    }
    /// <summary>
    /// Blocks on the untracked lookup of the given row, then returns the distinct ids of all
    /// competition events with the same competition, event and go type, the given id included.
    /// </summary>
    public Task<List<int>> GetSamePerfCompetitionEvents(int competitionEventId)
    {
      CompetitionEvent ce = GetCompetitionEvent(competitionEventId).Result;
      return UnitOfWork.CompetitionEvents.Where(c => c.CompetitionId == ce.CompetitionId && c.EventId == ce.EventId
          && c.GoType == ce.GoType).Select(c => c.CompetitionEventId).Distinct().ToListAsync();
    }

    /// <summary>
    /// Loads the row tracked, sets the section number and saves it; an unknown id is ignored
    /// without an error.
    /// </summary>
    public async Task SaveSectionNumber(int competitionEventId, int sectionNumber)
    {
      var uow = UnitOfWork;

      CompetitionEvent compEvent = await uow.CompetitionEvents.SingleOrDefaultAsync(e => e.CompetitionEventId == competitionEventId);

      if (compEvent == null)
      {
        return;
      }
      compEvent.SectionNumber = sectionNumber;
      await uow.SaveChangesAsync();
    }

    /// <summary>
    /// Same pattern as SaveSectionNumber: an unknown id returns quietly, otherwise only GoType is
    /// changed and saved.
    /// </summary>
    public async Task SaveGoType(int competitionEventId, GoType newGoType)
    {
      var uow = UnitOfWork;

      CompetitionEvent compEvent = await uow.CompetitionEvents.SingleOrDefaultAsync(e => e.CompetitionEventId == competitionEventId);

      if (compEvent == null)
      {
        return;
      }
      compEvent.GoType = newGoType;
      await uow.SaveChangesAsync();
    }

    /// <summary>
    /// Only the first selected id is looked at. An empty list gives id 0, which normally finds no
    /// flow, so 0 is returned.
    /// </summary>
    public int GetCompetitionEntryCountFromFlow(List<int> selectedCompetitionEventIds)
    {
      var uow = UnitOfWork;
      int competitionEventId = selectedCompetitionEventIds.FirstOrDefault();

      // Only the flow row whose ChildType is Destination supplies the entry count.
      CompetitionEventFlow flow = uow.CompetitionEventFlows.FirstOrDefault(c => c.CompetitionEventId == competitionEventId && c.ChildType == EventFlowChildType.Destination);
      if (flow != null)
      {
        return flow.Entries;
      }
      return 0;
    }


    /// <summary>
    /// Get Competition Events associated to the same bracket/competition/go/section/ and have an event that is in the event's mapped child events
    /// </summary>
    /// <param name="competitionEvent"></param>
    /// <returns></returns>
    public List<CompetitionEvent> GetChildCompetitionEvents(int rodeoId, CompetitionEvent competitionEvent)
    {
      // The rodeoId argument plays no part in the query; the rodeo is fixed by the competition
      // event's own competition.
      try
      {

        List<CompetitionEvent> compEvts = new List<CompetitionEvent>();
        if (competitionEvent != null)
        {
          // The mapped child event ids are fetched first and passed as a list, so the query
          // matches them with a SQL IN.
          List<EventIds> eventIds = EventService.GetMappedChildEvents(competitionEvent.EventId);

          // A null BracketId and a BracketId of 0 are treated as the same bracket on both sides,
          // so an unbracketed parent matches unbracketed children.
          compEvts = UnitOfWork.CompetitionEvents
            .Include(x => x.Competition)
            .Include(x => x.Event)
            .Include(x => x.Rodeo)
            .Where(x => (x.BracketId ?? 0) == (competitionEvent.BracketId ?? 0)
                  && x.CompetitionId == competitionEvent.CompetitionId
                  && x.GoNumber == competitionEvent.GoNumber
                  && x.SectionNumber == competitionEvent.SectionNumber
                  && x.GoType == competitionEvent.GoType
                  && eventIds.Contains(x.EventId)).ToList();

        }

        return compEvts;
      }
      catch (Exception ex)
      {
        LoggerService.Instance.Log(LogLevel.Error, $"Error Getting child competition events: {ex.Message}", ex);
        throw;
      }

    }

    /// <summary>
    /// Get Competition Events associated to the same bracket/competition/go/section/ and have an event that is in the event's mapped child events
    /// </summary>
    /// <param name="competitionEvent"></param>
    /// <returns></returns>
    public async Task<List<CompetitionEvent>> GetChildCompetitionEventsAsync(int rodeoId, CompetitionEvent competitionEvent)
    {
      // Same filter as GetChildCompetitionEvents, but Competition, Event and Rodeo are not loaded
      // on the returned rows.
      try
      {

        List<CompetitionEvent> compEvts = new List<CompetitionEvent>();
        if (competitionEvent != null)
        {
          List<EventIds> eventIds = EventService.GetMappedChildEvents(competitionEvent.EventId);

          // A null competitionEvent skips the query and returns the empty list created above.
          _ = compEvts = await UnitOfWork.CompetitionEvents
            .Where(x => (x.BracketId ?? 0) == (competitionEvent.BracketId ?? 0)
                 && x.CompetitionId == competitionEvent.CompetitionId
                 && x.GoNumber == competitionEvent.GoNumber
                 && x.SectionNumber == competitionEvent.SectionNumber
                 && x.GoType == competitionEvent.GoType
                 && eventIds.Contains(x.EventId)).ToListAsync();
        }

        return compEvts;
      }
      catch (Exception ex)
      {
        LoggerService.Instance.Log(LogLevel.Error, $"Error Getting child Competition events: {ex.Message}", ex);
        throw;
      }
    }

    /// <summary>
    /// includeCompetition must be true for Competition to be loaded on the results. The rows are
    /// read untracked, so a screen's edits to them are saved only through
    /// AddOrUpdateCompetitionEvent, not with any other save of this service.
    /// </summary>
    public async Task<List<CompetitionEvent>> GetByEventRodeo(int rodeoId, List<EventIds> eventIds, bool includeShortGos, bool includeCompetition = false)
    {
      // The filter on rodeo and events runs in the database; Event is always loaded, and
      // Competition only when asked.
      IQueryable<CompetitionEvent> compEvts = UnitOfWork.CompetitionEvents.AsNoTracking().Where(x =>
                  x.RodeoId == rodeoId
                  && eventIds.Contains(x.EventId))
        .Include(e => e.Event);

      if (includeCompetition)
      {
        compEvts = compEvts.Include(x => x.Competition);
      }
      List<CompetitionEvent> response = await compEvts.ToListAsync();

      // Applied in memory after loading, and keeps LongGo rows only, so every other go type is
      // dropped, not just short gos.
      if (!includeShortGos)
      {
        response = response.Where(y => y.GoType == GoType.LongGo).ToList();
      }

      return response;
    }

    /// <summary>
    /// Looks at the CompetitionEvnetId and gathers all EventEntries for it, as well as the corresponding Performances  EventEntries (Team Roping()
    /// </summary>
    public async Task<bool> SetComplete(int compEvtId)
    {
      // The two stopwatches feed the PERF log lines: one times the whole call, the other is
      // restarted before each query.
      var totalStopwatch = Stopwatch.StartNew();
      var stepStopwatch = Stopwatch.StartNew();
      
      var uow = UnitOfWork;
      List<int> evtEntryIds = new List<int>();

      LoggerService.Instance.Info($"PERF: SetComplete - Started for CompEvtId={compEvtId}");

      // Query 1: Get CompetitionEvent
      stepStopwatch.Restart();
      // This first read is tracked; the row is fetched again later only when its flag must change.
      CompetitionEvent compEvt = await uow.CompetitionEvents.Include(c => c.Event)
        .Where(c => c.CompetitionEventId == compEvtId).FirstOrDefaultAsync();
      
      LoggerService.Instance.Info($"PERF: SetComplete - Query 1 (CompetitionEvent) completed in {stepStopwatch.ElapsedMilliseconds}ms");

      // A missing competition event, a missing Event or a missing event configuration all return
      // false without writing anything.
      if (compEvt == null)
      {
        if (LoggerService.Instance != null)
        {
          LoggerService.Instance.Warn($"SetComplete - CompetitionEventId={compEvtId} not found");
        }
        return false;
      }

      if (compEvt.Event == null)
      {
        if (LoggerService.Instance != null)
        {
          LoggerService.Instance.Error($"SetComplete - CompetitionEventId={compEvtId} has no associated Event");
        }
        return false;
      }

      // Query 2: Get EventEntries (AsNoTracking for performance - read-only)
      stepStopwatch.Restart();
      // Every entry in this competition event is loaded, turnouts included; TurnoutCodeId
      // separates them in the counts below.
      List<EventEntry> evtEntries = await uow.EventEntries.AsNoTracking().Where(x => x.CompetitionEventId == compEvt.CompetitionEventId).ToListAsync();
      LoggerService.Instance.Info($"PERF: SetComplete - Query 2 (EventEntries) completed in {stepStopwatch.ElapsedMilliseconds}ms, Count={evtEntries.Count}");

      evtEntryIds.Clear();
      evtEntryIds.AddRange(evtEntries.Select(ee => ee.EventEntryId));

      // Query 3: Get RideResults (AsNoTracking for performance - read-only)
      stepStopwatch.Restart();
      List<RideResult> rides;
      // Riding events rank by highest TotalScore and other events by lowest TotalTime. The order
      // does not change the counts that decide completion.
      if (compEvt.Event.EventType == EventType.Riding)
      {
        rides = await uow.Rides.AsNoTracking().Where(y => evtEntryIds.Contains(y.EventEntryId.Value))
          .OrderByDescending(o => o.TotalScore).ToListAsync();
      }
      else
      {
        //reverse the list so the rider with the lowest time is shifted to top
        rides = await uow.Rides.AsNoTracking().Where(y => evtEntryIds.Contains(y.EventEntryId.Value))
          .OrderBy(o => o.TotalTime).ToListAsync();
      }
      LoggerService.Instance.Info($"PERF: SetComplete - Query 3 (RideResults) completed in {stepStopwatch.ElapsedMilliseconds}ms, Count={rides.Count}, EventType={compEvt.Event.EventType}");

      // Calculate eventEntryCount and teamIds before any awaits to avoid collection modification issues
      int eventEntryCount = evtEntries.Count(t => t.TurnoutCodeId == null); //non home turn-outs

      List<int?> teamIds = new List<int?>();
      // Only team entries that have not turned out themselves are used to look up turnouts of the
      // same team elsewhere in the go.
      teamIds.AddRange(evtEntries.Where(e => e.TeamId.HasValue && e.TurnoutCodeId == null).Select(x => x.TeamId));

      // Query 4: Get GetTORelatedByTeam
      stepStopwatch.Restart();
      // Passing uow keeps the lookup on the same unit of work as the rest of this method.
      List<EventEntry> allTmps = await GetTORelatedByTeam(compEvt.RodeoId, teamIds, compEvtId, uow);
      LoggerService.Instance.Info($"PERF: SetComplete - Query 4 (GetTORelatedByTeam) completed in {stepStopwatch.ElapsedMilliseconds}ms, Count={allTmps.Count}, TeamIdsCount={teamIds.Count}");

      // Reride results are not counted, so a reride does not make an entry count twice.
      int rideResultCount = rides.Count(r => r.RerideCodeId == null);
      int tmpCount = allTmps.Count();
      // Team turnouts found in the go count as turnouts here and are taken out of the entry count
      // on the next line.
      int eventEntryTurnoutCount = evtEntries.Count(t => t.TurnoutCodeId != null) + tmpCount; // home turnouts
      eventEntryCount -= tmpCount; //don't count the TO entries in this competitionEvent

      // Query 5: Get EventConfiguration (AsNoTracking for performance - read-only)
      stepStopwatch.Restart();
      EventConfiguration eventConfig = await uow.EventConfigurations.AsNoTracking().Where(x => x.RodeoId == compEvt.RodeoId && x.EventId == compEvt.EventId).FirstOrDefaultAsync();
      if (eventConfig == null)
      {
        if (LoggerService.Instance != null)
        {
          LoggerService.Instance.Error($"SetComplete - EventConfiguration not found for RodeoId={compEvt.RodeoId}, EventId={compEvt.EventId}");
        }
        return false;
      }
      LoggerService.Instance.Info($"PERF: SetComplete - Query 5 (EventConfiguration) completed in {stepStopwatch.ElapsedMilliseconds}ms");

      // LeftRightJudgesSets is the number of results recorded per entry; 0 is treated as 1 so the
      // division below cannot fail.
      decimal rideCountPer = eventConfig.LeftRightJudgesSets;
      if (rideCountPer == 0)
      {
        if (LoggerService.Instance != null)
        {
          LoggerService.Instance.Warn($"SetComplete - EventConfiguration for RodeoId={compEvt.RodeoId}, EventId={compEvt.EventId} has 0 LeftRightJudgesSets");
        }
        rideCountPer = 1; //otherwise may have to wait for judgement count, which would set a divide by zero error
      }
      // This is decimal division, so there is no truncation: 16 results with 2 judge sets give 8,
      // while 17 give 8.5, which can never equal an integer entry count.
      rideCountPer = rideResultCount / rideCountPer;

      // needed re-adding EventEntries when back from results and change NumberOfRounds to trigger a new Competition Event(s)
      bool shouldUpdate = false;
      bool newValue = false;
      
      // Complete when each counted entry has its full set of results, or when every entry in the
      // competition event is counted as a turnout. Example: 8 entries, 16 non-reride results, 2
      // judge sets gives 8 == 8, so the flag becomes true.
      if (eventEntryCount == rideCountPer || eventEntryTurnoutCount == evtEntries.Count) //cowboy sorting needs this
      {
        if (compEvt.AllRidesComplete == false) //may be an unneeded extra hit to the DB in some scenarios
        {
          shouldUpdate = true;
          newValue = true;
        }
      }
      else
      {
        // A competition event that was complete but no longer meets the rule, for example after
        // entries were added back, is reset to false.
        if (compEvt.AllRidesComplete == true)
        {
          shouldUpdate = true;
          newValue = false;
        }
      }

      // The database is written only when the stored flag differs from the computed one.
      if (shouldUpdate)
      {
        // Query 6: Get CompetitionEvent for update (tracked entity)
        stepStopwatch.Restart();
        // The tracked row is read by id again, and only its AllRidesComplete is changed before
        // SaveChangesAsync.
        CompetitionEvent compToSet = await uow.CompetitionEvents.FirstOrDefaultAsync(c => c.CompetitionEventId == compEvtId);
        if (compToSet == null)
        {
          if (LoggerService.Instance != null)
          {
            LoggerService.Instance.Error($"SetComplete - CompetitionEventId={compEvtId} could not be refetched for update");
          }
          return false;
        }

        compToSet.AllRidesComplete = newValue;
        await uow.SaveChangesAsync();
        LoggerService.Instance.Info($"PERF: SetComplete - SaveChanges completed in {stepStopwatch.ElapsedMilliseconds}ms, AllRidesComplete={newValue}");
        
        //this sync here so the response reflects the update...kinda redundent, but need
        compEvt.AllRidesComplete = newValue;
      }
      else
      {
        LoggerService.Instance.Info($"PERF: SetComplete - No update needed, AllRidesComplete={compEvt.AllRidesComplete}");
      }

      totalStopwatch.Stop();
      LoggerService.Instance.Info($"PERF: SetComplete - TOTAL COMPLETED in {totalStopwatch.ElapsedMilliseconds}ms, CompEvtId={compEvtId}, Result={compEvt.AllRidesComplete}");

      // The result is the flag as stored after this call, whether or not it changed.
      return compEvt.AllRidesComplete;
    }

    /// <summary>
    /// Batch version of SetComplete that processes multiple competition events efficiently.
    /// Uses batch queries and only updates events that need changes.
    /// </summary>
    public async Task<Dictionary<int, bool>> SetCompleteBatch(List<int> compEvtIds)
    {
      // Applies the same completion rule as SetComplete to many competition events with one query
      // per table and one save. The result only has keys for ids that were found; an id with no
      // Event keeps its stored flag, and an id with no event configuration gets no key at all.
      var totalStopwatch = Stopwatch.StartNew();
      var stepStopwatch = Stopwatch.StartNew();
      
      // A null or empty id list returns an empty dictionary without touching the database.
      if (compEvtIds == null || !compEvtIds.Any())
      {
        LoggerService.Instance.Info("PERF: SetCompleteBatch - No competition events to process");
        return new Dictionary<int, bool>();
      }

      LoggerService.Instance.Info($"PERF: SetCompleteBatch - Started for {compEvtIds.Count} competition events: {string.Join(",", compEvtIds)}");

      var uow = UnitOfWork;
      var results = new Dictionary<int, bool>();

      // Batch query 1: Get all CompetitionEvents
      stepStopwatch.Restart();
      List<CompetitionEvent> compEvts = await uow.CompetitionEvents.Include(c => c.Event)
        .Where(c => compEvtIds.Contains(c.CompetitionEventId)).ToListAsync();
      LoggerService.Instance.Info($"PERF: SetCompleteBatch - Query 1 (CompetitionEvents) completed in {stepStopwatch.ElapsedMilliseconds}ms, Count={compEvts.Count}");
      
      if (!compEvts.Any())
      {
        LoggerService.Instance.Info("PERF: SetCompleteBatch - No competition events found");
        return results;
      }

      // Batch query 2: Get all EventEntries (bulk query, AsNoTracking for performance - read-only)
      stepStopwatch.Restart();
      // A null CompetitionEventId is compared as 0, so entries without a competition event are not
      // picked up by any real id.
      List<EventEntry> allEvtEntries = await uow.EventEntries.AsNoTracking().Where(x => compEvtIds.Contains(x.CompetitionEventId ?? 0)).ToListAsync();
      LoggerService.Instance.Info($"PERF: SetCompleteBatch - Query 2 (EventEntries) completed in {stepStopwatch.ElapsedMilliseconds}ms, Count={allEvtEntries.Count}");

      // Batch query 3: Get all RideResults
      stepStopwatch.Restart();
      // The entry ids are copied into a list so the ride query can send them as fixed values.
      List<int> allEventEntryIds = allEvtEntries.Select(ee => ee.EventEntryId).ToList();
      List<RideResult> allRides = await uow.Rides.AsNoTracking().Where(y => allEventEntryIds.Contains(y.EventEntryId.Value)).ToListAsync();
      LoggerService.Instance.Info($"PERF: SetCompleteBatch - Query 3 (RideResults) completed in {stepStopwatch.ElapsedMilliseconds}ms, Count={allRides.Count}");

      // Batch query 4: Get all TeamTurnouts (process per RodeoId to avoid race conditions)
      stepStopwatch.Restart();
      // Get all teamIds before any awaits to avoid collection modification issues
      List<int?> allTeamIds = allEvtEntries.Where(e => e.TeamId.HasValue && e.TurnoutCodeId == null).Select(x => x.TeamId).Distinct().ToList();
      // GetTORelatedByTeam is called once for each rodeo and each requested id, always with the
      // team ids of the whole batch; it uses the id only to find a go number.
      List<int> distinctRodeoIds = compEvts.Select(ce => ce.RodeoId).Distinct().ToList();
      List<EventEntry> allTmps = new List<EventEntry>();
      foreach (int rodeoId in distinctRodeoIds)
      {
        foreach (int compEvtId in compEvtIds)
        {
          List<EventEntry> tmps = await GetTORelatedByTeam(rodeoId, allTeamIds, compEvtId, uow);
          if (tmps != null)
          {
            // Remove duplicates by checking if the incoming collection already contains any of these entries
            var existingIds = allTmps.Select(x => x.EventEntryId).ToList();
            // Entries already gathered by an earlier call are removed by EventEntryId, so each
            // turnout is counted at most once in allTmps.
            tmps.RemoveAll(x => existingIds.Contains(x.EventEntryId)); // Remove items that are already in the collection
          }
          allTmps.AddRange(tmps);
        }
      }
      LoggerService.Instance.Info($"PERF: SetCompleteBatch - Query 4 (TeamTurnouts) completed in {stepStopwatch.ElapsedMilliseconds}ms, Count={allTmps.Count}");

      // Batch query 5: Get all EventConfigurations
      stepStopwatch.Restart();
      // Configurations are fetched for every rodeo and event found in the batch, then matched to
      // each row by both keys in memory.
      List<EventIds> eventIds = compEvts.Select(ce => ce.EventId).Distinct().ToList();
      List<int> rodeoIds = compEvts.Select(ce => ce.RodeoId).Distinct().ToList();
      List<EventConfiguration> allEventConfigs = await uow.EventConfigurations.AsNoTracking().Where(x => rodeoIds.Contains(x.RodeoId) && eventIds.Contains(x.EventId)).ToListAsync();
      LoggerService.Instance.Info($"PERF: SetCompleteBatch - Query 5 (EventConfigurations) completed in {stepStopwatch.ElapsedMilliseconds}ms, Count={allEventConfigs.Count}");

      // Process each competition event in memory
      stepStopwatch.Restart();
      // Rows whose flag must change are collected here so they can be written with one save after
      // the loop.
      var eventsNeedingUpdate = new List<(CompetitionEvent compEvt, bool newValue)>();

      foreach (CompetitionEvent compEvt in compEvts)
      {
        if (compEvt.Event == null)
        {
          LoggerService.Instance.Warn($"PERF: SetCompleteBatch - CompetitionEventId={compEvt.CompetitionEventId} has no associated Event, skipping");
          // Rows without an Event are reported with their current flag and never updated.
          results[compEvt.CompetitionEventId] = compEvt.AllRidesComplete;
          continue;
        }

        // Filter EventEntries for this competition event (already loaded)
        List<EventEntry> evtEntries = allEvtEntries.Where(ee => ee.CompetitionEventId == compEvt.CompetitionEventId).ToList();
        List<int> evtEntryIds = evtEntries.Select(ee => ee.EventEntryId).ToList();

        // Filter RideResults for these EventEntries
        List<RideResult> rides = compEvt.Event.EventType == EventType.Riding
          ? allRides.Where(r => evtEntryIds.Contains(r.EventEntryId.Value)).OrderByDescending(o => o.TotalScore).ToList()
          : allRides.Where(r => evtEntryIds.Contains(r.EventEntryId.Value)).OrderBy(o => o.TotalTime).ToList();

        // Calculate eventEntryCount and teamIds before any awaits to avoid collection modification issues
        List<int?> teamIds = evtEntries.Where(e => e.TeamId.HasValue && e.TurnoutCodeId == null).Select(x => x.TeamId).ToList();

        // Get turnouts for this competition event
        List<EventEntry> allTmpsForComp = allTmps.Where(t => teamIds.Contains(t.TeamId) && t.RodeoId == compEvt.RodeoId && t.GoNumber == compEvt.GoNumber).ToList();

        // Get EventConfiguration for this competition event
        EventConfiguration eventConfig = allEventConfigs.FirstOrDefault(x => x.RodeoId == compEvt.RodeoId && x.EventId == compEvt.EventId);
        // Without a configuration the row is skipped before results is set, so its id is missing
        // from the returned dictionary.
        if (eventConfig == null)
        {
          LoggerService.Instance.Warn($"PERF: SetCompleteBatch - No EventConfiguration found for CompEvtId={compEvt.CompetitionEventId}, RodeoId={compEvt.RodeoId}, EventId={compEvt.EventId}");
          continue;
        }

        // These counts and the division below follow SetComplete, including the decimal division
        // and the substitution of 1 for 0 judge sets.
        int eventEntryCount = evtEntries.Count(t => t.TurnoutCodeId == null);
        int rideResultCount = rides.Count(r => r.RerideCodeId == null);
        int tmpCount = allTmpsForComp.Count();
        int eventEntryTurnoutCount = evtEntries.Count(t => t.TurnoutCodeId != null) + tmpCount;
        eventEntryCount -= tmpCount;

        decimal rideCountPer = eventConfig.LeftRightJudgesSets;
        if (rideCountPer == 0)
        {
          if (LoggerService.Instance != null)
          {
            LoggerService.Instance.Warn($"SetCompleteBatch - EventConfiguration for RodeoId={compEvt.RodeoId}, EventId={compEvt.EventId} has 0 LeftRightJudgesSets");
          }
          rideCountPer = 1;
        }
        rideCountPer = rideResultCount / rideCountPer;

        bool shouldBeComplete = false;
        // Same rule as SetComplete: complete when the entry count equals results per judge set, or
        // when every entry is counted as a turnout.
        if (eventEntryCount == rideCountPer || eventEntryTurnoutCount == evtEntries.Count)
        {
          shouldBeComplete = true;
        }

        // Only update if state changed
        if (compEvt.AllRidesComplete != shouldBeComplete)
        {
          eventsNeedingUpdate.Add((compEvt, shouldBeComplete));
        }

        // Every row that reached this point gets its computed value, whether or not it changed.
        results[compEvt.CompetitionEventId] = shouldBeComplete;
      }
      LoggerService.Instance.Info($"PERF: SetCompleteBatch - Processing completed in {stepStopwatch.ElapsedMilliseconds}ms, EventsNeedingUpdate={eventsNeedingUpdate.Count}");

      // Only save if updates are needed
      if (eventsNeedingUpdate.Any())
      {
        // Only the flags of the changed rows are set before the single save.
        stepStopwatch.Restart();
        // The entities are already loaded in the context, so we can just update them and save
        foreach (var (compEvt, newValue) in eventsNeedingUpdate)
        {
          compEvt.AllRidesComplete = newValue;
        }
        // Single SaveChanges for all updates (batch)
        await uow.SaveChangesAsync();
        LoggerService.Instance.Info($"PERF: SetCompleteBatch - SaveChanges completed in {stepStopwatch.ElapsedMilliseconds}ms, UpdatedCount={eventsNeedingUpdate.Count}");
      }
      else
      {
        LoggerService.Instance.Info($"PERF: SetCompleteBatch - No updates needed, all events already have correct status");
      }

      totalStopwatch.Stop();
      LoggerService.Instance.Info($"PERF: SetCompleteBatch - TOTAL COMPLETED in {totalStopwatch.ElapsedMilliseconds}ms, ProcessedCount={compEvts.Count}");

      return results;
    }



    /// <summary>
    /// Returns turnout entries in the rodeo whose team id is in teamIds and whose competition event
    /// has the same go number as competitionEventId, across every event in that go. Member, its
    /// CardType and CompetitionEvent are loaded, and results are ordered by EventId.
    /// </summary>
    private async Task<List<EventEntry>> GetTORelatedByTeam(int rodeoId, List<int?> teamIds, int competitionEventId, ISecretarySystemUnitOfWork uow)
    {
      // A null unit of work falls back to the service's own UnitOfWork.
      if (uow == null)
      {
        uow = UnitOfWork;
      }
      try
      {
        // The go number comes from the given competition event. An unknown id finds no entries.
        CompetitionEvent selfEvt = await GetCompetitionEvent(competitionEventId);
        // The go number is read through GetCompetitionEvent, not through uow.
        if (selfEvt == null)
        {
          return new List<EventEntry>();
        }
        int goNum = selfEvt.GoNumber;

        // An entry with no TeamId is compared as team 0, and only entries with a turnout code are
        // returned.
        return await uow.EventEntries.AsNoTracking().Include(e => e.Member).Include("Member.CardType")
        .Join(uow.CompetitionEvents, ee => ee.CompetitionEventId, ce => ce.CompetitionEventId, (EventEntries, CompetitionEvents) => new { EventEntries, CompetitionEvents })
        .Where(e => e.EventEntries.RodeoId == rodeoId &&
                                teamIds.Contains(e.EventEntries.TeamId ?? 0) &&
                                e.CompetitionEvents.GoNumber == goNum &&
                                e.EventEntries.TurnoutCodeId != null) //team doctor turnouts
        .OrderBy(e => e.CompetitionEvents.EventId)
        .Select(e => e.EventEntries)
        .Include(e => e.CompetitionEvent).ToListAsync();
      }
      catch (Exception ex)
      {
        if (LoggerService.Instance != null)
        {
          LoggerService.Instance.Log(LogLevel.Error, ex, "Error in GetRelatedByTeam");
        }
        throw;
      }
    }


    /// <summary>
    /// Ids of all competition events of one go, across all brackets, sections and competitions.
    /// </summary>
    private Task<List<int>> GetCompetitionEventIdsForGo(int rodeoId, EventIds eventId, int goNumber)
    {
      return UnitOfWork.CompetitionEvents
        .Where(c => c.RodeoId == rodeoId && c.EventId == eventId && c.GoNumber == goNumber)
        .Select(c => c.CompetitionEventId).ToListAsync();
    }

    /// <summary>
    /// An empty go returns false; otherwise the result is true only when every competition event in
    /// it has AllRidesComplete set.
    /// </summary>
    public async Task<bool> IsGoComplete(int rodeoId, EventIds eventId, int goNumber)
    {
      List<int> competitionEventIds = await GetCompetitionEventIdsForGo(rodeoId, eventId, goNumber);
      if (!competitionEventIds.Any())
      {
        return false;
      }
      // The check relies on stored flags, so it reflects ride results only after SetComplete or
      // SetCompleteBatch has run for each row.
      return await UnitOfWork.CompetitionEvents.Where(c => competitionEventIds.Contains(c.CompetitionEventId))
        .AllAsync(c => c.AllRidesComplete);
    }

    private Task<List<int>> GetCompetitionEventIdsForBracket(int rodeoId, EventIds eventId, int bracketId)
    {
      return UnitOfWork.CompetitionEvents
        .Where(c => c.RodeoId == rodeoId && c.EventId == eventId && c.BracketId == bracketId)
        .Select(c => c.CompetitionEventId).ToListAsync();
    }

    /// <summary>
    /// A null BracketId is looked up as bracket 0. If no rows match, AllAsync over an empty set is
    /// true, so a bracket with no rows counts as complete.
    /// </summary>
    public async Task<bool> IsBracketComplete(CompetitionEvent compEvent)
    {
      List<int> competitionEventIds = await GetCompetitionEventIdsForBracket(compEvent.RodeoId, compEvent.EventId, compEvent.BracketId.GetValueOrDefault());
      return await UnitOfWork.CompetitionEvents.Where(c => competitionEventIds.Contains(c.CompetitionEventId))
        .AllAsync(c => c.AllRidesComplete);
    }

    /// <summary>
    /// Ids of every competition event that shares the rodeo, event and competition, across gos and
    /// sections.
    /// </summary>
    private Task<List<int>> GetCompetitionEventIdsForCompetition(int rodeoId, EventIds eventId, int competitionId)
    {
      return UnitOfWork.CompetitionEvents
        .Where(c => c.RodeoId == rodeoId && c.EventId == eventId && c.CompetitionId == competitionId)
        .Select(c => c.CompetitionEventId).ToListAsync();
    }

    /// <summary>
    /// Unlike IsGoComplete there is no empty check, so no matching rows give true.
    /// </summary>
    public async Task<bool> IsCompetitionComplete(CompetitionEvent compEvent)
    {
      List<int> competitionEventIds = await GetCompetitionEventIdsForCompetition(compEvent.RodeoId, compEvent.EventId, compEvent.CompetitionId);
      return await UnitOfWork.CompetitionEvents.Where(c => competitionEventIds.Contains(c.CompetitionEventId))
        .AllAsync(c => c.AllRidesComplete);
    }

    /// <summary>
    /// Ids of competition events in one section of one go of the event.
    /// </summary>
    private Task<List<int>> GetCompetitionEventIdsForSection(int rodeoId, EventIds eventId, int goNumber, int sectionNumber)
    {
      return UnitOfWork.CompetitionEvents
        .Where(c => c.RodeoId == rodeoId && c.EventId == eventId && c.GoNumber == goNumber && c.SectionNumber == sectionNumber)
        .Select(c => c.CompetitionEventId).ToListAsync();
    }

    /// <summary>
    /// Returns the section 0 row that shares rodeo, event, competition, go number and go type with
    /// compEvt, or null if there is none.
    /// </summary>
    public async Task<CompetitionEvent> GetZeroSectionCompetitionEvent(CompetitionEvent compEvt)
    {
      return await UnitOfWork.CompetitionEvents
        .Where(c => c.RodeoId == compEvt.RodeoId && c.EventId == compEvt.EventId && c.CompetitionId == compEvt.CompetitionId && c.GoNumber == compEvt.GoNumber && c.GoType == compEvt.GoType && c.SectionNumber == 0)
        .FirstOrDefaultAsync();
    }

    /// <summary>
    /// As in IsCompetitionComplete, a section with no rows counts as complete.
    /// </summary>
    public async Task<bool> IsSectionComplete(CompetitionEvent compEvent)
    {
      List<int> competitionEventIds = await GetCompetitionEventIdsForSection(compEvent.RodeoId, compEvent.EventId, compEvent.GoNumber, compEvent.SectionNumber);
      return await UnitOfWork.CompetitionEvents.Where(c => competitionEventIds.Contains(c.CompetitionEventId))
        .AllAsync(c => c.AllRidesComplete);
    }

    /// <summary>
    /// Decides from stored completion flags whether a payout can be calculated for the given
    /// competition events. Only the first event is used to pick the group to check: FinalShowdown
    /// always checks its whole competition, and other go types follow the configuration's
    /// PayoffAction.
    /// </summary>
    public async Task<bool> DoCalcPayout(EventConfiguration eventConfig, List<CompetitionEvent> compEvents)
    {
      //if any competition event is overwritten, return false
      if (compEvents != null)
      {
        // A single overwritten payout in the list makes the whole answer false, whatever the
        // completion state.
        if (compEvents.Any(c => c.IsPayoutOverwritten))
        {
          return false; // Overwritten payouts do not validate against ride results
        }

      }

      bool isComplete = false;

      if (compEvents.First().GoType == GoType.FinalShowdown)
      {
        isComplete = await IsCompetitionComplete(compEvents.First());
      }
      else
      {
        // A PayoffAction not listed here leaves isComplete false.
        switch (eventConfig.PayoffActionEnum)
        {
          case PayoffAction.Go:
            isComplete = await IsGoComplete(compEvents.First().RodeoId, compEvents.First().EventId, compEvents.First().GoNumber);
            break;
          case PayoffAction.Performance:
            isComplete = await IsCompetitionComplete(compEvents.First());
            break;
          case PayoffAction.Bracket:
            isComplete = await IsBracketComplete(compEvents.First());
            break;
          case PayoffAction.Section:
            isComplete = await IsSectionComplete(compEvents.First());
            break;
        }
      }
      return isComplete;
    }


    /// <summary>
    /// A null argument is ignored. An id of 0 is only logged as an add; AddOrUpdate itself matches
    /// on the entity key, so an existing key updates the row and a new one inserts it, and the
    /// change is saved at once.
    /// </summary>
    public async Task AddOrUpdateCompetitionEvent(CompetitionEvent compEvent)
    {
      try
      {
        if (compEvent == null)
        {
          return;
        }

        if (compEvent.CompetitionEventId == 0)
        {
          LoggerService.Instance.Audit($"Adding new competition event with competitionId: {compEvent.CompetitionId} and eventid: {compEvent.EventId} and go number: {compEvent.GoNumber}", compEvent);
        }
        else
        {
          LoggerService.Instance.Audit($"Updating competition Event with id: {compEvent.CompetitionEventId}", compEvent);
        }

        var uow = UnitOfWork;

        // AddOrUpdate attaches the given instance, so untracked rows read by GetCompetitionEvent
        // or GetByEventRodeo can be saved here.
        uow.CompetitionEvents.AddOrUpdate(compEvent);

        await uow.SaveChangesAsync();
      }
      catch (Exception ex)
      {
        // HandleException runs first, then the original exception is rethrown to the caller.
        HandleException(ex);
        throw;
      }
    }


    /// <summary>
    /// True when the rodeo and event have at least one LongGo competition event whose competition
    /// type is not Unknown.
    /// </summary>
    public async Task<bool> HasPerformances(int rodeoId, EventIds eventId)
    {
      var uow = UnitOfWork;

      // The Competition navigation is read inside the query, so the database joins to competitions
      // and no rows are loaded.
      return await uow.CompetitionEvents.Where(ce => ce.RodeoId == rodeoId && ce.EventId == eventId && ce.GoType == GoType.LongGo && ce.Competition.CompetitionType != CompetitionType.Unknown).AnyAsync();

    }


    /// <summary>
    /// The audit entry is written before the lookup, so it is logged even when the id does not
    /// exist; an unknown id deletes nothing and does not throw.
    /// </summary>
    public async Task DeleteCompetitionEvent(int competitionEventId)
    {
      LoggerService.Instance.Audit($"Deleting competitionEvent {competitionEventId}");

      var uow = UnitOfWork;
      CompetitionEvent compEvent = await uow.CompetitionEvents.SingleOrDefaultAsync(c => c.CompetitionEventId == competitionEventId);

      if (compEvent != null)
      {
        uow.CompetitionEvents.Remove(compEvent);
        await uow.SaveChangesAsync();
      }
    }
  }
}
