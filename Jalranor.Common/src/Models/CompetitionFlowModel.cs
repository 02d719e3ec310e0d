/*
 * One rodeo's advancement settings for a numbered flow: bracket advance type, fill order,
 * placement type, back-to-back flag, the AdvanceTopN count and a decimal AdvanceValue.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class CompetitionFlowModel : ZensavanModelBase
    {
        public int RodeoId { get; set; }
        public int FlowNumber { get; set; }
        public BracketAdvanceType AdvancementType { get; set; }
        public OrderOfFillType FillOrder { get; set; }
        public PlacementType PlacementType { get; set; }
        public bool BackToBack { get; set; }
        public int AdvanceTopN { get; set; }
        public decimal AdvanceValue { get; set; }
    }
}
