/*
 * Holds the outcome of matching downloaded stock-entry records against their local counterparts,
 * one match for the stock and rodeo stock and a list of matches for each kind of child record. The
 * count properties and ConflictDescriptions are computed on every read from the IsNew, IsUpdated,
 * IsDeleted, IsConflict and ConflictDescription members of those matches, so they reflect the
 * collections as they stand at that moment. Nothing is cached; replacing a list or changing a
 * match's flags changes the next result.
 */
using Jalranor.ScoreService.Entity;
using System.Collections.Generic;
using System.Linq;
using Jalranor.Common.Util;

namespace Jalranor.SecretarySystem.Services.Models
{
  /// <summary>
  /// Every collection is public and settable, so each reader below guards against a null value.
  /// </summary>
  public class PartialDownloadStockEntryModel
  {
    /// <summary>
    /// Starting every member as an empty match or empty list lets the totals and conflict list be
    /// read right away, giving zero counts and no descriptions before any matching has filled them
    /// in.
    /// </summary>
    public PartialDownloadStockEntryModel()
    {
      StockMatch = new DownloadToLocalMatchModel<Stock, Data.Local.Entity.Stock>();
      RodeoStockMatch = new DownloadToLocalMatchModel<RodeoStock, Data.Local.Entity.RodeoStock>();
      EventEntryMatches = new List<DownloadToLocalMatchModel<EventEntry, Data.Local.Entity.EventEntry>>();
      RerideEntryMatches = new List<DownloadToLocalMatchModel<RerideEntry, Data.Local.Entity.RerideEntry>>();
      ExhibitEntryMatches = new List<DownloadToLocalMatchModel<ExhibitEntry, Data.Local.Entity.ExhibitEntry>>();
      RideMatches = new List<DownloadToLocalMatchModel<RideResult, Data.Local.Entity.RideResult>>();
      RerideHistoryMatches = new List<DownloadToLocalMatchModel<RerideHistory, Data.Local.Entity.RerideHistory>>();
    }

    /// <summary>
    /// Single matches, as opposed to the per-record lists below; only their conflict flag and
    /// description are read by this class.
    /// </summary>
    public DownloadToLocalMatchModel<Stock, Data.Local.Entity.Stock> StockMatch { get; set; }
    public DownloadToLocalMatchModel<RodeoStock, Data.Local.Entity.RodeoStock> RodeoStockMatch { get; set; }

    /// <summary>
    /// Entry-level matches, one list per record kind, each summarised by its own group of four
    /// totals.
    /// </summary>
    public List<DownloadToLocalMatchModel<EventEntry, Data.Local.Entity.EventEntry>> EventEntryMatches { get; set; }
    public List<DownloadToLocalMatchModel<RerideEntry, Data.Local.Entity.RerideEntry>> RerideEntryMatches { get; set; }
    public List<DownloadToLocalMatchModel<ExhibitEntry, Data.Local.Entity.ExhibitEntry>> ExhibitEntryMatches { get; set; }

    /// <summary>
    /// Result-level matches, summarised and scanned for conflicts in the same way as the entry
    /// lists.
    /// </summary>
    public List<DownloadToLocalMatchModel<RideResult, Data.Local.Entity.RideResult>> RideMatches { get; set; }
    public List<DownloadToLocalMatchModel<RerideHistory, Data.Local.Entity.RerideHistory>> RerideHistoryMatches { get; set; }

    /// <summary>
    /// Each total returns 0 when its list is null or empty, and otherwise counts the matches whose
    /// flag is set. For example, three event entry matches with two marked IsNew and one IsConflict
    /// give Added 2 and Conflicted 1. The four totals are counted separately, so they add up to the
    /// list size only if each match sets exactly one flag.
    /// </summary>
    public int TotalEventEntryRecordsAdded { get { return EventEntryMatches != null && EventEntryMatches.Count > 0 ? EventEntryMatches.Count(x => x.IsNew) : 0; } }
    public int TotalEventEntryRecordsUpdated { get { return EventEntryMatches != null && EventEntryMatches.Count > 0 ? EventEntryMatches.Count(x => x.IsUpdated) : 0; } }
    public int TotalEventEntryRecordsDeleted { get { return EventEntryMatches != null && EventEntryMatches.Count > 0 ? EventEntryMatches.Count(x => x.IsDeleted) : 0; } }
    public int TotalEventEntryRecordsConflicted { get { return EventEntryMatches != null && EventEntryMatches.Count > 0 ? EventEntryMatches.Count(x => x.IsConflict) : 0; } }

    public int TotalRerideEntryRecordsAdded { get { return RerideEntryMatches != null && RerideEntryMatches.Count > 0 ? RerideEntryMatches.Count(x => x.IsNew) : 0; } }
    public int TotalRerideEntryRecordsUpdated { get { return RerideEntryMatches != null && RerideEntryMatches.Count > 0 ? RerideEntryMatches.Count(x => x.IsUpdated) : 0; } }
    public int TotalRerideEntryRecordsDeleted { get { return RerideEntryMatches != null && RerideEntryMatches.Count > 0 ? RerideEntryMatches.Count(x => x.IsDeleted) : 0; } }
    public int TotalRerideEntryRecordsConflicted { get { return RerideEntryMatches != null && RerideEntryMatches.Count > 0 ? RerideEntryMatches.Count(x => x.IsConflict) : 0; } }

    public int TotalExhibitEntryRecordsAdded { get { return ExhibitEntryMatches != null && ExhibitEntryMatches.Count > 0 ? ExhibitEntryMatches.Count(x => x.IsNew) : 0; } }
    public int TotalExhibitEntryRecordsUpdated { get { return ExhibitEntryMatches != null && ExhibitEntryMatches.Count > 0 ? ExhibitEntryMatches.Count(x => x.IsUpdated) : 0; } }
    public int TotalExhibitEntryRecordsDeleted { get { return ExhibitEntryMatches != null && ExhibitEntryMatches.Count > 0 ? ExhibitEntryMatches.Count(x => x.IsDeleted) : 0; } }
    public int TotalExhibitEntryRecordsConflicted { get { return ExhibitEntryMatches != null && ExhibitEntryMatches.Count > 0 ? ExhibitEntryMatches.Count(x => x.IsConflict) : 0; } }

    public int TotalRideRecordsAdded { get { return RideMatches != null && RideMatches.Count > 0 ? RideMatches.Count(x => x.IsNew) : 0; } }
    public int TotalRideRecordsUpdated { get { return RideMatches != null && RideMatches.Count > 0 ? RideMatches.Count(x => x.IsUpdated) : 0; } }
    public int TotalRideRecordsDeleted { get { return RideMatches != null && RideMatches.Count > 0 ? RideMatches.Count(x => x.IsDeleted) : 0; } }
    public int TotalRideRecordsConflicted { get { return RideMatches != null && RideMatches.Count > 0 ? RideMatches.Count(x => x.IsConflict) : 0; } }

    public int TotalRerideHistoryRecordsAdded { get { return RerideHistoryMatches != null && RerideHistoryMatches.Count > 0 ? RerideHistoryMatches.Count(x => x.IsNew) : 0; } }
    public int TotalRerideHistoryRecordsUpdated { get { return RerideHistoryMatches != null && RerideHistoryMatches.Count > 0 ? RerideHistoryMatches.Count(x => x.IsUpdated) : 0; } }
    public int TotalRerideHistoryRecordsDeleted { get { return RerideHistoryMatches != null && RerideHistoryMatches.Count > 0 ? RerideHistoryMatches.Count(x => x.IsDeleted) : 0; } }
    public int TotalRerideHistoryRecordsConflicted { get { return RerideHistoryMatches != null && RerideHistoryMatches.Count > 0 ? RerideHistoryMatches.Count(x => x.IsConflict) : 0; } }

    /// <summary>
    /// Builds a new list on each read, so changes made to the returned list are not kept.
    /// Descriptions appear in a fixed order: stock, rodeo stock, event entries, reride entries,
    /// exhibit entries, rides, then reride history.
    /// </summary>
    public List<string> ConflictDescriptions
    {
      get
      {
        var conflicts = new List<string>();

        // The two single matches contribute at most one description each. Unlike the lists below,
        // their text is added without the empty-string filter.
        if (StockMatch != null && StockMatch.IsConflict)
        {
          conflicts.Add(StockMatch.ConflictDescription);
        }

        if (RodeoStockMatch != null && RodeoStockMatch.IsConflict)
        {
          conflicts.Add(RodeoStockMatch.ConflictDescription.SafeTrim());
        }

        // A null list is skipped, so a caller who clears a collection by setting it to null still
        // gets a result.
        if (EventEntryMatches != null)
        {
          var eventEntries = EventEntryMatches.Where(x => x.IsConflict).ToList();

          if (eventEntries != null && eventEntries.Count > 0)
          {
            // Only conflicted matches are used, and their trimmed descriptions are kept only when
            // not null or empty. For example, two conflicts with texts " Late scratch " and "" add
            // just "Late scratch".
            conflicts.AddRange(eventEntries.Select(x => x.ConflictDescription.SafeTrim()).Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>());
          }
        }

        if (RerideEntryMatches != null)
        {
          var rerideEntries = RerideEntryMatches.Where(x => x.IsConflict).ToList();

          if (rerideEntries != null && rerideEntries.Count > 0)
          {
            conflicts.AddRange(rerideEntries.Select(x => x.ConflictDescription.SafeTrim()).Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>());
          }
        }

        if (ExhibitEntryMatches != null)
        {
          var exhibitEntries = ExhibitEntryMatches.Where(x => x.IsConflict).ToList();

          if (exhibitEntries != null && exhibitEntries.Count > 0)
          {
            conflicts.AddRange(exhibitEntries.Select(x => x.ConflictDescription.SafeTrim()).Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>());
          }
        }

        // Rides and reride history follow the same filter-and-trim pattern as the entry lists.
        if (RideMatches != null)
        {
          var exhibitEntries = RideMatches.Where(x => x.IsConflict).ToList();

          if (exhibitEntries != null && exhibitEntries.Count > 0)
          {
            conflicts.AddRange(exhibitEntries.Select(x => x.ConflictDescription.SafeTrim()).Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>());
          }
        }

        if (RerideHistoryMatches != null)
        {
          var exhibitEntries = RerideHistoryMatches.Where(x => x.IsConflict).ToList();

          if (exhibitEntries != null && exhibitEntries.Count > 0)
          {
            conflicts.AddRange(exhibitEntries.Select(x => x.ConflictDescription.SafeTrim()).Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>());
          }
        }

        // With no conflicts anywhere the result is an empty list, never null.
        return conflicts;
      }
    }
  }
}
