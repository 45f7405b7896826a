/*
 * Declares the car list update commands, which send CarListItem sequences as JSON under the
 * blacklist or whitelist table; fixed and white lists share whitelist.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace VelraTro.Security.Hardware.ZKT.Commands
{
    [Table("blacklist")]
    public class UpdateCarBlackListCommand : CarListCommand<Model.CarListItem>
    {
    }

    [Table("whitelist")]
    public class UpdateCarFixedListCommand : CarListCommand<Model.CarListItem>
    {
    }

    [Table("whitelist")]
    public class UpdateCarWhiteListCommand : CarListCommand<Model.CarListItem>
    {
    }
}
