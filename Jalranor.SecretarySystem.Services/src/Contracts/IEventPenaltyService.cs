/*
 * Declares one synchronous lookup that returns penalty type models for a list of event ids.
 */
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface IEventPenaltyService
    {
        List<PenaltyTypeModel> GetPenaltyTypes(List<EventIds> eventIds);
    }
}
