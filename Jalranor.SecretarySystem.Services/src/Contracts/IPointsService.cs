using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    /// <summary>
    /// Contract for points line items. A null member id means the lookup is not narrowed to one
    /// member. The stock list is passed in by the caller rather than loaded here.
    /// </summary>
    public interface IPointsService : IServiceBase
    {
        /// <summary>
        /// Gets a list of points line items.
        /// </summary>
        /// <param name="competitionEventIds">The event id.</param>
        /// <param name="memberId">The member id.</param>
        /// <returns>a list of points line items.</returns>
        Task<List<PointsLineItemModel>> GetPoints(List<int> competitionEventIds, List<RodeoStock> stockList, int? memberId = null, bool readOnly = false);
    }
}
