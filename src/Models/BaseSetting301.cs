/*
 * Holds server options and renders them as newline-separated Name=value lines. ServerVersion and
 * PushVersion are fixed at 3.0.1. The other members carry defaults that ToString either falls back
 * on or leaves out. Setting301 derives from this class and replaces ToString with its own line
 * order.
 */
using System;
using System.Text;
using VelraTro.Security.Abstractions;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    public class BaseSetting301 : IHardwareEntity
    {
        public string ServerVersion => "3.0.1";

        public string ServerName { get; set; } = "ADMS";

        public string PushVersion => "3.0.1";

        public int ErrorDelay { get; set; } = 30;

        public int RequestDelay { get; set; } = 30;

        public string[] TransTimes { get; set; }

        public int TransInterval { get; set; } = 2;

        public string TransTables { get; set; }

        public bool Realtime { get; set; }

        public string SessionID { get; set; }

        public int TimeoutSec { get; set; } = 10;


        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendFormat($"{nameof(ServerVersion)}={ServerVersion}\n");

            sb.AppendFormat($"{nameof(ServerName)}={ServerName}\n");

            sb.AppendFormat($"{nameof(PushVersion)}={PushVersion}\n");

            // Delays and TimeoutSec are written only when positive, so setting one to 0 drops its
            // line instead of sending 0.
            if (ErrorDelay > 0)
                sb.AppendFormat($"{nameof(ErrorDelay)}={ErrorDelay}\n");

            if (RequestDelay > 0)
                sb.AppendFormat($"{nameof(RequestDelay)}={RequestDelay}\n");

            // Null or empty TransTimes falls back to 00:00;14:00; otherwise entries are joined
            // with semicolons, e.g. 08:00 and 20:00 give TransTimes=08:00;20:00.
            if (null != TransTimes && 0 != TransTimes.Length)
                sb.AppendFormat($"{nameof(TransTimes)}={string.Join(";", TransTimes)}\n");
            else
                sb.AppendFormat($"{nameof(TransTimes)}={"00:00;14:00"}\n");

            if (TransInterval > 0)
                sb.AppendFormat($"{nameof(TransInterval)}={TransInterval}\n");

            // When HasVal rejects TransTables, the default User Transaction is sent in its place.
            sb.AppendFormat($"{nameof(TransTables)}={(TransTables.HasVal() ? TransTables : "User Transaction")}\n");

            sb.AppendFormat($"{nameof(Realtime)}={(Realtime ? "1" : "0")}\n");

            sb.AppendFormat($"{nameof(SessionID)}={SessionID}\n");

            if (TimeoutSec > 0)
                sb.AppendFormat($"{nameof(TimeoutSec)}={TimeoutSec}\n");

            // Trim drops the last line's trailing newline.
            return sb.ToString().Trim();
        }

    }

}
