/*
 * Builds a display row for one move record. It resolves the event, performance, team and person
 * labels from lookup tables passed in, then composes the human-readable PerfDescription and
 * ShortPerfDescription text. All of this work happens once, in the constructor. Later writes to
 * the flag and list properties raise change notifications but do not rebuild any description.
 * Every lookup falls back to an empty string, or to the item's own name, when the table is null or
 * lacks the key. Most of the values it sets, such as Time, Description and the Original and Trade
 * properties, come from BaseListSubItemDisplayModel.
 */
using Caliburn.Micro;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Client.Models
{
    public class ListMoveDisplayModel : BaseListSubItemDisplayModel
    {
		private MoveItemModel _item;
		private Boolean _isMove;
		private Boolean _isAdd;
		private Boolean _isDelete;
		private Boolean _isUpdate;
		private List<PersonModel> _relatedPersonModels;
		private List<Int32> _relatedPersonContestantNumbers;

		/// <summary>
		/// Leaves every field at its default and builds no description text.
		/// </summary>
		public ListMoveDisplayModel()
		{
		}

		public ListMoveDisplayModel(MoveItemModel item, Dictionary<Common.Enum.ZensavanEventIds, string> zensavanEventDescriptions, List<ListCompEventModel> zensavanCompetitionEventDescriptions, Dictionary<Int32, String> zensavanTeamDescriptions, Dictionary<Int32, String> zensavanPersonIdNames)
		{
			// A null item returns at once, leaving a row with default values and no descriptions.
			if (item == null)
			{
				return;
			}

			// With a null dictionary, the ?. call yields null, and null == true is false, so the
			// label falls back to String.Empty instead of throwing.
			String eventDescription = (zensavanEventDescriptions?.ContainsKey(item.EventId) == true) ? zensavanEventDescriptions[item.EventId] : String.Empty;
			// Performances are matched by ZensavanId against the move's competition event ids. If
			// several entries share an id, the first one wins.
			String originalPerfDescription = zensavanCompetitionEventDescriptions?.FirstOrDefault(x => x.ZensavanId == item.OriginalCompetitionEventId)?.Description ?? String.Empty;
			String tradePerfDescription = zensavanCompetitionEventDescriptions?.FirstOrDefault(x => x.ZensavanId == item.TradeCompetitionEventId)?.Description ?? String.Empty;
			// A null TeamId is looked up as key 0.
			String teamDescription = (zensavanTeamDescriptions?.ContainsKey(item.TeamId ?? 0) == true) ? zensavanTeamDescriptions[item.TeamId ?? 0] : String.Empty;
			// Uses the lookup name when the person id is present in the table. Otherwise it uses
			// item.Name, or an empty string when that is null.
			String originalName = zensavanPersonIdNames?.ContainsKey(item.PersonId) != true ? (item.Name ?? String.Empty) : zensavanPersonIdNames[item.PersonId];
            
			_item = item;
			_isAdd = item.IsAdd;
			_isDelete = item.IsDelete;
			_isUpdate = item.IsUpdate;
			_isMove = item.IsMove;
			_relatedPersonModels = item.AddedContestants;
			_relatedPersonContestantNumbers = item.AddedContestantNumbers;
			Time = item.MoveTime;
			Description = StringUtil.SafeTrim(item?.Description) ?? String.Empty;
            EventId = LegacyUtil.ToEventId(item.EventId);
			EventDescription = eventDescription;
			IsTeamMove = item.IsTeamMove;
			OriginalMemberPersonId = item.PersonId;
            OriginalMemberNumber = item.MemberNumber;
            // A missing card type defaults differently for each role: JALRANORCard for the member
            // and JALRANORPermit for the partner.
            OriginalMemberCardTypeId = item.MemberCardTypeId ?? Common.Enum.CardTypeIds.JALRANORCard;
			OriginalMemberName = originalName;
			OriginalContestantNumber = item.ContestantNumber;
			OriginalPartnerPersonId = item.PartnerPersonId;
			OriginalPartnerMemberNumber = item.PartnerMemberNumber;
			OriginalPartnerName = item.PartnerName;
            OriginalPartnerCardTypeId = item.PartnerCardTypeId ?? Common.Enum.CardTypeIds.JALRANORPermit;
			OriginalPartnerContestantNumber = item.PartnerContestantNumber; 
			OriginalCompetitionPosition = item.OriginalCompetitionPosition;
			OriginalGoNumber = item.OriginalGoNumber;
			OriginalGoPosition = item.OriginalGoPosition;
			OriginalPerfDescription = originalPerfDescription;
			OriginalPerfNumber = item.OriginalPerfNumber;
			OriginalPerfDateTime = item.OriginalPerfDateTime ?? DateTime.MinValue;
			OriginalTeamNumber = item.TeamNumber;
			OriginalTeamId = item.TeamId;
			OriginalTeamDescription = teamDescription;
			OriginalZensavanEventEntryId = item.OriginalEventEntryId;
			// The trade-side member and partner identity is cleared to null, 0 or default. Only
			// the go, position, performance, team and entry values are copied from the item.
			TradeMemberPersonId = null;
			TradeMemberNumber = 0;
			TradeMemberCardTypeId = default(Common.Enum.CardTypeIds);
			TradeMemberName = null;
			TradeContestantNumber = 0;
			TradePartnerPersonId = null;
			TradePartnerMemberNumber = 0;
			TradePartnerCardTypeId = default(Common.Enum.CardTypeIds);
			TradePartnerName = null;
			TradePartnerContestantNumber = 0;
			TradeCompetitionPosition = item.TradeCompetitionPosition;
			TradeGoNumber = item.TradeGoNumber;
			TradeGoPosition = item.TradeGoPosition;
			TradePerfDescription = tradePerfDescription;
			TradePerfNumber = item.TradePerfNumber;
			TradePerfDateTime = item.TradePerfDateTime ?? DateTime.MinValue;
			// The trade team reuses the item's single TeamNumber and TeamId, so the original and
			// trade team fields always match.
			TradeTeamNumber = item.TeamNumber;
			TradeTeamId = item.TeamId;
			TradeTeamDescription = teamDescription;
			TradeZensavanEventEntryId = item.TradeEventEntryId;

			String originalPerfDescriptionNormalized = StringUtil.SafeTrim(originalPerfDescription);
			String tradePerfDescriptionNormalized = StringUtil.SafeTrim(tradePerfDescription);
			// If the id is 0 or no label was found, FindPerfDescription rebuilds the label from
			// the event, performance number and go number. The original side passes the member's
			// PersonId, while the trade side passes 0.
			if (item.OriginalCompetitionEventId == 0 || String.IsNullOrWhiteSpace(originalPerfDescription))
			{
                originalPerfDescriptionNormalized = ListTurnoutDisplayModel.FindPerfDescription(zensavanCompetitionEventDescriptions, EventId, OriginalPerfNumber, OriginalGoNumber, 0, item.PersonId);
                OriginalPerfDescription = originalPerfDescriptionNormalized;
			}

			if (item.TradeCompetitionEventId == 0 || String.IsNullOrWhiteSpace(tradePerfDescription))
			{
                tradePerfDescriptionNormalized = ListTurnoutDisplayModel.FindPerfDescription(zensavanCompetitionEventDescriptions, EventId, TradePerfNumber, TradeGoNumber, 0, 0);
				TradePerfDescription = tradePerfDescriptionNormalized;
			}

			// Replaces the Description set earlier. Team moves get a "Team " prefix, so a
			// description of "12" becomes "Team 12".
			Description = IsTeamMove == false ? (StringUtil.SafeTrim(item?.Description) ?? String.Empty) : $"Team {StringUtil.SafeTrim(item?.Description) ?? String.Empty}";
			this.Description2 = String.Empty;

			// The add and delete branches return early, so the position-change text below never
			// applies to them.
			if (_isAdd)
			{
				// When a performance label exists, PerfDescription is the plain "Add Contestant"
				// and the short text carries the go and label. When no label exists,
				// PerfDescription spells out the go and position instead.
				if (!String.IsNullOrWhiteSpace(originalPerfDescriptionNormalized))
				{
					PerfDescription = $"Add Contestant";
				}
				else
				{
					PerfDescription = $"Add to Go {OriginalGoNumber} {originalPerfDescriptionNormalized} Position {OriginalCompetitionPosition}";
				}

				if (!String.IsNullOrWhiteSpace(originalPerfDescriptionNormalized))
				{
					ShortPerfDescription = $"Add Contestant: Go {OriginalGoNumber}, {originalPerfDescriptionNormalized}";
				}
				else
				{
					ShortPerfDescription = $"Add Contestant To Go {OriginalGoNumber}";
				}

				return;
			}
			else if (_isDelete)
			{
				// Mirrors the add branch: the label decides which of the two strings holds the
				// detail.
				if (!String.IsNullOrWhiteSpace(originalPerfDescriptionNormalized))
				{
					PerfDescription = $"Remove Contestant";
				}
				else
				{
					PerfDescription = $"Remove Contestant From Go {OriginalGoNumber} {originalPerfDescriptionNormalized} Position {OriginalCompetitionPosition}";
				}

				if (!String.IsNullOrWhiteSpace(originalPerfDescriptionNormalized))
				{
					ShortPerfDescription = $"Remove Contestant: Go {OriginalGoNumber}, {originalPerfDescriptionNormalized}";
				}
				else
				{
					ShortPerfDescription = $"Remove Contestant To Go {OriginalGoNumber}";
				}

				return;
			}

			// There are three cases, all compared case-insensitively by label. The first is the
			// same label and same position, which is shown as an update. The second is the same
			// label with a new position, shown as a move within one go or between two goes. The
			// third is a different label, shown as a move between performances. For example, Go 1
			// "A" position 3 moving to Go 2 "A" position 5 gives "A: Move from Go 1 Position 3 to
			// Go 2, Position 5".
			if (originalPerfDescriptionNormalized.Equals(tradePerfDescriptionNormalized, StringComparison.OrdinalIgnoreCase) &&
				OriginalCompetitionPosition == TradeCompetitionPosition)
			{
				PerfDescription = $"Go {OriginalGoNumber} {originalPerfDescriptionNormalized} - Update Position to {OriginalCompetitionPosition}";
				ShortPerfDescription = PerfDescription;
			}
			else if (originalPerfDescriptionNormalized.Equals(tradePerfDescriptionNormalized, StringComparison.OrdinalIgnoreCase))
			{
				if(OriginalGoNumber == TradeGoNumber)
				{
					PerfDescription = $"Go {OriginalGoNumber} {originalPerfDescriptionNormalized} - Move from Position {OriginalCompetitionPosition} to {TradeCompetitionPosition}";
				}
				else
				{
					PerfDescription = $"{originalPerfDescriptionNormalized}: Move from Go {OriginalGoNumber} Position {OriginalCompetitionPosition} to Go {TradeGoNumber}, Position {TradeCompetitionPosition}";
				}
				ShortPerfDescription = PerfDescription;
			}
			else
			{
				if (OriginalGoNumber == TradeGoNumber)
				{
					PerfDescription = $"Go {OriginalGoNumber}: Move from {originalPerfDescriptionNormalized} Position {OriginalCompetitionPosition} to {tradePerfDescriptionNormalized} Position {TradeCompetitionPosition}";
					ShortPerfDescription = $"Move performance in Go {OriginalGoNumber}";
				}
				else
				{
					PerfDescription = $"From Go {OriginalGoNumber} {originalPerfDescriptionNormalized} Position {OriginalCompetitionPosition} to Go {TradeGoNumber} {tradePerfDescriptionNormalized} Position {TradeCompetitionPosition}";
					ShortPerfDescription = $"Move from Go {OriginalGoNumber} to Go {TradeGoNumber}";
				}
			}
			
			// This overwrites every ShortPerfDescription set by the branches above, so every
			// update or move row ends with "Set Position" short text. For example, Go 2, label
			// "A", trade position 4 gives "Set Position: Go 2, A TO 4".
			if(!String.IsNullOrWhiteSpace(originalPerfDescriptionNormalized))
			{
				ShortPerfDescription = $"Set Position: Go {OriginalGoNumber}, {originalPerfDescriptionNormalized} TO {TradeCompetitionPosition}";
			}
			else
			{
				ShortPerfDescription = $"Set Position: Go {OriginalGoNumber} TO {TradeCompetitionPosition}";
			}
		}

		/// <summary>
		/// These setters only store the value and notify. They do not recompute PerfDescription or
		/// ShortPerfDescription.
		/// </summary>
		public MoveItemModel Item {
			get => _item;
			set {
				_item = value;
				NotifyOfPropertyChange(nameof(Item));
			}
		}

		public Boolean IsAdd {
			get => _isAdd;
			set {
				_isAdd = value;
				NotifyOfPropertyChange(nameof(IsAdd));
			}
		}

		public Boolean IsDelete {
			get => _isDelete;
			set {
				_isDelete = value;
				NotifyOfPropertyChange(nameof(IsDelete));
			}
		}

		public Boolean IsUpdate {
			get => _isUpdate;
			set {
				_isUpdate = value;
				NotifyOfPropertyChange(nameof(IsUpdate));
			}
		}

		public Boolean IsMove {
			get => _isMove;
			set {
				_isMove = value;
				NotifyOfPropertyChange(nameof(IsMove));
			}
		}

		public List<PersonModel> RelatedPersonModels {
			get => _relatedPersonModels;
			set {
				_relatedPersonModels = value;
				NotifyOfPropertyChange(nameof(RelatedPersonModels));
			}
		}

		public List<Int32> RelatedPersonContestantNumbers {
			get => _relatedPersonContestantNumbers;
			set {
				_relatedPersonContestantNumbers = value;
				NotifyOfPropertyChange(nameof(RelatedPersonContestantNumbers));
			}
		}
	}
}
