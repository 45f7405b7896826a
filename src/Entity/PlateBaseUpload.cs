/*
 * Abstract base for uploads, so every derived type shares the channel, deviceName, ipaddr and
 * serialno JSON keys mapped to these properties.
 */
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.ZKT.Entity
{
    public abstract class PlateBaseUpload
    {
        [JsonProperty("channel")]
        public int Channel { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("ipaddr")]
        public string IpAddress { get; set; }

        [JsonProperty("serialno")]
        public string SerialNo { get; set; }
    }
}
