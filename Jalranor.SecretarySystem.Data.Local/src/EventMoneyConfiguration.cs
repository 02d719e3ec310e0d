using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    /// <summary>
    /// Money put up for an event of a rodeo (purse, added money), by money code, go and card.
    /// </summary>
    public class EventMoneyConfiguration : ZensavanEntityBase
    {
        [Key]
        [Display(Name = "ID")]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int EventMoneyConfigurationId { get; set; }

        public int RodeoId { get; set; }

        public EventIds EventId { get; set; }

        public MoneyCodeIds MoneyCodeId { get; set; }

        public CardTypeIds? CardTypeId { get; set; }

        public CardLevelIds? CardLevelId { get; set; }

        public PaymentOptionIds? PaymentOptionId { get; set; }

        public int GoNumber { get; set; }

        public decimal Amount { get; set; }

        public bool Refundable { get; set; }
    }
}
