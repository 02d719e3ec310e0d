/*
 * Backs the dialog that edits one payout override, keeping every field in step with the
 * PayoutOverrideModel passed in through Model. The per-field setters write straight through to
 * Model, so Model must be assigned before any of them runs. The two payout flags are derived from
 * OverridePayoutType, and setting either one switches the type and the currency symbol. CanClose
 * enables the accept button.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Client.Models;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    public class PayoutOverrideViewModel : ViewModelBase, IDialogViewModel
    {
        private PayoutOverrideModel _model;
        private RodeoPayoffType _overrideType;
        private int _place;
        private string _currencySymbol;
        private OverridePayoutType _overridePayoutType;
        private bool _percentagePayout;
        private bool _dollarPayout;
        private decimal _placeAmount;

        /// <summary>
        /// Fills the backing fields directly, so the write-back setters don't run before all fields
        /// are loaded. OverridePayoutType is then set through its property so that the flags and
        /// CurrencySymbol follow the model.
        /// </summary>
        public PayoutOverrideModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                _place = value.Place;
                    _placeAmount = value.PlaceAmount;
                _overrideType = value.RulesetPayoffOverrideType;
                OverridePayoutType = value.OverridePayoutType;
                NotifyOfPropertyChange(() => Model);
                NotifyOfPropertyChange(() => OverrideType);
                NotifyOfPropertyChange(() => Place);
                NotifyOfPropertyChange(() => PlaceAmount);
                NotifyOfPropertyChange(() => CanClose);
                NotifyOfPropertyChange(() => DollarPayout);
                NotifyOfPropertyChange(() => PercentagePayout);

            }
        }

        public RodeoPayoffType OverrideType
        {
            get { return _overrideType; }
            set
            {
                Model.RulesetPayoffOverrideType = _overrideType = value;
                NotifyOfPropertyChange(() => OverrideType);
                NotifyOfPropertyChange(() => CanClose);
            }
        }

        public int Place
        {
            get { return _place; }
            set
            {
                Model.Place = _place = value;
                NotifyOfPropertyChange(() => Place);
                NotifyOfPropertyChange(() => CanClose);
            }
        }

        public override string CurrencySymbol
        {
            get { return _currencySymbol; }
            set
            {
                _currencySymbol = value;
                NotifyOfPropertyChange(() => CurrencySymbol);
            }
        }

        public OverridePayoutType OverridePayoutType
        {
            get { return _overridePayoutType; }
            set
            {
                Model.OverridePayoutType = _overridePayoutType = value;
                // For Percentage, the PercentagePayout setter sees the type already set and only
                // sets "%". For Dollars, DollarPayout sets "$", and the false written to
                // PercentagePayout changes nothing but raises its notification.
                if (value == OverridePayoutType.Percentage)
                {
                    PercentagePayout = true;
                }
                else
                {
                    DollarPayout = true;
                    PercentagePayout = false;
                }

                NotifyOfPropertyChange(() => OverridePayoutType);
            }
        }

        public bool PercentagePayout
        {
            get { return OverridePayoutType == OverridePayoutType.Percentage; }
            // When the flag is checked while the type is Dollars, the setter switches the type.
            // That call re-enters this setter with the type now Percentage, sets "%" and returns.
            // A false value changes no state.
            set
            {
                if (_overridePayoutType == OverridePayoutType.Percentage && value)
                {
                    CurrencySymbol = "%";
                    _percentagePayout = value;
                    return;
                }
                else
                {
                    _percentagePayout = value;
                    if (value)
                    {
                        OverridePayoutType = OverridePayoutType.Percentage;
                        CurrencySymbol = "%";
                    }
                }    
                NotifyOfPropertyChange(() => PercentagePayout);
            }
        }

        public bool DollarPayout
        {
            get { return OverridePayoutType == OverridePayoutType.Dollars; }
            // This mirrors PercentagePayout: checking it switches the type to Dollars and the
            // symbol to "$", while false changes no state.
            set
            {
                if (_overridePayoutType == OverridePayoutType.Dollars && value)
                {
                    CurrencySymbol = "$";
                    _dollarPayout = value;
                    return;
                }
                else
                {
                    _dollarPayout = value;
                    if (value)
                    {
                        OverridePayoutType = OverridePayoutType.Dollars;
                        CurrencySymbol = "$";
                    }
                }
                NotifyOfPropertyChange(() => DollarPayout);
            }
        }

        public decimal PlaceAmount
        {
            get { return _placeAmount; }
            set
            {
                Model.PlaceAmount = _placeAmount = value;
                NotifyOfPropertyChange(() => PlaceAmount);
                NotifyOfPropertyChange(() => CanClose);
            }
        }

        public bool CanClose
        {
            get
            {
                // Needs a place of 1 or more and a chosen payoff type; PlaceAmount is not checked.
                // The setters for these fields raise CanClose's notification so the button state
                // updates.
                var b = Model != null && Model.Place > 0 && Model.RulesetPayoffOverrideType != RodeoPayoffType.Unknown;
                return b;
            }
        }

        public bool CanCancel => true;
    }
}
