/*
 * Holds contestant counts, draw-outs, adjusted totals and procom charges for a financial report as
 * plain settable properties. Nothing here is computed, so the code that builds the report must
 * fill every value.
 */
namespace Jalranor.SecretarySystem.Services.Reporting
{
    public class ContestantFinancialData
    {
        #region TR
        /// <summary>
        /// The TR region has its own draw-out count, adjusted contestant count and charges, kept
        /// apart from the general counts below.
        /// </summary>
        public int JalranorTRDrawOuts { get; set; }
        public int AdjustedTRContestants { get; set; }
        public decimal AdjustedTotalJALRANOR { get; set; }
        public decimal JalranorProcomCharge { get; set; }
        public decimal JalranorTRprocomCharge { get; set; }
        public decimal WpraProcomCharge { get; set; }

        #endregion TR

        public int GrossJalranorContestants { get; set; }
        public int GrossNonStdJalranorContestants { get; set; }
        public int GrossWpraContestants { get; set; }
        public int JalranorDrawOuts { get; set; }
        public int WpraDrawOuts { get; set; }
        public int AdjustedJalranorContestants { get; set; }
        public int AdjustedWpraContestants { get; set; }
        public decimal CalculatedProcomFees { get; set; }
        
    }
}
