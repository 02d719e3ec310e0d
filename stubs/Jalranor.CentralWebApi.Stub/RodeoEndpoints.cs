// Stand-in for the central web API's rodeo calls: rodeo lists for download and restore, the
// per-type download and restore lists, turnout check, archive and upload times, upload status,
// secretary of record and new stock contractors (App.config RodeoDownloadListUrl,
// RodeoRestoreListUrl, RodeoDownloadUrl, RodeoRestoreUrl, RodeoTurnoutCheckUrl, ArchiveUpdateTimes
// and the fixed api/rodeo/... paths).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalranor.Common.Enum;
using Jalranor.Common.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Jalranor.CentralWebApi.Stub
{
    public static class RodeoEndpoints
    {
        /// <summary>
        /// The {dltype} of the program's TurnoutDownloader: its file holds the turnouts, trades and
        /// moves the turnout check counts.
        /// </summary>
        private const string TurnoutTradeListType = "TradeAndTurnoutList";

        private const string UrlDateFormat = "yyyy-MM-dd-HHmmss";

        public static void MapRodeoEndpoints(this WebApplication app)
        {
            app.MapGet("api/rodeo/downloadList/{rodeoSeasonId:int}", (int rodeoSeasonId, DataFolder data) =>
                RodeoList(data.DownloadListFile, rodeoSeasonId, data));

            app.MapGet("api/rodeo/restoreList/{rodeoSeasonId:int}", (int rodeoSeasonId, DataFolder data) =>
                RodeoList(data.RestoreListFile, rodeoSeasonId, data));

            // {**userName} also takes the "/partial" a partial download adds. The whole list is
            // page 0; the paged Standings download stops at the empty page 1.
            app.MapGet("api/download/{zensavanId:int}/{dltype}/{baseDownload}/{page:int}/{**userName}",
                (int zensavanId, string dltype, int page, DataFolder data) =>
                    JsonResults.Ok(page > 0 ? new JArray() : TypeList(data, zensavanId, "download", dltype, data.DownloadListFile)));

            app.MapGet("api/restore/{zensavanId:int}/{dltype}/{**userName}", (int zensavanId, string dltype, DataFolder data) =>
                JsonResults.Ok(TypeList(data, zensavanId, "restore", dltype, data.RestoreListFile)));

            app.MapGet("api/rodeo/turnoutCheck/{zensavanId:int}/{lastCheckedUtc}/{**userName}",
                (int zensavanId, string lastCheckedUtc, DataFolder data) => TurnoutCheck(data, zensavanId, lastCheckedUtc));

            // The rodeo's record with the times the uploads set (times.json) laid over it.
            app.MapGet("api/rodeo/archiveUpdateTimes/{rodeoId:int}", (int rodeoId, DataFolder data) =>
            {
                var rodeo = data.FindRodeo(rodeoId);
                var times = data.Read<JObject>(data.RodeoFile(rodeoId, "times.json"));
                if (rodeo == null && times == null)
                {
                    return JsonResults.Error(StatusCodes.Status404NotFound, $"Rodeo {rodeoId} is not known");
                }

                rodeo = rodeo ?? new JObject { ["ZensavanId"] = rodeoId };
                if (times != null)
                {
                    rodeo.Merge(times);
                }

                return JsonResults.Ok(rodeo);
            });

            // A rodeo is V3 unless its record says IsV3Rodeo false (a rodeo of the older V2 system);
            // a finalized one is locked for upload.
            app.MapGet("api/rodeo/checkUploadStatus/{rodeoId:int}", (int rodeoId, DataFolder data) =>
            {
                var rodeo = data.FindRodeo(rodeoId);
                if (rodeo == null)
                {
                    return JsonResults.Error(StatusCodes.Status404NotFound, $"Rodeo {rodeoId} is not known");
                }

                var locked = (bool?)rodeo["Finalized"] ?? false;
                return JsonResults.Ok(new UploadRequestResultModel
                {
                    Success = true,
                    Message = locked ? "Rodeo is finalized" : string.Empty,
                    IsV3Rodeo = (bool?)rodeo["IsV3Rodeo"] ?? true,
                    IsUploadLocked = locked
                });
            });

            // The member number becomes the rodeo's secretary of record wherever its record is kept.
            app.MapPost("api/rodeo/setSoR/{rodeoId:int}/{memberNumber:int}", (int rodeoId, int memberNumber, DataFolder data) =>
            {
                if (data.FindRodeo(rodeoId) == null)
                {
                    return JsonResults.Error(StatusCodes.Status404NotFound, $"Rodeo {rodeoId} is not known");
                }

                foreach (var file in data.RodeoRecordFiles(rodeoId))
                {
                    if (data.ReadText(file) == null)
                    {
                        continue;
                    }

                    data.Update<JArray>(file, list =>
                    {
                        foreach (var rodeo in list.OfType<JObject>().Where(r => (int?)r["ZensavanId"] == rodeoId))
                        {
                            rodeo["SecretaryMemberNumber"] = memberNumber;
                        }

                        return list;
                    });
                }

                return Results.Ok();
            });

            // Local rodeo stock contractor ids get web ids; a local id posted again keeps its web id.
            app.MapPost("api/rodeo/{rodeoId:int}/newContractors/{**userName}", async (int rodeoId, HttpRequest request, DataFolder data) =>
            {
                var localIds = await JsonResults.ReadBodyAsync<List<int>>(request) ?? new List<int>();
                var knownIds = data.ReadArray(data.RodeoFile(rodeoId, "download", "Contractor.json"))
                    .Select(c => (int?)c.SelectToken("RodeoContractor.ZensavanId") ?? 0);

                var map = data.Update<Dictionary<int, int>>(data.RodeoFile(rodeoId, "newContractors.json"), ids =>
                {
                    ids = ids ?? new Dictionary<int, int>();
                    var next = ids.Values.Concat(knownIds).DefaultIfEmpty(0).Max() + 1;
                    foreach (var localId in localIds.Where(id => !ids.ContainsKey(id)))
                    {
                        ids[localId] = next++;
                    }

                    return ids;
                });

                return JsonResults.Ok(localIds.Distinct().ToDictionary(id => id, id => map[id]));
            });
        }

        private static IResult RodeoList(string listFile, int rodeoSeasonId, DataFolder data)
        {
            return JsonResults.Ok(new JArray(data.ReadArray(listFile).Where(r => (int?)r["RodeoSeasonId"] == rodeoSeasonId)));
        }

        /// <summary>
        /// rodeos/{id}/{download|restore}/{dltype}.json; without a Rodeo file the rodeo's record in
        /// the list is its Rodeo list. A type with no file answers an empty list.
        /// </summary>
        private static JArray TypeList(DataFolder data, int rodeoId, string kind, string dltype, string listFile)
        {
            var file = data.RodeoFile(rodeoId, kind, dltype + ".json");
            if (data.ReadText(file) == null && dltype == "Rodeo")
            {
                var rodeo = data.FindRodeo(listFile, rodeoId);
                return rodeo == null ? new JArray() : new JArray(rodeo);
            }

            return data.ReadArray(file);
        }

        /// <summary>
        /// Counts, per event, the trades, turnouts and moves in the rodeo's turnout and trade list
        /// made after the last check.
        /// </summary>
        private static IResult TurnoutCheck(DataFolder data, int rodeoId, string lastCheckedUtc)
        {
            var since = DateTime.ParseExact(lastCheckedUtc, UrlDateFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            var lists = data.Read<List<TurnoutTradeListModel>>(data.RodeoFile(rodeoId, "download", TurnoutTradeListType + ".json"))
                ?? new List<TurnoutTradeListModel>();

            var trades = lists.SelectMany(l => l.Trades ?? new List<TradeItemModel>()).Where(t => t.TradeTimeUTC > since);
            var turnouts = lists.SelectMany(l => l.Turnouts ?? new List<TurnoutItemModel>()).Where(t => t.TurnoutTimeUTC > since);
            var moves = lists.SelectMany(l => l.Moves ?? new List<MoveItemModel>()).Where(m => m.MoveTimeUTC > since).ToList();

            return JsonResults.Ok(new TradeCountsModel
            {
                ZensavanId = rodeoId,
                DateStartUtc = since,
                NewTradeCounts = CountByEvent(trades.Select(t => t.EventId)),
                NewTurnoutCounts = CountByEvent(turnouts.Select(t => t.EventId)),
                NewAddCounts = CountByEvent(moves.Where(m => m.IsAdd).Select(m => m.EventId)),
                NewDeleteCounts = CountByEvent(moves.Where(m => m.IsDelete).Select(m => m.EventId)),
                NewMoveCounts = CountByEvent(moves.Where(m => m.IsMove).Select(m => m.EventId)),
                NewUpdateCounts = CountByEvent(moves.Where(m => m.IsUpdate).Select(m => m.EventId))
            });
        }

        private static List<EventTurnoutTradeCount> CountByEvent(IEnumerable<ZensavanEventIds> eventIds)
        {
            return eventIds.GroupBy(e => e).Select(g => new EventTurnoutTradeCount { ZensavanEventId = g.Key, Count = g.Count() }).ToList();
        }
    }
}
