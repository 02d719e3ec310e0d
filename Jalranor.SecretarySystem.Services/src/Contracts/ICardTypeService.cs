using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.SecretarySystem.Data.Local.Entity;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Card types can be listed, looked up and added.
    /// </summary>
    public interface ICardTypeService
    {
        Task<List<CardType>> Get();
        /// <summary>
        /// Returns the card type whose legacy card prefix matches the given prefix.
        /// </summary>
        Task<CardType> GetByLegacyPrefix(string prefix);
        /// <summary>
        /// Returns the card type as saved.
        /// </summary>
        Task<CardType> Add(CardType cardType);
    }
}
