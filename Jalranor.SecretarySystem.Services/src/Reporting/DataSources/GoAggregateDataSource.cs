using Jalranor.Common.Enum;
using Jalranor.SecretarySystem.Data.Local.Contracts;
using Jalranor.SecretarySystem.Data.Local.Entity;
using Jalranor.SecretarySystem.Services.Contracts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalranor.SecretarySystem.Services.Reporting.DataSources;

public partial class GoAggregateDataSource : IDataSource
{
    private IAggregateDataService _aggregateDataService;
    public Type DataType => typeof(GoAggregateData);

    /// <summary>
    /// The service argument is ignored; both overloads read the same report parameters.
    /// </summary>
    public Task<IEnumerable> GetData(Report report, ServiceBase service) => GetData(report);

    public async Task<IEnumerable> GetData(Report report)
    {
        // A missing parameter yields a null rodeo or event selection; the cast throws if the value
        // is present but of another type.
        var rodeoId = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@RodeoId")?.Value;
        var eventSelectionId = (EventSelectionIds?)report.Parameters.FirstOrDefault(p => p.Name == "@EventSelectionId")?.Value;
        // A missing @WhatIf means false, while a missing @ShowAllContestants or @ShowWorldEarnings
        // below means true.
        var whatIf = report.Parameters.FirstOrDefault(p => p.Name == "@WhatIf") != null && (bool)report.Parameters.FirstOrDefault(p => p.Name == "@WhatIf").Value;
        var showAllContestants = report.Parameters.FirstOrDefault(p => p.Name == "@ShowAllContestants") == null || (bool)report.Parameters.FirstOrDefault(p => p.Name == "@ShowAllContestants")?.Value;
        if (report.Parameters.FirstOrDefault(p => p.Name == "@ShowMemberNumber") != null)
        {
            // The value is only cast; a non-bool value throws here even though the result is not
            // kept.
            var _ = (bool)report.Parameters.FirstOrDefault(p => p.Name == "@ShowMemberNumber")?.Value;
        }
        if (report.Parameters.FirstOrDefault(p => p.Name == "@ShowPayoff") != null)
        {
            var _ = (bool)report.Parameters.FirstOrDefault(p => p.Name == "@ShowPayoff")?.Value;
        }
        var showWorldEarnings = report.Parameters.FirstOrDefault(p => p.Name == "@ShowWorldEarnings") == null || (bool)report.Parameters.FirstOrDefault(p => p.Name == "@ShowWorldEarnings")?.Value;
        // A missing or null @CompetitionId becomes 0, and a missing @GoNumber becomes 0 below.
        var competitionId = (int?)report.Parameters.FirstOrDefault(p => p.Name == "@CompetitionId")?.Value ?? 0;
        var goNumber = report.Parameters.FirstOrDefault(p => p.Name == "@GoNumber") == null ? 0 : (int)report.Parameters.FirstOrDefault(p => p.Name == "@GoNumber").Value;
        return await GenerateAggregateData(rodeoId, eventSelectionId, whatIf, showAllContestants, showWorldEarnings, competitionId, goNumber);
    }

    #region helpers

    /// <summary>
    /// Calculates placements for each event from the given scores
    /// This ensures places match what scoreboards show at a specific Go time
    /// </summary>
    /// <param name="scoresByMemberEvent">Scores and number of scores by member and event</param>
    /// <returns>Dictionary of (MemberId, EventId) to Place</returns>
    private static Dictionary<(int MemberId, EventIds EventId), int> CalculateFilteredAggregatePlacements(
        Dictionary<(int MemberId, EventIds EventId), (decimal Score, int NumberScores)> scoresByMemberEvent)
    {
        // Results dictionary
        var placements = new Dictionary<(int MemberId, EventIds EventId), int>();

        // No scores were given so just bail out
        if (scoresByMemberEvent == null || !scoresByMemberEvent.Any())
        {
            // Return empty dictionary
            return placements;
        }

        // Group by EventId to process each event separately
        foreach (var eventGroup in scoresByMemberEvent.GroupBy(kvp => kvp.Key.EventId).ToList())
        {
            var eventId = eventGroup.Key;

            // Order results by number of scores and then by score.
            // For these events a higher score ranks first, for all other events a lower score ranks first.
            var teamRoper = EventIds.EventTeamRoping == eventId ||
                EventIds.Event2VTeamRoping == eventId ||
                EventIds.EventTabTeamRoping == eventId;
            // Number of scores sorts first in both branches, so a contestant with more scores
            // always ranks above one with fewer, whatever the score.
            var realOrderedResults = teamRoper
                ? eventGroup
                    .OrderByDescending(kvp => kvp.Value.NumberScores)
                    .ThenByDescending(kvp => kvp.Value.Score)
                    .ToList()
                : eventGroup
                    .OrderByDescending(kvp => kvp.Value.NumberScores)
                    .ThenBy(kvp => kvp.Value.Score)
                    .ToList();

            // Assign places using scoreboard logic (handles ties)
            int currentPlace = 1;
            int positionInCurrentPlace = 1;
            int? currentRunCount = null;
            decimal? currentScore = null;

            // For each member/value pair we want to set the place (so we don't have to call this for each go)
            foreach (var kvp in realOrderedResults)
            {
                // Determine if this result is tied with the previous one
                var isTied = currentScore.HasValue && currentRunCount.HasValue &&
                             kvp.Value.Score == currentScore.Value &&
                             kvp.Value.NumberScores == currentRunCount.Value;

                // The first result has no previous score, so it keeps place 1; later results start
                // a new place only when score or count differs from the previous one.
                if (!isTied && currentScore.HasValue)
                {
                    // New place - update place number
                    currentPlace += positionInCurrentPlace;
                    positionInCurrentPlace = 1;
                }
                else if (isTied)
                {
                    // Tied with previous - same place
                    positionInCurrentPlace++;
                }

                // Store the place for this member and event
                placements[(kvp.Key.MemberId, eventId)] = currentPlace;

                // Update current score values
                currentScore = kvp.Value.Score;
                // Remember this result so the next one can be compared with it for a tie.
                currentRunCount = kvp.Value.NumberScores;
            }
        }

        return placements;
    }

    /// <summary>
    /// Assign place strings in all Go Sheet rows where a place has been set
    /// </summary>
    /// <param name="roundData">The round data.</param>
    /// <param name="isTeamRoping">If true then is team roping.</param>
    public static void AssignPlaceStrings(List<GoAggregateData> roundData, bool isTeamRoping)
    {
        // Only work with places that are not null
        var rankingData = roundData.Where(d => d.AggregatePlace != null).ToList();

        // Get all distinct place values for this event and sort them
        var placeValues = rankingData
            .GroupBy(d => d.AggregatePlace.Value)
            .OrderBy(g => g.Key);

        foreach (var placeGroup in placeValues)
        {
            var place = placeGroup.Key;
            // Ties share one AggregatePlace value, so the group size is the number tied at that
            // place.
            var tiedCount = placeGroup.Count();

            // Build the place string once for this group
            var placeString = BuildPlaceString(place, tiedCount, isTeamRoping);

            // Assign the same place string to all rows with this place value
            foreach (var row in placeGroup)
            {
                row.PlaceString = placeString;
            }
        }
    }

    /// <summary>
    /// Builds the place string for ties (e.g., "1/2/3" for 3 tied at first)
    /// </summary>
    /// <param name="place"></param>
    /// <param name="count"></param>
    /// <param name="isTeamRoping"></param>
    /// <returns></returns>
    private static string BuildPlaceString(int place, int count, bool isTeamRoping)
    {
        // Team roping places and single results show only the number; ties elsewhere show the
        // shared place plus the places they fill.
        if (isTeamRoping || count == 1)
        {
            return place.ToString();
        }

        // Create range from place to (place + count - 1)
        var range = Enumerable.Range(place, count);
        // For place 2 with count 3 this yields "2/3/4".
        return string.Join("/", range);
    }

    /// <summary>
    /// Gets the mapped event ID used for the configuration of selected events for filtering.
    /// </summary>
    /// <param name="ids"></param>
    /// <param name="uow"></param>
    /// <returns>EventIds.</returns>
    private static EventIds GetEventId(EventSelectionIds? ids, ISecretarySystemUnitOfWork uow)
    {
        // Yields the first linked event, or the default EventIds value when the selection has no
        // link.
        return uow.EventSelectionLinks
            .Where(s => s.EventSelectionID == ids)
            .Select(s => s.EventID).ToList()
            .FirstOrDefault();
    }

    #endregion
}
