/*
 * Summarizes new actions as six lists of per-event counts (trades, turnouts, adds, deletes, moves,
 * updates) alongside a DateStartUtc timestamp, and derives three views from them: whether any list
 * has entries, the total of all counts, and the ordered set of events involved. Every derived
 * property is recomputed on each read and treats a null list as empty, and EventIds maps that
 * event set onto the legacy enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalranor.Common.Util;

namespace Jalranor.Common.Models {
    public class TradeCountsModel : ZensavanModelBase {
        public DateTime DateStartUtc { get; set; }

        public List<EventTurnoutTradeCount> NewTradeCounts { get; set; }

        public List<EventTurnoutTradeCount> NewTurnoutCounts { get; set; }

        public List<EventTurnoutTradeCount> NewAddCounts { get; set; }

        public List<EventTurnoutTradeCount> NewDeleteCounts { get; set; }

        public List<EventTurnoutTradeCount> NewMoveCounts { get; set; }

        public List<EventTurnoutTradeCount> NewUpdateCounts { get; set; }

        /// <summary>
        /// Tests for entries, not for non-zero counts: a list holding one entry with Count 0 makes
        /// this true while NewActionCount stays 0.
        /// </summary>
        public bool HasNewActions => NewTradeCounts?.Any() == true ||
                                     NewTurnoutCounts?.Any() == true ||
                                     NewAddCounts?.Any() == true ||
                                     NewDeleteCounts?.Any() == true ||
                                     NewMoveCounts?.Any() == true ||
                                     NewUpdateCounts?.Any() == true;

        public int NewActionCount {
            get {
                // LINQ Sum throws OverflowException if one list's total exceeds the int range; a
                // null list contributes 0 through the ?? fallback.
                var newTradeCounts = NewTradeCounts?.Sum(x => x.Count) ?? 0;

                var newTurnoutCounts = NewTurnoutCounts?.Sum(x => x.Count) ?? 0;

                var newAddCounts = NewAddCounts?.Sum(x => x.Count) ?? 0;

                var newDeleteCounts = NewDeleteCounts?.Sum(x => x.Count) ?? 0;

                var newMoveCounts = NewMoveCounts?.Sum(x => x.Count) ?? 0;

                var newUpdateCounts = NewUpdateCounts?.Sum(x => x.Count) ?? 0;

                return newTradeCounts + newTurnoutCounts + newAddCounts + newDeleteCounts + newMoveCounts +
                       newUpdateCounts;
            }
        }

        public List<Enum.ZensavanEventIds> ZensavanEventIds {
            get {
                // Ids are appended list by list in the fixed order trade, turnout, add, delete,
                // move, update, so the first list an id appears in decides its position.
                var zensavanEventIds = new List<Enum.ZensavanEventIds>();

                // The Where filter runs during ToList, before AddRange, so it screens out only ids
                // taken from earlier lists, and Distinct removes repeats inside this list.
                // Example: trades with ids X, Y, X and turnouts with Y, Z give X, Y, then Z.
                var tradeEvents = NewTradeCounts?.Where(x => !zensavanEventIds.Contains(x.ZensavanEventId)).Select(x => x.ZensavanEventId).Distinct().ToList();

                // The null-conditional Any also skips a null list, where tradeEvents is null and
                // AddRange would throw ArgumentNullException.
                if(tradeEvents?.Any() == true) {
                    zensavanEventIds.AddRange(tradeEvents);
                }

                var turnoutEvents = NewTurnoutCounts?.Where(x => !zensavanEventIds.Contains(x.ZensavanEventId)).Select(x => x.ZensavanEventId).Distinct().ToList();

                if(turnoutEvents?.Any() == true) {
                    zensavanEventIds.AddRange(turnoutEvents);
                }

                var addEvents = NewAddCounts?.Where(x => !zensavanEventIds.Contains(x.ZensavanEventId)).Select(x => x.ZensavanEventId).Distinct().ToList();

                if(addEvents?.Any() == true) {
                    zensavanEventIds.AddRange(addEvents);
                }

                var deleteEvents = NewDeleteCounts?.Where(x => !zensavanEventIds.Contains(x.ZensavanEventId)).Select(x => x.ZensavanEventId).Distinct().ToList();

                if(deleteEvents?.Any() == true) {
                    zensavanEventIds.AddRange(deleteEvents);
                }

                var moveEvents = NewMoveCounts?.Where(x => !zensavanEventIds.Contains(x.ZensavanEventId)).Select(x => x.ZensavanEventId).Distinct().ToList();

                if(moveEvents?.Any() == true) {
                    zensavanEventIds.AddRange(moveEvents);
                }

                var updateEvents = NewUpdateCounts?.Where(x => !zensavanEventIds.Contains(x.ZensavanEventId)).Select(x => x.ZensavanEventId).Distinct().ToList();

                if(updateEvents?.Any() == true) {
                    zensavanEventIds.AddRange(updateEvents);
                }

                return zensavanEventIds;
            }
        }

        /// <summary>
        /// Converts each id with LegacyUtil.ToEventId, keeping the same order and count as
        /// ZensavanEventIds.
        /// </summary>
        public List<Enum.EventIds> EventIds {
            // Reads ZensavanEventIds afresh on each access, so every call builds and converts a
            // new list.
            get { return (ZensavanEventIds ?? new List<Enum.ZensavanEventIds>()).Select(x => LegacyUtil.ToEventId(x)).ToList(); }
        }
    }

    /// <summary>
    /// One event's tally within any of the six count lists; Count is summed as it stands, so a
    /// negative value lowers NewActionCount.
    /// </summary>
    public class EventTurnoutTradeCount {
        public Enum.ZensavanEventIds ZensavanEventId { get; set; }

        public int Count { get; set; }
    }
}
