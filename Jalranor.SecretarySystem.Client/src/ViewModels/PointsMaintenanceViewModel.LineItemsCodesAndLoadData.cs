/*
 * Builds the per-contestant display rows for a points line item, and loads and resets the points
 * screen's data. SetPointsLineItemModelResults walks a line item's contestant events in
 * team-member name order. It pairs each event with its event entry and ride result, derives status
 * flags, and appends matching elements to the stock, contractor, name, number and result lists.
 * LoadData wraps ActualLoadData, which fetches points and standings only when events are selected,
 * sets the standings subtitle, can clear the edit fields and select the first unscored row, and
 * keeps the current message. The code-list loaders refill selection lists from services and
 * preselect the same defaults that ClearRideEditFields restores.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Converters;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Client.Services;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// The points maintenance view model.
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>, IHandleWithTask<EventCompetitionChangedEvent>, IHandle<WarnOnNavigationEvent>
    {
        #region Private methods

        /// <summary>
        /// Sets the points line item model results.
        /// </summary>
        /// <param name="plim">The points line item model.</param>
        private void SetPointsLineItemModelResults(PointsLineItemModel plim)
        {
            // A null model is left untouched. A non-null model always has its five lists replaced
            // with new empty lists, even when it has no contestant events, so rows from an earlier
            // call are discarded.
            if (plim == null) return;

            // Declared outside the loop but reset to null for each contestant, so one contestant's
            // turnout code never carries over to the next.
            TurnoutCode turnoutCode = null;
            var rideConverter = new RideResultConverter();
            var nickConverter = new NicknameConverter();
            // Stock, contractor and result lists get one element per contestant event, in the same
            // order. Name and number lists are filled only when JudgesSheet is 1, so all five
            // lists line up index for index only in that case.
            plim.ContestantNameList = new List<PointsLineItemElementModel<string>>();
            plim.ContestantNumberList = new List<PointsLineItemElementModel<string>>();
            plim.ContestantResultList = new List<PointsLineItemElementModel<string>>();
            plim.ContestantContractorList = new List<PointsLineItemElementModel<string>>();
            plim.ContestantStockList = new List<PointsLineItemElementModel<string>>();

            // A null or empty ContestantEvents leaves all five lists empty; Team.Members is read
            // only past this check.
            if (plim.ContestantEvents?.Any() == true)
            {
                // Member IDs are ordered by last name, then first name, and a missing Member
                // counts as an empty name. Example: Adams (id 9) and Smith (id 5) give [9, 5], so
                // a contestant event for member 5 gets index 1 and sorts after member 9.
                var members = plim.Team.Members.OrderBy(m => m.Member?.LastName ?? string.Empty)
                                 .ThenBy(m => m.Member?.FirstName ?? string.Empty).Select(m => m.MemberId).ToList();

                // Contestants whose MemberId is not among the team members get IndexOf -1 and sort ahead of every listed member; members with equal
                // names keep their original order.
                foreach (var contEvent in plim.ContestantEvents.OrderBy(ce => members.IndexOf(ce.MemberId)))
                {
                    // Find the entry and result for this
                    var findEE = plim.EventEntries?.FirstOrDefault(e => e.MemberId == contEvent.MemberId && e.EventId == contEvent.EventId);
                    // The ride result is matched on the entry's EventEntryId, so without a matching
                    // event entry there is never a ride result and every status flag below is
                    // false.
                    var findER = plim.Rides != null && findEE != null
                        ? plim.Rides.FirstOrDefault(
                            e => e.MemberId == contEvent.MemberId && e.EventId == contEvent.EventId
                                                                  && e.EventEntryId == findEE.EventEntryId)
                        : null;
                    // entry is the same object as findEE; it only feeds the turnout code lookup.
                    var entry = findEE;
                    turnoutCode = null;
                    if (entry != null && entry.TurnoutCodeId != null)
                    {
                        // GetAll is called again for every contestant with a TurnoutCodeId. If no
                        // code has that id, turnoutCode stays null and both turnout flags come out
                        // false.
                        turnoutCode = TurnoutCodeService.GetAll()
                                                        .FirstOrDefault(tc => tc.TurnoutCodeId == entry.TurnoutCodeId);
                    }

                    // Every flag is false when there is no ride result. Each flag is copied
                    // unchanged onto all the elements added for this contestant.
                    var hasCompeted = findER != null && findER.HasCompeted();
                    var hasDq = findER != null && (findER.RideCodeId == RideCodeIds.NoScoreNoMoney
                                                   || findER.RideCodeId == RideCodeIds.NoScoreNoMoney
                                                   || findER.RideCodeId == RideCodeIds.VillainousWreck
                                                   || findER.RideCodeId == RideCodeIds.BuckedOff
                                                   || findER.RideCodeId == RideCodeIds.Disqualified);
                    var hasInjury = findER != null && findER.RideCodeId == RideCodeIds.Injured;
                    var hasReride = findER != null && findER.RideCodeId == RideCodeIds.Reride;
                    // The two turnout flags never both hold. A code other than Unknown sets
                    // exactly one of them, chosen by AdjustsPayoff, and Unknown or no code sets
                    // neither.
                    var hasTurnoutAffectsPayout = turnoutCode != null && turnoutCode.TurnoutCodeId != TurnoutCodeIds.Unknown && turnoutCode.AdjustsPayoff;
                    var hasTurnoutNotAffectsPayout = turnoutCode != null && turnoutCode.TurnoutCodeId != TurnoutCodeIds.Unknown && !turnoutCode.AdjustsPayoff;
                    // Only a reride that was not declined counts; when there are several, the one
                    // with the earliest RerideTime supplies the stock.
                    var rerideHistory =
                        plim.RerideHistories.Any(r => !r.WasDeclined)
                            ? plim.RerideHistories.OrderBy(r => r.RerideTime).First(r => !r.WasDeclined)
                            : null;
                    // rerideHistory does not depend on contEvent, so every contestant in the line
                    // item sees the same reride stock. Without a non-declined reride, the line
                    // item's first event entry stock is used.
                    var stock = rerideHistory != null ? rerideHistory.Stock : plim.FirstEventEntry?.Stock;

                    // Add these values to show on the Contestants tab
                    var completeStock = hasCompeted && stock != null ? stock : plim.FirstEventEntry?.Stock;
                    // The reride stock is shown only for a contestant who has competed; anyone
                    // else gets FirstEventEntry's stock. The brand is trimmed, and an empty string
                    // is shown when there is no stock.
                    plim.ContestantStockList.Add(new PointsLineItemElementModel<string>
                    {
                        Element = completeStock?.Brand.SafeTrim() ?? string.Empty,
                        Competed = hasCompeted,
                        HasDQRideCode = hasDq,
                        HasInjury = hasInjury,
                        HasReride = hasReride,
                        HasTurnoutAffectsPayout = hasTurnoutAffectsPayout,
                        HasTurnoutNotAffectsPayout = hasTurnoutNotAffectsPayout
                    });
                    // Shows the stock contractor's trimmed initials, or an empty string when there
                    // is no stock or the stock has no contractor.
                    plim.ContestantContractorList.Add(new PointsLineItemElementModel<string>
                    {
                        Element = completeStock?.Contractor != null ? completeStock.Contractor.Initials.SafeTrim() : string.Empty,
                        Competed = hasCompeted,
                        HasDQRideCode = hasDq,
                        HasInjury = hasInjury,
                        HasReride = hasReride,
                        HasTurnoutAffectsPayout = hasTurnoutAffectsPayout,
                        HasTurnoutNotAffectsPayout = hasTurnoutNotAffectsPayout
                    });
                    // Name and number rows exist only for judges sheet 1; other sheets get only
                    // stock, contractor and result rows.
                    if (plim.JudgesSheet == 1)
                    {
                        // Without an event entry, the name comes from the contestant event's
                        // Member. Otherwise the nickname converter formats the entry's Member, and
                        // any non-string result becomes an empty string.
                        plim.ContestantNameList.Add(new PointsLineItemElementModel<string>
                        {
                            Element = findEE == null ? contEvent.Member.GetName() : nickConverter.Convert(findEE.Member, typeof(Member), null, CultureInfo.CurrentCulture) as string ?? string.Empty,
                            Competed = hasCompeted,
                            HasDQRideCode = hasDq,
                            HasInjury = hasInjury,
                            HasReride = hasReride,
                            HasTurnoutAffectsPayout = hasTurnoutAffectsPayout,
                            HasTurnoutNotAffectsPayout = hasTurnoutNotAffectsPayout
                        });
                        // The contestant number is shown as its plain ToString text.
                        plim.ContestantNumberList.Add(new PointsLineItemElementModel<string>
                        {
                            Element = contEvent.ContestantNumber.ToString(),
                            Competed = hasCompeted,
                            HasDQRideCode = hasDq,
                            HasInjury = hasInjury,
                            HasReride = hasReride,
                            HasTurnoutAffectsPayout = hasTurnoutAffectsPayout,
                            HasTurnoutNotAffectsPayout = hasTurnoutNotAffectsPayout
                        });
                    }
                    // The converter gets the entry and the ride result as a two-value array, and
                    // either may be null. A non-string result is shown as an empty string.
                    var displayResult = rideConverter.Convert(new object[] {findEE, findER}, typeof(string), null, CultureInfo.CurrentCulture) as string ?? string.Empty;
                    plim.ContestantResultList.Add(new PointsLineItemElementModel<string>
                    {
                        Element = displayResult,
                        Competed = hasCompeted,
                        HasDQRideCode = hasDq,
                        HasInjury = hasInjury,
                        HasReride = hasReride,
                        HasTurnoutAffectsPayout = hasTurnoutAffectsPayout,
                        HasTurnoutNotAffectsPayout = hasTurnoutNotAffectsPayout
                    });
                }
            }
        }

        /// <summary>
        /// Sets the selected item and error, if any. if clearMessage == true, the error will be cleared.
        /// </summary>
        /// <param name="newSelectedItem"></param>
        /// <param name="clearMessage"></param>
        private void SetSelectedItem(PointsLineItemModel newSelectedItem, bool clearMessage)
        {
            // Message is captured before SelectedItem is assigned. When clearMessage is false it
            // is written back, so the call leaves Message as it was, whatever the assignment did
            // to it.
            var origMessage = Message;
            SelectedItem = newSelectedItem;
            if (clearMessage)
            {
                ClearMessage();
            }
            else
            {
                Message = origMessage;
            }
        }

        /// <summary>
        /// Gets the turnout codes.
        /// </summary>
        private void GetTurnoutCodes()
        {
            // The list is emptied first. With no TurnoutCodeService it stays empty and
            // SelectedTurnoutCode ends up null.
            TurnoutCodes.Clear();
            if (TurnoutCodeService != null)
            {
                TurnoutCodesReference = TurnoutCodeService.GetAll();

                // Codes with no EventId apply to every event, and event-specific codes are kept
                // only when their EventId is selected. Example: with SelectedEventIds [3], codes
                // for event 3 and codes without an event are kept, and a code for event 4 is
                // dropped. Only Unknown is marked selected.
                var availableTurnoutCodes = TurnoutCodesReference.Where(x => x.EventId == null || (SelectedEventIds != null && SelectedEventIds.Any(y => y == x.EventId))).Select(
                    x => new SelectionModelBase<TurnoutCodeIds>
                         {
                             SelectionItem = x.TurnoutCodeId, 
                             DisplayText = x.Code, 
                             IsEnabled = true, 
                             IsSelected = x.TurnoutCodeId == TurnoutCodeIds.Unknown
                         }).ToList();
                TurnoutCodes.AddRange(availableTurnoutCodes);
            }
            // Chosen from the filtered list, so it is null when Unknown was filtered out or never
            // loaded.
            SelectedTurnoutCode = TurnoutCodes.FirstOrDefault(x => x.SelectionItem == TurnoutCodeIds.Unknown);
        }

        /// <summary>
        /// Validates the score
        /// </summary>
        /// <param name="score">The score</param>
        /// <param name="isTotal">True if it is a total score</param>
        /// <returns>True if valid</returns>
        private bool CheckValidScore(decimal? score, bool isTotal = false)
        {
            // A null score fails both comparisons and passes. The limits are inclusive: a single
            // score of 25 and a total of 100 pass, while 25.5 and 100.5 fail. Every call
            // overwrites Message and MessageTextStyle, and success clears Message.
            const int maxTotalScore = 100;
            const int maxSingleScore = 25;

            if (isTotal && score > maxTotalScore)
            {
                Message = "Total scores cannot be more than 100";
                MessageTextStyle = "HeaderDetailDanger";
                return false;
            }

            if (!isTotal && score > maxSingleScore)
            {
                Message = "Ride and Stock scores cannot be more than 25";
                MessageTextStyle = "HeaderDetailDanger";
                return false;
            }

            Message = "";
            MessageTextStyle = "HeaderDetailSuccess";
            return true;
        }

        /// <summary>
        /// Validates the time
        /// </summary>
        /// <param name="score">The time</param>
        /// <param name="isTotal">True if it is a total time (including penalties)</param>
        /// <returns>True if valid</returns>
        private bool CheckValidTime(decimal? score, bool isTotal = false)
        {
            // The comparison is >=, so 99.99 passes and 100 fails; null passes. Both branches use
            // the same bound and differ only in message text. Success clears Message, as
            // CheckValidScore does.
            const int maxTime = 100;

            if (isTotal && score >= maxTime)
            {
                Message = "Total time (including penalties) cannot be more than 99.99";
                MessageTextStyle = "HeaderDetailDanger";
                return false;
            }

            if (!isTotal && score >= maxTime)
            {
                Message = "Time cannot be more than 99.99";
                MessageTextStyle = "HeaderDetailDanger";
                return false;
            }

            Message = "";
            MessageTextStyle = "HeaderDetailSuccess";
            return true;
        }

        /// <summary>
        /// Gets the ride codes.
        /// </summary>
        private void GetRideCodes()
        {
            // Same pattern as GetTurnoutCodes: clear, then reload only when the service exists,
            // filtered by EventId against SelectedEventIds.
            RideCodes.Clear();
            if (RideResultService != null)
            {
                // The full reference list is kept in RideCodesReference, while RideCodes holds
                // only the codes that apply to the selected events.
                RideCodesReference = RideResultService.GetAllRideCodes(false);

                // Competed shows its Description as its short code, and every other ride code
                // shows its Code. Competed is the only code preselected.
                var availableRideCodes =
                    RideCodesReference.Where(
                        x => x.EventId == null || (SelectedEventIds != null && SelectedEventIds.Any(y => y == x.EventId))
                    ).Select(
                        x => new SelectionModelBase<RideCodeIds>
                            {
                                SelectionItem = x.RideCodeId, 
                                DisplayText =
                                    x.Description, 
                                DisplayCode =
                                    x.RideCodeId == RideCodeIds.Competed ? x.Description : x.Code, 
                                IsEnabled = true, 
                                IsSelected =
                                    x.RideCodeId == RideCodeIds.Competed
                            }
                        ).ToList();
                RideCodes.AddRange(availableRideCodes);
            }
            SelectedRideCode = RideCodes.FirstOrDefault(x => x.SelectionItem == RideCodeIds.Competed);
        }

        /// <summary>
        /// Sets the list of reride codes.
        /// </summary>
        private void GetRerideCodes()
        {
            // Reride codes are not filtered by event; every code the service returns becomes
            // selectable, with Unknown preselected.
            RerideCodes.Clear();
            if (RerideService != null)
            {
                RerideCodesReference = RerideService.GetAllRerideCodes();

                var availableRerideCodes = RerideCodesReference.Select(
                    x => new SelectionModelBase<RerideCodeIds>
                         {
                             SelectionItem = x.RerideCodeId, 
                             DisplayText = x.Description, 
                             IsEnabled = true, 
                             IsSelected =
                                 x.RerideCodeId == RerideCodeIds.Unknown
                         }).ToList();
                RerideCodes.AddRange(availableRerideCodes);
            }
            // Null when the service is missing or returns no Unknown code.
            SelectedRerideCode = RerideCodes.FirstOrDefault(x => x.SelectionItem == RerideCodeIds.Unknown);
        }

        #endregion

        /// <summary>
        /// Loads the data
        /// </summary>
        /// <param name="loadPoints">True if points should be loaded</param>
        /// <param name="loadStandings">True if standings should be loaded</param>
        /// <param name="clearEntryFields">True if the entry fields should be cleared</param>
        /// <param name="setFocusToFirstItem">True if the focus should be set to the first item.</param>
        /// <returns>The task</returns>
        public async Task<bool> LoadData(bool loadPoints, bool loadStandings, bool clearEntryFields, bool setFocusToFirstItem)
        {
            try
            {
                // Exceptions from ActualLoadData surface through the await, so the catch below
                // runs. The returned value is ignored: a false result from GetPoints is reported
                // here as true.
                await ActualLoadData(loadPoints, loadStandings, clearEntryFields, setFocusToFirstItem, true);
                // Reached only when no exception escaped the await.
                return true;
            }
            catch (Exception ex)
            {
                // On failure the error is logged with ActiveRodeoID. The user-facing message is
                // then set in the danger style, and a second entry with the full exception is
                // logged under RodeoId. The false return tells callers the load failed, and the
                // finally block clears IsDirty in both outcomes.
                LoggerService.Instance.Log(Jalranor.Common.Logging.Models.LogLevel.Error, $"Error in NotifyRealTimeScoring: {ex.Message}", ActiveRodeoID);
                Message = $"Error loading Points data: {ex.Message.SafeTrim()}";
                MessageTextStyle = "HeaderDetailDanger";
                LoggerService.Instance.Log(Jalranor.Common.Logging.Models.LogLevel.Error, ex, $"Error loading Points data: {ex.Message.SafeTrim()}", null, RodeoId);
                return false;
            }
            finally
            {
                // Clean any events marked as dirty
                IsDirty = false;
            }
        }

        /// <summary>
        /// Actual loads the data.
        /// </summary>
        /// <param name="loadPoints">if set to <c>true</c> [load points].</param>
        /// <param name="loadStandings">if set to <c>true</c> [load standings].</param>
        /// <param name="clearEntryFields">if set to <c>true</c> [clear entry fields].</param>
        /// <param name="setFocusToFirstRow">if set to <c>true</c> [set focus to first row].</param>
        /// <param name="saveMessage">if set to <c>true</c> the existing message shouldn't be cleared.</param>
        public async Task<bool> ActualLoadData(bool loadPoints, bool loadStandings, bool clearEntryFields, bool setFocusToFirstRow, bool saveMessage)
        {
            // result starts as true, so it stays true when points are not loaded or no events are
            // selected.
            IsLoading = true;
            var result = true;

            if (SelectedEventIds != null && SelectedEventIds.Any())
            {
                // Null selections are treated as empty lists, so the Any checks below never see
                // null.
                var competitionEventIds = SelectedCompetitionEventIds ?? new List<int>();
                var bracketIds = SelectedBrackets ?? new List<int>();
                var gos = SelectedGos ?? new List<int>();

                if (loadPoints)
                {
                    // Only the competition event ids reach GetPoints; the bracket and go
                    // selections affect just the subtitle here.
                    result = await GetPoints(RodeoId, competitionEventIds);
                }
                if (loadStandings)
                {
                    RefreshStandings();
                }

                // Subtitle precedence is performance, then go, then bracket. Example: no
                // competition events, gos [2] and brackets [1] give " - Go".
                if (competitionEventIds.Any())
                {
                    StandingsSubTitle = " - Performance";
                }
                else if (gos.Any())
                {
                    StandingsSubTitle = " - Go";
                }
                else if (bracketIds.Any())
                {
                    StandingsSubTitle = " - Bracket";
                }
                else
                {
                    StandingsSubTitle = string.Empty;
                }
            }
            else
            {
                // With no selected events, the standings and points lists are cleared instead of
                // reloaded.
                StandingsSubTitle = string.Empty;
                StandingList.Clear();
                PointsList.Clear();
            }

            if (clearEntryFields)
            {
                // Passing true also resets the ride, turnout and reride dropdowns and the stock
                // selection.
                ClearRideEditFields(true);
            }

            // Message is captured here and restored after the row selection, so choosing a row
            // never changes what the user sees. Setting SelectedItem to null directly is covered
            // by the same restore.
            var origMessage = Message;
            if (setFocusToFirstRow && PointsList != null)
            {
                // Selects the first row still awaiting a result: no turnout, and either no first
                // ride code or an Unknown one. When every row is scored or turned out, the
                // selection is cleared.
                var item = PointsList.FirstOrDefault(x => !x.HasTurnout &&
                                                       (x.FirstRideCode == null ||
                                                        x.FirstRideCode.RideCodeId == RideCodeIds.Unknown));
                if (item == null)
                {
                    SelectedItem = null;
                }
                else
                {
                    SetSelectedItem(item, false);
                }
            }
            Message = origMessage;

            // Runs on every load, whether or not any events are selected.
            PopulateDecimalPrecisionFromEvent();
            IsLoading = false;
            return result;
        }

        /// <summary>
        /// Reset the results edit fields.
        /// </summary>
        /// <param name="clearDropdowns">Resets all the combo boxes to default values, if True.</param>
        public void ClearRideEditFields(bool clearDropdowns)
        {
            // Scores, times and penalties are always cleared; the dropdowns are reset only when
            // clearDropdowns is true.
            LeftRide = null;
            LeftStock = null;
            LeftTotal = null;
            RightRide = null;
            RightStock = null;
            RightTotal = null;
            TotalScore = null;
            Time = null;
            TotalTime = null;
            BarrierPenalty = false;
            JerkDownPenalty = false;
            FieldPenalty = false;
            BarrelPenalties = null;
            if (clearDropdowns)
            {
                // These defaults match the preselections made by GetRideCodes, GetTurnoutCodes and
                // GetRerideCodes. Each becomes null if its list is empty or lacks the default
                // code.
                SelectedRideCode = RideCodes.FirstOrDefault(x => x.SelectionItem == RideCodeIds.Competed);
                SelectedTurnoutCode = TurnoutCodes.FirstOrDefault(x => x.SelectionItem == TurnoutCodeIds.Unknown);
                SelectedRerideCode = RerideCodes.FirstOrDefault(x => x.SelectionItem == RerideCodeIds.Unknown);
                SelectedStockId = null;
            }
        }
    }
}
