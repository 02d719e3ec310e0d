using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface ICompetitionEventService
    {
        /// <summary>
        /// readOnly and baseRecordOnly control how the rows are loaded.
        /// </summary>
        Task<List<CompetitionEvent>> GetList(List<int> competitionEventIds, bool readOnly, bool baseRecordOnly);

        Task<List<CompetitionEvent>> GetCompetitionsAfterEventAsync(int rodeoId, int eventEntryId);

        /// <summary>
        /// Lists passed in as optional arguments avoid a new query; null means load them.
        /// </summary>
        Task<bool> ContestantAlreadyInGo(int competitionEventId, int memberId, int rodeoId, List<CompetitionEvent> competitionEvents = null, List<EventEntry> eventEntries = null);

        Task<List<CompetitionEvent>> GetCompetitionsForEventAsync(int rodeoId, EventIds eventEntryId, int? bracketId = null);

        /// <summary>
        /// Synchronous; it works from the input model.
        /// </summary>
        List<int> GetCompetitionEventIds(PayoffCalculationParametersModel input);

        List<CompetitionEvent> GetChildCompetitionEvents(int rodeoId, CompetitionEvent competitionEvent);

        /// <summary>
        /// Async form of GetChildCompetitionEvents.
        /// </summary>
        Task<List<CompetitionEvent>> GetChildCompetitionEventsAsync(int rodeoId, CompetitionEvent competitionEvent);

        /// <summary>
        /// Short gos are added only when includeShortGos is set.
        /// </summary>
        Task<List<CompetitionEvent>> GetByEventRodeo(int rodeoId, List<EventIds> eventIds, bool includeShortGos = true, bool includeCompetitions = false );

        Task<CompetitionEvent> GetCompetitionEvent(int competitionEventId);

        Task<List<CompetitionEvent>> GetCompetitionEvents(List<int> competitionEventIds);

        /// <summary>
        /// Counts entries through the competition flow for the selected events.
        /// </summary>
        int GetCompetitionEntryCountFromFlow(List<int> selectedCompetitionEventIds);

        Task<List<int>> GetSamePerfCompetitionEvents(int competitionEventId);

        /// <summary>
        /// Finds the section-zero event that belongs to the given section.
        /// </summary>
        Task<CompetitionEvent> GetZeroSectionCompetitionEvent(CompetitionEvent compEvt);

        Task SaveSectionNumber(int competitionEventId, int sectionNumber);

        Task SaveGoType(int competitionEventId, GoType newGoType);

        Task<bool> SetComplete(int compEvtId);

        /// <summary>
        /// Returns a result for each id, keyed by id.
        /// </summary>
        Task<Dictionary<int, bool>> SetCompleteBatch(List<int> compEvtIds);  //batch version of SetComplete

        /// <summary>
        /// Calculates the payoffs for a single competition (or what-if based on the pay back matrix
        /// from a delivery).
        /// </summary>
        /// <param name="eventConfig">The event configuration containing the pay back matrix to use when calculatins the payout values</param>
        /// <param name="compEvents">The complete list of the competitions that are part of this event. This is used to determine the number of entries in the competition</param>
        /// <returns></returns>
        Task<bool> DoCalcPayout(EventConfiguration eventConfig, List<CompetitionEvent> compEvents);

        /// <summary>
        /// Determines if all the sections and brackets for the specific rodeo,event, and go have been completed
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="eventId"></param>
        /// <param name="goNumber"></param>
        /// <returns>returns true if all sections/brackets in the specified go are completed.  This method returns false if otherwise</returns>
        Task<bool> IsGoComplete(int rodeoId, EventIds eventId, int goNumber);

        /// <summary>
        /// Determines if all the sectionsfor the specific bracket have been completed
        /// </summary>
        /// <param name="compEvent"></param>
        /// <returns>true if all sections in the bracket are completed, false otherwise </returns>
        Task<bool> IsBracketComplete(CompetitionEvent compEvent);

        /// <summary>
        /// Queries the sections to determine if the competition is completed
        /// </summary>
        /// <param name="compEvent"></param>
        /// <returns>True if the competition is completed, fals eotherwise</returns>
        Task<bool> IsCompetitionComplete(CompetitionEvent compEvent);

        /// <summary>
        /// Queries the database to determine if the section has been completed
        /// </summary>
        /// <param name="compEvent"></param>
        /// <returns>True if the section is complete, False otherwise</returns>
        Task<bool> IsSectionComplete(CompetitionEvent compEvent);

        /// <summary>
        /// Inserts or updates depending on whether the event exists.
        /// </summary>
        Task AddOrUpdateCompetitionEvent(CompetitionEvent compEvent);

        /// <summary>
        /// Determines if the specified event has perfromance data related to it.
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="eventId"></param>
        Task<bool> HasPerformances(int rodeoId, EventIds eventId);

        /// <summary>
        /// Deletes by id.
        /// </summary>
        Task DeleteCompetitionEvent(int competitionEventId);
    }
}
