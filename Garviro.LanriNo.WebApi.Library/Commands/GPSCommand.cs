/*
 * Declares the "gps" command, which carries latitude and longitude strings plus an optional JSON
 * location payload. The payload setter stores an empty string as is. Any other text is stored only
 * if Newtonsoft.Json deserializes it into a non-null EventLocationData; if the result is null, the
 * setter throws ArgumentException.
 */
using System;
using Newtonsoft.Json;
using Garviro.LanriNo.API.Client.Models;

namespace Garviro.LanriNo.WebApi.Library.Commands
{
    public class GPSCommand : CommandBase
    {
        public string Latitude { get; set; }
        public string Longitude { get; set; }

        private string _gpsDetails = string.Empty;

        public GPSCommand() : base(NAME)
        {
            Latitude = string.Empty;
            Longitude = string.Empty;
            GPSDetails = string.Empty;
        }

        public string GPSDetails { get
               {
                return _gpsDetails;
               }
            set
               {
                // An empty string skips JSON parsing, which lets the constructor clear the field;
                // a null value throws here because Equals is called on it.
                if (value.Equals(string.Empty))
                {
                    _gpsDetails = value;
                }
                else
                {
                    // The JSON literal null deserializes to null and is rejected below.
                    if (JsonConvert.DeserializeObject(value, typeof(EventLocationData)) != null)
                    {
                        _gpsDetails = value;
                    }
                    else
                    {
                        throw new ArgumentException("Value is not valid EventLocation JSON.", nameof(GPSDetails));
                    }
                }
            } 
        }

        public const string NAME = "gps";
    }
}
