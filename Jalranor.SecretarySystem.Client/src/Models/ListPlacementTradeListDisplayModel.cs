/*
 * Wraps one placement trade item as a bindable list row. The constructor copies the item's values
 * into backing members and trims the text values. Each public property then raises a change
 * notification when set. Derived read-only strings are computed on every read: the start date
 * text, event code, sort value, city and state, formatted phone and display name. Setters whose
 * value feeds one of these strings also notify that dependent property, so bound views refresh
 * both.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using System;

namespace Jalranor.SecretarySystem.Client.Models
{
    public class ListPlacementTradeListDisplayModel : PropertyChangedBase
    {
        private PlacementTradeItemModel _tradeItem;
        private bool _isSelected;
        private bool _isTurnout;

        /// <summary>
        /// The backing stores are private auto-properties rather than fields. They are used exactly
        /// like fields and carry no logic.
        /// </summary>
        private int _rodeoId { get; set; }

        private int _eventTypeId { get; set; }

        private int _eventTypeIdOverride { get; set; }

        private string _eventName { get; set; }

        private string _buddyGroupNumber { get; set; }

        private DateTime? _performanceStartDate { get; set; }

        private string _performanceDescription { get; set; }

        private int? _goNumber { get; set; }

        private string _goRound { get; set; }

        private int _position { get; set; }

        private int? _personId { get; set; }

        private string _personName { get; set; }

        private string _phoneNumber { get; set; }

        private string _city { get; set; }

        private string _stateCode { get; set; }

        private string _stockName { get; set; }

        private string _turnoutDescription { get; set; }

        public ListPlacementTradeListDisplayModel() { }

        /// <summary>
        /// The item must be non-null. The constructor writes straight to the backing stores, so no
        /// change notifications fire during construction. SafeTrim is called as an extension on
        /// each string field, so the trimmed copies, not the raw values, are kept.
        /// </summary>
        public ListPlacementTradeListDisplayModel(PlacementTradeItemModel item)
        {
            this._tradeItem = item;
            this._isSelected = false;

            // IsTurnout is fixed once from whether turnout text exists. Setting TurnoutDescription
            // later does not update it.
            this._isTurnout = !string.IsNullOrWhiteSpace(item.TurnoutDescription);

            this._rodeoId = item.RodeoId;
            this._eventTypeId = item.EventTypeId;
            this._eventTypeIdOverride = item.EventTypeIdOverride;
            this._eventName = item.EventName.SafeTrim();
            this._buddyGroupNumber = item.BuddyGroupNumber.SafeTrim();
            this._performanceStartDate = item.PerformanceStartDate;
            this._performanceDescription = item.PerformanceDescription.SafeTrim();
            this._goNumber = item.GoNumber;
            this._goRound = item.GoRound.SafeTrim();
            this._position = item.Position;
            this._personId = item.PersonId;
            this._personName = item.PersonName.SafeTrim();
            this._phoneNumber = item.PhoneNumber.SafeTrim();
            this._city = item.City.SafeTrim();
            this._stateCode = item.StateCode.SafeTrim();
            this._stockName = item.StockName.SafeTrim();
            this._turnoutDescription = item.TurnoutDescription.SafeTrim();
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                this.NotifyOfPropertyChange("IsSelected");
            }
        }

        public bool IsTurnout
        {
            get => _isTurnout;
            set
            {
                _isTurnout = value;
                this.NotifyOfPropertyChange("IsTurnout");
            }
        }

        public PlacementTradeItemModel TradeItem
        {
            get => _tradeItem;
            set {
                _tradeItem = value;
                NotifyOfPropertyChange("TradeItem");
            }
        }

		public int RodeoId
        {
            get => _rodeoId;
            set {
                _rodeoId = value;
                NotifyOfPropertyChange("RodeoId");
            }
        }
      
        public EventIds EventTypeId
        {
			// Event ids are stored as plain ints and cast to and from EventIds on each access.
			get => (EventIds)_eventTypeId;
			set
            {
				_eventTypeId = (Int32)value;
                NotifyOfPropertyChange("EventTypeId");
                // EventCode is computed from EventTypeId, so it is notified along with it.
                NotifyOfPropertyChange(() => EventCode);
            }
        }

		public EventIds EventTypeIdOverride
        {
			get => (EventIds)_eventTypeIdOverride;
            set
            {
				_eventTypeIdOverride = (Int32)value;
                NotifyOfPropertyChange("EventTypeIdOverride");
                // The sort value follows the override id, not EventTypeId.
                NotifyOfPropertyChange(() => EventIdSortValue);
            }
        }

        public string EventName
        {
            get => _eventName;
            set {
                _eventName = value;
                NotifyOfPropertyChange("EventName");
            }
        }

        public string BuddyGroupNumber
        {
            get => _buddyGroupNumber;
            set {
                _buddyGroupNumber = value;
                NotifyOfPropertyChange("BuddyGroupNumber");
            }
        }

        public DateTime? PerformanceStartDate
        {
            get => _performanceStartDate;
            set
            {
                _performanceStartDate = value;
                NotifyOfPropertyChange("PerformanceStartDate");
                NotifyOfPropertyChange(() => PerformanceStartDateStr);
            }
        }

        public string PerformanceDescription
        {
            get => _performanceDescription;
            set {
                _performanceDescription = value;
                NotifyOfPropertyChange("PerformanceDescription");
            }
        }

        public int? GoNumber
        {
            get => _goNumber;
            set {
                _goNumber = value;
                NotifyOfPropertyChange("GoNumber");
            }
        }

        public string GoRound
        {
            get => _goRound;
            set {
                _goRound = value;
                NotifyOfPropertyChange("GoRound");
            }
        }

        public int Position
        {
            get => _position;
            set {
                _position = value;
                NotifyOfPropertyChange("Position");
            }
        }

        public int? PersonId
        {
            get => _personId;
            set {
                _personId = value;
                NotifyOfPropertyChange("PersonId");
            }
        }

        public string PersonName
        {
            get => _personName;
            set
            {
                _personName = value;
                NotifyOfPropertyChange("PersonName");
                NotifyOfPropertyChange(() => FormattedName);
            }
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set {
                _phoneNumber = value;
                NotifyOfPropertyChange("PhoneNumber");
                NotifyOfPropertyChange(() => FormattedCell);
            }
        }

        public string City
        {
            get => _city;
            set {
                _city = value;
                NotifyOfPropertyChange("City");
                NotifyOfPropertyChange(() => CityState);
            }
        }

        public string StateCode
        {
            get => _stateCode;
            set {
                _stateCode = value;
                NotifyOfPropertyChange("StateCode");
                NotifyOfPropertyChange(() => CityState);
            }
        }

        public string StockName
        {
            get => _stockName;
            set {
                _stockName = value;
                NotifyOfPropertyChange("StockName");
            }
        }

        public string TurnoutDescription
        {
            get => _turnoutDescription;
            set
            {
                _turnoutDescription = value;
                NotifyOfPropertyChange("TurnoutDescription");
            }
        }

        public String PerformanceStartDateStr
        {
            get
            {
                // Returns an empty string when the date is null or equal to DateTime.MinValue.
                // Otherwise it gives the month without a leading zero, a two-digit day and year,
                // and 12-hour time with AM or PM.
                return this.PerformanceStartDate.HasValue && this.PerformanceStartDate != DateTime.MinValue
                    ? $"{this.PerformanceStartDate?.ToString("M/dd/yy hh:mm tt")}"
                    : "";
            }
        }

        public int EventIdSortValue
        {
            get
            {
                // Gives 0 when no override has been set, because the backing int defaults to 0.
                return (int)this.EventTypeIdOverride;
            }
        }

        public string EventCode
        {
            get
            {
                return this.EventTypeId.GetEventCode();
            }
        }

        public string CityState
        {
            get
            {
                bool cityExists = !string.IsNullOrWhiteSpace(City);
                bool stateExists = !string.IsNullOrWhiteSpace(StateCode);
                // The comma appears only when both parts are present. City "Reno" with StateCode
                // "NV" gives "Reno, NV", while a state alone gives just "NV".
                string separator = cityExists && stateExists ? ", " : "";
                return $"{City.SafeTrim()}{separator}{StateCode.SafeTrim()}";
            }
        }

        public string FormattedCell
        {
            get
            {
                string phoneNumber = this.PhoneNumber.SafeTrim();

                // Formatting applies only when the trimmed text is exactly 10 characters long, and
                // the characters are not checked for digits. For example, "5551234567" becomes
                // "(555) 123-4567". Any other length is returned trimmed but unformatted.
                if (!string.IsNullOrWhiteSpace(phoneNumber) && phoneNumber.Length == 10)
                {
                    return $"({phoneNumber.Substring(0, 3)}) {phoneNumber.Substring(3, 3)}-{phoneNumber.Substring(6, 4)}";
                }

                return this.PhoneNumber.SafeTrim();
            }
        }

        public string FormattedName
        {
            get
            {
                string personName = this.PersonName.SafeTrim();

                // The suffix check is made on an uppercased copy, so " - hdr" also matches. The
                // Substring removes the last six characters, which is the length of the suffix, so
                // "Rider One - HLR" becomes "Rider One".
                if (personName.ToUpper().EndsWith(" - HDR") || personName.ToUpper().EndsWith(" - HLR"))
                {
                    return personName.Substring(0, personName.Length - 6);
                }

                return personName;
            }
        }
    }
}
