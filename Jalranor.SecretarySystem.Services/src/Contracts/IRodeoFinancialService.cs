using System.Threading.Tasks;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for the financial summary of a single rodeo.
    /// </summary>
    public interface IRodeoFinancialService
    {
        /// <summary>
        /// Gets the rodeo financials.
        /// </summary>
        /// <param name="rodeoId">The rodeo identifier.</param>
        /// <returns></returns>
        Task<RodeoFinancialModel> GetRodeoFinancials(int rodeoId);
    }
}
