/*
 * Editable, change-tracking view of one event flow override. The mapping constructor copies a
 * CompetitionEventFlowOverride entity into bindable properties, the setters mark HasChanges for
 * edits made after construction, and GetModel builds a fresh entity from the current values. The
 * initialize flag is true only inside the mapping constructor, so loading values does not count as
 * an edit. Besides the fill, placement and advancement settings, the override carries bracket ids,
 * positions, a flow number and a destination total. GetModel always returns a new entity and never
 * updates an existing one.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Client.Models
{
    public class CompetitionFlowOverrideModel : PropertyChangedBase
    {
        public CompetitionFlowOverrideModel()
        {
        }

        /// <summary>
        /// competitionFlowOverride is read directly and must not be null. RodeoId and EventId are
        /// getter-only and can be assigned only here, so the parameterless constructor leaves them
        /// at 0 and null.
        /// </summary>
        public CompetitionFlowOverrideModel(CompetitionEventFlowOverride competitionFlowOverride)
        {
            initialize = true;
            Order = competitionFlowOverride.FillOrder;
            Placement = competitionFlowOverride.PlacementType;
            AdvanceType = competitionFlowOverride.AdvancementType;
            BackToBack = competitionFlowOverride.BackToBack;
            AdvanceTopN = competitionFlowOverride.AdvanceTopN;
            AdvanceValue = competitionFlowOverride.AdvanceValue;
            RodeoId = competitionFlowOverride.RodeoId;
            EventId = competitionFlowOverride.EventId;
            FlowNumber = competitionFlowOverride.FlowNumber;
            Position = competitionFlowOverride.Position;
            DestinationPosition = competitionFlowOverride.DestinationPosition;
            SourceBracketId = competitionFlowOverride.SourceBracketId;
            DestinationBracketId = competitionFlowOverride.DestinationBracketId;
            EventId = competitionFlowOverride.EventId;
            DestinationTotalEntries = competitionFlowOverride.DestinationTotalEntries; 
            initialize = false;
        }

        public int CompetitionEventFlowOverrideId { get; }

        public int RodeoId { get; }

        public EventIds? EventId { get; }
        /// <summary>
        /// Suppresses change tracking while the mapping constructor copies values in; every tracked
        /// setter checks it.
        /// </summary>
        private bool initialize;

        private OrderOfFillType _order;

        /// <summary>
        /// Every editable property in this class follows the same setter pattern. A differing value
        /// marks HasChanges unless the model is initializing, the field is stored, and change
        /// notification fires even when the value did not change.
        /// </summary>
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
        /// Nullable, so null means no value. Null over null is not a change, but null to any
        /// number, including 0, sets HasChanges.
        /// </summary>
        private int? _destinationTotalEntries;
        public int? DestinationTotalEntries
        {
            get
            {
                return _destinationTotalEntries;
            }
            set
            {
                if (_destinationTotalEntries != value && !initialize)
                {
                    HasChanges = true;
                }
                _destinationTotalEntries = value;
                NotifyOfPropertyChange(() => DestinationTotalEntries);
            }
        }

        private int? _destinationBracketId;
        public int? DestinationBracketId
        {
            get
            {
                return _destinationBracketId;
            }
            set
            {
                if (_destinationBracketId != value && !initialize)
                {
                    HasChanges = true;
                }
                _destinationBracketId = value;
                NotifyOfPropertyChange(() => DestinationBracketId);
            }
        }

        private int? _sourceBracketId;
        public int? SourceBracketId
        {
            get
            {
                return _sourceBracketId;
            }
            set
            {
                if (_sourceBracketId != value && !initialize)
                {
                    HasChanges = true;
                }
                _sourceBracketId = value;
                NotifyOfPropertyChange(() => SourceBracketId);
            }
        }

        /// <summary>
        /// Same nullable rule as the other optional fields: assigning 0 over null counts as an
        /// edit.
        /// </summary>
        private int? _destinationPosition;
        public int? DestinationPosition
        {
            get
            {
                return _destinationPosition;
            }
            set
            {
                if (_destinationPosition != value && !initialize)
                {
                    HasChanges = true;
                }
                _destinationPosition = value;
                NotifyOfPropertyChange(() => DestinationPosition);
            }
        }

        private int? _position;
        public int? Position
        {
            get
            {
                return _position;
            }
            set
            {
                if (_position != value && !initialize)
                {
                    HasChanges = true;
                }
                _position = value;
                NotifyOfPropertyChange(() => Position);
            }
        }

        private int? _flowNumber;
        public int? FlowNumber
        {
            get
            {
                return _flowNumber;
            }
            set
            {
                if (_flowNumber != value && !initialize)
                {
                    HasChanges = true;
                }
                _flowNumber = value;
                NotifyOfPropertyChange(() => FlowNumber);
            }
        }

        /// <summary>
        /// Set to true by the tracked setters and never cleared by this class; GetModel does not
        /// reset it either.
        /// </summary>
        public bool HasChanges { get; set; }

        /// <summary>
        /// Builds a new entity on every call, so the caller decides whether to add it or copy it
        /// onto an entity already being tracked. Each editable field and each id is copied one to
        /// one, and HasChanges is not carried over.
        /// </summary>
        public CompetitionEventFlowOverride GetModel()
        {
            var competitionEventFlowOverride = new CompetitionEventFlowOverride()
            {
                CompetitionEventFlowOverrideId = CompetitionEventFlowOverrideId,
                FillOrder = Order,
                PlacementType = Placement,
                AdvancementType = AdvanceType,
                BackToBack = BackToBack,
                AdvanceTopN = AdvanceTopN,
                AdvanceValue = AdvanceValue,
                RodeoId = RodeoId,
                FlowNumber = FlowNumber,
                Position = Position,
                DestinationPosition = DestinationPosition,
                SourceBracketId = SourceBracketId,
                DestinationBracketId = DestinationBracketId,
                EventId = EventId,
                DestinationTotalEntries = DestinationTotalEntries
            };
            return competitionEventFlowOverride;
        }
    }


}
