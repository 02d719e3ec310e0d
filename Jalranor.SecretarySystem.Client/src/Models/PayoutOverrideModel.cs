/*
 * Wraps one payout override entity for editing. The entity constructor copies its values in, and
 * the four editable properties each mark the model changed and notify bindings when set. GetModel
 * builds a fresh entity from the current values. Changing the id, rodeo or event marks nothing
 * changed.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Client.Models
{
    /// <summary>
    /// Editable view of a payout override entity, one place of one payoff type of an event.
    /// </summary>
    public class PayoutOverrideModel : PropertyChangedBase
    {
        private RodeoPayoffType _rulesetPayoffOverrideType;
        private OverridePayoutType _overridePayoutType;
        private int _place;
        private decimal _placeAmount;

        public PayoutOverrideModel()
        {
        }

        public PayoutOverrideModel(RulesetPayoffOverride payoffOverride)
        {
            PayoffOverrideId = payoffOverride.RulesetPayoffOverrideId;
            RodeoId = payoffOverride.RodeoId;
            EventId = payoffOverride.EventId;
            // Writes the backing fields directly rather than through the setters, so a freshly
            // loaded model starts with HasChanges false.
            _rulesetPayoffOverrideType = payoffOverride.RodeoPayoffType;
            _overridePayoutType = payoffOverride.OverridePayoutType;
            _place = payoffOverride.Place;
            _placeAmount = payoffOverride.PlaceAmount;
        }

        /// <summary>
        /// The id, rodeo and event are plain properties: setting them neither sets HasChanges nor
        /// notifies bindings.
        /// </summary>
        public int PayoffOverrideId { get; set; }

        public int RodeoId { get; set; }

        public EventIds EventId { get; set; }

        public RodeoPayoffType RulesetPayoffOverrideType
        {
            get => _rulesetPayoffOverrideType;
            set
            {
                _rulesetPayoffOverrideType = value;
                // There is no equality check, so assigning the same value again still sets
                // HasChanges; the other three editable setters behave the same way.
                HasChanges = true;
                NotifyOfPropertyChange(() => RulesetPayoffOverrideType);
            }
        }

        public OverridePayoutType OverridePayoutType
        {
            get => _overridePayoutType;
            set
            {
                _overridePayoutType = value;
                HasChanges = true;
                NotifyOfPropertyChange(() => OverridePayoutType);
            }
        }

        public int Place
        {
            get => _place;
            set
            {
                _place = value;
                HasChanges = true;
                NotifyOfPropertyChange(() => Place);
            }
        }

        public decimal PlaceAmount
        {
            get => _placeAmount;
            set
            {
                _placeAmount = value;
                HasChanges = true;
                NotifyOfPropertyChange(() => PlaceAmount);
            }
        }

        /// <summary>
        /// Set by any edit after loading; cleared once the override is saved.
        /// </summary>
        public bool HasChanges { get; set; }

        /// <summary>
        /// The entity for this override, to save or delete.
        /// </summary>
        public RulesetPayoffOverride GetModel()
        {
            // Returns a new entity on each call, carrying PayoffOverrideId so that an existing
            // override can be matched. The model keeps no reference to the entity it was loaded
            // from.
            return new RulesetPayoffOverride
            {
                RulesetPayoffOverrideId = PayoffOverrideId,
                RodeoId = RodeoId,
                EventId = EventId,
                RodeoPayoffType = RulesetPayoffOverrideType,
                OverridePayoutType = OverridePayoutType,
                Place = Place,
                PlaceAmount = PlaceAmount
            };
        }
    }
}
