/*
 * Binds a JSON object's ionum and ctrltype integers to IONum and CtrlType through Newtonsoft.Json
 * property names.
 */
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.ZKT.Entity
{
    public class GIOOutItem
    {
        [JsonProperty("ionum")]
        public int IONum { get; set; }

        [JsonProperty("ctrltype")]
        public int CtrlType { get; set; }
    }
}
