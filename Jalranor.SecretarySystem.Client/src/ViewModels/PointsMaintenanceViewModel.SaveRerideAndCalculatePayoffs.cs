/*
 * Saves a score or a turnout for the selected points row, handles accepting or declining a reride,
 * and recalculates payoffs afterwards. Save blocks re-entry and may switch the ride code to
 * Competed for rough stock events. It then hands off to ActualSave, which validates through
 * CheckValidForSave, writes ride results or turnouts, and calls CalculatePayoffs. After that it
 * notifies real-time scoring, reloads the list and moves to the next row. CompleteReride only
 * prepares the editor and sets CompletingReride; the next Save reads that flag, treats the save as
 * a reride, and finishes it through RerideService.Save. The methods share _inSave, IsSaving,
 * CompletingReride, _hasDataChangedSinceLastAggregate and the Message/MessageTextStyle pair used
 * for user feedback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Controls;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>,
        IHandleWithTask<EventCompetitionChangedEvent>, IHandle<WarnOnNavigationEvent>, IDataErrorInfo
    {
        /// <summary>
        /// Returns false when another save is running or when ActualSave rejects the input.
        /// Exceptions are logged and rethrown. It always asks ActualSave to reload the list and
        /// move to the next row.
        /// </summary>
        public async Task<bool> Save(PointsLineItemModel selectedItem)
        {
            // Initialize performance logger
            using (var perfLogger = new PerformanceLogger("PointsMaintenance.Save", RodeoId))
            {
                // This early return sits before the try, so the finally below does not clear the
                // flags that belong to the save already in progress.
                if (_inSave)
                {
                    perfLogger.LogMessage("Save called while already in save operation", LogLevel.Warn);
                    return false;
                }

                try
                {
                    // Both flags are set inside the try so that the finally resets them even when
                    // ActualSave throws.
                    _inSave = true;
                    IsSaving = true;

                    // Add detailed metadata about what's being saved
                    perfLogger.AddMetadata("EventIds", string.Join(",", SelectedEventIds ?? new List<EventIds>()));
                    // A null id list is logged as an empty joined string rather than throwing.
                    perfLogger.AddMetadata("CompetitionEventIds", string.Join(",", SelectedCompetitionEventIds ?? new List<int>()));
                    perfLogger.AddMetadata("EntriesCount", PointsList?.Count ?? 0);

                    // Setup and validation steps
                    perfLogger.StartStep("Setup");
                    // Turnout is detected only from the selected ride code, never from the caller.
                    bool doingTurnout = SelectedRideCode != null && SelectedRideCode.SelectionItem == RideCodeIds.Turnout;
                    // Completing a reride counts as a reride even though CompleteReride has set
                    // the ride code to Competed. So doingReride is true whenever CompletingReride
                    // is set.
                    bool doingReride = SelectedRideCode != null && (SelectedRideCode.SelectionItem == RideCodeIds.Reride || CompletingReride);
                    
                    // This block runs for an ordinary score or for a reride being completed, and
                    // is skipped for a turnout or a freshly chosen Reride code. For example,
                    // completing a reride gives doingTurnout false and CompletingReride true, so
                    // it enters; choosing Reride without completing one gives doingReride true and
                    // CompletingReride false, so it skips.
                    if (((!doingTurnout && !doingReride) || (doingTurnout == false && CompletingReride)))
                    {
                        // The nullable sum LeftRide + RightRide is null when either side is null.
                        var totalScore = !OnlyEnterTotalScore ? (LeftRide + RightRide).ToString() : TotalScore.ToString();

                        HandlePotentialPopup(totalScore, false);

                        // For rough stock events a positive score forces the code to Competed; for
                        // example, 40 + 42 = 82 > 0. A null sum compares false and leaves the code
                        // unchanged.
                        if (ActiveEventSelection.EventSelection.IsRoughStockEvent && (!OnlyEnterTotalScore ? LeftRide + RightRide : TotalScore) > 0)
                        {
                            SelectedRideCode = RideCodes.FirstOrDefault(x => x.SelectionItem == RideCodeIds.Competed);
                        }
                    }

                    perfLogger.StopCurrentStep();

                    // Call the extracted save logic
                    perfLogger.StartStep("ActualSave");
                    // A null argument falls back to SelectedItem. With no turnoutInfo, a turnout
                    // builds its member list from the item's entries.
                    var saveResult = await ActualSave(selectedItem ?? SelectedItem, doingTurnout, doingReride, doingDQInjury: false, moveToNextRecord: true, refreshRecords: true, null, perfLogger);
                    perfLogger.StopCurrentStep();

                    // IsDirty is cleared whenever ActualSave returns, including when it returns
                    // false.
                    IsDirty = false;
                    perfLogger.Complete(saveResult);
                    return saveResult;
                }
                catch (Exception ex)
                {
                    perfLogger.CompleteWithError(ex, "Save operation failed");
                    // The bare throw keeps the original stack trace, and the finally still clears
                    // the save flags.
                    throw;
                }
                finally
                {
                    _inSave = false;
                    IsSaving = false;
                }
            }
        }


        /// <summary>
        /// Writes the entry fields to the line item's entries: a turnout sets the entries'
        /// turnout codes (and removes their rides); otherwise each entry's ride result (made when
        /// missing) takes the scores, time, penalties, stock and codes shown, a DQ/injury code
        /// going to each member as chosen in turnoutInfo. Then payoffs are recalculated, real-time
        /// scoring is told, and, as asked, the list is reloaded and the next row selected.
        /// </summary>
        private async Task<bool> ActualSave(PointsLineItemModel selectedItem, bool doingTurnout = false, bool doingReride = false,
            bool doingDQInjury = false, bool moveToNextRecord = true, bool refreshRecords = true,
            List<MemberEventModel> turnoutInfo = null, PerformanceLogger perfLogger = null)
        {
            // Validation reads view-model state such as SelectedItem rather than the selectedItem
            // parameter. On failure it has already set Message, and nothing is written.
            if (!CheckValidForSave(doingTurnout, doingReride))
            {
                return false;
            }

            // This is a second check on the item actually passed in, which may differ from
            // SelectedItem.
            if (selectedItem?.EventEntries == null || !selectedItem.EventEntries.Any())
            {
                Message = "Select a contestant before saving";
                MessageTextStyle = "HeaderDetailDanger";
                return false;
            }

            // The index is taken before the reload so the next-row move is based on the old
            // position. It is -1 when the item is not in the list and null when PointsList is
            // null.
            var position = PointsList?.IndexOf(selectedItem);
            // Entries lacking a CompetitionEventId or MemberId are left out of every step below.
            // The id lists are de-duplicated before being sent as service filters.
            var entries = selectedItem.EventEntries.Where(e => e.CompetitionEventId.HasValue && e.MemberId.HasValue).ToList();
            var competitionEventIds = entries.Select(e => e.CompetitionEventId.Value).Distinct().ToList();
            var memberIds = entries.Select(e => e.MemberId.Value).Distinct().ToList();
            var updatedEventEntryIds = new List<int>();
            var removedRideIds = new List<int>();
            var savedRideIds = new List<int>();

            perfLogger?.StartStep("SaveResults");
            if (doingTurnout)
            {
                // This is null when no reference turnout code matches the selected id.
                var turnoutCode = TurnoutCodesReference?.FirstOrDefault(t => t.TurnoutCodeId == SelectedTurnoutCode?.SelectionItem);
                // When turnoutInfo is supplied it replaces the generated list. The generated list
                // gives every entry the same turnout code.
                var turnouts = turnoutInfo ?? entries.Select(e => new MemberEventModel
                {
                    Member = e.Member,
                    Event = e.CompetitionEvent?.Event,
                    CurrentTurnout = turnoutCode
                }).ToList();
                // Fresh entries are loaded for the same events and members. SaveTurnout adds to
                // updatedEventEntryIds and returns the ids of removed rides, which are reported to
                // real-time scoring below.
                var dbEntries = await EventEntryService.GetByCompetitionEvent(competitionEventIds, memberIds, false, true);
                removedRideIds = await SaveTurnout(selectedItem, turnouts, dbEntries, competitionEventIds, memberIds, updatedEventEntryIds);
            }
            else
            {
                // Existing rides are matched to entries by EventEntryId. An entry with no match
                // gets a new ride, and an entry with a match has its ride updated.
                var existingRides = await RideResultService.GetByCompetitionEvent(competitionEventIds, memberIds);
                var newRides = new List<RideResult>();
                var changedRides = new List<RideResult>();

                foreach (var entry in entries)
                {
                    // If several stored rides share an EventEntryId, only the first is updated.
                    var ride = existingRides.FirstOrDefault(r => r.EventEntryId == entry.EventEntryId);
                    if (ride == null)
                    {
                        // MemberId.Value cannot fail here because the filter above kept only
                        // entries with a MemberId.
                        ride = new RideResult
                        {
                            RodeoId = RodeoId,
                            CompetitionEventId = entry.CompetitionEventId,
                            EventEntryId = entry.EventEntryId,
                            MemberId = entry.MemberId.Value,
                            CompetitionPosition = entry.CompetitionPosition,
                            JudgesSheetNumber = selectedItem.JudgesSheet
                        };
                        newRides.Add(ride);
                    }
                    else
                    {
                        changedRides.Add(ride);
                    }

                    // In total-only mode, the left and right fields of an existing ride keep their
                    // stored values. In both modes, null inputs are stored as 0.
                    if (OnlyEnterTotalScore)
                    {
                        ride.TotalScore = TotalScore ?? 0;
                    }
                    else
                    {
                        ride.LeftRide = LeftRide ?? 0;
                        ride.LeftStock = LeftStock ?? 0;
                        ride.LeftTotal = LeftTotal ?? 0;
                        ride.RightRide = RightRide ?? 0;
                        ride.RightStock = RightStock ?? 0;
                        ride.RightTotal = RightTotal ?? 0;
                        ride.TotalScore = TotalScore ?? 0;
                    }

                    // Time and penalty values are copied as they are, without replacing nulls.
                    ride.RideElapseTime = Time;
                    ride.TotalTime = TotalTime;
                    ride.BarrierPenalty = BarrierPenalty;
                    ride.JerkDownPenalty = JerkDownPenalty;
                    ride.FieldPenalty = FieldPenalty;
                    ride.BarrelPenaltyCount = BarrelPenalties;
                    // A stock chosen on screen overrides the entry's own stock.
                    ride.StockId = SelectedStockId ?? entry.StockId;
                    ride.RideTimestamp = DateTime.Now;

                    // A DQ or injury chosen per member goes to that member's ride only.
                    var memberRideCode = doingDQInjury
                        ? turnoutInfo?.FirstOrDefault(m => m.Member?.MemberId == entry.MemberId)?.CurrentRideCode?.RideCodeId
                        : null;
                    // A DQ or injury code found for this member wins. Otherwise the selected ride
                    // code applies, which is Competed when a reride is being completed.
                    ride.RideCodeId = memberRideCode ?? SelectedRideCode?.SelectionItem;
                    // An Unknown reride code is stored as null.
                    ride.RerideCodeId = SelectedRerideCode != null && SelectedRerideCode.SelectionItem != RerideCodeIds.Unknown
                        ? SelectedRerideCode.SelectionItem
                        : (RerideCodeIds?)null;
                }

                // Inserts run before updates. The saved ids are then read from the same ride
                // objects after both calls.
                if (newRides.Any())
                {
                    await RideResultService.AddRides(newRides, true);
                }

                if (changedRides.Any())
                {
                    await RideResultService.UpdateRides(changedRides);
                }

                savedRideIds = newRides.Concat(changedRides).Select(r => r.RideResultId).ToList();
                // Every entry is reported as updated, whether its ride was new or changed.
                updatedEventEntryIds.AddRange(entries.Select(e => e.EventEntryId));

                // A reride being completed is finished once its new ride is stored.
                if (doingReride && CompletingReride)
                {
                    // CompletingReride is cleared only after the reride save, so a failure in that
                    // call leaves the editor still in completion mode.
                    await RerideService.Save();
                    CompletingReride = false;
                }
            }
            perfLogger?.StopCurrentStep();

            // This is the same flag CalculatePayoffs sets before it requests the cached rodeo
            // event aggregate.
            _hasDataChangedSinceLastAggregate = true;
            // Payoffs are recalculated after all ride writes and before real-time scoring is
            // notified.
            await CalculatePayoffs(perfLogger);
            await NotifyRealTimeScoring(updatedEventEntryIds, savedRideIds, removedRideIds);

            if (refreshRecords)
            {
                perfLogger?.StartStep("Reload");
                await ActualLoadData(true, true, false, false, true);
                perfLogger?.StopCurrentStep();
            }

            // The old index is used to step down. No move happens when the item was not found (-1)
            // or the list was null.
            if (moveToNextRecord && position.HasValue && position.Value >= 0)
            {
                DownArrowPressed(position, false);
            }

            // On success the header reads "Turnout saved" or "Result saved".
            Message = $"{(doingTurnout ? "Turnout" : "Result")} saved";
            MessageTextStyle = "HeaderDetailSuccess";
            return true;
        }
    
        /// <summary>
        /// Unlike Save, this method does not check or set _inSave, and exceptions propagate to the
        /// caller. IsSaving is always reset by the finally.
        /// </summary>
        public async Task<bool> DeclineReride()
        {
            IsSaving = true;

            try
            {
                // RejectingReride is set here and not reset anywhere in this method.
                RejectingReride = true;
                CompleteRerideButtonVisible = RejectRerideButtonVisible = false;
                RideCodeListDisabled = false;

                // This needs a non-null SelectedItem. Its reride histories go to the service
                // before the list is reloaded.
                await RerideService.DeclineReride(SelectedItem.RerideHistories);

                // The position is captured before the reload so the same row index can be
                // reselected in the rebuilt list.
                var saveCurrentPosition = SelectedItem == null ? (int?)null : PointsList.IndexOf(SelectedItem);
                await ActualLoadData(true, true, true, false, true);

                // The reride changes are saved after the reload and before payoffs are
                // recalculated.
                await RerideService.Save();

                Message = "Reride rejected";
                MessageTextStyle = "HeaderDetailSuccess";

                // Payoffs are recalculated first so that the standings refresh reflects the
                // declined reride.
                await CalculatePayoffs();

                RefreshStandings();

                NotifyOfPropertyChange(() => PointsList);
                if (saveCurrentPosition.HasValue)
                {
                    // The row is reselected by index. This needs the reloaded list to have a row
                    // at that position.
                    SetSelectedItem(PointsList[saveCurrentPosition.Value], false);
                }

                // Refreshing the default collection view makes bound controls reapply sorting and
                // filtering to the reloaded list.
                CollectionViewSource.GetDefaultView(PointsList).Refresh();
                NotifyOfPropertyChange(() => SelectedItem.ContestantEvents);
                NotifyOfPropertyChange(() => SelectedItem.DistinctStockList);

                // This performs the same reset of the code lists that CompleteReride does.
                TurnoutCodeListVisible = false;
                RerideCodeListVisible = false;
                SelectedTurnoutCode = null;
                SelectedRerideCode = null;
                NotifyOfPropertyChange(() => SelectedRideCode);
                NotifyOfPropertyChange(() => ScoresAreEditable);
                NotifyOfPropertyChange(() => StockScoresAreEditable);
                NotifyOfPropertyChange(() => TotalScoreEditable);

                // The log reads the first reride history, so at least one must exist.
                LoggerService.Instance.Log(LogLevel.Info,
                    $"Reject Reride successfully rejected for eventEntryId {SelectedItem.RerideHistories.First().EventEntryId}",
                    RodeoId);

                FocusManager.SetFocus(this, ElementNameToFocus);

                return true;
            }
            finally
            {
                IsSaving = false;
            }
        }

        /// <summary>
        /// Only the editor state changes here; nothing is written. The actual save happens on the
        /// next Save, which sees CompletingReride and treats it as a reride.
        /// </summary>
        public bool CompleteReride()
        {
            CompletingReride = true;
            CompleteRerideButtonVisible = RejectRerideButtonVisible = false;
            RideCodeListDisabled = false;

            // The backing field is assigned instead of the property. Bindings learn of the change
            // through the NotifyOfPropertyChange call further down.
            _selectedRideCode = RideCodes.FirstOrDefault(x => x.SelectionItem == RideCodeIds.Competed);
            // The stock defaults to the row's first distinct stock, or to null when the list is
            // empty.
            SelectedStockId = SelectedItem.DistinctStockList.FirstOrDefault()?.StockId;
            TurnoutCodeListVisible = false;
            RerideCodeListVisible = false;
            SelectedTurnoutCode = null;
            SelectedRerideCode = null;
            ClearRideEditFields(false);
            NotifyOfPropertyChange(() => SelectedRideCode);
            NotifyOfPropertyChange(() => ScoresAreEditable);
            NotifyOfPropertyChange(() => StockScoresAreEditable);
            NotifyOfPropertyChange(() => TotalScoreEditable);

            // This requires at least one reride history on SelectedItem.
            LoggerService.Instance.Log(LogLevel.Info,
                $"Complete Reride successfully accepted for eventEntryId {SelectedItem.RerideHistories.First().EventEntryId}",
                RodeoId);

            FocusManager.SetFocus(this, ElementNameToFocus);

            return true;
        }
        
        /// <summary>
        /// Returns false at the first failing check, after setting Message and, for score fields,
        /// focus. It throws when the selected events are neither timed nor riding.
        /// </summary>
        private bool CheckValidForSave(bool doingTurnout, bool doingReride)
        {
            // The action wording appears only in the missing-contestant message.
            var actionVerb = doingTurnout ? "to Turnout" : doingReride ? "for Reride" : "to edit scores";
            
            if (SelectedItem == null)
            {
                Message = $"Please select a contestant {actionVerb}";
                MessageTextStyle = "HeaderDetailDanger";
                return false;
            }
            if (SelectedCompetitionEventIds == null || !SelectedCompetitionEventIds.Any())
            {
                Message = "Please select a Performance and Go to edit scores";
                MessageTextStyle = "HeaderDetailDanger";
                return false;
            }
            // This check uses the selected ride code directly, so a Turnout code needs a turnout
            // code whatever flags were passed in.
            if (SelectedRideCode != null && SelectedRideCode.SelectionItem == RideCodeIds.Turnout)
            {
                if (SelectedTurnoutCode == null || SelectedTurnoutCode.SelectionItem == TurnoutCodeIds.Unknown)
                {
                    Message = "Please select a Turnout Code";
                    MessageTextStyle = "HeaderDetailDanger";
                    return false;
                }
            }

            // Likewise, a Reride code always needs a reride code other than Unknown.
            if (SelectedRideCode != null && SelectedRideCode.SelectionItem == RideCodeIds.Reride)
            {
                if (SelectedRerideCode == null || SelectedRerideCode.SelectionItem == RerideCodeIds.Unknown)
                {
                    Message = "Please select a Reride Code";
                    MessageTextStyle = "HeaderDetailDanger";
                    return false;
                }
            }

            // Score checks run only for ordinary results. A reride being completed passes
            // doingReride true, so its scores skip these checks.
            if (SelectedEventIds != null && SelectedEventIds.Any() && doingTurnout == false && doingReride == false)
            {
                // Timed events are tested first. If any selected event is timed, only the timed
                // rules apply, even when riding events are selected too.
                if (SelectedEventIds.Any(x => LegacyUtil.GetEventType(x) == EventType.Timed))
                {
                    if (ScoresAreEditable)
                    {
                        // A null Time counts as 0, and only negative values are rejected.
                        if ((Time ?? 0) < 0)
                        {
                            Message = "Please specify a valid Time";
                            MessageTextStyle = "HeaderDetailDanger";
                            FocusManager.SetFocus(this, nameof(Time));
                            return false;
                        }
                    }

                    if (ScoresAreEditable)
                    {
                        // For example, Time 12.5 with GetTotalPenalties() returning 5 requires
                        // TotalTime 17.5. A null or zero Time expects a TotalTime of 0 and ignores
                        // penalties.
                        if (((Time ?? 0) == 0 ? 0 : Time.Value + GetTotalPenalties()) != (TotalTime ?? 0))
                        {
                            Message = "Total Time does not match Time plus any penalties";
                            MessageTextStyle = "HeaderDetailDanger";
                            FocusManager.SetFocus(this, nameof(TotalTime));
                            return false;
                        }
                    }

                    if (ScoresAreEditable)
                    {
                        // Barrel penalties must fall between 0 and 3 inclusive, with null treated
                        // as 0.
                        if (!((BarrelPenalties ?? 0) >= 0 && (BarrelPenalties ?? 0) <= 3))
                        {
                            Message = "Barrel Penalties must be between 0 and 3.";
                            MessageTextStyle = "HeaderDetailDanger";
                            FocusManager.SetFocus(this, nameof(BarrelPenalties));
                            return false;
                        }
                    }
                }
                else if (SelectedEventIds.Any(x => LegacyUtil.GetEventType(x) == EventType.Riding))
                {
                    // When scores are not editable, none of the riding checks apply and only the
                    // focus move below runs.
                    if (ScoresAreEditable)
                    {
                        if (OnlyEnterTotalScore == true)
                        {
                            // In total-only mode, a null or zero total is rejected.
                            if ((TotalScore ?? 0) <= 0)
                            {
                                Message = "Please enter a valid total score";
                                MessageTextStyle = "HeaderDetailDanger";
                                FocusManager.SetFocus(this, nameof(TotalScore));
                                return false;
                            }
                        }
                        // When stock scores are editable, all four parts must be positive; focus
                        // goes to TotalScore.
                        if (OnlyEnterTotalScore == false && StockScoresAreEditable)
                        {
                            if ((LeftRide ?? 0) <= 0 || (RightRide ?? 0) <= 0 || (LeftStock ?? 0) <= 0 || (RightStock ?? 0) <= 0)
                            {
                                Message = "Please enter valid left and right scores";
                                MessageTextStyle = "HeaderDetailDanger";
                                FocusManager.SetFocus(this, nameof(TotalScore));
                                return false;
                            }
                        }
                        if (OnlyEnterTotalScore == false)
                        {
                            // In split mode, both ride scores must be positive. Focus goes to the
                            // left field first when it is the one that is zero or null.
                            if ((LeftRide ?? 0) <= 0 || (RightRide ?? 0) <= 0)
                            {
                                Message = "Please enter valid ride scores";
                                MessageTextStyle = "HeaderDetailDanger";
                                FocusManager.SetFocus(this, (LeftRide ?? 0) <= 0 ? nameof(LeftRide) : nameof(RightRide));
                                return false;
                            }
                        }

                        // DoLeftTotalsMatch and DoRightTotalsMatch are computed outside this
                        // method.
                        if (ScoresAreEditable && OnlyEnterTotalScore == false && DoLeftTotalsMatch == false)
                        {
                            Message = "Left Total Score does not match Left Ride and Left Stock score";
                            MessageTextStyle = "HeaderDetailDanger";
                            FocusManager.SetFocus(this, nameof(LeftTotal));
                            return false;
                        }
                        if (ScoresAreEditable && OnlyEnterTotalScore == false && DoRightTotalsMatch == false)
                        {
                            Message = "Right Total Score does not match Right Ride and Right Stock score";
                            MessageTextStyle = "HeaderDetailDanger";
                            FocusManager.SetFocus(this, nameof(RightTotal));
                            return false;
                        }
                        // For example, LeftTotal 40 and RightTotal 42 require TotalScore 82. Null
                        // parts count as 0.
                        if (ScoresAreEditable && OnlyEnterTotalScore == false && (TotalScore ?? 0) != ((LeftTotal ?? 0) + (RightTotal ?? 0)))
                        {
                            Message = "Total Score does not match Left and Right score Totals";
                            MessageTextStyle = "HeaderDetailDanger";
                            FocusManager.SetFocus(this, nameof(TotalScore));
                            return false;
                        }

                        if (ScoresAreEditable && OnlyEnterTotalScore == false && (TotalScore ?? 0) != ((LeftTotal ?? 0) + (RightTotal ?? 0)))
                        {
                            Message = "Total Score does not match Left and Right score Totals";
                            MessageTextStyle = "HeaderDetailDanger";
                            FocusManager.SetFocus(this, nameof(TotalScore));
                            return false;
                        }
                    }

                    // Focus moves to TotalScore after a valid riding event check.
                    FocusManager.SetFocus(this, nameof(TotalScore));
                }
                else
                {
                    // The message names the type of the first selected event. When this is reached
                    // from Save, the exception is logged there and rethrown.
                    throw new Exception("Invalid event type selected: " + (SelectedEventIds != null && SelectedEventIds.Any() ? LegacyUtil.GetEventType(SelectedEventIds[0]).GetDescription() : EventType.Unknown.GetDescription()));
                }
            }

            // This is also reached with no selected event ids, or for a turnout or reride that
            // passed the code checks.
            return true;

        }

        /// <summary>
        /// Marks the selected competition events complete or incomplete, saves day money payoffs,
        /// then updates payoffs or calculates placements and exports the scoreboard.
        /// </summary>
        private async Task CalculatePayoffs(PerformanceLogger parentPerfLogger = null)
        {
            // Create child performance logger if parent exists, otherwise create a new one
            bool ownPerfLogger = parentPerfLogger == null;
            // A parent logger is reused, so these steps are recorded inside the caller's timing.
            // Only a logger created here is completed and disposed at the end.
            var perfLogger = parentPerfLogger ?? new PerformanceLogger("CalculatePayoffs", RodeoId);
            
            // Add metadata
            perfLogger.AddMetadata("CompetitionEventIds", string.Join(",", SelectedCompetitionEventIds ?? new List<int>()));
            perfLogger.AddMetadata("IsBackToBack", IsBackToBack);
            perfLogger.AddMetadata("HasBrackets", SelectedBrackets?.Any() ?? false);
            perfLogger.AddMetadata("ComputeAverage", ComputeAverageForEvent);
            perfLogger.StartStep("SetComplete");

            // Each event is marked complete through the service. When the returned state differs
            // from the cached AllRidesComplete, the event selection list is refreshed; for
            // example, cached false and returned true triggers UpdateCompetitionEvents.
            foreach (var ce in SelectedCompetitionEvents)
            {
                var isComplete = ce.AllRidesComplete;
                var updated = await CompetitionEventService.SetComplete(ce.CompetitionEventId);
                if (updated != isComplete)
                {
                    EventCompetitionSelection.UpdateCompetitionEvents();
                }
            }
            perfLogger.StopCurrentStep();

            // Only configurations with at least one day money payout position are processed.
            var eventConfigurations = SelectedEventConfigurations.Where(t => t.DayMoneyPayoutPositions > 0);

            if (eventConfigurations?.Count() > 0)
            {
                perfLogger.StartStep("DayMoneyProcessing");
                perfLogger.AddMetadata("DayMoneyEventCount", eventConfigurations.Count());
                var dmEventStopwatch = Stopwatch.StartNew();
                
                foreach (var ec in eventConfigurations)
                {
                    // The selected event id matching this configuration is found here. The
                    // following First() throws if no selected competition event carries that id.
                    var sId = SelectedEventIds.Where(x => ec.EventId == x).FirstOrDefault();
                    int compEventId = (from y in SelectedCompetitionEvents where y.EventId == sId select y.CompetitionEventId).First();
                    var cEvts = await CompetitionEventService.GetSamePerfCompetitionEvents(compEventId);
                    
                    // Day money is calculated and saved for the returned competition events only
                    // when the list is non-empty. The same list is stored on the result before
                    // saving.
                    var otherPerfs = await EventEntryService.GetNonMatchingOriginalCEs(cEvts, RodeoId);
                    
                    var getDMStopwatch = Stopwatch.StartNew();
                    if (otherPerfs != null && otherPerfs.Count > 0)
                    {
                        var dm = await DayMoneyCalculationService.GetDayMoneyAsync(ActiveRodeo.RodeoId, sId, otherPerfs);
                        dm.CompetitionEventIds = otherPerfs;
                        await RideResultService.SaveDayMoneyPayoffs(dm, ActiveRodeo.RodeoId);
                        getDMStopwatch.Stop();
                        perfLogger.RecordStep($"DayMoney_OtherPerfs_Event{ec.EventId}", getDMStopwatch.ElapsedMilliseconds);
                    }

                    // A second day money pass covers the whole performance. It runs only when all
                    // its rides are complete and the first selected competition event is a long
                    // go.
                    if (await StandingsService.AllRidesComplete(cEvts) && SelectedCompetitionEvents.FirstOrDefault().GoType == GoType.LongGo)
                    {
                        getDMStopwatch = Stopwatch.StartNew();
                        var dm = await DayMoneyCalculationService.GetDayMoneyAsync(ActiveRodeo.RodeoId, sId, cEvts);
                        getDMStopwatch.Stop();
                        perfLogger.RecordStep($"DayMoney_LongGo_Event{ec.EventId}", getDMStopwatch.ElapsedMilliseconds);
                        
                        dm.CompetitionEventIds = cEvts;
                        await RideResultService.SaveDayMoneyPayoffs(dm, ActiveRodeo.RodeoId);
                    }
                }
                
                dmEventStopwatch.Stop();
                perfLogger.StopCurrentStep();
            }

            // CalcWhatIfMoney forces the payout path. Otherwise the service decides, based on the
            // first event configuration.
            var calcPayout = ActiveRodeo.CalcWhatIfMoney;
            if (calcPayout == false)
            {
                calcPayout = await CompetitionEventService.DoCalcPayout(SelectedEventConfigurations.First(), SelectedCompetitionEvents);
            }
            
            // The payout path and the placement path below are exclusive. When payout runs,
            // placement is not calculated here.
            if (calcPayout)
            {
                perfLogger.StartStep("UpdatePayoffsBackground");
                await UpdatePayoffsBackground(SelectedCompetitionEventIds, perfLogger);
                perfLogger.StopCurrentStep();
            }
            // For Back-to-Back and Brackets, after all results are in, we need to calculate the placement for all the contestants since we're in finalist mode
            else if (IsBackToBack || SelectedBrackets.Any() || ComputeAverageForEvent)
            {
                perfLogger.StartStep("CalculatePlacement");
                await PlacementService.CalculatePlacement(RodeoId, SelectedCompetitionEventIds, SelectedEventIds, SelectedBrackets.Any(), IsBackToBack);
                perfLogger.StopCurrentStep();
                
                perfLogger.StartStep("CalcRodeoEventAggregate");
                // The flag is set again so the aggregate request works from the new placements.
                _hasDataChangedSinceLastAggregate = true;
                await GetCachedRodeoEventAggregate(RodeoId, SelectedEventIds);
                perfLogger.StopCurrentStep();
            }

            // The scoreboard is exported on every path, whichever of the branches above ran.
            ExportScoreboard();

            // Complete performance logging if we created our own logger
            if (ownPerfLogger)
            {
                // A parent logger stays open; the caller (Save's using block) completes and
                // disposes it.
                perfLogger.Complete(true);
                perfLogger.Dispose();
            }
        }
    }
}
