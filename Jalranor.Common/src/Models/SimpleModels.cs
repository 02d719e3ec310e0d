/*
 * Declares plain data classes that hold auto-properties only and no logic. The trade and turnout
 * records describe contestants, partners, performances and teams. The turnout/trade process log
 * entry adds archive ids and processing and error state. The last three classes carry an upload
 * request result, a keyed user setting and a world standing row. Two of the classes derive from
 * ZensavanModelBase. Nothing here validates or cross-checks values; callers fill and read them.
 */
using System;
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models {
	/// <summary>
	/// Fields come in parallel Original/Trade sets, each covering member and partner identity, go,
	/// perf, competition event, event entry, team and competition position, so one instance holds
	/// both sides of a trade.
	/// </summary>
	public class TradeItemModel  {
		public string Description { get; set; }
		public DateTime TradeTime { get; set; }
		/// <summary>
		/// Kept as a separate value from TradeTime; nothing in the class derives one from the other
		/// or keeps them in step.
		/// </summary>
		public DateTime TradeTimeUTC { get; set; }

		public ZensavanEventIds EventId { get; set; }

		public bool IsTeamTrade { get; set; }

		public int OriginalMemberNumber { get; set; }
		public int OriginalContestantNumber { get; set; }
		/// <summary>
		/// Endorsement and card type are nullable, but member and partner numbers are plain ints,
		/// so a missing partner reads as 0 rather than null.
		/// </summary>
		public int? OriginalMemberEndorsementTypeId { get; set; }
		public CardTypeIds? OriginalMemberCardTypeId { get; set; }
		public string OriginalMemberName { get; set; }
		public int OriginalPersonId { get; set; }
		public int OriginalPartnerMemberNumber { get; set; }
		public int OriginalPartnerContestantNumber { get; set; }
		public int? OriginalPartnerEndorsementTypeId { get; set; }
		public CardTypeIds? OriginalPartnerCardTypeId { get; set; }
		public string OriginalPartnerName { get; set; }
		public int OriginalPartnerPersonId { get; set; }

		public int TradeMemberNumber { get; set; }
		public string TradeMemberName { get; set; }
		public int TradeContestantNumber { get; set; }
		public int? TradeMemberEndorsementTypeId { get; set; }
		public CardTypeIds? TradeMemberCardTypeId { get; set; }
		public int TradePersonId { get; set; }
		public int TradePartnerMemberNumber { get; set; }
		public int TradePartnerContestantNumber { get; set; }
		public int? TradePartnerEndorsementTypeId { get; set; }
		public CardTypeIds? TradePartnerCardTypeId { get; set; }
		public string TradePartnerName { get; set; }
		public int TradePartnerPersonId { get; set; }

		public int OriginalGoNumber { get; set; }
		public int TradeGoNumber { get; set; }
		public int OriginalPerfNumber { get; set; }
		public int TradePerfNumber { get; set; }

		/// <summary>
		/// Nullable, so a perf with no scheduled time stays null instead of DateTime.MinValue.
		/// </summary>
		public DateTime? OriginalPerfDateTime { get; set; }
		public DateTime? TradePerfDateTime { get; set; }

		public int OriginalCompetitionEventId { get; set; }
		public int OriginalEventEntryId { get; set; }
		public int TradeCompetitionEventId { get; set; }
		public int TradeEventEntryId { get; set; }

		// used for team events
		public int? OriginalTeamId { get; set; }
		/// <summary>
		/// Team ids are nullable while team numbers are plain ints, so a non-team trade has null
		/// ids but team numbers of 0.
		/// </summary>
		public int? TradeTeamId { get; set; }
		public int OriginalTeamNumber { get; set; }
		public int TradeTeamNumber { get; set; }

		public int OriginalCompetitionPosition { get; set; }
		public int TradeCompetitionPosition { get; set; }
	}

	/// <summary>
	/// Unlike the trade model, MemberCardTypeId here is a non-nullable CardTypeIds, while every
	/// partner field is nullable, so an entry without a partner shows null partner values.
	/// </summary>
	public class TurnoutItemModel {

		public string Description { get; set; }
		public ZensavanEventIds EventId { get; set; }
		public string PerfDescription { get; set; }

		public int MemberNumber { get; set; }
		public int ContestantNumber { get; set; }
		public int? MemberEndorsementTypeId { get; set; }
		public CardTypeIds MemberCardTypeId { get; set; }
		public string MemberName { get; set; }

		public int GoNumber { get; set; }
		
		public int PerfNumber { get; set; }
		public DateTime? PerfDateTime { get; set; }
		public string LegacyPlaceDescription { get; set; }

		public DateTime TurnoutTime { get; set; }
		public DateTime TurnoutTimeUTC { get; set; }
		public int PersonId { get; set; }
		public int EventEntryId { get; set; }

		public int? TeamId { get; set; }
		public int? TeamNumber { get; set; }

		public int? PartnerMemberNumber { get; set; }
		public int? PartnerContestantNumber { get; set; }
		public int? PartnerEndorsementTypeId { get; set; }
		public CardTypeIds? PartnerCardTypeId { get; set; }
		public int? PartnerPersonId { get; set; }
		public string PartnerMemberName { get; set; }
		public TurnoutPartnerPlanIds? PartnerPlanId { get; set; }
		public string PartnerPlanDescription { get; set; }

		/// <summary>
		/// Both turnout codes are nullable; IsTurnoutRemoval is set on its own and is not computed
		/// from them.
		/// </summary>
		public TurnoutCodeIds? OriginalTurnoutId { get; set; }
		public TurnoutCodeIds? NewTurnoutId { get; set; }
		public bool IsTurnoutRemoval { get; set; }
	}

	/// <summary>
	/// Stores card types as int? and the event as EventIds rather than CardTypeIds and
	/// ZensavanEventIds, so a conversion from the item models has to map these explicitly.
	/// </summary>
	public class TurnoutTradeProcessLogModel : ZensavanModelBase {
		
		/// <summary>
		/// The archive id is a long while the live log id is an int, so the two are separate keys,
		/// not copies.
		/// </summary>
		public long ArchiveTurnoutTradeProcessLogId { get; set; }
		public int TurnoutTradeProcessLogId { get; set; }
		public int RodeoId { get; set; }
		public DateTime? ActualLegacyDate { get; set; }
		public TurnoutTradeProcessLogActionType ActionType { get; set; }
		public string Description { get; set; }
		public EventIds? EventId { get; set; }
		public bool IsTeamAction { get; set; }
		
		public int Go { get; set; }
		public int PerfNumber { get; set; }
		public string PerfDescription { get; set; }
		public int PerfPosition { get; set; }
		
		public int? MemberNumber { get; set; }
		public string MemberPrefix { get; set; }
		public int? MemberCardTypeId { get; set; }
		public int? MemberContestantNo { get; set; }
		public string MemberName { get; set; }
		public int? MemberZensavanPersonId { get; set; }
		
		public int? PartnerNumber { get; set; }
		public string PartnerPrefix { get; set; }
		public int? PartnerCardTypeId { get; set; }
		public int? PartnerContestantNo { get; set; }
		public string PartnerName { get; set; }
		public int? PartnerZensavanPersonId { get; set; }
		
		/// <summary>
		/// The Trade* block mirrors the Go/Perf/Member/Partner blocks above it, field for field.
		/// </summary>
		public int TradeGo { get; set; }
		public int TradePerfNumber { get; set; }
		public string TradePerfDescription { get; set; }
		public int TradePerfPosition { get; set; }
		
		public int? TradeMemberNumber { get; set; }
		public string TradeMemberPrefix { get; set; }
		public int? TradeMemberCardTypeId { get; set; }
		public int? TradeMemberContestantNo { get; set; }
		public string TradeMemberName { get; set; }
		public int? TradeMemberZensavanPersonId { get; set; }

		public int? TradePartnerNumber { get; set; }
		public string TradePartnerPrefix { get; set; }
		public int? TradePartnerCardTypeId { get; set; }
		public int? TradePartnerContestantNo { get; set; }
		public string TradePartnerName { get; set; }
		public int? TradePartnerZensavanPersonId { get; set; }
		
		public int? TurnoutId { get; set; }
		public int? NewTurnoutId { get; set; }
		public DateTime? TurnoutDateUTC { get; set; }
		public int? PartnerPlanId { get; set; }
		public string PartnerPlanDesc { get; set; }

		public int? TeamId { get; set; }
		public int? TeamNumber { get; set; }
		public int? TradeTeamId { get; set; }
		public int? TradeTeamNumber { get; set; }

		/// <summary>
		/// Each status flag has its own date, and nothing here sets a date when a flag changes.
		/// Callers must update both, for example IsProcessed together with ProcessedDate.
		/// </summary>
		public DateTime? FirstViewedDate { get; set; }
		public DateTime? LastViewedDate { get; set; }
		public bool IsProcessed { get; set; }
		public DateTime? ProcessedDate { get; set; }
		public bool IsError { get; set; }
		public DateTime? ErrorDate { get; set; }
		public bool ErrorResolved { get; set; }
	}

	/// <summary>
	/// Success and Message describe the outcome, while the two flags report rodeo and lock state
	/// independently of Success.
	/// </summary>
	public class UploadRequestResultModel {
		public bool Success { get; set; }
		public string Message { get; set; }
		public bool IsV3Rodeo { get; set; }
		public bool IsUploadLocked { get; set; }
	}

	/// <summary>
	/// Value is stored as a string whatever it represents, so callers parse it themselves.
	/// </summary>
	public class UserSettingModel : ZensavanModelBase {
		public long ArchiveUserSettingId { get; set; }
		public int RodeoId { get; set; }
		public string Key { get; set; }
		public string UserName { get; set; }
		public string Value { get; set; }
	}

	public class WorldStandingRecord {
		public string ContestantName { get; set; }
		public string ContestantHome { get; set; }
		public int ContestantCardNbr { get; set; }
		/// <summary>
		/// Points is decimal, so fractional totals are kept exactly.
		/// </summary>
		public decimal Points { get; set; }
		public string Event { get; set; }
		/// <summary>
		/// Rank and PrevRank are strings, so sorting them as text is not numeric: "10" comes before
		/// "2".
		/// </summary>
		public string Rank { get; set; }
		public string PrevRank { get; set; }
		public string City { get; set; }
		public string State { get; set; }
	}
}
