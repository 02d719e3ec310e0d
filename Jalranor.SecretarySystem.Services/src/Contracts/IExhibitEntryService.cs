/*
 * Extends IServiceBase with one synchronous query that returns the exhibit entries of a
 * CompetitionEvent.
 */
using System.Collections.Generic;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface IExhibitEntryService : IServiceBase
    {
        List<ExhibitEntry> GetByCompetitionEvent(CompetitionEvent compEvent);
    }
}
