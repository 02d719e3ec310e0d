/*
 * Wraps a web API call's outcome (success flag, user message, exception and HTTP status), and the
 * generic subclass adds a typed Result.
 */
using System;
using System.Net;

namespace Jalranor.SecretarySystem.Services.Common
{
    public class WebApiServiceResponse
    {
        public bool Success { get; set; }
        public string UserMessage { get; set; }
        public Exception Exception { get; set; }
        public HttpStatusCode StatusCode { get; set; }

    }

    public class WebApiServiceResponse<T> : WebApiServiceResponse
    {
        public T Result { get; set; }
    }
}
