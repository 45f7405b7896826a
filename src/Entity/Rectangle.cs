/*
 * Four integer edges mapped from the lowercase JSON keys top, right, bottom and left, with no
 * check on how they relate.
 */
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.ZKT.Entity
{
    public class Rectangle
    {
        [JsonProperty("top")]
        public int Top { get; set; }

        [JsonProperty("right")]
        public int Right { get; set; }

        [JsonProperty("bottom")]
        public int Bottom { get; set; }

        [JsonProperty("left")]
        public int Left { get; set; }
    }
}
