// Stand-in for the central web API's JSON handling: Newtonsoft bodies (PascalCase names, enums
// as numbers) as the program's ReadAsAsync and PostAsJsonAsync read and write them.
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Jalranor.CentralWebApi.Stub
{
    public static class JsonResults
    {
        private const string JsonContentType = "application/json";

        public static IResult Ok(object value)
        {
            return Results.Content(JsonConvert.SerializeObject(value), JsonContentType);
        }

        /// <summary>
        /// An error answer in the shape the program reads error bodies in (WebApiServiceResponse).
        /// </summary>
        public static IResult Error(int statusCode, string userMessage)
        {
            return Results.Content(JsonConvert.SerializeObject(new { Success = false, UserMessage = userMessage }), JsonContentType, null, statusCode);
        }

        public static async Task<string> ReadBodyTextAsync(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body))
            {
                return await reader.ReadToEndAsync();
            }
        }

        public static async Task<T> ReadBodyAsync<T>(HttpRequest request)
        {
            return JsonConvert.DeserializeObject<T>(await ReadBodyTextAsync(request));
        }
    }
}
