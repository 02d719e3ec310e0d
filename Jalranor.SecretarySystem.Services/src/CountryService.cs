/*
 * Returns every country row sorted by Description, as an asynchronous list read through the shared
 * UnitOfWork.
 */
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{
    public class CountryService : ServiceBase, ICountryService
    {
        public Task<List<Country>> GetAll()
        {
            // The sort is part of the database query, not done in memory.
            return UnitOfWork.Countries.OrderBy(r => r.Description).ToListAsync();
        }
    }
}
