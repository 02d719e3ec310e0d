/*
 * Reads State entities through the UnitOfWork inherited from ServiceBase: the state a rodeo points
 * to, all states of one country sorted by description, or a single state by its id. Queries run
 * asynchronously except the lookup by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System.Data.Entity;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services
{
   public class StateService : ServiceBase, IStateService
   {

        public async Task<List<State>> GetForRodeo(int rodeoId)
        {
                var uow = UnitOfWork;
                // The rodeo's own state, through its RodeoStateId; an empty list when no rodeo
                // matches or the rodeo has no state.
                return await (from r in uow.Rodeos
                              from s in uow.States
                              where r.RodeoId == rodeoId && s.StateId == r.RodeoStateId
                              select s).ToListAsync();
        }

        public async Task<List<State>> GetAll(CountryIds? countryId)
        {
            // A null or zero countryId switches the country filter off, so every state is
            // returned, still ordered by Description.
            return await UnitOfWork.States.Where(x => (countryId == null || countryId == (CountryIds)0) || x.CountryId == countryId).OrderBy(r => r.Description).ToListAsync();
        }

        public State GetByStateId(StateIds stateId)
        {
            // First throws when no state has this id, and AsNoTracking leaves the returned entity
            // untracked by the context.
            return UnitOfWork.States.AsNoTracking().Where(s => s.StateId == stateId).First();
        }

    }
}
