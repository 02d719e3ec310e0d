/*
 * One day-money result row that pairs a score and winnings with the contestant and the stock
 * drawn.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class DayMoneyRowData
    {
        public decimal? Score { get; set; }

        public Member Contestant { get; set; }

        /// <summary>
        /// Contestant must be set, since the name and card number read it directly.
        /// </summary>
        public string ContestantName { get => Contestant.GetName(); }

        public int? ContestantNumber { get; set; }

        /// <summary>
        /// A member number of 0 is shown as no card number (null).
        /// </summary>
        public int? CardNumber { get => Contestant.MemberNumber != 0 ? (int?)Contestant.MemberNumber : null; }

        public Stock Stock { get; set; }

        public RodeoStock RodeoStock { get; set; }

        /// <summary>
        /// The rodeo stock name wins. Without it, the stock name is used, and an empty string when
        /// both are missing.
        /// </summary>
        public string StockName { get => RodeoStock == null ? (Stock != null ? Stock.Name : string.Empty) : RodeoStock.Name; }

        public decimal? DayMoneyWon { get; set; }

        public int DecimalPrecision { get; set; }
    }
}
