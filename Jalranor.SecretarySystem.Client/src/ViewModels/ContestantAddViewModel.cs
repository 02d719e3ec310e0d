/*
 * Drives a dialog for picking a contestant or contract personnel member from a loaded list, with
 * type-ahead search. LoadData clears the list and resets the search text. It then fills the list
 * either with one contract-personnel query or with pages of contestants for the active rodeo, and
 * finally re-enables the view. The search text drives two things: the last-name filter behind
 * FilteredContestants and the selected item, which jumps to a member-number or last-name match.
 * Toggling ShowAll clears the list and reloads it on a background task. Two small holder classes
 * pair a competition with a ride-completed flag and a member with event ids.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Helpers;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class ReplacementCompetition
    {
        public ReplacementCompetition(Competition competition, bool rideCompleted)
        {
            Competition = competition;
            RideCompleted = rideCompleted;
        }
        public Competition Competition { get; set; }
        public bool RideCompleted { get; set; }
    }

    public class ReplacementContestant
    {
        public ReplacementContestant(Member member, IEnumerable<EventIds?> events)
        {
            Member = member;
            Events = events;
        }
        public Member Member { get; set; }
        public IEnumerable<EventIds?> Events { get; set; }
    }

    public class ContestantAddViewModel : ViewModelBase, IDialogViewModel
    {
        private ContestantModel _selectedContestant;

        private bool _addAsReplacement;
        private string _subTitle;

        private bool? _showAll;
        private bool _showEnabled;
        private bool _isLoading;
        private ContractPersonnelTypeIds? _contractPersonnelTypeId;

        public ContestantAddViewModel()
        {

        }

        /// <summary>
        /// Subscribes to the event aggregator so the dialog receives published messages. The
        /// parameterless constructor skips this and leaves the service and list null.
        /// </summary>
        public ContestantAddViewModel(IContestantService contestantService)
        {
            ContestantService = contestantService;
            EventAggregator.Subscribe(this);

            Contestants = new BindableCollection<ContestantModel>();
            AddAsReplacement = false;
        }

        private IContestantService ContestantService { get; }

        public BindableCollection<ContestantModel> Contestants { get; set; }
        /// <summary>
        /// Builds a fresh collection on every read, so callers must raise a change notice for this
        /// property after changing Contestants or Filter. The match is a case-insensitive prefix of
        /// LastName, so "sm" matches "Smith".
        /// </summary>
        public BindableCollection<ContestantModel> FilteredContestants
        {
            get
            {
                if (string.IsNullOrEmpty(Filter))
                {
                    return new BindableCollection<ContestantModel>(Contestants);
                }
                return new BindableCollection<ContestantModel>(Contestants.Where(x => x.LastName.StartsWith(Filter, StringComparison.InvariantCultureIgnoreCase)));
            }
        }

        public string SubTitle
        {
            get
            {
                if (!string.IsNullOrEmpty(_subTitle))
                {
                    return _subTitle;
                }
                return "Add Contestant";
            }
            set
            {
                _subTitle = value;
                NotifyOfPropertyChange("SubTitle");
            }
        }

        private string _filter { get; set; }
        public string Filter
        {
            get
            {
                // Null is returned as an empty string so that prefix tests never receive null.
                if (string.IsNullOrEmpty(_filter))
                {
                    return string.Empty;
                }

                return _filter;
            }
            set
            {
                // The stored text is lowered before the selection is moved, so
                // ScrollToSelectedItem's lower-case last-name match lines up with it.
                if (_filter != value)
                {
                    _filter = value.ToLower();
                    ScrollToSelectedItem(_filter);
                    NotifyOfPropertyChange("Filter");
                }
                // This is raised even when the value is unchanged, so SearchBtn always refreshes
                // the filtered view.
                NotifyOfPropertyChange("FilteredContestants");
            }
        }

        public bool ShowAll
        {
            get
            {
                // An unset flag reads as false.
                return (_showAll != null) && (bool)_showAll;
            }
            set
            {
                // The nullable field starts unset, so the first assignment always triggers a
                // reload, even an assignment of false. In that case null != false holds.
                if (_showAll != value)
                {
                    Contestants.Clear();
                    // The reload runs on the thread pool, and the filtered view is re-announced
                    // only after it finishes.
                    Task.Run(async () => await LoadData()).ContinueWith((x) => NotifyOfPropertyChange("FilteredContestants"));
                }

                _showAll = value;
                NotifyOfPropertyChange("ShowAll");
            }
        }

        public bool ShowAllVisible
        {
            get
            {
                return true;
            }
        }

        public bool ShowEnabled
        {
            get
            {
                return _showEnabled;
            }
            set
            {
                _showEnabled = value;
                NotifyOfPropertyChange("ShowEnabled");
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                NotifyOfPropertyChange("IsLoading");
            }
        }

        /// <summary>
        /// The replacement option is only offered when the dialog is not picking contract
        /// personnel.
        /// </summary>
        public bool ReplacementCheckVisible => !ContractPersonnelTypeId.HasValue;

        public List<EventIds> FilterEvents { get; set; }

        public IViewAware ParentScreen => this;

        public string CurrentItemElementNameToFocus => "";
        public bool ShowRodeoContestants { get; set; }

        public ContractPersonnelTypeIds? ContractPersonnelTypeId
        {
            get => _contractPersonnelTypeId;
            set
            {
                _contractPersonnelTypeId = value;
                NotifyOfPropertyChange(nameof(ContractPersonnelTypeId));
                // ShowAllVisible and ReplacementCheckVisible are both computed from other state,
                // so they are announced whenever the personnel type changes.
                NotifyOfPropertyChange(() => ShowAllVisible);
                NotifyOfPropertyChange(() => ReplacementCheckVisible);
            }
        }

        public bool AddAsReplacement
        {
            get
            {
                return _addAsReplacement;
            }
            set
            {
                _addAsReplacement = value;
                NotifyOfPropertyChange("AddAsReplacement");
            }
        }

        public ContestantModel SelectedContestant
        {
            get
            {
                return _selectedContestant;
            }
            set
            {
                _selectedContestant = value;
                NotifyOfPropertyChange("SelectedContestant");
            }
        }

        public async Task LoadData()
        {
            ShowEnabled = false;
            IsLoading = true;

            // Make sure list is empty
            Contestants.Clear();

            // Clearing the search here resets the filter before new data arrives.
            SearchBtn();

            // When a personnel type is set and ShowAll is off, available contract personnel come
            // from a single call. This path leaves SelectedContestant as it is.
            if (ContractPersonnelTypeId.HasValue && !ShowAll)
            {
                var contractPersonnel = await ContestantService.GetAvailableContractPersonnel(ContractPersonnelTypeId);
                Contestants.AddRange(contractPersonnel);
                NotifyOfPropertyChange("FilteredContestants");
                IsLoading = false;
                ShowEnabled = true;
                return;
            }

            int idx = 0;
            List<ContestantModel> page;
            do
            {
                // The last argument is true when a personnel type is set or ShowAll is on.
                page = await ContestantService.GetAvailableContestantsForRodeo(ActiveRodeoID.Value, ShowRodeoContestants, FilterEvents, 1000, idx, (ContractPersonnelTypeId.HasValue || _showAll == true));

                Contestants.AddRange(page);
                
                // Paging stops at the first empty page. For example, 2500 available contestants
                // take calls at offsets 0, 1000, 2000 and 3000, and the fourth call returns
                // nothing.
                idx += 1000;
            } while (page.Count > 0);
            NotifyOfPropertyChange("FilteredContestants");

            IsLoading = false;
            ShowEnabled = true;

            SelectedContestant = Contestants.FirstOrDefault();
        }

        public void Focus()
        {
            // Moves keyboard focus to the view element named SearchText.
            FocusManager.SetFocus(this, "SearchText");
        }

        private void ScrollToSelectedItem(string searchStr)
        {
            // An empty search selects the first entry. It then falls through, and the empty
            // last-name prefix matches that same first entry.
            if(string.IsNullOrEmpty(searchStr))
            {
                SelectedContestant = Contestants.FirstOrDefault();
            }
            ContestantModel foundSearch;
            // Numeric text matches the start of the member number, so "12" finds member 123. Any
            // other text matches the lowered last name. If nothing matches, the current selection
            // is kept.
            if (Int32.TryParse(searchStr, out int memberNumber))
            {
                foundSearch = Contestants.FirstOrDefault(s => s.MemberNumber.ToString().StartsWith(searchStr));
            }
            else
            {
                foundSearch = Contestants.FirstOrDefault(s => s.LastName.ToLower().StartsWith(searchStr));
            }

            if (foundSearch != null)
            {
                SelectedContestant = foundSearch;
            }
        }

        public void SearchBtn()
        {
            Filter = string.Empty;
        }

        public void Done()
        {
            GoHome();
        }

        public bool CanClose => true;
        public bool CanCancel => true;
    }
}
