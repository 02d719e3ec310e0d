/*
 * Declares the contract for competitions within a rodeo: querying competitions and their
 * CompetitionEvent sections by rodeo, event, bracket and go, adding, updating and deleting
 * competitions, and managing competition flows and per-event flow overrides. Some members are
 * synchronous and others return tasks, and several names are overloaded by parameter list, such as
 * CompetitionFlowsForRodeo and GetCompetitionsForContestantAsync, so the exact overload determines
 * both the result type and whether it must be awaited.
 */
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Contracts
{
    public interface ICompetitionService
    {
        /// <summary>
        /// Returns edit models synchronously, unlike GetCompetitionsForRodeoAsync, which returns
        /// Competition entities from a task.
        /// </summary>
        List<CompetitionEditModel> GetCompetitionsForRodeo(int activeRodeoId);

        Task<List<Competition>> GetCompetitionsForRodeoAsync(int activeRodeoId);

        Task<List<CompetitionEvent>> GetCompetionsForRodeoEvent(int activeRodeoId, EventIds eventId);

        Competition GetCompetition(int competitionId);

        /// <summary>
        /// Takes a list of event ids, so one call can cover several events, narrowed to a single
        /// competition; CompetitionsForRodeoEventGo narrows by go number instead.
        /// </summary>
        List<CompetitionEvent> CompetitionForRodeoEvent(int activeRodeoId, List<EventIds> eventIds, int competitionId);

        List<CompetitionEvent> CompetitionsForRodeoEventGo(int activeRodeoId, List<EventIds> eventIds, int goNumber);

        Task<List<Competition>> GetCompetitionsWithoutEvent(int activeRodeoId, EventIds eventId);

        Task<List<CompetitionEvent>> SectionsForCompetition(int competitionId, EventIds eventId, int goNumber);

        /// <summary>
        /// The three CompetitionFlowsForRodeo overloads differ in their result: this one returns
        /// header models for a list of events, while the int-event overloads return CompetitionFlow
        /// entities, filtered by GoType when one is passed.
        /// </summary>
        Task<List<CompetitionFlowHeaderModel>> CompetitionFlowsForRodeo(int activeRodeoId, List<EventIds> eventId);

        List<CompetitionFlowHeaderModel> CompetitionFlowOverridesForRodeo(int activeRodeoId, List<EventIds> eventId);

        List<CompetitionFlow> CompetitionFlowsForRodeo(int activeRodeoId, int eventId, GoType goType);

        Task<List<CompetitionFlow>> CompetitionFlowsForRodeo(int activeRodeoId, int eventId);

        Task<CompetitionFlow> GetCompetitionFlow(int flowId);

        /// <summary>
        /// Returns a synchronous count scoped by rodeo, event, bracket and flow; the event is an
        /// int here but an EventIds value in GetEventEntriesForBracket.
        /// </summary>
        int EntryCountForBracket(int activeRodeoId, int eventId, int bracketId, int flowId);

        List<EventEntry> GetEventEntriesForBracket(int rodeoId, EventIds eventId, int bracketId);

        Task<CompetitionEditModel> AddOrUpdateAsync(CompetitionEditModel competition);

        Task DeleteAsync(int competitionId);

        Task<List<Competition>> GetCompetitionsForContestantAsync(int rodeoId, int memberId);

        /// <summary>
        /// Retrieves the list of competitions specific to a contestant for a rodeo  
        /// </summary>
        /// <param name="rodeoId"></param>
        /// <param name="memberId"></param>
        /// <returns>A filtered list of competitions specific for a given rodeo and member</returns>
        Task<List<Competition>> GetCompetitionsForContestantAsync(int rodeoId, int memberId, List<EventIds> eventIds);

        /// <summary>
        /// Retrieves a list of competitions where the contestant hasn't competed completed
        /// </summary>
        Task<List<Models.CompetitionModel>> GetNonCompetedCompetitionsForContestant(int rodeoId, int memberId, List<EventIds> eventIds);

        Task DeleteCompetitionFlow(int rowCompetitionFlowId);

        Task DeleteCompetitionEventFlows(int competitionFlowId);

        Task DeleteCompetitionEventFlowOverride(int competitionEventFlowOverrideId);

        /// <summary>
        /// The two save methods report their outcome as a bool, while the delete methods return a
        /// bare Task.
        /// </summary>
        Task<bool> SaveCompetitionFlow(List<CompetitionFlow> model);

        Task<List<CompetitionEventFlowOverride>> CompetitionFlowOverridesForRodeo(int activeRodeoId, int eventId);

        Task<bool> SaveCompetitionEventFlowOverride(List<CompetitionEventFlowOverride> models);

        Task SaveCompetitionEventFlow(int mainCompEventId, int newCompEventId);

        /// <summary>
        /// Returns a string for one competition event, unlike the other members, which return
        /// entities, models, counts or flags.
        /// </summary>
        Task<string> ExplainEventAdvancement(int rodeoId, int competitionEventId);
    }
}
