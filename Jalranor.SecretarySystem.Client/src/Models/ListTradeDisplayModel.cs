/*
 * Turns one trade record into a list row showing two entries trading places. The constructor
 * resolves event, performance and team names from the three lookup tables and copies the
 * original-side and trade-side fields from the record. When a performance name is missing it falls
 * back to ListTurnoutDisplayModel.FindPerfDescription, then composes the text lines shown in the
 * list. A null record, or the parameterless constructor, leaves every field at its default.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Client.Models
{
	public class ListTradeDisplayModel : BaseListSubItemDisplayModel
	{
		/// <summary>
		/// Backing field for Item; the constructor assigns it directly, so no change notification
		/// is raised during construction.
		/// </summary>
		private TradeItemModel _item;

		public ListTradeDisplayModel()
		{
		}

		public ListTradeDisplayModel(TradeItemModel item, Dictionary<ZensavanEventIds, string> zensavanEventDescriptions, List<ListCompEventModel> localCompetitionEventDescriptions, Dictionary<int, string> zensavanTeamDescriptions)
		{
			// A null record returns early, leaving every property at its default, because the rest
			// of the constructor dereferences item without checks.
			if (item == null) { return; }
			// Each lookup yields an empty string when its table is null or has no matching entry,
			// so missing reference data does not throw here. Competition events are matched on
			// ZensavanId against the record's two competition event ids.
			string eventDescription = (zensavanEventDescriptions?.ContainsKey(item.EventId) == true ? zensavanEventDescriptions[item.EventId] : string.Empty);
			string originalPerfDescription = (localCompetitionEventDescriptions?.FirstOrDefault(x => x.ZensavanId == item.OriginalCompetitionEventId)?.Description ?? string.Empty);
			string tradePerfDescription = (localCompetitionEventDescriptions?.FirstOrDefault(x => x.ZensavanId == item.TradeCompetitionEventId)?.Description ?? string.Empty);
			// A null team id is looked up under key 0, so a team table holding key 0 would supply
			// that name.
			string originalTeamDescription = (zensavanTeamDescriptions?.ContainsKey(item.OriginalTeamId ?? 0) == true ? zensavanTeamDescriptions[item.OriginalTeamId ?? 0] : string.Empty);
			string tradeTeamDescription = (zensavanTeamDescriptions?.ContainsKey(item.TradeTeamId ?? 0) == true ? zensavanTeamDescriptions[item.TradeTeamId ?? 0] : string.Empty);

			_item = item;
			EventId = item.EventId.ToEventId();
			EventDescription = eventDescription;
			IsTeamMove = item.IsTeamTrade;

			_item = item;
			Time = item.TradeTime;

			OriginalMemberNumber = item.OriginalMemberNumber;
			// Null card types become 0 for members but CardTypeIds.Unknown for partners, and null
			// performance dates become DateTime.MinValue.
			OriginalMemberCardTypeId = item.OriginalMemberCardTypeId ?? 0;
			OriginalMemberName = item.OriginalMemberName;
			OriginalMemberPersonId = item.OriginalPersonId;
			OriginalContestantNumber = item.OriginalContestantNumber;
			OriginalCompetitionPosition = item.OriginalCompetitionPosition;
			OriginalGoNumber = item.OriginalGoNumber;
			OriginalPerfDescription = originalPerfDescription;
			OriginalPerfNumber = item.OriginalPerfNumber;
			OriginalTeamNumber = item.OriginalTeamNumber;
			OriginalTeamDescription = originalTeamDescription;
			OriginalTeamId = item.OriginalTeamId;
			OriginalPerfDateTime = item.OriginalPerfDateTime ?? DateTime.MinValue;
			OriginalPartnerPersonId = item.OriginalPartnerPersonId;
			OriginalPartnerMemberNumber = item.OriginalPartnerMemberNumber;
			OriginalPartnerName = item.OriginalPartnerName;
			OriginalPartnerCardTypeId = item.OriginalPartnerCardTypeId ?? CardTypeIds.Unknown;
			OriginalPartnerContestantNumber = item.OriginalPartnerContestantNumber;
			OriginalZensavanEventEntryId = item.OriginalEventEntryId;

			TradeMemberNumber = item.TradeMemberNumber;
			TradeMemberCardTypeId = item.TradeMemberCardTypeId ?? 0;
			TradeMemberName = item.TradeMemberName;
			TradeMemberPersonId = item.TradePersonId;
			TradeContestantNumber = item.TradeContestantNumber;
			TradeCompetitionPosition = item.TradeCompetitionPosition;
			TradeGoNumber = item.TradeGoNumber;
			TradePerfDescription = tradePerfDescription;
			TradePerfNumber = item.TradePerfNumber;
			TradeTeamDescription = tradeTeamDescription;
			TradeTeamId = item.TradeTeamId;
			TradeTeamNumber = item.TradeTeamNumber;
			TradePerfDateTime = item.TradePerfDateTime ?? DateTime.MinValue;
			TradePartnerPersonId = item.TradePartnerPersonId;
			TradePartnerMemberNumber = item.TradePartnerMemberNumber;
			TradePartnerName = item.TradePartnerName;
			TradePartnerCardTypeId = item.TradePartnerCardTypeId ?? CardTypeIds.Unknown;
			TradePartnerContestantNumber = item.TradePartnerContestantNumber;
			TradeZensavanEventEntryId = item.TradeEventEntryId;

			Description = item?.Description?.SafeTrim() ?? string.Empty;

			var originalPerfDescriptionNormalized = originalPerfDescription.SafeTrim();
			var tradePerfDescriptionNormalized = tradePerfDescription.SafeTrim();
			// When the competition event id is 0 or its name was not found, the name is searched
			// by event, performance number and go number instead, passing go position 0 and using
			// the person id as the last tie breaker. Example: id 0 with perf number 3 considers
			// the local events of the same event whose CompetitionNumber is 3 or whose GoNumber
			// equals this go.
			if (item.OriginalCompetitionEventId == 0 || string.IsNullOrWhiteSpace(originalPerfDescription))
			{
				originalPerfDescriptionNormalized = ListTurnoutDisplayModel.FindPerfDescription(localCompetitionEventDescriptions, EventId,
					item.OriginalPerfNumber, item.OriginalGoNumber, 0, item.OriginalPersonId);
				OriginalPerfDescription = originalPerfDescriptionNormalized;
			}
			if (item.TradeCompetitionEventId == 0 || string.IsNullOrWhiteSpace(tradePerfDescription))
			{
				tradePerfDescriptionNormalized = ListTurnoutDisplayModel.FindPerfDescription(localCompetitionEventDescriptions, EventId,
					item.TradePerfNumber, item.TradeGoNumber, 0, item.TradePersonId);
				TradePerfDescription = tradePerfDescriptionNormalized;
			}

			// Replaces the Description set above, prefixing "Team " for team moves.
			Description = (
				IsTeamMove ? string.Format("Team {0}", item.Description.SafeTrim()) : 
				item.Description.SafeTrim() ?? string.Empty
				);

			Description2 = string.Empty;

			// The performer shown is the trade-side member, and the partner is appended after a
			// slash only when both names are present.
			var performerName = TradeMemberName.SafeTrim();
			if (!string.IsNullOrWhiteSpace(performerName) && !string.IsNullOrWhiteSpace(TradePartnerName))
			{
				performerName += string.Format(" / {0}", TradePartnerName);
			}
			// The short text always names the original go number, even when the trade side is in a
			// different go.
			ShortDescription = (
				(IsTeamMove ? "Team " : string.Empty) +
				string.Format("Trade Go {0}", item?.OriginalGoNumber ?? 0) +
				(!string.IsNullOrWhiteSpace(performerName) ? string.Format(" with {0})", performerName) : string.Empty)
				);

			// The wording is chosen in four ways. Equal performance names (ordinal,
			// case-insensitive) read as a move, and different names read as a trade. Each case
			// then splits on whether the go numbers match. Example: both names "Open 1", go 1
			// position 3 to go 2 position 5 gives "Open 1: Move from Go 1 Position 3 to GO 2
			// Position 5".
			if (originalPerfDescriptionNormalized.Equals(tradePerfDescriptionNormalized, StringComparison.OrdinalIgnoreCase))
			{
				if (OriginalGoNumber == TradeGoNumber)
				{
					PerfDescription = string.Format("Go {0} {1} - Move from Position {2} to {3}", OriginalGoNumber, originalPerfDescriptionNormalized,
						OriginalCompetitionPosition, TradeCompetitionPosition);
				}
				else
				{
					PerfDescription = string.Format("{0}: Move from Go {1} Position {2} to GO {3} Position {4}", originalPerfDescriptionNormalized,
						OriginalGoNumber, OriginalCompetitionPosition, TradeGoNumber, TradeCompetitionPosition);
				}
			}
			else
			{
				if (OriginalGoNumber == TradeGoNumber)
				{
					PerfDescription = string.Format("Go {0}: Trade from {1} Position {2} to {3} Position {4}", OriginalGoNumber,
						originalPerfDescriptionNormalized, OriginalCompetitionPosition, tradePerfDescriptionNormalized, TradeCompetitionPosition);
				}
				else
				{
					PerfDescription = string.Format("Trade from Go {0} {1} Position {2} to GO {3} {4} Position {5}", OriginalGoNumber,
						originalPerfDescriptionNormalized, OriginalCompetitionPosition, TradeGoNumber, tradePerfDescriptionNormalized, TradeCompetitionPosition);
				}
			}
			// Pairs are shown only when both partner names are present; otherwise only the two
			// trimmed member names are listed.
			if (!string.IsNullOrWhiteSpace(OriginalPartnerName) && !string.IsNullOrWhiteSpace(TradePartnerName))
			{
				ShortPerfDescription = string.Format("Go {0} Trade: {1} / {2}  &  {3} / {4}", OriginalGoNumber, 
					OriginalMemberName, OriginalPartnerName, TradeMemberName, TradePartnerName);
			}
			else
			{
				ShortPerfDescription = string.Format("Go {0} Trade: {1}  &  {2}", OriginalGoNumber, OriginalMemberName.SafeTrim(), TradeMemberName.SafeTrim());
			}
		}

		/// <summary>
		/// Setting Item only stores and announces the new record; the texts built by the
		/// constructor are not rebuilt.
		/// </summary>
		public TradeItemModel Item
		{
			get => _item;
			set
			{
				_item = value;
				NotifyOfPropertyChange(nameof(Item));
			}
		}
	}
}
