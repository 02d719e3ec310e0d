/*
 * Schedules a reride for the selected points line. ActionShowRerideDialog shows a reride selection
 * dialog and checks the chosen reride code, entry and stock. It then builds reride history for
 * each team member, changing an existing record in correction mode or adding new ones otherwise.
 * After saving the line itself, it detaches the reride stock from event entries and removes rides
 * on that stock in the selected competition events. Finally it reloads the points list and sends
 * the touched entry and ride ids to real-time scoring, with IsSaving bracketing the whole run and
 * Message/MessageTextStyle reporting each outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Models;
using ToastNotifications.Messages.Error;

namespace Jalranor.SecretarySystem.Client.ViewModels;

public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>, IHandleWithTask<EventCompetitionChangedEvent>, IHandle<WarnOnNavigationEvent>, IDataErrorInfo
{
    /// <summary>
    /// Returns true only when the line, the reride history and the stock cleanup all succeed; any
    /// early exit, cancelled dialog or failed check yields false.
    /// </summary>
    public async Task<bool> ActionShowRerideDialog()
    {
        // Guards run before IsSaving is set, so a rejected call never toggles the saving state.
        if (!this.ShowRerideButton)
        {
            return false;
        }
        if (this.SelectedItem == null)
        {
            return false;
        }
        // Set outside the try so that the finally block clears it on every exit, including the
        // early returns inside the member loop.
        this.IsSaving = true;
        bool successfullySaved = false;
        try
        {
            // These three id lists are filled along the way and passed together to
            // NotifyRealTimeScoring and the success log at the end.
            List<int> updatedRideIds = new();
            List<int> updatedEntryIds = new();
            List<int> deletedRideIds = new();
            RerideSelectionViewModel rerideSelectionViewModel = IoC.Get<RerideSelectionViewModel>();
            // The inner OK button is hidden because the outer DialogViewModel supplies its own,
            // labelled "Replace Stock" below.
            rerideSelectionViewModel.HideOKButton = true;
            rerideSelectionViewModel.EventIds = this.SelectedEventIds;
            rerideSelectionViewModel.Competitions = this.SelectedCompetitions;
            rerideSelectionViewModel.CompetitionEventIds = this.SelectedCompetitionEventIds;
            // Only members with a positive MemberId become contestants; if none qualify the
            // property is set to null rather than an empty list.
            rerideSelectionViewModel.Contestants = this.SelectedItem.Team?.Members != null && this.SelectedItem.Team.Members.Count(x => x.MemberId > 0) > 0
                ? this.SelectedItem.Team.Members.Where(x => x.MemberId > 0).Select(x => x.Member).ToList()
                : null;
            rerideSelectionViewModel.CurrentStock = this.SelectedItem.FirstEventEntry.Stock;
            // Preselects the reride code matching the current selection; when nothing is selected
            // or it is Unknown, the lookup matches a code whose numeric id is 0, if one exists.
            rerideSelectionViewModel.DefaultSelectedRerideCode = this.RerideCodesReference.FirstOrDefault(x => (int)x.RerideCodeId == (this.SelectedRerideCode != null && this.SelectedRerideCode.SelectionItem != RerideCodeIds.Unknown ? (int)this.SelectedRerideCode.SelectionItem : 0));
            DialogViewModel dialogViewModel = IoC.Get<DialogViewModel>();
            dialogViewModel.Content = rerideSelectionViewModel;
            dialogViewModel.Title = rerideSelectionViewModel.Title;
            dialogViewModel.OkButtonText = "Replace Stock";
            bool? result = this.WindowManager.ShowDialog(dialogViewModel);

            // A null result (dialog closed without a choice) is treated the same as cancel, so
            // nothing is saved and false is returned.
            if (result.HasValue && result == true)
            {
                RerideCode selectedRerideCode = rerideSelectionViewModel.SelectedRerideCode;
                SecretarySystem.Services.Models.RerideEntryModel selectedRerideEntry = rerideSelectionViewModel.SelectedRerideEntry;

                // A reride code is mandatory only for rough stock events; elsewhere a missing code
                // falls back to OfficialRecorderError when records are built.
                if ((selectedRerideCode == null || selectedRerideCode.RerideCodeId == RerideCodeIds.Unknown) && this.ActiveEventSelection.EventSelection.IsRoughStockEvent)
                {
                    this.Message = "Reride Code was not selected, reride save cancelled";
                    this.MessageTextStyle = "HeaderDetailDanger";
                }
                else if (selectedRerideEntry == null)
                {
                    this.Message = "Reride entry was not selected, reride save cancelled";
                    this.MessageTextStyle = "HeaderDetailDanger";
                }
                else if (selectedRerideEntry.Stock == null || selectedRerideEntry.Stock.StockId <= 0)
                {
                    this.Message = "Stock was not selected, reride save cancelled";
                    this.MessageTextStyle = "HeaderDetailDanger";
                }
                else
                {
                    // Members with null collections fall back to empty lists so the history query
                    // below still gets non-null arguments.
                    var teamMemberIds = this.SelectedItem.Team?.Members?.Select(x => x.MemberId).ToList() ?? new List<int>();
                    var eventIds = this.SelectedItem.EventEntries != null && this.SelectedItem.EventEntries.Any()
                        ? this.SelectedItem.EventEntries.Select(x => x.CompetitionEvent.EventId).ToList()
                        : new List<EventIds>();
                    // Existing history is fetched only for corrections; otherwise the empty list
                    // means every member gets a new record.
                    var rerideHistoryEntries = rerideSelectionViewModel.IsCorrection
                        ? await this.RerideService.GetRerideHistoryEntriesForContestants(this.RodeoId, eventIds, teamMemberIds,
                            rerideSelectionViewModel.CompetitionEventIds)
                        : new List<RerideHistory>();
                    var newRerideHistoryEntries = new List<RerideHistory>();
                    var correctedRerideHistoryEntries = new List<RerideHistory>();

                    // Build list of ReRide Histories to Save
                    if (this.SelectedItem.Team?.Members != null && this.SelectedItem.EventEntries != null)
                    {
                        foreach (var tm in this.SelectedItem.Team.Members)
                        {
                            // Each member is paired with its event entry by MemberId; a missing
                            // entry or stock aborts before anything is persisted.
                            var findEventEntry = this.SelectedItem.EventEntries.FirstOrDefault(x => x.MemberId == tm.MemberId);
                            if (findEventEntry == null)
                            {
                                this.Message = $"Unable to find Event Entry record for Member: {tm.Member.GetPublishName()}, reride save cancelled";
                                this.MessageTextStyle = "HeaderDetailDanger";
                                return false;
                            }
                            if (findEventEntry.Stock == null)
                            {
                                this.Message = $"Unable to find initial stock record for Member: {tm.Member.GetPublishName()}, reride save cancelled";
                                this.MessageTextStyle = "HeaderDetailDanger";
                                return false;
                            }
                            var competitionEvent = findEventEntry?.CompetitionEvent;
                            var memberReride = rerideHistoryEntries
                                .Where(x => x.EventEntryId == findEventEntry.EventEntryId).ToList();
                            // Picks the record with the smallest RandomNumber, ties broken by the
                            // smallest RerideHistoryId; e.g. numbers 4 and 2 select the one with
                            // 2.
                            var lastMemberReride = memberReride.Any()
                                ? memberReride.OrderBy(x => x.RandomNumber).ThenBy(x => x.RerideHistoryId).FirstOrDefault()
                                : null;
                            
                            if (competitionEvent == null)
                            {
                                this.Message = $"Unable to find Competition Event record for Member {tm.Member.GetPublishName()}, reride save cancelled";
                                this.MessageTextStyle = "HeaderDetailDanger";
                                return false;
                            }

                            // In correction mode the chosen record is changed in place; if a
                            // member has no prior record, a new one is created even when
                            // correcting.
                            if (rerideSelectionViewModel.IsCorrection && lastMemberReride != null)
                            {
                                lastMemberReride.RerideCodeId = selectedRerideCode?.RerideCodeId ?? RerideCodeIds.OfficialRecorderError;
                                lastMemberReride.RerideTime = DateTime.Now;
                                lastMemberReride.StockId = selectedRerideEntry.Stock.StockId;
                                lastMemberReride.TurnoutCodeId = findEventEntry.TurnoutCodeId;
                                // Scores and stock markings are copied from the view model here,
                                // before ClearRideEditFields is called further down.
                                lastMemberReride.LeftStock = this.LeftStock;
                                lastMemberReride.RightStock = this.RightStock;
                                lastMemberReride.LeftRide = this.LeftRide;
                                lastMemberReride.RightRide = this.RightRide;
                                lastMemberReride.TotalScore = this.TotalScore;

                                correctedRerideHistoryEntries.Add(lastMemberReride);
                            }
                            else
                            {
                                // OriginalStockId keeps the member's current stock while StockId
                                // takes the replacement, and RandomNumber comes from the chosen
                                // entry's RerideNumber.
                                var rerideHistoryRecord = new RerideHistory
                                {
                                    EventEntryId = findEventEntry.EventEntryId,
                                    CompetitionPosition = findEventEntry.CompetitionPosition,
                                    GoPosition = findEventEntry.GoPosition,
                                    RandomNumber = selectedRerideEntry.RerideNumber,
                                    RerideCodeId = selectedRerideCode?.RerideCodeId ?? RerideCodeIds.OfficialRecorderError,
                                    TurnoutCodeId = findEventEntry.TurnoutCodeId,
                                    RerideTime = DateTime.Now,
                                    StockId = selectedRerideEntry.Stock.StockId,
                                    LeftStock = this.LeftStock,
                                    RightStock = this.RightStock,
                                    LeftRide = this.LeftRide,
                                    RightRide = this.RightRide,
                                    TotalScore = this.TotalScore,
                                    OriginalStockId = findEventEntry.Stock.StockId,
                                };
                                newRerideHistoryEntries.Add(rerideHistoryRecord);
                            }
                        }
                    }

                    // Assigns the backing field and raises the notification by hand, so the
                    // SelectedRideCode property setter is not run.
                    this._selectedRideCode = this.RideCodes.FirstOrDefault(x => x.SelectionItem == RideCodeIds.Unknown);

                    this.NotifyOfPropertyChange(() => this.SelectedRideCode);
                    this.SelectedTurnoutCode = null;
                    // Uses the same OfficialRecorderError fallback as the history records, so the
                    // grid shows the code that was stored.
                    var findRideCode = selectedRerideCode?.RerideCodeId ??
                                       RerideCodeIds.OfficialRecorderError;
                    this.SelectedRerideCode =
                        this.RerideCodes.FirstOrDefault(x => x.SelectionItem == findRideCode);

                    // Captured before ClearRideEditFields runs; given the earlier stock check it
                    // is always positive here.
                    var stockIdToRemoveFromOthers = selectedRerideEntry.Stock?.StockId ?? 0;
                    this.ClearRideEditFields(true);

                    // save existing entry
                    successfullySaved = await this.ActualSave(this.SelectedItem, moveToNextRecord: false, refreshRecords: false);

                    if (correctedRerideHistoryEntries.Count > 0)
                    {
                        foreach (var reride in correctedRerideHistoryEntries)
                        {
                            // The non-short-circuit & awaits every update even after one fails,
                            // while a single failure keeps the result false.
                            successfullySaved = successfullySaved & await this.RerideService.UpdateRerideHistory(reride);
                        }

                        if (!successfullySaved)
                        {
                            this.Message = "Error saving Reride History records";
                            this.MessageTextStyle = "HeaderDetailDanger";
                        }
                    }
                    
                    // New histories are added in one batch call, again combined with & so an
                    // earlier failure is not masked by a later success.
                    if (newRerideHistoryEntries != null && newRerideHistoryEntries.Count > 0)
                    {
                        // Add Reride rows
                        successfullySaved = successfullySaved & await this.RerideService.AddRerideHistories(newRerideHistoryEntries);
                        if (!successfullySaved)
                        {
                            this.Message = "Error saving Reride History records";
                            this.MessageTextStyle = "HeaderDetailDanger";
                        }
                    }

                    // Stock cleanup runs only when the line and all history writes succeeded.
                    if (successfullySaved && stockIdToRemoveFromOthers > 0)
                    {
                        try
                        {
                            // remove stockId from others...start with event entries
                            var eventCompetitionEventIds = this.SelectedCompetitionEventIds;
                            // Both the entry and the ride cleanup sit inside this check, so with
                            // no selected competition events nothing is detached.
                            if (eventCompetitionEventIds != null && eventCompetitionEventIds.Any())
                            {
                                var otherEventEntries = await this.EventEntryService.GetByCompetitionEvent(eventCompetitionEventIds);
                                if (otherEventEntries != null && otherEventEntries.Any())
                                {
                                    // Results are filtered again on StockId locally; every match
                                    // loses its stock and is recorded as an updated entry.
                                    otherEventEntries = otherEventEntries.Where(x => x.StockId == stockIdToRemoveFromOthers).ToList();
                                    if (otherEventEntries != null && otherEventEntries.Any())
                                    {
                                        foreach (var otherEventEntry in otherEventEntries)
                                        {
                                            updatedEntryIds.Add(otherEventEntry.EventEntryId);
                                            otherEventEntry.StockId = null;
                                        }

                                        // One Save call persists all the StockId changes made in
                                        // the loop above.
                                        await this.EventEntryService.Save();
                                    }
                                }

                                // now with rides
                                var rides = await this.RideResultService.GetRidesForStock(this.RodeoId, new List<int> { stockIdToRemoveFromOthers },
                                    eventCompetitionEventIds);
                                // Rides returned for the stock are filtered to exact StockId
                                // matches before removal, and their ids are kept as deleted.
                                if (rides != null && rides.Any())
                                {
                                    rides = rides.Where(x => x.StockId == stockIdToRemoveFromOthers).ToList();
                                    if (rides != null && rides.Count > 0)
                                    {
                                        deletedRideIds.AddRange(rides.Select(x => x.RideResultId));
                                        // This result replaces the earlier success flag, so a
                                        // failed removal stops the reload and success message
                                        // below.
                                        successfullySaved = await this.RideResultService.RemoveRides(rides);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Cleanup errors are handled here rather than in the outer catch,
                            // keeping the more specific message and marking the run as failed.
                            successfullySaved = false;
                            this.Message = $"Error removing re-ride stock from other entries in this Performance/Go: {ex.Message}";
                            this.MessageTextStyle = "HeaderDetailDanger";
                            LoggerService.Instance.Log(LogLevel.Error, $"Error removing re-ride stock from other entries in this Performance/Go: {ex.Message}", this.RodeoId);
                        }
                    }

                    if (successfullySaved)
                    {
                        // The row's position is read before the reload; an item not in the list
                        // gives -1.
                        var selectedRecordIndex = this.SelectedItem == null ? (int?)null : this.PointsList.IndexOf(this.SelectedItem);

                        await this.ActualLoadData(true, true, false, false, true);

                        this.SetPointsLineItemModelResults(this.SelectedItem);

                        // One is subtracted from the old index, e.g. row 3 gives 2, and that value
                        // goes to DownArrowPressed; a null index stays null.
                        var previousIndex = selectedRecordIndex == null ? (int?)null : selectedRecordIndex - 1;
                        this.DownArrowPressed(previousIndex, false);

                        this.Message = "Reride information saved";
                        this.MessageTextStyle = "HeaderDetailSuccess";
                        // Updated ride ids are gathered only after the reload, unlike the entry
                        // and deleted ride ids collected during cleanup.
                        updatedRideIds = await this.GetUpdatedRideResultIds();
                        // Real-time scoring is notified and the info log written only when at
                        // least one id list has content.
                        if (updatedEntryIds.Any() || updatedRideIds.Any() || deletedRideIds.Any())
                        {
                            this.NotifyRealTimeScoring(updatedEntryIds, updatedRideIds, deletedRideIds);
                            LoggerService.Instance.Log(LogLevel.Info, $"Reride successfully scheduled, {(updatedEntryIds.Any() ? $"updated EventEntryIds:{string.Join(", ", updatedEntryIds)}" : "")} {(updatedRideIds.Any() ? $"updated rideIds:{string.Join(", ", updatedRideIds)}" : "")} {(deletedRideIds.Any() ? $"removed rideIds:{string.Join(", ", deletedRideIds)}" : "")}", this.RodeoId);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception from the dialog, the services or the reload ends here, so the method
            // returns false rather than throwing.
            successfullySaved = false;
            this.Message = $"Error saving Reride: {StringUtil.SafeTrim(ex.Message)}";
            this.MessageTextStyle = "HeaderDetailDanger";
            LoggerService.Instance.Log(LogLevel.Error, $"Error saving Reride: {StringUtil.SafeTrim(ex.Message)}", this.RodeoId);
        }
        finally
        {
            // Runs on every exit path, including the member-loop returns, so the saving indicator
            // is always reset.
            this.IsSaving = false;
        }

        // Still false when the dialog was cancelled or a check failed, since it is set only on the
        // save path.
        return successfullySaved;
    }
}
