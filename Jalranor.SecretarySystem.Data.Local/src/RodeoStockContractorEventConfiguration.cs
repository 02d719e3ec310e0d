/*
 * Links a RodeoStockContractor to an EventConfiguration, one row per pairing, under its own
 * database-generated key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class RodeoStockContractorEventConfiguration
    {
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Display(Name = "ID")]
        public int RodeoStockContractorEventConfigurationId { get; set; }

        public EventConfiguration EventConfiguration { get; set; }

        /// <summary>
        /// Here the attribute sits on the id and names the navigation above, the reverse of the
        /// attribute on RodeoStockContractor below; both forms bind an id to its navigation the
        /// same way.
        /// </summary>
        [ForeignKey("EventConfiguration")]
        public int EventConfigurationId { get; set; }

        public int RodeoStockContractorId { get; set; }

        [ForeignKey("RodeoStockContractorId")]
        public RodeoStockContractor RodeoStockContractor { get; set; }
    }
}
