/*
 * Maps one queued scoring item with its SyncId, a flag for whether it is a ride result, the score
 * time, the attempt count and a message, and has no foreign keys.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
   public class RealTimeScoringItem
   {
      [Key]
      [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
      public int RealTimeScoringQueueId { get; set; }

      public int SyncId { get; set; }

      public bool IsRideResult { get; set; }

      public DateTime ScoreDate { get; set; }

      public int ProcessingAttemptCount { get; set; }

      public bool IsAdded { get; set; }

      public string Message { get; set; }
   }
}
