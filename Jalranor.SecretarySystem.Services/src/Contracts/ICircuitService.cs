/*
 * Declares read access to Circuit entities: the full list, or one looked up by its CircuitIds
 * value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface ICircuitService
    {
        Task<List<Circuit>> GetAll();

        Task<Circuit> GetById(CircuitIds circuitId);
    }
}
