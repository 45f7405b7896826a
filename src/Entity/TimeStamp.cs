/*
 * Wraps the TimeValue found under the JSON key Timeval.
 */
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.ZKT.Entity
{
    public class TimeStamp
    {
        [JsonProperty("Timeval")]
        public TimeValue TimeValue { get; set; }
    }
}
