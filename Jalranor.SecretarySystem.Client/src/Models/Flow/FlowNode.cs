using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace Jalranor.SecretarySystem.Client.Models.Flow
{
    /// <summary>
    /// One competition event (performance, go and section) in the flow graph, with its
    /// contestants and its place in the drawn graph.
    /// </summary>
    public class FlowNode : PropertyChangedBase
    {
        private bool _isSelected;
        private List<FlowContestantSummary> _contestants = new List<FlowContestantSummary>();
        private string _searchText;

        /// <summary>
        /// The competition event id as text; edges name their ends by it.
        /// </summary>
        public string NodeId { get; set; }

        public int CompetitionEventId { get; set; }

        public int CompetitionId { get; set; }

        public int EventId { get; set; }

        public int GoNumber { get; set; }

        public int SectionNumber { get; set; }

        /// <summary>
        /// The competition's sequence number, which orders the performances.
        /// </summary>
        public decimal PerformanceNumber { get; set; }

        public DateTime? StartDate { get; set; }

        public string Title { get; set; }

        public FlowNodeStatus Status { get; set; }

        public FlowNodeType NodeType { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public int EntryCount { get; set; }

        public List<FlowContestantSummary> Contestants
        {
            get => _contestants;
            set
            {
                _contestants = value;
                NotifyOfPropertyChange(() => Contestants);
            }
        }

        public int AdvancingCount { get; set; }

        public int EliminatedCount { get; set; }

        /// <summary>
        /// Position in the drawn graph, set by the layout.
        /// </summary>
        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// Filters the node's contestants by name.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                NotifyOfPropertyChange(() => SearchText);
            }
        }
    }
}
