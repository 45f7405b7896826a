/*
 * Two record types: AttLog, whose seven fields are numbered 0 to 6 by Column Order in declaration
 * order, and AttPhoto, which keeps raw bytes in BinaryData beside its Pin, Sn, Size and Cmd text.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    public class AttLog : IHardwareEntity
    {
        [Column(Order = 0)]
        public string Pin { get; set; }

        [Column(Order = 1)]
        public DateTime Time { get; set; }

        [Column(Order = 2)]
        public int Status { get; set; }

        [Column(Order = 3)]
        public int Verify { get; set; }

        [Column(Order = 4)]
        public int Workcode { get; set; }

        [Column(Order = 5)]
        public int Reserved { get; set; }

        [Column(Order = 6)]
        public int Reserved1 { get; set; }
    }

    public class AttPhoto : IHardwareEntity
    {
        public string Pin { get; set; }

        public string Sn { get; set; }

        public int Size { get; set; }

        public string Cmd { get; set; }

        /// <summary>
        /// The Binary marker sets this byte array apart from the text members.
        /// </summary>
        [Binary]
        public byte[] BinaryData { get; set; }
    }
}
