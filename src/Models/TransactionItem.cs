/*
 * Transaction record mapped by lowercase Column names and positions; the verified column feeds
 * VerifyType and the eventtype column feeds Event.
 */
using System.ComponentModel.DataAnnotations.Schema;
using VelraTro.Security.Abstractions;
using VelraTro.Security.Hardware.ZKT.Abstractions;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    public class TransactionItem : IHardwareEntity
    {
        [Column("cardno", Order = 0)]
        public string CardNo { get; set; }

        [Column("pin", Order = 1)]
        public long Pin { get; set; }

        [Column("verified", Order = 2)]
        public int VerifyType { get; set; }

        [Column("eventtype", Order = 4)]
        public string Event { get; set; }

        [Column("inoutstatus", Order = 5)]
        public int InOutstatus { get; set; }

        [Column("time_second", Order = 6)]
        public int TimeSecond { get; set; }

        /// <summary>
        /// Time is computed from TimeSecond through Helper.ToDateTime on every read and has no
        /// Column entry, so it holds no value of its own.
        /// </summary>
        public System.DateTime Time => Helper.ToDateTime(TimeSecond);
    }
}
