/*
 * Drives the points maintenance screen's buckoff dialog, row navigation, activation and loading,
 * the navigation warning, score-total validation, penalty totals, event-derived settings,
 * real-time scoring notices and standings loading. Buckoff fills a RideCodeViewModel from the
 * selected line item's entries and rides, shows it inside a DialogViewModel, and on OK stores the
 * chosen code and calls ActualSave. OnActivate subscribes to the event aggregator, so the
 * WarnOnNavigationEvent this class publishes from its own PropertyChanged handler comes back
 * through Handle. The members share SelectedItem, PointsList, Message with MessageTextStyle,
 * IsDirty and PenaltyTypes.
 */
using Caliburn.Micro;
using GongSolutions.Wpf.DragDrop;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Converters;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;
using ToastNotifications.Messages.Error;
using ToastNotifications.Messages.Success;
using ToastNotifications.Messages.Warning;
using Task = System.Threading.Tasks.Task;
using System.Data.Entity.Infrastructure;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>, IHandleWithTask<EventCompetitionChangedEvent>, IHandle<WarnOnNavigationEvent>, IDataErrorInfo
    {
        /// <summary>
        /// Returns false without opening anything when the buckoff button is hidden, otherwise true
        /// once the dialog closes. IsSaving stays true for the whole dialog and save, and the
        /// finally block clears it even if an exception escapes.
        /// </summary>
        public async Task<bool> Buckoff()
        {
            if (!ShowBuckoffButton)
            {
                return false;
            }

            IsSaving = true;
            try
            {
                // The dialog gets no OK button, hides the competed, re-ride and turnout codes, and
                // has FilterAllExceptDQInj set, limiting which codes the user can pick here.
                var rideCodeViewModel = IoC.Get<RideCodeViewModel>();
                rideCodeViewModel.HideOKButton = true;
                rideCodeViewModel.SelectedEventIds = SelectedEventIds;
                rideCodeViewModel.HideCompetedRideCode = true;
                rideCodeViewModel.HideReRideCode = true;
                rideCodeViewModel.HideTurnoutCode = true;
                rideCodeViewModel.FilterAllExceptDQInj = true;
                // The default member starts at 0 and may be overwritten twice below: first by the
                // turnout entry, then by the coded ride, so a coded ride's member wins when both
                // exist.
                rideCodeViewModel.DefaultSelectedMemberId = 0;
                rideCodeViewModel.MemberEventModelCollection = new List<MemberEventModel>();
                if (SelectedItem.EventEntries != null && SelectedItem.EventEntries.Count > 0)
                {
                    // Builds one member model per event entry, carrying that entry's current
                    // turnout so the dialog can show it.
                    rideCodeViewModel.MemberEventModelCollection.AddRange(
                       SelectedItem.EventEntries.Select(x =>
                       new MemberEventModel
                       {
                           Member = x.Member,
                           Event = x.CompetitionEvent.Event,
                           CurrentTurnout = x.TurnoutData
                       })
                    );

                    // Prefers the first entry whose turnout code is set to something other than
                    // Unknown, falling back to FirstEventEntry.
                    var turnoutEntry = SelectedItem.EventEntries.FirstOrDefault(x => x.TurnoutCodeId.HasValue && x.TurnoutCodeId != TurnoutCodeIds.Unknown)
                        ?? SelectedItem.FirstEventEntry;
                    if (turnoutEntry != null)
                    {
                        rideCodeViewModel.DefaultSelectedMemberId = turnoutEntry.MemberId;
                    }
                }
                if (SelectedItem.Rides != null && SelectedItem.Rides.Count > 0)
                {
                    foreach (var ride in SelectedItem.Rides)
                    {
                        // Rides are matched to the models built above by MemberId.
                        var mem = rideCodeViewModel.MemberEventModelCollection.FirstOrDefault(x => x.Member.MemberId == ride.MemberId);
                        if (mem == null)
                        {
                            mem = new MemberEventModel();
                            mem.Member = ride.Member;
                            mem.Event = ride.CompetitionEvent.Event;
                        }
                        // CurrentRideCode is null when the ride's code has no match in
                        // RideCodesReference.
                        mem.CurrentRideCode = RideCodesReference.FirstOrDefault(x => x.RideCodeId == ride.RideCodeId);
                    }

                    // Picks the first ride carrying a real outcome code, anything except Unknown,
                    // Competed, Reride and NoScoreNoMoney, falling back to FirstRide.
                    var codedRide = SelectedItem.Rides.FirstOrDefault(x => x.RideCodeId.HasValue
                        && x.RideCodeId != RideCodeIds.Unknown
                        && x.RideCodeId != RideCodeIds.Competed
                        && x.RideCodeId != RideCodeIds.Reride
                        && x.RideCodeId != RideCodeIds.NoScoreNoMoney)
                        ?? SelectedItem.FirstRide;
                    if (codedRide != null)
                    {
                        rideCodeViewModel.DefaultSelectedMemberId = codedRide.MemberId;
                    }
                }

                // Member selection appears only when there is more than one member model; a
                // single-entry item hides it.
                rideCodeViewModel.ShowMemberSelection = rideCodeViewModel.MemberEventModelCollection.Count > 1;
                // Preselects the reference code matching the current SelectedRideCode; when none
                // is selected, or it is Unknown, the Unknown entry is looked up instead.
                rideCodeViewModel.DefaultSelectedItem = RideCodesReference.FirstOrDefault(x => x.RideCodeId ==
                    (SelectedRideCode != null && SelectedRideCode.SelectionItem != RideCodeIds.Unknown ? SelectedRideCode.SelectionItem : RideCodeIds.Unknown));

                var viewModel = IoC.Get<DialogViewModel>();
                viewModel.Content = rideCodeViewModel;
                viewModel.Title = rideCodeViewModel.Title;

                // ShowDialog returns a nullable bool; both null and false skip the save, and only
                // true applies the choice.
                var dialogResult = WindowManager.ShowDialog(viewModel);
                if (dialogResult != null)
                {
                    if (dialogResult == true)
                    {
                        // No choice in the dialog is treated as Unknown. SelectedRideCode becomes
                        // the RideCodes entry with that id, or null if RideCodes has none.
                        var rc = rideCodeViewModel.SelectedItem ?? new RideCode { RideCodeId = RideCodeIds.Unknown };
                        this.SelectedRideCode = this.RideCodes.FirstOrDefault(x => x.SelectionItem == rc.RideCodeId);
                        // Turnout and re-ride selections are cleared so the ride code is the only
                        // code selected when ActualSave runs.
                        SelectedTurnoutCode = null;
                        SelectedRerideCode = null;

                        // Passes the dialog's member models, which carry the per-member turnout
                        // and ride values set above, along with the selected item.
                        await this.ActualSave(SelectedItem, false, false, true, true, true, rideCodeViewModel.MemberEventModelCollection, null);

                        FocusManager.SetFocus(this, ElementNameToFocus);
                    }
                }

                // Reached whether the dialog was accepted or cancelled.
                return true;
            }
            finally
            {
                IsSaving = false;
            }
        }

        #region Event Handlers

        /// <summary>
        /// Switches the shell to the contestant list view.
        /// </summary>
        public void Done()
        {
            ChangeView<ContestantListViewModel>();
        }

        /// <summary>
        /// Copies the published warning into this screen's own WarnOnNavigation properties,
        /// including warnings this class publishes itself.
        /// </summary>
        public void Handle(WarnOnNavigationEvent message)
        {
            var warn = message.Payload;
            this.WarnOnNavigation = warn.WarnOnNavigation;
            this.WarnOnNavigationTitle = warn.Title;
            this.WarnOnNavigationMessage = warn.Message;
        }

        
        /// <summary>
        /// Moves the selection to the next row after fromPosition or the current selection,
        /// skipping rows with a turnout unless ignoreTurnout is true. With three rows, the first
        /// selected and the second having a turnout, the third row is selected. Running past the
        /// last row selects null.
        /// </summary>
        public void DownArrowPressed(int? fromPosition, bool clearMessage, bool ignoreTurnout = false)
        {
            if(this.PointsList != null)
            {
                try
                {
                    // An explicit fromPosition wins over the current selection. If the selected
                    // item is not in the list, IndexOf gives -1, so after the increment index 0 is
                    // tried first.
                    var index = fromPosition ?? this.PointsList?.IndexOf(this.SelectedItem) ?? 0;
                    
                    PointsLineItemModel model;
                    do
                    {
                        index++;
                        if(index < this.PointsList.Count)
                        {
                            model = this.PointsList[index];
                        }
                        else if(index >= this.PointsList.Count && this.PointsList.Count > 0)
                        {
                            model = null;
                        }
                        else if(this.PointsList.Count > 0)
                        {
                            model = this.PointsList[0];
                        }
                        else
                        {
                            model = null;
                        }

                    } while (model != null && model.HasTurnout == true && ignoreTurnout == false);
                    // Receives null when no later row qualifies, so the selection is cleared
                    // rather than wrapping to the top.
                    SetSelectedItem(model, clearMessage);
                    FocusManager.SetFocus(this, ElementNameToFocus);

                    if (clearMessage)
                    {
                        ClearMessage();
                    }
                }
                catch (Exception ex)
                {
                    // Failures are shown in the header message area and logged, not rethrown to
                    // the key binding.
                    this.Message = $"Error going to next record: {StringUtil.SafeTrim(ex.Message)}";
                    this.MessageTextStyle = "HeaderDetailDanger";
                    LoggerService.Instance.Log(LogLevel.Error, $"Error going to next record: {StringUtil.SafeTrim(ex.Message)}", RodeoId);
                }
            }
            
        }
        /// <summary>
        /// Subscription happens before loading so events raised during Initialize and LoadInit
        /// reach this screen. LoadInit is started without await, so base.OnActivate runs before its
        /// awaited setting reads finish.
        /// </summary>
        protected override void OnActivate()
        {
            EventAggregator.Subscribe(this);
            Initialize();
            this.LoadInit();
            base.OnActivate();
        }

        /// <summary>
        /// The aggregate cache is cleared only when the screen closes, not when it is merely
        /// deactivated.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                ClearAggregateCache();
                LoggerService.Instance.Info("PERF: PointsMaintenanceViewModel closed, aggregate cache disposed", rodeoId: RodeoId);
            }
            base.OnDeactivate(close);
        }

        public async Task LoadInit()
        {
            // Non-NFR rodeos always turn OnlyEnterTotalScore off. For NFR it is turned on only
            // when the stored setting parses as true; otherwise the current value is left
            // unchanged.
            if(this.ActiveRodeo.RodeoType.RodeoTypeId != RodeoTypeIds.NFR)
            {
                this.OnlyEnterTotalScore = false;
            }
            else
            {
                var response = await UserSettingService.GetUserSetting(UserSettingType.OnlyEnterTotalScore);
                if(response.Success && StringUtil.DoBoolParseFromString(response.Result))
                {
                    this.OnlyEnterTotalScore = StringUtil.DoBoolParseFromString(response.Result);
                }
            }

            // The PointsMaintenanceRenumberEntriesPostRun setting is fetched here, but the result
            // is discarded.
            await UserSettingService.GetUserSetting(UserSettingType.PointsMaintenanceRenumberEntriesPostRun);

            this.ShowStandingsGrid = false;
            // ShowStandingsGrid was just set to false, so the button reads "Show Standings".
            this.ShowStandingsButtonText = ShowStandingsGrid ? "Hide Standings" : "Show Standings";

            // Show all events and GOs, but let users toggle visibility with checkboxes
            if (EventCompetitionSelection != null)
            {
                EventCompetitionSelection.HideCompetitions = false;
                EventCompetitionSelection.HideGos = false;
            }
            await CheckRealTimeScoring();

            // The property-change handler is attached only after the setup above, and IsDirty is
            // reset last.
            this.PropertyChanged += PointsMaintenanceViewModel_PropertyChanged;
            IsDirty = false;
        }

        /// <summary>
        /// Republishes the navigation warning on every property change while the screen is active.
        /// Unsaved changes take priority, then incomplete or mismatched rows; otherwise a cleared
        /// warning is sent.
        /// </summary>
        private void PointsMaintenanceViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(this.IsActive)
            {
                // Every change raised while the screen is dirty re-publishes the unsaved-changes
                // warning, so a later property change does not clear it.
                if(this.IsDirty == true)
                {
                    var model = new WarnOnNavigationModel()
                    {
                        Message = "You have unsaved changes, continue?",
                        Title = "Unsaved changes",
                        WarnOnNavigation = true
                    };
                    EventAggregator.Publish(new WarnOnNavigationEvent(model));
                }
                else if(this.PointsList.ToList().Count(x => (x.FirstRide == null && x.HasTurnout == false) 
                   || (x.FirstRide != null && (x.FirstRide.DoesLeftTotalMatch == false || x.FirstRide.DoesRightTotalMatch == false))) > 0)
                {
                    // Reached when nothing is dirty but at least one row has no first ride and no
                    // turnout, or a first ride whose left or right components do not match their
                    // total.
                    var model = new WarnOnNavigationModel()
                    {
                        Message = "You have either incomplete rides, or scores that do not add up, continue?",
                        Title = "Conflicted or incomplete state",
                        WarnOnNavigation = true
                    };
                    EventAggregator.Publish(new WarnOnNavigationEvent(model));
                }
                else
                {
                    // Publishing WarnOnNavigation false clears any earlier warning, including the
                    // one stored through Handle.
                    var model = new WarnOnNavigationModel()
                    {
                        Message = "",
                        Title = "",
                        WarnOnNavigation = false
                    };
                    EventAggregator.Publish(new WarnOnNavigationEvent(model));
                }
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Only per-field errors are reported; there is no object-level error text.
        /// </summary>
        string IDataErrorInfo.Error => null;

        /// <summary>
        /// All three left fields share one check, so when DoLeftTotalsMatch is false each left box
        /// shows the same message; the right fields work the same way with DoRightTotalsMatch.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(this.LeftRide):
                    case nameof(this.LeftStock):
                    case nameof(this.LeftTotal):
                        {
                            if(this.DoLeftTotalsMatch == false)
                            {
                                return "The left components must add up to Left Total";
                            }
                            break;
                        }
                    case nameof(this.RightRide):
                    case nameof(this.RightStock):
                    case nameof(this.RightTotal):
                        {
                            if(this.DoRightTotalsMatch == false)
                            {
                                return "The right components must add up to Right Total";
                            }
                            break;
                        }

                    // Any other property name reports no error.
                    default:
                        return string.Empty;
                }

                return string.Empty;
            }
        }

        #endregion

        /// <summary>
        /// An absent EventPenaltyService leaves PenaltyTypes as an empty list, so every penalty
        /// amount comes out 0.
        /// </summary>
        private void GetPenaltyTypes(List<EventIds> eventIds)
        {
            PenaltyTypes = EventPenaltyService != null ? EventPenaltyService.GetPenaltyTypes(eventIds) : new List<PenaltyTypeModel>();
        }

        /// <summary>
        /// Returns the amount of the first enabled penalty type of the given kind, and 0 when the
        /// list is null or empty or no enabled match exists.
        /// </summary>
        private decimal GetPenaltyAmount(EventPenaltyTypeIds penaltyType)
        {
            var penaltyTotal = 0.0M;

            if(PenaltyTypes != null && PenaltyTypes.Any())
            {
                var penaltyType2 = PenaltyTypes.FirstOrDefault(x=>x.PenaltyType == penaltyType && x.IsEnabled);
                if(penaltyType2 != null)
                {
                    penaltyTotal = penaltyType2.PenaltyAmount;
                }
            }

            return penaltyTotal;
        }

        /// <summary>
        /// Field, barrier and jerk-down are flags that add one amount each, while barrels are a
        /// count multiplied by the barrel amount. With field at 5 and barrel at 5, a field penalty
        /// plus two barrels gives 5 + 2 × 5 = 15.
        /// </summary>
        private decimal GetTotalPenalties()
        {
            return (FieldPenalty ? GetPenaltyAmount(EventPenaltyTypeIds.Field) : 0) + 
                (BarrierPenalty ? GetPenaltyAmount(EventPenaltyTypeIds.Barrier) : 0) +
                ((BarrelPenalties ?? 0) * GetPenaltyAmount(EventPenaltyTypeIds.Barrel)) +
                (JerkDownPenalty ? GetPenaltyAmount(EventPenaltyTypeIds.JerkDown) : 0)
                ;
        }
        /// <summary>
        /// Uses the first event of the selected rodeo event, defaulting to 0 when no selection or
        /// rodeo event exists.
        /// </summary>
        private void PopulateDecimalPrecisionFromEvent()
        {
            this.DecimalPrecision = this.EventCompetitionSelection?.SelectedRodeoEvent?.Events[0].DecimalPrecision ?? 0;
        }

        /// <summary>
        /// Average settings come from the first event of the selected rodeo event. Without one, the
        /// average is computed, includes short gos, and has no places override.
        /// </summary>
        private void PopulateComputeAverageFromEvent()
        {
            var eventConfiguration = this.EventCompetitionSelection?.SelectedRodeoEvent?.Events;
            if (eventConfiguration != null && eventConfiguration.Any())
            {
                this.ComputeAverageForEvent = this.EventCompetitionSelection.SelectedRodeoEvent.Events[0].HasAverage;
                this.AverageIncludesShortGo = this.EventCompetitionSelection.SelectedRodeoEvent.Events[0].AverageIncludesShortGos;
                this.AveragePlacesOverride = this.EventCompetitionSelection.SelectedRodeoEvent.Events[0].AveragePlacesOverride;
            }
            else
            {
                this.ComputeAverageForEvent = true;
                this.AverageIncludesShortGo = true;
                this.AveragePlacesOverride = null;
            }
        }

        /// <summary>
        /// Returns at once when real-time scoring is off or all three id lists are null or empty.
        /// The body has no await, so the returned task completes before the publish runs.
        /// </summary>
        private async Task NotifyRealTimeScoring(List<int> eventEntryIdsUpdated, List<int> rideResultIdsUpdated, List<int> rideResultIdsRemoved)
        {
            try
            {
                if (!UseRealTimeScoring)
                {
                    return;
                }

                // Only send notification if we have updates - skip empty notifications
                if ((eventEntryIdsUpdated == null || !eventEntryIdsUpdated.Any()) && 
                    (rideResultIdsUpdated == null || !rideResultIdsUpdated.Any()) && 
                    (rideResultIdsRemoved == null || !rideResultIdsRemoved.Any()))
                {
                    return;
                }

                // Null id lists are replaced with empty ones so subscribers never receive a null
                // list.
                var recalcRequest = new RealTimeScoringRequestModel(RodeoId, SelectedEventIds, null)
                {
                    ChangedEventEntryIds = eventEntryIdsUpdated ?? new List<int>(),
                    ChangedRideResultIds = rideResultIdsUpdated ?? new List<int>(),
                    RemovedRideResultIds = rideResultIdsRemoved ?? new List<int>(),
                    CompetitionEventIds = SelectedCompetitionEventIds ?? new List<int>()
                };

                var recalcEvent = new RealTimeScoringEvent(recalcRequest);

                // Fire-and-forget: dispatch to background thread to avoid blocking the UI.
                // Subscribers (GrandStandingsViewModel, etc.) handle their own
                // UI marshalling via Dispatcher.Invoke, which is correct for
                // background-thread publishers like this one.
                _ = Task.Run(() =>
                {
                    try
                    {
                        EventAggregator.Publish(recalcEvent);
                        LoggerService.Instance.Log(LogLevel.Debug, 
                            $"RTS notification sent - EventEntries: {string.Join(",", eventEntryIdsUpdated ?? new List<int>())}, " +
                            $"RideResults: {string.Join(",", rideResultIdsUpdated ?? new List<int>())}, " +
                            $"RemovedRides: {string.Join(",", rideResultIdsRemoved ?? new List<int>())}", rodeoId: RodeoId);
                    }
                    catch (Exception busEx)
                    {
                        LoggerService.Instance.Log(LogLevel.Warn, $"Failed to send RTS notification: {busEx.Message}", rodeoId: RodeoId);
                    }
                });
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Log(LogLevel.Error, $"Error in NotifyRealTimeScoring: {ex.Message}", rodeoId: RodeoId);
            }
        }

        /// <summary>
        /// Shows a loading message, then restores the previous text while leaving the success style
        /// in place. Returns an empty list when rodeoId is not positive or no event ids are given,
        /// and null on any exception, so callers must handle both.
        /// </summary>
        private async Task<List<StandingModel>> GetStandings(int rodeoId, List<EventIds> eventIds, List<int> selectedBrackets, List<int> selectedGos, List<int> selectedCompetitionEventIds, 
            bool useMoneyInsteadOfScores = false)
        {
            var standingList = new List<StandingModel>();
            try
            {
                var origMessage = this.Message;
                this.Message = "Loading Standings...";
                this.MessageTextStyle = "HeaderDetailSuccess";

                // We must select All Go's if any of the secondary go events are selected
                if (SelectedCompetitionEvents != null && SelectedCompetitionEvents.Any(c => c.GoType == GoType.SecondaryGo))
                {
                    selectedCompetitionEventIds = new List<int>();
                }

                if (rodeoId > 0 && eventIds != null && eventIds.Any())
                {
                    // Check if this is a World Standings Finals rodeo
                    bool isWorldStandingsFinals = (this.ActiveRodeo.RodeoType?.RodeoTypeId).IsWorldStandingsFinals();

                    // The finals flag is derived from the active rodeo's type; a missing type
                    // passes null to IsWorldStandingsFinals.
                    var result = await this.StandingsService.GetRodeoEventStandings(rodeoId, eventIds,
                        selectedBrackets, selectedGos, selectedCompetitionEventIds, useMoneyInsteadOfScores, isWorldStandingsFinals);

                    if (result != null && result.Count > 0)
                    {
                        foreach (var standing in result)
                        {
                            // Each standing is passed through SetStandingModelResults before the
                            // list is sorted.
                            SetStandingModelResults(standing);
                        }

                        // Sorts by place, then by go score or time descending, then by last go
                        // position. Two standings at place 1 with scores 80 and 82 list the 82
                        // first.
                        standingList = result.OrderBy(x => x.SortingPlace)
                           .ThenByDescending(x => x.GoScoreOrTime)
                           .ThenBy(x => x.LastEntryGoPosition)
                           .ToList();
                    }
                }

                this.Message = origMessage;
            }
            catch (Exception ex)
            {
                this.Message = $"Error loading Standings: {StringUtil.SafeTrim(ex.Message)}";
                this.MessageTextStyle = "HeaderDetailDanger";
                LoggerService.Instance.Log(LogLevel.Error, $"Error loading Standings: {StringUtil.SafeTrim(ex.Message)}", rodeoId: RodeoId);

                return null;
            }

            return standingList;
        }

    }
}
