/*
 * Returns the exhibit entries of one competition event, matched on its CompetitionEventId, with
 * each entry's stock loaded; compEvent must not be null, since its id is read.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    public class ExhibitEntryService : ServiceBase, IExhibitEntryService
    {
        public List<ExhibitEntry> GetByCompetitionEvent(CompetitionEvent compEvent)
        {
            return UnitOfWork.ExhibitEntries.Include(s => s.Stock).Where(e => e.CompetitionEventId == compEvent.CompetitionEventId).ToList() ?? new List<ExhibitEntry>();
        }
    }
}
