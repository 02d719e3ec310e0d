/*
 * Backs a screen for editing the money settings of the event chosen in an embedded event selector:
 * purses, deductions, finals and shootout amounts, appearance fees and per-go day money fees.
 * RefreshData loads the first selected event's configuration and day money fee rows, keeps them as
 * the baseline and builds an editable FinancialConfigurationModel from them. UpdateButton compares
 * the edited model field by field against that baseline through the CheckFor methods, copies each
 * changed value into the in-memory configurations, saves them and reloads. A changed value goes to
 * the baseline event's configuration and to any other selected event's configuration only when
 * both events are in the ModifiedTallyHighPointWinners, ModifiedTallyMoneyWon and Average group.
 * Day money changes also start a recalculation of completed performances, and selection changes
 * arriving through Handle reload the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using Caliburn.Micro;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Implements IHandle so that the aggregator subscription made in the constructor routes
    /// EventCompetitionChangedEvent messages to Handle.
    /// </summary>
    public class FinancialConfigurationViewModel : ViewModelBase, IHandle<EventCompetitionChangedEvent>
    {
        /// <summary>
        /// Editable model bound to the screen, replaced on every RefreshData and read by each
        /// CheckFor method as the source of the new values.
        /// </summary>
        private FinancialConfigurationModel _selectedRodeoEvent;
        /// <summary>
        /// Baseline configuration of the first selected event as loaded by RefreshData; every
        /// CheckFor method compares the edited model against it, and its EventId decides which
        /// entries in _originalAllEvtConfigs receive a change.
        /// </summary>
        private EventConfiguration _originalEvtConfig;
        /// <summary>
        /// Configurations of every event in the current selection; the CheckFor methods write
        /// changed values into these objects and UpdateButton saves each of them.
        /// </summary>
        private List<EventConfiguration> _originalAllEvtConfigs;
        /// <summary>
        /// Per-go day money fee rows of the first selected event; handed to the model at load time,
        /// changed in place by CheckForEventFeeConfigChange and saved as a whole by UpdateButton.
        /// </summary>
        private List<EventFeeConfiguration> _dayMoneyConfiguration;
        private bool _hasOverrideAppearanceFees;
        /// <summary>
        /// Number of distinct appearance fee amounts minus one, as counted by CheckAppearanceFees;
        /// shown in the warning after a default fee change.
        /// </summary>
        private int _uniqueAppearanceFees;

        /// <summary>
        /// Stores the services, subscribes to the aggregator so Handle is called, and sets up the
        /// embedded selector so that competitions, gos and the section are hidden.
        /// </summary>
        public FinancialConfigurationViewModel(IRodeoService rodeoService, IUserSettingService userSettingService, IEventConfigurationService configurationService, IEventFeeConfigurationService eventFeeConfigService,  IDayMoneyCalculationService dayMoneyCalculationService, IWindowManager windowManager, IContestantService contestantService)
        {
            UserSettingService = userSettingService;
            RodeoService = rodeoService;
            ConfigurationService = configurationService;
            EventFeeConfigService = eventFeeConfigService;
            WindowManager = windowManager;
            ContestantService = contestantService;
            DayMoneyCalculationService = dayMoneyCalculationService;
            EventAggregator.Subscribe(this);

            EventCompetitionSelection = IoC.Get<EventCompetitionSelectionViewModel>();
            EventCompetitionSelection.HideCompetitions = true;
            EventCompetitionSelection.HideGos = true;
            EventCompetitionSelection.ShowSection = false;

            // Created here so RefreshData can Clear it on the first load and EditByContestant can
            // iterate it even before any data is loaded.
            _originalAllEvtConfigs = new List<EventConfiguration>();
        }

        public IUserSettingService UserSettingService { get; set; }
        private IRodeoService RodeoService { get; }
        private IEventConfigurationService ConfigurationService { get; }
        private IEventFeeConfigurationService EventFeeConfigService { get; }
        private IDayMoneyCalculationService DayMoneyCalculationService { get; }
        private IWindowManager WindowManager { get; }
        private IContestantService ContestantService { get; }

        private EventCompetitionSelectionViewModel _eventCompetitionSelection { get; set; }
        public EventCompetitionSelectionViewModel EventCompetitionSelection
        {
            get => _eventCompetitionSelection;
            set
            {
                _eventCompetitionSelection = value;
                NotifyOfPropertyChange("EventCompetitionSelection");
            }
        }

        /// <summary>
        /// Setting it raises the change notification, so the bound view picks up the new model that
        /// RefreshData builds on each reload.
        /// </summary>
        public FinancialConfigurationModel SelectedRodeoEvent
        {
            get => _selectedRodeoEvent;
            set
            {
                _selectedRodeoEvent = value;
                NotifyOfPropertyChange("SelectedRodeoEvent");
            }
        }

        /// <summary>
        /// Fetches the active rodeo first when none is set, logs the start, then reloads from
        /// ActiveEventSelection; when that selection is null, RefreshData does nothing and the
        /// previous model stays on screen.
        /// </summary>
        public async Task LoadData()
        {
            if (ActiveRodeo == null)
            {
                await GetActiveRodeo();
            }

            //we want to refresh the data every time we come back
            LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION, "Start Financial Configuration", ActiveRodeoID.Value);
            await RefreshData(ActiveEventSelection);
        }

        /// <summary>
        /// Reloads everything the screen edits for the given selection. The first entry in Events
        /// is taken as the primary event, so a non-null selection needs at least one event. A null
        /// selection leaves all state unchanged. The baseline and fee rows are loaded before the
        /// model is built from them, and CheckAppearanceFees runs last because it reads
        /// _originalEvtConfig.
        /// </summary>
        private async Task RefreshData(EventSelectionModel evtSelModel)
        {
            if (evtSelModel != null)
            {
                _originalEvtConfig = await ConfigurationService.GetEventConfigForRodeoEventAsync(ActiveRodeoID.Value, evtSelModel.Events[0].EventId);

                // Cleared and refilled rather than replaced, so the same list object holds the
                // entries of the new selection.
                _originalAllEvtConfigs.Clear();
                foreach(var item in evtSelModel.Events)
                {
                    _originalAllEvtConfigs.Add(item);
                }

                _dayMoneyConfiguration = await EventFeeConfigService.GetDayMoneyConfigForEvent(ActiveRodeoID.Value, evtSelModel.Events[0].EventId);

                // Built from the baseline and fee rows that were just loaded.
                SelectedRodeoEvent = new FinancialConfigurationModel(_originalEvtConfig, _dayMoneyConfiguration);
                await CheckAppearanceFees();
            }
        }

        /// <summary>
        /// Counts the distinct Amount values among the primary event's stored added winnings and
        /// subtracts one, so one shared amount means no override. Example: amounts 100, 100, 150
        /// form two groups, giving 1 and setting HasOverridenAppearanceFees to true; amounts 100,
        /// 100 give 0; no rows at all give -1, which also counts as no override.
        /// </summary>
        private async Task CheckAppearanceFees()
        {
            var addedWinnings = await ConfigurationService.GetAdditionalWinningsForRodeoEventAsync(ActiveRodeo.RodeoId,
                                                                                                   _originalEvtConfig
                                                                                                       .Event
                                                                                                       .EventId);
            _uniqueAppearanceFees = addedWinnings.GroupBy(x => x.Amount).Count() - 1;
            HasOverridenAppearanceFees = _uniqueAppearanceFees > 0;
        }

        /// <summary>
        /// Bound flag that is true when CheckAppearanceFees finds more than one distinct amount;
        /// CheckForEventConfigChange reads it to decide whether to warn after the default fee
        /// changes.
        /// </summary>
        public bool HasOverridenAppearanceFees { get => _hasOverrideAppearanceFees;
            set
            {
                _hasOverrideAppearanceFees = value;
                NotifyOfPropertyChange("HasOverridenAppearanceFees");
            }
        }
        /// <summary>
        /// This method saves nothing before switching views; unsaved edits are not written.
        /// </summary>
        public void PayoffValuesButton()
        {
            this.ChangeView<PayoffValuesViewModel>();
        }

        public void ShowManualPayout()
        {
            this.ChangeView<ManualPayoutViewModel>();
        }

        /// <summary>
        /// Opens a dialog for per-contestant appearance fees across every selected event, then
        /// recounts the distinct amounts so that HasOverridenAppearanceFees reflects any edits made
        /// there.
        /// </summary>
        public async Task EditByContestant()
        {
            var appearanceFeeVm = IoC.Get<AppearanceFeeViewModel>();
            appearanceFeeVm.CurrentRodeo = ActiveRodeo;
            var eventList = new List<Event>();

            // The dialog takes Event objects, so the Event of each selected configuration is
            // collected in selection order.
            foreach (var ec in _originalAllEvtConfigs)
            {
                eventList.Add(ec.Event);
            }
            appearanceFeeVm.SelectedEvents = eventList;
            var dialogViewModel = IoC.Get<DialogViewModel>();
            dialogViewModel.Content = appearanceFeeVm;
            dialogViewModel.Title = _originalEvtConfig.Event.Description;
            // Only a Done button is offered; the recount below runs however the dialog is closed.
            dialogViewModel.ShowCancelButton = false;
            dialogViewModel.OkButtonText = "Done";
            WindowManager.ShowDialog(dialogViewModel);
            // Runs after ShowDialog returns and reads whatever winnings are stored at that point.
            await CheckAppearanceFees();
        }

        /// <summary>
        /// Saves the edits in a fixed order: apply changes to the in-memory configurations, save
        /// them, save the fee rows, publish the payoff update, recalculate day money when a day
        /// money input changed, reload, then log and report.
        /// </summary>
        public async Task UpdateButton()
        {
            // Both results are stored before the test below because each check writes changed
            // values into _originalAllEvtConfigs; written inline in an || expression, the second
            // check would be skipped whenever the first returned true, and its changes would never
            // be saved.
            var evtConfigChanged = await CheckForEventConfigChange();
            var dmConfigChanged = CheckForDayMoneyConfigChanges();

            if (evtConfigChanged || dmConfigChanged)
            {
                // Every configuration in the selection is saved, including those the CheckFor
                // methods left untouched.
                foreach (var ec in _originalAllEvtConfigs)
                {
                    await ConfigurationService.UpdateEventConfig(ec);
                }
                // Recounted because CheckForEventConfigChange may have rewritten or removed
                // appearance fee rows.
                await CheckAppearanceFees();
            }

            // Fee rows are saved separately from event configurations, and only when some go fee
            // amount differs.
            var dmFeeChanges = CheckForEventFeeConfigChange();
            if (dmFeeChanges)
            {
                await EventFeeConfigService.UpdateConfigForEvent(_dayMoneyConfiguration);
            }

            // Published on every click, whether or not anything changed, with the rodeo and the
            // edited event's id.
            EventAggregator.PublishOnUIThread(new UpdateStoredPayoffDataModel(ActiveRodeo.RodeoId, SelectedRodeoEvent.EventID));

            var additionalMessage = String.Empty;
            // Only changes to the day money deduction, positions, committee day money purse or go
            // fees start the recalculation of completed performances; any text it returns is
            // appended on a new line to the final message.
            if (dmConfigChanged || dmFeeChanges)
            {
                var results = await DayMoneyCalculationService.CalculateAllCompletedPerfs(ActiveRodeo.RodeoId,
                                                                                        SelectedRodeoEvent.EventID,
                                                                                        LogTaskType.FINANCIALCONFIGURATION);
                if (!String.IsNullOrWhiteSpace(results))
                {
                    additionalMessage = String.Format("{0}{1}", Environment.NewLine, results);
                }
            }

            // Reloads so the baseline matches what was just saved; without it, the next click
            // would still see the saved values as changes.
            if (evtConfigChanged || dmConfigChanged || dmFeeChanges)
            {
                await RefreshData(ActiveEventSelection);
            }

            LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION, "Update Financial Configuration", this);
            ShowMessage(String.Format("Updated Financial Configuration {0}", additionalMessage));
        }

        /// <summary>
        /// Compares the three day money fields of the edited model with the baseline, logs each
        /// difference and copies the new value into the affected configurations. The configuration
        /// whose EventId equals the baseline's always receives it; any other receives it only when
        /// both its EventId and the baseline's are among ModifiedTallyHighPointWinners,
        /// ModifiedTallyMoneyWon and Average. Example: with Average as the baseline and
        /// ModifiedTallyMoneyWon also selected, both are updated. Returns true when any field
        /// differs, even if no configuration matched.
        /// </summary>
        private bool CheckForDayMoneyConfigChanges()
        {
            var changed = false;

            if (SelectedRodeoEvent.DayMoneyDeduction != _originalEvtConfig.DayMoneyDeduction)
            {
                LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION,
                                            $"Day Money Deduction Changed: {_originalEvtConfig.DayMoneyDeduction} to {SelectedRodeoEvent.DayMoneyDeduction}",
                                            ActiveRodeoID.Value);
                foreach (var ec in _originalAllEvtConfigs)
                {
                    // Another event passes only when it and the baseline event both belong to the
                    // shared group; each continue leaves that configuration unchanged.
                    if (ec.EventId != _originalEvtConfig.EventId)
                    {
                        if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(ec.EventId))
                        {
                            continue;
                        }
                        else
                        {
                            if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(
                                    _originalEvtConfig.EventId))
                            {
                                continue;
                            }
                        }
                    }
                    // Reached for the baseline's own event, or for a grouped event when the
                    // baseline is grouped too.
                    ec.DayMoneyDeduction = SelectedRodeoEvent.DayMoneyDeduction;
                }

                changed = true;
            }

            if (SelectedRodeoEvent.DayMoneyPayoutPositions != _originalEvtConfig.DayMoneyPayoutPositions)
            {
                LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION,
                                            $"Day Money Positions Changed: {_originalEvtConfig.DayMoneyPayoutPositions} to {SelectedRodeoEvent.DayMoneyPayoutPositions}",
                                            ActiveRodeoID.Value);
                foreach (var ec in _originalAllEvtConfigs)
                {
                    if (ec.EventId != _originalEvtConfig.EventId)
                    {
                        if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(ec.EventId))
                        {
                            continue;
                        }
                        else
                        {
                            if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(
                                    _originalEvtConfig.EventId))
                            {
                                continue;
                            }
                        }
                    }
                    ec.DayMoneyPayoutPositions = SelectedRodeoEvent.DayMoneyPayoutPositions;
                }
                changed = true;
            }

            if (SelectedRodeoEvent.CommitteeDayMoneyPurse != _originalEvtConfig.CommitteeDayMoneyPurse)
            {
                LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION,
                                            $"Committee Day Money Purse Changed: {_originalEvtConfig.CommitteeDayMoneyPurse} to {SelectedRodeoEvent.CommitteeDayMoneyPurse}",
                                            ActiveRodeoID.Value);
                changed = true;
                foreach (var ec in _originalAllEvtConfigs)
                {
                    if (ec.EventId != _originalEvtConfig.EventId)
                    {
                        if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(ec.EventId))
                        {
                            continue;
                        }
                        else
                        {
                            if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(
                                    _originalEvtConfig.EventId))
                            {
                                continue;
                            }
                        }
                    }
                    ec.CommitteeDayMoneyPurse = SelectedRodeoEvent.CommitteeDayMoneyPurse;
                }
            }

            return changed;
        }

        /// <summary>
        /// Matches each go fee shown on screen to the stored row with the same GoNumber and copies
        /// any differing amount into that row, logging each change. Because the rows change in
        /// place, UpdateButton can save _dayMoneyConfiguration directly. Example: go 2 stored at 50
        /// and shown as 60 is logged, set to 60, and makes the method return true.
        /// </summary>
        private bool CheckForEventFeeConfigChange()
        {
            var changed = false;

            foreach (var dmf in SelectedRodeoEvent.DayMoneyGoFees)
            {
                // When several rows share a GoNumber, only the first one is compared and updated.
                var fee = _dayMoneyConfiguration.FirstOrDefault(g => g.GoNumber == dmf.GoNumber);
                if (fee.Amount != dmf.DayMoneyFeeAmount)
                {
                    LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION,
                                                $"Day Money Fee Amount Changed: {fee.Amount} to {dmf.DayMoneyFeeAmount} for Go {dmf.GoNumber}",
                                                ActiveRodeoID.Value);
                    fee.Amount = dmf.DayMoneyFeeAmount;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Runs the same comparison for the remaining event fields and returns true when any
        /// differs. A change to the default appearance fee also rewrites stored added winnings and
        /// may show a message, which is why this method awaits service calls.
        /// </summary>
        private async Task<bool> CheckForEventConfigChange()
        {
            var changed = false;

            // For each configuration passing the shared group rule, loads the rodeo's contestants
            // and the event's added winnings, then either clears them or moves default-level
            // amounts to the new default before recording it.
            if (SelectedRodeoEvent.DefaultAppearanceFee != _originalEvtConfig.DefaultAppearanceFee)
            {
                foreach (var ec in _originalAllEvtConfigs)
                {
                    if (ec.EventId != _originalEvtConfig.EventId)
                    {
                        if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(ec.EventId))
                        {
                            continue;
                        }
                        else
                        {
                            if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(
                                    _originalEvtConfig.EventId))
                            {
                                continue;
                            }
                        }
                    }
                    // Contestants and winnings are fetched again for each configuration that
                    // passes the rule, because each event has its own winnings.
                    var contestants = ContestantService.GetContestantsAtRodeo(ActiveRodeo);
                    var additionwinnings =
                        await ConfigurationService.GetAdditionalWinningsForRodeoEventAsync(ActiveRodeo.RodeoId,
                                                                                           ec.Event.EventId);
                    // A new default of zero drops this event's entries from the local list and
                    // calls RemoveAddedWinnings for the rodeo and event; in this case nothing is
                    // saved through UpdateAddedWinnings.
                    if (SelectedRodeoEvent.DefaultAppearanceFee == 0)
                    {
                        additionwinnings.RemoveAll(x => x.EventId == ec.Event.EventId);
                        await ConfigurationService.RemoveAddedWinnings(ActiveRodeo.RodeoId, ec.Event.EventId);
                    }
                    else
                    {
                        // Only contestants entered in this event by Code and without a turnout are
                        // handled. Example: old default 100, new 150: a contestant holding 100
                        // moves to 150, one holding a custom 200 keeps it, and one with no row
                        // gets a new AppearanceFee row of 150.
                        foreach (var contestant in contestants.Where(x => x.ContestantEventList.Any(y => y.Code == ec.Event.Code)))
                        {
                            if (!contestant.HasTurnout)
                            {
                                var dmAppF =
                                    additionwinnings.Where(a => a.MemberId == contestant.Contestant.MemberId)
                                                    .FirstOrDefault();
                                // The comparison uses ec.DefaultAppearanceFee, which still holds
                                // the old default because it is replaced only after this loop.
                                if (dmAppF != null && dmAppF.Amount == ec.DefaultAppearanceFee)
                                {
                                    dmAppF.Amount = SelectedRodeoEvent.DefaultAppearanceFee;
                                }

                                if (dmAppF == null)
                                {
                                    additionwinnings.Add(new AddedWinnings
                                    {
                                        AddedWinningsTypeId = AddedWinningsType.AppearanceFee,
                                        Amount = SelectedRodeoEvent.DefaultAppearanceFee,
                                        EventId = ec.Event.EventId,
                                        MemberId = contestant.Contestant.MemberId,
                                        RodeoId = ActiveRodeo.RodeoId
                                    });
                                }
                            }
                        }

                        // The whole list is saved, including rows that were not changed.
                        await ConfigurationService.UpdateAddedWinnings(additionwinnings);

                        // Uses the flag from the last CheckAppearanceFees run for the primary
                        // event; this message appears once for each configuration updated here.
                        if (HasOverridenAppearanceFees)
                        {
                            ShowMessage(String.Format("There are {0} contestants with custom amounts.  Check to ensure they are still correct.", _uniqueAppearanceFees));
                        }
                    }
                    ec.DefaultAppearanceFee = SelectedRodeoEvent.DefaultAppearanceFee;
                    changed = true;
                }
            }

            // Each remaining block follows one pattern: log the old and new value, mark the result
            // as changed, and copy the new value into the configurations chosen by the shared
            // group rule.
            if (SelectedRodeoEvent.DeductionPercent != _originalEvtConfig.DeductionPercent)
            {
                changed = true;
                LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION,
                                            $"Deduction % Changed: {_originalEvtConfig.DeductionPercent} to {SelectedRodeoEvent.DeductionPercent}",
                                            ActiveRodeoID.Value);
                foreach (var ec in _originalAllEvtConfigs)
                {
                    if (ec.EventId != _originalEvtConfig.EventId)
                    {
                        if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(ec.EventId))
                        {
                            continue;
                        }
                        else
                        {
                            if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(
                                    _originalEvtConfig.EventId))
                            {
                                continue;
                            }
                        }
                    }
                    ec.DeductionPercent = SelectedRodeoEvent.DeductionPercent;
                }
            }

            if (SelectedRodeoEvent.CommitteePurse != _originalEvtConfig.CommitteePurse)
            {
                LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION,
                                            $"Committee Purse Changed: {_originalEvtConfig.CommitteePurse} to {SelectedRodeoEvent.CommitteePurse}",
                                            ActiveRodeoID.Value);
                changed = true;
                foreach (var ec in _originalAllEvtConfigs)
                {
                    if (ec.EventId != _originalEvtConfig.EventId)
                    {
                        if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(ec.EventId))
                        {
                            continue;
                        }
                        else
                        {
                            if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(
                                    _originalEvtConfig.EventId))
                            {
                                continue;
                            }
                        }
                    }
                    ec.CommitteePurse = SelectedRodeoEvent.CommitteePurse;
                }
            }

            if (SelectedRodeoEvent.SponsorPurse != _originalEvtConfig.SponsorPurse)
            {
                LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION,
                                            $"Sponsor Purse Changed: {_originalEvtConfig.SponsorPurse} to {SelectedRodeoEvent.SponsorPurse}",
                                            ActiveRodeoID.Value);
                changed = true;
                foreach (var ec in _originalAllEvtConfigs)
                {
                    if (ec.EventId != _originalEvtConfig.EventId)
                    {
                        if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(ec.EventId))
                        {
                            continue;
                        }
                        else
                        {
                            if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(
                                    _originalEvtConfig.EventId))
                            {
                                continue;
                            }
                        }
                    }
                    ec.SponsorPurse = SelectedRodeoEvent.SponsorPurse;
                }
            }

            if (SelectedRodeoEvent.FinalsAmount != _originalEvtConfig.FinalsAmount)
            {
                LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION,
                                            $"Finals Amount Changed: {_originalEvtConfig.FinalsAmount} to {SelectedRodeoEvent.FinalsAmount}",
                                            ActiveRodeoID.Value);
                changed = true;
                foreach (var ec in _originalAllEvtConfigs)
                {
                    if (ec.EventId != _originalEvtConfig.EventId)
                    {
                        if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(ec.EventId))
                        {
                            continue;
                        }
                        else
                        {
                            if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(
                                    _originalEvtConfig.EventId))
                            {
                                continue;
                            }
                        }
                    }
                    ec.FinalsAmount = SelectedRodeoEvent.FinalsAmount;
                }
            }

            if (SelectedRodeoEvent.FinalsPayoutFactor != _originalEvtConfig.FinalsPayoutFactor)
            {
                LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION,
                                            $"Finals Payout Factor Changed: {_originalEvtConfig.FinalsPayoutFactor} to {SelectedRodeoEvent.FinalsPayoutFactor}",
                                            ActiveRodeoID.Value);
                changed = true;
                foreach (var ec in _originalAllEvtConfigs)
                {
                    if (ec.EventId != _originalEvtConfig.EventId)
                    {
                        if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(ec.EventId))
                        {
                            continue;
                        }
                        else
                        {
                            if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(
                                    _originalEvtConfig.EventId))
                            {
                                continue;
                            }
                        }
                    }
                    ec.FinalsPayoutFactor = SelectedRodeoEvent.FinalsPayoutFactor;
                }
            }

            if (SelectedRodeoEvent.AdditionalCompensation != _originalEvtConfig.AdditionalCompensation)
            {
                LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION,
                                            $"Additional Compensation Changed: {_originalEvtConfig.AdditionalCompensation} to {SelectedRodeoEvent.AdditionalCompensation}",
                                            ActiveRodeoID.Value);
                changed = true;
                foreach (var ec in _originalAllEvtConfigs)
                {
                    if (ec.EventId != _originalEvtConfig.EventId)
                    {
                        if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(ec.EventId))
                        {
                            continue;
                        }
                        else
                        {
                            if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(
                                    _originalEvtConfig.EventId))
                            {
                                continue;
                            }
                        }
                    }
                    ec.AdditionalCompensation = SelectedRodeoEvent.AdditionalCompensation;
                }
            }


            if (SelectedRodeoEvent.IncludeInWinnings != _originalEvtConfig.IncludeInWinnings)
            {
                LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION,
                                            $"Committee Day Money Purse Changed: {_originalEvtConfig.IncludeInWinnings.ToString()} to {SelectedRodeoEvent.IncludeInWinnings.ToString()}",
                                            ActiveRodeoID.Value);
                changed = true;
                foreach (var ec in _originalAllEvtConfigs)
                {
                    if (ec.EventId != _originalEvtConfig.EventId)
                    {
                        if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(ec.EventId))
                        {
                            continue;
                        }
                        else
                        {
                            if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(
                                    _originalEvtConfig.EventId))
                            {
                                continue;
                            }
                        }
                    }
                    ec.IncludeInWinnings = SelectedRodeoEvent.IncludeInWinnings;
                }
            }


            if (SelectedRodeoEvent.ShootOutAmount != _originalEvtConfig.ShootOutAmount)
            {
                LoggerService.Instance.Info(LogTaskType.FINANCIALCONFIGURATION,
                                            $"Shootout Amount Changed: {_originalEvtConfig.ShootOutAmount} to {SelectedRodeoEvent.ShootOutAmount}",
                                            ActiveRodeoID.Value);
                changed = true;
                
                foreach (var ec in _originalAllEvtConfigs)
                {
                    if (ec.EventId != _originalEvtConfig.EventId)
                    {
                        if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(ec.EventId))
                        {
                            continue;
                        }
                        else
                        {
                            if (!new List<EventIds> { EventIds.ModifiedTallyHighPointWinners, EventIds.ModifiedTallyMoneyWon, EventIds.Average }.Contains(
                                    _originalEvtConfig.EventId))
                            {
                                continue;
                            }
                        }
                    }
                    ec.ShootOutAmount = SelectedRodeoEvent.ShootOutAmount;
                }
            }

            return changed;
        }

        /// <summary>
        /// Saves nothing; the unsaved model is replaced the next time RefreshData runs.
        /// </summary>
        public void CancelButton()
        {
            GoHome();
        }

        /// <summary>
        /// Reloads for the event carried by the message, not for ActiveEventSelection. The refresh
        /// is started without being awaited, so Handle returns at once, and the empty continuation
        /// does nothing with the result.
        /// </summary>
        public void Handle(EventCompetitionChangedEvent message)
        {
            var eventComp = message.Payload;
            RefreshData(eventComp.RodeoEvent).ContinueWith(callback => { });
        }
    }
}
