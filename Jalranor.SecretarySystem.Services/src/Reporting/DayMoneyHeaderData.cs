/*
 * Header values for one performance and event on a day-money report. Three figures are derived on
 * read from the settable ones.
 */
namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class DayMoneyHeaderData
    {
        public string Perf { get; set; }

        public string Event { get; set; }

        public decimal DayMoneyForPerf { get; set; }

        public int NumberPaid { get; set; }

        public decimal GrossDay { get; set; }

        public decimal FeeAdjustments { get; set; }

        /// <summary>
        /// The figures chain: GrossDay 500 minus FeeAdjustments 50 gives NetFees 450. LessDeduction
        /// 30 then leaves NetDayMoney 420.
        /// </summary>
        public decimal NetFees { get => GrossDay - FeeAdjustments; }

        public decimal LessDeduction { get; set; }

        public decimal NetDayMoney { get => NetFees - LessDeduction; }

        public int InitialEntries { get; set; }

        public int DRDOVRs { get; set; }

        /// <summary>
        /// InitialEntries 40 minus DRDOVRs 3 gives 37.
        /// </summary>
        public int CurrentEntries { get => InitialEntries - DRDOVRs; }

        public decimal DayMoneyFee { get; set; }

        public string MaxPlacesPaid { get; set; }
    }
}
