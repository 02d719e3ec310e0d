// Stand-in for the central web API's upload side: the per-type upload (archive) posts, task logs,
// upload log messages, upload complete and the media service's AP format call (App.config
// SecSysLogUrl, RodeoLogMessageUrl, RodeoUploadCompleteUrl, MediaServiceUrl + APFormatUrl and the
// fixed api/upload/... paths).
using System;
using System.IO;
using System.Threading.Tasks;
using Jalranor.Common.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalranor.CentralWebApi.Stub
{
    public static class UploadEndpoints
    {
        public static void MapUploadEndpoints(this WebApplication app)
        {
            app.MapPost("api/upload/{rodeoId:int}/{action}/{finalItem:bool}/{**userName}",
                (int rodeoId, string action, bool finalItem, HttpRequest request, DataFolder data) =>
                    Upload(data, request, rodeoId, "upload", action, finalItem));

            app.MapPost("api/upload/archive/{rodeoId:int}/{action}/{finalItem:bool}/{**userName}",
                (int rodeoId, string action, bool finalItem, HttpRequest request, DataFolder data) =>
                    Upload(data, request, rodeoId, "archive", action, finalItem));

            app.MapPost("api/secsyslog/{rodeoId:int}/{taskTypeId}/{**userName}",
                (int rodeoId, string taskTypeId, string userName, DataFolder data) =>
                {
                    data.Append(data.RodeoFile(rodeoId, "taskLog.json"), new { TaskType = taskTypeId, UserName = userName });
                    return Results.Ok();
                });

            app.MapPut("api/rodeo/{rodeoId:int}/logMessage/{forceDb:bool}/{**userName}",
                async (int rodeoId, bool forceDb, string userName, HttpRequest request, DataFolder data) =>
                {
                    var message = await JsonResults.ReadBodyAsync<string>(request);
                    data.Append(data.RodeoFile(rodeoId, "logMessages.json"), new { UserName = userName, ForceDb = forceDb, Message = message });
                    return Results.Ok();
                });

            // The upload is done: the message is kept and the rodeo's upload time set.
            app.MapPut("api/rodeo/{rodeoId:int}/uploadComplete/{**userName}",
                async (int rodeoId, string userName, HttpRequest request, DataFolder data) =>
                {
                    var message = await JsonResults.ReadBodyAsync<string>(request);
                    data.Append(data.RodeoFile(rodeoId, "uploadComplete.json"), new { UserName = userName, Message = message });
                    SetTime(data, rodeoId, "UploadedDate");
                    return Results.Ok();
                });

            // The media service is only told to format the rodeo; the call is recorded.
            app.MapGet("api/media/apformat/{rodeoId:int}/{flag}", (int rodeoId, string flag, DataFolder data) =>
            {
                data.Append(data.RodeoFile(rodeoId, "apFormat.json"), new { Flag = flag });
                return Results.Ok();
            });
        }

        /// <summary>
        /// The body is a JSON string holding the JSON of the uploaded rows; they are written to
        /// rodeos/{id}/{upload|archive}/{action}.json. The final item sets the rodeo's archive time.
        /// </summary>
        private static async Task<IResult> Upload(DataFolder data, HttpRequest request, int rodeoId, string kind, string action, bool finalItem)
        {
            var body = JToken.Parse(await JsonResults.ReadBodyTextAsync(request));
            var rows = body.Type == JTokenType.String ? JToken.Parse((string)body) : body;
            var file = data.RodeoFile(rodeoId, kind, action + ".json");
            data.WriteText(file, rows.ToString(Formatting.Indented));

            var now = DateTime.Now;
            if (finalItem)
            {
                SetTime(data, rodeoId, "ArchivedDate");
            }

            return JsonResults.Ok(new ArchiveResultModel
            {
                Success = true,
                Data = Path.GetRelativePath(data.Root, file),
                Date = now
            });
        }

        /// <summary>
        /// Sets ArchivedDate or UploadedDate in rodeos/{id}/times.json to now.
        /// </summary>
        private static void SetTime(DataFolder data, int rodeoId, string name)
        {
            data.Update<JObject>(data.RodeoFile(rodeoId, "times.json"), times =>
            {
                times = times ?? new JObject();
                times[name] = DateTime.Now;
                return times;
            });
        }
    }
}
