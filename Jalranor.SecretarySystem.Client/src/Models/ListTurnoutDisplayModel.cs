/*
 * Turns one turnout record, the setting or removal of a turnout code on an entry, into a list row.
 * The constructor may first re-map a TR event to TRHD or TRHL, then resolves names from the lookup
 * tables. It fills the original side from the record, blanks the trade side, and composes the
 * texts from the removal flag and the partner plan. FindPerfDescription is the shared fallback for
 * naming a performance and is also called by the trade row. The properties below hold the
 * turnout-specific state.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Client.Models
{
	public class ListTurnoutDisplayModel : BaseListSubItemDisplayModel
	{
		/// <summary>
		/// Turnout-specific state copied from the record in the constructor and exposed through the
		/// properties below.
		/// </summary>
		private TurnoutItemModel _item;
		private string _legacyPlaceDescription;
		private bool _isTurnoutRemoval;
		private TurnoutCodeIds? _originalTurnoutId;
		private TurnoutCodeIds? _newTurnoutId;
		private bool _turningOutPartner;
		private bool _replacingPartner;
		private bool _teamStatusUndecided;
		private TurnoutPartnerPlanIds? _partnerPlanId;
		private string _partnerPlanDescription;

		public ListTurnoutDisplayModel()
		{
		}

		public ListTurnoutDisplayModel(TurnoutItemModel item, Dictionary<ZensavanEventIds, string> zensavanEventDescriptions, List<ListCompEventModel> localCompetitionEventDescriptions, Dictionary<int, string> zensavanPersonIdNames)
		{
			if (item == null) { return; }
			_item = item;
			EventId = item.EventId.ToEventId();
			// A TR entry is shown under TRHD when any local TRHD event lists this person,
			// otherwise under TRHL when a TRHL event does, otherwise it stays TR. The record's own
			// EventId is overwritten in both re-mapped cases, so the caller's item changes and the
			// event description lookup below reads the new value.
			if (item.EventId.ToEventId() == EventIds.TR)
			{
				var qualifyingEvt = localCompetitionEventDescriptions.Where(c => c.EventId == EventIds.TRHD && c.ZensavanPersonIds.Contains(item.PersonId));
				if (qualifyingEvt != null && qualifyingEvt.Count() > 0)
				{
					EventId = EventIds.TRHD;
					item.EventId = ZensavanEventIds.TR;
				}
				else
				{
					qualifyingEvt = localCompetitionEventDescriptions.Where(c => c.EventId == EventIds.TRHL && c.ZensavanPersonIds.Contains(item.PersonId));
					if (qualifyingEvt != null && qualifyingEvt.Count() > 0)
					{
						EventId = EventIds.TRHL;
						item.EventId = ZensavanEventIds.TRHL;
					}
				}
			}

			string eventDescription = (zensavanEventDescriptions?.ContainsKey(item.EventId) == true ? zensavanEventDescriptions[item.EventId] : string.Empty);
			// The person name prefers the table over the record's MemberName. A null partner id is
			// looked up under key 0.
			string personName = (zensavanPersonIdNames?.ContainsKey(item.PersonId) == true ? zensavanPersonIdNames[item.PersonId] : item.MemberName ?? string.Empty);
			string partnerName = (zensavanPersonIdNames?.ContainsKey(item.PartnerPersonId ?? 0) == true ? zensavanPersonIdNames[item.PartnerPersonId ?? 0] : item.PartnerMemberName ?? string.Empty);
			// The performance name must match both the event and the performance number, with TR
			// accepting either TRHD or TRHL; the first match wins.
			string competitionEventDescription = localCompetitionEventDescriptions?.FirstOrDefault(x => 
				((EventId != EventIds.TR && x.EventId == EventId) ||
				(EventId == EventIds.TR && (x.EventId == EventIds.TRHD || x.EventId == EventIds.TRHL))) 
				&& x.CompetitionNumber == item.PerfNumber)?.Description ?? string.Empty;

			EventDescription = eventDescription;

			_isTurnoutRemoval = item.IsTurnoutRemoval;
			_originalTurnoutId = item.OriginalTurnoutId;
			_newTurnoutId = item.NewTurnoutId;
			// Three partner-plan values count as turning out the partner, while ReplacingMember
			// and TeamStatusUndecided get their own flags; these flags select the Description2
			// text below.
			_turningOutPartner = (item.PartnerPlanId == TurnoutPartnerPlanIds.TurnoutOutPartner ||
				item.PartnerPlanId == TurnoutPartnerPlanIds.DrawingOutPartner || item.PartnerPlanId == TurnoutPartnerPlanIds.DoctorReleasingPartner) ? true : false;
			_replacingPartner = (item.PartnerPlanId == TurnoutPartnerPlanIds.ReplacingMember ? true : false);
			_teamStatusUndecided = (item.PartnerPlanId == TurnoutPartnerPlanIds.TeamStatusUndecided ? true : false);
			_partnerPlanId = item.PartnerPlanId;
			_partnerPlanDescription = item.PartnerPlanDescription;

			_item = item;
			Time = item.TurnoutTime;

			_legacyPlaceDescription = item.LegacyPlaceDescription;
			OriginalMemberPersonId = item.PersonId;
			OriginalMemberNumber = item.MemberNumber;
			OriginalMemberName = personName;
			OriginalMemberCardTypeId = item.MemberCardTypeId;
			OriginalContestantNumber = item.ContestantNumber;
			OriginalPartnerPersonId = item.PartnerPersonId;
			OriginalPartnerMemberNumber = item.PartnerMemberNumber ?? 0;
			// Here the record's partner name wins over the table lookup, the reverse of the
			// member-name order above.
			OriginalPartnerName = item.PartnerMemberName ?? partnerName;
			OriginalPartnerCardTypeId = item.PartnerCardTypeId ?? CardTypeIds.Unknown;
			OriginalPartnerContestantNumber = item.PartnerContestantNumber ?? 0;
			OriginalZensavanEventEntryId = item.EventEntryId;
			OriginalGoNumber = item.GoNumber;
			OriginalPerfNumber = item.PerfNumber;
			OriginalPerfDescription = item.PerfDescription;
			OriginalPerfDateTime = item.PerfDateTime ?? DateTime.MinValue;
			OriginalTeamId = item.TeamId;
			OriginalTeamNumber = item.TeamNumber;

			// A turnout has no trade side, so those fields are blanked, but the team is kept on
			// both sides.
			TradeMemberPersonId = null;
			TradeMemberNumber = 0;
			TradeMemberName = string.Empty;
			TradeMemberCardTypeId = 0;
			TradeContestantNumber = 0;
			TradePartnerPersonId = null;
			TradePartnerMemberNumber = 0;
			TradePartnerName = string.Empty;
			TradePartnerCardTypeId = 0;
			TradePartnerContestantNumber = 0;
			TradeZensavanEventEntryId = 0;
			TradeGoNumber = 0;
			TradePerfNumber = 0;
			TradePerfDescription = string.Empty;
			TradePerfDateTime = DateTime.MinValue;
			TradeTeamId = item.TeamId;
			TradeTeamNumber = item.TeamNumber;

			Description = item?.Description?.SafeTrim() ?? string.Empty;
			// These are the default texts for adding a code; the removal branch below overwrites
			// both.
			ShortDescription = (
				string.Format("Setting Turnout Code to {0} for Go {1}", _newTurnoutId.GetDescription(), OriginalGoNumber)
				);
			ShortPerfDescription = (
				string.Format("Setting Turnout Code to {0} for Go {1}", _newTurnoutId.GetDescription(), OriginalGoNumber)
				);

			var performanceDescription = competitionEventDescription.SafeTrim();
			// With no performance number or no direct match, the name comes from
			// FindPerfDescription with go position 0.
			if (item.PerfNumber == 0 || string.IsNullOrWhiteSpace(competitionEventDescription))
			{
				performanceDescription = FindPerfDescription(localCompetitionEventDescriptions, EventId, item.PerfNumber, item.GoNumber, 0, OriginalMemberPersonId);
			}
			// An empty result leaves PerfDescription untouched, and the record's
			// OriginalPerfDescription is filled only when it is blank.
			if (!string.IsNullOrWhiteSpace(performanceDescription))
			{
				PerfDescription = performanceDescription;
				if (string.IsNullOrWhiteSpace(OriginalPerfDescription))
				{
					OriginalPerfDescription = performanceDescription;
				}
			}

			//Turnout code removal
			if (_isTurnoutRemoval)
			{
				// Removal texts name the original code rather than the new one.
				Description2 = string.Format("Remove {0}", _originalTurnoutId.GetDescription());
				ShortDescription = (
					string.Format("Remove {0} for Go {1}", _originalTurnoutId.GetDescription(), OriginalGoNumber)
					);
				ShortPerfDescription = (
					string.Format("Remove {0} for Go {1} - {2}", _originalTurnoutId.GetDescription(), OriginalGoNumber, performanceDescription)
					);
			}

			//Turnout code added
			else
			{
				if (_replacingPartner || _turningOutPartner || _teamStatusUndecided) // Team Trade based on Turnout
				{
					// An explicit plan description from the record takes precedence. Otherwise the
					// flags are checked in the order replacing, turning out, undecided. Example:
					// ReplacingMember with no plan text and partner 42 named X gives "Replacing
					// partner #42 X".
					Description2 = !string.IsNullOrWhiteSpace(item.PartnerPlanDescription) ? item.PartnerPlanDescription.SafeTrim() :
						_replacingPartner ? string.Format("Replacing partner #{0} {1}", OriginalPartnerMemberNumber, OriginalPartnerName) :
						_turningOutPartner ? string.Format("Replacing partner #{0} {1}", OriginalPartnerMemberNumber, OriginalPartnerName) :
						string.Format("Team Status undecided - Partner #{0} {1}", OriginalPartnerMemberNumber, OriginalPartnerName);
					ShortPerfDescription = string.Format("Turnout: {0} for Go {1} - {2}", _newTurnoutId.GetDescription(), OriginalGoNumber, performanceDescription);
				}

				else // Normal Turnout Code = Not team trade
				{
					Description2 = string.Empty;
					ShortPerfDescription = string.Format("Turnout: {0} for Go {1} - {2}", _newTurnoutId.GetDescription(), OriginalGoNumber, performanceDescription);
				}
			}
		}
		/// <summary>
		/// Gathers local events of the same event (TR also matching TRHD and TRHL) whose
		/// CompetitionNumber equals a positive competitionNumber or whose GoNumber equals goNumber.
		/// It returns one candidate's trimmed name, or an empty string when the list is null or
		/// nothing matches. Among several candidates it tries, in order, exact go-position
		/// membership, go-position range, and the person id, and otherwise takes the first.
		/// Example: candidates with positions {1,2} and {0,4} and goPosition 0 choose the second.
		/// </summary>
		public static string FindPerfDescription(List<ListCompEventModel> localCompetitionEventDescriptions,
			EventIds eventId, int competitionNumber, int goNumber, int goPosition, int? personId)
		{
			string performanceDescription = string.Empty;
			List<ListCompEventModel> perfDescriptions = localCompetitionEventDescriptions?.Where(x => 
				((eventId != EventIds.TR && x.EventId == eventId) || (eventId == EventIds.TR && 
				(x.EventId == EventIds.TRHD || x.EventId == EventIds.TRHL))) && 
				((competitionNumber > 0 && competitionNumber == x.CompetitionNumber) || x.GoNumber == goNumber)
				)?.ToList();

			if (perfDescriptions != null && perfDescriptions.Any())
			{
				if (perfDescriptions.Count > 1)
				{
					var solePerfDescriptions = perfDescriptions.FirstOrDefault(x =>
						(x.GoPositions != null && x.GoPositions.Any()) &&
						(x.GoPositions.Contains(goPosition)));
					if (solePerfDescriptions == null)
					{
						// Range test is Min ≤ goPosition ≤ Max, so a position falling in a gap of
						// the list still counts as covered.
						solePerfDescriptions = perfDescriptions.FirstOrDefault(x =>
						(x.GoPositions != null && x.GoPositions.Any()) &&
						(x.GoPositions.Min() <= goPosition) && !(x.GoPositions.Max() < goPosition));
					}
					if (solePerfDescriptions == null)
					{
						// A null personId compares as false here, so the person match is skipped.
						if (personId > 0)
						{
							solePerfDescriptions = perfDescriptions.FirstOrDefault(x =>
							(x.ZensavanPersonIds != null && x.ZensavanPersonIds.Any()) &&
							(x.ZensavanPersonIds.Contains((int)personId)));
						}
					}
					if (solePerfDescriptions != null)
					{
						performanceDescription = solePerfDescriptions.Description.SafeTrim();
					}
					else
					{
						performanceDescription = perfDescriptions.First().Description.SafeTrim();
					}
				}
				else
				{
					performanceDescription = perfDescriptions.First().Description.SafeTrim();
				}
			}

			return performanceDescription;
		}

		/// <summary>
		/// Each setter below only stores its value and raises a change notification; none rebuilds
		/// the texts composed in the constructor, so changing a flag after construction leaves
		/// those texts as they were.
		/// </summary>
		public TurnoutItemModel Item
		{
			get => _item;
			set
			{
				_item = value;
				NotifyOfPropertyChange(nameof(Item));
			}
		}
		public string LegacyPlaceDescription
		{
			get => _legacyPlaceDescription;
			set
			{
				_legacyPlaceDescription = value;
				NotifyOfPropertyChange(nameof(LegacyPlaceDescription));
			}
		}
		public TurnoutPartnerPlanIds? PartnerPlanId
		{
			get => _partnerPlanId;
			set
			{
				_partnerPlanId = value;
				NotifyOfPropertyChange(nameof(PartnerPlanId));
			}
		}
		public string PartnerPlanDescription
		{
			get => _partnerPlanDescription;
			set
			{
				_partnerPlanDescription = value;
				NotifyOfPropertyChange(nameof(PartnerPlanDescription));
			}
		}
		public bool IsTurnoutRemoval
		{
			get => _isTurnoutRemoval;
			set
			{
				_isTurnoutRemoval = value;
				NotifyOfPropertyChange(nameof(IsTurnoutRemoval));
			}
		}
		public TurnoutCodeIds? OriginalTurnoutId
		{
			get => _originalTurnoutId;
			set
			{
				_originalTurnoutId = value;
				NotifyOfPropertyChange(nameof(OriginalTurnoutId));
			}
		}
		public TurnoutCodeIds? NewTurnoutId
		{
			get => _newTurnoutId;
			set
			{
				_newTurnoutId = value;
				NotifyOfPropertyChange(nameof(NewTurnoutId));
			}
		}
		public bool TurningOutPartner
		{
			get => _turningOutPartner;
			set
			{
				_turningOutPartner = value;
				NotifyOfPropertyChange(nameof(TurningOutPartner));
			}
		}
		public bool ReplacingPartner
		{
			get => _replacingPartner;
			set
			{
				_replacingPartner = value;
				NotifyOfPropertyChange(nameof(ReplacingPartner));
			}
		}
		public bool TeamStatusUndecided
		{
			get => _teamStatusUndecided;
			set
			{
				_teamStatusUndecided = value;
				NotifyOfPropertyChange(nameof(TeamStatusUndecided));
			}
		}
	}
}
