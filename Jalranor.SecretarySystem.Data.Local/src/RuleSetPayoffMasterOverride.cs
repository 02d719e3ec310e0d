using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
   /// <summary>
   /// Copy of a payoff rule for one rodeo, with the same fields as RodeoTypePayoffMaster. Here
   /// RodeoId is a foreign key to Rodeo.
   /// </summary>
   public class RuleSetPayoffMasterOverride : ZensavanEntityBase
   {
      [Key]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      [Display(Name = "ID")]
      public int RuleSetPayoffMasterId { get; set; }

      /// <summary>
      /// From the unit rule, we always make this a required value which is either
      /// a RodeoTypeId or, it is zero in a 'new' state so we can know if it is
      /// a new record vs an override record in the database context.
      /// </summary>
      public RodeoTypeIds RodeoTypeId { get; set; }

      [ForeignKey("RodeoTypeId")]
      public RodeoType RodeoType { get; set; }

      /// <summary>
      /// Binding to Rodeo makes this row apply to a single rodeo only.
      /// </summary>
      [ForeignKey("Rodeo")]
      public int RodeoId { get; set; }
      public Rodeo Rodeo { get; set; }

      public Event Event { get; set; }
      [ForeignKey("Event")]
      public EventIds EventId { get; set; }

      public RodeoPayoffType RodeoPayoffType { get; set; }
      public bool Finals { get; set; }
      public int GoCount { get; set; }
      public decimal PayoffDivider { get; set; }
      public decimal PayoffMultiplier { get; set; }
   }
}
