/*
 * Declares trade operations between event entries: finding eligible entries and competitions,
 * validating and performing a trade, and reading or undoing its TradeHistory.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface ITradeService
    {
        ICollection<EventEntry> GetTradeEligibleEntries(int rodeoId, int competitionId, int memberId,
            EventIds? eventId);

        /// <summary>
        /// updateOriginalPositions defaults to false.
        /// </summary>
        Task Trade(EventEntry sourceEventEntry, CompetitionEvent competitionEvent, int secondEventEntryId,
            bool updateOriginalPositions = false);

        /// <summary>
        /// Asynchronous and keyed by member and event; the synchronous ValidateTrade below takes a
        /// ready TradeValidationModel instead.
        /// </summary>
        Task<ServiceResponse> GetDataAndValidateTradeAsync(int memberId, CompetitionEvent competitionEvent, int secondEventEntryId, bool isDownloadedTradeFromProcom = false);
        ServiceResponse ValidateTrade(TradeValidationModel model);

        /// <summary>
        /// eventId is nullable here, as in GetTradeEligibleEntries.
        /// </summary>
        TradeHistory GetTradeHistory(int rodeoId, int competitionId, int memberId, EventIds? eventId);

        Task Undo(TradeHistory history);

        Task<IEnumerable<Competition>> GetEligibleCompetitions(int activeRodeoId, CompetitionEvent selectedCompetitionEvt);
    }
}
