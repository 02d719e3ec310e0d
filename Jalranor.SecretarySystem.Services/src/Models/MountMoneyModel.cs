/*
 * Holds a mount-money amount for one contestant in one event at one rodeo; it has no behavior of
 * its own.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class MountMoneyModel
    {
        public int RodeoId { get; set; }
        public int ContestantId { get; set; }
        public EventIds EventId { get; set; }
        public decimal Amount { get; set; }
    }
}
