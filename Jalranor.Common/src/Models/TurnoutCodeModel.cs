/*
 * Holds one turnout code for a rodeo: its TurnoutCodeIds value, code text, description, whether it
 * adjusts payoff, and an optional legacy EventIds event.
 */
namespace Jalranor.Common.Models {
    public class TurnoutCodeModel : ZensavanModelBase {
        public long ArchiveTurnoutCodeId { get; set; }

        public int RodeoId { get; set; }

        public Enum.TurnoutCodeIds TurnoutCodeId { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public bool AdjustsPayoff { get; set; }

        public Enum.EventIds? EventId { get; set; }

        public string CodeUsedAtCd { get; set; }
    }
}
