/*
 * Loads the selected points row into the edit fields, clears a row's score, and caches standings
 * aggregates for each rodeo and set of events. PopulateEditFields reads SelectedItem and sets the
 * bound properties. ClearRowScore removes ride results, reride history and turnouts in that order,
 * and records each failure in one shared updateResponse. The turnout step and the later standings,
 * payoff, placement and scoreboard work run only while that response still reports success.
 * ClearRowScore then calls PopulateEditFields again. GetCachedRodeoEventAggregate and
 * ClearAggregateCache share four fields: the cache, the cached rodeo id, the creation time and the
 * data-changed flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;
using FontAwesome.WPF;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Models;
using Jalranor.Common.Logging;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
  public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>,
      IHandleWithTask<EventCompetitionChangedEvent>,
      IHandle<WarnOnNavigationEvent>,
      IDataErrorInfo
  {
    /// <summary>
    /// Resets the lock flags first, so a row with no scheduled reride and no team turnout ends up
    /// editable. Passing false keeps a message set by the caller, such as ClearRowScore's outcome
    /// message.
    /// </summary>
    public void PopulateEditFields(bool clearMessage)
    {
      RideCodeListDisabled = false;
      CompleteRerideButtonVisible = false;

      if (clearMessage) { Message = string.Empty; }

      if (SelectedItem != null)
      {
        // The null-conditional chain yields null when the row has no first entry or that entry has
        // no stock.
        SelectedStockId = SelectedItem.FirstEventEntry?.Stock?.StockId;

        // An entry counts as a turnout only when its code is neither null nor 0; the int? cast
        // lets the code be compared with zero.
        var turnoutEventEntries = SelectedItem.EventEntries?.Where(x => x.TurnoutCodeId != null && (int?)x.TurnoutCodeId != 0)
            .ToList();

        if (turnoutEventEntries != null && turnoutEventEntries.Any())
        {
          // A turnout takes precedence over any recorded ride. The fields are cleared and the ride
          // code is set to Turnout, using the code from the first turnout entry.
          ClearRideEditFields(false);

          SelectedRideCode = RideCodes.FirstOrDefault(x => x.SelectionItem == RideCodeIds.Turnout);
          SelectedTurnoutCode = TurnoutCodes.FirstOrDefault(x => x.SelectionItem == turnoutEventEntries[0].TurnoutCodeId);
          SelectedRerideCode = RerideCodes.FirstOrDefault(x => x.SelectionItem == RerideCodeIds.Unknown);
          // More than one ordered team member marks a team row. For a team, the ride code list is
          // locked and the turnout list hidden, and the message points the user to the Turnout
          // button.
          if (SelectedItem.OrderedTeamMembers != null && SelectedItem.OrderedTeamMembers.Count > 1)
          {
            RideCodeListDisabled = true;
            TurnoutCodeListVisible = false;

            Message = "Use the Turnout button to adjust/remove the Teams' Turnouts";
            MessageTextStyle = "HeaderDetailDanger";
          }
        }
        else if (SelectedItem.FirstRide != null)
        {
          // In total-only mode the stored total is copied as is. Otherwise the total is rebuilt
          // from the sides, so a left total of 78 and a right total of 80 show 158.
          if (OnlyEnterTotalScore)
          {
            TotalScore = SelectedItem.FirstRide.TotalScore;
          }
          else
          {
            LeftRide = SelectedItem.FirstRide.LeftRide;
            LeftStock = SelectedItem.FirstRide.LeftStock;
            LeftTotal = SelectedItem.FirstRide.LeftTotal;
            RightRide = SelectedItem.FirstRide.RightRide;
            RightStock = SelectedItem.FirstRide.RightStock;
            RightTotal = SelectedItem.FirstRide.RightTotal;
            TotalScore = LeftTotal + RightTotal;
          }

          Time = SelectedItem.FirstRide.RideElapseTime;
          TotalTime = SelectedItem.FirstRide.TotalTime;
          // Unset penalty flags default to false and an unset barrel count to 0.
          BarrierPenalty = SelectedItem.FirstRide.BarrierPenalty ?? false;
          JerkDownPenalty = SelectedItem.FirstRide.JerkDownPenalty ?? false;
          FieldPenalty = SelectedItem.FirstRide.FieldPenalty ?? false;
          BarrelPenalties = SelectedItem.FirstRide.BarrelPenaltyCount ?? 0;
          SelectedRideCode = RideCodes.FirstOrDefault(x => x.SelectionItem == SelectedItem.FirstRide.RideCodeId);
          // The turnout code is looked up only when a first event entry exists; otherwise it is
          // null.
          SelectedTurnoutCode =
              SelectedItem.FirstEventEntry != null
                  ? TurnoutCodes.FirstOrDefault(x => x.SelectionItem == SelectedItem.FirstEventEntry.TurnoutCodeId)
                  : null;
          SelectedRerideCode = RerideCodes.FirstOrDefault(x => x.SelectionItem == SelectedItem.FirstRide.RerideCodeId);

          // Any reride code other than Unknown means a reride is scheduled. Unless a reride is
          // being completed, the ride code list is locked and the complete and reject buttons are
          // shown.
          if (SelectedRerideCode != null && SelectedRerideCode.SelectionItem != RerideCodeIds.Unknown && !CompletingReride)
          {
            Message = "Reride scheduled. Use the Reride button to adjust the Reride reason.";
            MessageTextStyle = "HeaderDetailSuccess";
            RideCodeListDisabled = true;
            CompleteRerideButtonVisible = true;
            RejectRerideButtonVisible = true;
          }
        }
        else
        {
          // The row has neither a turnout nor a ride, so every field is cleared.
          ClearRideEditFields(true);
        }
      }
      else
      {
        ClearRideEditFields(true);
      }

      // These change notices make the view read EnableTurnout and ShowRerideButton again after the
      // fields above have changed.
      NotifyOfPropertyChange(() => EnableTurnout);
      NotifyOfPropertyChange(() => ShowRerideButton);
    }

    /// <summary>
    /// RemoveScore and the parameterless ClearRowScore both clear the current SelectedItem through
    /// the sender overload.
    /// </summary>
    public async Task<bool> RemoveScore()
    {
      return await ClearRowScore(SelectedItem);
    }

    public Task<bool> ClearRowScore()
    {
      return ClearRowScore(SelectedItem);
    }

    /// <summary>
    /// A sender that is not a PointsLineItemModel, including null, only sets a message and still
    /// returns true. The method returns false only when an exception reaches the outer catch;
    /// failures caught in the inner blocks still return true, leaving their error message shown.
    /// </summary>
    public async Task<bool> ClearRowScore(object sender)
    {
      var pointsLineItemModel = sender as PointsLineItemModel;

      try
      {
        Message = string.Empty;

        if (pointsLineItemModel != null)
        {
          var eventEntryIdsUpdated = new List<int>();
          var rideResultIdsUpdated = new List<int>();
          var rideResultIdsRemoved = new List<int>();
          // Read before anything is removed, so it reflects completeness before this clear. It
          // later forces the payoff recalculation.
          var changeCompleteStatus = false;
          if (EventCompetitionSelection.AllSelectedCompetitionEvents.All(ce => ce.AllRidesComplete))
          {
            changeCompleteStatus = true;
          }

          var updateResponse = new ServiceResponse { Success = true, Message = string.Empty };

          // Only rides with a RideResultId above zero are sent for removal and reported as
          // removed.
          var rides = pointsLineItemModel.Rides.Where(x => x.RideResultId > 0).ToList();
          try
          {
            // The ids are recorded before the service call, so they stay in the removed list even
            // if RemoveRides throws. The local Rides list is replaced only after the call
            // succeeds.
            rideResultIdsRemoved.AddRange(rides.Select(x => x.RideResultId));
            await RideResultService.RemoveRides(rides);
            pointsLineItemModel.Rides = new List<RideResult>();
            updateResponse.Success = true;
          }
          catch (Exception ex)
          {
            Message = $"Error clearing score data: {StringUtil.SafeTrim(ex.Message)}";
            MessageTextStyle = "HeaderDetailDanger";

            LoggerService.Instance.Log(
              LogLevel.Error,
              $"Error clearing score data: {StringUtil.SafeTrim(ex.Message)}",
              RodeoId);

            updateResponse.Success = false;
            updateResponse.Message = Message;
          }

          // Reride history is deleted even when ride removal failed. A failure here overwrites the
          // earlier error message.
          if (pointsLineItemModel.RerideHistories != null && pointsLineItemModel.RerideHistories.Count() > 0)
          {
            try
            {
              await RerideService.DeleteRerideHistory(pointsLineItemModel.RerideHistories);
            }
            catch (Exception ex)
            {
              Message = $"Error clearing reride history data: {StringUtil.SafeTrim(ex.Message)}";
              MessageTextStyle = "HeaderDetailDanger";

              LoggerService.Instance.Log(
                LogLevel.Error,
                $"Error clearing reride history data: {StringUtil.SafeTrim(ex.Message)}",
                RodeoId);

              updateResponse.Success = false;
              updateResponse.Message = Message;
            }


          }

          // Turnouts are cleared only after the earlier steps succeeded, and only once the user
          // confirms. Declining leaves the turnouts in place without marking a failure.
          if (pointsLineItemModel.HasTurnout && updateResponse.Success)
          {
            var eventEntries = pointsLineItemModel.EventEntries
                .Where(x => x.TurnoutCodeId != null && (int?)x.TurnoutCodeId != 0)
                .ToList();

            if (eventEntries.Any())
            {
              try
              {
                if (AskYesNoQuestion($"Clear Ride", $"Are you sure you want to clear this turnout?"))
                {
                  var eventEntryIds = eventEntries.Select(x => x.EventEntryId).ToList();

                  // Entry ids are added to the updated list before the service reports whether the
                  // clear worked.
                  eventEntryIdsUpdated.AddRange(eventEntryIds);

                  var response = await EventEntryService.ClearTurnouts(eventEntryIds);

                  // Local turnout code and data are nulled only when ClearTurnouts returns true.
                  if (response)
                  {
                    eventEntries.ForEach(x =>
                    {
                      x.TurnoutCodeId = null;
                      x.TurnoutData = null;
                    });
                  }
                }
              }
              catch (Exception ex)
              {
                Message = $"Error clearing turnout data: {StringUtil.SafeTrim(ex.Message)}";
                MessageTextStyle = "HeaderDetailDanger";

                LoggerService.Instance.Log(
                  LogLevel.Error,
                  $"Error clearing turnout data: {StringUtil.SafeTrim(ex.Message)}",
                  RodeoId);

                updateResponse.Success = false;
                updateResponse.Message = Message;
              }
            }
          }

          // Row results are recomputed and TotalTime and TotalScore emptied whether or not the
          // steps above succeeded.
          SetPointsLineItemModelResults(pointsLineItemModel);

          TotalTime = TotalScore = null;

          if (updateResponse.Success)
          {
            Message = "Score data cleared";
            MessageTextStyle = "HeaderDetailSuccess";
            FocusManager.SetFocus(this, ElementNameToFocus);

            // Reloads the ids of every ride result in the selected competition events. They are
            // reported to real-time scoring together with the updated entry ids and the removed
            // ride ids.
            rideResultIdsUpdated = await GetUpdatedRideResultIds();

            // Payoffs are recalculated only when what-if money is enabled or every selected event
            // was complete before the clear. Standings payoff runs first, then each event's payoff
            // in turn.
            if (ActiveRodeo.CalcWhatIfMoney || changeCompleteStatus)
            {
              await RideResultService.UpdateStandingsPayoff(RodeoId, SelectedCompetitionEventIds);
              foreach (var eventId in SelectedCompetitionEventIds)
              {
                await PayoffCalculationService.CalculateAndSavePayoffForEventAsync(RodeoId, new List<int> { eventId });
              }
            }

            await NotifyRealTimeScoring(eventEntryIdsUpdated, rideResultIdsUpdated, rideResultIdsRemoved);

            // Each selected competition event is passed to SetComplete before placements are
            // calculated and the scoreboard is exported.
            foreach (var selectedItem in SelectedCompetitionEvents)
            {
              await CompetitionEventService.SetComplete(selectedItem.CompetitionEventId);
            }

            await PlacementService.CalculatePlacement(RodeoId,
                                                      SelectedCompetitionEventIds,
                                                      SelectedEventIds,
                                                      SelectedBrackets.Any(),
                                                      IsBackToBack);

            ExportScoreboard();

            NotifyOfPropertyChange(() => TotalScore);
            NotifyOfPropertyChange(() => PointsList);

            // Refreshing the default view re-applies its sorting and filtering to PointsList.
            CollectionViewSource.GetDefaultView(PointsList).Refresh();

            RefreshStandings();
            NotifyOfPropertyChange(() => PointsDataHasTeams);
          }
        }
        else
        {
          Message = "No score data selected to clear";
          MessageTextStyle = "HeaderDetailSuccess";
        }
      }
      catch (Exception ex)
      {
        // An exception not handled by the inner blocks returns false and skips the final field
        // refresh.
        Message = $"Error clearing score data: {StringUtil.SafeTrim(ex.Message)}";
        MessageTextStyle = "HeaderDetailDanger";

        LoggerService.Instance.Log(
              LogLevel.Error,
              $"Error clearing score data: {StringUtil.SafeTrim(ex.Message)}",
              RodeoId);

        return false;
      }


      // Passing false keeps the outcome message set above, unless the repopulated row shows a
      // scheduled reride.
      PopulateEditFields(false);
      EventCompetitionSelection.UpdateCompetitionEvents();
      FocusManager.SetFocus(this, ElementNameToFocus);
      return true;
    }


    /// <summary>
    /// Returns the ids of all ride results in the selected competition events, not only the changed
    /// ones.
    /// </summary>
    private async Task<List<int>> GetUpdatedRideResultIds()
    {
      return (await RideResultService.GetByCompetitionEventId(SelectedCompetitionEventIds))
          .Select(r => r.RideResultId)
          .ToList();
    }

    public void PrintStandingsData()
    {
      // Resolves the report screen from the IoC container, sets its report file, then navigates to
      // it.
      var rpt = IoC.Get<ReportViewModel>();

      rpt.ReportName = "StandingsReport.rdlc";

      ChangeView(rpt);
    }

    /// <summary>
    /// Gets cached aggregate data or calculates it if not cached
    /// </summary>
    private async Task<List<Data.Local.Entity.AggregateData>> GetCachedRodeoEventAggregate(
        int rodeoId,
        List<EventIds> eventIds,
        bool saveData = true)
    {
      // The key is built before any clearing, so the same key is used for the lookup and the
      // store.
      var cacheKey = GenerateAggregateCacheKey(rodeoId, eventIds);

      // Clear cache if Rodeo changed
      if (_cachedRodeoId.HasValue && _cachedRodeoId.Value != rodeoId)
      {
        LoggerService.Instance.Info(
            $"PERF: Aggregate Cache - Rodeo changed from {_cachedRodeoId} to {rodeoId}, clearing cache",
            rodeoId);
        ClearAggregateCache();
      }

      // Invalidate cache if point data has changed
      if (_hasDataChangedSinceLastAggregate)
      {
        // The change flag empties every entry, not just this key's, and is then reset so the next
        // call can hit.
        if (_aggregateDataCache.Count > 0)
        {
          _aggregateDataCache.Clear();
          LoggerService.Instance.Info(
              $"PERF: Aggregate Cache INVALIDATED - Key={cacheKey} (data changed since last calculation)",
              rodeoId);
        }

        _hasDataChangedSinceLastAggregate = false;
      }

      // Return cached data if available
      if (_aggregateDataCache.TryGetValue(cacheKey, out var cachedData))
      {
        // The age counts from the most recent store, which may not be when this entry was stored.
        var cacheAge = (DateTime.Now - _cacheCreatedAt).TotalMilliseconds;
        LoggerService.Instance.Info(
            $"PERF: Aggregate Cache HIT - RodeoId={rodeoId}, EventIds={string.Join(",", eventIds)}, " +
            $"SaveData={saveData}, CacheAge={cacheAge:F0}ms, CachedRecords={cachedData.Count}",
            rodeoId);

        // On a hit with saveData set, the cached rows are written back through
        // SaveAggregateDataOnly without recalculating.
        if (saveData)
        {
          var saveStopwatch = Stopwatch.StartNew();
          // Re-save cached data
          await StandingsService.SaveAggregateDataOnly(rodeoId, eventIds, cachedData);
          saveStopwatch.Stop();
          LoggerService.Instance.Info(
              $"PERF: Aggregate Cache - Saved cached data to database in {saveStopwatch.ElapsedMilliseconds}ms",
              rodeoId);
        }

        return cachedData;
      }

      // Cache miss - calculate the aggregate
      LoggerService.Instance.Info(
          $"PERF: Aggregate Cache MISS - RodeoId={rodeoId}, EventIds={string.Join(",", eventIds)}, " +
          $"SaveData={saveData}",
          rodeoId);

      var stopwatch = Stopwatch.StartNew();
      // On a miss, saveData is passed to the calculation, which decides whether the result is
      // saved.
      var aggregate = await StandingsService.CalcRodeoEventAggregate(rodeoId, eventIds, saveData);
      stopwatch.Stop();

      LoggerService.Instance.Info(
          $"PERF: Aggregate Calculation completed in {stopwatch.ElapsedMilliseconds}ms, " +
          $"RecordCount={aggregate.Count}",
          rodeoId);

      // Cache the results
      _aggregateDataCache[cacheKey] = aggregate;
      // Recording the rodeo id lets the next call with another rodeo clear the whole cache first.
      _cachedRodeoId = rodeoId;
      _cacheCreatedAt = DateTime.Now;

      LoggerService.Instance.Info(
          $"PERF: Aggregate Cache STORED - Key={cacheKey}, RecordCount={aggregate.Count}, " +
          $"TotalCacheEntries={_aggregateDataCache.Count}",
          rodeoId);

      return aggregate;
    }

    /// <summary>
    /// Generates a cache key from Rodeo ID and Event IDs
    /// </summary>
    private string GenerateAggregateCacheKey(int rodeoId, List<EventIds> eventIds)
    {
      // Events are sorted by their underlying enum value, so order in the list does not matter.
      // For rodeo 12, the lists {Y, X} and {X, Y} both give "12_X-Y" when X has the lower value.
      // Duplicates are kept, so {X, X} gives a different key from {X}.
      var sortedEvents = eventIds.OrderBy(e => e).Select(e => e.ToString());
      return $"{rodeoId}_{string.Join("-", sortedEvents)}";
    }

    /// <summary>
    /// Clears the aggregate cache
    /// </summary>
    private void ClearAggregateCache()
    {
      // Resets all four shared fields, including the change flag. It logs only when entries were
      // actually removed.
      var previousCount = _aggregateDataCache.Count;
      _aggregateDataCache.Clear();
      _cachedRodeoId = null;
      _cacheCreatedAt = DateTime.MinValue;
      _hasDataChangedSinceLastAggregate = false;

      if (previousCount > 0)
      {
        LoggerService.Instance.Info(
            $"PERF: Aggregate Cache CLEARED - Entries removed: {previousCount}");
      }
    }
  }
}
