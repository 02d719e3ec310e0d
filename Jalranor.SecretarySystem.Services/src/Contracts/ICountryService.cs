/*
 * Exposes one asynchronous query, GetAll, that takes no filter and returns a list of Country
 * entities.
 */
using Jalranor.SecretarySystem.Data.Local.Entity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{

    public interface ICountryService
    {
        Task<List<Country>> GetAll();
    }
}
