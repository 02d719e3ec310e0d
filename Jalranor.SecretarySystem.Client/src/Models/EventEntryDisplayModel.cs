/*
 * Plain display row for one event entry. It holds contestant names, member numbers and turnout
 * codes as text, a competition position, optional team, member and turnout ids, and the underlying
 * entry, the partner's entry and the competition event.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Client.Models
{
    public class EventEntryDisplayModel
    {
        public string ContestantNames { get; set; }
        public int CompetitionPosition { get; set; }
        public string MemberNumbers { get; set; }
        public string TurnoutCodes { get; set; }
        public int? TeamId { get; set; }
        public int? MemberId { get; set; }
        public int? OldMemberId { get; set; }
        public CompetitionEvent CompetitionEvent { get; set; }
        public int? TurnoutCodeId { get; set; }
        public EventEntry EventEntry { get; set; }
        public EventEntry PartnerEventEntry { get; set; }
    }
}
