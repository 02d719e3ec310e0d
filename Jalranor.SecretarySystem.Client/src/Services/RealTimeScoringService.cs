/*
 * Queues local scoring changes (changed ride results, changed event entries, removed ride results)
 * as RealTimeScoringItem rows and pushes them to a remote scoring service. Once a competition
 * event has all rides complete, it also posts rodeo standings and, for world standings finals
 * rodeos, world standings. Work arrives from a RealTimeScoringEvent on the event aggregator, whose
 * handler runs the enqueue-and-drain overload on a background task. The drain overload reads
 * pending rows oldest first and passes them to the worker. The worker builds payloads, posts them,
 * deletes rows that succeeded, stores messages on rows that failed, and saves.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Services.Contracts;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Contracts.WebApi;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.SecretarySystem.Services.Reporting;

namespace Jalranor.SecretarySystem.Client.Services
  {
  public class RealTimeScoringService : IRealTimeScoringService, IHandleWithTask<RealTimeScoringEvent>
    {
    /// <summary>
    /// The instance subscribes itself only after every dependency is assigned, so Handle can
    /// receive RealTimeScoringEvent messages from then on.
    /// </summary>
    public RealTimeScoringService(ISecretarySystemUnitOfWork unitOfWork, IStandingsService standingsService, IEventAggregator eventAggregator, 
      IRealTimeScoringScoreServeService realTimeScoringScoreServeService, IUserSettingService userSettingService, IRideResultService rideResultService)
      {
      UnitOfWork = unitOfWork;
      EventAggregator = eventAggregator;
      RealTimeScoringScoreServeService = realTimeScoringScoreServeService;
      UserSettingService = userSettingService;
      RideResultService = rideResultService;
      StandingsService = standingsService;
      EventAggregator.Subscribe(this);
      }

    private ISecretarySystemUnitOfWork UnitOfWork { get; }
    private IEventAggregator EventAggregator { get; }
    private IRealTimeScoringScoreServeService RealTimeScoringScoreServeService { get; }
    private IUserSettingService UserSettingService { get; }
    private IRideResultService RideResultService { get; }
    private IStandingsService StandingsService { get; }
    /// <summary>
    /// Set for the duration of a drain; a drain that finds it set returns at once instead of
    /// reading the same rows again.
    /// </summary>
    private bool Working { get; set; }
    /// <summary>
    /// Pending rows only. Rows tried 10 or more times are no longer picked up but stay in the
    /// table. The worker increments the counter only for added items, so removal rows stay in this
    /// query until they are deleted.
    /// </summary>
    private IQueryable<RealTimeScoringItem> Query => UnitOfWork.RealTimeScoringItems.Where(i=>i.ProcessingAttemptCount < 10);

    /// <summary>
    /// Real-time scoring counts as on only for the secretary of record or an admin user. Even then,
    /// the stored UseRealTimeScoring setting must load and parse as true; a failed setting lookup
    /// counts as off.
    /// </summary>
    private async Task<bool> GetUseRealTimeScoring()
      {
      if (!ApplicationState.SecretaryOfRecord && ApplicationState.CurrentUser?.IsAdmin != true)
        return false;

      var response = await UserSettingService.GetUserSetting(UserSettingType.UseRealTimeScoring);
      return response.Success && StringUtil.DoBoolParseFromString(response.Result);
      }
    
    /// <summary>
    /// rodeoId is not read here; the worker takes rodeo ids from the data behind each item. Nothing
    /// runs when scoring is off, the network is down, or another drain is in progress.
    /// </summary>
    public async Task ProcessScores(int rodeoId)
      {
      if (!await GetUseRealTimeScoring().ConfigureAwait(false) ||
          !ApplicationState.IsNetworkConnected || Working)
        return;

      Working = true;

      try
        {
        // The early return skips the reset at the end of the method, so Working is cleared here.
        if (!await Query.AnyAsync().ConfigureAwait(false))
          {
          Working = false;
          return;
          }

        // Ordering by ScoreDate hands the worker changes in the order they were queued.
        var items = await Query.OrderBy(i => i.ScoreDate).ToListAsync().ConfigureAwait(false);

        var ids = items.Select(s=>s.SyncId).ToList();
        // Removals, and queued items whose SyncId matches an existing ride result id, go on to the
        // worker. Event-entry items pass only when a ride happens to share that id.
        var rideResIds = UnitOfWork.Rides.Where(x => ids.Contains(x.RideResultId)).Select(x=>x.RideResultId).ToList();
        // Example: queued SyncIds 5 (added) and 7 (removal), with rides existing only for 9. Item
        // 5 is dropped and 7 is kept. Dropped rows are not deleted, so a later drain sees them
        // again.
        items = items.Where(x=>!x.IsAdded || rideResIds.Contains(x.SyncId)).ToList();
        await ProcessScoresWorker(items).ConfigureAwait(false);
        }
      catch (Exception ex)
        {
        // The exception is logged and not rethrown, so execution falls through to the Working
        // reset below.
        Console.WriteLine(ex);
        LoggerService.Instance.Error(ex, ApplicationState.RodeoId);
        }

      Working = false;
      }

    /// <summary>
    /// Each of the three lists is enumerated, so each must be non-null. Changed ride results become
    /// added ride items, removed ones become non-added ride items, and changed event entries become
    /// added non-ride items.
    /// </summary>
    public async Task ProcessScores(int rodeoId, List<int> changedRideResultIds, List<int> removedRideResultsIds, List<int> changedEventEntryIds)
      {
      if(!await GetUseRealTimeScoring().ConfigureAwait(false))
        return;

      var items = new List<RealTimeScoringItem>();
      
      foreach (var id in changedRideResultIds)
        {
        var item = new RealTimeScoringItem {SyncId = id, ScoreDate = DateTime.UtcNow, IsAdded = true, IsRideResult = true};
        items.Add(item);
        }

      foreach (var id in removedRideResultsIds)
        {
        var item = new RealTimeScoringItem {SyncId = id, ScoreDate = DateTime.UtcNow, IsAdded = false, IsRideResult = true};
        items.Add(item);
        }

      foreach (var id in changedEventEntryIds)
        {
        var item = new RealTimeScoringItem {SyncId = id, ScoreDate = DateTime.UtcNow, IsAdded = true, IsRideResult = false};
        items.Add((item));
        }

      // A failed save is only logged. The drain below still runs, so rows queued earlier are
      // processed even when these new ones were not stored.
      try
        {
        UnitOfWork.RealTimeScoringItems.AddRange(items);
        await UnitOfWork.SaveChangesAsync().ConfigureAwait(false);
        Console.Write("DONE");
        }
      catch (Exception exc)
        {
        LoggerService.Instance.Log(LogLevel.Error, exc, "Error saving realtime result items");
        }

      // The drain reads from the database, so only rows that were saved are processed.
      await ProcessScores(rodeoId).ConfigureAwait(false);
      }

    private async Task ProcessScoresWorker(IEnumerable<RealTimeScoringItem> items)
      {
      if (items == null || !items.Any())
        return;

      var scores = new List<RodeoScoreModel>();
      var completedCompetitionEvents = new List<CompetitionEvent>();

      // Only added items become score payloads and count as an attempt; removal items are handled
      // further down.
      foreach (var item in items.Where(s => s.IsAdded))
        {
        ++item.ProcessingAttemptCount;
        var score = item.IsRideResult ? GetRideData(item.SyncId) : GetEventData(item.SyncId);

        if (score != null)
          {
          // GetEventData fills only TotalScore, from the turnout code. An event entry with no
          // turnout code is therefore turned into a removal rather than posted empty. A ride posts
          // even with no values. A null score means the ride or entry no longer exists; nothing is
          // posted and the row stays queued.
          if (string.IsNullOrEmpty(score.TotalTime) && string.IsNullOrEmpty(score.TotalScore) && !item.IsRideResult)
            item.IsAdded = false;
          else
            scores.Add(score);
          }
        }

      // Each distinct remote competition event id must match a local CompetitionEvent, or First
      // throws. Reload refreshes AllRidesComplete from the database in case the tracked entity was
      // read before the latest change.
      foreach (var competitionEventId in scores.Select(s => s.CompetitionEventId).Distinct())
        {
        var competitionEvent = UnitOfWork.CompetitionEvents.Include(c => c.Event).Include(c => c.Rodeo)
          .First(c => c.ZensavanId == competitionEventId);
        UnitOfWork.Entry(competitionEvent).Reload();
        if (competitionEvent.AllRidesComplete)
          completedCompetitionEvents.Add(competitionEvent);
        }

      // PostScores is called even when scores is empty, for example when the batch holds only
      // removals.
      var results = await RealTimeScoringScoreServeService.PostScores(scores).ConfigureAwait(false);
      // The rodeo comes from the first score. With no scores, or no matching local rodeo,
      // FirstOrDefault yields the default value.
      var zensavanRodeoId = scores.Select(s => s.RodeoId).Distinct().FirstOrDefault();
      var rodeoTypeId = UnitOfWork.Rodeos.Where(r => r.ZensavanRodeoId == zensavanRodeoId).Select(r => r.RodeoTypeId).FirstOrDefault();
      // Remove matches rows by SyncId regardless of IsRideResult. Failed results keep their rows
      // and only get their Message set.
      Remove(results.Where(r => r.Success).Select(r => r.LocalRideResultId));
      Update(results.Where(r => !r.Success));

      // This takes the removals plus entries turned into removals above, deduplicated, and maps
      // each SyncId to IsRideResult. If one SyncId appears as both a ride and an entry removal,
      // ToDictionary throws and the drain's catch logs it.
      var itemsToRemove = Enumerable.DistinctBy(items.Where(i => !i.IsAdded), p => new { p.SyncId, p.IsAdded, p.IsRideResult }).ToDictionary(i => i.SyncId, i => i.IsRideResult);

      if (itemsToRemove != null && itemsToRemove.Count() > 0)
        {
        var removeResults = await RealTimeScoringScoreServeService.RemoveScores(itemsToRemove).ConfigureAwait(false);
        Remove(removeResults.Where(r => r.Success).Select(r => r.RideResultId ?? 0));
        // Entry removals (value false) are deleted from the queue whatever the remote result was,
        // so they are never retried.
        var itemsToRemvoeMembers = itemsToRemove.Where(v => v.Value == false).ToDictionary(v => v.Key, v => v.Value).Keys.ToList();
        Remove(itemsToRemvoeMembers);
        Update(removeResults.Where(r => !r.Success));
        }

      // This single save commits the deletions and the incremented attempt counters; Update has
      // already saved the failure messages.
      await UnitOfWork.SaveChangesAsync().ConfigureAwait(false);

      // Standings are built only when an event touched in this batch has all rides complete.
      if (!completedCompetitionEvents.Any())
        return;

      var rodeoStandings = new List<RodeoStandingRecord>();
      var worldStandings = new List<WorldStandingRecord>();
      foreach (var completedCompetitionEvent in completedCompetitionEvents)
        {
        // For world standings finals rodeos, each completed event also adds world event standings
        // and world all-around standings.
        if (rodeoTypeId.IsWorldStandingsFinals())
          {
          var worldStandingsResults = await StandingsService.GetWorldStandings(completedCompetitionEvent.RodeoId, new List<EventIds> { completedCompetitionEvent.EventId }).ConfigureAwait(false);
          if (worldStandingsResults != null)
            {
            var worldStands = await CreateWorldStanding(worldStandingsResults).ConfigureAwait(false);
            worldStandings.AddRange(worldStands);
            }

          var aastandingsResults = await StandingsService.GetWorldAllAroundStandings(completedCompetitionEvent.RodeoId).ConfigureAwait(false);
          if (aastandingsResults != null)
            {
            var allAroundStands = await CreateAllAroundStanding(aastandingsResults).ConfigureAwait(false);
            worldStandings.AddRange(allAroundStands);
            }
          }

        var rodeoStands = await CreateRodeoStanding(completedCompetitionEvent).ConfigureAwait(false);
        rodeoStandings.AddRange(rodeoStands);
        }

      // The standings posts run on Task.Run without being awaited, so the worker returns without
      // waiting for them.
      if (rodeoStandings.Count > 0)
        {
        Task.Run(async () => await RealTimeScoringScoreServeService.PostStandings(rodeoStandings).ConfigureAwait(false));
        }

      if (rodeoTypeId.IsWorldStandingsFinals() && worldStandings.Count > 0)
        {
        // The season year sent is that of the season whose id is one below the rodeo's season id.
        var rsId = UnitOfWork.Rodeos.Where(r => r.ZensavanRodeoId == zensavanRodeoId).Select(r => r.RodeoSeasonId).FirstOrDefault();
        var sy = UnitOfWork.RodeoSeasons.Where(s => s.RodeoSeasonId == rsId - 1).Select(s => s.SeasonYear).FirstOrDefault();
        Task.Run(async () => await RealTimeScoringScoreServeService.PostWorldStandings(worldStandings, sy).ConfigureAwait(false));
        }
      }

    /// <summary>
    /// Standings are requested for one event, bracket (0 when none), go number and competition
    /// event, then mapped one record per standing. Member data comes from each standing's first
    /// contestant event, so each standing needs at least one.
    /// </summary>
    private async Task<List<RodeoStandingRecord>> CreateRodeoStanding(CompetitionEvent competitionEvent)
      {
      var rodeoStandingRecords = new List<RodeoStandingRecord>();
      var standings = await StandingsService.GetRodeoEventStandings(competitionEvent.RodeoId, new List<EventIds> { competitionEvent.EventId }, new List<int> { competitionEvent.BracketId ?? 0 }, new List<int> { competitionEvent.GoNumber }, new List<int>{ competitionEvent.CompetitionEventId }).ConfigureAwait(false);
      foreach (var st in standings)
        {
        var rec = new RodeoStandingRecord();
        // A null AveragePlace stays null, while a null AverageTotal becomes an empty string
        // further down.
        rec.AveragePlace = st.AveragePlace == null ? null : ((int)st.AveragePlace).ToString();
        rec.AverageWinnings = GetAggMoney(st.ContestantEvents.First().Member.MemberId, competitionEvent.RodeoId, competitionEvent.EventId, false);
        rec.WhatIfAverageWinnings = GetAggMoney(st.ContestantEvents.First().Member.MemberId, competitionEvent.RodeoId, competitionEvent.EventId, true);
        rec.CurrentGo = competitionEvent.GoNumber;
        rec.EventCd = competitionEvent.Event.Code;
        rec.Rank = st.Place.ToString();
        rec.RodeoID = competitionEvent.Rodeo.ZensavanRodeoId;
        rec.ServiceContestantID = st.ContestantEvents.First().Member.ZensavanPersonId;
        rec.GoPoints = st.GoPayoff ?? 0;
        rec.TotalPoints = st.TotalPayoff ?? 0;
        rec.TotalGroundEarnings = st.TotalGroundMoney ?? 0;
        rec.AverageScore = st.AverageTotal == null ? string.Empty : st.AverageTotal.Value.ToString();
        rodeoStandingRecords.Add(rec);
        }
      
      return rodeoStandingRecords;
      }

    /// <summary>
    /// Example: AveragePlace 3 with NumberAverageScores 12 gives "3/12". A null or zero count gives
    /// an empty string.
    /// </summary>
    private string GenerateAveragePlaceString(StandingModel standing)
      {
      if (standing.NumberAverageScores == null || standing.NumberAverageScores == 0)
        return string.Empty;
      
      return $"{standing.AveragePlace}/{standing.NumberAverageScores}";
      }

    /// <summary>
    /// Each model's member must exist locally, because the FirstOrDefaultAsync result is
    /// dereferenced. The state code comes from the loaded HometownState, or from an untracked
    /// States query by HometownStateId.
    /// </summary>
    private async Task<List<WorldStandingRecord>> CreateWorldStanding(List<WorldStandingModel> models)
      {
      var standins = new List<WorldStandingRecord>();
      foreach (var model in models)
        {
        var mbr = await UnitOfWork.Members.Where(m => m.MemberId == model.MemberId).FirstOrDefaultAsync().ConfigureAwait(false);
        var rec = new WorldStandingRecord();
        rec.ContestantName = model.ContestantName;
        rec.ContestantCardNbr = mbr.MemberNumber;
        rec.City = mbr.HometownCity;
        if (mbr.HometownState != null)
          rec.State = mbr.HometownState.Code;
        else
          rec.State = UnitOfWork.States.AsNoTracking().First(s => s.StateId == mbr.HometownStateId).Code;
        rec.Points = model.TotalWinnings;
        rec.Rank = model.Place.ToString();
        rec.Event = model.EventCode;
        standins.Add(rec);
        }

      return standins;
      }

    /// <summary>
    /// Rows are merged by member number, summing winnings and keeping the first row's place.
    /// Example: two rows for one member with 100 and 250 give one "AA" record of 350.
    /// </summary>
    private async Task<List<WorldStandingRecord>> CreateAllAroundStanding(List<WorldAllAroundData> aaStuff)
      {
      var standins = new List<WorldStandingRecord>();
      foreach (var model in aaStuff)
        {
        var mbr = await UnitOfWork.Members.Where(m => m.MemberId == model.MemberId).FirstOrDefaultAsync().ConfigureAwait(false);
        var rec = standins.FirstOrDefault(r => r.ContestantCardNbr == mbr.MemberNumber);
        if (rec == null)
          {
          rec = new WorldStandingRecord();
          rec.ContestantName = model.ContestantName;
          rec.ContestantCardNbr = mbr.MemberNumber;
          rec.City = mbr.HometownCity;
          if (mbr.HometownState != null)
            rec.State = mbr.HometownState.Code;
          else
            rec.State = UnitOfWork.States.AsNoTracking().First(s => s.StateId == mbr.HometownStateId).Code;

          rec.Points = model.TotalWinnings;
          rec.Rank = model.Place.ToString();
          rec.Event = "AA";
          standins.Add(rec);
          }
        else
          {
          rec.Points += model.TotalWinnings;
          }
        }

      return standins;
      }

    /// <summary>
    /// Returns 0 when no aggregate row matches. An existing row is reloaded so the money reflects
    /// the database rather than a stale tracked copy.
    /// </summary>
    private decimal GetAggMoney(int memberId, int rodeoId, EventIds eventId, bool whatIf)
      {
      decimal money = 0.0M;
      var agg = UnitOfWork.AggregateData.Where(a => a.MemberId == memberId && a.RodeoId == rodeoId && a.EventId == eventId).FirstOrDefault();
      if (agg != null)
        UnitOfWork.Entry(agg).Reload();

      if (agg != null)
        money = whatIf ? agg.WhatIfMoney : agg.PayoffMoney;
      return money;
      }

    /// <summary>
    /// This only marks matching rows for deletion; nothing is deleted until the next save.
    /// </summary>
    private void Remove(IEnumerable<int> ids)
      {
      var items = UnitOfWork.RealTimeScoringItems.Where(i => ids.Contains(i.SyncId));
      UnitOfWork.RealTimeScoringItems.RemoveRange(items);
      }

    /// <summary>
    /// Each failure's message goes on the row with the same SyncId and kind, and the change is
    /// saved at once.
    /// </summary>
    private void Update(IEnumerable<ScoreResultModel> results)
      {
      foreach (var result in results)
        {
        var item = UnitOfWork.RealTimeScoringItems.FirstOrDefault(i => i.SyncId == result.RideResultId && i.IsRideResult == result.IsRideResult);
        if (item != null)
          item.Message = result.Message;
        }

      UnitOfWork.SaveChanges();
      }

    /// <summary>
    /// The ride is loaded untracked with its related data. The back number comes from the member's
    /// contestant entry for the same event and is null when there is none.
    /// </summary>
    private RodeoScoreModel GetRideData(int rideResultId)
      {
      var ride = UnitOfWork.Rides
        .Include(r  => r.Rodeo)
        .Include(r => r.Member)
        .Include(r => r.EventEntry)
        .Include(r => r.CompetitionEvent)
        .Include(r => r.CompetitionEvent.Event)
        .Include(r => r.Stock)
        .AsNoTracking()
        .FirstOrDefault(r => r.RideResultId == rideResultId);

      if (ride == null)
        return null;

      var backNumber = UnitOfWork.ContestantEvents
        .FirstOrDefault(c => c.MemberId == ride.MemberId && c.EventId == ride.CompetitionEvent.EventId)?.ContestantNumber;
      
      // Ride code FF maps to place 99 and NoScoreNoMoney to 98; otherwise the ride's place is
      // used, or 0 when it has none.
      var place = ride.RideCodeId == RideCodeIds.FF ? 99 : ride.RideCodeId == RideCodeIds.NoScoreNoMoney ? 98 : ride.Place ?? 0;


      var model = new RodeoScoreModel
        {
        LocalSyncId = rideResultId,
        IsRideResult = true,
        RodeoId = ride.Rodeo.ZensavanRodeoId,
        CompetitionEventId = ride.CompetitionEvent.ZensavanId,
        ContestantName = ride.Member.GetName(),
        ContestantId = ride.Member.ZensavanPersonId,
        ContractorName = ride.ContractorName,
        Place = place,
        TotalMoney = GetGoMoney(ride),
        StockName = ride.StockName,
        BackNumber = backNumber
        };

      PopulateScoreAndTime(model, ride);

      // Aggregate money is filled only when a matching aggregate row exists and GetAggregateMoney
      // finds it complete.
      var aggregate = UnitOfWork.AggregateData.FirstOrDefault(a => a.MemberId == ride.MemberId && a.RodeoId == ride.RodeoId && a.EventId == ride.CompetitionEvent.EventId);
      if (aggregate != null)
        model.AggregateMoney = GetAggregateMoney(aggregate);

     return model;
      }

    /// <summary>
    /// Go money is reported only once every ride in the competition event is complete. Example:
    /// ground 50 with no payoff gives 50.
    /// </summary>
    internal static decimal? GetGoMoney(RideResult ride)
      {
      if (ride.CompetitionEvent == null || !ride.CompetitionEvent.AllRidesComplete)
        return null;

      return (ride.GroundMoney ?? 0) + (ride.PayoffMoney ?? 0);
      }

    /// <summary>
    /// Returns null until the aggregate is complete. Example: payoff 200 with no ground money gives
    /// 200.
    /// </summary>
    internal static decimal? GetAggregateMoney(AggregateData aggregate)
      {
      if (!aggregate.AggregateComplete)
        return null;

      return aggregate.PayoffMoney + (aggregate.GroundMoney ?? 0);
      }

    /// <summary>
    /// Only TotalScore is filled, from the turnout code, and it is null when the entry has none.
    /// The worker then turns that entry into a removal.
    /// </summary>
    private RodeoScoreModel GetEventData(int itemSyncId)
      {
      var entry = UnitOfWork.EventEntries
        .Include(r => r.Rodeo)
        .Include(r => r.Member)
        .Include(r => r.CompetitionEvent)
        .Include(r => r.CompetitionEvent.Event)
        .Include(r => r.Stock)
        .Include(r => r.TurnoutData)
        .AsNoTracking()
        .FirstOrDefault(r => r.EventEntryId == itemSyncId);

      if (entry == null)
        return null;
      
      var model = new RodeoScoreModel
        {
        LocalSyncId = entry.EventEntryId,
        IsRideResult = false,
        RodeoId = entry.Rodeo.ZensavanRodeoId,
        CompetitionEventId = entry.CompetitionEvent.ZensavanId,
        ContestantName = entry.Member.GetName(),
        ContestantId = entry.Member.ZensavanPersonId,
        TotalScore = entry.TurnoutData?.Code,
        
      };

      return model;
      }

    /// <summary>
    /// Later assignments take precedence: a turnout code overrides the reride marker "RR", which
    /// overrides the raw score or time.
    /// </summary>
    private void PopulateScoreAndTime(RodeoScoreModel model, RideResult ride)
      {
      string value;
      // Timed events carry the value in TotalTime and other events in TotalScore. The field chosen
      // below follows the same rule.
      if (ride.CompetitionEvent.Event.EventType != EventType.Timed)
        value = ride.TotalScore.ToString();
      else
        value = $"{ride.TotalTime}";

      if (ride.RerideCodeId != null)
        value = "RR";

      if (ride.EventEntry.TurnoutCodeId != null)
        value = ride.EventEntry.TurnoutData.Code;
      
      if (ride.CompetitionEvent.Event.EventType != EventType.Timed)
        model.TotalScore = value;
      else
        model.TotalTime = value;
      }

    /// <summary>
    /// The payload is marked successful before any work is done. Processing runs on a background
    /// task, so Handle returns right away, and any failure is only logged.
    /// </summary>
    public async Task Handle(RealTimeScoringEvent message)
      {
      if (!await GetUseRealTimeScoring())
        return;

      message.Payload.Success = true;
      message.Payload.Messages = new List<string>();

      if (message.Payload.ChangedRideResultIds != null && message.Payload.ChangedRideResultIds.Any() ||
        message.Payload.ChangedEventEntryIds != null && message.Payload.ChangedEventEntryIds.Any() ||
        message.Payload.RemovedRideResultIds != null && message.Payload.RemovedRideResultIds.Any())
        {
        Task.Run(async ()=>
          {
          try
            {
            await ProcessScores(message.Payload.RodeoId, message.Payload.ChangedRideResultIds,
                message.Payload.RemovedRideResultIds, message.Payload.ChangedEventEntryIds)
              .ConfigureAwait(false);
            }
          catch (Exception exc)
            {
            LoggerService.Instance.Error(exc, ApplicationState.RodeoId, $"Error in background {nameof(ProcessScores)}");
            }
          });
        }
      }
    }
  }
