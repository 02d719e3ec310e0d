/*
 * One replacement history row for a rodeo, with a long archive key beside the int history id, plus
 * ZensavanId from ZensavanModelBase.
 */
using System;

namespace Jalranor.Common.Models
{
	public class ReplacementHistoryModel : ZensavanModelBase
	{
        public long ArchiveReplacementHistoryId { get; set; }
        public int RodeoId { get; set; }
        public int ReplacementHistoryId { get; set; }
        public int? CompetitionEventId { get; set; }
        /// <summary>
        /// Members and teams come in nullable pairs, so any of the four may be absent.
        /// </summary>
        public int? MemberId1 { get; set; }
        public int? MemberId2 { get; set; }
        public DateTime? ReplacementTime { get; set; }
        public int? UndoReplacementHistoryId { get; set; }
        public int? TeamId1 { get; set; }
        public int? TeamId2 { get; set; }
        public string Description { get; set; }
    }
}
