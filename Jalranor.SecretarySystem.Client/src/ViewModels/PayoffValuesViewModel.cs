/*
 * Lets the user view and edit payoff override rules for the active rodeo's selected event, in
 * three groups. Master rules are chosen by go count and finals, place rules by number of places
 * and finals, and percentage rules by qualified rides and actual place. When an
 * EventCompetitionChangedEvent arrives, the three rule lists are loaded from IPayoffService for
 * the first selected event configuration. Loading sets the selector properties from each list's
 * first record, and every selector setter then re-picks the single matching rule. UpdateButton
 * writes all three lists back once per selected event configuration and then publishes
 * UpdateStoredPayoffDataModel.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Implementing IHandleWithTask means Handle is awaited for each EventCompetitionChangedEvent
    /// once the constructor has subscribed this instance.
    /// </summary>
    public class PayoffValuesViewModel : ViewModelBase, IHandleWithTask<EventCompetitionChangedEvent>
    {
        #region Variables
        /// <summary>
        /// Shared selection view model; SelectedEventConfigurations is derived from its
        /// SelectedRodeoEvent, so replacing it also raises that property's change.
        /// </summary>
        EventCompetitionSelectionViewModel _eventCompetitionSelection;
        /// <summary>
        /// Holds the values 1 through QualifiedRides and is rebuilt by SetActualPlaces whenever
        /// QualifiedRides changes.
        /// </summary>
        ObservableCollection<int> _actualPlaceCollection;
        /// <summary>
        /// _selectedGo with _masterFinals picks RulePayoffMaster, _placesFinals with _numberPlaces
        /// picks RulePayoffPlace, and _qualifiedRides with _actualPlace picks RulePayoffPercentage.
        /// </summary>
        int _selectedGo;
        bool _masterFinals;
        bool _placesFinals;
        int _numberPlaces;
        int _qualifiedRides;
        int _actualPlace;
        /// <summary>
        /// Assigned only by the injecting constructor, so it stays null for an instance built with
        /// the design-time constructor.
        /// </summary>
        IPayoffService PayoffService { get; set; }
        /// <summary>
        /// Each of these three holds the first rule matching the current selectors, or null when
        /// FirstOrDefault finds none.
        /// </summary>
        RuleSetPayoffMasterOverride _rulePayoffMaster;
        RuleSetPayoffPercentageOverride _rulePayoffPercentage;
        RuleSetPayoffPlacesOverride _rulePayoffPlace;
        /// <summary>
        /// Replaced with a fresh collection on each place-data load; Delete removes rows from
        /// whichever instance is current.
        /// </summary>
        BindableCollection<RuleSetPayoffPlacesOverride> _ruleSetPayoffPlaces;
        RuleSetPayoffPlacesOverride _selectedItem;
        #endregion

        #region ViewModel
        /// <summary>
        /// Payoff Values View Model for design-time
        /// </summary>
        public PayoffValuesViewModel()
        {
        }

        /// <summary>
        /// Class Constructor
        /// </summary>
        public PayoffValuesViewModel(IPayoffService payoffService)
        {
            PayoffService = payoffService;
            // The selection view model is resolved from the container, and its three display flags
            // are set before this instance subscribes to events.
            EventCompetitionSelection = IoC.Get<EventCompetitionSelectionViewModel>();
            EventCompetitionSelection.ShowSection = false;
            EventCompetitionSelection.HideGos = true;
            EventCompetitionSelection.HideCompetitions = true;
            // Without this subscription Handle never runs, so none of the three load methods would
            // be called.
            EventAggregator.Subscribe(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or Sets the Event Competition Selection
        /// </summary>
        public EventCompetitionSelectionViewModel EventCompetitionSelection
        {
            get { return _eventCompetitionSelection; }
            set
            {
                _eventCompetitionSelection = value;
                NotifyOfPropertyChange(() => EventCompetitionSelection);
                NotifyOfPropertyChange(() => SelectedEventConfigurations);
            }
        }

        /// <summary>
        /// Gets or Sets the Actual Place Collection
        /// </summary>
        public ObservableCollection<int> ActualPlaceCollection
        {
            get { return _actualPlaceCollection; }
            set
            {
                _actualPlaceCollection = value;
                NotifyOfPropertyChange(() => ActualPlaceCollection);
            }
        }

        /// <summary>
        /// Gets the Selected Event Configurations
        /// </summary>
        public List<EventConfiguration> SelectedEventConfigurations
        {
            get
            {
                // Yields an empty list rather than null when there is no selection or no events,
                // so callers' Count checks handle the empty case.
                EventSelectionModel selectedRodeoEvent = EventCompetitionSelection?.SelectedRodeoEvent;
                var result = selectedRodeoEvent?.Events;
                if (result == null)
                    result = new List<EventConfiguration>();
                return result;
            }
        }

        /// <summary>
        /// Gets or Sets the Go Count
        /// </summary>
        public int SelectedGo
        {
            get { return _selectedGo; }
            set
            {
                _selectedGo = value;
                // The value is stored before the lookup runs, so UpdatePayoffMaster sees the new
                // go count together with the current MasterFinals.
                UpdatePayoffMaster();
                NotifyOfPropertyChange(() => SelectedGo);
            }
        }

        /// <summary>
        /// Gets or Sets the Master Finals
        /// </summary>
        public bool MasterFinals
        {
            get { return _masterFinals; }
            set
            {
                _masterFinals = value;
                UpdatePayoffMaster();
                NotifyOfPropertyChange(() => MasterFinals);
            }
        }

        /// <summary>
        /// Gets or Sets the Finals
        /// </summary>
        public bool PlacesFinals
        {
            get { return _placesFinals ; }
            set
            {
                _placesFinals = value ;
                // The same store-then-lookup order as SelectedGo, here re-picking RulePayoffPlace
                // with the new finals flag and current NumberPlaces.
                UpdatePayoffPlaces();
                NotifyOfPropertyChange(() => PlacesFinals);
            }
        }

        /// <summary>
        /// Gets or Sets the Number of Places
        /// </summary>
        public int NumberPlaces
        {
            get { return  _numberPlaces; }
            set
            {
                _numberPlaces = value;
                UpdatePayoffPlaces();
                NotifyOfPropertyChange(() => NumberPlaces);
            }
        }

        /// <summary>
        /// Gets or Sets the Qualified Rides
        /// </summary>
        public int QualifiedRides
        {
            get { return _qualifiedRides; }
            set
            {
                _qualifiedRides = value;
                // The lookup runs with the old ActualPlace; SetActualPlaces then rebuilds the
                // choices, e.g. QualifiedRides = 3 gives 1, 2, 3.
                UpdatePayoffPercentages();
                SetActualPlaces();
                NotifyOfPropertyChange(() => QualifiedRides);
            }
        }

        /// <summary>
        /// Gets or Sets the Actual Place
        /// </summary>
        public int ActualPlace
        {
            get { return _actualPlace; }
            set
            {
                _actualPlace = value;
                // Re-picks the percentage rule using the new place and the current QualifiedRides.
                UpdatePayoffPercentages();
                NotifyOfPropertyChange(() => ActualPlace);
            }
        }

        /// <summary>
        /// Gets or Sets the Rule Set Payoff Master
        /// </summary>
        public RuleSetPayoffMasterOverride RulePayoffMaster
        {
            get { return _rulePayoffMaster; }
            set
            {
                _rulePayoffMaster = value;
                NotifyOfPropertyChange(() => RulePayoffMaster);
            }
        }

        /// <summary>
        /// Gets or Sets the Rule Set Payoff Masters
        /// </summary>
        public List<RuleSetPayoffMasterOverride> RuleSetPayoffMasters { get; set; }

        /// <summary>
        /// Gets or Sets the Rule Set Payoff Percentage
        /// </summary>
        public RuleSetPayoffPercentageOverride RulePayoffPercentage
        {
            get { return _rulePayoffPercentage; }
            set
            {
                _rulePayoffPercentage = value;
                NotifyOfPropertyChange(() => RulePayoffPercentage);
            }
        }

        /// <summary>
        /// Gets or Sets the Rule Set Payoff Percentages
        /// </summary>
        public List<RuleSetPayoffPercentageOverride> RuleSetPayoffPercentages { get; set; }

        /// <summary>
        /// Gets or Sets the Rule Set Payoff Place
        /// </summary>
        public RuleSetPayoffPlacesOverride RulePayoffPlace
        {
            get { return _rulePayoffPlace; }
            set
            {
                _rulePayoffPlace = value;
                NotifyOfPropertyChange(() => RulePayoffPlace);
            }
        }

        /// <summary>
        /// Gets or Sets the Rule Set Payoff Places
        /// </summary>
        public BindableCollection<RuleSetPayoffPlacesOverride> RuleSetPayoffPlaces
        {
            get { return _ruleSetPayoffPlaces; }
            set
            {
                _ruleSetPayoffPlaces = value;
                NotifyOfPropertyChange(() => RuleSetPayoffPlaces);
            }
        }

        /// <summary>
        /// Gets or Sets the Selected Item
        /// </summary>
        public RuleSetPayoffPlacesOverride SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange(() => SelectedItem);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Load Data from DataBase
        /// </summary>
        public async Task LoadData()
        {
            // The active rodeo is fetched only when its id is zero or null or the rodeo itself is
            // missing; otherwise the cached one is reused.
            if (ActiveRodeoID == 0 || ActiveRodeoID == null || ActiveRodeo == null)
                await GetActiveRodeo();
            LogTaskType logTasktype = LogTaskType.PayoutOverride;
            LoggerService.Instance.Info(logTasktype, "Retrieved Event Configuration",
              "PayoffValuesViewModel", "", "", "");
        }

        /// <summary>
        /// Close button 
        /// </summary>
        public void CloseButton()
        {
            // Navigates back to the financial configuration view without saving.
            ChangeView<FinancialConfigurationViewModel>();
        }

        /// <summary>
        /// Update button 
        /// </summary>
        public async Task UpdateButton()
        {
            try
            {
                // With no event selected, a warning is shown and nothing is saved or published.
                if (SelectedEventConfigurations == null || SelectedEventConfigurations.Count() <= 0)
                {
                    AddMessage(MessageType.Warning, "No Event Selected", "");
                    return;
                }

                // The same in-memory lists are saved once per selected configuration; before each
                // save, if the first record's EventId differs, every record is restamped. With
                // configurations A and B and lists loaded for A, the first pass saves them as A
                // and the second restamps and saves them as B, leaving them stamped B.
                foreach (var ec in SelectedEventConfigurations)
                {
                    if (ec.EventId != RuleSetPayoffMasters[0].EventId)
                    {
                        RuleSetPayoffMasters.ForEach(p =>
                        {
                            p.EventId = ec.EventId;
                        });
                    }
                    await PayoffService.SavePayoffMasterOverride(RuleSetPayoffMasters);

                    if (ec.EventId != RuleSetPayoffPercentages[0].EventId)
                    {
                        RuleSetPayoffPercentages.ForEach(p =>
                        {
                            p.EventId = ec.EventId;
                        });
                    }
                    await PayoffService.SavePayoffPercentageOverride(RuleSetPayoffPercentages);

                    if (ec.EventId != RuleSetPayoffPlaces[0].EventId)
                    {
                        RuleSetPayoffPlaces.ToList().ForEach(p =>
                        {
                            p.EventId = ec.EventId;
                        });
                    }
                    // Place overrides are saved together with this configuration's go count, the
                    // rodeo id and the rodeo type, which falls back to Standard when unset.
                    await PayoffService.SavePayoffPlaceOverride(RuleSetPayoffPlaces.ToList(),
                        ec.GoCount, RodeoId, ActiveRodeo.RodeoTypeId ?? RodeoTypeIds.Standard);
                }

                LoggerService.Instance.Info("Updated Payoff Values", null);

                // Reloads the place rows so the grid reflects what the service now holds.
                LoadPayoffPlaceData();
            }
            catch (Exception ex)
            {
                // Any failure from the saves is logged and shown as a warning, and the early
                // return skips the publish below.
                LoggerService.Instance.Error(ex, "Error in Update Payoff Values", null);
                AddMessage(MessageType.Warning, "Error in Update Payoff Values", "");
                return;
            }
            // This is published only when the save did not throw, so listeners refresh stored
            // payoff data after the update went through.
            EventAggregator.PublishOnUIThread(new UpdateStoredPayoffDataModel(ActiveRodeo.RodeoId, EventIds.Unknown));
        }

        /// <summary>
        /// Delete selected payoff value 
        /// </summary>
        /// <param name="row"></param>
        public async Task Delete(RuleSetPayoffPlacesOverride row)
        {
            // Only rows with a positive id exist in the store and need confirmation plus a service
            // delete; rows without one are simply removed from the list.
            if (row.RuleSetPayoffPlacesId > 0)
            {
                // Answering No cancels the whole delete, including removing the row from the list.
                if (MessageBox.Show("Are you sure you want to delete this item?", "Confirm Delete", MessageBoxButtons.YesNo) == DialogResult.No)
                    return;

                LoggerService.Instance.Info(LogTaskType.PayoutOverride, "Payoff Place Override Deleted", row);

                await PayoffService.DeletePayoffPlaceOverride(row.RuleSetPayoffPlacesId);
                AddMessage(MessageType.Success, "Payoff Place Override Deleted", "");
                LoadPayoffPlaceData();
            }
            RuleSetPayoffPlaces.Remove(row);
        }

        void UpdatePayoffMaster()
        {
            // Returns the first master rule whose Finals and GoCount equal the current selectors,
            // or null.
            RulePayoffMaster = RuleSetPayoffMasters.Where(x => x.Finals == MasterFinals && x.GoCount == SelectedGo).FirstOrDefault();
        }

        async Task LoadPayoffMasterData()
        {
            if (SelectedEventConfigurations == null || SelectedEventConfigurations.Count() <= 0)
            {
                return;
            }
            else
            {
                // Only the first selected configuration's EventId is used to load; the service is
                // queried with the rodeo type, defaulting to Standard, and the active rodeo id.
                EventIds eventId = SelectedEventConfigurations[0].EventId;
                RuleSetPayoffMasters = await PayoffService.GetAllPayoffMasterRecords(eventId,
                            ActiveRodeo.RodeoTypeId ?? RodeoTypeIds.Standard, ActiveRodeoID.Value);
                if (RuleSetPayoffMasters != null && RuleSetPayoffMasters.Count() > 0)
                {
                    // SelectedGo triggers a lookup with the old finals flag; setting MasterFinals
                    // then looks up again with both values from record 0, so RulePayoffMaster ends
                    // as record 0.
                    SelectedGo = RuleSetPayoffMasters[0].GoCount;
                    MasterFinals = RuleSetPayoffMasters[0].Finals;
                }
            }


            LogTaskType logTaskType = LogTaskType.PayoutOverride;
            // Logs the master rule picked by the selector setters above.
            LoggerService.Instance.Info(logTaskType, "Retrieved Payoff Master Data", "Payoff Values View Model", "", 
                RulePayoffMaster, "");
        }

        async Task LoadPayoffPlaceData()
        {
            if (SelectedEventConfigurations == null || SelectedEventConfigurations.Count() <= 0)
            {
                return;
            }
            else
            {
                EventIds eventId = SelectedEventConfigurations[0].EventId;
                // A new collection is assigned through the setter so bindings are notified before
                // the service results are added.
                RuleSetPayoffPlaces = new BindableCollection<RuleSetPayoffPlacesOverride>();
                RuleSetPayoffPlaces.AddRange(await PayoffService.GetAllPayoffPlacesRecords(eventId,
                ActiveRodeo.RodeoTypeId ?? RodeoTypeIds.Standard, ActiveRodeoID.Value));

                if (RuleSetPayoffPlaces != null && RuleSetPayoffPlaces.Count() > 0)
                {
                    // As with the master data, setting NumberPlaces and then PlacesFinals from
                    // record 0 leaves RulePayoffPlace as record 0.
                    NumberPlaces = RuleSetPayoffPlaces[0].NumberPlaces;
                    PlacesFinals = RuleSetPayoffPlaces[0].HasFinals;
                }
            }
                        
            LogTaskType logTaskType = LogTaskType.PayoutOverride;
            LoggerService.Instance.Info(logTaskType, "Retrieved Payoff Place Data", "Payoff Values View Model", "", 
                RulePayoffPlace, "");
        }

        void UpdatePayoffPlaces()
        {
            // Picks the first place rule whose HasFinals and NumberPlaces match the selectors, or
            // null.
            RulePayoffPlace = RuleSetPayoffPlaces.Where(x => x.HasFinals == PlacesFinals && x.NumberPlaces == NumberPlaces).FirstOrDefault();
        }

        void UpdatePayoffPercentages()
        {
            // A percentage rule's NumberPlaces is compared with QualifiedRides, and its
            // ActualPlace with the selected place.
            RulePayoffPercentage = RuleSetPayoffPercentages.Where(x => x.ActualPlace == ActualPlace && x.NumberPlaces == QualifiedRides).FirstOrDefault();
        }

        async Task LoadPayoffPercentageData()
        {
            if (SelectedEventConfigurations == null || SelectedEventConfigurations.Count() <= 0)
            {
                return;
            }
            else
            {
                EventIds eventId = SelectedEventConfigurations[0].EventId;
                RuleSetPayoffPercentages = await PayoffService.GetAllPayoffPercentageRecords(eventId,
                            ActiveRodeo.RodeoTypeId ?? RodeoTypeIds.Standard, ActiveRodeoID.Value);

                if (RuleSetPayoffPercentages != null && RuleSetPayoffPercentages.Count() > 0)
                {
                    // Setting QualifiedRides also rebuilds ActualPlaceCollection; after
                    // ActualPlace is set, RulePayoffPercentage is record 0.
                    QualifiedRides = RuleSetPayoffPercentages[0].NumberPlaces;
                    ActualPlace = RuleSetPayoffPercentages[0].ActualPlace;
                }
            }

            LogTaskType logTaskType = LogTaskType.PayoutOverride;
            LoggerService.Instance.Info(logTaskType, "Retrieved Payoff Percentage Data", "Payoff Values View Model", "", 
                RulePayoffPercentage, "");
        }

        void SetActualPlaces()
        {
            var values = new List<int>();
            
            // Builds 1 through QualifiedRides inclusive; zero or a negative count gives an empty
            // collection.
            for (int i = 1; i <= QualifiedRides; i++)
            {
                values.Add(i);
            }

            ActualPlaceCollection = new ObservableCollection<int>(values);
        }

        public async Task Handle(EventCompetitionChangedEvent message)
        {
              // The message's content is not read; loading happens only when a rodeo event is
              // currently selected.
              if (EventCompetitionSelection != null && EventCompetitionSelection.SelectedRodeoEvent != null)
            {
                // Raised first so views bound to the selected configurations refresh before the
                // rule data loads.
                NotifyOfPropertyChange(() => SelectedEventConfigurations);
                // The three loads are awaited one after another, master data first, then places,
                // then percentages.
                await LoadPayoffMasterData();
                await LoadPayoffPlaceData();
                await LoadPayoffPercentageData();
            }
        }
    }
    #endregion
}
