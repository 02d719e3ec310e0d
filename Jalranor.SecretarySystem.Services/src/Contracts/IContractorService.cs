using System.Collections.Generic;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Threading.Tasks;
using Jalranor.Common.Enum;

namespace Jalranor.SecretarySystem.Services.Contracts
{
  /// <summary>
  /// Contract for stock contractors, both as master records and as links to a rodeo.
  /// </summary>
  public interface IContractorService
  {
    /// <summary>
    /// A synchronous and an async form exist; both take only the rodeo id.
    /// </summary>
    ICollection<ContractorModel> GetListNotInRodeo(int rodeoId);

    Task<ICollection<ContractorModel>> GetListNotInRodeoAsync (int rodeoId);

    /// <summary>
    /// Get a list of contractors for a rodeo and filter by contractor type
    /// </summary>
    /// <param name="rodeoId"></param>
    /// <param name="contractorTypes">A list of StockContractorTypeIds</param>
    /// <returns>A list of ContractorModels</returns>
    ICollection<ContractorModel> GetListForRodeo(int rodeoId, List<StockContractorTypeIds> contractorTypes = null);

    /// <summary>
    /// Get a list of contractors for a rodeo and filter by contractor type
    /// </summary>
    /// <param name="rodeoId"></param>
    /// <param name="contractorTypes">A list of StockContractorTypeIds</param>
    /// <returns>A list of ContractorModels</returns>
    Task<ICollection<ContractorModel>> GetListForRodeoAsync(int rodeoId, List<StockContractorTypeIds> contractorTypes);

    ICollection<EventConfiguration> GetEventConfigurations(int rodeoId);

    /// <summary>
    /// Returns a plain int, while the other write methods wrap their result in a ServiceResponse.
    /// </summary>
    Task<int> Delete(int contractorId);

    Task<ServiceResponse<int>> AddOrUpdate(ContractorModel item);

    /// <summary>
    /// The contractor type is given per link, so one contractor can be attached with a chosen
    /// StockContractorTypeIds value.
    /// </summary>
    Task<ServiceResponse<int>> AddToRodeo(int contractorId, int rodeoId, StockContractorTypeIds typeId);

    Task<ServiceResponse<int>> RemoveFromRodeo(int contractorId, int rodeoId);

    /// <summary>
    /// Takes a sequence of event configuration ids for one contractor and rodeo.
    /// </summary>
    Task<ServiceResponse<int>> SetEventConfigurationLinks(int contractorId, int rodeoId, IEnumerable<int> eventConfigIds);
    
    /// <summary>
    /// Filters by a list of event ids rather than by contractor type.
    /// </summary>
    ICollection<ContractorModel> GetListForRodeoAndEvent(int rodeoId, List<EventIds> selectedEventIds);

    /// <summary>
    /// The lookup takes both a name and initials.
    /// </summary>
    Task<ContractorModel> GetContractorByName(string name, string initials);

    /// <summary>
    /// Fetch a single Contractor by their id.
    /// </summary>
    /// <param name="contractorId">Id of the Contractor</param>
    /// <returns></returns>
    Task<ContractorModel> GetById(int contractorId);

    /// <summary>
    /// Update the stock contractor zensavanId to track which events were pushed from FC.
    /// </summary>
    /// <param name="rodeoId"></param>
    /// <param name="contractorId"></param>
    /// <param name="zensavanId"></param>
    /// <returns></returns>
    Task<ServiceResponse<int>> UpdateRodeoStockContractorZensavanId(int rodeoId, int contractorId, int zensavanId);
  }
}
