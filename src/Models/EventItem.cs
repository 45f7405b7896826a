/*
 * Event record whose members carry lowercase Column names and positions, such as pin, cardno and
 * eventaddr.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using VelraTro.Security.Abstractions;
using VelraTro.Security.Hardware.ZKT.Abstractions;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    public class EventItem : IHardwareEntity
    {
        [Column("pin", Order = 1)]
        public string Pin { get; set; }

        /// <summary>
        /// Time is declared second but has Order 0, so the column order is time, pin, cardno,
        /// eventaddr, event, inoutstatus, verifytype, index.
        /// </summary>
        [Column("time", Order = 0)]
        public DateTime Time { get; set; }

        [Column("cardno", Order = 2)]
        public string CardNo { get; set; }

        [Column("eventaddr", Order = 3)]
        public string Address { get; set; }

        [Column("event", Order = 4)]
        public string Event { get; set; }

        [Column("inoutstatus", Order = 5)]
        public int InOutstatus { get; set; }

        [Column("verifytype", Order = 6)]
        public int VerifyType { get; set; }

        [Column("index", Order = 7)]
        public long Index { get; set; }
    }
}
