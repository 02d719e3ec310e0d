/*
 * Reads circuits. GetAll returns every circuit sorted by Code. GetById returns the circuit whose
 * CircuitId equals the given enum value, or null when none matches.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    public class CircuitService : ServiceBase, ICircuitService
    {
        public Task<List<Circuit>> GetAll()
        {
            return UnitOfWork.Circuits.OrderBy(o => o.Code).ToListAsync();
        }

        public Task<Circuit> GetById(CircuitIds circuitId)
        {
            return UnitOfWork.Circuits.Where(c => c.CircuitId == circuitId).FirstOrDefaultAsync();
        }
    }
}
