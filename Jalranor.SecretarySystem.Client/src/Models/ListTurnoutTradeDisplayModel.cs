/*
 * Models the rows of a list that mixes turnouts, trades and moves in one view.
 * ListTurnoutTradeDisplayModel is built from a turnout, trade or move display item. Each typed
 * constructor copies the item's original member and partner, event, time and description values,
 * keeps the item itself in the matching reference, and sets exactly one of IsTurnout, IsTrade or
 * IsMove. Each settable property raises a Caliburn.Micro change notification so bound views
 * refresh, and a second group of members holds processing results. BaseListSubItemDisplayModel is
 * a notifying set of paired original and trade values with no logic of its own.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Client.Models {
	/// <summary>
	/// One list row. The typed constructors write backing fields directly, so no change
	/// notifications fire while a row is built; after that, every property set notifies. Values
	/// copied from the source item are snapshots: changing the item or one of these properties
	/// later does not update the others.
	/// </summary>
	public class ListTurnoutTradeDisplayModel : PropertyChangedBase {

		//For QnD I'm using a secondary control for the actual display of data
		private ListTradeDisplayModel _tradeItem;
		/// <summary>
		/// Replacing the source item only swaps this reference and notifies TradeItem. The copied
		/// member, event and description values and the IsTrade, IsTurnout and IsMove flags stay as
		/// they were. The same holds for TurnoutItem and MoveItem.
		/// </summary>
		public ListTradeDisplayModel TradeItem {
			get => _tradeItem;
			set { _tradeItem = value; NotifyOfPropertyChange(nameof(TradeItem)); }
		}
		private ListTurnoutDisplayModel _turnoutItem;
		public ListTurnoutDisplayModel TurnoutItem {
			get => _turnoutItem;
			set { _turnoutItem = value; NotifyOfPropertyChange(nameof(TurnoutItem)); }
		}
		private ListMoveDisplayModel _moveItem;
		public ListMoveDisplayModel MoveItem {
			get => _moveItem;
			set { _moveItem = value; NotifyOfPropertyChange(nameof(MoveItem)); }
		}

		/// <summary>
		/// False after every constructor, and nothing in this class changes it, so selection state
		/// comes only from bindings or callers.
		/// </summary>
		private bool _isSelected;
		public bool IsSelected {
			get => _isSelected;
			set { _isSelected = value; NotifyOfPropertyChange(nameof(IsSelected)); }
		}
		/// <summary>
		/// IsBeforeLastViewedFromServer and IsBeforeLastProcessDate start false and are never
		/// computed in this class; callers must set them.
		/// </summary>
		private bool _isBeforeLastViewedFromServer;
		public bool IsBeforeLastViewedFromServer {
			get => _isBeforeLastViewedFromServer;
			set { _isBeforeLastViewedFromServer = value; NotifyOfPropertyChange(nameof(IsBeforeLastViewedFromServer)); }
		}
		private bool _isBeforeLastProcessDate;
		public bool IsBeforeLastProcessDate {
			get => _isBeforeLastProcessDate;
			set { _isBeforeLastProcessDate = value; NotifyOfPropertyChange(nameof(IsBeforeLastProcessDate)); }
		}

		/// <summary>
		/// IsNew, IsProcessed and IsError start false and are changed only by callers. The class
		/// does not keep them consistent with each other or with ProcessedSuccess.
		/// </summary>
		private bool _isNew;
		public bool IsNew {
			get => _isNew;
			set { _isNew = value; NotifyOfPropertyChange(nameof(IsNew)); }
		}
		private bool _isProcessed;
		public bool IsProcessed {
			get => _isProcessed;
			set { _isProcessed = value; NotifyOfPropertyChange(nameof(IsProcessed)); }
		}
		private bool _isError;
		public bool IsError {
			get => _isError;
			set { _isError = value; NotifyOfPropertyChange(nameof(IsError)); }
		}

		/// <summary>
		/// No constructor sets Status, so it stays null until a caller assigns it.
		/// </summary>
		private string _status;
		public string Status {
			get => _status;
			set { _status = value; NotifyOfPropertyChange(nameof(Status)); }
		}
		/// <summary>
		/// The typed constructors set exactly one of IsTurnout, IsTrade and IsMove to true,
		/// matching the one non-null item reference. The setters do not clear the other two, so a
		/// caller that changes one must change the others itself.
		/// </summary>
		private bool _isTurnout;
		public bool IsTurnout {
			get => _isTurnout;
			set { _isTurnout = value; NotifyOfPropertyChange(nameof(IsTurnout)); }
		}
		private bool _isTrade;
		public bool IsTrade {
			get => _isTrade;
			set { _isTrade = value; NotifyOfPropertyChange(nameof(IsTrade)); }
		}
		private bool _isMove;
		public bool IsMove {
			get => _isMove;
			set { _isMove = value; NotifyOfPropertyChange(nameof(IsMove)); }
		}
		private bool _isTurnoutRemoval;

		private string _description;
		public string Description {
			get => _description;
			set { _description = value; NotifyOfPropertyChange(nameof(Description)); }
		}
		private string _description2;
		public string Description2 {
			get => _description2;
			// Also notifies PerfAndDescription2, because that computed property reads
			// _description2 and has no setter to raise its own event.
			set { _description2 = value; NotifyOfPropertyChange(nameof(Description2)); NotifyOfPropertyChange(() => PerfAndDescription2); }
		}
		private string _perfDescription;
		public string PerfDescription {
			get => _perfDescription;
			// Notifies PerfAndDescription2 for the same reason as the Description2 setter.
			set { _perfDescription = value; NotifyOfPropertyChange(nameof(PerfDescription)); NotifyOfPropertyChange(() => PerfAndDescription2); }
		}
		private string _shortDescription;
		public string ShortDescription {
			get => _shortDescription;
			set { _shortDescription = value; NotifyOfPropertyChange(nameof(ShortDescription)); }
		}
		private string _shortPerfDescription;
		public string ShortPerfDescription {
			get => _shortPerfDescription;
			set { _shortPerfDescription = value; NotifyOfPropertyChange(nameof(ShortPerfDescription)); }
		}
		/// <summary>
		/// Joins the performance text and Description2 with " - ". The separator is added only when
		/// _description2 is non-empty, tested before trimming. With PerfDescription "Heat 3" and
		/// Description2 "Partner Plan: Scratch" the result is "Heat 3 - Partner Plan: Scratch";
		/// with Description2 null or empty it is just "Heat 3". Views see changes only because the
		/// two setters above raise its notification.
		/// </summary>
		public string PerfAndDescription2 { get => StringUtil.SafeTrim(StringUtil.SafeTrim(_perfDescription) + (!string.IsNullOrEmpty(_description2) ? " - " + StringUtil.SafeTrim(_description2) : "")); }
		private int _memberNumber;
		public int MemberNumber {
			get => _memberNumber;
			set { _memberNumber = value; NotifyOfPropertyChange(nameof(MemberNumber)); }
		}
		private int _memberContestantNumber;
		public int MemberContestantNumber {
			get => _memberContestantNumber;
			set { _memberContestantNumber = value; NotifyOfPropertyChange(nameof(MemberContestantNumber)); }
		}
		private CardTypeIds _memberCardTypeId;
		/// <summary>
		/// The member's card type is published as CardTypeId, not MemberCardTypeId, so bindings
		/// must use that name; the partner's counterpart is PartnerCardTypeId.
		/// </summary>
		public CardTypeIds CardTypeId {
			get => _memberCardTypeId;
			set { _memberCardTypeId = value; NotifyOfPropertyChange(nameof(CardTypeId)); }
		}
		private string _memberName;
		public string MemberName {
			get => _memberName;
			set { _memberName = value; NotifyOfPropertyChange(nameof(MemberName)); }
		}

		private int? _memberPersonId;
		/// <summary>
		/// Copied from the item's OriginalMemberPersonId and may be null. The int MemberNumber
		/// beside it is never null and defaults to 0.
		/// </summary>
		public int? MemberPersonId {
			get => _memberPersonId;
			set { _memberPersonId = value; NotifyOfPropertyChange(nameof(MemberPersonId)); }
		}

		private int _partnerMemberNumber;
		public int PartnerMemberNumber {
			get => _partnerMemberNumber;
			set { _partnerMemberNumber = value; NotifyOfPropertyChange(nameof(PartnerMemberNumber)); }
		}
		private int _partnerContestantNumber;
		public int PartnerContestantNumber {
			get => _partnerContestantNumber;
			set { _partnerContestantNumber = value; NotifyOfPropertyChange(nameof(PartnerContestantNumber)); }
		}
		private CardTypeIds _partnerCardTypeId;
		public CardTypeIds PartnerCardTypeId {
			get => _partnerCardTypeId;
			set { _partnerCardTypeId = value; NotifyOfPropertyChange(nameof(PartnerCardTypeId)); }
		}
		private string _partnerMemberName;
		public string PartnerMemberName {
			get => _partnerMemberName;
			set { _partnerMemberName = value; NotifyOfPropertyChange(nameof(PartnerMemberName)); }
		}

		private int? _partnerMemberPersonId;
		public int? PartnerPersonId {
			get => _partnerMemberPersonId;
			set { _partnerMemberPersonId = value; NotifyOfPropertyChange(nameof(PartnerPersonId)); }
		}

		private EventIds _eventId;
		public EventIds EventId {
			get => _eventId;
			set { _eventId = value; NotifyOfPropertyChange(nameof(EventId)); }
		}
		private int _eventIdSortValue;
		/// <summary>
		/// The constructors set this to the integer value of EventId so lists can sort numerically;
		/// an enum member with value 4 gives 4. Setting EventId later does not refresh it.
		/// </summary>
		public int EventIdSortValue {
			get => _eventIdSortValue;
			set { _eventIdSortValue = value; NotifyOfPropertyChange(nameof(EventIdSortValue)); }
		}
		private string _eventDescription;
		public string EventDescription {
			get => _eventDescription;
			set { _eventDescription = value; NotifyOfPropertyChange(nameof(EventDescription)); }
		}
		private bool _isTeamAction;
		/// <summary>
		/// False for turnouts; trades and moves copy the item's IsTeamMove.
		/// </summary>
		public bool IsTeamAction {
			get => _isTeamAction;
			set { _isTeamAction = value; NotifyOfPropertyChange(nameof(IsTeamAction)); }
		}

		private DateTime _time;
		public DateTime Time {
			get => _time;
			set { _time = value; NotifyOfPropertyChange(nameof(Time)); }
		}
		private DateTime _timeUTC;
		/// <summary>
		/// Derived only in the constructors, from Time through ToUniversalTime. DateTime.MinValue
		/// is passed through unchanged, so an unset time stays MinValue in both properties. Setting
		/// Time afterwards does not recompute it.
		/// </summary>
		public DateTime TimeUTC {
			get => _timeUTC;
			set { _timeUTC = value; NotifyOfPropertyChange(nameof(TimeUTC)); }
		}



		//For Processing
		private List<string> _processedErrorMessages;
		/// <summary>
		/// The getter never returns null. The first read, or a read after the setter stored null,
		/// creates an empty list without raising a notification. Adding messages to the returned
		/// list raises nothing either, since List&lt;T&gt; does not report changes; assign a new
		/// list to notify bound views.
		/// </summary>
		public List<string> ProcessedErrorMessages {
			get {
				if (null == _processedErrorMessages) { _processedErrorMessages = new List<string>(); }
				return _processedErrorMessages;
			}
			set {
				_processedErrorMessages = value;
				NotifyOfPropertyChange(nameof(ProcessedErrorMessages));
			}
		}
		private List<string> _processedSummaryMessages;
		/// <summary>
		/// Same lazy creation and notification rules as ProcessedErrorMessages.
		/// </summary>
		public List<string> ProcessedSummaryMessages {
			get {
				if (null == _processedSummaryMessages) { _processedSummaryMessages = new List<string>(); }
				return _processedSummaryMessages;
			}
			set {
				_processedSummaryMessages = value;
				NotifyOfPropertyChange(nameof(ProcessedSummaryMessages));
			}
		}

		private bool _processedSuccess;
		/// <summary>
		/// False until a caller records a result; nothing here derives it from the message lists.
		/// </summary>
		public bool ProcessedSuccess {
			get => _processedSuccess;
			set { _processedSuccess = value; NotifyOfPropertyChange(nameof(ProcessedSuccess)); }
		}
		private DateTime? _processedStart;
		/// <summary>
		/// ProcessedStart and ProcessedEnd are null until set, so a row that was never processed
		/// has neither time.
		/// </summary>
		public DateTime? ProcessedStart {
			get => _processedStart;
			set { _processedStart = value; NotifyOfPropertyChange(nameof(ProcessedStart)); }
		}
		private DateTime? _processedEnd;
		public DateTime? ProcessedEnd {
			get => _processedEnd;
			set { _processedEnd = value; NotifyOfPropertyChange(nameof(ProcessedEnd)); }
		}
		private List<int> _processedLocalEventEntryIDs;
		/// <summary>
		/// Same lazy, never-null getter as the message lists; it holds integer IDs supplied by
		/// callers.
		/// </summary>
		public List<int> ProcessedLocalEventEntryIDs {
			get {
				if (null == _processedLocalEventEntryIDs) { _processedLocalEventEntryIDs = new List<int>(); }
				return _processedLocalEventEntryIDs;
			}
			set {
				_processedLocalEventEntryIDs = value;
				NotifyOfPropertyChange(nameof(ProcessedLocalEventEntryIDs));
			}
		}


		//For QnD tracking solution with possible upload to the server
		private TurnoutTradeProcessLog _associatedLogEntry;
		/// <summary>
		/// Holds a TurnoutTradeProcessLog entity from the local data layer. It is null until a
		/// caller assigns it, and no constructor sets it.
		/// </summary>
		public TurnoutTradeProcessLog AssociatedLogEntry {
			get => _associatedLogEntry;
			set { _associatedLogEntry = value; NotifyOfPropertyChange(nameof(AssociatedLogEntry)); }
		}



		/// <summary>
		/// Leaves every field at its default: references and strings null, flags false, numbers 0,
		/// times DateTime.MinValue, and all three item references null. The lists are still created
		/// on first read.
		/// </summary>
		public ListTurnoutTradeDisplayModel() { }

		/// <summary>
		/// Builds a turnout row. item must not be null, because its members are read throughout.
		/// </summary>
		public ListTurnoutTradeDisplayModel(ListTurnoutDisplayModel item) {
			_isSelected = false;
			_isBeforeLastViewedFromServer = false;
			_isBeforeLastProcessDate = false;

			_isNew = false;
			_isProcessed = false;
			_isError = false;

			_turnoutItem = item;
			_tradeItem = null;
			_moveItem = null;

			_isTurnout = true;
			_isTrade = false;
			_isMove = false;
			_isTurnoutRemoval = item.IsTurnoutRemoval;
			_memberNumber = item.OriginalMemberNumber;
			// Names are trimmed on copy, while numbers, card types and person IDs are copied as
			// they are.
			_memberName = StringUtil.SafeTrim(item.OriginalMemberName);
			_memberContestantNumber = item.OriginalContestantNumber;
			_memberCardTypeId = item.OriginalMemberCardTypeId;

			_memberPersonId = item.OriginalMemberPersonId;

			_partnerMemberNumber = item.OriginalPartnerMemberNumber;
			_partnerMemberName = StringUtil.SafeTrim(item.OriginalPartnerName);
			_partnerContestantNumber = item.OriginalPartnerContestantNumber;
			_partnerCardTypeId = item.OriginalPartnerCardTypeId;

			_partnerMemberPersonId = item.OriginalPartnerPersonId;

			_eventId = item.EventId;
			_eventIdSortValue = (int)item.EventId;
			_eventDescription = StringUtil.SafeTrim(item.EventDescription);
			_isTeamAction = false;
			_time = item.Time;
			_timeUTC = (item.Time != DateTime.MinValue) ? _time.ToUniversalTime() : DateTime.MinValue;

			// Description is never null after this line, because a null result from SafeTrim
			// becomes an empty string. PerfDescription and the short descriptions get no such
			// fallback.
			_description = (item != null ? StringUtil.SafeTrim(item.Description) : null) ?? string.Empty;
			// Prefixes "Partner Plan: " when the turnout is not a removal and the item is turning
			// out or replacing the partner, or its team status is undecided. For example, with
			// TurningOutPartner true and Description2 "Scratch" the value is "Partner Plan:
			// Scratch". The prefix is added even when Description2 is empty. Removals, and items
			// with none of those three flags, keep the trimmed text alone.
			_description2 = (!item.IsTurnoutRemoval && (item.TurningOutPartner || item.ReplacingPartner || item.TeamStatusUndecided)) ? $"Partner Plan: {StringUtil.SafeTrim(item.Description2)}" : StringUtil.SafeTrim(item.Description2);
			_perfDescription = StringUtil.SafeTrim(item.PerfDescription);

			_shortDescription = StringUtil.SafeTrim(item.ShortDescription);
			_shortPerfDescription = StringUtil.SafeTrim(item.ShortPerfDescription);
		}


		/// <summary>
		/// Builds a trade row with the same mapping as the turnout constructor, except that IsTrade
		/// is set, IsTeamAction comes from the item's IsTeamMove and Description2 is empty. Only
		/// the item's Original member and partner values are copied; anything else on it stays
		/// reachable through TradeItem.
		/// </summary>
		public ListTurnoutTradeDisplayModel(ListTradeDisplayModel item) {
			_isSelected = false;
			_isBeforeLastViewedFromServer = false;
			_isBeforeLastProcessDate = false;
			_isNew = false;
			_isProcessed = false;
			_isError = false;

			_turnoutItem = null;
			_tradeItem = item;
			_moveItem = null;

			_isTurnout = false;
			_isTrade = true;
			_isMove = false;
			_isTurnoutRemoval = false;
			_memberNumber = item.OriginalMemberNumber;
			_memberName = StringUtil.SafeTrim(item.OriginalMemberName);
			_memberContestantNumber = item.OriginalContestantNumber;
			_memberCardTypeId = item.OriginalMemberCardTypeId;

			_memberPersonId = item.OriginalMemberPersonId;

			_partnerMemberNumber = item.OriginalPartnerMemberNumber;
			_partnerMemberName = StringUtil.SafeTrim(item.OriginalPartnerName);
			_partnerContestantNumber = item.OriginalPartnerContestantNumber;
			_partnerCardTypeId = item.OriginalPartnerCardTypeId;

			_partnerMemberPersonId = item.OriginalPartnerPersonId;

			_eventId = item.EventId;
			_eventIdSortValue = (int)item.EventId;
			_eventDescription = StringUtil.SafeTrim(item.EventDescription);
			_isTeamAction = item.IsTeamMove;
			_time = item.Time;
			_timeUTC = (item.Time != DateTime.MinValue) ? _time.ToUniversalTime() : DateTime.MinValue;

			_description = (item != null ? StringUtil.SafeTrim(item.Description) : null) ?? string.Empty;
			// With Description2 empty, PerfAndDescription2 for trades and moves is the performance
			// text alone.
			_description2 = string.Empty;
			_perfDescription = StringUtil.SafeTrim(item.PerfDescription);

			_shortDescription = StringUtil.SafeTrim(item.ShortDescription);
			_shortPerfDescription = StringUtil.SafeTrim(item.ShortPerfDescription);
		}

		/// <summary>
		/// Builds a move row. It is identical to the trade constructor apart from setting IsMove
		/// and keeping the item in MoveItem.
		/// </summary>
		public ListTurnoutTradeDisplayModel(ListMoveDisplayModel item) {
			_isSelected = false;
			_isBeforeLastViewedFromServer = false;
			_isBeforeLastProcessDate = false;
			_isNew = false;
			_isProcessed = false;
			_isError = false;

			_turnoutItem = null;
			_tradeItem = null;
			_moveItem = item;

			_isTurnout = false;
			_isTrade = false;
			_isMove = true;
			_isTurnoutRemoval = false;
			_memberNumber = item.OriginalMemberNumber;
			_memberName = StringUtil.SafeTrim(item.OriginalMemberName);
			_memberContestantNumber = item.OriginalContestantNumber;
			_memberCardTypeId = item.OriginalMemberCardTypeId;

			_memberPersonId = item.OriginalMemberPersonId;

			_partnerMemberNumber = item.OriginalPartnerMemberNumber;
			_partnerMemberName = StringUtil.SafeTrim(item.OriginalPartnerName);
			_partnerContestantNumber = item.OriginalPartnerContestantNumber;
			_partnerCardTypeId = item.OriginalPartnerCardTypeId;

			_partnerMemberPersonId = item.OriginalPartnerPersonId;

			_eventId = item.EventId;
			_eventIdSortValue = (int)item.EventId;
			_eventDescription = StringUtil.SafeTrim(item.EventDescription);
			_isTeamAction = item.IsTeamMove;
			_time = item.Time;
			_timeUTC = (item.Time != DateTime.MinValue) ? _time.ToUniversalTime() : DateTime.MinValue;

			_description = (item != null ? StringUtil.SafeTrim(item.Description) : null) ?? string.Empty;
			_description2 = string.Empty;
			_perfDescription = StringUtil.SafeTrim(item.PerfDescription);

			_shortDescription = StringUtil.SafeTrim(item.ShortDescription);
			_shortPerfDescription = StringUtil.SafeTrim(item.ShortPerfDescription);
		}

	}

	/// <summary>
	/// Holds paired Original and Trade values for the member, partner, team, event entry, go
	/// number, performance and positions of one sub-item. It contains no logic: each setter stores
	/// the value and raises a notification for that property only, and nothing is derived or
	/// validated.
	/// </summary>
	public class BaseListSubItemDisplayModel : PropertyChangedBase {
        private string _description;
		public string Description {
			get => _description;
			set { _description = value; NotifyOfPropertyChange(nameof(Description)); }
		}

		private string _description2;
		public string Description2 {
			get => _description2;
			set { _description2 = value; NotifyOfPropertyChange(nameof(Description2)); }
		}

		private EventIds _eventId;
		public EventIds EventId {
			get => _eventId;
			set { _eventId = value; NotifyOfPropertyChange(nameof(EventId)); }
		}

		private string _eventDescription;
		public string EventDescription {
			get => _eventDescription;
			set { _eventDescription = value; NotifyOfPropertyChange(nameof(EventDescription)); }
		}

		private string _shortDescription;
		public string ShortDescription {
			get => _shortDescription;
			set { _shortDescription = value; NotifyOfPropertyChange(nameof(ShortDescription)); }
		}

		private string _shortPerfDescription;
		public string ShortPerfDescription {
			get => _shortPerfDescription;
			set { _shortPerfDescription = value; NotifyOfPropertyChange(nameof(ShortPerfDescription)); }
		}


		//Original Memember
		private int _originalMemberNumber;
		/// <summary>
		/// Member, contestant, go and perf numbers and positions are plain ints that default to 0.
		/// Person IDs, team IDs and team numbers are nullable and default to null.
		/// </summary>
		public int OriginalMemberNumber {
			get => _originalMemberNumber;
			set { _originalMemberNumber = value; NotifyOfPropertyChange(nameof(OriginalMemberNumber)); }
		}

		private int? _originalMemberPersonId;
		public int? OriginalMemberPersonId {
			get => _originalMemberPersonId;
			set { _originalMemberPersonId = value; NotifyOfPropertyChange(nameof(OriginalMemberPersonId)); }
		}

		private int _originalContestantNumber;
		public int OriginalContestantNumber {
			get => _originalContestantNumber;
			set { _originalContestantNumber = value; NotifyOfPropertyChange(nameof(OriginalContestantNumber)); }
		}

		private CardTypeIds _originalMemberCardTypeId;
		public CardTypeIds OriginalMemberCardTypeId {
			get => _originalMemberCardTypeId;
			set { _originalMemberCardTypeId = value; NotifyOfPropertyChange(nameof(OriginalMemberCardTypeId)); }
		}

		private string _originalMemberName;
		public string OriginalMemberName {
			get => _originalMemberName;
			set { _originalMemberName = value; NotifyOfPropertyChange(nameof(OriginalMemberName)); }
		}

		//Original Partner
		private int _originalPartnerMemberNumber;
		public int OriginalPartnerMemberNumber {
			get => _originalPartnerMemberNumber;
			set { _originalPartnerMemberNumber = value; NotifyOfPropertyChange(nameof(OriginalPartnerMemberNumber)); }
		}

		private int _originalPartnerContestantNumber;
		public int OriginalPartnerContestantNumber {
			get => _originalPartnerContestantNumber;
			set { _originalPartnerContestantNumber = value; NotifyOfPropertyChange(nameof(OriginalPartnerContestantNumber)); }
		}

		private CardTypeIds _originalPartnerCardTypeId;
		public CardTypeIds OriginalPartnerCardTypeId {
			get => _originalPartnerCardTypeId;
			set { _originalPartnerCardTypeId = value; NotifyOfPropertyChange(nameof(OriginalPartnerCardTypeId)); }
		}


        private int? _originalPartnerPersonId;
		public int? OriginalPartnerPersonId {
			get => _originalPartnerPersonId;
			set { _originalPartnerPersonId = value; NotifyOfPropertyChange(nameof(OriginalPartnerPersonId)); }
		}


		private string _originalPartnerName;
		public string OriginalPartnerName {
			get => _originalPartnerName;
			set { _originalPartnerName = value; NotifyOfPropertyChange(nameof(OriginalPartnerName)); }
		}

		//Trade Member
		private int _tradeMemberNumber;
		public int TradeMemberNumber {
			get => _tradeMemberNumber;
			set { _tradeMemberNumber = value; NotifyOfPropertyChange(nameof(TradeMemberNumber)); }
		}

        private int? _tradeMemberPersonId;
		public int? TradeMemberPersonId {
			get => _tradeMemberPersonId;
			set { _tradeMemberPersonId = value; NotifyOfPropertyChange(nameof(TradeMemberPersonId)); }
		}

        private int _tradeContestantNumber;
		public int TradeContestantNumber {
			get => _tradeContestantNumber;
			set { _tradeContestantNumber = value; NotifyOfPropertyChange(nameof(TradeContestantNumber)); }
		}

		private CardTypeIds _tradeMemberCardTypeId;
		public CardTypeIds TradeMemberCardTypeId {
			get => _tradeMemberCardTypeId;
			set { _tradeMemberCardTypeId = value; NotifyOfPropertyChange(nameof(TradeMemberCardTypeId)); }
		}

		private string _tradeMemberName;
		public string TradeMemberName {
			get => _tradeMemberName;
			set { _tradeMemberName = value; NotifyOfPropertyChange(nameof(TradeMemberName)); }
		}

		//Trade Partner
		private int _tradePartnerMemberNumber;
		public int TradePartnerMemberNumber {
			get => _tradePartnerMemberNumber;
			set { _tradePartnerMemberNumber = value; NotifyOfPropertyChange(nameof(TradePartnerMemberNumber)); }
		}

		private int _tradePartnerContestantNumber;
		public int TradePartnerContestantNumber {
			get => _tradePartnerContestantNumber;
			set { _tradePartnerContestantNumber = value; NotifyOfPropertyChange(nameof(TradePartnerContestantNumber)); }
		}

		private CardTypeIds _tradePartnerCardTypeId;
		public CardTypeIds TradePartnerCardTypeId {
			get => _tradePartnerCardTypeId;
			set { _tradePartnerCardTypeId = value; NotifyOfPropertyChange(nameof(TradePartnerCardTypeId)); }
		}

		private int? _tradePartnerPersonId;
		public int? TradePartnerPersonId {
			get => _tradePartnerPersonId;
			set { _tradePartnerPersonId = value; NotifyOfPropertyChange(nameof(TradePartnerPersonId)); }
		}

		private string _tradePartnerName;
		public string TradePartnerName {
			get => _tradePartnerName;
			set { _tradePartnerName = value; NotifyOfPropertyChange(nameof(TradePartnerName)); }
		}

		//Team Stuff
		private string _originalTeamDescription;
		/// <summary>
		/// Team descriptions are independent strings; nothing here builds them from the team IDs or
		/// numbers below.
		/// </summary>
		public string OriginalTeamDescription {
			get => _originalTeamDescription;
			set { _originalTeamDescription = value; NotifyOfPropertyChange(nameof(OriginalTeamDescription)); }
		}

		private string _tradeTeamDescription;
		public string TradeTeamDescription {
			get => _tradeTeamDescription;
			set { _tradeTeamDescription = value; NotifyOfPropertyChange(nameof(TradeTeamDescription)); }
		}

		private int _originalZensavanEventEntryId;
		public int OriginalZensavanEventEntryId {
			get => _originalZensavanEventEntryId;
			set { _originalZensavanEventEntryId = value; NotifyOfPropertyChange(nameof(OriginalZensavanEventEntryId)); }
		}

		private int _tradeZensavanEventEntryId;
		public int TradeZensavanEventEntryId {
			get => _tradeZensavanEventEntryId;
			set { _tradeZensavanEventEntryId = value; NotifyOfPropertyChange(nameof(TradeZensavanEventEntryId)); }
		}

        private int? _originalTeamId;
		public int? OriginalTeamId {
			get => _originalTeamId;
			set { _originalTeamId = value; NotifyOfPropertyChange(nameof(OriginalTeamId)); }
		}

		private int? _tradeTeamId;
		public int? TradeTeamId {
			get => _tradeTeamId;
			set { _tradeTeamId = value; NotifyOfPropertyChange(nameof(TradeTeamId)); }
		}

		private int? _originalTeamNumber;
		public int? OriginalTeamNumber {
			get => _originalTeamNumber;
			set { _originalTeamNumber = value; NotifyOfPropertyChange(nameof(OriginalTeamNumber)); }
		}

		private int? _tradeTeamNumber;
		public int? TradeTeamNumber {
			get => _tradeTeamNumber;
			set { _tradeTeamNumber = value; NotifyOfPropertyChange(nameof(TradeTeamNumber)); }
		}

		private bool _isTeamMove;
		public bool IsTeamMove {
			get => _isTeamMove;
			set { _isTeamMove = value; NotifyOfPropertyChange(nameof(IsTeamMove)); }
		}

		//GO Number
		private int _originalGoNumber;
		public int OriginalGoNumber {
			get => _originalGoNumber;
			set { _originalGoNumber = value; NotifyOfPropertyChange(nameof(OriginalGoNumber)); }
		}


		private int _tradeGoNumber;
		public int TradeGoNumber {
			get => _tradeGoNumber;
			set { _tradeGoNumber = value; NotifyOfPropertyChange(nameof(TradeGoNumber)); }
		}

		//Perf Number & Desc
		private int _originalPerfNumber;
		public int OriginalPerfNumber {
			get => _originalPerfNumber;
			set { _originalPerfNumber = value; NotifyOfPropertyChange(nameof(OriginalPerfNumber)); }
		}

		private string _originalPerfDescription;
		public string OriginalPerfDescription {
			get => _originalPerfDescription;
			set { _originalPerfDescription = value; NotifyOfPropertyChange(nameof(OriginalPerfDescription)); }
		}

		private DateTime _originalPerfDateTime;
		/// <summary>
		/// DateTime values in this class default to DateTime.MinValue until set.
		/// </summary>
		public DateTime OriginalPerfDateTime {
			get => _originalPerfDateTime;
			set { _originalPerfDateTime = value; NotifyOfPropertyChange(nameof(OriginalPerfDateTime)); }
		}

		private int _tradePerfNumber;
		public int TradePerfNumber {
			get => _tradePerfNumber;
			set { _tradePerfNumber = value; NotifyOfPropertyChange(nameof(TradePerfNumber)); }
		}

		private string _tradePerfDescription;
		public string TradePerfDescription {
			get => _tradePerfDescription;
			set { _tradePerfDescription = value; NotifyOfPropertyChange(nameof(TradePerfDescription)); }
		}

		private DateTime _tradePerfDateTime;
		public DateTime TradePerfDateTime {
			get => _tradePerfDateTime;
			set { _tradePerfDateTime = value; NotifyOfPropertyChange(nameof(TradePerfDateTime)); }
		}

		//Time
		private DateTime _time;
		/// <summary>
		/// Defaults to DateTime.MinValue, which the row constructors above treat as having no time
		/// when they compute TimeUTC.
		/// </summary>
		public DateTime Time {
			get => _time;
			set { _time = value; NotifyOfPropertyChange(nameof(Time)); }
		}

		private int _originalGoPosition;
		public int OriginalGoPosition {
			get => _originalGoPosition;
			set { _originalGoPosition = value; NotifyOfPropertyChange(nameof(OriginalGoPosition)); }
		}

		private int _tradeGoPosition;
		public int TradeGoPosition {
			get => _tradeGoPosition;
			set { _tradeGoPosition = value; NotifyOfPropertyChange(nameof(TradeGoPosition)); }
		}

		private int _originalCompetitionPosition;
		public int OriginalCompetitionPosition {
			get => _originalCompetitionPosition;
			set { _originalCompetitionPosition = value; NotifyOfPropertyChange(nameof(OriginalCompetitionPosition)); }
		}

		private int _tradeCompetitionPosition;
		public int TradeCompetitionPosition {
			get => _tradeCompetitionPosition;
			set { _tradeCompetitionPosition = value; NotifyOfPropertyChange(nameof(TradeCompetitionPosition)); }
		}

		private string _perfDescription;
		/// <summary>
		/// Unlike the row model's PerfDescription, this setter notifies only its own name, since no
		/// computed property here depends on it.
		/// </summary>
		public string PerfDescription {
			get => _perfDescription;
			set { _perfDescription = value; NotifyOfPropertyChange(nameof(PerfDescription)); }
		}

		/// <summary>
		/// Leaves every value at its default; callers fill in the properties after creating the
		/// instance.
		/// </summary>
		public BaseListSubItemDisplayModel() { }
	}
}
