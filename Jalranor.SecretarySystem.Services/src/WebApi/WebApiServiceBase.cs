/*
 * Serves as the base for the score-service clients: each subclass supplies ServiceUrl. The generic
 * Get, GetList, Put, Post and Delete methods build a URL from the model type's name plus the
 * call's parameters, then delegate to WebApiHelper. The class also offers helpers for form-style
 * bodies, XML serialisation and a raw HttpWebRequest POST.
 */
using Newtonsoft.Json;
using Jalranor.Common.Logging;
using Jalranor.SecretarySystem.Services.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace Jalranor.SecretarySystem.Services.WebApi
{
    public abstract class WebApiServiceBase : IWebApiService
    {
        protected abstract string ServiceUrl { get; }

        public WebApiServiceResponse<List<T>> GetList<T>(params object[] parameters)
        {
            var url = GetUrl<T>(parameters);
            var response = WebApiHelper.Get<List<T>>(url, false);
            return response;
        }

        public WebApiServiceResponse<T> Get<T>(params object[] parameters)
        {
            var url = GetUrl<T>(parameters);
            var response = WebApiHelper.Get<T>(url, false);
            return response;
        }

        public WebApiServiceResponse Delete<T>(params object[] parameters)
        {
            var url = GetUrl<T>(parameters);
            var response = WebApiHelper.Delete<T>(url);
            return response;
        }

        public WebApiServiceResponse<T> Put<T>(T model, params object[] parameters)
        {
            var url = GetUrl<T>(parameters);
            return WebApiHelper.Put<T>(url, model);
        }

        public WebApiServiceResponse<T> Post<T>(T model, params object[] parameters)
        {
            var url = GetUrl<T>(parameters);
            return WebApiHelper.Post<T>(url, model, true);
        }

        /// <summary>
        /// The base and the type path are joined directly, so any slash between them must come from
        /// ServiceUrl. For example, base "host/api/" and RodeoModel give "host/api/Rodeo/".
        /// </summary>
        public string GetUrl<T>() => $"{ServiceUrl}{GetUrlPath<T>()}/";

        /// <summary>
        /// Parameters that all pass the KeyValuePair check become a query string. Otherwise each
        /// parameter becomes a path segment joined by "/", and a null or blank value is sent as a
        /// single space. For example, RodeoModel with (5, "x") gives the base plus "Rodeo/5/x", and
        /// (5, null) gives "Rodeo/5/ ".
        /// </summary>
        private string GetUrl<T>(object[] input) =>
            input != null &&
            input.Any() &&
            input.All(i => i != null && i.GetType().Name.StartsWith("KeyValuePair") && i is ICollection<KeyValuePair<string, object>>)
            ? GetUrlFromKeyValuePair<T>(input.SelectMany(arg => (ICollection<KeyValuePair<string, object>>)arg).ToList())
            : GetUrl<T>() + string.Join("/", input.Select(i => i == null || string.IsNullOrWhiteSpace(i.ToString())
                ? " "
                : i.ToString()));

        /// <summary>
        /// Pairs are written as key=value joined by "&amp;" with no URL encoding, and a null value
        /// leaves "key=".
        /// </summary>
        private string GetUrlFromKeyValuePair<T>(List<KeyValuePair<string, object>> input) => GetUrl<T>() + "?" + string.Join("&", input.Select(i => i.Key + "=" + i.Value?.ToString()));

        /// <summary>
        /// Each suffix that is found cuts the name at its first occurrence, dropping it and
        /// everything after it. ViewModel is checked before Model, so "RodeoViewModel" gives
        /// "Rodeo" rather than "RodeoView". A name that starts with one of these, such as
        /// "ModelRow", gives an empty path.
        /// </summary>
        private string GetUrlPath<T>()
        {
            var name = typeof(T).Name;
            var textToRemove = new[] { "ViewModel", "Model", "Contract" };
            foreach (var i in textToRemove)
            {
                var index = name.IndexOf(i);
                if (index >= 0)
                {
                    name = name.Remove(index);
                }
            }

            return name;
        }

        protected string BuildRequestBodyString(string queryString, string paramName, string paramValue)
        {
            // A null value leaves the string unchanged, while an empty value still adds "name=".
            // Starting from "" and adding a=1 then b=2 gives "a=1&b=2". Values are not encoded.
            queryString = paramValue == null
                ? queryString
                : queryString + (string.IsNullOrEmpty(queryString) ? paramName + "=" : "&" + paramName + "=") +
                  paramValue;
            return queryString;
        }

        protected string SerializeToString(object obj)
        {
            string data = null;
            using (var ms = new MemoryStream())
            {
                var serializer = new XmlSerializer(obj.GetType());
                var ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops the serializer from
                // writing its default xsi and xsd declarations on the root element.
                ns.Add(string.Empty, string.Empty);
                serializer.Serialize(ms, obj, ns);
                data = Encoding.UTF8.GetString(ms.ToArray());
                // Windows line breaks are removed so the XML sits on one line; lone newline
                // characters would remain.
                data = data.Replace("\r\n", "");
            }

            return data;
        }

        protected bool WebRequestPost(string url, string requestBody)
        {
            var RequestSucceeded = false;
            var request = WebRequest.Create(url) as HttpWebRequest;

            request.Method = "POST";
            // The body is sent exactly as given under the form content type, so it must already be
            // in name=value form, such as a string built by BuildRequestBodyString.
            request.ContentType = "application/x-www-form-urlencoded";

            var byteArray = Encoding.UTF8.GetBytes(requestBody);

            // ContentLength is the UTF-8 byte count, not the character count, and it has to be set
            // before the request stream is opened.
            request.ContentLength = byteArray.Length;

            using (var vStream = request.GetRequestStream())
            {
                vStream.Write(byteArray, 0, byteArray.Length);
                vStream.Close();

                // For error statuses such as 404 or 500, HttpWebRequest throws WebException from
                // GetResponse, so those propagate instead of returning false. Only a 200 returns
                // true.
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    RequestSucceeded = response.StatusCode == HttpStatusCode.OK;
                    response.Close();
                }
            }
            return RequestSucceeded;
        }
    }
}
