/*
 * Describes a user record as settable properties; the [Column] attributes from
 * System.ComponentModel.DataAnnotations.Schema bind several properties to shorter field names:
 * PIN, Pri, Passwd and Grp.
 */
using VelraTro.Model;
using VelraTro.Security.Model;
using System.ComponentModel.DataAnnotations.Schema;

namespace VelraTro.Security.Hardware.ZKT.Abstractions
{
    public interface IUserInfo : IHardwareEntity, IEntity
    {
        [Column("PIN")]
        string Pin { get; set; }

        string Name { get; set; }

        [Column("Pri")]
        int Privilege { get; set; }

        [Column("Passwd")]
        string Password { get; set; }

        /// <summary>
        /// The card number is held as a long and marked CommandIgnore, separately from the string
        /// Card property.
        /// </summary>
        [CommandIgnore]
        long CardNo { get; set; }

        string Card { get; set; }

        [Column("Grp")]
        string Group { get; set; }

        string TZ { get; set; }

        int Verify { get; set; }

        string ViceCard { get; set; }
    }
}
