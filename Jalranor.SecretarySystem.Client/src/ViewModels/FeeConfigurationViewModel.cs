/*
 * Lets the user edit the fee amounts of one event at the current rodeo for a chosen group of
 * member types, and saves them through the fee configuration service. LoadDataAsync turns the
 * three member-type checkboxes into card types and card levels, fetches the stored configurations,
 * and picks one per fee code, creating an empty one when none matches. It then copies each amount
 * into a bound property while Loading is set, so the copy is not flagged as an edit. The amount
 * setters write through to their configuration and mark it changed on user edits. Save sends
 * changed or positive configurations, and an aggregator message about the selected event triggers
 * a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Events;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// Fee Configuration screen from where the user can configure fees.
    /// </summary>
    public class FeeConfigurationViewModel : ViewModelBase, IHandleWithTask<EventCompetitionChangedEvent>
    {
        #region Private Fields

        /// <summary>
        /// Each decimal field mirrors the Amount of its paired EventFeeConfiguration; the public
        /// setters below keep the two in step.
        /// </summary>
        private decimal _additionalAmount;
        private EventFeeConfiguration _additionalCompetitionFeeConfiguration;
        private bool _allMemberTypes;
        private decimal _dayMoneyAmount;
        private EventFeeConfiguration _dayMoneyFeeConfiguration;
        private decimal _entryFeeAmount;
        private EventFeeConfiguration _entryFeeConfiguration;
        private decimal _finalsFeeAmount;
        private EventFeeConfiguration _finalsFeeConfiguration;
        private decimal _insuranceAmount;
        private EventFeeConfiguration _insuranceFeeConfiguration;
        private decimal _mountMoneyAmount;
        private EventFeeConfiguration _mountMoneyFeeConfiguration;
        private bool _permitMemberTypes;
        private decimal _procomAmount;
        private EventFeeConfiguration _procomFeeConfiguration;
        private bool _regularMemberTypes;
        private EventIds _selectedEventId;
        private decimal _stockFeeAmount;
        private EventFeeConfiguration _stockFeeConfiguration;
        /// <summary>
        /// The four stock-fee options have no configuration of their own; they are read from and
        /// flagged on the entry fee configuration.
        /// </summary>
        private bool _stockFeeRefundable;
        private bool _stockFeeForShortGo;
        private decimal _stockFeeForShortGoAmount;
        private bool _stockFeeAppToggle;
        private EventFeeConfiguration _groundFeeConfiguration;
        private decimal _groundFeeAmount;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for FeeConfigurationViewModel object.
        /// </summary>
        public FeeConfigurationViewModel(IEventFeeConfigurationService eventFeeConfigurationService, ICompetitionEventService competitionEventService, IUserSettingService userSettingService, IContestantService contestantService, IEventConfigurationService eventConfigurationService)
        {
            Title = "Fee Configuration";
            EventFeeConfigurationService = eventFeeConfigurationService;
            EventConfigurationService = eventConfigurationService;
            UserSettingService = userSettingService;
            ContestantService = contestantService;
            CompetitionEventService = competitionEventService;
            // Subscribing registers this instance so Handle receives EventCompetitionChangedEvent
            // messages.
            EventAggregator.Subscribe(this);

            // The shared selection view model is resolved from IoC and limited to event choice:
            // section, gos and competitions are hidden.
            EventCompetitionSelection = IoC.Get<EventCompetitionSelectionViewModel>();
            EventCompetitionSelection.ShowSection = false;
            EventCompetitionSelection.HideGos = true;
            EventCompetitionSelection.HideCompetitions = true;
        }

        #endregion

        #region Public Properties

        private IEventFeeConfigurationService EventFeeConfigurationService { get; }
        private IEventConfigurationService EventConfigurationService { get; }
        public IUserSettingService UserSettingService { get; set; }
        public IContestantService ContestantService { get; set; }
        public EventCompetitionSelectionViewModel EventCompetitionSelection { get; set; }
        public ICompetitionEventService CompetitionEventService { get; set; }

        public EventIds SelectedEventId
        {
            get { return _selectedEventId; }
            set
            {
                // IsGB derives from this value, so its change notification is raised here as well.
                _selectedEventId = value;
                NotifyOfPropertyChange(() => SelectedEventId);
                NotifyOfPropertyChange(() => IsGB);
            }
        }

        /// <summary>
        /// True only for goat tying; the view can use it to show fee fields specific to that event,
        /// such as the ground fee.
        /// </summary>
        public bool IsGB => SelectedEventId == EventIds.GoatTying;

        public decimal EntryFeeAmount
        {
            get { return _entryFeeAmount; }

            // The setter dereferences EntryFeeConfiguration, so LoadDataAsync must have assigned
            // it before any amount is set.
            set
            {
                _entryFeeAmount = value;
                NotifyOfPropertyChange(() => EntryFeeAmount);
                // The comparison runs before the configuration's Amount is overwritten below.
                // Example: stored 25, user types 30, so the flag is set; typing 25 again does not
                // clear it, because only Save resets the flag.
                if (!Loading)
                {
                    if (EntryFeeConfiguration.Amount != value)
                    {
                        EntryFeeConfiguration.ConfigurationChanged = true;
                    }
                }

                EntryFeeConfiguration.Amount = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public decimal StockFeeAmount
        {
            get { return _stockFeeAmount; }

            // Same write-through and change flag as EntryFeeAmount, applied to the stock charge
            // configuration.
            set
            {
                _stockFeeAmount = value;
                NotifyOfPropertyChange(() => StockFeeAmount);
                if (!Loading)
                {
                    if (StockFeeConfiguration.Amount != value)
                    {
                        StockFeeConfiguration.ConfigurationChanged = true;
                    }
                }

                StockFeeConfiguration.Amount = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }
        
        public decimal GroundFeeAmount
        {
            get { return _groundFeeAmount; }

            // Same write-through pattern, applied to the configuration loaded under the
            // GBGroundFee code.
            set
            {
                _groundFeeAmount = value;
                NotifyOfPropertyChange(() => GroundFeeAmount);
                if (!Loading)
                {
                    if (GroundFeeConfiguration.Amount != value)
                    {
                        GroundFeeConfiguration.ConfigurationChanged = true;
                    }
                }

                GroundFeeConfiguration.Amount = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public decimal FinalsFeeAmount
        {
            get { return _finalsFeeAmount; }

            // Same write-through pattern, applied to the finals fee configuration.
            set
            {
                _finalsFeeAmount = value;
                NotifyOfPropertyChange(() => FinalsFeeAmount);
                if (!Loading)
                {
                    if (FinalsFeeConfiguration.Amount != value)
                    {
                        FinalsFeeConfiguration.ConfigurationChanged = true;
                    }
                }

                FinalsFeeConfiguration.Amount = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public decimal ProcomAmount
        {
            get { return _procomAmount; }

            // Same write-through pattern, applied to the configuration under the Procom fee code.
            set
            {
                _procomAmount = value;
                NotifyOfPropertyChange(() => ProcomAmount);
                if (!Loading)
                {
                    if (ProcomFeeConfiguration.Amount != value)
                    {
                        ProcomFeeConfiguration.ConfigurationChanged = true;
                    }
                }

                ProcomFeeConfiguration.Amount = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public decimal AdditionalAmount
        {
            get { return _additionalAmount; }

            // Same write-through pattern, applied to the additional competition fee configuration.
            set
            {
                _additionalAmount = value;
                NotifyOfPropertyChange(() => AdditionalAmount);
                if (!Loading)
                {
                    if (AdditionalCompetitionFeeConfiguration.Amount != value)
                    {
                        AdditionalCompetitionFeeConfiguration.ConfigurationChanged = true;
                    }
                }

                AdditionalCompetitionFeeConfiguration.Amount = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public decimal InsuranceAmount
        {
            get { return _insuranceAmount; }

            // Same write-through pattern, applied to the insurance fee configuration.
            set
            {
                _insuranceAmount = value;
                NotifyOfPropertyChange(() => InsuranceAmount);
                if (!Loading)
                {
                    if (InsuranceFeeConfiguration.Amount != value)
                    {
                        InsuranceFeeConfiguration.ConfigurationChanged = true;
                    }
                }

                InsuranceFeeConfiguration.Amount = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public decimal MountMoneyAmount
        {
            get { return _mountMoneyAmount; }

            // Same write-through pattern, applied to the mount money fee configuration.
            set
            {
                _mountMoneyAmount = value;
                NotifyOfPropertyChange(() => MountMoneyAmount);
                if (!Loading)
                {
                    if (MountMoneyFeeConfiguration.Amount != value)
                    {
                        MountMoneyFeeConfiguration.ConfigurationChanged = true;
                    }
                }

                MountMoneyFeeConfiguration.Amount = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        public decimal DayMoneyAmount
        {
            get { return _dayMoneyAmount; }

            // Same write-through pattern, applied to the day money configuration; Save treats that
            // fee code specially.
            set
            {
                _dayMoneyAmount = value;
                NotifyOfPropertyChange(() => DayMoneyAmount);
                if (!Loading)
                {
                    if (DayMoneyFeeConfiguration.Amount != value)
                    {
                        DayMoneyFeeConfiguration.ConfigurationChanged = true;
                    }
                }

                DayMoneyFeeConfiguration.Amount = value;
                NotifyOfPropertyChange(() => CanSave);
            }
        }

        /// <summary>
        /// The configuration properties are replaced as a whole by each load; the amount setters
        /// then change whichever instance is current.
        /// </summary>
        public EventFeeConfiguration EntryFeeConfiguration
        {
            get { return _entryFeeConfiguration; }
            set
            {
                _entryFeeConfiguration = value;
                NotifyOfPropertyChange(() => EntryFeeConfiguration);
            }
        }

        public EventFeeConfiguration StockFeeConfiguration
        {
            get { return _stockFeeConfiguration; }
            set
            {
                _stockFeeConfiguration = value;
                NotifyOfPropertyChange(() => StockFeeConfiguration);
            }
        }

        public EventFeeConfiguration GroundFeeConfiguration
        {
            get { return _groundFeeConfiguration; }
            set
            {
                _groundFeeConfiguration = value;
                NotifyOfPropertyChange(() => GroundFeeConfiguration);
            }
        }

        public EventFeeConfiguration FinalsFeeConfiguration
        {
            get { return _finalsFeeConfiguration; }
            set
            {
                _finalsFeeConfiguration = value;
                NotifyOfPropertyChange(() => FinalsFeeConfiguration);
            }
        }

        public EventFeeConfiguration ProcomFeeConfiguration
        {
            get { return _procomFeeConfiguration; }
            set
            {
                _procomFeeConfiguration = value;
                NotifyOfPropertyChange(() => ProcomFeeConfiguration);
            }
        }

        public EventFeeConfiguration AdditionalCompetitionFeeConfiguration
        {
            get { return _additionalCompetitionFeeConfiguration; }
            set
            {
                _additionalCompetitionFeeConfiguration = value;
                NotifyOfPropertyChange(() => AdditionalCompetitionFeeConfiguration);
            }
        }

        public EventFeeConfiguration InsuranceFeeConfiguration
        {
            get { return _insuranceFeeConfiguration; }
            set
            {
                _insuranceFeeConfiguration = value;
                NotifyOfPropertyChange(() => InsuranceFeeConfiguration);
            }
        }

        public EventFeeConfiguration MountMoneyFeeConfiguration
        {
            get { return _mountMoneyFeeConfiguration; }
            set
            {
                _mountMoneyFeeConfiguration = value;
                NotifyOfPropertyChange(() => MountMoneyFeeConfiguration);
            }
        }

        public EventFeeConfiguration DayMoneyFeeConfiguration
        {
            get { return _dayMoneyFeeConfiguration; }
            set
            {
                _dayMoneyFeeConfiguration = value;
                NotifyOfPropertyChange(() => DayMoneyFeeConfiguration);
            }
        }

        public bool StockFeeRefundable
        {
            get { return _stockFeeRefundable; }
            set
            {
                // The value is compared with the backing field rather than a configuration, and
                // any change is recorded on EntryFeeConfiguration; Save copies this flag into
                // every model it sends.
                if (!Loading && _stockFeeRefundable != value)
                {
                    EntryFeeConfiguration.ConfigurationChanged = true;
                }

                _stockFeeRefundable = value;

                NotifyOfPropertyChange(() => StockFeeRefundable);
            }
        }

        public bool StockFeeForShortGo
        {
            get { return _stockFeeForShortGo; }
            set
            {
                if (!Loading && _stockFeeForShortGo != value)
                {
                    EntryFeeConfiguration.ConfigurationChanged = true;
                }

                _stockFeeForShortGo = value;
                // Turning the option off zeroes the amount through its setter, which flags the
                // entry configuration again if the amount was non-zero outside a load.
                if (!value)
                {
                    StockFeeForShortGoAmount = 0m;
                }

                NotifyOfPropertyChange(() => StockFeeForShortGo);
            }
        }

        public decimal StockFeeForShortGoAmount
        {
            get { return _stockFeeForShortGoAmount; }
            set
            {
                // As with the other stock options, an edit marks the entry configuration changed,
                // so Save sends the entry fee even if its amount is zero.
                if (!Loading && _stockFeeForShortGoAmount != value)
                {
                    EntryFeeConfiguration.ConfigurationChanged = true;
                }

                _stockFeeForShortGoAmount = value;

                NotifyOfPropertyChange(() => StockFeeForShortGoAmount);
            }
        }

        public bool StockFeeAppToggle
        {
            get { return _stockFeeAppToggle; }
            set
            {
                if (!Loading && _stockFeeAppToggle != value)
                {
                    EntryFeeConfiguration.ConfigurationChanged = true;
                }

                _stockFeeAppToggle = value;
                NotifyOfPropertyChange(() => StockFeeAppToggle);
            }
        }

        public bool RegularMemberTypes
        {
            get => _regularMemberTypes;
            set
            {
                // The equality guard stops a reload when the box is set to its current value;
                // LoadedHandler relies on this.
                if (_regularMemberTypes == value)
                {
                    return;
                }

                _regularMemberTypes = value;
                NotifyOfPropertyChange(() => RegularMemberTypes);
                // The task is discarded, so the setter returns before the reload finishes.
                _ = LoadData();
            }
        }

        public bool PermitMemberTypes
        {
            get => _permitMemberTypes;
            set
            {
                if (_permitMemberTypes == value)
                {
                    return;
                }

                _permitMemberTypes = value;
                NotifyOfPropertyChange(() => PermitMemberTypes);
                // Same guard and background reload as RegularMemberTypes.
                _ = LoadData();
            }
        }

        public bool AllMemberTypes
        {
            get => _allMemberTypes;
            set
            {
                if (_allMemberTypes == value)
                {
                    return;
                }

                _allMemberTypes = value;
                NotifyOfPropertyChange(() => AllMemberTypes);
                // Same guard and background reload as RegularMemberTypes.
                _ = LoadData();
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// A new list on every read, in fixed order with day money last; Save walks it in this
        /// order. Entries are null until the first load completes.
        /// </summary>
        private IEnumerable<EventFeeConfiguration> Configurations
        {
            get
            {
                return new List<EventFeeConfiguration>
                {
                    EntryFeeConfiguration,
                    StockFeeConfiguration,
                    GroundFeeConfiguration,
                    FinalsFeeConfiguration,
                    ProcomFeeConfiguration,
                    AdditionalCompetitionFeeConfiguration,
                    InsuranceFeeConfiguration,
                    MountMoneyFeeConfiguration,
                    DayMoneyFeeConfiguration
                };
            }
        }

        /// <summary>
        /// True when all nine amounts are zero or more. Example: a single −1 anywhere makes it
        /// false. Every amount setter raises a notification for it.
        /// </summary>
        public bool CanSave
        {
            get
            {
                return new[]
                {
                    EntryFeeAmount,
                    StockFeeAmount,
                    GroundFeeAmount,
                    FinalsFeeAmount,
                    ProcomAmount,
                    AdditionalAmount,
                    InsuranceAmount,
                    _mountMoneyAmount,
                    DayMoneyAmount
                }.All(c => c >= 0);
            }
        }

        #endregion

        #region Public Functions

        public async Task LoadedHandler()
        {
            // Each of these setters starts its own reload if its box was previously checked.
            PermitMemberTypes = AllMemberTypes = false;
            // The field is cleared directly, bypassing the setter, so the next assignment of true
            // always passes the equality guard and reloads even if the box was already checked.
            _regularMemberTypes = false;
            RegularMemberTypes = true;
        }

        /// <summary>
        /// Set for the whole of LoadDataAsync so the setters can tell stored values from user
        /// edits.
        /// </summary>
        private bool Loading { get; set; }

        public async Task LoadData()
        {
            // A rodeo must be selected first; without one the screen switches to rodeo selection
            // instead of loading.
            if (RodeoId > 0)
            {
                await LoadDataAsync();
            }
            else
            {
                this.ChangeView<SelectRodeoViewModel>();
            }
        }

        private async Task LoadDataAsync()
        {
            try
            {
                //since we are binding to the entryFee, every time it changes afterwards it
                //is flagged as changed.. we want to prevent this flagging unless it is a change
                Loading = true;

                // With no box checked nothing is fetched and the previous values stay on screen;
                // the finally block still clears Loading.
                if (!RegularMemberTypes && !PermitMemberTypes && !AllMemberTypes)
                {
                    return;
                }

                // With two or more boxes checked the load is skipped, so the card-type and
                // card-level choice below only ever sees a single selection here.
                if (CheckSelectedCount() > 1)
                {
                    return;
                }

                var cardTypes = GetSelectedCardTypes();
                var cardLevels = GetSelectedCardLevels();

                // The service is queried with the rodeo, the event and the card filters;
                // GetConfiguration then narrows the result to the selected event per fee code.
                var configurations = await EventFeeConfigurationService.GetAll(RodeoId, SelectedEventId, cardTypes, cardLevels);
                EntryFeeConfiguration = GetConfiguration(configurations, FeeCodeIds.Entry);
                StockFeeConfiguration = GetConfiguration(configurations, FeeCodeIds.StockCharge);
                GroundFeeConfiguration = GetConfiguration(configurations, FeeCodeIds.GBGroundFee);
                FinalsFeeConfiguration = GetConfiguration(configurations, FeeCodeIds.Finals);
                ProcomFeeConfiguration = GetConfiguration(configurations, FeeCodeIds.Procom);
                AdditionalCompetitionFeeConfiguration = GetConfiguration(configurations, FeeCodeIds.AdditionalCompetition);
                InsuranceFeeConfiguration = GetConfiguration(configurations, FeeCodeIds.Insurance);
                MountMoneyFeeConfiguration = GetConfiguration(configurations, FeeCodeIds.MountMoney);
                DayMoneyFeeConfiguration = GetConfiguration(configurations, FeeCodeIds.DayMoney);

                // Amounts are copied only after all configurations are assigned, because each
                // amount setter writes into its configuration.
                EntryFeeAmount = EntryFeeConfiguration.Amount;
                StockFeeAmount = StockFeeConfiguration.Amount;
                GroundFeeAmount = GroundFeeConfiguration.Amount;
                FinalsFeeAmount = FinalsFeeConfiguration.Amount;
                ProcomAmount = ProcomFeeConfiguration.Amount;
                AdditionalAmount = AdditionalCompetitionFeeConfiguration.Amount;
                InsuranceAmount = InsuranceFeeConfiguration.Amount;
                MountMoneyAmount = MountMoneyFeeConfiguration.Amount;
                DayMoneyAmount = DayMoneyFeeConfiguration.Amount;
                // The stock options are read from the entry configuration, matching where their
                // setters record changes.
                StockFeeRefundable = EntryFeeConfiguration.Refundable;
                StockFeeForShortGo = EntryFeeConfiguration.StockFeeForShortGo;
                // A missing short-go amount is shown as zero.
                StockFeeForShortGoAmount = EntryFeeConfiguration.StockFeeForShortGoAmount ?? 0m;
                StockFeeAppToggle = EntryFeeConfiguration.StockFeeAppToggle;
            }
            catch (Exception e)
            {
                // A failed fetch leaves whatever configurations were already assigned and reports
                // the full exception text.
                ShowMessage("Error Retreiving Data", e.ToString());
            }
            finally
            {
                Loading = false;
            }
        }

        #endregion

        #region Event Handlers

        public async Task Handle(EventCompetitionChangedEvent message)
        {
            // A message with no payload, event or event list is ignored and nothing reloads.
            var eventCompetition = message.Payload;
            if (eventCompetition?.RodeoEvent?.Events == null)
            {
                return;
            }

            // Only the first event of the payload is used; setting it also refreshes IsGB.
            SelectedEventId = eventCompetition.RodeoEvent.Events.First().EventId;
            // LoadDataAsync is called directly, so the positive-RodeoId check in LoadData is not
            // applied on this path.
            await LoadDataAsync();
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// Returns 0 to 3, one for each member-type box that is checked.
        /// </summary>
        private int CheckSelectedCount()
        {
            int checkedCount = 0;
            if (RegularMemberTypes)
            {
                checkedCount++;
            }

            if (PermitMemberTypes)
            {
                checkedCount++;
            }

            if (AllMemberTypes)
            {
                checkedCount++;
            }

            return checkedCount;
        }

        private EventFeeConfiguration GetConfiguration(IEnumerable<EventFeeConfiguration> data, FeeCodeIds id)
        {
            // Filters by SelectedEventId and fee code and takes the first match. A null or
            // non-matching result gives a new configuration carrying only the fee code, so the
            // bound properties never receive null.
            var feeConfiguration = data?.FirstOrDefault(e => e.EventId == SelectedEventId && e.FeeCodeId == id);
            if (feeConfiguration == null)
            {
                feeConfiguration = new EventFeeConfiguration { FeeCodeId = id };
            }

            return feeConfiguration;
        }

        public async Task Save()
        {
            // Records whether any configuration was sent, to decide on the final payoff update
            // message.
            bool publish = false;
            // Set once day money has been processed; after that, later configurations in the same
            // call are not passed to the service.
            bool alreadySavedDM = false;
            try
            {
                // The card filters are rebuilt from the current boxes at save time. If no box is
                // checked, this sets RegularMemberTypes, and that setter starts a reload.
                List<CardTypeIds> cardTypes = GetSelectedCardTypes();
                List<CardLevelIds> cardLevels = GetSelectedCardLevels();
                foreach (EventFeeConfiguration configuration in Configurations)
                {
                    // A configuration is sent if it was edited or has a positive amount. Example:
                    // a fee changed from 10 to 0 is sent because of the flag; an untouched zero
                    // fee is skipped.
                    if (configuration.ConfigurationChanged || configuration.Amount > 0m)
                    {
                        publish = true;
                        // Every model carries the screen's stock options, whatever its fee code.
                        var model = new EventFeeConfigurationModel
                        {
                            RodeoId = RodeoId,
                            CardTypes = cardTypes,
                            CardLevels = cardLevels,
                            EventId = SelectedEventId,
                            FeeCodeId = configuration.FeeCodeId,
                            Amount = configuration.Amount,
                            IsRefundable = StockFeeRefundable,
                            StockFeeForShortGo = StockFeeForShortGo,
                            StockFeeForShortGoAmount = StockFeeForShortGoAmount,
                            StockFeeAppToggle = StockFeeAppToggle
                        };

                        if(model.FeeCodeId == FeeCodeIds.DayMoney)
                        {
                            // Without performances the day money fee is skipped with an error
                            // message; its changed flag stays set, so Cancel still reports unsaved
                            // changes.
                            if (!await CompetitionEventService.HasPerformances(RodeoId, SelectedEventId))
                            { AddMessage(MessageType.Error, "No performances for this event.  Day Money fee will not be saved.", ""); continue; /*skip the save, and go to next record instead*/ }
                        }

                        if (!alreadySavedDM)
                        { 
                            await EventFeeConfigurationService.Save(model);
                        }

                        
                        // After day money is saved, the event configuration's payout positions are
                        // set and stored.
                        if (model.FeeCodeId == FeeCodeIds.DayMoney)
                        {
                            //make sure event config has day money payout spots as 3 for all other events, and all applicable positions for event 8 (saddle bronc)
                            var eCon = await EventConfigurationService.GetEventConfigForRodeoEventAsync(RodeoId, SelectedEventId);
                            if (SelectedEventId == EventIds.SB)
                            {
                                // EventIds.SB gets 9999 positions; every other event gets 3.
                                eCon.DayMoneyPayoutPositions = 9999;
                            }
                            else
                            {
                                eCon.DayMoneyPayoutPositions = 3;
                            }

                            await EventConfigurationService.UpdateEventConfig(eCon);

                            if (configuration.FeeCodeId == FeeCodeIds.DayMoney)
                            {
                                alreadySavedDM = true;
                            }
                        }


                        // One payoff update message is published per configuration sent, so
                        // listeners can refresh stored payoff data for this rodeo and event.
                        EventAggregator.PublishOnUIThread(new UpdateStoredPayoffDataModel(RodeoId,
                            SelectedEventId));
                        // The flag is cleared only after the save succeeds. If an exception stops
                        // the loop, the remaining configurations keep their flags.
                        configuration.ConfigurationChanged = false;
                    }
                }

                if (publish)
                {
                    // A further update for the same rodeo and event is published once, after the
                    // loop, if anything was sent.
                    EventAggregator.PublishOnUIThread(new UpdateStoredPayoffDataModel(RodeoId, SelectedEventId));
                }
            }
            catch (Exception e)
            {
                ShowMessage("Error Saving Fee Configuration", e.ToString());
            }
        }

        public void Cancel()
        {
            // The question is asked only when some loaded configuration is flagged changed.
            // Answering no discards the edits and leaves the screen.
            if (Configurations.Any(x => x.ConfigurationChanged) &&
                AskYesNoQuestion("UNSAVED CHANGES",
                    "There are unsaved changes.\nDo you wish to save changes before exiting?"))
            {
                Save();
            }

            GoHome();
        }

        private List<CardLevelIds> GetSelectedCardLevels()
        {
            // The level lists are built fresh on each call, so callers may keep or change the
            // returned list.
            var permits = new List<CardLevelIds> { CardLevelIds.FirstPermit, CardLevelIds.SecondPermit };
            var nonMembers = new List<CardLevelIds> { CardLevelIds.NonMemberNonQualifying, CardLevelIds.NonMemberQualifying };

            // The checks run in order: permit, then regular, then all; with several boxes checked,
            // the earliest match wins.
            if (PermitMemberTypes)
            {
                return permits;
            }

            if (RegularMemberTypes)
            {
                return nonMembers;
            }

            if (AllMemberTypes)
            {
                return permits.Concat(nonMembers).ToList();
            }

            // With no box checked the regular selection is turned on, which starts a reload
            // through its setter, and non-member levels are returned.
            RegularMemberTypes = true;
            return nonMembers;
        }

        private List<CardTypeIds> GetSelectedCardTypes()
        {
            var jalranorTypes = new List<CardTypeIds>();
            var nonMemberTypes = new List<CardTypeIds>();
            // Card types come only from organizations that have members at this rodeo; an
            // organization not matched by the switch adds nothing to either list.
            var organizations = ContestantService.GetOrganizationsByMembers(RodeoId);

            foreach (OrganizationIds organization in organizations)
            {
                switch (organization)
                {
                    // This organization adds one type to the first list and two to the second.
                    // Example: together with one other matched organization, the all selection
                    // returns 2 + 3 = 5 card types.
                    case OrganizationIds.JALRANOR:
                        jalranorTypes.Add(CardTypeIds.JALRANORCard);
                        nonMemberTypes.Add(CardTypeIds.JALRANORPermit);
                        nonMemberTypes.Add(CardTypeIds.PermittedPerformer);
                        break;

                    case OrganizationIds.WPRA:
                        jalranorTypes.Add(CardTypeIds.WPRACard);
                        nonMemberTypes.Add(CardTypeIds.WPRAPermit);
                        break;

                    case OrganizationIds.PBR:
                        jalranorTypes.Add(CardTypeIds.PBRMember);
                        nonMemberTypes.Add(CardTypeIds.PBRContractPerformer);
                        break;

                    case OrganizationIds.CPRA:
                        jalranorTypes.Add(CardTypeIds.CPRACard);
                        nonMemberTypes.Add(CardTypeIds.CPRAPermit);
                        break;
                }
            }

            // The checks use the same precedence and empty-selection default as
            // GetSelectedCardLevels, so the card types and levels sent together always come from
            // the same box.
            if (PermitMemberTypes)
            {
                return jalranorTypes;
            }

            if (RegularMemberTypes)
            {
                return nonMemberTypes;
            }

            if (AllMemberTypes)
            {
                return jalranorTypes.Concat(nonMemberTypes).ToList();
            }

            RegularMemberTypes = true;
            return nonMemberTypes;
        }

        #endregion
    }
}
