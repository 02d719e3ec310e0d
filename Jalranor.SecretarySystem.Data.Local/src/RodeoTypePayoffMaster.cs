using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
   /// <summary>
   /// Payoff rule for one rodeo type and event, which sets how prize money is split by go count and
   /// finals.
   /// </summary>
   [Serializable]
   public class RodeoTypePayoffMaster : ZensavanEntityBase
	 {
      [Key]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      [Display(Name = "ID")]
      public int RuleSetPayoffMasterId { get; set; }

      public int RodeoId { get; set; }

      /// <summary>
      /// From the unit rule, we always make this a required value which is either
      /// a RodeoTypeId or, it is zero in a 'new' state so we can know if it is
      /// a new record vs an override record in the database context.
      /// </summary>
      public RodeoTypeIds RodeoTypeId { get; set; }

      [ForeignKey("RodeoTypeId")]
      public RodeoType RodeoType { get; set; }
      public Event Event { get; set; }
      [ForeignKey("Event")]
      public EventIds EventId { get; set; }

      /// <summary>
      /// PayoffDivider and PayoffMultiplier are applied by code outside this class; this class only
      /// stores them.
      /// </summary>
      public RodeoPayoffType RodeoPayoffType { get; set; }
      public bool Finals { get; set; }
      public int GoCount { get; set; }
      public decimal PayoffDivider { get; set; }
      public decimal PayoffMultiplier { get; set; }
	 }
}
