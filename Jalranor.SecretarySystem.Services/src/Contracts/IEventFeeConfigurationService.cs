using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{

    /// <summary>
    /// Contract for the fee settings of each event at a rodeo.
    /// </summary>
    public interface IEventFeeConfigurationService
    {
        /// <summary>
        /// Save a EventFeeConfigurationModel for a specific rodeo
        /// </summary>
        /// <param name="model">EventFeeConfigurationModel with all the correct values for the Fee you want to save</param>
        Task Save(EventFeeConfigurationModel model);

        /// <summary>
        /// Get a list of fees for a givin event and a list of card types
        /// </summary>
        /// <param name="rodeoId">Rodeo the Event relates to</param>
        /// <param name="eventId">EventId to look up the fees for</param>
        /// <param name="cardTypes">A list of CardTypeIds that you want to filter on</param>
        /// <param name="cardLevels">A list of CardLevels that you want to filter on</param>
        /// <returns>Returns a List of EventFeeConfiguration records that match the above query or an empty list if none exist</returns>
        Task<List<EventFeeConfiguration>> GetAll(int rodeoId, EventIds eventId, List<CardTypeIds> cardTypes, List<CardLevelIds> cardLevels = null);

        /// <summary>
        /// Returns a list of fee settings for a single rodeo event.
        /// </summary>
        Task<List<EventFeeConfiguration>> GetDayMoneyConfigForEvent(int rodeoId, EventIds eventId);

        /// <summary>
        /// Takes the whole list of settings for one update call.
        /// </summary>
        Task UpdateConfigForEvent(List<EventFeeConfiguration> configs);
    }
}
