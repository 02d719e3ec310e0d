/*
 * Plain holder that pairs one primary competition event with its list of child events and a flag
 * for whether the item was changed.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Client.Models
{
    public class CompetitionEventListItem
    {
        public CompetitionEventListItem()
        {
        }

        public List<CompetitionEvent> ChildItems { get; set; }
        public CompetitionEvent PrimaryItem { get; set; }
        public bool ItemChanged { get; set; }
    }
}
