/*
 * Adds registry=ok and RegistryCode lines ahead of the BaseSetting301 options, and replaces its
 * ToString with one that writes them first, then the inherited options in the same order.
 */
using System;
using System.Text;
using VelraTro.Security.Abstractions;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    public class Setting301 : BaseSetting301
    {
        public string Registry => "ok";

        public string RegistryCode { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();

            sb.AppendFormat($"registry={Registry}\n");

            // RegistryCode is written even when it is null, giving RegistryCode= with nothing
            // after it.
            sb.AppendFormat($"{nameof(RegistryCode)}={RegistryCode}\n");

            sb.AppendFormat($"{nameof(ServerVersion)}={ServerVersion}\n");

            sb.AppendFormat($"{nameof(ServerName)}={ServerName}\n");

            sb.AppendFormat($"{nameof(PushVersion)}={PushVersion}\n");

            if (ErrorDelay > 0)
                sb.AppendFormat($"{nameof(ErrorDelay)}={ErrorDelay}\n");

            if (RequestDelay > 0)
                sb.AppendFormat($"{nameof(RequestDelay)}={RequestDelay}\n");

            // Unlike the base ToString, there is no 00:00;14:00 fallback here: null or empty
            // TransTimes drops the line.
            if (null != TransTimes && 0 != TransTimes.Length)
                sb.AppendFormat($"{nameof(TransTimes)}={string.Join(";", TransTimes)}\n");

            if (TransInterval > 0)
                sb.AppendFormat($"{nameof(TransInterval)}={TransInterval}\n");

            // TransTables still falls back to User Transaction when HasVal rejects it.
            sb.AppendFormat($"{nameof(TransTables)}={(TransTables.HasVal() ? TransTables : "User Transaction")}\n");

            sb.AppendFormat($"{nameof(Realtime)}={(Realtime ? "1" : "0")}\n");

            sb.AppendFormat($"{nameof(SessionID)}={SessionID}\n");

            if (TimeoutSec > 0)
                sb.AppendFormat($"{nameof(TimeoutSec)}={TimeoutSec}\n");

            // Trim removes the last line's trailing newline.
            return sb.ToString().Trim();
        }

    }

}
