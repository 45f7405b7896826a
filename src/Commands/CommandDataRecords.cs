/*
 * Turns command records into the text lines sent to a device. Most classes here only declare
 * properties with Table and Column attributes, and CommandDataRecordBase.ToString reflects over
 * them to write the table name followed by tab-separated name=value pairs in Column Order, or the
 * table name and a JSON body for ICommandJsonDataRecord types. QueryCommand and DictionaryCommand
 * format their own text instead. Commands then joins the text of several commands into one
 * newline-separated block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using System.Text;
using VelraTro.Security.Hardware.ZKT.Abstractions;
using VelraTro.Security.Model;
using Newtonsoft.Json;

namespace VelraTro.Security.Hardware.ZKT.Commands
{
    /// <summary>
    /// Skips any command whose text is blank, so a list whose commands are all blank returns an
    /// empty string rather than OK; only a list with no items at all returns OK.
    /// </summary>
    public class Commands<TCommandItem> : List<TCommandItem> where TCommandItem : Command
    {
        public override string ToString()
        {
            var sbCmds = new StringBuilder();
            if (Count > 0)
            {
                foreach (var cmd in this)
                {
                    if (String.IsNullOrWhiteSpace(cmd.ToString())) continue;

                    sbCmds.Append(cmd);
                    sbCmds.Append('\n');
                }
            }
            else
            {
                sbCmds.Append("OK");
            }
            return sbCmds.ToString().Trim();
        }
    }

    /// <summary>
    /// Written as identitycard followed by pairs in Order 0 to 16 with underscore column names;
    /// Gender is an int and therefore always written, even as 0, while null strings are dropped.
    /// </summary>
    [Table("identitycard")]
    public class IdentityCardCommand : CommandDataRecordBase
    {
        [Column("pin", Order = 0)]
        public String Pin { get; set; }

        [Column("SN_Num", Order = 1)]
        public String SNNum { get; set; }

        [Column("ID_Num", Order = 2)]
        public String IDNum { get; set; }

        [Column("DN_Num", Order = 3)]
        public String DNNum { get; set; }

        [Column("Name", Order = 4)]
        public String Name { get; set; }

        [Column("Gender", Order = 5)]
        public Int32 Gender { get; set; }

        [Column("Nation", Order = 6)]
        public String Nation { get; set; }

        [Column("Birthday", Order = 7)]
        public String Birthday { get; set; }

        [Column("Valid_Info", Order = 8)]
        public String ValidInfo { get; set; }

        [Column("Address", Order = 9)]
        public String Address { get; set; }

        [Column("Additional_Info", Order = 10)]
        public String AdditionalInfo { get; set; }

        [Column("Issuer", Order = 11)]
        public String Issuer { get; set; }

        [Column("Photo", Order = 12)]
        public String Photo { get; set; }

        [Column("FP_Template1", Order = 13)]
        public String FPTemplate1 { get; set; }

        [Column("FP_Template2", Order = 14)]
        public String FPTemplate2 { get; set; }

        [Column("Reserve", Order = 15)]
        public String Reserve { get; set; }

        [Column("Notice", Order = 16)]
        public String Notice { get; set; }
    }

    /// <summary>
    /// Formats its own text rather than going through CommandDataRecordBase: comma-separated
    /// tablename, fielddesc and filter entries, with * standing in for a blank FieldDesc or absent
    /// filters. Example: Table user, FieldDesc null and Filters {Pin: 1} give
    /// tablename=user,fielddesc=*,filter=Pin=1.
    /// </summary>
    public class QueryCommand : ICommandDataRecord
    {
        private const String KEY_VALUE_FORMAT = "{0}={1}";

        public String Table { get; set; }

        [Column("fielddesc")]
        public String FieldDesc { get; set; } = "*";

        [Column("filter")]
        public IDictionary<String, Object> Filters { get; set; }

        public override String ToString()
        {
            // Table is the one required entry; a blank value throws before any text is built.
            if (String.IsNullOrWhiteSpace(Table)) throw new ArgumentNullException(nameof(Table));

            IList<String> list = new List<String>();
            list.Add(String.Format(KEY_VALUE_FORMAT, "tablename", Table));
            if (String.IsNullOrWhiteSpace(FieldDesc))
            {
                list.Add(String.Format(KEY_VALUE_FORMAT, "fielddesc", "*"));
            }
            else
            {
                list.Add(String.Format(KEY_VALUE_FORMAT, "fielddesc", FieldDesc));
            }
            if (Filters.HasVal())
            {
                // Each filter becomes key=value, and several filters are tab-separated inside the
                // single filter entry, so Pin=1 and Group=2 give filter=Pin=1, a tab, then
                // Group=2.
                list.Add(String.Format(KEY_VALUE_FORMAT, "filter", String.Join('\t', Filters.Select(item => String.Format(KEY_VALUE_FORMAT, item.Key, item.Value)))));
            }
            else
            {
                list.Add(String.Format(KEY_VALUE_FORMAT, "filter", "*"));
            }
            return String.Join(',', list);
        }
    }

    /// <summary>
    /// Each TimeN value is an integer; Time1 defaults to 2359 and Time2 and Time3 default to 0,
    /// which the text still carries.
    /// </summary>
    [Table("timezone")]
    public class TimeZoneCommand : CommandDataRecordBase
    {
        /// <summary>
        /// Order lays the pairs out as TimezoneId, then three slots per day from Sunday to
        /// Saturday, then three slots for each of three holiday groups; Id is written even when 0.
        /// </summary>
        [Column("TimezoneId", Order = 0)]
        public Int32 Id { get; set; }

        [Column("SunTime1", Order = 1)]
        public Int32 SunTime1 { get; set; } = 2359;

        [Column("SunTime2", Order = 2)]
        public Int32 SunTime2 { get; set; }

        [Column("SunTime3", Order = 3)]
        public Int32 SunTime3 { get; set; }

        [Column("MonTime1", Order = 4)]
        public Int32 MonTime1 { get; set; } = 2359;

        [Column("MonTime2", Order = 5)]
        public Int32 MonTime2 { get; set; }

        [Column("MonTime3", Order = 6)]
        public Int32 MonTime3 { get; set; }

        [Column("TueTime1", Order = 7)]
        public Int32 TueTime1 { get; set; } = 2359;

        [Column("TueTime2", Order = 8)]
        public Int32 TueTime2 { get; set; }

        [Column("TueTime3", Order = 9)]
        public Int32 TueTime3 { get; set; }

        [Column("WedTime1", Order = 10)]
        public Int32 WedTime1 { get; set; } = 2359;

        [Column("WedTime2", Order = 11)]
        public Int32 WedTime2 { get; set; }

        [Column("WedTime3", Order = 12)]
        public Int32 WedTime3 { get; set; }

        [Column("ThuTime1", Order = 13)]
        public Int32 ThuTime1 { get; set; } = 2359;

        [Column("ThuTime2", Order = 14)]
        public Int32 ThuTime2 { get; set; }

        [Column("ThuTime3", Order = 14)]
        public Int32 ThuTime3 { get; set; }

        [Column("FriTime1", Order = 15)]
        public Int32 FriTime1 { get; set; } = 2359;

        [Column("FriTime2", Order = 16)]
        public Int32 FriTime2 { get; set; }

        [Column("FriTime3", Order = 17)]
        public Int32 FriTime3 { get; set; }

        [Column("SatTime1", Order = 18)]
        public Int32 SatTime1 { get; set; } = 2359;

        [Column("SatTime2", Order = 19)]
        public Int32 SatTime2 { get; set; }

        [Column("SatTime3", Order = 20)]
        public Int32 SatTime3 { get; set; }

        [Column("Hol1Time1", Order = 21)]
        public Int32 Hol1Time1 { get; set; } = 2359;

        [Column("Hol1Time2", Order = 22)]
        public Int32 Hol1Time2 { get; set; }

        [Column("Hol1Time3", Order = 23)]
        public Int32 Hol1Time3 { get; set; }

        [Column("Hol2Time1", Order = 24)]
        public Int32 Hol2Time1 { get; set; } = 2359;

        [Column("Hol2Time2", Order = 25)]
        public Int32 Hol2Time2 { get; set; }

        [Column("Hol2Time3", Order = 26)]
        public Int32 Hol2Time3 { get; set; }

        [Column("Hol3Time1", Order = 27)]
        public Int32 Hol3Time1 { get; set; } = 2359;

        [Column("Hol3Time2", Order = 28)]
        public Int32 Hol3Time2 { get; set; }

        [Column("Hol3Time3", Order = 29)]
        public Int32 Hol3Time3 { get; set; }
    }

    [Table("userauthorize")]
    public class UserAuthorizeCommand : CommandDataRecordBase
    {
        /// <summary>
        /// With the defaults the text is userauthorize followed by Pin, AuthorizeTimezoneId=1 and
        /// AuthorizeDoorId=15, tab-separated, since ints are never skipped; a null Pin is left out.
        /// </summary>
        [Column("Pin", Order = 0)]
        public String Pin { get; set; }

        [Column("AuthorizeTimezoneId", Order = 1)]
        public Int32 AuthorizeTimezoneId { get; set; } = 1;

        [Column("AuthorizeDoorId", Order = 2)]
        public Int32 AuthorizeDoorId { get; set; } = 15;

    }

    [Table("user")]
    public class UserCommand : CommandDataRecordBase
    {
        /// <summary>
        /// Declaration order differs from Order, which puts CardNo first. Example: Pin 5 with
        /// everything else default gives user CardNo=0, Pin=5, Group=0, StartTime=0, EndTime=0,
        /// SuperAuthorize=0, Disable=0, tab-separated; the null Password and Name are dropped.
        /// </summary>
        [Column("Pin", Order = 1)]
        public String Pin { get; set; }

        [Column("Name", Order = 6)]
        public String Name { get; set; }

        [Column("SuperAuthorize", Order = 7)]
        public Int32 SuperAuthorize { get; set; }

        [Column("Disable", Order = 8)]
        public Int32 Disable { get; set; }

        [Column("Password", Order = 2)]
        public String Password { get; set; }

        [Column("CardNo", Order = 0)]
        public Int64 CardNo { get; set; }

        [Column("Group", Order = 3)]
        public Int32 Group { get; set; }

        [Column("StartTime", Order = 4)]
        public Int64 StartTime { get; set; }

        [Column("EndTime", Order = 5)]
        public Int64 EndTime { get; set; }
    }


    /// <summary>
    /// Only Pin carries a Column attribute, whose unset Order is -1; the other properties have no
    /// Order at all, which sorts before -1, so Type, Format, Size, Content and Url are written
    /// before PIN.
    /// </summary>
    [Table("BIOPHOTO")]
    public class BioPhotoCommand : CommandDataRecordBase
    {
        [Column("PIN")]
        public String Pin { get; set; }

        /// <summary>
        /// Written as the enum's integer value by the base formatter.
        /// </summary>
        public BiometricType Type { get; set; }

        public String Format { get; set; } = "0";

        public Int32 Size { get; set; }

        public String Content { get; set; }

        public String Url { get; set; }
    }

    public abstract class CommandDataRecordBase : ICommandDataRecord
    {
        private const BindingFlags flags = BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty;
        /// <summary>
        /// Each pair ends in a tab; the final Trim removes the last one.
        /// </summary>
        protected const String KEY_VALUE_FORMAT = "{0}={1}\t";

        public override string ToString()
        {
            var sb = new StringBuilder();
            var type = GetType();
            // Properties marked CommandIgnore are excluded, and the rest are sorted by Column
            // Order: properties with no Column sort first, then a Column without Order (value -1),
            // then explicit orders; equal keys keep the order reflection returned them in.
            var properties = type.GetProperties(flags).Where(p => !p.IsDefined(typeof(CommandIgnoreAttribute))).OrderBy(p => p.GetCustomAttribute<ColumnAttribute>(true)?.Order).ToArray();

            String tableName = type.Name;
            var tableAttrib = type.GetCustomAttribute<TableAttribute>(true);
            // The attribute lookup includes inherited attributes, so a subclass without its own
            // Table attribute uses its base's name; with none at all, the class name is used.
            if (tableAttrib != null) tableName = tableAttrib.Name;
            sb.Append(tableName);
            sb.Append(' ');

            // JSON records skip the per-property loop and write the whole object through Json.NET
            // after the table name, so Column and CommandIgnore have no effect on them.
            if (this is ICommandJsonDataRecord)
            {
                sb.Append(JsonConvert.SerializeObject(this));
            }
            else
            {
                Object val = null;
                String name, value;
                foreach (var p in properties)
                {
                    name = p.Name;
                    var clms = p.GetCustomAttribute<ColumnAttribute>(true);
                    if (clms != null) name = clms.Name;

                    val = p.GetValue(this);
                    // val is an object, so comparing it with default is only a null check: boxed
                    // zeros and false are still written.
                    if (val == null || val == default) continue;

                    // Enum values are unboxed to Int32 and written as numbers; values whose text
                    // is blank are skipped.
                    value = ((p.PropertyType.IsEnum) ? (Int32)val : val).ToString();
                    if (String.IsNullOrWhiteSpace(value)) continue;

                    sb.AppendFormat(KEY_VALUE_FORMAT, name, value);
                }
            }
            // Trim also removes the space after the table name when no pair was written, leaving
            // just the name.
            return sb.ToString().Trim();
        }
    }

    /// <summary>
    /// Writes keys and values in the dictionary's enumeration order as tab-separated key=value
    /// pairs, prefixed by the table name taken from a Table or TableName key. Example: {Table:
    /// user, Pin: 1, Name: blank} gives user Pin=1. An empty dictionary yields an empty string.
    /// </summary>
    public class DictionaryCommand : Dictionary<String, Object>, ICommandDataRecord
    {
        public override String ToString()
        {
            if (Count > 0)
            {
                var sb = new StringBuilder();
                var tableName = String.Empty;
                foreach (var kv in this)
                {
                    // The table key is matched case-insensitively and never written as a pair; if
                    // both Table and TableName are present, the one enumerated last wins.
                    if (kv.Key.Equals("Table", StringComparison.OrdinalIgnoreCase) || kv.Key.Equals("TableName", StringComparison.OrdinalIgnoreCase))
                    {
                        tableName = kv.Value?.ToString();
                        continue;
                    }

                    if (String.IsNullOrWhiteSpace(kv.Value?.ToString())) continue;

                    sb.Append(kv.Key);
                    sb.Append('=');
                    sb.Append(kv.Value);
                    sb.Append('\t');
                }

                if (!String.IsNullOrWhiteSpace(tableName)) return $"{tableName} {sb.ToString().Trim()}";
                return sb.ToString().Trim();
            }
            else
            {
                return String.Empty;
            }
        }
    }

    /// <summary>
    /// None of the Column attributes set Order, so Size and Valid, which have no Column, are
    /// written first, followed by PIN, FID and TMP in reflection order.
    /// </summary>
    [Table("BIOPHOTO")]
    public class FaceCommand : CommandDataRecordBase
    {
        // 人员的 PIN
        [Column("PIN")]
        public Int64 Pin { get; set; }

        // 照片索引号
        [Column("FID")]
        public Int32 FaceId { get; set; }

        /// <summary>
        /// Size is derived, not stored: the length of Template, or 0 when Template is blank; a
        /// 4-character template gives Size=4.
        /// </summary>
        public Int32 Size
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Template)) return 0;
                return Template.Length;
            }
        }

        public Int32 Valid { get; set; }

        // 照片内容
        [Column("TMP")]
        public String Template { get; set; }
    }


    /// <summary>
    /// Same fields as IdentityCardCommand, but written under IDCARD with column names that have no
    /// underscores.
    /// </summary>
    [Table("IDCARD")]
    public class IDCardCommand : CommandDataRecordBase
    {
        [Column("PIN", Order = 0)]
        public String Pin { get; set; }

        [Column("SNNum", Order = 1)]
        public String SNNum { get; set; }

        [Column("IDNum", Order = 2)]
        public String IDNum { get; set; }

        [Column("DNNum", Order = 3)]
        public String DNNum { get; set; }

        [Column("Name", Order = 4)]
        public String Name { get; set; }

        [Column("Gender", Order = 5)]
        public Int32 Gender { get; set; }

        [Column("Nation", Order = 6)]
        public String Nation { get; set; }

        [Column("Birthday", Order = 7)]
        public String Birthday { get; set; }

        [Column("ValidInfo", Order = 8)]
        public String ValidInfo { get; set; }

        [Column("Address", Order = 9)]
        public String Address { get; set; }

        [Column("AdditionalInfo", Order = 10)]
        public String AdditionalInfo { get; set; }

        [Column("Issuer", Order = 11)]
        public String Issuer { get; set; }

        [Column("Photo", Order = 12)]
        public String Photo { get; set; }

        [Column("FPTemplate1", Order = 13)]
        public String FPTemplate1 { get; set; }

        [Column("FPTemplate2", Order = 14)]
        public String FPTemplate2 { get; set; }

        [Column("Reserve", Order = 15)]
        public String Reserve { get; set; }

        [Column("Notice", Order = 16)]
        public String Notice { get; set; }
    }


    /// <summary>
    /// Min and Max are hidden from the text and reach it through the StartTime and EndTime strings,
    /// which have no Column and so keep their property names.
    /// </summary>
    [Table("ATTLOG")]
    public class QueryAttendLogCommand : CommandDataRecordBase
    {
        [CommandIgnore]
        public DateTime Min { get; set; }

        public String StartTime
        {
            get
            {
                // An unset Min formats as the year-0001 minimum date, and the string is never
                // blank, so StartTime is always written.
                return Min.ToString("yyyy-MM-dd HH:mm:ss");
            }
            set
            {
                // Blank input leaves Min unchanged; other text is parsed by Convert.ToDateTime,
                // which throws FormatException when it cannot be parsed.
                if (!String.IsNullOrWhiteSpace(value))
                {
                    Min = Convert.ToDateTime(value);
                }
            }
        }

        [CommandIgnore]
        public DateTime Max { get; set; }

        public String EndTime
        {
            get
            {
                return Max.ToString("yyyy-MM-dd HH:mm:ss");
            }
            set
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    Max = Convert.ToDateTime(value);
                }
            }
        }
    }

    /// <summary>
    /// Same start and end handling as QueryAttendLogCommand, written under ATTPHOTO.
    /// </summary>
    [Table("ATTPHOTO")]
    public class QueryAttendPhotoCommand : CommandDataRecordBase
    {
        [CommandIgnore]
        public DateTime Min { get; set; }

        public String StartTime
        {
            get
            {
                return Min.ToString("yyyy-MM-dd HH:mm:ss");
            }
            set
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    Min = Convert.ToDateTime(value);
                }
            }
        }

        [CommandIgnore]
        public DateTime Max { get; set; }

        public String EndTime
        {
            get
            {
                return Max.ToString("yyyy-MM-dd HH:mm:ss");
            }
            set
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    Max = Convert.ToDateTime(value);
                }
            }
        }
    }

    [Table("USERINFO")]
    public class QueryUserInfoCommand : CommandDataRecordBase
    {
        [Column("PIN")]
        public String Pin { get; set; }
    }

    /// <summary>
    /// Written under USERINFO; Name, Card, TZ, Verify and ViceCard have no Column, so they sort
    /// ahead of PIN, Pri, Passwd and Grp.
    /// </summary>
    [Table("USERINFO")]
    public class UserInfoCommand : CommandDataRecordBase, IUserInfo, IHardwareEntity
    {
        [Column("PIN")]
        public String Pin { get; set; }

        public String Name { get; set; }

        [Column("Pri")]
        public Int32 Privilege { get; set; }

        [Column("Passwd")]
        public String Password { get; set; }

        /// <summary>
        /// CardNo is excluded from the text; it reaches the output only through Card.
        /// </summary>
        [CommandIgnore]
        public Int64 CardNo { get; set; }

        /// <summary>
        /// Card is computed lazily from CardNo and cached, and rebuilt once CardNo has changed.
        /// </summary>
        public String Card
        {
            get
            {
                var card = _card;
                // The field is copied to a local first so that DecryptCard, which takes a ref
                // argument, cannot change the cached value during this comparison.
                if (String.IsNullOrWhiteSpace(card) || Helper.DecryptCard(ref card) != CardNo)
                {
                    _card = Helper.EncryptCard(CardNo);
                }
                return _card;
            }
            set
            {
                if (String.IsNullOrWhiteSpace(value)) return;

                _card = value;
                // Here the field itself is passed by ref, so anything DecryptCard writes back
                // stays in _card; a blank value is ignored and leaves both Card and CardNo as they
                // were.
                CardNo = Helper.DecryptCard(ref _card);
            }
        }

        [Column("Grp")]
        public String Group { get; set; }

        public String TZ { get; set; }

        public Int32 Verify { get; set; }

        public String ViceCard { get; set; }

        private String _card = String.Empty;

    }

    /// <summary>
    /// Size is an ordinary property and is not derived from Content, so the caller must set it;
    /// only Pin has a Column.
    /// </summary>
    [Table("USERPIC")] // UserPic
    public class UserPicCommand : CommandDataRecordBase
    {
        [Column("PIN")]
        public String Pin { get; set; }

        public Int32 Size { get; set; }

        public String Content { get; set; }
    }
}
