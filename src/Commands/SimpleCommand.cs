/*
 * Adds Name after the base command text with a space, so CmdId 3 with text "X" and Name "n" gives
 * "C:3:X n"; a blank or null Name leaves the base text alone.
 */
using System.Text;

namespace VelraTro.Security.Hardware.ZKT.Commands
{
    public class SimpleCommand : Command
    {
        public string Name { get; set; }

        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(Name))
            {
                var builder = new StringBuilder();
                builder.Append(base.ToString());
                builder.Append(" ");
                builder.Append(Name);

                return builder.ToString().Trim();
            }

            return base.ToString();
        }
    }
}
