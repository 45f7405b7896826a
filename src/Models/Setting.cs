/*
 * Holds option values and renders them with ToString(sn) as Name=value lines after a GET OPTION
 * FROM:sn header. Nullable stamps become numbers through Helper.GetTime, each array uses a
 * separator chosen for its field, and the final text is trimmed.
 */
using System;
using System.Text;
using VelraTro.Security.Abstractions;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.ZKT.Models
{
    public class Setting : IHardwareEntity
    {
        public DateTime? AttLogStamp { get; set; }

        public DateTime? OperLogStamp { get; set; }

        public DateTime? AttPhotoStamp { get; set; }

        public DateTime? BioDataStamp { get; set; }

        public DateTime? IDCardStamp { get; set; }

        public int ErrorDelay { get; set; }

        public int Delay { get; set; }

        public string[] TransTimes { get; set; }

        public int TransInterval { get; set; }

        public string[] TransFlag { get; set; }

        public int TimeZone { get; set; }

        public int Realtime { get; set; }

        public int Encrypt { get; set; }

        public string EncryptFlag { get; set; }

        /// <summary>
        /// ADMS server version
        /// </summary>
        public Version ServerVer { get; set; }

        /// <summary>
        /// communication protocol
        /// </summary>
        public Version PushProtVer { get; set; }

        /// <summary>
        /// Parameter for PUSH function
        /// </summary>
        public int PushOptionsFlag { get; set; }

        /// <summary>
        /// PUSH function options
        /// </summary>
        public string[] PushOptions { get; set; }

        /// <summary>
        /// Whether Base64 encoding is enabled for uploaded photos
        /// </summary>
        public int AttPhotoBase64 { get; set; }

        /// <summary>
        /// This is an overload taking sn, not an override, so the parameterless ToString still
        /// returns the type name.
        /// </summary>
        public string ToString(string sn)
        {
            var sb = new StringBuilder();

            sb.AppendFormat($"GET OPTION FROM:{sn}\n");

            // A null stamp is sent as 0 instead of going through Helper.GetTime, e.g.
            // ATTLOGStamp=0 when AttLogStamp is unset.
            var temp = AttLogStamp.HasValue ? Helper.GetTime(AttLogStamp.Value) : 0L;
            sb.AppendFormat($"ATTLOGStamp={temp}\n");

            temp = OperLogStamp.HasValue ? Helper.GetTime(OperLogStamp.Value) : 0L;
            sb.AppendFormat($"OPERLOGStamp={temp}\n");

            temp = AttPhotoStamp.HasValue ? Helper.GetTime(AttPhotoStamp.Value) : 0L;
            sb.AppendFormat($"ATTPHOTOStamp={temp}\n");

            temp = BioDataStamp.HasValue ? Helper.GetTime(BioDataStamp.Value) : 0L;
            sb.AppendFormat($"BIODATAStamp={temp}\n");

            temp = IDCardStamp.HasValue ? Helper.GetTime(IDCardStamp.Value) : 0L;
            sb.AppendFormat($"IDCARDStamp={temp}\n");

            // ErrorDelay, Delay, TransInterval, TimeZone, Realtime and Encrypt are always written,
            // even when they are 0.
            sb.AppendFormat($"ErrorDelay={ErrorDelay}\n");

            sb.AppendFormat($"Delay={Delay}\n");

            // TransTimes is semicolon-joined and left out when null or empty, e.g. 00:00 and 14:00
            // give TransTimes=00:00;14:00.
            if (null != TransTimes && 0 != TransTimes.Length)
                sb.AppendFormat($"TransTimes={string.Join(";", TransTimes)}\n");

            sb.AppendFormat($"TransInterval={TransInterval}\n");

            // TransFlag gets a fixed TransData prefix and tab separators, e.g. A and B give
            // TransFlag=TransData A, then a tab, then B.
            if (null != TransFlag && 0 != TransFlag.Length)
                sb.AppendFormat($"TransFlag=TransData {string.Join("\t", TransFlag)}\n");

            sb.AppendFormat($"TimeZone={TimeZone}\n");

            sb.AppendFormat($"Realtime={Realtime}\n");

            sb.AppendFormat($"Encrypt={Encrypt}\n");

            // EncryptFlag appears only when Encrypt is positive.
            if (Encrypt > 0)
                sb.AppendFormat($"EncryptFlag={EncryptFlag}\n");

            // A null Version interpolates as an empty string, giving ServerVer= with no value; the
            // same holds for PushProtVer.
            sb.AppendFormat($"ServerVer={ServerVer}\n");

            sb.AppendFormat($"PushProtVer={PushProtVer}\n");

            sb.AppendFormat($"PushOptionsFlag={PushOptionsFlag}\n");

            // PushOptions is comma-joined without a null check, so it needs a value: string.Join
            // throws ArgumentNullException on a null array.
            sb.AppendFormat($"PushOptions={string.Join(",", PushOptions)}\n");

            sb.AppendFormat($"ATTPHOTOBase64={AttPhotoBase64}\n");

            return sb.ToString().Trim();
        }
    }
}
