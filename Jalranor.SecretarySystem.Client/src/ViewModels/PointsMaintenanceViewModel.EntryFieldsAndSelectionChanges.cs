/*
 * Holds the bindable fields for entering one result, along with the lists and flags derived from
 * the current event and competition selection. Ride and stock setters raise change notices for the
 * side totals. The left and right total setters recompute TotalScore, and the time and penalty
 * setters recompute TotalTime from Time plus GetTotalPenalties. Setting EventCompetitionSelection,
 * or receiving an EventCompetitionChangedEvent, re-raises the selection-derived notifications,
 * refreshes ride codes, precision, average settings and penalty types, then calls LoadData. A
 * RodeoChangedEvent clears the standings, points and selected competition events before the base
 * handler runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Validation;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Extensions;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public partial class PointsMaintenanceViewModel : ValidatingScreen<PointsMaintenanceViewModel>, IHandleWithTask<EventCompetitionChangedEvent>
    {
        public List<RideCode> RideCodesReference
        {
            get => _rideCodesReference;
            set
            {
                _rideCodesReference = value;
                NotifyOfPropertyChange(nameof(RideCodesReference));
            }
        }

        public int DecimalPrecision
        {
            get => _decimalPrecision;
            set
            {
                _decimalPrecision = value;
                NotifyOfPropertyChange(nameof(DecimalPrecision));
            }
        }

        public bool ComputeAverageForEvent
        {
            get => _computeAverageForEvent;
            set
            {
                _computeAverageForEvent = value;
                NotifyOfPropertyChange(nameof(ComputeAverageForEvent));
            }
        }

        /// <summary>
        /// Read from the active rodeo's type id on every get; nothing in this file raises a change
        /// notice for it.
        /// </summary>
        public bool ShowWorldStandings => RodeoTypeExtensions.IsWorldStandingsFinals(ActiveRodeo.RodeoType.RodeoTypeId);

        public bool AverageIncludesShortGo
        {
            get => _averageIncludesShortGo;
            set
            {
                _averageIncludesShortGo = value;
                NotifyOfPropertyChange(nameof(AverageIncludesShortGo));
            }
        }

        public int? AveragePlacesOverride
        {
            get => _averagePlacesOverride;
            set
            {
                _averagePlacesOverride = value;
                NotifyOfPropertyChange(nameof(AveragePlacesOverride));
            }
        }

        /// <summary>
        /// Each missing part counts as zero, so all three null compares 0 + 0 == 0 and reports a
        /// match; ride 70, stock 12 and total 82 also match.
        /// </summary>
        public bool DoRightTotalsMatch => (RightRide ?? decimal.Zero) + (RightStock ?? decimal.Zero) == (RightTotal ?? decimal.Zero);

        public bool DoLeftTotalsMatch => (LeftRide ?? decimal.Zero) + (LeftStock ?? decimal.Zero) == (LeftTotal ?? decimal.Zero);

        public decimal? LeftRide
        {
            get => _leftRide;
            set
            {
                // An unchanged value returns early, so repeated bindings raise no notices.
                if (value == _leftRide) return;

                // A score that CheckValidScore rejects is dropped silently, leaving the old value
                // and raising no notification.
                if (!CheckValidScore(value))
                {
                    return;
                }

                _leftRide = value;
                NotifyOfPropertyChange(nameof(LeftRide));
                // This only raises the notice for LeftTotal and does not assign it; the total
                // changes only when something sets LeftTotal itself.
                NotifyOfPropertyChange(() => LeftTotal);
            }
        }

        public decimal? LeftStock
        {
            get => _leftStock;
            set
            {
                if (value == _leftStock) return;

                if (!CheckValidScore(value))
                {
                    return;
                }

                _leftStock = value;
                NotifyOfPropertyChange(nameof(LeftStock));
                NotifyOfPropertyChange(() => LeftTotal);
            }
        }

        public decimal? LeftTotal
        {
            get => _leftTotal;
            set
            {
                if (value == _leftTotal) return;

                _leftTotal = value;
                NotifyOfPropertyChange(nameof(LeftTotal));
                // The sum is null only when both sides are null; otherwise a missing side counts
                // as zero, so left 80 with right null gives 80.
                TotalScore = LeftTotal != null || RightTotal != null ? (LeftTotal ?? decimal.Zero) + (RightTotal ?? decimal.Zero) : (decimal?) null;
            }
        }

        public decimal? RightRide
        {
            get => _rightRide;
            set
            {
                if (value == _rightRide) return;

                if (!CheckValidScore(value))
                {
                    return;
                }

                _rightRide = value;
                NotifyOfPropertyChange(nameof(RightRide));
                NotifyOfPropertyChange(() => RightTotal);
            }
        }

        public decimal? RightStock
        {
            get => _rightStock;
            set
            {
                if (value == _rightStock) return;

                if (!CheckValidScore(value))
                {
                    return;
                }

                _rightStock = value;
                NotifyOfPropertyChange(nameof(RightStock));
                NotifyOfPropertyChange(() => RightTotal);
            }
        }

        public decimal? RightTotal
        {
            get => _rightTotal;
            set
            {
                if (value == _rightTotal) return;

                _rightTotal = value;
                NotifyOfPropertyChange(nameof(RightTotal));
                // Same rule as the left total setter, so the result does not depend on which side
                // was entered last.
                TotalScore = LeftTotal != null || RightTotal != null ? (LeftTotal ?? decimal.Zero) + (RightTotal ?? decimal.Zero) : (decimal?)null;
            }
        }

        public decimal? TotalScore
        {
            get => _totalScore;
            set
            {
                if (value == _totalScore) return;

                // Unlike the side scores, this passes true as the second argument. A rejected
                // value keeps the old total but still raises the notice, so a bound control
                // re-reads the unchanged value.
                if (CheckValidScore(value, true))
                {
                    _totalScore = value;
                }

                NotifyOfPropertyChange(() => TotalScore);
            }
        }

        public decimal? Time
        {
            get => _time;
            set
            {
                if (value == _time) return;

                // Null always clears the time; a non-null value is stored only if CheckValidTime
                // accepts it.
                if (value == null || value != null && CheckValidTime(value)) // we don't want to reset Time's backing field if the value is wrong, but in this case we've already determined it's either null or OK
                {
                    _time = value;
                }

                NotifyOfPropertyChange(nameof(Time));
                // This uses the stored field, so a rejected input recomputes from the time that
                // was kept. Zero stays zero with no penalties added; otherwise, for example, time
                // 9.5 with GetTotalPenalties returning 5 gives 14.5.
                TotalTime = _time != null ? _time == decimal.Zero ? decimal.Zero : _time.Value + GetTotalPenalties() : (decimal?) null;
            }
        }

        public decimal? TotalTime
        {
            get => _totalTime;
            set
            {
                if (value == _totalTime) return;

                // Validated with the second argument true, as TotalScore is; a rejected total
                // keeps the old value but still notifies.
                if (value == null || value != null && CheckValidTime(value, true))
                {
                    _totalTime = value;
                }

                NotifyOfPropertyChange(nameof(TotalTime));
            }
        }

        public bool FieldPenalty
        {
            get => _fieldPenalty;
            set
            {
                if (_fieldPenalty == value) return;

                _fieldPenalty = value;
                NotifyOfPropertyChange(nameof(FieldPenalty));
                // Toggling any flag penalty recomputes TotalTime by the same rule as the Time
                // setter, so a zero time never picks up penalties.
                TotalTime = Time != null ? Time == decimal.Zero ? 0 : Time + GetTotalPenalties() : null;
            }
        }

        public bool BarrierPenalty
        {
            get => _barrierPenalty;
            set
            {
                if (_barrierPenalty == value) return;

                _barrierPenalty = value;
                NotifyOfPropertyChange(nameof(BarrierPenalty));
                TotalTime = Time != null ? Time == decimal.Zero ? 0 : Time + GetTotalPenalties() : null;
            }
        }

        public bool JerkDownPenalty
        {
            get => _jerkDownPenalty;
            set
            {
                if (_jerkDownPenalty == value) return;

                _jerkDownPenalty = value;
                NotifyOfPropertyChange(nameof(JerkDownPenalty));
                TotalTime = Time != null ? Time == decimal.Zero ? 0 : Time + GetTotalPenalties() : null;
            }
        }

        public int? BarrelPenalties
        {
            get => _barrelPenalties;
            set
            {
                if (_barrelPenalties == value) return;

                _barrelPenalties = value;
                NotifyOfPropertyChange(nameof(BarrelPenalties));
                // Unlike the flag penalties, there is no zero check here, so a time of 0 becomes 0
                // plus the penalty total.
                TotalTime = Time != null ? Time + GetTotalPenalties() : null;
            }
        }

        public List<PenaltyTypeModel> PenaltyTypes
        {
            get => _penaltyTypes;
            set
            {
                _penaltyTypes = value;
                NotifyOfPropertyChange(nameof(PenaltyTypes));
                TotalTime = Time != null ? Time == decimal.Zero ? 0 : Time + GetTotalPenalties() : null;
                // This recomputes the score only when both sides are present and adds the penalty
                // total, whereas the side total setters accept one side alone and add no
                // penalties.
                TotalScore = LeftTotal != null && RightTotal != null ? LeftTotal + RightTotal + GetTotalPenalties() : (decimal?)null;
            }
        }

        /// <summary>
        /// Never null: a missing selection, rodeo event or event list yields an empty list.
        /// </summary>
        public List<EventIds> SelectedEventIds => EventCompetitionSelection?.SelectedRodeoEvent?.Events?.Select(x => x.EventId)?.ToList() ?? new List<EventIds>();

        public List<int> SelectedGos
        {
            get
            {
                if (EventCompetitionSelection != null)
                {
                    // A go of zero or less counts as no go, giving an empty list rather than a
                    // list holding 0.
                    if (EventCompetitionSelection?.SelectedGo > 0)
                    {
                        return new List<int> { EventCompetitionSelection.SelectedGo };
                    }
                }

                return new List<int>();
            }
        }

        public List<int> SelectedBrackets
        {
            get
            {
                var brackets = new List<int>();
                if (SelectedCompetitionEvents != null)
                {
                    foreach (var selectedCompEvent in SelectedCompetitionEvents)
                    {
                        // Null and zero bracket ids are both skipped, so competition events
                        // without a bracket add nothing.
                        if (selectedCompEvent.BracketId != null && selectedCompEvent.BracketId != 0)
                        {
                            brackets.Add(selectedCompEvent.BracketId.Value);
                        }
                    }
                }

                return brackets;
            }
        }

        public List<EventConfiguration> SelectedEventConfigurations => EventCompetitionSelection?.SelectedRodeoEvent?.Events ?? new List<EventConfiguration>();

        /// <summary>
        /// Unlike SelectedEventIds, this returns null when there is no selection or no selected
        /// competition events.
        /// </summary>
        public List<Competition> SelectedCompetitions => EventCompetitionSelection?.AllSelectedCompetitionEvents?.Select(x => x.Competition)?.ToList();

        public List<CompetitionEvent> SelectedCompetitionEvents => EventCompetitionSelection?.AllSelectedCompetitionEvents;

        /// <summary>
        /// An empty selection becomes null rather than an empty list, so callers see the same null
        /// for "none selected" and "no selection".
        /// </summary>
        public List<int> SelectedCompetitionEventIds => SelectedCompetitionEvents != null && SelectedCompetitionEvents.Any() ? SelectedCompetitionEvents.Select(x => x.CompetitionEventId).ToList() : (List<int>)null;

        public string EditTitle => "Points Entry";

        public string ScoreOrTimeTitle
        {
            get
            {
                var title = "Score";

                if (SelectedEventIds != null)
                {
                    // The title becomes "Time" only when every selected event is timed. An empty
                    // list also matches, because a count of 0 equals 0, so with no events it reads
                    // "Time".
                    if (SelectedEventIds.Count(x => x.GetEventType() == EventType.Timed) == SelectedEventIds.Count)
                    {
                        title = "Time";
                    }
                }

                return title;
            }
        }

        public IViewAware ParentScreen => this;

        public string ElementNameToFocus
        {
            get
            {
                var radioEventIds = SelectedEventIds;
                var elementName = "";

                // Without any selected event the name stays empty.
                if (radioEventIds != null && radioEventIds.Any())
                {
                    // Checked in priority order: a turnout wins over a reride, and a reride is
                    // skipped while CompletingReride is set.
                    if (SelectedItem != null && SelectedItem.HasTurnout)
                    {
                        elementName = "Turnout";
                    }
                    else if (SelectedItem != null && SelectedItem.HasReride && !CompletingReride)
                    {
                        elementName = "Reride";
                    }
                    else if (radioEventIds.Count(x => x.GetEventType() == EventType.Timed) > 0)
                    {
                        elementName = "Time"; //only name of a binding source
                    }
                    else if (!ShowLeftRightScores && TotalScoreEditable)
                    {
                        elementName = "TotalScore"; //only name of a binding source
                    }
                    else if (ScoresAreEditable && ShowLeftRightScores)
                    {
                        elementName = "LeftRide";
                    }
                    else if (StockScoresAreEditable && ShowLeftRightScores)
                    {
                        elementName = "LeftStock";
                    }
                    else
                    {
                        // Reached when left and right scores are shown but neither the ride nor
                        // the stock scores are editable.
                        elementName = "TotalScore";
                    }
                }

                return elementName;
            }
        }

        public EventCompetitionSelectionViewModel EventCompetitionSelection
        {
            get => _eventCompetitionSelection;
            set
            {
                _eventCompetitionSelection = value;
                NotifyOfPropertyChange(nameof(EventCompetitionSelection));
                // Every property derived from the selection is re-announced, because bindings
                // cannot see changes made inside the new selection object.
                NotifyOfPropertyChange(() => SelectedEventIds);
                NotifyOfPropertyChange(() => SelectedBrackets);
                NotifyOfPropertyChange(() => SelectedGos);
                NotifyOfPropertyChange(() => ShowRerideButton);
                NotifyOfPropertyChange(() => RemoveLabel);
                NotifyOfPropertyChange(() => ShowBuckoffButton);
                NotifyOfPropertyChange(() => ShowTurnoutButton);
                NotifyOfPropertyChange(() => ScoreOrTimeTitle);
                NotifyOfPropertyChange(() => ElementNameToFocus);
                NotifyOfPropertyChange(() => SelectedCompetitions);
                NotifyOfPropertyChange(() => SelectedCompetitionEvents);
                NotifyOfPropertyChange(() => SelectedCompetitionEventIds);
                // Called after the field is assigned, so it receives the new selection's event
                // ids.
                GetPenaltyTypes(SelectedEventIds);
            }
        }

        public bool UseRealTimeScoring
        {
            get => _useRealTimeScoring;
            set
            {
                _useRealTimeScoring = value;
                NotifyOfPropertyChange(nameof(UseRealTimeScoring));
            }
        }

        public async Task Handle(EventCompetitionChangedEvent message)
        {
            // Without a selection the message is ignored and no data is loaded.
            if (EventCompetitionSelection != null)
            {
                // A page change refreshes only the button and label bindings before reloading
                // settings and data. The selection-derived lists are not re-announced on this
                // path.
                if (message.Payload.ChangedSelection == EventCompetitionSelectionType.Page)
                {
                    NotifyOfPropertyChange(() => ShowRerideButton);
                    NotifyOfPropertyChange(() => RemoveLabel);
                    NotifyOfPropertyChange(() => ShowBuckoffButton);
                    NotifyOfPropertyChange(() => ShowTurnoutButton);
                    GetRideCodes();
                    PopulateDecimalPrecisionFromEvent();
                    PopulateComputeAverageFromEvent();
                    GetPenaltyTypes(SelectedEventIds);
                    await LoadData(true, true, true, true);
                }
                else
                {
                    // Only an event change reloads ride codes, precision, average settings and
                    // penalty types. Other selection kinds re-announce the bindings and reload
                    // data with the current settings.
                    if (message.Payload.ChangedSelection == EventCompetitionSelectionType.Event)
                    {
                        GetRideCodes();
                        PopulateDecimalPrecisionFromEvent();
                        PopulateComputeAverageFromEvent();
                        GetPenaltyTypes(SelectedEventIds);
                    }

                    NotifyOfPropertyChange(() => SelectedEventIds);
                    NotifyOfPropertyChange(() => SelectedBrackets);
                    NotifyOfPropertyChange(() => SelectedGos);
                    NotifyOfPropertyChange(() => ShowRerideButton);
                    NotifyOfPropertyChange(() => RemoveLabel);
                    NotifyOfPropertyChange(() => ShowBuckoffButton);
                    NotifyOfPropertyChange(() => ShowTurnoutButton);
                    NotifyOfPropertyChange(() => ElementNameToFocus);
                    NotifyOfPropertyChange(() => ScoreOrTimeTitle);
                    NotifyOfPropertyChange(() => SelectedCompetitions);
                    NotifyOfPropertyChange(() => SelectedCompetitionEvents);
                    NotifyOfPropertyChange(() => SelectedCompetitionEventIds);
                    await LoadData(true, true, true, true);
                }
            }
        }

        public override void Handle(RodeoChangedEvent message)
        {
            // A null payload skips all clearing but still reaches the base handler.
            if (message.Payload != null)
            {
                StandingList.Clear();
                PointsList.Clear();

                if (EventCompetitionSelection != null)
                {
                    // Resetting the competition events makes SelectedCompetitions and
                    // SelectedCompetitionEvents read null until a new selection is made.
                    EventCompetitionSelection.AllSelectedCompetitionEvents = null;
                }

                // This runs before base.Handle, so it compares against the value RodeoId holds
                // before the base handler runs; the aggregate cache survives a repeat of the same
                // rodeo.
                if (message.Payload.RodeoId != RodeoId)
                {
                    ClearAggregateCache();
                }
            }

            base.Handle(message);
        }
    }
}
