/*
 * Declares two turnout code reads: all codes synchronously, and the codes for one EventIds value
 * asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface ITurnoutCodeService
    {
        List<TurnoutCode> GetAll();

        Task<List<TurnoutCode>> GetTurnoutCodesForEvent(EventIds eventId);
    }
}
