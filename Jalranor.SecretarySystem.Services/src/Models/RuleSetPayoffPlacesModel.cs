/*
 * Ties a range of go numbers and money bounds to the number of paid places, with a finals flag.
 */
namespace Jalranor.SecretarySystem.Services.Models
{
    public class RuleSetPayoffPlacesModel
    {
        public int LowerGo { get; set; }
        public int UpperGo { get; set; }
        public decimal LowerMoney { get; set; }
        public decimal UpperMoney { get; set; }
        public bool HasFinals { get; set; }
        public int NumberPlaces { get; set; }
    }
}
