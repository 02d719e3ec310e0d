/*
 * Stores, per event configuration, the inputs of a payout calculation: the payoff type, long-go
 * count, calculated and payoff multipliers, divider, average flag, optional rodeo type, prize
 * money per man and team size.
 */
using Jalranor.Common.Enum;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class StoredPayoutCalculationParameter
    {
        #region Constructors
        public StoredPayoutCalculationParameter()
        {
            
        }
        #endregion

        #region Properties
        /// <summary>
        /// Assigned by the database on insert.
        /// </summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Display(Name = "ID")]
        public int StoredPayoutCalculationParameterId { get; set; }

        /// <summary>
        /// Required, since the int is not nullable; the navigation below binds to it.
        /// </summary>
        public int EventConfigurationId { get; set; }
        [ForeignKey("EventConfigurationId")]
        public EventConfiguration EventConfiguration { get; set; }

        public RodeoPayoffType RulesetPayoffType { get; set; }
        public int LongGoCount { get; set; }
        public decimal CalculatedMultiplier { get; set; }
        public decimal PayoffMultiplier { get; set; }
        public decimal PayoffDivider { get; set; }
        public bool CalculateAverage { get; set; }
        /// <summary>
        /// Nullable and without a foreign key attribute, so it is a plain number that may be empty.
        /// </summary>
        public int? RodeoTypeId { get; set; }
        public decimal PrizeMoneyPerMan { get; set; }
        public int MembersPerTeam { get; set; }
        #endregion
    }
}
