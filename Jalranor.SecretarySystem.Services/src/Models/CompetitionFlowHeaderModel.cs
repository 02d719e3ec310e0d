/*
 * Carries one header row of a competition flow: the rodeo, flow and event ids, the source and
 * destination go types, bracket, entry count, fill order, placement and sequence. Apart from the
 * bracket caption, every member is a plain settable property.
 */
using System.Collections.Generic;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models {
  public class CompetitionFlowHeaderModel {
    public int RodeoId { get; set; }
    public int FlowNumber { get; set; }
    public int CompetitionFlowId { get; set; }
    public EventFlowChildType CompetitionChildType { get; set; }
    public GoType SourceGoType { get; set; }
    public GoType DestinationGoType { get; set; }
    public int CompetitionEventFlowId { get; set; }
    public int CompetitionEventId { get; set; }
    public string CompetitionName { get; set; }
    public int? BracketNumber { get; set; }
    /// <summary>
    /// Null, zero or negative numbers give an empty string, so no caption shows; a bracket number
    /// of 3 gives "Bracket: 3".
    /// </summary>
    public string BracketName => (this.BracketNumber == null || this.BracketNumber <= 0) ? string.Empty : $"Bracket: {this.BracketNumber}";
    public int Entries { get; set; }
    public OrderOfFillType Order { get; set; }
    public PlacementType Placement { get; set; }
    public List<int> CompetitionEventIds { get; set; }
    public int CompetitionId { get; set; }
    public int GoNumber { get; set; }
    public decimal Sequence { get; set; }
    public bool BackToBack { get; set; }
  }
}
