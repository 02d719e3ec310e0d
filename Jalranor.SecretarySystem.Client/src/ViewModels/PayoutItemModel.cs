/*
 * Holds one bindable payout row: member and partner ids, contestant name, a score and three money
 * amounts. Score and the money amounts raise change notifications through the Caliburn.Micro base
 * class so that bound views refresh. Two read-only flags sort the attached turnout code by whether
 * it adjusts the payoff.
 */
using Caliburn.Micro;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Client.ViewModels
{
    /// <summary>
    /// When Turnout is null or has the Unknown code, both turnout flags are false; otherwise
    /// exactly one of them is true, chosen by AdjustsPayoff.
    /// </summary>
    public class PayoutItemModel : PropertyChangedBase
    {
        /// <summary>
        /// Backing fields for the four notifying properties; the remaining auto-properties raise no
        /// change events when set.
        /// </summary>
        private string _score;
        private decimal _dayMoney;
        private decimal _payoffMoney;
        private decimal _groundMoney;

        public int Id { get; set; }
        public int MemberId { get; set; }

        public int? PartnerId { get; set; }

        public int? PartnerMemberId { get; set; }

        public string ContestantName { get; set; }

        public bool IsAverage { get; set; }

        /// <summary>
        /// 成绩
        /// </summary>
        public string Score
        {
            get => _score;
            set
            {
                _score = value;
                // The notification is raised after the assignment so that a bound view reads the
                // new value; the three money setters follow the same pattern.
                NotifyOfPropertyChange(nameof(Score));
            }
        }

        /// <summary>
        /// 白天奖
        /// </summary>
        public decimal DayMoney
        {
            get => _dayMoney;
            set
            {
                _dayMoney = value;
                NotifyOfPropertyChange(nameof(DayMoney));
            }
        }

        /// <summary>
        /// 赔软/退赔
        /// </summary>
        public decimal PayoffMoney
        {
            get => _payoffMoney;
            set
            {
                _payoffMoney = value;
                NotifyOfPropertyChange(nameof(PayoffMoney));
            }
        }

        /// <summary>
        /// 落地
        /// </summary>
        public decimal GroundMoney
        {
            get => _groundMoney;
            set
            {
                _groundMoney = value;
                NotifyOfPropertyChange(nameof(GroundMoney));
            }
        }

        /// <summary>
        /// 有赔偿
        /// </summary>
        public bool HasTurnoutAffectsPayout => Turnout != null && Turnout.TurnoutCodeId != TurnoutCodeIds.Unknown && Turnout.AdjustsPayoff;

        /// <summary>
        /// 有别扣
        /// </summary>
        public bool HasTurnoutNotAffectsPayout => Turnout != null && Turnout.TurnoutCodeId != TurnoutCodeIds.Unknown && !Turnout.AdjustsPayoff;

        /// <summary>
        /// 罚则
        /// </summary>
        public TurnoutCode Turnout { get; set; }
    }
}
