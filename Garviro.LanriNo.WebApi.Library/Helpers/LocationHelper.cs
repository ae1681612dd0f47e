/*
 * Turns event location data into JSON with Json.NET, leaving out null-valued properties and
 * writing enums by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Garviro.LanriNo.API.Client.Models;

namespace Garviro.LanriNo.WebApi.Library.Helpers
{
    public class LocationHelper
    {
        #region Public Methods

        public static string SerializeEventLocationToJson(EventLocationData locationData)
        {
            var serializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            // StringEnumConverter writes enum values as their member names instead of integers.
            serializerSettings.Converters.Add(new StringEnumConverter());
            return JsonConvert.SerializeObject(locationData, serializerSettings);
        }

        #endregion Public Methods
    }
}
