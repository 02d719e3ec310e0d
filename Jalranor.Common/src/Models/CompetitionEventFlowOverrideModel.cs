/*
 * Repeats CompetitionFlowModel's advancement settings for one flow number of a rodeo and adds
 * nullable placement details: position, source and destination bracket, destination position and
 * total entries. EventId is a ZensavanEventIds, unlike the EventIds in CompetitionEventModel.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class CompetitionEventFlowOverrideModel : ZensavanModelBase
    {
        public int RodeoId { get; set; }
        public int FlowNumber { get; set; }
        public BracketAdvanceType AdvancementType { get; set; }
        public OrderOfFillType FillOrder { get; set; }
        public PlacementType PlacementType { get; set; }
        public bool BackToBack { get; set; }
        public int AdvanceTopN { get; set; }
        public decimal AdvanceValue { get; set; }
        public int? Position { get; set; }
        public int? SourceBracketId { get; set; }
        public int? DestinationBracketId { get; set; }
        public int? DestinationPosition { get; set; }
        public int? DestinationTotalEntries { get; set; }
        public ZensavanEventIds EventId { get; set; }
    }
}
