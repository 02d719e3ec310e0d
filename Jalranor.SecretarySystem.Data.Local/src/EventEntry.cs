/*
 * Maps one competitor's entry in a rodeo event, pairing each foreign key id with its navigation
 * property. The computed properties ZensavanPersonId, EventId, GoNumber and SectionNumber read
 * through the Member and CompetitionEvent navigations, so they give real values only when those
 * are loaded. When a navigation is null they fall back to 0 or EventIds.Unknown instead of
 * throwing. The Original* members keep a second event link and a second pair of positions beside
 * the current ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
   [Serializable]
   public class EventEntry : ZensavanEntityBase
   {
      [Key]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      [Display(Name = "ID")]
      public int EventEntryId { get; set; }
      public virtual Rodeo Rodeo { get; set; }
      /// <summary>
      /// The attribute names the Rodeo navigation above, which ties RodeoId to it; RodeoId is not
      /// nullable, so every entry must belong to a rodeo.
      /// </summary>
      [ForeignKey("Rodeo")]
      public int RodeoId { get; set; }
      public TurnoutCodeIds? TurnoutCodeId { get; set; }
      /// <summary>
      /// TurnoutData is not virtual, unlike the other navigations here, so it is not lazy-loaded
      /// and stays null unless it is loaded explicitly.
      /// </summary>
      [ForeignKey("TurnoutCodeId")]
      public TurnoutCode TurnoutData { get; set; }

      public int? CompetitionEventId { get; set; }
      [ForeignKey("CompetitionEventId")]
      public virtual CompetitionEvent CompetitionEvent { get; set; }

      public virtual Member Member { get; set; }
      [ForeignKey("Member")]
      public int? MemberId { get; set; }

      public int? StockId { get; set; }
      [ForeignKey("StockId")]
      public virtual Stock Stock { get; set; }

      public int? TeamId { get; set; }
      [ForeignKey("TeamId")]
      public virtual Team EventTeam { get; set; }
      
      public int GoPosition { get; set; }
      public int CompetitionPosition { get; set; }

      /// <summary>
      /// A second relationship to CompetitionEvent, so it needs its own ForeignKey attribute to
      /// stay separate from CompetitionEventId.
      /// </summary>
      public int? OriginalCompetitionEventId { get; set; }
      [ForeignKey("OriginalCompetitionEventId")]
      public virtual CompetitionEvent OriginalCompetitionEvent { get; set; }

      public int OriginalGoPosition { get; set; }
      public int OriginalCompetitionPosition { get; set; }

      public bool? IsFeatured { get; set; }

      public int? OldMemberId { get; set; }

      /// <summary>
      /// Gives 0 when Member is not loaded, so a 0 here can mean either "no member loaded" or an
      /// actual person id of 0.
      /// </summary>
      public int ZensavanPersonId
      {
         get
         {
            int memberZensavanPersonId = 0;

            if (Member != null)
            {
               memberZensavanPersonId = Member.ZensavanPersonId;
            }

            return memberZensavanPersonId;
         }
      }

      public EventIds EventId
      {
         get
         {
            EventIds eventId = EventIds.Unknown;

            if (CompetitionEvent != null)
               eventId = CompetitionEvent.EventId;

            return eventId;
         }
      }

      /// <summary>
      /// Like EventId above, gives 0 rather than throwing when CompetitionEvent is null.
      /// </summary>
      public int GoNumber
      {
         get
         {
            int goNumber = 0;

            if (CompetitionEvent != null)
               goNumber = CompetitionEvent.GoNumber;

            return goNumber;
         }
      }

      public virtual List<RideResult> RideResults { get; set; }

      public int SectionNumber
      {
         get
         {
            if (CompetitionEvent == null)
               return 0;

            return CompetitionEvent.SectionNumber;
         }
      }
   }
}
