/*
 * Lets the user edit the configuration of the events picked in a shared selection control, shows
 * that event's competition events (go rounds) in a grid, and saves both. LoadData loads the
 * selection control first and then runs UpdateData, which takes the first selected configuration
 * as the one being edited, rebuilds the go type list and reloads the grid. Handle reruns
 * UpdateData when the aggregator reports a selection change. UpdateBtn checks the grid, saves each
 * primary competition event and its child rows, then copies the edited configuration onto every
 * selected configuration and saves each one. CEButton opens a competition picker and creates
 * competition events for each chosen competition and each selected event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Client.Models;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Implementing IHandleWithTask lets the event aggregator deliver EventCompetitionChangedEvent
    /// to Handle; the subscription is made in the injecting constructor.
    /// </summary>
    public class EventConfigurationViewModel : ViewModelBase, 
        Caliburn.Micro.IHandleWithTask<EventCompetitionChangedEvent>
    {
        /// <summary>
        /// Backs SelectedRodeoEvent; after UpdateData it holds the first entry of
        /// SelectedEventConfigurations, or null when there is none.
        /// </summary>
        private EventConfiguration _selectedItem;
        private EventCompetitionSelectionViewModel _eventCompetitionSelection;
        /// <summary>
        /// Holds the rows from the last GetCompetitionEvents call, kept only for section number 0
        /// and sorted by competition start date.
        /// </summary>
        private List<CompetitionEvent> _listCompEvents;
        private ObservableCollection<CompetitionEventListItem> _competitionEventList;
        /// <summary>
        /// Fallback value for WildCardChecked when no event is selected; while an event is
        /// selected, every read overwrites it from HasWildCard.
        /// </summary>
        private bool _wildCardChecked;

        /// <summary>
        /// Sets no services and no selection control; only the constructor below wires those and
        /// subscribes to the aggregator.
        /// </summary>
        public EventConfigurationViewModel()
        {

        }

        /// <summary>
        /// The selection control comes from the IoC container rather than being injected, and its
        /// section, go, competition and label parts are hidden so that only the event choice stays
        /// visible.
        /// </summary>
        public EventConfigurationViewModel(
            IEventConfigurationService configurationService,
            IEventService eventService,
            ICompetitionEventService competitionEventService,
            Caliburn.Micro.IWindowManager windowManager)
        {
            ConfigurationService = configurationService;
            EventService = eventService;
            CompetitionEventService = competitionEventService;
            WindowManager = windowManager;
            Title = "Event Configuration";
            EventCompetitionSelection = Caliburn.Micro.IoC.Get<EventCompetitionSelectionViewModel>();
            EventCompetitionSelection.ShowSection = false;
            EventCompetitionSelection.HideGos = true;
            EventCompetitionSelection.HideCompetitions = true;
            EventCompetitionSelection.HideLabels = true;
            // Created once here; GetGoTypes clears and refills this same instance instead of
            // replacing it, so bindings to the get-only property stay attached.
            GoTypes = new ObservableCollection<SelectionModelBase<GoType>>();
            EventAggregator.Subscribe(this);
        }

        /// <summary>
        /// Returns this view model itself.
        /// </summary>
        public Caliburn.Micro.IViewAware ParentScreen
        {
            get { return this; }
        }

        public string CurrentItemElementNameToFocus
        {
            get { return ""; }
        }

        private Caliburn.Micro.IWindowManager WindowManager { get; }

        private ICompetitionEventService CompetitionEventService { get; }

        public IEventConfigurationService ConfigurationService{ get ; set ; }

        public IEventService EventService { get; set; }

        public EventConfiguration SelectedRodeoEvent
        { 
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(nameof(SelectedRodeoEvent));
            }
        }

        /// <summary>
        /// SelectedEventConfigurations is also raised because that list is read straight from the
        /// selection control.
        /// </summary>
        public EventCompetitionSelectionViewModel EventCompetitionSelection
        {
            get => _eventCompetitionSelection;
            set
            {
                _eventCompetitionSelection = value;
                NotifyOfPropertyChange(nameof(EventCompetitionSelection));
                NotifyOfPropertyChange(() => SelectedEventConfigurations);
            }
        }

        public ObservableCollection<SelectionModelBase<GoType>> GoTypes { get; }

        /// <summary>
        /// WildcardVisible and WildCardChecked are raised as well, so the checkbox refreshes
        /// together with a newly loaded grid.
        /// </summary>
        public ObservableCollection<CompetitionEventListItem> CompetitionEventList
        {
            get => _competitionEventList;
            set
            {
                _competitionEventList = value;
                NotifyOfPropertyChange(nameof(CompetitionEventList));
                NotifyOfPropertyChange(() => WildcardVisible);
                NotifyOfPropertyChange(() => WildCardChecked);
            }
        }

        /// <summary>
        /// Requires SelectedRodeoEvent to be set, since its EventId is read unguarded; callers only
        /// run this once an event is selected. Assigning the result through CompetitionEventList
        /// raises the grid notifications.
        /// </summary>
        private async Task GetCompetitionEvents()
        {
            _listCompEvents = await CompetitionEventService.GetByEventRodeo(
                RodeoId,
                new List<EventIds> {SelectedRodeoEvent.EventId},
                true,
                true);

            // For example, rows for one competition and go with section numbers 0, 1 and 2 leave
            // only the section 0 row, which then becomes one grid item.
            _listCompEvents = _listCompEvents.Where(c => c.SectionNumber == 0).OrderBy(l => l.Competition.StartDate)
                .ToList();

            var newCEListItems = new List<CompetitionEventListItem>();

            foreach (var ce in _listCompEvents)
            {
                var newCEListItem = new CompetitionEventListItem();
                newCEListItem.PrimaryItem = ce;

                newCEListItem.ChildItems = _listCompEvents.Where(c =>
                    c.CompetitionId == ce.CompetitionId &&
                    c.GoNumber == ce.GoNumber &&
                    c.SectionNumber > 0).ToList();

                newCEListItems.Add(newCEListItem);
            }
            
            CompetitionEventList = new ObservableCollection<CompetitionEventListItem>(
                newCEListItems);
        }

        /// <summary>
        /// The getter re-reads HasWildCard on each call, so the checkbox follows the edited event
        /// after a selection change. The setter writes the value back into the configuration, where
        /// UpdateBtn later saves it.
        /// </summary>
        public bool WildCardChecked
        {
            get
            {
                if (SelectedRodeoEvent != null)
                {
                    _wildCardChecked = SelectedRodeoEvent.HasWildCard;
                }

                return _wildCardChecked;
            }
            set
            {
                _wildCardChecked = value;

                if (SelectedRodeoEvent != null)
                {
                    SelectedRodeoEvent.HasWildCard = value;
                }

                NotifyOfPropertyChange(() => WildCardChecked);
                NotifyOfPropertyChange(() => WildcardVisible);
            }
        }

        /// <summary>
        /// False when no event is selected.
        /// </summary>
        public bool WildcardVisible => 
            SelectedRodeoEvent != null ? SelectedRodeoEvent.HasWildCard : false;

        /// <summary>
        /// Reading this can change state: when the selection control has no event chosen, the first
        /// entry of its EventCollection is selected. If that collection is empty, FirstOrDefault
        /// gives null and a new empty list is returned instead of null.
        /// </summary>
        public List<EventConfiguration> SelectedEventConfigurations
        {
            get
            {
                var selection = EventCompetitionSelection?.SelectedRodeoEvent;

                if (selection == null && EventCompetitionSelection != null)
                {
                    EventCompetitionSelection.SelectedRodeoEvent = 
                        EventCompetitionSelection.EventCollection.FirstOrDefault();

                    selection = EventCompetitionSelection.SelectedRodeoEvent;
                }

                return selection?.Events ?? new List<EventConfiguration>();
            }
        }

        /// <summary>
        /// The selection control must load its events before UpdateData reads
        /// SelectedEventConfigurations from it.
        /// </summary>
        public async Task LoadData()
        {
            await EventCompetitionSelection.LoadInit();

            await UpdateData();
        }

        /// <summary>
        /// The active rodeo is fetched first when it is missing, because the log call reads
        /// ActiveRodeoID.Value.
        /// </summary>
        public async Task UpdateData()
        {
            if (ActiveRodeo == null)
            {
                await GetActiveRodeo();
            }

            LoggerService.Instance.Info(
                LogTaskType.RodeoConfig, 
                "Start Event Configuration", 
                ActiveRodeoID.Value
            );

            // Each read of SelectedEventConfigurations reruns its getter, including the
            // default-selection step.
            if(SelectedEventConfigurations != null && SelectedEventConfigurations.Count > 0)
            {
                SelectedRodeoEvent = SelectedEventConfigurations[0];
            }
            else
            {
                SelectedRodeoEvent = null;
            }

            GetGoTypes();
            
            var eventIds = SelectedEventConfigurations.Select(s => s.EventId).ToList();

            // With no selected event the grid gets an empty list, so rows from an earlier event
            // are cleared.
            if (SelectedRodeoEvent != null)
            {
                await GetCompetitionEvents();
            }
            else
            {
                CompetitionEventList = new ObservableCollection<CompetitionEventListItem>();
            }

            NotifyOfPropertyChange(() => CompetitionEventList);
        }

        /// <summary>
        /// Rebuilds the entries from the GoType enum through the shared helper, passing
        /// IsGoTypeEnabled for both predicates.
        /// </summary>
        private void GetGoTypes()
        {
            GoTypes.Clear();

            SelectionModelBase<GoType>.GetListForEnum(
                GoType.LongGo,
                goType => IsGoTypeEnabled(goType),
                goType => IsGoTypeEnabled(goType)).ForEach(x => GoTypes.Add(x));
        }

        /// <summary>
        /// Returns true for every value, so no go type is filtered out.
        /// </summary>
        private static bool IsGoTypeEnabled(GoType gotype)
        {
            // All go types are available as options
            return true;
        }

        public void PayoutOverrideButton()
        {
            ChangeView<PayoutOverrideListViewModel>();
        }

        public void PayoffPurseButton()
        {
            ChangeView<PayoffPurseViewModel>();
        }

        /// <summary>
        /// The performance list is resolved from the container and passed as an instance; the other
        /// navigation buttons pass only a type.
        /// </summary>
        public void EventPerfBtn()
        {
            var performanceListVM = Caliburn.Micro.IoC.Get<PerformanceListViewModel>();
            ChangeView(performanceListVM);
        }

        public void EventFlowButton()
        {
            ChangeView<RodeoEventFlowViewModel>();
        }

        /// <summary>
        /// Checks run in order and each failure shows a message box and returns before anything is
        /// stored. Saves then run one after another, so an exception logs and reports "Update
        /// Failed" while rows saved before it stay saved.
        /// </summary>
        public async void UpdateBtn()
        {
            //guard to verify that an event has been selected to save.
            if (SelectedRodeoEvent == null)
            {
               AddMessage(MessageType.Error,"No Event Selected.","");
               return;
            }

            try
            {
                //verify that a WildCard has been assigned if the WildCard option has been selected
                if (SelectedRodeoEvent.HasWildCard)
                {
                    // For example, HasWildCard set with grid rows typed only Long and Short stops
                    // the save here.
                    if (!CompetitionEventList.Where(c => c.PrimaryItem.GoType.Equals(GoType.WildCard)).Any())
                    {
                        System.Windows.MessageBox.Show("WildCard checkbox is selected but no WildCard rounds were selected in the grid.",
                            "WildCard Selection Error",System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Stop);
                        return;
                    }
                }

                //verify that Competition Events have been assigned Bracket IDs if the Use Brackets option has been selected.
                if (SelectedRodeoEvent.UseBrackets)
                {
                    // At least one row needs a BracketId above zero; rows with no bracket do not
                    // count.
                    if (!CompetitionEventList.Where(c => c.PrimaryItem.BracketId > 0).Any())
                    {
                        System.Windows.MessageBox.Show("Use Brackets checkbox is selected but no Bracket IDs were assigned in the grid.",
                            "Bracket Selection Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
                        return;
                    }
                }

                // Guard against Unknown GoType
               if (CompetitionEventList.Where(c => c.PrimaryItem.GoType.Equals(GoType.Unknown)).Any())
               {
                   System.Windows.MessageBox.Show("There is a competition event with an uknown go type.",
                           "Go Type Selection Error",System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Stop);
                   return;
               }

               // Guard Against Invalid Go Numbers
               if (CompetitionEventList.Where(c => c.PrimaryItem.GoNumber < 1).Any())
               {
                   System.Windows.MessageBox.Show("There is a competition event with an invalid go number.",
                       "Go Number Error",System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Stop);
                   return;
               }

               // Runs before the consistency check below, so with ShootOutRound 3 every go 3 row
               // becomes ShootOut and cannot fail that check by keeping its old type.
               foreach (var item in CompetitionEventList)
               {
                   if (SelectedRodeoEvent.ShootOutRound != null && SelectedRodeoEvent.ShootOutRound == item.PrimaryItem.GoNumber)
                   {
                       item.PrimaryItem.GoType = GoType.ShootOut;
                   }
               }

               // Rounds sharing a go number must share a go type; this is checked for all rows
               // before any row is stored.
               if (CompetitionEventList.Any(ce => CompetitionEventList.Any(
                   c => c.PrimaryItem.GoType != ce.PrimaryItem.GoType &&
                        c.PrimaryItem.GoNumber == ce.PrimaryItem.GoNumber)))
               {
                   // For example, two go 2 rows typed Long and Short fail; each row is compared
                   // with every other row.
                   System.Windows.MessageBox.Show("All performances in the same Go must have the same Go Type.",
                       "Go Type Error",System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Stop);
                   return;
               }

               // Update Event CEs
                foreach (var ce in CompetitionEventList)
                {
                    // The stored record is fetched by id so that its child competition events can
                    // be looked up before the primary row is saved.
                    var compEvent = await CompetitionEventService.GetCompetitionEvent(ce.PrimaryItem.CompetitionEventId);

                    var otherCompetitionEvents = CompetitionEventService.GetChildCompetitionEvents(RodeoId, compEvent);

                    if (SelectedRodeoEvent.ShootOutRound != null && SelectedRodeoEvent.ShootOutRound == ce.PrimaryItem.GoNumber)
                    {
                        ce.PrimaryItem.GoType = GoType.ShootOut;
                    }

                    // These flags are only ever set to true here, so a go type removed from the
                    // grid does not clear them in this loop.
                    if (ce.PrimaryItem.GoType == GoType.WildCard)
                    {
                        SelectedRodeoEvent.HasWildCard = true;
                    }

                    if (ce.PrimaryItem.GoType == GoType.Semi)
                    {
                        SelectedRodeoEvent.HasSemiFinal = true;
                    }

                    if (ce.PrimaryItem.GoType == GoType.Final)
                    {
                        SelectedRodeoEvent.HasFinal = true;
                    }

                    await CompetitionEventService.AddOrUpdateCompetitionEvent(ce.PrimaryItem);

                    foreach (var otherCompetitionEvent in otherCompetitionEvents)
                    {
                        // The primary row is skipped if it appears among the children; every other
                        // child takes the primary's go number, go type and bracket.
                        if (ce.PrimaryItem.CompetitionEventId !=
                            otherCompetitionEvent.CompetitionEventId)
                        {
                            otherCompetitionEvent.GoNumber = ce.PrimaryItem.GoNumber;
                            otherCompetitionEvent.GoType = ce.PrimaryItem.GoType;
                            otherCompetitionEvent.BracketId = ce.PrimaryItem.BracketId;

                            await CompetitionEventService.AddOrUpdateCompetitionEvent(otherCompetitionEvent);
                        }
                    }
                }

                // A zero override is turned into null before the copy below, so zero is saved as
                // no override.
                if (SelectedRodeoEvent.AveragePlacesOverride != null && 
                    SelectedRodeoEvent.AveragePlacesOverride.Equals(0))
                {
                    SelectedRodeoEvent.AveragePlacesOverride = null;
                    NotifyOfPropertyChange(() => SelectedRodeoEvent);
                }

                LoggerService.Instance.Info(
                    LogTaskType.RodeoConfig, 
                    "Updating Event Configuration", 
                    "EventConfigurationView",
                    string.Empty, SelectedRodeoEvent, string.Empty);

                // Update Event Configs
                foreach (var eventConfiguration in SelectedEventConfigurations)
                {
                    var eventId = eventConfiguration.EventId;
                    var eventZensavanId = eventConfiguration.ZensavanId;
                    var eventEventConfigId = eventConfiguration.EventConfigurationId;
                    // Copy overwrites the target wholesale, including its identity fields;
                    // EventId, ZensavanId and EventConfigurationId are read first and put back
                    // afterwards, so each linked event keeps its own keys while taking on every
                    // other setting of the selected event.
                    SelectedRodeoEvent.Copy(eventConfiguration, true);
                    eventConfiguration.EventId = eventId;
                    eventConfiguration.ZensavanId = eventZensavanId;
                    eventConfiguration.EventConfigurationId = eventEventConfigId;

                    await ConfigurationService.UpdateEventConfig(eventConfiguration);
                }

                // Only reached after every competition event and configuration has been saved.
                AddMessage(MessageType.Success,"Update Successful","");
            }
            catch(Exception ex)
            {
                LoggerService.Instance.Error(ex, "Unable to update configuration.");
                AddMessage(MessageType.Error,"Update Failed","");
            }
        }

        public void CloseBtn()
        {
            GoHome();
        }

        public void EventOverrideButton()
        {
            ChangeView<EventSelectionOverrideViewModel>();
        }

        /// <summary>
        /// Does nothing without a selected event. Competitions are taken only when the dialog
        /// returns true; cancel or a null result passes null, which CreateCompetitionEvents
        /// ignores.
        /// </summary>
        public async Task CEButton()
        {
            var selectedEvent = SelectedRodeoEvent;

            if (selectedEvent == null)
                return;

            var dialogContent = Caliburn.Micro.IoC.Get<CompetitionSelectViewModel>();
            dialogContent.SelectedRodeoEvent = selectedEvent.EventId;
            var dialogVM = Caliburn.Micro.IoC.Get<DialogViewModel>();
            dialogVM.Content = dialogContent;
            dialogVM.Title = "Competition Selection";
            dialogVM.ShowOkButton = true;
            dialogVM.ShowCancelButton = true;
            dialogVM.CancelButtonText = "Cancel";
            var result = WindowManager.ShowDialog(dialogVM);

            List<Competition> selectedCompetitions = null;
            if (result != null)
            {
                if (result == true)
                {
                    selectedCompetitions = dialogContent.SelectedCompetitions;
                }
            }
                        
            await CreateCompetitionEvents(selectedCompetitions);
        }

        /// <summary>
        /// Creates one row for each competition and each selected configuration; for example, 2
        /// competitions and 3 configurations give 6 saves. After each save that belongs to the
        /// edited event the grid is reloaded, once per competition in that example.
        /// </summary>
        private async Task CreateCompetitionEvents(List<Competition> comps)
        {
            if (comps == null || comps.Count <= 0) 
                return;

            LoggerService.Instance.Info(
                LogTaskType.RodeoConfig, 
                "Creating CompetitionEvent record(s)", 
                RodeoId,
                SelectedRodeoEvent);

            try
            {
            foreach (Competition c in comps)
            {
                foreach (EventConfiguration evt in SelectedEventConfigurations)
                {
                    var newEvent = new CompetitionEvent();
                    newEvent.CompetitionId = c.CompetitionId;
                    newEvent.EventId = evt.EventId;
                    newEvent.RodeoId = RodeoId;
                    // New rows start with no bracket; go number, go type and bracket are set later
                    // in the grid and stored by UpdateBtn.
                    newEvent.BracketId = null;

                    // The save is awaited before the reload, and any exception from either call
                    // is logged below.
                    await CompetitionEventService.AddOrUpdateCompetitionEvent(newEvent);
                    
                    if (newEvent.EventId == SelectedRodeoEvent.EventId)
                    {
                        await GetCompetitionEvents();
                    }
                } 
            }
            }
            catch (Exception ex)
            {
                LoggerService.Instance.Error(ex, "Unable to create competition events.");
                AddMessage(MessageType.Error,"Update Failed","");
            }
        }

        /// <summary>
        /// Ignores messages while the selection control has no event chosen, or when
        /// ChangedSelection is None; otherwise the list notification is raised and all data
        /// reloads.
        /// </summary>
        public async Task Handle(EventCompetitionChangedEvent message)
        {
            if (EventCompetitionSelection != null &&
                EventCompetitionSelection.SelectedRodeoEvent != null)
            {
                if (message.Payload.ChangedSelection !=
                    EventCompetitionSelectionType.None)
                {
                    NotifyOfPropertyChange(() => SelectedEventConfigurations);
                    await UpdateData();
                }
            }
        }
    }
}
