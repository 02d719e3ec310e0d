/*
 * Holds the two entries of a proposed trade together with trade counts and flags. Event, rodeo, go
 * number and event-type values are derived from the first entry. These read through
 * FirstEventEntry.CompetitionEvent, and through its Event for the type checks, so those must be
 * loaded first.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models {
  public class TradeValidationModel {
    public EventEntry FirstEventEntry { get; set; }
    public EventEntry SecondEventEntry { get; set; }
    public EventIds EventId => FirstEventEntry.CompetitionEvent.EventId;
    public int RodeoId => FirstEventEntry.RodeoId;
    public int FirstGoNumber => FirstEventEntry.CompetitionEvent.GoNumber;
    public bool IsSecondOrGreaterGo => FirstGoNumber > 1;
    public bool IsTimedEvent => FirstEventEntry.CompetitionEvent.Event.EventType == EventType.Timed;
    public bool IsGoComplete { get; set; }
    /// <summary>
    /// True when either entry has a positive StockId, with a null id counting as no stock.
    /// SecondEventEntry must be set before this is read.
    /// </summary>
    public bool HasStock => FirstEventEntry.StockId > 0 || SecondEventEntry.StockId > 0;
    public bool IsBackToBack { get; set; }
    public bool IsRidingEvent => FirstEventEntry.CompetitionEvent.Event.EventType == EventType.Riding;
    public int FirstSubsequentGoTradeCount { get; set; }
    public int SecondSubsequentGoTradeCount { get; set; }
    public int FirstTradeCount { get; set; }
    public int SecondTradeCount { get; set; }
    public bool IsDownloadedTradeFromProcom { get; set; }
  }
}
