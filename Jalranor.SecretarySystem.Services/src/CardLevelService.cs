/*
 * Returns every card level row from the unit of work as an asynchronous query, with no filter or
 * ordering applied.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    public class CardLevelService : ServiceBase, ICardLevelService
    {
        public Task<List<CardLevel>> Get()
        {
            return UnitOfWork.CardLevels.ToListAsync();
        }
    }
}
