/*
 * Broken-down time read from JSON that converts implicitly to DateTime, so an instance can be
 * assigned straight to a DateTime.
 */
using System;
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.ZKT.Entity
{
    public class TimeValue
    {
        [JsonProperty("decyear")]
        public int DecYear { get; set; }

        [JsonProperty("decmon")]
        public int DecMonth { get; set; }

        [JsonProperty("decday")]
        public int DecDay { get; set; }

        [JsonProperty("dechour")]
        public int DecHour { get; set; }

        [JsonProperty("decmin")]
        public int DecMinute { get; set; }

        [JsonProperty("decsec")]
        public int DecSecond { get; set; }

        [JsonProperty("sec")]
        public int Second { get; set; }

        [JsonProperty("usec")]
        public int Millisecond { get; set; }

        /// <summary>
        /// Uses only the six Dec* fields and gives a DateTime of unspecified kind; Second and
        /// Millisecond play no part, and a part out of range, such as month 0, makes the DateTime
        /// constructor throw.
        /// </summary>
        public static implicit operator DateTime(TimeValue timeValue) => new DateTime(timeValue.DecYear, timeValue.DecMonth, timeValue.DecDay, timeValue.DecHour, timeValue.DecMinute, timeValue.DecSecond);
    }
}
