/*
 * Wraps a contestant event entity together with an optional team id and an optional team sequence
 * number.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models
{
    public class ContestantEventDrawModel
    {
        public ContestantEvent ContestantEvent { get; set; }
        public int? TeamId { get; set; }
        public int? TeamSeq { get; set; }
    }
}
