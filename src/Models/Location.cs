using Newtonsoft.Json;

namespace BridaRio.Models
{
    /// <summary>
    /// Geographic coordinates.
    /// </summary>
    public sealed class Location
    {
        /// <summary>Latitude.</summary>
        [JsonProperty("lat")]
        public double Lat { get; set; }

        /// <summary>Longitude.</summary>
        [JsonProperty("lon")]
        public double Lon { get; set; }
    }
}
