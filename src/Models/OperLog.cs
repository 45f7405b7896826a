/*
 * Operation log entry whose Column Order numbers 0 to 6 follow declaration order, starting with
 * OperType.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    public class OperLog : IHardwareEntity
    {
        [Column(Order = 0)]
        public OperType OperType { get; set; }

        /// <summary>
        /// Operator
        /// </summary>
        [Column(Order = 1)]
        public string Operator { get; set; }

        /// <summary>
        /// Time of operation
        /// </summary>
        [Column(Order = 2)]
        public DateTime OperTime { get; set; }

        /// <summary>
        /// Operated object
        /// </summary>
        [Column(Order = 3)]
        public string OperWho { get; set; }

        /// <summary>
        /// Value1 to Value3 take positions 4 to 6 as untyped strings after OperWho.
        /// </summary>
        [Column(Order = 4)]
        public string Value1 { get; set; }

        [Column(Order = 5)]
        public string Value2 { get; set; }

        [Column(Order = 6)]
        public string Value3 { get; set; }
    }
}
