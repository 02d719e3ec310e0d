/*
 * Holds one contestant's world standing row with season, rodeo and total winnings.
 * ConvertToPlacementModel turns it into a placement that is not featured.
 */
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models {
  public class WorldStandingModel {
    public int RodeoId { get; set; }
    public int MemberId { get; set; }
    public string EventCode { get; set; }
    public int Place { get; set; }
    public int ContestantNumber { get; set; }
    public string ContestantName { get; set; }
    public decimal SeasonWinnings { get; set; }
    public decimal RodeoWinnings { get; set; }
    public decimal TotalWinnings { set; get; }
    public EventIds EventId { get; set; }
    public int TeamId { get; set; }

    public PlacementModel ConvertToPlacementModel() {
      // Place fills both Place and Position, and only TotalWinnings becomes Winnings. The season
      // and rodeo winnings, the name and the contestant number are not carried over.
      PlacementModel p = new PlacementModel {
        MemberId = this.MemberId,
        IsFeatured = false,
        Place = this.Place,
        Position = this.Place,
        Winnings = this.TotalWinnings,
        EventId = this.EventId,
        TeamId = this.TeamId,
      };

      return p;
    }
  }
}
