using Caliburn.Micro;

namespace Jalranor.SecretarySystem.Client.Models.Flow
{
    /// <summary>
    /// One contestant (or team) of a flow node: the entry, its result, standing and where it
    /// advances to.
    /// </summary>
    public class FlowContestantSummary : PropertyChangedBase
    {
        private int _position;
        private bool _isAdvancing;
        private bool _isEliminated;
        private string _advancingTo;

        public int EventEntryId { get; set; }

        public int MemberId { get; set; }

        public int? TeamId { get; set; }

        public int CompetitionEventId { get; set; }

        public int GoNumber { get; set; }

        public string Name { get; set; }

        public int Position
        {
            get => _position;
            set
            {
                _position = value;
                NotifyOfPropertyChange(() => Position);
            }
        }

        public bool IsAdvancing
        {
            get => _isAdvancing;
            set
            {
                _isAdvancing = value;
                NotifyOfPropertyChange(() => IsAdvancing);
            }
        }

        public bool IsEliminated
        {
            get => _isEliminated;
            set
            {
                _isEliminated = value;
                NotifyOfPropertyChange(() => IsEliminated);
            }
        }

        public bool IsTimedEvent { get; set; }

        public bool HasScore { get; set; }

        public bool HasTurnoutAffectsPayout { get; set; }

        public bool HasTurnoutNotAffectsPayout { get; set; }

        public bool IsTeamEvent { get; set; }

        public int? PartnerEventEntryId { get; set; }

        public int? PartnerMemberId { get; set; }

        public string PartnerName { get; set; }

        public int? PartnerCompetitionEventId { get; set; }

        /// <summary>
        /// The result in this go: the best time for a timed event, else the best score.
        /// </summary>
        public decimal? Score { get; set; }

        public decimal ScoreSortValue { get; set; }

        /// <summary>
        /// The average as "total/number of scores".
        /// </summary>
        public string Average { get; set; }

        public decimal AverageSortValue { get; set; }

        public decimal Winnings { get; set; }

        /// <summary>
        /// The best result across all gos.
        /// </summary>
        public decimal? TopScore { get; set; }

        public decimal TopScoreSortValue { get; set; }

        public int? WorldStanding { get; set; }

        /// <summary>
        /// The titles of the nodes the contestant advances to, comma separated.
        /// </summary>
        public string AdvancingTo
        {
            get => _advancingTo;
            set
            {
                _advancingTo = value;
                NotifyOfPropertyChange(() => AdvancingTo);
            }
        }

        public decimal AdvancingToSortValue { get; set; }

        /// <summary>
        /// The first node the contestant advances to.
        /// </summary>
        public FlowNode TargetNode { get; set; }

        /// <summary>
        /// An entry with a result is kept; only unscored entries may be deleted.
        /// </summary>
        public bool CanDelete => !HasScore;
    }
}
