/*
 * Builds the standings list for one rodeo by loading every dataset the calculators need for the
 * chosen events, then passing it all to the competition and ranch-horse calculators and joining
 * their results. The queries run one after another on a single unit of work created for each call.
 */
using Jalranor.Common;
using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Services.Contracts;
using Jalranor.SecretarySystem.Services.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services
{

    public partial class StandingsService : ServiceBase, IStandingsService
    {
        /// <summary>
        /// selectedGos narrows the contestant and ride-result queries, and selectedBrackets narrows
        /// only the contestant query. selectedCompetitionEventIds and useMoneyInsteadOfScores go
        /// straight to the calculators.
        /// </summary>
        public async Task<List<StandingModel>> GetStandingsAsync(int rodeoId, List<EventIds> eventIds, List<int> selectedCompetitionEventIds, List<int> selectedGos, bool includeWorldStandings, bool useMoneyInsteadOfScores, List<int> selectedBrackets, StandingsFilter filter = StandingsFilter.BySlackAndPayout)
        {
            ISecretarySystemUnitOfWork unitOfWork = new SecretarySystemUnitOfWork();

            var resultData = await unitOfWork.ContestantEvent.GetRodeoStandingsForEvents(rodeoId, eventIds, selectedGos, selectedBrackets: selectedBrackets);
            var competitionEventData = await unitOfWork.CompetitionEvent.GetMany(w => w.RodeoId == rodeoId && eventIds.Contains(w.EventId));
            var rideResults = await unitOfWork.RideResult.GetRodeoStandingsForEvents(rodeoId, eventIds, selectedGos);
            var entryData = await unitOfWork.EventEntry.GetRodeoEntriesForEvents(rodeoId, eventIds);
            var teamMemberData = await unitOfWork.TeamMember.GetMany(w => w.EventEntry.RodeoId == rodeoId && eventIds.Contains(w.EventEntry.EventId));
            // Added winnings are filtered by rodeo only, not by event, so rows for events outside
            // eventIds also reach the calculators.
            var addedWinningsData = await unitOfWork.AddedWinnings.GetManyWithIncluded(w => w.RodeoId == rodeoId);
            var eventConfigs = await unitOfWork.EventConfiguration.GetMany(w => w.RodeoId == rodeoId && eventIds.Contains(w.EventId));

            var returnList = new List<StandingModel>();

            // The filter is reduced to a flag that is true only for ByScoreAndTime.
            if (CalculateCompetitionStandings(eventIds, filter == StandingsFilter.ByScoreAndTime))
            {
                returnList.AddRange(CalculateStandings(rodeoId, eventIds, selectedCompetitionEventIds, selectedGos, resultData,
                                                       competitionEventData, rideResults, entryData, teamMemberData, addedWinningsData, eventConfigs, filter, includeWorldStandings, useMoneyInsteadOfScores));
            }
            // This is not an else, so when eventIds mixes ranch-horse and other events both blocks
            // can add rows, with competition rows first. If neither block runs, the list is
            // returned empty.
            if (eventIds.Intersect(RanchHorseScoringEvents).Any())
            {
                // This calculator gets the same loaded data but not includeWorldStandings.
                returnList.AddRange(CalculateRanchHorseStandings(rodeoId, eventIds, selectedCompetitionEventIds, selectedGos, resultData,
                                                    competitionEventData, rideResults, entryData, teamMemberData, addedWinningsData, eventConfigs, filter, useMoneyInsteadOfScores));
            }

            return returnList;
        }
    }
}
