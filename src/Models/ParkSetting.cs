/*
 * Holds registration and connection options and renders them as newline-terminated Name=value
 * lines. ToString writes registry and RegistryCode only when IsDownloadConfig is false. It always
 * sends ServerVersion 3.1.1 and ServerName ADMS. It includes URLs and SessionID only when HasVal
 * accepts them, and fills unset delays, transfer times and tables with defaults.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VelraTro.Security.Abstractions;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    public class ParkSetting : IHardwareEntity
    {
        public string Code { get; set; }

        /// <summary>
        /// PushVersion prints through Version.ToString, so new Version(3, 1, 1) gives
        /// PushVersion=3.1.1.
        /// </summary>
        public Version PushVersion { get; set; }

        public string PushDataUrl { get; set; }

        public string GetRequestUrl { get; set; }

        public string DeviceCmdUrl { get; set; }

        public string RTStatusUrl { get; set; }

        public string RTLogUrl { get; set; }

        public string BGDataUrl { get; set; }

        public string PhotoUrl { get; set; }

        public int ErrorDelay { get; set; }

        public int RequestDelay { get; set; }

        public int Delay { get; set; }

        public IEnumerable<string> TransTimes { get; set; }

        public int TransInterval { get; set; }

        public IEnumerable<string> TransTables { get; set; }

        public bool Realtime { get; set; }

        public string SessionID { get; set; }

        /// <summary>
        /// HTTP connection timeout, the default is 10 seconds (device does not support setting)
        /// </summary>
        public int TimeoutSec { get; set; }

        /// <summary>
        /// True suppresses the registry and RegistryCode lines in ToString.
        /// </summary>
        public bool IsDownloadConfig { get; set; }

        /// <summary>
        /// ToString changes the object: each default it applies is stored back into its property,
        /// so later reads and later calls see the default.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            //registry	OK            
            if (!IsDownloadConfig)
            {
                sb.AppendFormat("{0}={1}\n", "registry", "OK");

                // RegistryCode	RegistryCode			            
                if (Code.HasVal())
                    sb.AppendFormat("{0}={1}\n", "RegistryCode", Code.Trim());
            }

            //ServerVersion	3.1.1
            sb.Append("ServerVersion=3.1.1\n");

            //ServerName	ADMS			
            sb.Append("ServerName=ADMS\n");

            // PushVersion	3.1.1			
            if (PushVersion.HasVal())
                sb.AppendFormat($"{nameof(PushVersion)}={PushVersion.ToString()}\n");

            if (PushDataUrl.HasVal())
                sb.AppendFormat($"{nameof(PushDataUrl)}={PushDataUrl.Trim()}\n");

            if (GetRequestUrl.HasVal())
                sb.AppendFormat($"{nameof(GetRequestUrl)}={GetRequestUrl.Trim()}\n");

            if (DeviceCmdUrl.HasVal())
                sb.AppendFormat($"{nameof(DeviceCmdUrl)}={DeviceCmdUrl.Trim()}\n");

            if (RTStatusUrl.HasVal())
                sb.AppendFormat($"{nameof(RTStatusUrl)}={RTStatusUrl.Trim()}\n");

            if (RTLogUrl.HasVal())
                sb.AppendFormat($"{nameof(RTLogUrl)}={RTLogUrl.Trim()}\n");

            if (BGDataUrl.HasVal())
                sb.AppendFormat($"{nameof(BGDataUrl)}={BGDataUrl.Trim()}\n");

            if (PhotoUrl.HasVal())
                sb.AppendFormat($"{nameof(PhotoUrl)}={PhotoUrl.Trim()}\n");

            // An ErrorDelay of 0 or less becomes 60, e.g. -1 is sent and stored as 60;
            // RequestDelay below becomes 5 in the same way.
            if (ErrorDelay <= 0)
                ErrorDelay = 60;
            // ErrorDelay	60			
            sb.AppendFormat($"{nameof(ErrorDelay)}={ErrorDelay}\n");

            if (RequestDelay <= 0)
                RequestDelay = 5;
            //RequestDelay	5			
            sb.AppendFormat($"{nameof(RequestDelay)}={RequestDelay}\n");

            //Delay	30	
            if (Delay.IsEmpty())
                Delay = 30;
            // Whatever IsEmpty decides for Delay and TransInterval, their fallbacks are 30 and 1,
            // and both lines are always written.
            sb.AppendFormat($"{nameof(Delay)}={Delay}\n");

            //TransTimes	00:00 14:00	
            if (TransTimes.IsEmpty())
                TransTimes = new List<string> { "00:00", "14:00" };
            // Times are joined with tab characters, not with semicolons as in BaseSetting301, so
            // the defaults give 00:00, a tab, then 14:00.
            sb.AppendFormat($"{nameof(TransTimes)}={string.Join("\t", TransTimes)}\n");

            //TransInterval	1
            if (TransInterval.IsEmpty())
                TransInterval = 1;
            sb.AppendFormat($"{nameof(TransInterval)}={TransInterval}\n");

            //TransTables	User Transaction		
            if (TransTables.IsEmpty())
                TransTables = new[] { "User", "Transaction" };
            // Tables are tab-joined too; the default list gives User, a tab, then Transaction,
            // rather than the space-separated User Transaction of BaseSetting301.
            sb.AppendFormat($"{nameof(TransTables)}={string.Join("\t", TransTables)}\n");

            //Realtime	1	
            sb.AppendFormat($"{nameof(Realtime)}={(Realtime ? "1" : "0")}\n");

            //SessionID	SessionID	
            if (SessionID.HasVal())
                sb.AppendFormat($"{nameof(SessionID)}={SessionID.Trim()}\n");

            // TimeoutSec is checked with HasVal and, unlike the delays, gets no default, so a
            // value that HasVal rejects drops the line.
            if (TimeoutSec.HasVal())
                sb.AppendFormat($"{nameof(TimeoutSec)}={TimeoutSec}\n");

            // There is no Trim here, so the text ends with a newline, unlike the trimmed output of
            // Setting and BaseSetting301.
            return sb.ToString();
        }
    }
}
