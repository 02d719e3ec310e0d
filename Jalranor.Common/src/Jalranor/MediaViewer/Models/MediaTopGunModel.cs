/*
 * Holds one top-gun standings row: member, rank, contestant, winnings, event code and a change
 * flag.
 */
namespace Jalranor.MediaViewer.Models
{
    public class MediaTopGunModel
    {
        public int MemberId { get; set; }

        public int Ranking { get; set; }

        public int ContestantNumber { get; set; }

        public string ContestantName { get; set; }

        public decimal Winnings { get; set; }

        public bool HasChanged { get; set; }

        public string EventCode { get; set; }
    }
}
