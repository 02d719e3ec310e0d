/*
 * Extends CompetitionModel with the settings edited alongside it: go number and type, final type,
 * and advancement rules for fill order, placement, back-to-back, top N and advance value.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Models
{
    public class CompetitionEditModel : CompetitionModel
    {
        public int GoNumber { get; set; }
        public GoType GoType { get; set; }
        public FinalType FinalType { get; set; }
        public BracketAdvanceType AdvancementType { get; set; }
        public OrderOfFillType FillOrder { get; set; }
        public PlacementType PlacementType { get; set; }
        public bool BackToBack { get; set; }
        public int AdvanceTopN { get; set; }
        public decimal AdvanceValue { get; set; }
    }
}
