/*
 * Holds one all-around standings row for display: member, rank, rodeo and total winnings, and a
 * change flag.
 */
namespace Jalranor.MediaViewer.Models
{
    public class MediaAllAroundModel
    {
        public int MemberId { get; set; }

        public int Ranking { get; set; }

        public int ContestantNumber { get; set; }

        public string ContestantName { get; set; }

        public decimal RodeoWinnings { get; set; }

        public decimal TotalWinnings { get; set; }

        public bool HasChanged { get; set; }
    }
}
