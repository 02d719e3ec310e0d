/*
 * Lets a user view and set an appearance-fee amount for one contestant at the current rodeo.
 * LoadData fetches the rodeo's contestants into a filtered view and loads the added-winnings
 * records for the rodeo and the selected events into AddedWinnings. Choosing a contestant looks up
 * that contestant's appearance-fee record in AddedWinnings to fill SelectedAmount.
 * HandleAppearanceFee writes the rounded amount back into the same list, saves the record and
 * publishes a payoff update for each selected event. CurrentRodeo and SelectedEvents are read by
 * LoadData, and both lookups read AddedWinnings, so loading comes before a contestant is chosen.
 */
namespace Jalranor.SecretarySystem.Client.ViewModels
{
    using Caliburn.Micro;
    using Jalranor.SecretarySystem.Data.Local.Entity;
    using Jalranor.SecretarySystem.Services.Contracts;
    using Jalranor.SecretarySystem.Services.Models;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Data;

    /// <summary>
    /// The Appearance Fee View
    /// </summary>
    /// <seealso cref="Jalranor.SecretarySystem.Client.ViewModels.ViewModelBase" />
    public class AppearanceFeeViewModel : ViewModelBase, IDialogViewModel
    {
        #region "PRIVATE FIELDS"
        private RodeoContestantModel _selectedItem;
        private List<Event> _selectedEvents;
        private decimal _selectedAmount;
        /// <summary>
        /// Added-winnings records shared by PopulateAmount and HandleAppearanceFee; records created
        /// while saving are appended here so a later save for the same contestant updates them
        /// instead of adding another.
        /// </summary>
        private List<AddedWinnings> _addedWinnings;
        private ICollectionView _contestantCollection;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AppearanceFeeViewModel"/> class.
        /// </summary>
        public AppearanceFeeViewModel(
            IContestantService contestantService,
            IEventConfigurationService eventConfigService)
        {
            this.ContestantService = contestantService;
            this.EventConfigurationService = eventConfigService;
        }

        #region "PRIVATE PROPERTIES"

        private IEventConfigurationService EventConfigurationService { get; }
        private IContestantService ContestantService { get; }
        #endregion

        #region "PUBLIC PROPERTIES"
        /// <summary>
        /// Computed with no backing field, so PopulateAmount raises its change notice whenever the
        /// selection changes.
        /// </summary>
        public bool HasSelectedItem => SelectedItem != null;

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>
        /// The selected item.
        /// </value>
        public RodeoContestantModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                this.NotifyOfPropertyChange("SelectedItem");
                // Runs after the field is set so the amount shown belongs to the newly chosen
                // contestant.
                this.PopulateAmount();
            }
        }

        /// <summary>
        /// Gets or sets the selected events.
        /// </summary>
        /// <value>
        /// The selected events.
        /// </value>
        public List<Event> SelectedEvents
        {
            get
            {
                // Created on first read so the filter and the winnings request get an empty list
                // rather than null; with no events selected the filter hides every contestant.
                if (this._selectedEvents == null)
                {
                    this._selectedEvents = new List<Event>();
                }

                return this._selectedEvents;
            }

            set
            {
                this._selectedEvents = value;
                this.NotifyOfPropertyChange("SelectedEvents");
            }
        }


        public decimal SelectedAmount
        {
            get { return _selectedAmount; }
            set
            {
                _selectedAmount = value;
                this.NotifyOfPropertyChange("SelectedAmount");
            }
        }

        public List<AddedWinnings> AddedWinnings
        {
            get { return _addedWinnings; }
            set
            {
                _addedWinnings = value;
                this.NotifyOfPropertyChange("AddedWinnings");
            }
        }

        /// <summary>
        /// Gets or sets the contestant collection.
        /// </summary>
        /// <value>
        /// The contestant collection.
        /// </value>
        public ICollectionView ContestantCollection
        {
            get
            {
                return _contestantCollection;
            }

            set
            {
                this._contestantCollection = value;
                this.NotifyOfPropertyChange("ContestantCollection");
            }
        }

        /// <summary>
        /// Gets or sets the current rodeo.
        /// </summary>
        /// <value>
        /// The current rodeo.
        /// </value>
        public Rodeo CurrentRodeo { get; set; }
        #endregion

        #region "INTERFACE PROPERTIES"

        /// <summary>
        /// The parent Screen
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public IViewAware ParentScreen => this;

        /// <summary>
        /// Gets a value indicating whether this instance can close.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can close; otherwise, <c>false</c>.
        /// </value>
        public bool CanClose => true;

        /// <summary>
        /// Gets a value indicating whether this instance can cancel.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can cancel; otherwise, <c>false</c>.
        /// </value>
        public bool CanCancel => true;

        #endregion

        #region "PUBLIC METHODS"

        /// <summary>
        /// Loads the data.
        /// </summary>
        public async Task LoadData()
        {
            var rodeoContestants = this.ContestantService.GetContestantsAtRodeo(CurrentRodeo);
            // The filter below is set on the default view that GetDefaultView returns for this
            // contestant list.
            this.ContestantCollection = CollectionViewSource.GetDefaultView(rodeoContestants);

            this.ContestantCollection.Filter = item =>
            {
                var contestant = item as RodeoContestantModel;

                // The ids are read from SelectedEvents each time an item is tested, so the filter
                // uses the events selected when the view last filtered. For example, with events 3
                // and 5 selected, a contestant entered in event 5 is shown and one entered only in
                // event 7 is hidden.
                var ids = SelectedEvents.Select(s => s.EventId);

                return contestant.EventEntryData.Any(x => ids.Contains(x.CompetitionEvent.EventId));

            };

            // When no service is present the request is skipped and AddedWinnings keeps its
            // earlier value.
            if (EventConfigurationService != null)
            {
                this.AddedWinnings = await EventConfigurationService.GetAdditionalWinningsForRodeoEventAsync(CurrentRodeo.RodeoId, SelectedEvents);
            }

        }

        public void PopulateAmount()
        {
            if (SelectedItem != null)
            {
                // Matches on member id and the appearance-fee type only, so other added-winnings
                // types for the same member are ignored and the first matching record in list
                // order is used.
                var contestant = AddedWinnings.FirstOrDefault(x =>
                    x.MemberId == SelectedItem.Contestant.MemberId && x.AddedWinningsTypeId == Common.Enum.AddedWinningsType.AppearanceFee);
                // A contestant with no appearance-fee record shows 0.00.
                SelectedAmount = contestant?.Amount ?? 0.00M;
            }

            NotifyOfPropertyChange(() => HasSelectedItem);

        }

        public async Task HandleAppearanceFee()
        {
            // Rounds to cents with halves away from zero: 12.345 becomes 12.35, -12.345 becomes
            // -12.35 and 12.344 becomes 12.34.
            var amount = System.Math.Round(SelectedAmount, 2, System.MidpointRounding.AwayFromZero);

            if (SelectedItem != null)
            {
                var contestant = AddedWinnings.FirstOrDefault(x =>
                   x.MemberId == SelectedItem.Contestant.MemberId && x.AddedWinningsTypeId == Common.Enum.AddedWinningsType.AppearanceFee);
                if (contestant != null)
                {
                    // The record is the same object held in AddedWinnings, so the list sees the
                    // new amount without being replaced.
                    contestant.Amount = amount;
                }
                else
                {
                    // A new record is tied to the first entry of the contestant's
                    // ContestantEventList and appended to AddedWinnings, so the next save for this
                    // contestant finds it.
                    contestant = new AddedWinnings { Amount = amount, AddedWinningsTypeId = Common.Enum.AddedWinningsType.AppearanceFee, RodeoId = ActiveRodeo.RodeoId, EventId = SelectedItem.ContestantEventList[0].EventId, MemberId = SelectedItem.Contestant.MemberId };
                    AddedWinnings.Add(contestant);
                }

                // Existing and new records go through the same update call, after the list has
                // been changed.
                await EventConfigurationService.UpdateAddedWinnings(contestant);

                // One UpdateStoredPayoffDataModel per selected event, published only after the
                // save has completed.
                foreach(var item in SelectedEvents)
                    EventAggregator.PublishOnUIThread(new UpdateStoredPayoffDataModel(ActiveRodeoID.Value, item.EventId));

            }
        }
        #endregion
    }
}
