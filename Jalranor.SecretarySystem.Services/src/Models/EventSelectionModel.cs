/*
 * Pairs an event selection with its event configurations, an override ordering value and a
 * selected flag. It holds data and runs no logic.
 */
using System.Collections.Generic;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Models {
  public class EventSelectionModel {
    public EventSelection EventSelection { get; set; }
    public List<EventConfiguration> Events { get; set; }
    public int OverrideOrderBy { get; set; }

    public bool IsSelected { get; set; }
  }
}
