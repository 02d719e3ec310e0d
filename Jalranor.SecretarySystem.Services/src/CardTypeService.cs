/*
 * Handles card types. Get lists all of them. GetByLegacyPrefix returns the first row whose
 * LegacyPrefix matches exactly, or null. Add writes an audit log entry, inserts the card type and
 * saves before returning the same instance.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;

namespace Jalranor.SecretarySystem.Services
{
    public class CardTypeService : ServiceBase, ICardTypeService
    {
        public async Task<List<CardType>> Get()
        {
            return await UnitOfWork.CardTypes.ToListAsync();
        }

        public async Task<CardType> GetByLegacyPrefix(string prefix)
        {
            // No ordering is applied, so if several rows share a prefix, which one comes back is
            // not fixed.
            return await UnitOfWork.CardTypes.FirstOrDefaultAsync(c => c.LegacyPrefix == prefix);
        }
        
        public async Task<CardType> Add(CardType cardType)
        {
            LoggerService.Instance.Audit("Adding card type", cardType);
            
            var uow = this.UnitOfWork;
            uow.CardTypes.Add(cardType);
            await uow.SaveChangesAsync();

            return cardType;
        }
    }
}
