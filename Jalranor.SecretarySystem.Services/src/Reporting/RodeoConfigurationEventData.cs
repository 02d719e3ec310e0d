/*
 * Per-event setup figures for a rodeo configuration report: go count, the separate fees, an admin
 * percent and purse amounts. All are plain properties.
 */
namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class RodeoConfigurationEventData
    {
        public string Event { get; set; }
        public int Gos { get; set; }
        public decimal EntryFee { get; set; }
        public decimal StockFee { get; set; }
        public decimal ProComFee { get; set; }
        public decimal DayFee { get; set; }
        /// <summary>
        /// A percentage, unlike the money amounts around it.
        /// </summary>
        public decimal AdminPercent { get; set; }
        public decimal CommitteePurse { get; set; }
        public decimal SponsorPurse { get; set; }
        public decimal FinalsPurse { get; set; }
        public decimal CompMoney { get; set; }
        public decimal GroundFee { get; set; }
    }
}
