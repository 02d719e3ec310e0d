/*
 * Editable, change-tracking view of one competition flow. The mapping constructor flattens a
 * CompetitionFlow entity and up to three CompetitionEventFlow links (source, destination, through)
 * into bindable properties, and GetModel writes those values back into an entity. While the
 * constructor runs, the initialize flag suppresses change tracking, so HasChanges turns true only
 * for edits made afterwards, and this class never resets it. GetModel rebuilds the flow's
 * event-link list from scratch. It adds one link for each primary event id that is set and one
 * more for every child event passed in, each carrying the matching entries count.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Client.Models
{
    public class CompetitionFlowModel : PropertyChangedBase
    {
        public CompetitionFlowModel()
        {
        }

        /// <summary>
        /// Each link argument may be null, but competitionFlow is read directly and must not be.
        /// The assignments sit between the two initialize lines, so the setters store values and
        /// raise notifications but do not mark HasChanges.
        /// </summary>
        public CompetitionFlowModel(CompetitionFlow competitionFlow, CompetitionEventFlow source, CompetitionEventFlow destination, CompetitionEventFlow through)
        {
            initialize = true;
            CompetitionFlowId = competitionFlow.CompetitionFlowId;
            SourceCompetitionEventId = source?.CompetitionEventId;
            DestinationCompetitionEventId = destination?.CompetitionEventId;
            ThroughCompetitionEventId = through?.CompetitionEventId;
            Order = competitionFlow.FillOrder;
            // A missing link gives an entries count of 0 rather than null, so after loading it
            // reads the same as a link that has no entries.
            FromEntries = source?.Entries ?? 0;
            ToEntries = destination?.Entries ?? 0;
            ThroughEntries = through?.Entries ?? 0;            
            Placement = competitionFlow.PlacementType;
            AdvanceType = competitionFlow.AdvancementType;
            BackToBack = competitionFlow.BackToBack;
            AdvanceTopN = competitionFlow.AdvanceTopN;
            AdvanceValue = competitionFlow.AdvanceValue;
            RodeoId = competitionFlow.RodeoId;
            initialize = false;
        }

        /// <summary>
        /// Getter-only, so only the mapping constructor assigns it. The parameterless constructor
        /// leaves it and RodeoId at 0, and GetModel copies them to a new entity unchanged.
        /// </summary>
        public int CompetitionFlowId { get; }

        public int RodeoId { get; }

        /// <summary>
        /// True only inside the mapping constructor; every tracked setter checks it so that loading
        /// values from the entity does not count as a user edit.
        /// </summary>
        private bool initialize;

        private int? _sourceCompetitionEventId;
        /// <summary>
        /// Every tracked property in this class follows the same pattern. A differing value sets
        /// HasChanges unless the model is initializing, the field is stored, and change
        /// notification is raised even when the value is unchanged. Setting null over null leaves
        /// HasChanges as it was, while null to 3 sets it.
        /// </summary>
        public int? SourceCompetitionEventId
        {
            get
            {
                return _sourceCompetitionEventId;
            }
            set
            {
                if (_sourceCompetitionEventId != value && !initialize)
                {
                    HasChanges = true;
                }
                _sourceCompetitionEventId = value;
                NotifyOfPropertyChange(() => SourceCompetitionEventId);
            }
        }

        private int? _destinationCompetitionEventId;
        public int? DestinationCompetitionEventId
        {
            get
            {
                return _destinationCompetitionEventId;
            }
            set
            {
                if (_destinationCompetitionEventId != value && !initialize)
                {
                    HasChanges = true;
                }
                _destinationCompetitionEventId = value;
                NotifyOfPropertyChange(() => DestinationCompetitionEventId);
            }
        }

        private int? _throughCompetitionEventId;
        public int? ThroughCompetitionEventId
        {
            get
            {
                return _throughCompetitionEventId;
            }
            set
            {
                if (_throughCompetitionEventId != value && !initialize)
                {
                    HasChanges = true;
                }
                _throughCompetitionEventId = value;
                NotifyOfPropertyChange(() => ThroughCompetitionEventId);
            }
        }

        private OrderOfFillType _order;

        public OrderOfFillType Order
        {
            get
            {
                return _order;
            }
            set
            {
                if (_order != value && !initialize)
                {
                    HasChanges = true;
                }
                _order = value;
                NotifyOfPropertyChange(() => Order);
            }
        }

        private int _fromEntries;

        /// <summary>
        /// Entries count for the source link; GetModel also copies it onto every child source link,
        /// so one value applies to all of them.
        /// </summary>
        public int FromEntries
        {
            get
            {
                return _fromEntries;
            }
            set
            {
                if (_fromEntries != value && !initialize)
                {
                    HasChanges = true;
                }
                _fromEntries = value;
                NotifyOfPropertyChange(() => FromEntries);
            }
        }

        private int _toEntries;

        /// <summary>
        /// Entries count for the destination link, also shared by every child destination link in
        /// GetModel.
        /// </summary>
        public int ToEntries
        {
            get
            {
                return _toEntries;
            }
            set
            {
                if (_toEntries != value && !initialize)
                {
                    HasChanges = true;
                }
                _toEntries = value;
                NotifyOfPropertyChange(() => ToEntries);
            }
        }

        private int _throughEntries;

        /// <summary>
        /// Entries count for the through link, also shared by every child through link in GetModel.
        /// </summary>
        public int ThroughEntries
        {
            get
            {
                return _throughEntries;
            }
            set
            {
                if (_throughEntries != value && !initialize)
                {
                    HasChanges = true;
                }
                _throughEntries = value;
                NotifyOfPropertyChange(() => ThroughEntries);
            }
        }

        private PlacementType _placement;

        public PlacementType Placement
        {
            get
            {
                return _placement;
            }
            set
            {
                if (_placement != value && !initialize)
                {
                    HasChanges = true;
                }
                _placement = value;
                NotifyOfPropertyChange(() => Placement);
            }
        }

        private BracketAdvanceType _advanceType;
        public BracketAdvanceType AdvanceType
        {
            get
            {
                return _advanceType;
            }
            set
            {
                if (_advanceType != value && !initialize)
                {
                    HasChanges = true;
                }
                _advanceType = value;
                NotifyOfPropertyChange(() => AdvanceType);
            }
        }

        private bool _backToBack;
        public bool BackToBack
        {
            get
            {
                return _backToBack;
            }
            set
            {
                if (_backToBack != value && !initialize)
                {
                    HasChanges = true;
                }
                _backToBack = value;
                NotifyOfPropertyChange(() => BackToBack);
            }
        }

        private int _advanceTopN;
        public int AdvanceTopN
        {
            get
            {
                return _advanceTopN;
            }
            set
            {
                if (_advanceTopN != value && !initialize)
                {
                    HasChanges = true;
                }
                _advanceTopN = value;
                NotifyOfPropertyChange(() => AdvanceTopN);
            }
        }

        private decimal _advanceValue;
        public decimal AdvanceValue
        {
            get
            {
                return _advanceValue;
            }
            set
            {
                if (_advanceValue != value && !initialize)
                {
                    HasChanges = true;
                }
                _advanceValue = value;
                NotifyOfPropertyChange(() => AdvanceValue);
            }
        }

        /// <summary>
        /// Sticky dirty flag: tracked setters only ever set it to true and nothing here clears it,
        /// so a caller that reuses the model after saving has to reset it.
        /// </summary>
        public bool HasChanges { get; set; }

        /// <summary>
        /// Writes into existing when one is given, otherwise into a new entity with this model's
        /// CompetitionFlowId, and returns that object. Null or empty child lists add nothing.
        /// Example: SourceCompetitionEventId 5, FromEntries 10, DestinationCompetitionEventId null
        /// and child source events 6 and 7 give three Source links for events 5, 6 and 7, each with
        /// Entries 10, and no Destination link.
        /// </summary>
        public CompetitionFlow GetModel(CompetitionFlow existing, List<CompetitionEvent> childSrcCompEvents, List<CompetitionEvent> childDestCompEvents, List<CompetitionEvent> childThruCompEvents)
        {
            CompetitionFlow competitionFlow = null;
            if (existing == null)
            {
                competitionFlow = new CompetitionFlow();
                competitionFlow.CompetitionFlowId = CompetitionFlowId;
            }
            else
            {
                competitionFlow = existing;
                competitionFlow.CompetitionFlowId = existing.CompetitionFlowId;
            }
            competitionFlow.FillOrder = Order;
            competitionFlow.PlacementType = Placement;
            competitionFlow.AdvancementType = AdvanceType;
            competitionFlow.BackToBack = BackToBack;
            competitionFlow.AdvanceTopN = AdvanceTopN;
            competitionFlow.AdvanceValue = AdvanceValue;
            competitionFlow.RodeoId = RodeoId;
            // The link list is replaced rather than merged, so links already on existing are
            // dropped from the returned entity's list. The rebuilt order is: primary source,
            // destination, through, then child sources, child destinations and child throughs.
            competitionFlow.CompetitionEventFlows = new List<CompetitionEventFlow>();


            var sourceCompetitionEventFlow = new CompetitionEventFlow();
            var destinationCompetitionEventFlow = new CompetitionEventFlow();
            var throughCompetitionEventFlow = new CompetitionEventFlow();

            // A primary link is added only when its event id is set; a null id skips the link even
            // if its entries count is non-zero.
            if (SourceCompetitionEventId != null)
            {
                sourceCompetitionEventFlow.CompetitionFlowId = competitionFlow.CompetitionFlowId;
                sourceCompetitionEventFlow.CompetitionEventId = SourceCompetitionEventId.Value;
                sourceCompetitionEventFlow.Entries = FromEntries;
                sourceCompetitionEventFlow.ChildType = EventFlowChildType.Source;
                competitionFlow.CompetitionEventFlows.Add(sourceCompetitionEventFlow);
            }
            if (DestinationCompetitionEventId != null)
            {
                destinationCompetitionEventFlow = new CompetitionEventFlow();
                destinationCompetitionEventFlow.CompetitionFlowId = competitionFlow.CompetitionFlowId;
                destinationCompetitionEventFlow.CompetitionEventId = DestinationCompetitionEventId.Value;
                destinationCompetitionEventFlow.Entries = ToEntries;
                destinationCompetitionEventFlow.ChildType = EventFlowChildType.Destination;
                competitionFlow.CompetitionEventFlows.Add(destinationCompetitionEventFlow);
            }
            if (ThroughCompetitionEventId != null)
            {
                throughCompetitionEventFlow = new CompetitionEventFlow();
                throughCompetitionEventFlow.CompetitionFlowId = competitionFlow.CompetitionFlowId;
                throughCompetitionEventFlow.CompetitionEventId = ThroughCompetitionEventId.Value;
                throughCompetitionEventFlow.Entries = ThroughEntries;
                throughCompetitionEventFlow.ChildType = EventFlowChildType.Through;
                competitionFlow.CompetitionEventFlows.Add(throughCompetitionEventFlow);
            }

            // Child links take the primary entries count and flow id. A child whose id equals the
            // primary id is not filtered out, so that pair produces two identical links.
            if (childSrcCompEvents != null && childSrcCompEvents.Count() > 0)
            {
                foreach (var childCompEvent in childSrcCompEvents)
                {
                    sourceCompetitionEventFlow = new CompetitionEventFlow();
                    sourceCompetitionEventFlow.CompetitionFlowId = competitionFlow.CompetitionFlowId;
                    sourceCompetitionEventFlow.CompetitionEventId = childCompEvent.CompetitionEventId;
                    sourceCompetitionEventFlow.Entries = FromEntries;
                    sourceCompetitionEventFlow.ChildType = EventFlowChildType.Source;
                    competitionFlow.CompetitionEventFlows.Add(sourceCompetitionEventFlow);
                }
            }
            if (childDestCompEvents != null && childDestCompEvents.Count() > 0)
            {
                foreach (var childCompEvent in childDestCompEvents)
                {
                    destinationCompetitionEventFlow = new CompetitionEventFlow();
                    destinationCompetitionEventFlow.CompetitionFlowId = competitionFlow.CompetitionFlowId;
                    destinationCompetitionEventFlow.CompetitionEventId = childCompEvent.CompetitionEventId;
                    destinationCompetitionEventFlow.Entries = ToEntries;
                    destinationCompetitionEventFlow.ChildType = EventFlowChildType.Destination;
                    competitionFlow.CompetitionEventFlows.Add(destinationCompetitionEventFlow);
                }
            }
            if (childThruCompEvents != null && childThruCompEvents.Count() > 0)
            {
                foreach (var childCompEvent in childThruCompEvents)
                {
                    throughCompetitionEventFlow = new CompetitionEventFlow();
                    throughCompetitionEventFlow.CompetitionFlowId = competitionFlow.CompetitionFlowId;
                    throughCompetitionEventFlow.CompetitionEventId = childCompEvent.CompetitionEventId;
                    throughCompetitionEventFlow.Entries = ThroughEntries;
                    throughCompetitionEventFlow.ChildType = EventFlowChildType.Through;
                    competitionFlow.CompetitionEventFlows.Add(throughCompetitionEventFlow);
                }
            }
            return competitionFlow;
        }
    }    
}
