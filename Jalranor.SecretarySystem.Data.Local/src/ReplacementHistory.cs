/*
 * Logs a replacement within a rodeo between two members or two teams, optionally for one
 * competition event, with a time, a description of up to 150 characters and a link to another
 * history row used for undo.
 */
using Jalranor.Common.Enum;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Jalranor.SecretarySystem.Data.Local.Entity
{
    public class ReplacementHistory
    {
        #region Constructors
        public ReplacementHistory()
        {
      
        }
        #endregion

        #region Properties
        /// <summary>
        /// Assigned by the database on insert.
        /// </summary>
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ReplacementHistoryId { get; set; }

        public int RodeoId { get; set; }
        [ForeignKey("RodeoId")]
        public Rodeo Rodeo { get; set; }

        public int? CompetitionEventId { get; set; }
        [ForeignKey("CompetitionEventId")]
        public CompetitionEvent CompetitionEvent { get; set; }

        /// <summary>
        /// Both member ids and both team ids are nullable, so a row can name members, teams or
        /// neither; each numbered id binds to its own numbered navigation.
        /// </summary>
        public int? MemberId1 { get; set; }
        [ForeignKey("MemberId1")]
        public Member Member1 { get; set; }

        public int? MemberId2 { get; set; }
        [ForeignKey("MemberId2")]
        public Member Member2 { get; set; }

        public DateTime? ReplacementTime { get; set; }

        /// <summary>
        /// Self-reference to another row of this same table; nullable, so a row need not point
        /// anywhere.
        /// </summary>
        public int? UndoReplacementHistoryId { get; set; }
        [ForeignKey("UndoReplacementHistoryId")]
        public ReplacementHistory UndoReplacementHistory { get; set; }

        public int? TeamId1 { get; set; }
        [ForeignKey("TeamId1")]
        public Team Team1 { get; set; }

        public int? TeamId2 { get; set; }
        [ForeignKey("TeamId2")]
        public Team Team2 { get; set; }


        /// <summary>
        /// Limited to 150 characters.
        /// </summary>
        [StringLength(150)]
        public string Description { get; set; }
        #endregion
    }
}
