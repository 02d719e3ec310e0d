/*
 * Pairs a ground money amount with a number of places.
 */
namespace Jalranor.SecretarySystem.Services.Models
{
    public class GroundMoneyPayoff
    {
        public decimal GroundMoney { get; set; }
        public int Places { get; set; }
    }
}
