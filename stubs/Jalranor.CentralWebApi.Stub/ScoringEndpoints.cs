// Stand-in for the central web API's real-time scoring, standings and e-mail calls (the fixed
// paths api/score, api/score/remove, api/standings/rodeo, api/standings/world/{season} and
// api/notification/email).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalranor.Common.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Jalranor.CentralWebApi.Stub
{
    public static class ScoringEndpoints
    {
        public static void MapScoringEndpoints(this WebApplication app)
        {
            // Each score replaces the one with the same sync id and kind in scores.json. The answer
            // names the score by its sync id, which the program matches its queue on.
            app.MapPost("api/score", async (HttpRequest request, DataFolder data) =>
            {
                var scores = await JsonResults.ReadBodyAsync<List<RodeoScoreModel>>(request) ?? new List<RodeoScoreModel>();
                data.Update<List<RodeoScoreModel>>(data.ScoresFile, stored =>
                {
                    stored = stored ?? new List<RodeoScoreModel>();
                    stored.RemoveAll(s => scores.Any(n => SameScore(s, n.LocalSyncId, n.IsRideResult)));
                    stored.AddRange(scores);
                    return stored;
                });

                return JsonResults.Ok(scores.Select(s => new ScoreResultModel
                {
                    RideResultId = s.LocalSyncId,
                    LocalRideResultId = s.LocalSyncId,
                    IsRideResult = s.IsRideResult,
                    Success = true,
                    Message = "Score saved"
                }).ToList());
            });

            // Sync id -> is ride result; removing a score that is not stored also succeeds.
            app.MapPost("api/score/remove", async (HttpRequest request, DataFolder data) =>
            {
                var toRemove = await JsonResults.ReadBodyAsync<Dictionary<int, bool>>(request) ?? new Dictionary<int, bool>();
                var removed = new List<int>();
                data.Update<List<RodeoScoreModel>>(data.ScoresFile, stored =>
                {
                    stored = stored ?? new List<RodeoScoreModel>();
                    removed.AddRange(toRemove.Where(r => stored.RemoveAll(s => SameScore(s, r.Key, r.Value)) > 0).Select(r => r.Key));
                    return stored;
                });

                return JsonResults.Ok(toRemove.Select(r => new ScoreResultModel
                {
                    RideResultId = r.Key,
                    LocalRideResultId = r.Key,
                    IsRideResult = r.Value,
                    Success = true,
                    Message = removed.Contains(r.Key) ? "Score removed" : "Score not found"
                }).ToList());
            });

            // Each rodeo's standings replace what was posted for it before.
            app.MapPost("api/standings/rodeo", async (HttpRequest request, DataFolder data) =>
            {
                var standings = await JsonResults.ReadBodyAsync<List<RodeoStandingRecord>>(request) ?? new List<RodeoStandingRecord>();
                foreach (var rodeo in standings.GroupBy(s => s.RodeoID))
                {
                    data.Write(data.RodeoFile(rodeo.Key, "standings.json"), rodeo.ToList());
                }

                return Results.Ok();
            });

            app.MapPost("api/standings/world/{seasonYear:int}", async (int seasonYear, HttpRequest request, DataFolder data) =>
            {
                var standings = await JsonResults.ReadBodyAsync<List<WorldStandingRecord>>(request);
                data.Write(Path.Combine(data.Root, "standings", $"world-{seasonYear}.json"), standings);
                return Results.Ok();
            });

            // Mail is not sent: each message is written to mail/ as it was posted.
            app.MapPost("api/notification/email", async (HttpRequest request, DataFolder data) =>
            {
                var message = await JsonResults.ReadBodyAsync<EmailMessageModel>(request);
                var name = $"{DateTime.Now:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid().ToString("N").Substring(0, 8)}.json";
                data.Write(Path.Combine(data.Root, "mail", name), message);
                return Results.Ok();
            });
        }

        private static bool SameScore(RodeoScoreModel score, int localSyncId, bool isRideResult)
        {
            return score.LocalSyncId == localSyncId && score.IsRideResult == isRideResult;
        }
    }
}
