/*
 * Clears all recorded scoring for one points line item, then rebuilds the standings, payoffs and
 * placements that depended on it. ClearScoreData removes the item's saved ride results, its reride
 * histories and, after a yes/no prompt, any turnouts other than draw-outs, each through its own
 * service. A shared ServiceResponse collects failures from those steps. Only when it stays
 * successful does the method recompute standings and payoffs, notify real-time scoring, mark the
 * selected competition events complete, recalculate placement and refresh the bound views. The
 * edit fields and competition selection are reset afterward unless an exception escapes to the
 * outer handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Caliburn.Micro;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Services;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Extensions;
using Jalranor.SecretarySystem.Services.Models;
using System.Data;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Enum;
using FocusManager = Jalranor.SecretarySystem.Client.Helpers.FocusManager;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>, 
        IHandleWithTask<EventCompetitionChangedEvent>, IHandle<WarnOnNavigationEvent>
    {
        /// <summary>
        /// Returns false only when an exception reaches the outer handler. A failure caught inside
        /// a single step still returns true, with the danger-styled message left showing. A sender
        /// that is not a PointsLineItemModel clears nothing but still resets the edit fields and
        /// returns true.
        /// </summary>
        private async Task<bool> ClearScoreData(object sender)
        {
            try
            {
                this.Message = string.Empty;
                if (sender is PointsLineItemModel i)
                {
                    // These three id lists are passed to NotifyRealTimeScoring at the end: the
                    // turnout entry ids, the ride result ids fetched after clearing, and the ride
                    // ids being deleted.
                    var updatedEventEntryIds = new List<int>();
                    var updatedRideResultIds = new List<int>();
                    var rideIdsToDelete = new List<int>();
                    bool recalcStandings = false;

                    // Checked before anything is cleared. If every selected competition event was
                    // fully ridden at the start, standings are recalculated later, even though
                    // this clear removes a ride.
                    if (EventCompetitionSelection.AllSelectedCompetitionEvents.All(ce => ce.AllRidesComplete))
                        recalcStandings = true;
                    
                    // Starts as successful. Each caught step failure below sets it to false, which
                    // skips the turnout step and all later recalculation.
                    var response = new ServiceResponse
                    {
                        Success = true, 
                        Message = string.Empty
                    };

                    // Only rides with a positive RideResultId are sent for removal; unsaved rides
                    // are dropped when the list is replaced below.
                    var rideResults = i.Rides.Where(x => x.RideResultId > 0).ToList();

                    //delete any rides
                    try
                    {
                        // The ids are captured before the call so the real-time notification can
                        // still report them after the local list is emptied.
                        rideIdsToDelete.AddRange(rideResults.Select(x => x.RideResultId));
                        var removeResult = await RideResultService.RemoveRides(rideResults);
                        // The local ride list is emptied only if RemoveRides returns without
                        // throwing.
                        i.Rides = new List<RideResult>();
                        response.Success = true;
                    }
                    catch (Exception e)
                    {
                        Message = $"Error clearing score data: {e.Message.SafeTrim()}";
                        MessageTextStyle = "HeaderDetailDanger";
                        LoggerService.Instance.Log(LogLevel.Error, $"Error clearing score data: {e.Message.SafeTrim()}", RodeoId);
                        response.Success = false;
                        response.Message = Message;
                    }

                    //remove reride histories
                    if(i.RerideHistories != null && i.RerideHistories.Count() > 0)
                    {
                        // Runs even if ride removal failed. A failure here also blocks the turnout
                        // step and the recalculation.
                        try
                        {
                            var rerideHistoryUpdateResult = await RerideService.DeleteRerideHistory(i.RerideHistories);
                        }
                        catch (Exception e)
                        {
                            Message = $"Error clearing reride history data: {e.Message.SafeTrim()}";
                            MessageTextStyle = "HeaderDetailDanger";
                            LoggerService.Instance.Log(LogLevel.Error, $"Error clearing reride history data: {e.Message.SafeTrim()}", RodeoId);
                            response.Success = false;
                            response.Message = Message;
                        }
                    }
                    

                    //remove turnouts
                    if (i.HasTurnout && response.Success)
                    {
                        // Draw-outs are kept; only entries with some other turnout code are
                        // cleared.
                        var turnouts = i.EventEntries.Where(x => x.TurnoutCodeId != null && x.TurnoutCodeId != TurnoutCodeIds.DrawOut).ToList();
                        if (turnouts.Any())
                        {
                            try
                            {
                                // Declining the prompt leaves the turnouts in place without
                                // marking a failure, so the success path below still runs.
                                if (AskYesNoQuestion("Clear Ride", "Are you sure you want to clear this turnout?"))
                                {
                                    var eventEntryIds = turnouts.Select(x => x.EventEntryId).ToList();

                                    //track these for more recalc
                                    updatedEventEntryIds.AddRange(eventEntryIds);

                                    // These ids were already added to updatedEventEntryIds, so
                                    // they reach real-time scoring even if this call returns
                                    // false.
                                    var clearResult = await EventEntryService.ClearTurnouts(eventEntryIds);

                                    // Local entries are reset only when the service reports
                                    // success. Otherwise they keep their turnout code and data,
                                    // and no message is set.
                                    if (clearResult)
                                    {
                                        turnouts.ForEach(x => 
                                        { 
                                            x.TurnoutCodeId = null;
                                            x.TurnoutData = null;
                                        });
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Message = $"Error clearing turnout data: {e.Message.SafeTrim()}";
                                MessageTextStyle = "HeaderDetailDanger";
                                LoggerService.Instance.Log(LogLevel.Error, $"Error clearing turnout data: {e.Message.SafeTrim()}", RodeoId);
                                response.Success = false;
                                response.Message = Message;
                            }
                        }
                        turnouts = null;

                    }

                    // Runs whether or not a step failed, so the item's results are rebuilt from
                    // whatever state the steps above left it in.
                    SetPointsLineItemModelResults(i);

                    // Both totals are cleared here, but only TotalScore gets a change
                    // notification, and only on the success path.
                    TotalScore = TotalTime = null;

                    if (response.Success)
                    {
                        Message = "Score data cleared";
                        MessageTextStyle = "HeaderDetailSuccess";
                        FocusManager.SetFocus(this, ElementNameToFocus);


                        // Fetched only on the success path and handed to the real-time
                        // notification along with the deleted ride ids.
                        var rideResultIdsResult = await GetUpdatedRideResultIds();

                        updatedRideResultIds = rideResultIdsResult;


                        // Recomputed either when the rodeo calculates what-if money or when all
                        // events were complete before the clear.
                        if (ActiveRodeo.CalcWhatIfMoney || recalcStandings)
                        {
                            await RideResultService.UpdateStandingsPayoff(RodeoId, SelectedCompetitionEventIds);

                            //calc payoff for competition
                            foreach (var eventId in SelectedCompetitionEventIds)
                            {
                                // Payoff is calculated one event at a time, each in its own
                                // single-element list, and each call is awaited before the next.
                                await PayoffCalculationService.CalculateAndSavePayoffForEventAsync(RodeoId, new List<int> { eventId });
                            }
                        }
                        
                        await NotifyRealTimeScoring(updatedEventEntryIds, updatedRideResultIds, rideIdsToDelete);

                        // Every selected competition event is marked complete in turn, so
                        // placement is calculated only after all of them.
                        foreach(var ce in SelectedCompetitionEvents)
                        {
                            await CompetitionEventService.SetComplete(ce.CompetitionEventId);
                        }
                        await PlacementService.CalculatePlacement(RodeoId, SelectedCompetitionEventIds, SelectedEventIds, SelectedBrackets.Any(), IsBackToBack);


                        //now, update the export file
                        ExportScoreboard();

                        NotifyOfPropertyChange(() => TotalScore);
                        NotifyOfPropertyChange(() => PointsList);

                        // Refreshing the default view reapplies the view's sorting and filtering
                        // to the changed line item.
                        CollectionViewSource.GetDefaultView(PointsList).Refresh();

                        RefreshStandings();

                        NotifyOfPropertyChange(() => PointsDataHasTeams);
                    }
                }
                else
                {
                    // Uses the success style because nothing failed; the method still resets the
                    // fields and returns true.
                    Message = $"No score data selected to clear";
                    MessageTextStyle = "HeaderDetailSuccess";
                }
            }
            catch (Exception e)
            {
                // Anything not caught by a step's own handler ends here, and the reset below is
                // skipped.
                Message = $"Error clearing score data: {e.Message.SafeTrim()}";
                MessageTextStyle = "HeaderDetailDanger";
                LoggerService.Instance.Log(LogLevel.Error, $"Error clearing score data: {e.Message.SafeTrim()}", RodeoId);
                return false;
            }

            // Reached after the success path, after a caught step failure, and when no line item
            // was given.
            PopulateEditFields(false);
            EventCompetitionSelection.UpdateCompetitionEvents();
            FocusManager.SetFocus(this, ElementNameToFocus);

            return true;
        }
    }
}
