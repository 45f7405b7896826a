/*
 * Appends the data record's string form after the base "C:{CmdId}:{text}" with one space; Trim
 * removes that space when the record is null or renders empty.
 */
using VelraTro.Security.Hardware.ZKT.Abstractions;
using System.Text;

namespace VelraTro.Security.Hardware.ZKT.Commands
{
    public class Command<TDataRecord> : Command where TDataRecord : ICommandDataRecord
    {
        public TDataRecord DataRecord { get; set; }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(base.ToString());
            builder.Append(" ");
            builder.Append(DataRecord);
            return builder.ToString().Trim();
        }
    }
}
