/*
 * Holds one trade history row for a rodeo: optional source and destination competition-event and
 * member ids, go positions, competition positions, turnout codes and stock ids paired as 1 and 2,
 * the trade time, and an optional team and description.
 */
using System;

namespace Jalranor.Common.Models {
    public class TradeHistoryModel : ZensavanModelBase {
        /// <summary>
        /// A long, kept separate from the int TradeHistoryId.
        /// </summary>
        public long ArchiveTradeHistoryId { get; set; }

        public int RodeoId { get; set; }

        public int TradeHistoryId { get; set; }

        public int? SourceCompetitionEventId { get; set; }

        public int? DestinationCompetitionEventId { get; set; }

        public int? SourceMemberId { get; set; }

        public int? DestinationMemberId { get; set; }

        public int GoPosition1 { get; set; }

        public int GoPosition2 { get; set; }

        public int CompetitionPosition1 { get; set; }

        public int CompetitionPosition2 { get; set; }

        public Enum.TurnoutCodeIds? TurnoutId1 { get; set; }

        public Enum.TurnoutCodeIds? TurnoutId2 { get; set; }

        public int? StockId1 { get; set; }

        public int? StockId2 { get; set; }

        public DateTime? TradeTime { get; set; }

        public int? UndoTradeHistoryId { get; set; }

        public string Description { get; set; }

        public int? TeamId { get; set; }
    }
}
