/*
 * Wraps a turnout, a trade or a move item in one row type, copying member, partner, event, time
 * and description values out of the source item at construction. Each item constructor keeps a
 * reference to its item, sets its kind flag and fills the shared fields in its own way. After that
 * every value is a plain settable property, so changing one does not update related fields.
 * Processing results, team values, related persons and the log entry are filled in later through
 * setters and stay null or zero until then.
 */
using System;
using System.Collections.Generic;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class TurnoutListServiceModel
    {
        /// <summary>
        /// Each item constructor stores its own item in one of these and sets the other two to
        /// null. The parameterless constructor leaves all three null.
        /// </summary>
        private TradeItemModel _tradeItem = null;
        private TurnoutItemModel _turnoutItem = null;
        private MoveItemModel _moveItem = null;

        /// <summary>
        /// Every item constructor resets these row-state flags to false. After that they change
        /// only through their setters.
        /// </summary>
        bool _isSelected = false;
        bool _isBeforeLastViewedFromServer = false;
        bool _isBeforeLastProcessDate = false;

        /// <summary>
        /// Each item constructor sets exactly one of the first three flags to true. The setters
        /// change them independently, so nothing keeps them mutually exclusive. Only the turnout
        /// constructor can set _isTurnoutRemoval to true.
        /// </summary>
        private bool _isTurnout = false;
        private bool _isTrade = false;
        private bool _isMove = false;
        private bool _isTurnoutRemoval = false;
        private string _description;
        private string _description2;
        private string _perfDescription;
        private string _originalPerfDescription;
        private string _tradePerfDescription;

        private int _memberNumber;
        private string _memberName;

        private int _memberContestantNumber;
        private int _partnerMemberNumber;
        private string _partnerMemberName;
        private int _partnerContestantNumber;

        /// <summary>
        /// The sort value and the description are derived from _eventId only in the constructors.
        /// </summary>
        private EventIds _eventId;
        private int _eventIdSortValue;
        private string _eventDescription;

        private bool _isTeamAction;
        /// <summary>
        /// The constructors compute _timeUTC from _time. After construction the two are set
        /// separately.
        /// </summary>
        private DateTime _time;
        private DateTime _timeUTC;
        
        private int _teamId;
        private int _tradeTeamId;

        private int _teamNumber;
        private int _tradeTeamNumber;

        /// <summary>
        /// No constructor sets these processing and related-person fields, so the lists and dates
        /// stay null until assigned.
        /// </summary>
        private List<string> _processedErrorMessages;
        private List<string> _processedSummaryMessages;
        private bool _processedSuccess;
        private DateTime? _processedStart;
        private DateTime? _processedEnd;
        private List<int> _processedLocalEventEntryIDs;
        private CardTypeIds _partnerCardTypeId;
        private CardTypeIds _memberCardTypeId;
        private string _status;
        private Data.Local.Entity.TurnoutTradeProcessLog _associatedLogEntry;
        private List<PersonModel> _relatedPersonModels;
        private List<int> _relatedPersonContestantNumbers;

        /// <summary>
        /// Leaves every string null and every flag false. The item constructors, by contrast, give
        /// Description and Description2 empty-string values.
        /// </summary>
        public TurnoutListServiceModel()
        {
        }

        /// <summary>
        /// Builds a turnout row, the only kind that copies partner data and a performance
        /// description from its item. A missing partner number, contestant number or card type
        /// becomes 0, so 0 means there is no partner.
        /// </summary>
        public TurnoutListServiceModel(TurnoutItemModel item)
        {
            _isSelected = false;
            _isBeforeLastViewedFromServer = false;
            _isBeforeLastProcessDate = false;

            _turnoutItem = item;
            _tradeItem = null;
            _moveItem = null;

            _isTurnout = true;
            _isTrade = false;
            _isMove = false;

            _isTurnoutRemoval = item.IsTurnoutRemoval;

            _memberNumber = item.MemberNumber;
            _memberName = item.MemberName;
            _memberContestantNumber = item.ContestantNumber;
            _memberCardTypeId = item.MemberCardTypeId;

            _partnerMemberNumber = item.PartnerMemberNumber == null ? 0 : (int)item.PartnerMemberNumber;
            _partnerMemberName = item.PartnerMemberName;
            _partnerContestantNumber = item.PartnerContestantNumber == null ? 0 : (int)item.PartnerContestantNumber;
            _partnerCardTypeId = item.PartnerCardTypeId == null ? 0 : (CardTypeIds)item.PartnerCardTypeId;

            // The sort value is the enum's integer, so sorting by it follows the enum's numeric
            // order. The description is the enum value converted to text.
            _eventId = LegacyUtil.ToEventId(item.EventId);
            _eventIdSortValue = (int)_eventId;
            _eventDescription = _eventId.ToString();

            _isTeamAction = false;

            _time = (DateTime)item.TurnoutTime;
            // DateTime.MinValue passes through unchanged, so a missing time stays recognisable as
            // MinValue. Any other value goes through ToUniversalTime, which treats an unspecified
            // DateTime kind as local time.
            _timeUTC = item.TurnoutTime != DateTime.MinValue ? _time.ToUniversalTime() : DateTime.MinValue;

            // The null-coalescing fallback makes Description an empty string rather than null.
            _description = (item == null ? null : StringUtil.SafeTrim(item.Description)) ?? String.Empty;
            _description2 = String.Empty;
            // Only turnouts carry a performance description; the trade and move constructors set
            // it to an empty string.
            _perfDescription = StringUtil.SafeTrim(item.PerfDescription);
        }

        /// <summary>
        /// Builds a trade row from the original member's side. The partner slot holds only the
        /// trade contestant number, while the partner number, name and card type are left at 0 or
        /// empty.
        /// </summary>
        public TurnoutListServiceModel(TradeItemModel item)
        {
            _isSelected = false;
            _isBeforeLastViewedFromServer = false;
            _isBeforeLastProcessDate = false;

            _turnoutItem = null;
            _tradeItem = item;
            _moveItem = null;

            _isTurnout = false;
            _isTrade = true;
            _isMove = false;

            _isTurnoutRemoval = false;

            _memberNumber = item.OriginalMemberNumber;
            _memberName = item.OriginalMemberName;
            _memberContestantNumber = item.OriginalContestantNumber;
            // A missing original card type becomes the enum value 0.
            _memberCardTypeId = item.OriginalMemberCardTypeId == null ? 0 : (CardTypeIds)item.OriginalMemberCardTypeId;

            _partnerMemberNumber = 0;
            _partnerMemberName = String.Empty;
            _partnerContestantNumber = item.TradeContestantNumber;
            _partnerCardTypeId = 0;

            _eventId = LegacyUtil.ToEventId(item.EventId);
            _eventIdSortValue = (int)_eventId;
            _eventDescription = _eventId.ToString();

            // Trades and moves take their team-action flag from the item, while the turnout
            // constructor always sets it false.
            _isTeamAction = item.IsTeamTrade;
            _time = item.TradeTime;
            _timeUTC = item.TradeTime != DateTime.MinValue ? _time.ToUniversalTime() : DateTime.MinValue;

            _description = (item == null ? null : StringUtil.SafeTrim(item.Description)) ?? String.Empty;

            _description2 = String.Empty;
            _perfDescription = String.Empty;
        }

        /// <summary>
        /// Builds a move row. The member name comes from the item's Name, and every partner field
        /// is zero or empty.
        /// </summary>
        public TurnoutListServiceModel(MoveItemModel item)
        {
            _isSelected = false;
            _isBeforeLastViewedFromServer = false;
            _isBeforeLastProcessDate = false;

            _turnoutItem = null;
            _tradeItem = null;
            _moveItem = item;

            _isTurnout = false;
            _isTrade = false;
            _isMove = true;

            _isTurnoutRemoval = false;

            _memberNumber = item.MemberNumber;
            _memberCardTypeId = item.MemberCardTypeId == null ? 0 : (CardTypeIds)item.MemberCardTypeId;
            _memberName = item.Name;
            _memberContestantNumber = item.ContestantNumber;

            _partnerMemberNumber = 0;
            _partnerMemberName = String.Empty;
            _partnerCardTypeId = 0;
            _partnerContestantNumber = 0;

            _eventId = LegacyUtil.ToEventId(item.EventId);
            _eventIdSortValue = (int)_eventId;
            _eventDescription = _eventId.ToString();

            _isTeamAction = item.IsTeamMove;
            _time = item.MoveTime;
            _timeUTC = item.MoveTime != DateTime.MinValue ? _time.ToUniversalTime() : DateTime.MinValue;

            _description = (item == null ? null : StringUtil.SafeTrim(item.Description)) ?? String.Empty;
            _description2 = String.Empty;
            _perfDescription = String.Empty;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        public bool IsBeforeLastViewedFromServer
        {
            get { return _isBeforeLastViewedFromServer; }
            set { _isBeforeLastViewedFromServer = value; }
        }

        public bool IsBeforeLastProcessDate
        {
            get { return _isBeforeLastProcessDate; }
            set { _isBeforeLastProcessDate = value; }
        }

        public string Status
        {
            get { return _status; }
            set { _status = value; }
        }
        /// <summary>
        /// Setting one kind flag does not clear the others, so code that changes a row's kind must
        /// update all three.
        /// </summary>
        public bool IsTurnout
        {
            get { return _isTurnout; }
            set { _isTurnout = value; }
        }
        public bool IsTrade
        {
            get { return _isTrade; }
            set { _isTrade = value; }
        }
        public bool IsMove
        {
            get { return _isMove; }
            set { _isMove = value; }
        }
        /// <summary>
        /// Replacing the source item does not refresh the member, event, time or description values
        /// copied from it at construction.
        /// </summary>
        public TurnoutItemModel TurnoutItem
        {
            get { return _turnoutItem; }
            set { _turnoutItem = value; }
        }
        public TradeItemModel TradeItem
        {
            get { return _tradeItem; }
            set { _tradeItem = value; }
        }
        public MoveItemModel MoveItem
        {
            get { return _moveItem; }
            set { _moveItem = value; }
        }

        public List<PersonModel> RelatedPersonModels
        {
            get { return _relatedPersonModels; }
            set { _relatedPersonModels = value; }
        }

        public List<int> RelatedPersonContestantNumbers
        {
            get { return _relatedPersonContestantNumbers; }
            set { _relatedPersonContestantNumbers = value; }
        }

        /// <summary>
        /// No constructor sets team ids or team numbers, so they stay 0 until assigned.
        /// </summary>
        public int TeamId
        {
            get { return _teamId; }
            set { _teamId = value; }
        }

        public int TradeTeamId
        {
            get { return _tradeTeamId; }
            set { _tradeTeamId = value; }
        }

        public int TeamNumber
        {
            get { return _teamNumber; }
            set { _teamNumber = value; }
        }

        public int TradeTeamNumber
        {
            get { return _tradeTeamNumber; }
            set { _tradeTeamNumber = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string Description2
        {
            get { return _description2; }
            set { _description2 = value; }
        }

        /// <summary>
        /// OriginalPerfDescription and TradePerfDescription start null, because no constructor
        /// fills them.
        /// </summary>
        public string OriginalPerfDescription
        {
            get { return _originalPerfDescription; }
            set { _originalPerfDescription = value; }
        }

        public string TradePerfDescription
        {
            get { return _tradePerfDescription; }
            set { _tradePerfDescription = value; }
        }

        public string PerfDescription
        {
            get { return _perfDescription; }
            set { _perfDescription = value; }
        }

        /// <summary>
        /// Adds " - " and Description2 only when Description2 is non-empty, then trims the result.
        /// Example: "Perf 2" with "Slack" gives "Perf 2 - Slack". With an empty Description2 the
        /// result is "Perf 2". A null performance description with "Slack" gives "- Slack" after
        /// trimming.
        /// </summary>
        public string PerfAndDescription2
        {
            get { return (_perfDescription + (!String.IsNullOrEmpty(_description2) ? " - " + _description2 : "")).Trim(); }
        }

        /// <summary>
        /// Setting EventId does not update EventIdSortValue or EventDescription; each must be set
        /// separately.
        /// </summary>
        public EventIds EventId
        {
            get { return _eventId; }
            set { _eventId = value; }
        }
        public int EventIdSortValue
        {
            get { return _eventIdSortValue; }
            set { _eventIdSortValue = value; }
        }

        public string EventDescription
        {
            get { return _eventDescription; }
            set { _eventDescription = value; }
        }

        public int MemberNumber
        {
            get { return _memberNumber; }
            set { _memberNumber = value; }
        }

        public int MemberContestantNumber
        {
            get { return _memberContestantNumber; }
            set { _memberContestantNumber = value; }
        }

        /// <summary>
        /// This is the member's card type, the counterpart of PartnerCardTypeId.
        /// </summary>
        public CardTypeIds CardTypeId
        {
            get { return _memberCardTypeId; }
            set { _memberCardTypeId = value; }
        }

        public string MemberName
        {
            get { return _memberName; }
            set { _memberName = value; }
        }

        public int PartnerMemberNumber
        {
            get { return _partnerMemberNumber; }
            set { _partnerMemberNumber = value; }
        }

        public int PartnerContestantNumber
        {
            get { return _partnerContestantNumber; }
            set { _partnerContestantNumber = value; }
        }

        public CardTypeIds PartnerCardTypeId
        {
            get { return _partnerCardTypeId; }
            set { _partnerCardTypeId = value; }
        }

        public string PartnerMemberName
        {
            get { return _partnerMemberName; }
            set { _partnerMemberName = value; }
        }

        public bool IsTeamAction
        {
            get { return _isTeamAction; }
            set { _isTeamAction = value; }
        }

        /// <summary>
        /// Setting Time does not recompute TimeUTC.
        /// </summary>
        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public DateTime TimeUTC
        {
            get { return _timeUTC; }
            set { _timeUTC = value; }
        }


        /// <summary>
        /// These processing results stay null, or false for ProcessedSuccess, until they are
        /// assigned.
        /// </summary>
        public List<string> ProcessedErrorMessages
        {
            get { return _processedErrorMessages; }
            set { _processedErrorMessages = value; }
        }

        public List<string> ProcessedSummaryMessages
        {
            get { return _processedSummaryMessages; }
            set { _processedSummaryMessages = value; }
        }

        public bool ProcessedSuccess
        {
            get { return _processedSuccess; }
            set { _processedSuccess = value; }
        }

        public DateTime? ProcessedStart
        {
            get { return _processedStart; }
            set { _processedStart = value; }
        }

        public DateTime? ProcessedEnd
        {
            get { return _processedEnd; }
            set { _processedEnd = value; }
        }

        public List<int> ProcessedLocalEventEntryIDs
        {
            get { return _processedLocalEventEntryIDs; }
            set { _processedLocalEventEntryIDs = value; }
        }

        /// <summary>
        /// Holds a data-layer log entity and stays null until assigned.
        /// </summary>
        public Data.Local.Entity.TurnoutTradeProcessLog AssociatedLogEntry
        {
            get { return _associatedLogEntry; }
            set { _associatedLogEntry = value; }
        }
    }
}
