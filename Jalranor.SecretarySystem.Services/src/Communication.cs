using Jalranor.Common.Util;
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Jalranor.SecretarySystem.Services
{
    /// <summary>
    /// Hands out HttpClients for the servers the services call by name. ClientCloud is the central
    /// score service (ScoreServiceUrl); its requests carry the signed-in user's token.
    /// </summary>
    public static class Communication
    {
        public const string ClientCloud = "Cloud";

        /// <summary>
        /// A new JSON client whose BaseAddress is the named server's root url; the caller disposes it.
        /// </summary>
        public static HttpClient GetClient(string clientName)
        {
            if (clientName != ClientCloud)
            {
                throw new ArgumentException($"Unknown client {clientName}", nameof(clientName));
            }

            var client = new HttpClient { BaseAddress = new Uri(Settings.ScoreServiceUrl) };
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (ApplicationState.CurrentUser != null)
            {
                client.DefaultRequestHeaders.Add("Token", ApplicationState.CurrentUser.AccessToken);
            }

            return client;
        }
    }
}
