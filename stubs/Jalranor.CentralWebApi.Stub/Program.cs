// Stand-in for the central web API (score service and media service) the Secretary System talks to.
// Start: dotnet run --project stubs/Jalranor.CentralWebApi.Stub -- --urls http://localhost:5080 --data ./data
using System;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Jalranor.CentralWebApi.Stub
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// The stand-in, ready to run or start, with its --urls and --data taken from args.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var data = new DataFolder(builder.Configuration["data"] ?? "data");
            builder.Services.AddSingleton(data);
            // A whole rodeo's upload comes in one body per type, which can pass Kestrel's 30 MB default.
            builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);

            var app = builder.Build();

            // The program joins its base URL (always ending in "/") with paths that start with "/",
            // so "//" is folded to "/" before routing.
            app.Use((context, next) =>
            {
                context.Request.Path = new PathString(Regex.Replace(context.Request.Path.Value ?? string.Empty, "/{2,}", "/"));
                return next(context);
            });
            app.UseRouting();

            app.MapAccountEndpoints();
            app.MapRodeoEndpoints();
            app.MapUploadEndpoints();
            app.MapScoringEndpoints();

            Console.WriteLine($"Central web API stand-in, data folder {data.Root}");
            return app;
        }
    }
}
