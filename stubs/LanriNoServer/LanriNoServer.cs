// Stands in for the LanriNo servers: the LanriNo web API (POST /api/lanrino, form field data =
// base64 of the request XML), read with Garviro.LanriNo.WebApi.Library's XmlParser and answered
// with its XmlGenerator; the subscribed-features API and the App Configuration endpoint are in FeatureEndpoints.cs.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Garviro.LanriNo.WebApi.Library.Models;
using Garviro.LanriNo.WebApi.Library.V1.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LanriNo.Server
{
    public static partial class LanriNoServer
    {
        public const int DefaultPort = 5080;

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, ServerData.FileName);
            using var app = Start(port, dataFile);
            Console.WriteLine($"LanriNo stand-in server: POST http://127.0.0.1:{port}/api/lanrino, GET /features/{{companyId}}, GET /kv; data from {dataFile}");
            app.WaitForShutdown();
        }

        /// <summary>
        /// Starts the server on 127.0.0.1:port with the users of dataFile; disposing it stops it.
        /// </summary>
        public static IHost Start(int port, string dataFile)
        {
            var data = ServerData.Load(dataFile);
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Services.AddSingleton(data);
            var app = builder.Build();
            app.MapPost("/api/lanrino", (HttpRequest request) => PostCommandsAsync(request, data));
            MapFeatureEndpoints(app, data);
            app.Start();
            return app;
        }

        private static async Task<IResult> PostCommandsAsync(HttpRequest request, ServerData data)
        {
            var form = await request.ReadFormAsync();
            LanriNoUserData userData;
            try
            {
                var parser = new XmlParser();
                userData = parser.ParseXmlDocument(parser.ValidateAndReadXML(Convert.FromBase64String(form["data"])));
            }
            catch (Exception exception)
            {
                Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} unreadable request ({exception.Message}) -> 400");
                return Results.BadRequest();
            }

            // The client HTML-encodes the credentials before they go into the XML.
            var credentials = userData.Credentials;
            string companyId = WebUtility.HtmlDecode(credentials.CompanyId);
            string login = WebUtility.HtmlDecode(credentials.UserId);
            var user = data.FindUser(companyId, login, WebUtility.HtmlDecode(credentials.Password));
            if (user == null)
            {
                Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} {companyId}/{login}: unknown user or wrong password -> 401");
                return Results.Unauthorized();
            }

            string[] nodes;
            lock (user)
            {
                var now = DateTime.UtcNow;
                nodes = userData.Commands.Select(command => XmlGenerator.GenerateCommandWithResultXml(user.Apply(command, now), command.Name, null, null)).ToArray();
                Console.WriteLine($"{now:HH:mm:ss} {companyId}/{login}: {string.Join(", ", userData.Commands.Select(UserData.Describe))}"
                    + $" -> {user.Status.State}, next report {user.Status.NextReportUTC?.ToString("HH:mm:ss") ?? "none"}");
            }
            return Results.Content(XmlGenerator.GenerateApiResponseXml(nodes), "text/xml");
        }
    }
}
