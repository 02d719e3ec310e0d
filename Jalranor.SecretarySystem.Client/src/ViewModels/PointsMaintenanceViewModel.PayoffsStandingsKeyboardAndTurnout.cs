/*
 * Backs the points maintenance screen's payoff recalculation, standings grid, keyboard movement
 * between score fields and contestant turnout. UpdatePayoffsBackground updates standings payoffs,
 * calculates payoffs one event at a time and runs placement once, then hands off to
 * UpdatePayoffsComplete on both its success and failure paths. On success that reloads standings
 * through RefreshStandings, RefreshPointStandings and RefreshPointStandingsComplete. HandleKeyDown
 * moves focus along field lists built by GetNextField and GetPreviousField, which IsFieldDisabled
 * trims, and can raise a ride-code dialog through HandlePotentialPopup. Turnout and SaveTurnout
 * change event entries and rides and share RodeoId, SelectedItem, PointsList and the Selected*
 * lists with the rest of the class.
 */
using GongSolutions.Wpf.DragDrop;
using Microsoft.Reporting.WinForms;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using ToastNotifications.Messages;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Jalranor.SecretarySystem.Client.Helpers;
using MessageBox = System.Windows.MessageBox;
using Caliburn.Micro;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Client.Views;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    // Services.X names the services assembly's namespace, not Client.Services.
    using Services = Jalranor.SecretarySystem.Services;

    public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>,
        IHandleWithTask<EventCompetitionChangedEvent>, IHandle<WarnOnNavigationEvent>
    {
        #region - Methods -

        /// <summary>
        /// Runs only when an export path is set and the active rodeo is of the Barrels and Poles
        /// type. Any exception is logged against RodeoId and swallowed, so a failed export never
        /// interrupts scoring.
        /// </summary>
        private void ExportScoreboard()
        {
            try
            {
                // A null ActiveRodeo or RodeoType makes the comparison false, so no export is
                // queued.
                if (!string.IsNullOrEmpty(_exportPath) && ActiveRodeo?.RodeoType?.RodeoTypeId == RodeoTypeIds.BarrelsAndPoles)
                {
                    // Queue the export - no blocking, no prompts
                    ExportService.QueueExportStandings(_exportPath, RodeoId, SelectedEventIds);
                }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Log(LogLevel.Error, $"Error queuing scoreboard export: {ex.Message.SafeTrim()}", RodeoId);
            }
        }

        /// <summary>
        /// The order matters: standings payoffs first, then payoffs per event, then one placement
        /// pass. A caller's logger is reused so these steps land in its trace. Only a logger
        /// created here is disposed, which leaves the caller's logger usable afterwards.
        /// </summary>
        private async Task UpdatePayoffsBackground(List<int> competitionEventIds, PerformanceLogger parentPerfLogger = null)
        {
            var ownPerfLogger = parentPerfLogger == null;
            var perfLogger = parentPerfLogger ?? new PerformanceLogger("UpdatePayoffsBackground", RodeoId);
            // For ids 4 and 7 the metadata value is "4,7".
            perfLogger.AddMetadata("CompetitionEventIds", string.Join(",", competitionEventIds));
            try
            {
                // Update standings first
                perfLogger.StartStep("UpdateStandingsPayoff");
                await RideResultService.UpdateStandingsPayoff(RodeoId, competitionEventIds);
                perfLogger.StopCurrentStep();

                // Calculate payoffs for each event
                perfLogger.StartStep("CalculatePayoffsLoop");
                // Each event is calculated with a one-element list so its time can be recorded as
                // a separate step, such as PayoffCalc_CE7.
                foreach (var competitionEventId in competitionEventIds)
                {
                    var payoffStopwatch = Stopwatch.StartNew();
                    await PayoffCalculationService.CalculateAndSavePayoffForEventAsync(RodeoId, new List<int>() { competitionEventId });
                    payoffStopwatch.Stop();
                    perfLogger.RecordStep($"PayoffCalc_CE{competitionEventId}", payoffStopwatch.ElapsedMilliseconds);
                }
                perfLogger.StopCurrentStep();

                // Placement calculation processes all checkboxed events at once - only run once
                perfLogger.StartStep("CalculatePlacement");
                // Placement uses the screen's current selections, not the competitionEventIds
                // argument. The bracket flag is true when any bracket is selected.
                await PlacementService.CalculatePlacement(RodeoId, SelectedCompetitionEventIds, SelectedEventIds,
                    SelectedBrackets.Any(), IsBackToBack);
                perfLogger.StopCurrentStep();

                // Refresh tab header badges
                EventCompetitionSelection.UpdateCompetitionEvents();

                // The logger is completed before UpdatePayoffsComplete, so its timing does not
                // include the standings refresh.
                perfLogger.Complete(true);
                if (ownPerfLogger) perfLogger.Dispose();

                // Update UI with no error
                await UpdatePayoffsComplete(null);
            }
            catch (Exception ex)
            {
                // Complete perf logger with error
                perfLogger.CompleteWithError(ex, "UpdatePayoffsBackground failed");
                if (ownPerfLogger) perfLogger.Dispose();

                // ALWAYS call UpdatePayoffsComplete to ensure UI doesn't stay stuck
                await UpdatePayoffsComplete(ex);
            }
        }

        /// <summary>
        /// On failure it shows a danger-styled message and logs the exception, and the standings
        /// grid keeps its previous rows. On success it reloads the standings.
        /// </summary>
        private async Task UpdatePayoffsComplete(Exception ex)
        {
            if (ex != null)
            {
                Message = $"Error updating payouts. Please try again.";
                MessageTextStyle = "HeaderDetailDanger";

                LoggerService.Instance.Log(LogLevel.Error, ex, "Error Updating payouts");
            }
            else
            {
                await RefreshStandings();
            }
        }

        /// <summary>
        /// Compares each member's stored turnout code with the chosen one and writes any change.
        /// Changed entries with a positive id are appended to the caller's updatedEventEntryIds
        /// list, which is mutated in place. Once entries are saved, rides for members given a real
        /// turnout code are removed. Their ids are returned only when RemoveRides reports success.
        /// </summary>
        private async Task<List<int>> SaveTurnout(Services.Models.PointsLineItemModel selectedItem, List<MemberEventModel> turnoutInfoList, ICollection<EventEntry> findDBEventEntries, List<int> competitionEventIds, List<int> teamMemberIds, List<int> updatedEventEntryIds)
        {
            var removedRideIds = new List<int>();

            // Rides are read once, before any turnout change, and the removal step below works
            // from this snapshot.
            var findDBRides = await RideResultService.GetByCompetitionEvent(competitionEventIds, teamMemberIds);

            foreach (var mem in turnoutInfoList)
            {
                if (selectedItem.EventEntries != null && selectedItem.EventEntries.Any() &&
                    findDBEventEntries.Any(ee => ee.MemberId == mem.Member.MemberId && ee.CompetitionEvent.EventId == mem.Event.EventId))
                {
                    // The matches are materialized into a list, so reassigning findDBEventEntries
                    // inside the loop does not disturb this enumeration.
                    var findDBEventEntriesThreadSafeCopy = findDBEventEntries.Where(ee => ee.MemberId == mem.Member.MemberId && ee.CompetitionEvent.EventId == mem.Event.EventId).ToList();

                    foreach (var EventEntry in findDBEventEntriesThreadSafeCopy)
                    {
                        var saveRides = false;

                        // A null code on either side counts as 0, so a null stored code and a null
                        // chosen code count as unchanged.
                        if ((int)(EventEntry.TurnoutCodeId ?? 0) != (int)(mem.CurrentTurnout?.TurnoutCodeId ?? 0))
                        {
                            if (mem.CurrentTurnout != null &&
                                mem.CurrentTurnout.TurnoutCodeId != TurnoutCodeIds.Unknown)
                            {
                                await EventEntryService.Turnout(EventEntry.EventEntryId, mem.CurrentTurnout.TurnoutCodeId);

                                // Re-reading the entries lets the checks for later members see the
                                // entries as stored after this write.
                                findDBEventEntries = await EventEntryService.GetByCompetitionEvent(competitionEventIds,
                                    teamMemberIds, false, true);
                            }
                            else
                            {
                                // A null or Unknown turnout is not sent to the service; the code
                                // is cleared on the entity and the turnout object is kept in
                                // TurnoutData for the Save after the loop.
                                EventEntry.TurnoutCodeId = null;
                                EventEntry.TurnoutData = mem.CurrentTurnout;
                            }

                            saveRides = true;
                        }

                        // Entries with an id of 0 or below are not reported back to the caller.
                        if (saveRides && EventEntry.EventEntryId > 0)
                        {
                            updatedEventEntryIds.Add(EventEntry.EventEntryId);
                        }
                    }
                }
            }

            // One Save after the loop commits the entity changes made above.
            await EventEntryService.Save();

            var rides = new List<RideResult>();

            foreach (var mem in turnoutInfoList)
            {
                // Rides are removed only for a real, non-Unknown turnout code, so clearing a
                // turnout leaves the member's rides in place.
                if (mem.CurrentTurnout != null &&
                    mem.CurrentTurnout.TurnoutCodeId != TurnoutCodeIds.Unknown &&
                    findDBRides != null && findDBRides.Any(x => x.MemberId == mem.Member.MemberId && x.CompetitionEvent.EventId == mem.Event.EventId))
                {
                    rides.AddRange(findDBRides.Where(x => x.MemberId == mem.Member.MemberId &&
                        x.CompetitionEvent.EventId == mem.Event.EventId).ToList());
                }
            }

            if (rides.Any())
            {
                // If RemoveRides returns false, the returned list stays empty even though rides
                // were selected.
                if (await RideResultService.RemoveRides(rides))
                {
                    removedRideIds.AddRange(rides.Select(x => x.RideResultId));
                }
            }

            return removedRideIds;
        }

        /// <summary>
        /// Reapplies the points grid's sorting and filtering through its default view, then updates
        /// the team flag bound to the view.
        /// </summary>
        private void RefreshScreen()
        {
            NotifyOfPropertyChange(() => PointsList);

            var defaultView = CollectionViewSource.GetDefaultView(PointsList);
            defaultView.Refresh();

            NotifyOfPropertyChange(() => PointsDataHasTeams);
        }

        #endregion

        #region - Standings

        /// <summary>
        /// Fetches standings for the current selections and replaces the grid's rows with the
        /// result.
        /// </summary>
        private async Task RefreshStandings()
        {
            RefreshPointStandingsComplete(await RefreshPointStandings());
        }

        private async Task<List<Services.Models.StandingModel>> RefreshPointStandings()
        {
            // Null selections become empty lists, so GetStandings never receives null.
            var cleanedEventIds = SelectedEventIds ?? new List<EventIds>();
            var cleanCompetitionEventIds = SelectedCompetitionEventIds ?? new List<int>();
            var cleanBrackets = SelectedBrackets ?? new List<int>();
            var cleanGos = SelectedGos ?? new List<int>();

            return await GetStandings(RodeoId, cleanedEventIds, cleanBrackets, cleanGos, cleanCompetitionEventIds);
        }

        private void RefreshPointStandingsComplete(List<Services.Models.StandingModel> standings)
        {
            // A null result leaves the current standings on screen.
            if (standings == null) return;

            StandingList.Clear();
            // A new collection instance replaces the old one, so the change notification and the
            // fetch of the new instance's default view are both needed for bindings to follow it.
            StandingList = new ObservableCollection<Services.Models.StandingModel>(standings);
            NotifyOfPropertyChange(() => StandingList);

            var defaultView = CollectionViewSource.GetDefaultView(StandingList);
            defaultView.Refresh();

            NotifyOfPropertyChange(() => StandingsDataHasTeams);
        }

        /// <summary>
        /// The style is reset to the danger style, so the next message shown without setting a
        /// style appears in that style.
        /// </summary>
        public void ClearMessage()
        {
            Message = string.Empty;
            MessageTextStyle = "HeaderDetailDanger";
        }

        public void ShowStandings()
        {
            ShowStandingsGrid = !ShowStandingsGrid;
            ShowStandingsButtonText = ShowStandingsGrid ? "Hide Standings" : "Show Standings";
        }

        public async Task RefreshStandingsButton()
        {
            await RefreshStandings();
        }

        /// <summary>
        /// The task is started and not awaited, so the menu handler returns at once while the
        /// dialog flow continues.
        /// </summary>
        public void ContextMenuReride(object source)
        {
            ActionShowRerideDialog().ContinueWith(callback => { });
        }

        public void ContextMenuTurnout(object source)
        {
            Turnout().ContinueWith(callback => { });
        }

        public async Task ContextMenuRemoveScore(object source)
        {
            await ClearRowScore(source);
        }

        /// <summary>
        /// Shift+Tab moves focus back; Return or Tab moves it forward. Leaving Time, or TotalScore
        /// when only totals are entered, with no positive total may first raise the ride-code
        /// dialog. Any exception is logged and swallowed.
        /// </summary>
        public async Task HandleKeyDown(ActionExecutionContext context)
        {
            var field = string.Empty;

            try
            {
                var keyArgs = context.EventArgs as KeyEventArgs;
                if (keyArgs == null) return;

                // Shift+Tab is marked handled even when there is no previous field, so focus stays
                // on the first field.
                if (keyArgs.KeyboardDevice.IsKeyDown(Key.LeftShift) ||
                    keyArgs.KeyboardDevice.IsKeyDown(Key.RightShift))
                {
                    if (keyArgs.KeyboardDevice.IsKeyDown(Key.Tab))
                    {
                        keyArgs.Handled = true;

                        field = GetPreviousField(context.Source.Name);
                        if (string.IsNullOrEmpty(field))
                        {
                            return;
                        }

                        Helpers.FocusManager.SetFocus(this, field);
                        return;
                    }
                }

                // Keys other than Return and Tab are left to default handling.
                if (keyArgs.Key != Key.Return && keyArgs.Key != Key.Return && keyArgs.Key != Key.Tab)
                    return;

                // Null means no dialog was shown or it closed without a result; true means a ride
                // code was confirmed; false means the user cancelled.
                bool? selected = null;

                if (context.Source.Name == "Time" ||
                    (OnlyEnterTotalScore && context.Source.Name == "TotalScore"))
                {
                    if (!TotalScore.HasValue || TotalScore.Value <= 0)
                    {
                        // From TotalScore, the text checked is LeftRide, not TotalScore.
                        selected = HandlePotentialPopup(context.Source.Name == "Time" ? Time.ToString() : LeftRide.ToString(), false);
                        if (selected == false)
                        {
                            // If user cancels, suppress the event to prevent problems.
                            keyArgs.Handled = true;
                            //solo time or zero time (ex.09/28/16)
                        }
                    }
                }

                // The next field is looked up even after a cancel, but focus only moves when the
                // dialog wasn't cancelled.
                field = GetNextField(context.Source.Name);

                // Confirming a ride code and then landing on TotalScore or Time saves the row
                // straight away.
                if (selected == true)
                {
                    if (field == "TotalScore" || field == "Time")
                    {
                        //If tab to TotalScore for dummy CE or Time solo points, save row.
                        var item = SelectedItem;
                        await Save(item);
                    }
                }

                // With no next field the key is not marked handled, so default handling applies.
                if (!string.IsNullOrWhiteSpace(field))
                {
                    if (selected != false)
                    {
                        keyArgs.Handled = true;

                        Helpers.FocusManager.SetFocus(this, field);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Logging.LoggerService.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Builds the same field order as GetNextField, with TotalScore last in the Timed list. For
        /// any other type, including no selection, the list is Time and a penalty field, plus
        /// FieldPenalty or JerkDownPenalty for some events. For PoleBending, moving back from
        /// FieldPenalty gives BarrierPenalty. One disabled field is skipped, but not past the first
        /// field. The first field and unknown names return null.
        /// </summary>
        private string GetPreviousField(string sourceName)
        {
            var fields = new[] { "LeftRide", "LeftStock", "LeftTotal", "RightRide", "RightStock", "RightTotal", "TotalScore" };

            var selectedCompetitionEventId = SelectedCompetitionEvents.FirstOrDefault()?.EventId;
            var eventType = selectedCompetitionEventId?.GetEventType();
            if (eventType != Common.Enum.EventType.Timed)
            {
                fields = new[] { "Time", "BarrierPenalty" };

                if (selectedCompetitionEventId == Common.Enum.EventIds.GB)
                    fields[1] = "BarrelPenalties";

                if (selectedCompetitionEventId == Common.Enum.EventIds.PoleBending || selectedCompetitionEventId == Common.Enum.EventIds.FlagRacing)
                    fields = new List<string>(fields) { "FieldPenalty" }.ToArray();

                if (selectedCompetitionEventId == Common.Enum.EventIds.TD)
                    fields = new List<string>(fields) { "JerkDownPenalty" }.ToArray();
            }

            var idx = Array.IndexOf(fields, sourceName);
            if (idx > 0)
            {
                var field = fields[idx - 1];
                if (IsFieldDisabled(field) && idx > 1)
                    field = fields[idx - 2];
                return field;
            }

            return null;
        }

        /// <summary>
        /// For PoleBending the order is Time, BarrierPenalty, FieldPenalty. Tab from BarrierPenalty
        /// gives FieldPenalty, and from FieldPenalty gives null. In the Timed list, LeftTotal moves
        /// to RightRide, or to RightStock when ride scores are not editable. Only one disabled
        /// field is skipped.
        /// </summary>
        private string GetNextField(string sourceName)
        {
            var fields = new[] { "LeftRide", "LeftStock", "LeftTotal", "RightRide", "RightStock", "RightTotal" };

            var selectedCompetitionEventId = SelectedCompetitionEvents.FirstOrDefault()?.EventId;
            var eventType = selectedCompetitionEventId?.GetEventType();
            if (eventType != Common.Enum.EventType.Timed)
            {
                fields = new[] { "Time", "BarrierPenalty" };

                if (selectedCompetitionEventId == Common.Enum.EventIds.GB)
                    fields[1] = "BarrelPenalties";

                if (selectedCompetitionEventId == Common.Enum.EventIds.PoleBending || selectedCompetitionEventId == Common.Enum.EventIds.FlagRacing)
                    fields = new List<string>(fields) { "FieldPenalty" }.ToArray();

                if (selectedCompetitionEventId == Common.Enum.EventIds.TD)
                    fields = new List<string>(fields) { "JerkDownPenalty" }.ToArray();
            }

            // TotalScore is returned from the last field only for a Timed event with an editable
            // total.
            string returnField = "TotalScore";
            var idx = Array.IndexOf(fields, sourceName);
            if (idx != -1 && idx < fields.Length)
            {
                if (idx == (fields.Length - 1))
                {
                    if (TotalScoreEditable && eventType == Common.Enum.EventType.Timed)
                    {
                        return returnField;
                    }
                    return null;
                }

                var field = fields[idx + 1];
                if (IsFieldDisabled(field))
                    field = fields[idx + 2];
                return field;
            }

            return null;
        }

        /// <summary>
        /// Ride fields follow ScoresAreEditable, while stock and total fields follow
        /// StockScoresAreEditable. Time, penalties and TotalScore are always treated as enabled.
        /// </summary>
        private bool IsFieldDisabled(string field)
        {
            switch (field)
            {
                case "LeftRide":
                case "RightRide":
                    return !ScoresAreEditable;

                case "LeftStock":
                case "RightStock":
                case "RightTotal":
                case "LeftTotal":
                    return !StockScoresAreEditable;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Shows the ride-code dialog only when the value parses to zero, the current ride code is
        /// Competed and any selected event configuration is Timed. Otherwise it returns null. The
        /// default choice is Injured when filterAllExceptDQInj is set, and NoScoreNoMoney
        /// otherwise. A true result also sets SelectedRideCode to the chosen code.
        /// </summary>
        public bool? HandlePotentialPopup(string value, bool filterAllExceptDQInj)
        {
            if (value.ParseDecimal() == 0.0m)
            {
                if (SelectedRideCode.SelectionItem == Common.Enum.RideCodeIds.Competed)
                {
                    if (SelectedEventConfigurations.Any(c => c.Event.EventType == Common.Enum.EventType.Timed))
                    {
                        var vm = IoC.Get<RideCodeViewModel>();
                        vm.SelectedEventIds = SelectedEventIds;
                        vm.HideCompetedRideCode = true;
                        vm.HideReRideCode = true;
                        vm.HideTurnoutCode = true;
                        vm.HideOKButton = true;
                        vm.HideClearRideButton = true;
                        vm.DefaultSelectedItem = filterAllExceptDQInj
                            ? RideCodesReference.FirstOrDefault(x => x.RideCodeId == Common.Enum.RideCodeIds.Injured)
                            : RideCodesReference.FirstOrDefault(x => x.RideCodeId == Common.Enum.RideCodeIds.NoScoreNoMoney);
                        vm.FilterAllExceptDQInj = filterAllExceptDQInj;

                        var diagVM = IoC.Get<DialogViewModel>();
                        diagVM.Content = vm;
                        // The dialog title shows the entered value, such as "0".
                        diagVM.Title = value;
                        var result = WindowManager.ShowDialog(diagVM);
                        // A null dialog result falls through to the final return null.
                        if (result != null)
                        {
                            if (result == true)
                            {
                                SelectedRideCode = RideCodes.FirstOrDefault(x => x.SelectionItem == vm.SelectedItem.RideCodeId);
                            }

                            return result;
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region - Turnout

        /// <summary>
        /// IsSaving stays true for the whole call and is reset in finally, even after an early
        /// return or an exception. The call returns false before any dialog if a team member
        /// already has points in all assigned performances. After the dialog it reloads the data,
        /// returns to the same row and may recalculate payoffs.
        /// </summary>
        public async Task<bool> Turnout()
        {
            IsSaving = true;

            try
            {
                foreach (var member in SelectedItem.OrderedTeamMembers)
                {
                    if (await ContestantEventService.HasPointsInAllAssignedPerfs(RodeoId, member.MemberId))
                    {
                        var message = string.Format(Properties.Resources.ContestantAlreadyHasPointsMessage, member.Member.PublishName);
                        ShowMessage(Properties.Resources.ContestantAlreadyHasPointsTitle, message);
                        return false;
                    }
                }

                var vm = IoC.Get<ContestantTurnoutViewModel>();
                // The dialog edits the selected row's event entries directly.
                vm.EventEntries = SelectedItem.EventEntries;

                var diagVM = IoC.Get<DialogViewModel>();
                diagVM.Content = vm;
                diagVM.Title = vm.Title;
                // The dialog has no cancel button and its result is not read, so the reload below
                // always runs.
                diagVM.ShowCancelButton = false;
                WindowManager.ShowDialog(diagVM);

                EventCompetitionSelection.UpdateCompetitionEvents();

                // The index is taken before the reload so DownArrowPressed can move back to the
                // same position in the rebuilt list.
                var saveCurrentPosition = SelectedItem == null ? (int?)null : PointsList.IndexOf(SelectedItem);

                //Purpose is to reload the current PointsLineItem data
                await ActualLoadData(true, true, true, false, true);

                //Calls FocusManager.SetFocus
                SetPointsLineItemModelResults(SelectedItem);

                DownArrowPressed(saveCurrentPosition, false, true);

                // A completed competition event refreshes the grid; otherwise focus goes back to
                // the element to focus.
                if (EventCompetitionSelection.CompetitionEventComplete)
                {
                    RefreshScreen();
                }
                else
                {
                    Helpers.FocusManager.SetFocus(this, ElementNameToFocus);
                }

                //We need this event to filter out the standings by Gos and Brackets.
                NotifyOfPropertyChange(() => SelectedItem);

                //If Null then Remove.
                //Otherwise Save
                if (SelectedItem == null || vm.SelectedTurnoutCode != null)
                    await CalculatePayoffs(null);

                // True means the turnout flow ran, not that a turnout code was chosen.
                return true;
            }
            finally
            {
                IsSaving = false;
            }
        }

        #endregion
    }
}
