/*
 * Lets a user pick a ride code, either for one chosen member or for every member-event entry at
 * once. LoadData gets the ride codes from the ride result service and places them in a default
 * collection view filtered by FilterRideCodes. It then applies DefaultSelectedItem and
 * DefaultSelectedMemberId. The SelectedItem setter writes the chosen code onto the members, while
 * the SelectedMember setter reads a member's current code back into SelectedItem, so the two
 * setters keep each other in step. Key shortcuts and the clear button go through SelectedItem, and
 * DoReturn closes the popup through the event aggregator. FilterAllExceptDQInj, SelectedEventIds
 * and the three Hide flags that FilterRideCodes checks are read during loading, so they are set
 * before LoadData runs.
 */
namespace Jalranor.SecretarySystem.Client.ViewModels
{
    using Caliburn.Micro;
    using Helpers;
    using Models;
    using Jalranor.Common.Enum;
    using Jalranor.Common.Util;
    using Jalranor.SecretarySystem.Data.Local.Entity;
    using Jalranor.SecretarySystem.Services.Contracts;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// The Ride Code View
    /// </summary>
    /// <seealso cref="Jalranor.SecretarySystem.Client.ViewModels.ViewModelBase" />
    public class RideCodeViewModel : ViewModelBase, IDialogViewModel
    {
        #region "PRIVATE FIELDS"

        /// <summary>
        /// Decides where a chosen code goes: true sends it only to SelectedMember, false sends it
        /// to every entry in MemberEventModelCollection.
        /// </summary>
        private bool _showMemberSelection;
        private bool _hideCompetedRideCode;
        private bool _hideReRideCode;
        private bool _hideTurnoutCode;
        private bool _hideOKButton;
        private bool _hideClearRideButton;
        /// <summary>
        /// Passed to GetAllRideCodes during LoadData, so changing it later has no effect until
        /// LoadData runs again.
        /// </summary>
        private bool _filterAllExceptDQInj = false;
        private RideCode _defaultSelectedItem;
        /// <summary>
        /// Null or zero means no default member, because LoadData only selects one when the value
        /// is above zero.
        /// </summary>
        private Nullable<int> _defaultSelectedMemberId;
        /// <summary>
        /// Event ids used by FilterRideCodes; when null or empty, every ride code passes the
        /// filter.
        /// </summary>
        private List<EventIds> _selectedEventIds;
        private List<MemberEventModel> _memberEventModelCollection;
        private ICollectionView _rideCodeCollection;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RideCodeViewModel"/> class.
        /// </summary>
        public RideCodeViewModel(IRideResultService rideResultService)
        {
            RideResultService = rideResultService;
        }

        #region "PRIVATE PROPERTIES"

        private IRideResultService RideResultService { get; }
        private RideCode _selectedItem { get; set; }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>
        /// The selected item.
        /// </value>
        public RideCode SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyOfPropertyChange("SelectedItem");
                NotifyOfPropertyChange(() => CanClose);

                // Example: with ShowMemberSelection on and a member chosen, only that member's
                // CurrentRideCode changes; with it off and three entries loaded, all three get the
                // same code, including null when the code is cleared.
                if (ShowMemberSelection && SelectedMember != null)
                {
                    SelectedMember.CurrentRideCode = value;
                }
                else if (!ShowMemberSelection && MemberEventModelCollection != null && MemberEventModelCollection.Any())
                {
                    MemberEventModelCollection.ForEach(x => x.CurrentRideCode = value);
                }
                else
                {
                    return;
                }
            }
        }

        private MemberEventModel _selectedMember { get; set; }

        /// <summary>
        /// Gets or sets the selected member.
        /// </summary>
        /// <value>
        /// The selected member.
        /// </value>
        public MemberEventModel SelectedMember
        {
            get { return _selectedMember; }
            set
            {
                _selectedMember = value;
                NotifyOfPropertyChange("SelectedMember");
                NotifyOfPropertyChange(() => CanClose);

                if (ShowMemberSelection && SelectedMember != null)
                {
                    // Looks the member's code up by id in the unfiltered SourceCollection, so a
                    // code hidden by the filter can still be selected here. A member with no
                    // current code is compared against id 0. Because the SelectedItem setter
                    // writes back to this member, a member whose code is not found ends with null.
                    SelectedItem = RideCodeCollection.SourceCollection.Cast<RideCode>().FirstOrDefault(x => (int)x.RideCodeId == (_selectedMember.CurrentRideCode != null ? (int)_selectedMember.CurrentRideCode.RideCodeId : 0));
                }
                else
                {
                    return;
                }
            }
        }

        public bool ShowMemberSelection
        {
            get { return _showMemberSelection; }
            set
            {
                _showMemberSelection = value;
                NotifyOfPropertyChange("ShowMemberSelection");
            }
        }

        public bool HideCompetedRideCode
        {
            get { return _hideCompetedRideCode; }
            set
            {
                _hideCompetedRideCode = value;
                NotifyOfPropertyChange("HideCompetedRideCode");
            }
        }

        public bool HideReRideCode
        {
            get { return _hideReRideCode; }
            set
            {
                _hideReRideCode = value;
                NotifyOfPropertyChange("HideReRideCode");
            }
        }

        public bool HideTurnoutCode
        {
            get { return _hideTurnoutCode; }
            set
            {
                _hideTurnoutCode = value;
                NotifyOfPropertyChange("HideTurnoutCode");
            }
        }

        public bool HideOKButton
        {
            get { return _hideOKButton; }
            set
            {
                _hideOKButton = value;
                NotifyOfPropertyChange("HideOKButton");
            }
        }

        public bool HideClearRideButton
        {
            get { return _hideClearRideButton; }
            set
            {
                _hideClearRideButton = value;
                NotifyOfPropertyChange("HideClearRideButton");
            }
        }

        public bool FilterAllExceptDQInj
        {
            get { return _filterAllExceptDQInj; }
            set
            {
                _filterAllExceptDQInj = value;
                NotifyOfPropertyChange("FilterAllExceptDQInj");
            }
        }

        public RideCode DefaultSelectedItem
        {
            get { return _defaultSelectedItem; }
            set
            {
                _defaultSelectedItem = value;
                NotifyOfPropertyChange("DefaultSelectedItem");
            }
        }

        public Nullable<int> DefaultSelectedMemberId
        {
            get { return _defaultSelectedMemberId; }
            set
            {
                _defaultSelectedMemberId = value;
                NotifyOfPropertyChange("DefaultSelectedMemberId");
            }
        }

        public List<EventIds> SelectedEventIds
        {
            get { return _selectedEventIds; }
            set
            {
                _selectedEventIds = value;
                NotifyOfPropertyChange("SelectedEventIds");
            }
        }

        public List<MemberEventModel> MemberEventModelCollection
        {
            get { return _memberEventModelCollection; }
            set
            {
                _memberEventModelCollection = value;
                NotifyOfPropertyChange("MemberEventModelCollection");
            }
        }

        public ICollectionView RideCodeCollection
        {
            get
            {
                return _rideCodeCollection;
            }

            set
            {
                this._rideCodeCollection = value;
                this.NotifyOfPropertyChange("RideCodeCollection");
            }
        }

        #endregion

        #region "INTERFACE PROPERTIES"

        /// <summary>
        /// Gets the parent.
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

        public bool CanCancel => true;

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Clears the code.
        /// </summary>
        public void ClearRideCodeButton()
        {
            // Null goes through the SelectedItem setter, so it clears the code on the chosen
            // member or on every entry.
            SelectedItem = null;
        }

        /// <summary>
        /// Does the return.
        /// </summary>
        public void DoReturn()
        {
            EventAggregator.Publish(new Events.PopupCloseEvent(true));
        }

        /// <summary>
        /// Chooses the code.
        /// </summary>
        /// <param name="context">The ActionExecutionContext.</param>
        public void ChooseRideCode(ActionExecutionContext context)
        {
            // The pressed key's name, for example "D" or "F1", is compared with each code's
            // Shortcut. The search runs over the filtered view, so a code hidden by the filter
            // cannot be chosen.
            if (context.EventArgs is KeyEventArgs)
            {
                var e = context.EventArgs as KeyEventArgs;
                string keypressed = e.Key.ToString();

                // When two codes share a shortcut the first in view order wins; a key with no
                // matching code leaves the selection unchanged.
                RideCode ride = RideCodeCollection.Cast<RideCode>()
                    .FirstOrDefault(x => x.Shortcut == keypressed);

                if (ride != null)
                {
                    SelectedItem = ride;
                }
            }
        }

        /// <summary>
        /// Loads the data.
        /// </summary>
        public void LoadData()
        {
            if (RideResultService != null)
            {
                // The service receives FilterAllExceptDQInj, so the list is narrowed before the
                // view filter runs.
                var rideCodes = RideResultService.GetAllRideCodes(FilterAllExceptDQInj);
                RideCodeCollection = CollectionViewSource.GetDefaultView(rideCodes);

                // The view applies FilterRideCodes as soon as the filter is assigned.
                RideCodeCollection.Filter = new Predicate<object>(FilterRideCodes);

                //Set the Default
                if (DefaultSelectedItem != null && DefaultSelectedItem.RideCodeId != RideCodeIds.Unknown)
                {
                    // A default of Unknown is skipped. The default is applied before the default
                    // member: with ShowMemberSelection off it is written to every entry, and with
                    // it on and no member chosen yet nothing is written, so the member step below
                    // then replaces SelectedItem with that member's own code.
                    SelectedItem = RideCodeCollection.SourceCollection.Cast<RideCode>().FirstOrDefault(x => x.RideCodeId == DefaultSelectedItem.RideCodeId);
                    Helpers.FocusManager.SetFocus(this, () => RideCodeCollection);
                    Helpers.FocusManager.SetFocus(this, () => SelectedItem);
                    Helpers.FocusManager.SetFocus(this, () => RideCodeCollection.CurrentItem);
                }

                //Set the Default Member
                if (MemberEventModelCollection != null && MemberEventModelCollection.Any() && DefaultSelectedMemberId.GetValueOrDefault() > 0)
                {
                    // Entries without a Member are skipped; when no id matches, SelectedMember
                    // becomes null.
                    this.SelectedMember = MemberEventModelCollection.FirstOrDefault(x => x.Member != null && x.Member.MemberId == DefaultSelectedMemberId.GetValueOrDefault());
                }
            }
        }

        /// <summary>
        /// Filters the ride codes.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        private bool FilterRideCodes(object item)
        {
            // Starts as true so that, with no event ids, every code passes, including Competed,
            // Turnout and Reride whatever the Hide flags say.
            bool returnValue = true;
            var rideCode = item as RideCode;

            if (SelectedEventIds != null && SelectedEventIds.Any())
            {
                // Each selected event id is mapped to its event type for the type check below.
                var eventTypes = SelectedEventIds.Select(x => LegacyUtil.GetEventType(x)).ToList() ?? new List<EventType>();

                // A code passes when it has no EventId or its EventId is selected, when its type
                // is AllEvents or one of the selected types, and when no Hide flag removes it. For
                // example, with only event 4 selected, a code bound to event 9 is rejected, while
                // an unbound AllEvents code passes unless it is Competed and HideCompetedRideCode
                // is true.
                returnValue = (!rideCode.EventId.HasValue || SelectedEventIds.Contains(rideCode.EventId.HasValue ? rideCode.EventId.GetValueOrDefault() : 0))
                    &&
                    (rideCode.EventType == EventType.AllEvents
                    || eventTypes.Contains(rideCode.EventType))

                    && !(rideCode.RideCodeId == RideCodeIds.Competed && HideCompetedRideCode)
                    && !(rideCode.RideCodeId == RideCodeIds.Turnout && HideTurnoutCode)
                    && !(rideCode.RideCodeId == RideCodeIds.Reride && HideReRideCode);
            }

            return returnValue;
        }

        #endregion
    }
}
