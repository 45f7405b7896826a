/*
 * Declares the car list delete commands, each carrying a sequence of CarDeleteItem values; as JSON
 * data records they are written as the table name followed by the whole object's JSON, such as
 * blacklist {"Data":[...]}.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using VelraTro.Security.Hardware.ZKT.Abstractions;

namespace VelraTro.Security.Hardware.ZKT.Commands
{
    public abstract class CarListCommand<TItem> : CommandDataRecordBase, ICommandJsonDataRecord
    {
        public IEnumerable<TItem> Data { get; set; }
    }

    [Table("blacklist")]
    public class DeleteCarBlackListCommand : CarListCommand<Model.CarDeleteItem>
    {
    }

    /// <summary>
    /// Fixed-list deletes use the whitelist table, so their text has the same form as white-list
    /// deletes.
    /// </summary>
    [Table("whitelist")]
    public class DeleteCarFixedListCommand : CarListCommand<Model.CarDeleteItem>
    {
    }

    [Table("whitelist")]
    public class DeleteCarWhiteListCommand : CarListCommand<Model.CarDeleteItem>
    {
    }
}
