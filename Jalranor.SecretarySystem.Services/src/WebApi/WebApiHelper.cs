using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Caliburn.Micro;
using Jalranor.Common.Logging;
using Jalranor.Common.Logging.Models;
using Jalranor.Common.Util;
using Jalranor.SecretarySystem.Services.Common;

namespace Jalranor.SecretarySystem.Services.WebApi
{
    /// <summary>
    /// Http Client for REST calls against Secretary System Web Api
    /// </summary>
    public static class WebApiHelper
    {
        /// <summary>
        /// Security token to be used for communication with Web API.
        /// </summary>
        public static string SecurityToken { get; set; }

        /// <summary>
        /// Synchronous GET request for a wrapped response.
        /// 
        /// DEPRECATED: This method can cause UI deadlocks due to .Result usage.
        /// Use async/await patterns with GetAsync instead.
        /// </summary>
        [Obsolete("This method can cause UI deadlocks due to .Result usage. Use async/await pattern with GetAsync instead.", false)]
        public static WebApiServiceResponse<T> Get<T>(string url, bool useCompression = false)
        {
            // WrapResponse blocks on the inner content task. Status, Success and UserMessage were
            // already filled in before that point.
            return WrapResponse(GetAsync<T>(url, useCompression));
        }

        /// <summary>
        /// Synchronous GET request for a more generic response. Useful when we do not need to unpack a response.
        /// 
        /// DEPRECATED: This method can cause UI deadlocks due to .Result usage.
        /// Use async/await patterns with GetAsync instead.
        /// </summary>
        [Obsolete("This method can cause UI deadlocks due to .Result usage. Use async/await pattern with GetAsync instead.", false)]
        public static WebApiServiceResponse Get(string url, bool useCompression = false)
        {
            return WrapResponse(GetAsync(url, useCompression));
        }

        /// <summary>
        /// Async GET request for a wrapped context
        /// </summary>
        public static WebApiServiceResponse<Task<T>> GetAsync<T>(string url, bool useCompression)
        {
            // The status code and error message are read synchronously inside
            // CreateWebApiServiceResponse, before the client is disposed. The returned Result task
            // only covers reading the typed content.
            using (var client = CreateClient(url, useCompression))
            {
                return CreateWebApiServiceResponse<T>(client.GetAsync(url));
            }
        }

        /// <summary>
        /// Async GET request for a generic response. Useful when we do not need to unpack a response.
        /// </summary>
        public static WebApiServiceResponse<Task> GetAsync(string url, bool useCompression)
        {
            using (var client = CreateClient(url, useCompression))
            {
                return CreateWebApiServiceResponse(client.GetAsync(url));
            }
        }

        /// <summary>
        /// Synchronous POST request.
        /// 
        /// DEPRECATED: This method can cause UI deadlocks due to .Result usage.
        /// Use PostAsyncSafe<T> instead for deadlock-safe async operations.
        /// </summary>
        [Obsolete("This method can cause UI deadlocks due to .Result usage. Use PostAsyncSafe<T> instead for deadlock-safe async operations.", false)]
        public static WebApiServiceResponse<T> Post<T>(string url, object model, bool useToken = true)
        {
            return WrapResponse(PostAsync<T>(url, model, useToken));
        }

        /// <summary>
        /// Synchronous POST request.
        /// 
        /// DEPRECATED: This method can cause UI deadlocks due to .Result usage.
        /// Use PostAsyncSafe instead for deadlock-safe async operations.
        /// </summary>
        [Obsolete("This method can cause UI deadlocks due to .Result usage. Use PostAsyncSafe instead for deadlock-safe async operations.", false)]
        public static WebApiServiceResponse Post(string url, object model)
        {
            using (var client = CreateClient(url, false))
            {
                return CreateWebApiServiceResponse(client.PostAsJsonAsync(url, model));
            }
        }

        /// <summary>
        /// Async POST request
        /// </summary>
        public static WebApiServiceResponse<Task<T>> PostAsync<T>(string url, object model, bool useToken)
        {
            using (var client = CreateClient(url, false, useToken))
            {
                return CreateWebApiServiceResponse<T>(client.PostAsJsonAsync(url, model));
            }
        }

        /// <summary>
        /// Synchronous GET request for XML
        /// 
        /// DEPRECATED: This method can cause UI deadlocks due to .Result usage.
        /// Use async/await patterns instead.
        /// </summary>
        [Obsolete("This method can cause UI deadlocks due to .Result usage. Use async/await pattern instead.", false)]
        public static WebApiServiceResponse<T> GetXml<T>(string url)
        {
            using (var client = CreateXmlClient(url))
            {
                return CreateWebApiServiceResponseFromXml<T>(client.GetStringAsync(url));
            }
        }

        /// <summary>
        /// Synchronous PUT request
        /// 
        /// DEPRECATED: This method can cause UI deadlocks due to .Result usage.
        /// Use async/await patterns with PutAsync instead.
        /// </summary>
        [Obsolete("This method can cause UI deadlocks due to .Result usage. Use async/await pattern with PutAsync instead.", false)]
        public static WebApiServiceResponse<T> Put<T>(string url, object model)
        {
            return WrapResponse(PutAsync<T>(url, model));
        }

        /// <summary>
        /// Async Put Request
        /// </summary>
        public static WebApiServiceResponse<Task<T>> PutAsync<T>(string url, object model)
        {
            using (var client = CreateClient(url, false))
            {
                return CreateWebApiServiceResponse<T>(client.PutAsJsonAsync(url, model));
            }
        }

        /// <summary>
        /// Synchronous DELETE request
        /// 
        /// DEPRECATED: This method can cause UI deadlocks due to .Result usage.
        /// Use async/await patterns with DeleteAsync instead.
        /// </summary>
        [Obsolete("This method can cause UI deadlocks due to .Result usage. Use async/await pattern with DeleteAsync instead.", false)]
        public static WebApiServiceResponse Delete<T>(string url)
        {
            return WrapResponse(DeleteAsync<T>(url));
        }

        /// <summary>
        /// Asynchronous DELETE request
        /// </summary>
        public static WebApiServiceResponse<Task<T>> DeleteAsync<T>(string url)
        {
            using (var client = CreateClient(url, false))
            {
                return CreateWebApiServiceResponse<T>(client.DeleteAsync(url));
            }
        }

        /// <summary>
        /// Build Response from HttpMessage response
        /// 
        /// DEPRECATED: This method causes UI deadlocks due to .Result usage.
        /// Use CreateWebApiServiceResponseSafe instead.
        /// </summary>
        [Obsolete("This method causes UI deadlocks due to .Result usage. Use CreateWebApiServiceResponseSafe instead.", false)]
        private static WebApiServiceResponse<Task> CreateWebApiServiceResponse(Task<HttpResponseMessage> response)
        {
            WebApiServiceResponse<Task> serviceResponse = new WebApiServiceResponse<Task>();

            try
            {
                // Reading Result blocks until the reply arrives. A transport failure or timeout
                // surfaces here as an exception and is reported by the catch below.
                if (response.Result.IsSuccessStatusCode)
                {
                    serviceResponse.Success = true;
                }
                else
                {
                    // The error body is expected in the WebApiServiceResponse shape. A body that
                    // cannot be read as that type throws and falls through to the catch.
                    var message = response.Result.Content.ReadAsAsync<WebApiServiceResponse>().Result;
                    if (message != null)
                    {
                        serviceResponse.UserMessage = message.UserMessage;
                    }
                }

                // StatusCode is set only when no exception occurred. For a non-success code,
                // Success stays false.
                serviceResponse.StatusCode = response.Result.StatusCode;
            }
            catch (Exception e)
            {
                serviceResponse.Success = false;
                // Any local failure, including a timeout or an unreadable body, is reported as
                // BadRequest. Callers must check Exception to tell it apart from a real 400
                // returned by the server.
                serviceResponse.StatusCode = HttpStatusCode.BadRequest;
                serviceResponse.Exception = e;
                serviceResponse.UserMessage = "Error retrieving data.  ";
            }

            return serviceResponse;
        }

        /// <summary>
        /// Build Response from HttpMessage response
        /// 
        /// DEPRECATED: This method causes UI deadlocks due to .Result usage.
        /// Use CreateWebApiServiceResponseSafe<T> instead.
        /// </summary>
        [Obsolete("This method causes UI deadlocks due to .Result usage. Use CreateWebApiServiceResponseSafe<T> instead.", false)]
        private static WebApiServiceResponse<Task<T>> CreateWebApiServiceResponse<T>(Task<HttpResponseMessage> response)
        {
            WebApiServiceResponse<Task<T>> serviceResponse = new WebApiServiceResponse<Task<T>>();

            try
            {
                string jsonResponse;

                if (response.Result.IsSuccessStatusCode)
                {
                    // Capture raw response
                    jsonResponse = response.Result.Content.ReadAsStringAsync().Result;

                    try
                    {
                        // Deserialization completes here before Success is set, so a failure is
                        // caught below; Result holds an already completed task.
                        serviceResponse.Result = Task.FromResult(response.Result.Content.ReadAsAsync<T>().Result);
                        serviceResponse.Success = true;
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Instance.Log(LogLevel.Error, "Deserialization failed. Raw response content: " + jsonResponse, 0);
                        // Rethrown so the outer catch sets BadRequest and the type-specific user
                        // message. Only the inner message text is kept, not the original
                        // exception.
                        throw new Exception("Deserialization error: " + ex.Message);
                    }
                }
                else
                {
                    // Capture raw response
                    jsonResponse = response.Result.Content.ReadAsStringAsync().Result;

                    try
                    {
                        var message = response.Result.Content.ReadAsAsync<WebApiServiceResponse>().Result;
                        if (message != null)
                        {
                            serviceResponse.UserMessage = message.UserMessage;
                        }

                        // Second chance capturing "Message" reference.  This happens on self hosted errors like 404s
                        if (string.IsNullOrWhiteSpace(serviceResponse.UserMessage) && response != null && !string.IsNullOrWhiteSpace(response.Result.ReasonPhrase))
                        {
                            serviceResponse.UserMessage = response.Result.ReasonPhrase ?? "";
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Instance.Log(LogLevel.Error, "Deserialization failed. Raw response content: " + jsonResponse, 0);
                        throw new Exception("Deserialization error: " + ex.Message);
                    }
                }

                serviceResponse.StatusCode = response.Result.StatusCode;
            }
            catch (Exception e)
            {
                serviceResponse.Success = false;
                serviceResponse.StatusCode = HttpStatusCode.BadRequest;
                serviceResponse.Exception = e;

                // Produces, for example, "Error retrieving Rodeo data." for T = List<RodeoModel>,
                // given StringUtil's title casing.
                string type = GetTypeName<T>();
                serviceResponse.UserMessage = "Error retrieving " + type + " data.  ";
            }

            return serviceResponse;
        }

        /// <summary>
        /// Build Response for XML retrieving by taking the xml string and deserializing it
        /// 
        /// DEPRECATED: This method causes UI deadlocks due to .Result usage.
        /// Use async/await patterns instead.
        /// </summary>
        [Obsolete("This method causes UI deadlocks due to .Result usage. Use async/await patterns instead.", false)]
        private static WebApiServiceResponse<T> CreateWebApiServiceResponseFromXml<T>(Task<string> response)
        {
            WebApiServiceResponse<T> serviceResponse = new WebApiServiceResponse<T>();

            try
            {
                // GetStringAsync throws on a non-success status, so HTTP errors also end up in the
                // catch. On success, StatusCode is left at its default.
                var xmlResultString = response.Result;
                serviceResponse.Result = Deserialize<T>(xmlResultString);
                serviceResponse.Success = true;
            }
            catch (Exception e)
            {
                serviceResponse.Success = false;
                serviceResponse.StatusCode = HttpStatusCode.BadRequest;
                serviceResponse.Exception = e;

                string type = GetTypeName<T>();
                serviceResponse.UserMessage = "Error retrieving " + type + " data.  ";
            }

            return serviceResponse;
        }

        /// <summary>
        /// Example of type name for "Json" collection methods.  If the method is blah?organizationId=2 then this method will
        /// return "Blah" to be used in error messaging.
        /// </summary>
        /// <returns></returns>
        private static string GetTypeName<T>()
        {
            Type type = typeof(T);
            if (type.IsGenericType)
            {
                // Only the first generic argument is used, so a collection type is reported by its
                // element type.
                type = type.GetGenericArguments()[0];
            }

            string name = type.Name;

            // Remove cuts everything from the first "Model" onward, so "RodeoModelDto" becomes
            // "Rodeo". A name without "Model" is left whole.
            var pos = name.IndexOf("Model");
            if (pos >= 0)
            {
                name = name.Remove(pos);
            }

            return StringUtil.TitleCase(name);
        }

        /// <summary>
        /// Used to unpack nested Tasks into a "wrapper" serviceResponse
        /// 
        /// DEPRECATED: This method causes UI deadlocks due to .Result usage.
        /// Use async/await patterns instead.
        /// </summary>
        [Obsolete("This method causes UI deadlocks due to .Result usage. Use async/await patterns instead.", false)]
        private static WebApiServiceResponse<T> WrapResponse<T>(WebApiServiceResponse<Task<T>> serviceResponse)
        {
            return new WebApiServiceResponse<T>()
            {
                StatusCode = serviceResponse.StatusCode,
                Success = serviceResponse.Success,
                UserMessage = serviceResponse.UserMessage,
                Result = serviceResponse.Result != null ? serviceResponse.Result.Result : default(T),
                Exception = serviceResponse.Exception
            };
        }

        /// <summary>
        /// Used to unpack nested Tasks into a "wrapper" serviceResponse
        /// 
        /// DEPRECATED: This method causes UI deadlocks due to .Result usage.
        /// Use async/await patterns instead.
        /// </summary>
        [Obsolete("This method causes UI deadlocks due to .Result usage. Use async/await patterns instead.", false)]
        private static WebApiServiceResponse WrapResponse(WebApiServiceResponse<Task> serviceResponse)
        {
            return new WebApiServiceResponse()
            {
                StatusCode = serviceResponse.StatusCode,
                Success = serviceResponse.Success,
                UserMessage = serviceResponse.UserMessage,
                Exception = serviceResponse.Exception
            };
        }

        /// <summary>
        /// HttpClient factory method.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static HttpClient CreateClient(string url, bool useCompression, bool useToken = true)
        {
            HttpClient client = new HttpClient();

            if (useCompression)
            {
                // The plain client created above is replaced. The handler decompresses gzip or
                // deflate replies, and both encodings are advertised below.
                client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });
                client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
                client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));
            }

            // Cleared first so the Accept header holds only JSON.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (useToken)
            {
                // The Token header is added only when a user is logged in; otherwise the request
                // goes out without it.
                AddAuthorizationHeader(client);
            }

            // BaseAddress is set to the full request URL, and every request passes that same
            // absolute url.
            client.BaseAddress = new Uri(url);

            // Configurable timeout from App.config (default 10 minutes for large file operations)
            int timeoutSeconds = IntegerUtil.Parse(ConfigurationManager.AppSettings["ScoreServiceTimeoutSeconds"]);
            // A configured value of zero or less falls back to 600 seconds. The timeout applies to
            // every request made through this client.
            if (timeoutSeconds <= 0)
            {
                timeoutSeconds = 600; // Default: 10 minutes to prevent premature timeouts
            }
            client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);

            return client;
        }

        /// <summary>
        /// HttpClient factory method for Xml
        /// </summary>
        private static HttpClient CreateXmlClient(string url)
        {
            HttpClient client = CreateClient(url, false, false);
            // Replaces the JSON Accept header set by CreateClient, so the server is asked for XML
            // only.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xml"));
            AddAuthorizationHeader(client);

            return client;
        }

        /// <summary>
        /// Add Authorization header to HttpClient.
        /// </summary>
        /// <param name="client"></param>
        private static void AddAuthorizationHeader(HttpClient client)
        {
            if (ApplicationState.CurrentUser == null)
            {
                return;
            }

            // The token is sent in a custom "Token" header, not the standard Authorization header.
            client.DefaultRequestHeaders.Add("Token", ApplicationState.CurrentUser.AccessToken);
        }

        /// <summary>
        /// Deserializes XML
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="input"></param>
        /// <returns></returns>
        public static T Deserialize<T>(string input)
        {
            using (StringReader stringReader = new StringReader(input))
            {
                // A new XmlSerializer is built for each call. The input must be XML whose root
                // matches T, or Deserialize throws and the caller reports a failed response.
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (XmlReader reader = XmlReader.Create(stringReader))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
        }

        /// <summary>
        /// DEADLOCK-SAFE: Asynchronous POST request using proper async/await patterns
        /// This method eliminates the deadlock issues caused by synchronous .Result calls
        /// 
        /// Use this method for all POST operations in UI contexts to prevent deadlocks
        /// </summary>
        public static async Task<WebApiServiceResponse<T>> PostAsyncSafe<T>(string url, object model, bool useToken = true)
        {
            using (var client = CreateClient(url, false, useToken))
            {
                // ConfigureAwait(false) lets continuations run without the UI thread, so a caller
                // blocking on the UI thread cannot deadlock this call.
                var response = await client.PostAsJsonAsync(url, model).ConfigureAwait(false);
                // The whole reply is read and deserialized before the using block disposes the
                // client.
                return await CreateWebApiServiceResponseSafe<T>(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// DEADLOCK-SAFE: Asynchronous POST request for generic responses
        /// </summary>
        public static async Task<WebApiServiceResponse> PostAsyncSafe(string url, object model, bool useToken = true)
        {
            using (var client = CreateClient(url, false, useToken))
            {
                var response = await client.PostAsJsonAsync(url, model).ConfigureAwait(false);
                return await CreateWebApiServiceResponseSafe(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// DEADLOCK-SAFE: Build Response from HttpMessage response using async/await
        /// This method replaces the deadlock-causing .Result calls with proper async patterns
        /// </summary>
        private static async Task<WebApiServiceResponse<T>> CreateWebApiServiceResponseSafe<T>(HttpResponseMessage response)
        {
            WebApiServiceResponse<T> result = new WebApiServiceResponse<T>();

            try
            {
                if (response.IsSuccessStatusCode)
                {
                    // Read response content safely using await instead of .Result
                    var rawResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    try
                    {
                        // Unlike the older path, deserialization is awaited here, so its failures
                        // are caught, logged with the raw body and reported.
                        result.Result = await response.Content.ReadAsAsync<T>().ConfigureAwait(false);
                        result.Success = true;
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Instance.Log(LogLevel.Error, "Deserialization failed. Raw response content: " + rawResponse, 0);
                        throw new Exception("Deserialization error: " + ex.Message);
                    }
                }
                else
                {
                    // Read error response content safely
                    var rawResponse = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    try
                    {
                        var message = await response.Content.ReadAsAsync<WebApiServiceResponse>().ConfigureAwait(false);
                        if (message != null)
                        {
                            result.UserMessage = message.UserMessage;
                        }

                        // Fallback for HTTP-level errors like 404s
                        if (string.IsNullOrWhiteSpace(result.UserMessage) && response != null && !string.IsNullOrWhiteSpace(response.ReasonPhrase))
                        {
                            result.UserMessage = response.ReasonPhrase ?? "";
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Instance.Log(LogLevel.Error, "Deserialization failed. Raw response content: " + rawResponse, 0);
                        throw new Exception("Deserialization error: " + ex.Message);
                    }
                }

                result.StatusCode = response.StatusCode;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.StatusCode = HttpStatusCode.BadRequest;
                result.Exception = e;

                string type = GetTypeName<T>();
                result.UserMessage = "Error retrieving " + type + " data.  ";
            }

            return result;
        }

        /// <summary>
        /// DEADLOCK-SAFE: Build Response for HttpMessage response for generic operations
        /// </summary>
        private static async Task<WebApiServiceResponse> CreateWebApiServiceResponseSafe(HttpResponseMessage response)
        {
            WebApiServiceResponse result = new WebApiServiceResponse();

            try
            {
                if (response.IsSuccessStatusCode)
                {
                    result.Success = true;
                }
                else
                {
                    // This variant does not log the raw body and has no reason-phrase fallback. An
                    // unreadable error body gives the generic "Error retrieving data." message.
                    var message = await response.Content.ReadAsAsync<WebApiServiceResponse>().ConfigureAwait(false);
                    if (message != null)
                    {
                        result.UserMessage = message.UserMessage;
                    }
                }

                result.StatusCode = response.StatusCode;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.StatusCode = HttpStatusCode.BadRequest;
                result.Exception = e;
                result.UserMessage = "Error retrieving data.  ";
            }

            return result;
        }
    }

}
