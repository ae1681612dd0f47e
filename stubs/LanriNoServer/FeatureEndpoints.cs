// Stands in for the LanriNo servers' subscribed-features API (GET /features/{companyId}, Basic
// auth) and for Azure App Configuration's key-value endpoint (GET /kv), which serves the
// PushNotificationsCompany/PushNotificationsPlatform feature flags to the App Configuration
// provider. The provider's HMAC signature is not checked, only that the request carries one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace LanriNo.Server
{
    public static partial class LanriNoServer
    {
        private const string FeatureFlagPrefix = ".appconfig.featureflag/";
        private static readonly DateTime s_started = DateTime.UtcNow;

        private static void MapFeatureEndpoints(WebApplication app, ServerData data)
        {
            app.MapGet("/features/{companyId}", (HttpContext context, string companyId) => GetFeatures(context, data, companyId));
            app.MapGet("/kv", (HttpRequest request) => GetKeyValues(request, data));
        }

        private static IResult GetFeatures(HttpContext context, ServerData data, string companyId)
        {
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{data.FeaturesUser}:{data.FeaturesPassword}"));
            if (context.Request.Headers.Authorization != expected)
            {
                Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} GET /features/{companyId}: no or wrong credentials -> 401");
                context.Response.Headers.WWWAuthenticate = "Basic realm=\"features\"";
                return Results.Unauthorized();
            }

            var company = data.Companies.FirstOrDefault(c => c.Id.ToString(CultureInfo.InvariantCulture) == companyId);
            Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} GET /features/{companyId} -> "
                + (company == null ? "404" : JsonConvert.SerializeObject(company.Features)));
            return company == null ? Results.NotFound() : Results.Content(JsonConvert.SerializeObject(company.Features), "application/json");
        }

        private static IResult GetKeyValues(HttpRequest request, ServerData data)
        {
            // Only the key filter is read: App Configuration also filters by the label parameter
            // and returns any flag whose key matches the filter, but here every key filter other
            // than exactly the flag prefix plus "*" gets no items, even one that names a single
            // flag.
            string key = request.Query["key"];
            if (string.IsNullOrEmpty(request.Headers.Authorization))
            {
                Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} GET /kv key={key}: not signed -> 401");
                return Results.Unauthorized();
            }

            // No plain key-values are kept; only the feature flags are served.
            var items = key == FeatureFlagPrefix + "*" ? new[]
            {
                FeatureFlag("PushNotificationsCompany", data.Companies.Where(c => c.PushNotifications).Select(c => c.Id.ToString(CultureInfo.InvariantCulture))),
                FeatureFlag("PushNotificationsPlatform", data.PushNotificationsPlatforms)
            } : new object[0];
            Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} GET /kv key={key} -> {items.Length} items");
            return Results.Content(JsonConvert.SerializeObject(new { items }), "application/vnd.microsoft.appconfig.kvset+json; charset=utf-8");
        }

        /// <summary>
        /// A feature flag on for the targeting groups given, off for everyone else.
        /// </summary>
        private static object FeatureFlag(string name, IEnumerable<string> groups)
        {
            var audience = new { Users = new string[0], Groups = groups.Select(group => new { Name = group, RolloutPercentage = 100 }), DefaultRolloutPercentage = 0 };
            string value = JsonConvert.SerializeObject(new
            {
                id = name,
                enabled = true,
                conditions = new { client_filters = new[] { new { name = "Microsoft.Targeting", parameters = new { Audience = audience } } } }
            });
            return new
            {
                key = FeatureFlagPrefix + name,
                label = (string)null,
                content_type = "application/vnd.microsoft.appconfig.ff+json;charset=utf-8",
                value,
                etag = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(value))),
                last_modified = s_started.ToString("o", CultureInfo.InvariantCulture)
            };
        }
    }
}
