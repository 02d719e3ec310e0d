using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Client.Models.Flow
{
    /// <summary>
    /// How contestants advance along an edge, taken from the competition flow or its override.
    /// </summary>
    public class FlowRule
    {
        public BracketAdvanceType AdvancementType { get; set; }

        public OrderOfFillType FillOrder { get; set; }

        public PlacementType PlacementType { get; set; }

        public int AdvanceTopN { get; set; }

        public decimal AdvanceValue { get; set; }
    }
}
