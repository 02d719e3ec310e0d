/*
 * Plain carrier bundling a selected rodeo event, one competition event, the full competition event
 * list, optional section and go numbers, and which selection changed. It has no logic and raises
 * no change notification.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Client.Models
{
    public class EventCompetitionModel
    {
        public EventSelectionModel RodeoEvent { get; set; }
        public CompetitionEvent Competition { get; set; }
        public List<CompetitionEvent> AllCompetitionEvents { get; set; }
        public int? Section { get; set; } 
        public int? Go { get; set; }
        public EventCompetitionSelectionType ChangedSelection { get; set; }
    }
}
