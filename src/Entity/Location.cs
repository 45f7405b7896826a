/*
 * Wraps a Rectangle read from the JSON key RECT.
 */
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.ZKT.Entity
{
    public class Location
    {
        [JsonProperty("RECT")]
        public Rectangle Rectangle { get; set; }
    }
}
