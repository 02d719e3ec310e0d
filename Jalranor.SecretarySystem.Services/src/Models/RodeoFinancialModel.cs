namespace Jalranor.SecretarySystem.Services.Models
{
    /// <summary>
    /// Per-rodeo counts and fees used to work out association dues.
    /// </summary>
    public class RodeoFinancialModel
    {
        /// <summary>
        /// JALRANOR contestants including rookie permit fees minus NC & NS permit fees
        /// </summary>
        public int GrossJalranorContestants { get; set; }

        /// <summary>
        /// JALRANOR member fee
        /// </summary>
        public decimal JalranorFee { get; set; }

        /// <summary>
        /// Team roping partners JALRANOR member fee (includes TR Backup)
        /// </summary>
        public decimal TrJalranorFee { get; set; }

        /// <summary>
        /// WPRA contestants
        /// </summary>
        public int GrossWpraContestants { get; set; }

        /// <summary>
        /// JALRANOR turnouts minus NC and NS
        /// </summary>
        public int JalranorDrawOuts { get; set; }

        /// <summary>
        /// The sum of Team Roping dues, including two dues per JALRANOR member and a dues payment for a back-up who ropes with a member
        /// </summary>
        public int TotalTRdrawouts { get; set; }

        /// <summary>
        /// WPRA turnouts  -minus NC and NS
        /// </summary>
        public int WpraDrawOuts { get; set; }

        /// <summary>
        /// GrossTRContestants, AdjustedTRContestants and AdjustedTotalJALRANOR are fields rather
        /// than properties, so reflection- or binding-based code that looks only at properties will
        /// not see them.
        /// </summary>
        public int GrossTRContestants;

        public int AdjustedTRContestants;
        /// <summary>
        /// Adjusted JALRANOR  member contestants - TR Adjustment
        /// </summary>
        public int AdjustedJalranorContestants { get; set; }

        /// <summary>
        /// Gross WPRA contestants - WPRA adjustment
        /// </summary>
        public int AdjustedWpraContestants { get; set; }
        
        /// <summary>
        /// WPRA fee
        /// </summary>
        public decimal WpraFee { get; set; }
        
        /// <summary>
        /// WPRA fee x adjusted WPRA contestants
        /// </summary>
        public decimal AdjustedTotalWPRA
        {
            // For example, a WpraFee of 10 with 37 adjusted contestants gives 370. The value is
            // recomputed on each read, so it follows changes to either input.
            get
            {
                return this.WpraFee * (decimal) this.AdjustedWpraContestants;
            }
        }

        public decimal TotalProComFeesDue { get; set; }
        
        /// <summary>
        /// (Adjusted JALRANOR contestants x JALRANOR fee) + 
        /// (Team roping partners JALRANOR member fee (includes TR Backup) x JALRANOR member fee) -  
        /// (JALRANOR TR member adjustment x JALRANOR Fee)
        /// </summary>
        public decimal AdjustedTotalJALRANOR;
        
    }
}
