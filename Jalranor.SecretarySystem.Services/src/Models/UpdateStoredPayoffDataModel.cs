/*
 * Identifies a rodeo and an event for stored payoff data. Because the class declares only this
 * two-argument constructor, both values must be supplied.
 */
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Models {
  public class UpdateStoredPayoffDataModel {
    public int RodeoId { get; set; }
    public EventIds EventId { get; set; }

    public UpdateStoredPayoffDataModel(int rodeoId, EventIds eventId) {
      this.RodeoId = rodeoId;
      this.EventId = eventId;
    }
  }
}
