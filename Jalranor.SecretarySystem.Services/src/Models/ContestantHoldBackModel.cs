/*
 * Groups a held-back contestant or team with its source entry, its event entries and the
 * destination competition events, and builds the display name for the row.
 */
using System.Collections.Generic;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models {
  public class ContestantHoldBackModel {
    public int RodeoId { get; set; }
    public bool IsTeam { get; set; }
    public List<Member> Members { get; set; }
    public Member Primary { get; set; }
    public Member Second { get; set; }
    public List<CompetitionEvent> DestinationCompetitionEvents { get; set; }
    public EventEntry SourceEventEntry { get; set; }
    public List<EventEntry> EventEntries { get; set; }
    /// <summary>
    /// Falls back to SourceEventEntry when EventEntries is null or empty; otherwise it takes the
    /// first event entry.
    /// </summary>
    public EventEntry PrimaryEvent => this.EventEntries == null || this.EventEntries.Count <= 0 ? this.SourceEventEntry : this.EventEntries[0];
    public int CompetitionPosition { get; set; }
    /// <summary>
    /// Empty when Primary is null. A team gives "First Last / First Last", so Second must be set
    /// whenever IsTeam is true.
    /// </summary>
    public string DataRow => this.Primary == null ? string.Empty : IsTeam ? $"{Primary.FirstName} {Primary.LastName} / {Second.FirstName} {Second.LastName}" : $"{Primary.FirstName} {Primary.LastName}";
  }
}
