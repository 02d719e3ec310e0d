/*
 * Holds one row of a standings table for a single contestant or a team: the team and its members,
 * their contestant-event entries, per-member turnout, reride and ride-code maps, and the score,
 * place, payoff and average figures. The first constructor wraps one member in a one-member team
 * with one contestant event and one-entry turnout and reride maps. The second stores the given
 * collections directly. OrderedTeamMembers and the ContestantEvents getter join members to
 * contestant events on MemberId and sort the same way, so the two lists line up pair by pair. The
 * derived flags read the maps and give false when a map is null.
 */
using System.Collections.Generic;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models
{
	public class StandingModel
	{
		private Team _team;
		private List<ContestantEvent> _contestantEvents;
		private Dictionary<Member, TurnoutCode> _turnouts;
		private Dictionary<Member, bool> _rerides;
		/// <summary>
		/// Null means the row has no place; SortingPlace turns that into 99.
		/// </summary>
		private int? _place;
		private decimal? _goScoreOrTime;
		private decimal? _totalPayoff;
		private decimal? _goPayoff;
		private decimal? _totalGroundMoney;
		private decimal? _totalDayMoney;
		private decimal? _averageTotal;
		private int? _numberAverageScores;
		private int? _averagePlace;
		private int? _worldPlace;
		private decimal? _worldEarnings;
		private int _lastEntryGoPosition;
		private int _lastEntryCompetitionPosition;

		/// <summary>
		/// These four are only reached through their properties and start at false or 0, since no
		/// constructor sets them.
		/// </summary>
		private bool _highlightRow;
		private int _averageTies;
		private int _placeTies;
		private int _decimalPrecision;
		private Dictionary<Member, RideCodeIds?> _rideCodes;

		public StandingModel()
		{
		}

		/// <summary>
		/// The ride-code map always starts empty, and Team and member are never null after
		/// construction.
		/// </summary>
		public StandingModel(EventIds eventId, int? bracket, Member member, int contestantNumber, TurnoutCode turnout,
			bool hasReride, decimal? totalScore, decimal? averageTotal, int? numberAverageScores, int? averagePlace,
			decimal? totalPayoff, decimal? totalDayMoney, decimal? totalGroundMoney, decimal? goPayoff)
		{
			// A null member is replaced by a fresh Member, so the team, event and map entries
			// below still have something to point at.
			if(member == null)
				member = new Member();
			// TeamId is 0 and the back-reference to Team is null, so this member is not linked to
			// any stored team.
			Team = new Team {Members = new List<TeamMember> {new TeamMember{EventId = eventId, Team = null, Member = member, MemberId = member.MemberId, TeamId = 0}}};
			ContestantEvents =
				new List<ContestantEvent>
				{
					new ContestantEvent
					{
						Member = member,
						EventId = eventId,
						ContestantNumber = contestantNumber,
						MemberId = member.MemberId
					}
				};
			Turnouts = new Dictionary<Member, TurnoutCode>();
			// Turnouts and Rerides are keyed by this same member object, so lookups depend on how
			// Member compares as a key.
			Turnouts.Add(member, turnout);
			RideCodes = new Dictionary<Member, RideCodeIds?>();
			Rerides = new Dictionary<Member, bool>();
			Rerides.Add(member, hasReride);
			GoScoreOrTime = totalScore;
			AverageTotal = averageTotal;
			NumberAverageScores = numberAverageScores;
			AveragePlace = averagePlace;
			TotalPayoff = totalPayoff;
			GoPayoff = goPayoff;
			TotalGroundMoney = totalGroundMoney;
			TotalDayMoney = totalDayMoney;
			Bracket = bracket;
		}

		/// <summary>
		/// The lists and maps are stored as passed, so later changes by the caller show up in this
		/// row.
		/// </summary>
		public StandingModel(Team team, List<TeamMember> teamMembers, List<ContestantEvent> contestantEvents,
			Dictionary<Member, TurnoutCode> turnouts, Dictionary<Member, bool> rerides, decimal? totalScore, decimal? averageTotal,
			int? numberAverageScores, int? averagePlace, decimal? totalPayoff, decimal? totalDayMoney, decimal? totalGroundMoney, decimal? goPayoff)
		{
			Team = team ?? new Team();
			// This replaces any members the passed team already had with teamMembers, which may be
			// null.
			Team.Members = teamMembers;
			ContestantEvents = contestantEvents;
			Turnouts = turnouts;
			Rerides = rerides;
			RideCodes = new Dictionary<Member, RideCodeIds?>();
			GoScoreOrTime = totalScore;
			AverageTotal = averageTotal;
			NumberAverageScores = numberAverageScores;
			AveragePlace = averagePlace;
			TotalPayoff = totalPayoff;
			GoPayoff = goPayoff;
			TotalGroundMoney = totalGroundMoney;
			TotalDayMoney = totalDayMoney;

		}

		public int LastEntryGoPosition
		{
			get { return _lastEntryGoPosition; }
			set { _lastEntryGoPosition = value; }
		}

		public int LastEntryCompetitionPosition
		{
			get { return _lastEntryCompetitionPosition; }
			set { _lastEntryCompetitionPosition = value; }
		}

		public int? Bracket { get; set; }

		public int? Place
		{
			get { return _place; }
			set { _place = value; }
		}

		/// <summary>
		/// Unplaced rows sort after any real place below 99: Place 3 gives 3, while Place null
		/// gives 99.
		/// </summary>
		public int SortingPlace => _place ?? 99;

		public int DecimalPrecision
		{
			get { return _decimalPrecision; }
			set { _decimalPrecision = value; }
		}

		public int PlaceTies
		{
			get { return _placeTies; }
			set { _placeTies = value; }
		}

		public decimal? GoScoreOrTime
		{
			get { return _goScoreOrTime; }
			set { _goScoreOrTime = value; }
		}

		public decimal? TotalPayoff
		{
			get { return _totalPayoff; }
			set { _totalPayoff = value; }
		}

		public decimal? GoPayoff
		{
			get { return _goPayoff; }
			set { _goPayoff = value; }
		}

		public decimal? TotalGroundMoney
		{
			get { return _totalGroundMoney; }
			set { _totalGroundMoney = value; }
		}

		public decimal? TotalDayMoney
		{
			get { return _totalDayMoney; }
			set { _totalDayMoney = value; }
		}

		public decimal? AverageTotal
		{
			get { return _averageTotal; }
			set { _averageTotal = value; }
		}

		public int? NumberAverageScores
		{
			get { return _numberAverageScores; }
			set { _numberAverageScores = value; }
		}

		public int? AveragePlace
		{
			get { return _averagePlace; }
			set { _averagePlace = value; }
		}

		public int AverageTies
		{
			get { return _averageTies; }
			set { _averageTies = value; }
		}

		public Team Team
		{
			get { return _team; }
			set { _team = value; }
		}

		public int? WorldPlace
		{
			get { return _worldPlace; }
			set { _worldPlace = value; }
		}

		public decimal? WorldEarnings
		{
			get { return _worldEarnings; }
			set { _worldEarnings = value; }
		}

		/// <summary>
		/// This is an inner join, so members with no contestant event are dropped, and a member
		/// with two events appears twice. Ties in SequenceNumber fall back to ContestantNumber.
		/// </summary>
		public List<TeamMember> OrderedTeamMembers
		{
			get
			{
				if(_contestantEvents != null && _contestantEvents.Any() && Team != null && Team.Members != null && Team.Members.Any())
				{
					return Team.Members
						.Join(_contestantEvents,
							  i => i.MemberId,
							  o => o.MemberId,
							  (i, o) => new {i, o})
						.OrderBy(a => a.i.SequenceNumber)
						.ThenBy(a => a.o.ContestantNumber)
						.Select(a => a.i)
						.ToList();
				}
				// With no contestant events, members are sorted by SequenceNumber alone. A null or
				// empty member list is returned as it is, and a null Team gives null.
				if(Team != null && Team.Members != null && Team.Members.Any())
					return Team.Members.OrderBy(x => x.SequenceNumber).ToList();
				return Team?.Members;
			}
		}

		/// <summary>
		/// When both members and events exist, the getter builds a new joined and sorted list, so
		/// changes to it do not reach the stored field. Otherwise it returns the stored list
		/// itself.
		/// </summary>
		public List<ContestantEvent> ContestantEvents
		{
			get
			{
				if(_contestantEvents != null && _contestantEvents.Any() && Team != null && Team.Members != null && Team.Members.Any())
				{
					return Team.Members.Join(_contestantEvents, i => i.MemberId, o => o.MemberId, (i, o) => new {i, o})
						.OrderBy(a => a.i.SequenceNumber).ThenBy(a => a.o.ContestantNumber).Select(a => a.o).ToList();
				}
				return _contestantEvents;
			}
			set { _contestantEvents = value; }
		}

		public Dictionary<Member, TurnoutCode> Turnouts
		{
			get { return _turnouts; }
			set { _turnouts = value; }
		}

		public Dictionary<Member, RideCodeIds?> RideCodes
		{
			get { return _rideCodes; }
			set { _rideCodes = value; }
		}

		public Dictionary<Member, bool> Rerides
		{
			get { return _rerides; }
			set { _rerides = value; }
		}

		/// <summary>
		/// True as soon as any member's reride value is true.
		/// </summary>
		public bool HasReride
		{
			get
			{
				if(Rerides != null)
				{
					return Rerides.Count(x => x.Value) > 0;
				}
				return false;
			}
		}

		/// <summary>
		/// All three turnout flags read FirstTurnout, which rescans the map on each access.
		/// AdjustsPayoff then splits HasTurnout into the two cases that follow.
		/// </summary>
		public bool HasTurnout => FirstTurnout != null && FirstTurnout.TurnoutCodeId != 0;

		public bool HasTurnoutAffectsPayout => FirstTurnout != null && FirstTurnout.TurnoutCodeId != 0 && FirstTurnout.AdjustsPayoff;

		public bool HasTurnoutNotAffectsPayout => FirstTurnout != null && FirstTurnout.TurnoutCodeId != 0 && !FirstTurnout.AdjustsPayoff;

		/// <summary>
		/// True for any set code other than Unknown, Reride, RerideOption and RerideDeclined. This
		/// means an Injured code also makes this true.
		/// </summary>
		public bool HasDQRideCode
		{
			get
			{
				if(RideCodes != null)
				{
					return RideCodes.Any(x => x.Value != null && x.Value != RideCodeIds.Unknown && x.Value != RideCodeIds.Reride && x.Value != RideCodeIds.RerideOption && x.Value != RideCodeIds.RerideDeclined);
				}
				return false;
			}
		}

		public bool HasInjury
		{
			get
			{
				if(RideCodes != null)
				{
					return RideCodes.Any(x => x.Value != null && x.Value == RideCodeIds.Injured);
				}
				return false;
			}
		}

		public bool HighlightRow
		{
			get { return _highlightRow; }
			set { _highlightRow = value; }
		}

		/// <summary>
		/// Returns the value of the first entry whose code is set and has a non-zero TurnoutCodeId,
		/// in the dictionary's enumeration order. It gives null when no entry qualifies or the map
		/// is null.
		/// </summary>
		public TurnoutCode FirstTurnout
		{
			get
			{
				if(Turnouts != null)
				{
					if(Turnouts.Count(x => x.Value != null && x.Value.TurnoutCodeId != 0) > 0)
					{
						return Turnouts.FirstOrDefault(x => x.Value != null && x.Value.TurnoutCodeId != 0).Value;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// These four display lists are set only by callers; both constructors leave them null.
		/// </summary>
		public List<PointsLineItemElementModel<string>> ContestantNumberList { get; set; }
		public List<PointsLineItemElementModel<string>> ContestantNameList { get; set; }
		public List<PointsLineItemElementModel<string>> ContestantGoResultList { get; set; }
		public List<PointsLineItemElementModel<string>> ContestantAverageResultList { get; set; }
	}
}
