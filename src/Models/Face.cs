/*
 * Face template record whose members are virtual so that FingerVein and Fingerprint can derive
 * from it; Template maps to the column name Tmp.
 */
using System.ComponentModel.DataAnnotations.Schema;
using VelraTro.Security.Abstractions;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    public class Face : IHardwareEntity
    {
        public virtual string Pin { get; set; }

        public virtual int FID { get; set; }

        public virtual int Size { get; set; }

        public virtual int Valid { get; set; }

        [Column("Tmp")]
        public virtual string Template { get; set; }

    }
}
