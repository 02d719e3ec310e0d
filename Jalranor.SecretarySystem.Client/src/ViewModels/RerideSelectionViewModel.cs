/*
 * Backs a dialog for picking reride stock, and for rough stock events a reride code, for one or
 * more contestants in a competition. The caller fills Competitions, EventIds, CompetitionEventIds,
 * Contestants and optional defaults. LoadData then pulls reride codes and reride entries through
 * the services, wraps them in collection views and reselects the defaults by id. When either
 * selection changes, the setters clear Message, and ValidateSelection rebuilds it with warnings
 * about other performances, existing assignments and earlier rides, then sets the flag that
 * CanClose reads. ShowAllRerideStock switches between the rodeo-wide and the per-competition-event
 * reride lists by running LoadData again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Extensions;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class RerideSelectionViewModel : ViewModelBase, IDialogViewModel
    {
        private ICollection<RerideEntryModel> _stockCollection;
        private string _message;
        private List<EventIds> _eventIds;
        private List<Competition> _competitions;
        private List<int> _competitionEventIds;
        private List<RerideHistory> _existingRerideHistories;
        private bool _rerideChoiceVisible;
        private bool _rerideReasonVisible;
        private bool _isCorrection;
        private bool _isNewReride;
        private bool _showAllRerideStock;
        private List<Member> _contestants;
        private Stock _currentStock;
        private RerideEntryModel _selectedRerideEntry;
        /// <summary>
        /// Set only by ValidateSelection: true before its checks, false when one of them throws. It
        /// starts false, so CanClose stays false until a validation has run.
        /// </summary>
        private bool _isValid;
        private bool _hideOKButton;
        /// <summary>
        /// Optional preselections from the caller. LoadData matches them by id against the freshly
        /// loaded items, so the Selected properties end up holding elements of the views' own
        /// source lists rather than these instances.
        /// </summary>
        private RerideEntry _defaultSelectedRerideEntry;
        private RerideCode _defaultSelectedRerideCode;
        private ICollectionView _rerideCodeCollection;
        private ICollectionView _rerideEntryCollection;

        /// <summary>
        /// The service passed as rerideCodeService supplies the reride codes, the reride entries
        /// and the reride histories.
        /// </summary>
        public RerideSelectionViewModel(IRerideService rerideCodeService, IRideResultService rideResultService, IEventEntryService eventEntryService, IStockService stockService)
        {
            RerideService = rerideCodeService;
            RideResultService = rideResultService;
            EventEntryService = eventEntryService;
            StockService = stockService;
        }

        #region Services

        private IRerideService RerideService { get; }

        private IRideResultService RideResultService { get; }

        private IEventEntryService EventEntryService { get; }

        private IStockService StockService { get; }

        #endregion Services

        #region Properties

        public ICollection<RerideEntryModel> StockCollection
        {
            get => _stockCollection;
            set
            {
                _stockCollection = value;
                NotifyOfPropertyChange(() => StockCollection);
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        public List<EventIds> EventIds
        {
            get => _eventIds;
            set
            {
                _eventIds = value;
                NotifyOfPropertyChange(() => EventIds);
            }
        }

        public List<Competition> Competitions
        {
            get => _competitions;
            set
            {
                _competitions = value;
                NotifyOfPropertyChange(() => Competitions);
            }
        }

        /// <summary>
        /// Returns a throwaway Competition with an empty Description when there is none, so callers
        /// can read Description without a null check.
        /// </summary>
        public Competition FirstCompetition
        {
            get
            {
                if (Competitions == null || !Competitions.Any())
                {
                    return new Competition { Description = string.Empty };
                }

                return Competitions.First();
            }
        }

        /// <summary>
        /// Comma-separated names; for example, two members give "A, B". Returns an empty string
        /// when Contestants is null or empty. Because the value is computed, the Contestants setter
        /// raises the change notice for it.
        /// </summary>
        public string ContestantNames
        {
            get
            {
                var names = new List<string>();

                if (Contestants != null && Contestants.Any())
                {
                    foreach (var c in Contestants)
                    {
                        names.Add(c.GetName());
                    }
                }

                return string.Join(", ", names);
            }
        }

        public List<int> CompetitionEventIds
        {
            get => _competitionEventIds;
            set
            {
                _competitionEventIds = value;
                NotifyOfPropertyChange(() => CompetitionEventIds);
            }
        }

        public List<RerideHistory> ExistingRerideHistories
        {
            get => _existingRerideHistories;
            set
            {
                _existingRerideHistories = value;
                NotifyOfPropertyChange(() => ExistingRerideHistories);
            }
        }

        public bool RerideChoiceVisible
        {
            get { return _rerideChoiceVisible; }
            set
            {
                _rerideChoiceVisible = value;
                NotifyOfPropertyChange(() => RerideChoiceVisible);
            }
        }

        public bool RerideReasonVisible
        {
            get { return _rerideReasonVisible; }
            set
            {
                _rerideReasonVisible = value;
                NotifyOfPropertyChange(() => RerideReasonVisible);
            }
        }

        /// <summary>
        /// IsCorrection and IsNewReride are kept opposite. The recursion stops after one hop
        /// because the backing field is written before the cross-check. For example, IsCorrection =
        /// true while IsNewReride is true sets IsNewReride false, and that setter then sees
        /// IsCorrection already true and does nothing.
        /// </summary>
        public bool IsCorrection
        {
            get { return _isCorrection; }
            set
            {
                _isCorrection = value;
                NotifyOfPropertyChange(() => IsCorrection);

                if (IsNewReride == value)
                { 
                    IsNewReride = !value;
                }
            }
        }

        public bool IsNewReride
        {
            get { return _isNewReride; }
            set
            {
                _isNewReride = value;
                NotifyOfPropertyChange(() => IsNewReride);

                if (IsCorrection == value)
                {
                     IsCorrection = !value;
                }
            }
        }

        public bool ShowAllRerideStock
        {
            get => _showAllRerideStock;
            set
            {
                _showAllRerideStock = value;
                NotifyOfPropertyChange(() => ShowAllRerideStock);
            }
        }

        public List<Member> Contestants
        {
            get { return _contestants; }
            set
            {
                _contestants = value;
                NotifyOfPropertyChange(() => Contestants);
                NotifyOfPropertyChange(() => ContestantNames);
            }
        }

        public Stock CurrentStock
        {
            get { return _currentStock; }
            set
            {
                _currentStock = value;
                NotifyOfPropertyChange(() => CurrentStock);
            }
        }

        /// <summary>
        /// Clearing Message here lets the next ValidateSelection start from empty text, since that
        /// method only appends to it. CanClose is raised again because it reads this property.
        /// </summary>
        public RerideEntryModel SelectedRerideEntry
        {
            get => _selectedRerideEntry;
            set
            {
                _selectedRerideEntry = value;
                NotifyOfPropertyChange(() => SelectedRerideEntry);
                Message = string.Empty;
                NotifyOfPropertyChange(() => CanClose); // Make sure the property is updated after change	  
            }
        }

        /// <summary>
        /// Private auto-property used as the backing storage for SelectedRerideCode.
        /// </summary>
        private RerideCode _selectedRerideCode { get; set;}

        public RerideCode SelectedRerideCode
        {
            get
            {
                return _selectedRerideCode;
            }
            set
            {
                _selectedRerideCode = value;
                NotifyOfPropertyChange(() => SelectedRerideCode);
                this.Message = string.Empty;
                NotifyOfPropertyChange(() => CanClose); // Make sure the property is updated after change	  
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the code condition reads as "a code is chosen
        /// and it is not Unknown" or "the active event is not rough stock", so non-rough-stock
        /// events can close without any code. A stock with StockId above 0 is always required, and
        /// _isValid must have been set by ValidateSelection.
        /// </summary>
        public bool CanClose
        {
            get
            {
                return _isValid
                    && (SelectedRerideCode != null && SelectedRerideCode.RerideCodeId != RerideCodeIds.Unknown || !ActiveEventSelection.EventSelection.IsRoughStockEvent)
                    && SelectedRerideEntry != null
                    && SelectedRerideEntry.Stock != null
                    && SelectedRerideEntry.Stock.StockId > 0;
            }
        }

        public bool CanCancel
        {
            get { return true; }
        }

        public bool HideOKButton
        {
            get => _hideOKButton;
            set
            {
                _hideOKButton = value;
                NotifyOfPropertyChange(() => HideOKButton);
            }
        }

        public RerideEntry DefaultSelectedRerideEntry
        {
            get { return _defaultSelectedRerideEntry; }
            set
            {
                _defaultSelectedRerideEntry = value;
                NotifyOfPropertyChange(() => DefaultSelectedRerideEntry);
            }
        }

        public RerideCode DefaultSelectedRerideCode
        {
            get { return _defaultSelectedRerideCode; }
            set
            {
                _defaultSelectedRerideCode = value;
                NotifyOfPropertyChange(() => DefaultSelectedRerideCode);
            }
        }

        public ICollectionView RerideCodeCollection
        {
            get { return _rerideCodeCollection; }
            set
            {
                _rerideCodeCollection = value;
                NotifyOfPropertyChange(() => RerideCodeCollection);
            }
        }

        public ICollectionView RerideEntryCollection
        {
            get { return _rerideEntryCollection; }
            set
            {
                _rerideEntryCollection = value;
                NotifyOfPropertyChange(() => RerideEntryCollection);
            }
        }

        #endregion Properties

        #region Methods

        public async Task LoadData()
        {
            // RerideNotTaken is left out of the selectable codes. The view's SourceCollection is
            // this filtered sequence, which is what the default code is searched in below.
            RerideCodeCollection = CollectionViewSource.GetDefaultView(RerideService.GetAllRerideCodes().Where(x => x.RerideCodeId != RerideCodeIds.RerideNotTaken));

            // An Unknown default counts as no default and leaves SelectedRerideCode as it was.
            if (DefaultSelectedRerideCode != null && DefaultSelectedRerideCode.RerideCodeId != RerideCodeIds.Unknown)
            {
                SelectedRerideCode = RerideCodeCollection.SourceCollection.Cast<RerideCode>().FirstOrDefault(x => x.RerideCodeId == DefaultSelectedRerideCode.RerideCodeId);
            }

            // With no competitions, rodeo id 0 is passed to the services.
            var rodeoId = Competitions != null && Competitions.Any() ? Competitions[0].RodeoId : 0;
            var show18Seconds = ActiveRodeo.RodeoType.RodeoTypeId == RodeoTypeIds.Xc;
            // When ShowAllRerideStock is set, every reride of the rodeo for these events is
            // fetched. Otherwise only rerides for CompetitionEventIds are fetched, with the third
            // flag true only for Xc rodeo types.
            var rerideEntryStockCollection = ShowAllRerideStock ? RerideService.GetAllRerides(rodeoId, EventIds) : RerideService.GetReridesForCompetitionEvents(CompetitionEventIds, EventIds, show18Seconds);
            var entryCollection = new List<RerideEntryModel>();

            if (rerideEntryStockCollection != null)
            {
                // Entries for the DateChange event are skipped. Each remaining entry is flattened
                // into a RerideEntryModel with a single event and a StockModel. When Stock is
                // null, the stock fields fall back to empty text, 0, a new ContractorModel,
                // Unknown or Unassigned. The stock name is awaited inside the loop, so one service
                // call is made per entry, one after another.
                foreach (var rerideEntry in rerideEntryStockCollection.Where(x => x.CompetitionEvent.EventId != Common.Enum.EventIds.DateChange))
                {
                    entryCollection.Add(new RerideEntryModel
                    {
                        RerideEntryId = rerideEntry.RerideEntryId,
                        Competition = rerideEntry.CompetitionEvent.Competition,
                        Events = new List<Event> { rerideEntry.CompetitionEvent.Event },
                        RerideNumber = rerideEntry.RerideNumber,
                        Stock = new StockModel
                        {
                            RodeoId = rerideEntry.RodeoId,
                            StockId = rerideEntry.StockId,
                            EventId = rerideEntry.CompetitionEvent.EventId,
                            Event = rerideEntry.CompetitionEvent.Event,
                            Name = await StockService.GetStockName(RodeoId, rerideEntry.Stock),
                            Brand = rerideEntry.Stock != null ? rerideEntry.Stock.Brand.SafeTrim() : string.Empty,
                            ContractorId = rerideEntry.Stock?.ContractorId ?? 0,
                            Contractor = rerideEntry.Stock != null ? rerideEntry.Stock.Contractor.GetModel() : new ContractorModel(),
                            AnimalTypeId = rerideEntry.Stock?.AnimalTypeId ?? AnimalTypeIds.Unknown,
                            DeliveryType = rerideEntry.Stock?.DeliveryType ?? Common.Enum.DeliveryType.Unassigned
                        }
                    });
                }
            }

            // A new view is built on every call, including reloads from ShowAllChecked.
            RerideEntryCollection = CollectionViewSource.GetDefaultView(entryCollection);

            // The null-conditional makes a missing default compare as false. If the default entry
            // is not in the loaded list, SelectedRerideEntry becomes null.
            if (DefaultSelectedRerideEntry?.RerideEntryId > 0)
            {
                SelectedRerideEntry = RerideEntryCollection.SourceCollection.Cast<RerideEntryModel>().FirstOrDefault(x => x.RerideEntryId == DefaultSelectedRerideEntry.RerideEntryId);
            }

            // Histories are fetched for the same rodeo, events and competition events, across all
            // contestants; a null Contestants passes a null member list.
            ExistingRerideHistories = await RerideService.GetRerideHistoryEntriesForContestants(Competitions != null && Competitions.Any() ? Competitions[0].RodeoId : 0, EventIds, Contestants?.Select(x => x.MemberId).ToList(), CompetitionEventIds);
            // Only histories with a positive id count. With at least one, the dialog starts in
            // correction mode and shows the correction/new choice. A null result compares as
            // false, which leaves IsCorrection false and, through its setter, IsNewReride true.
            IsCorrection = ExistingRerideHistories?.Count(x => x.RerideHistoryId > 0) > 0;
            RerideChoiceVisible = ExistingRerideHistories?.Count(x => x.RerideHistoryId > 0) > 0;
            RerideReasonVisible = ActiveEventSelection.EventSelection.IsRoughStockEvent;
        }

        /// <summary>
        /// Returns the Name of the first entry whose Stock has the given id. It returns an empty
        /// string when the list is null or empty, or when nothing matches.
        /// </summary>
        private string GetStockName(int stockId, List<RerideEntry> stockList)
        {
            if (stockList == null || !stockList.Any())
            {
                return string.Empty;
            }

            var stock = stockList.Where(x => x.Stock.StockId == stockId).FirstOrDefault();

            if (stock != null)
            {
                return stock.Stock.Name;
            }

            return string.Empty;
        }

        /// <summary>
        /// Reloads both collections so the new ShowAllRerideStock value takes effect; the default
        /// selections are reapplied by id.
        /// </summary>
        public Task ShowAllChecked()
        { 
            return LoadData();
        }

        /// <summary>
        /// Both selection handlers run the same validation, because a change to either the code or
        /// the entry can change the warnings and CanClose.
        /// </summary>
        public Task RerideCodeSelectionChanged()
        { 
            return ValidateSelection();
        }

        public Task RerideEntrySelectionChanged()
        { 
            return ValidateSelection();
        }

        public async Task ValidateSelection()
        {
            // The selection is assumed valid unless a step throws; the warnings below inform the
            // user but do not block closing.
            _isValid = true;

            // Messages are appended to whatever Message already holds. Each new one is preceded by
            // a line break only when text is already there.
            if (Message == null)
            {
                Message = string.Empty;
            }

            try
            {
                // Warns when the chosen entry belongs to a competition outside Competitions.
                if (Competitions != null && Competitions.Any() && SelectedRerideEntry != null && SelectedRerideEntry.Competition != null && !Competitions.Select(x => x.CompetitionId).Contains(SelectedRerideEntry.Competition.CompetitionId))
                {
                    Message += $"{(string.IsNullOrEmpty(Message) ? string.Empty : Environment.NewLine)}NOTE: The selected stock was not originally drawn for this performance!  Make sure this is the correct stock.";
                }

                if (SelectedRerideEntry != null && SelectedRerideEntry.Competition != null && SelectedRerideEntry.Stock != null && SelectedRerideEntry.Stock.StockId > 0 && EventIds != null)
                {
                    var assignedTo = string.Empty;
                    // Looks up entries in the chosen entry's competition, for these events, that
                    // hold the same stock. The first one with no TurnoutCodeId supplies the member
                    // name for the warning; if none qualifies, assignedTo stays empty and no
                    // warning is added.
                    var eventEntries = await EventEntryService.GetByCompetition(new List<int> { SelectedRerideEntry.Competition.CompetitionId }, EventIds, new List<int> { SelectedRerideEntry.Stock.StockId });

                    if (eventEntries != null && eventEntries.Count > 0)
                    {
                        foreach (var ee in eventEntries)
                        {
                            if (ee.TurnoutCodeId == null)
                            { 
                                assignedTo = ee.Member?.GetName();
                                break;
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(assignedTo))
                    {
                        Message += $"{(string.IsNullOrEmpty(Message) ? string.Empty : Environment.NewLine)}The reride stock is already assigned to {assignedTo} in this performance. This will remove the stock from their entry!";
                    }
                }

                if (SelectedRerideEntry != null && SelectedRerideEntry.Stock != null && SelectedRerideEntry.Stock.StockId > 0)
                {
                    // Looks for earlier rides of this stock by any of the contestants in the
                    // rodeo, listing each as the competition description and go number. The
                    // continuation is awaited, so its message is added before CanClose is raised.
                    // A failure of the service call surfaces through callback.Result inside the
                    // continuation and reaches the catch below.
                    await RideResultService.GetRidesForContestant(Competitions != null && Competitions.Any() ? Competitions[0].RodeoId : 0, Contestants.Select(x => x.MemberId).ToList(), EventIds, true, new List<int> { SelectedRerideEntry.Stock.StockId }, null)
                            .ContinueWith(callback =>
                            {
                                var priorRides = callback.Result;

                                if (priorRides != null && priorRides.Count > 0)
                                {
                                    Message += $"{(string.IsNullOrEmpty(Message) ? string.Empty : Environment.NewLine)}This stock has already been ridden by the contestant in the following performance(s): {Environment.NewLine}" + string.Join(Environment.NewLine, priorRides.Select(x => $"{x.CompetitionEvent.Competition.Description} - Go {x.CompetitionEvent.GoNumber}"));
                                }
                            });
                }

            }
            catch (Exception exc)
            { 
                // Any failure marks the selection invalid and replaces all gathered warnings with
                // the innermost error text, which turns CanClose false.
                _isValid = false;
                Message = $"Error validating selection: {exc.GetInnermostException().Message.SafeTrim()}";
            }

            // Raised last so that CanClose reflects both _isValid and the final selections.
            NotifyOfPropertyChange(() => CanClose);
        }

        /// <summary>
        /// Switches to RodeoConfigurationViewModel through the base class.
        /// </summary>
        public void OKButton()
        {
            ChangeView<RodeoConfigurationViewModel>();
        }

        #endregion Methods

    }
}
