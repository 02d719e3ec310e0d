using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using Jalranor.Common.Models;
using Jalranor.Common.Util;
using Newtonsoft.Json;

namespace Jalranor.SecretarySystem.Tests
{
    /// <summary>
    /// The central web API stand-in (stubs/Jalranor.CentralWebApi.Stub), started once per test run
    /// on a free localhost port over a data folder the tests write. ScoreServiceUrl points at it;
    /// the URL templates are in the tests' App.config.
    /// </summary>
    public static class CentralWebApi
    {
        private static readonly Lazy<string> _dataFolder = new Lazy<string>(Start);

        /// <summary>
        /// The stand-in's data folder (the stand-in is started on first use).
        /// </summary>
        public static string DataFolder => _dataFolder.Value;

        /// <summary>
        /// Writes a JSON file of the data folder, e.g. "users.json" or "rodeos/7/download/Member.json".
        /// </summary>
        public static void Write(string relativePath, object value)
        {
            var path = Path.Combine(DataFolder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(value));
        }

        public const string UserName = "secretary1";

        public const string Password = "Rodeo!2024";

        /// <summary>
        /// Writes users.json with one secretary account, its password salted and hashed as the
        /// program's SecurityUtil does.
        /// </summary>
        public static void WriteUsers()
        {
            var salt = Convert.ToBase64String(new byte[] { 3, 1, 4, 1, 5, 9, 2, 6 });
            Write("users.json", new[]
            {
                new Account
                {
                    UserName = UserName,
                    Password = SecurityUtil.HashPassword(Password, salt),
                    Salt = salt,
                    MemberNumber = 4242,
                    IsSecretary = true
                }
            });
        }

        public static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (var c in text)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        private static string Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var data = Path.Combine(AppContext.BaseDirectory, "central-web-api");
            if (Directory.Exists(data))
            {
                Directory.Delete(data, true);
            }
            Directory.CreateDirectory(data);

            // The status bar's online check needs "localhost" in ScoreServiceUrl.
            var url = $"http://localhost:{port}";
            var app = global::Jalranor.CentralWebApi.Stub.Program.Build(new[] { "--urls", url, "--data", data });
            app.StartAsync().GetAwaiter().GetResult();

            ConfigurationManager.AppSettings["ScoreServiceUrl"] = url;
            return data;
        }
    }
}
