/*
 * Adapts one model of attendance terminal to the shared attendance service, in two directions. The
 * first group of methods turns server requests (clear, reboot, query users, logs or photos, push
 * user photos, ID cards or biometric templates, delete users) into CommandItem objects built from
 * typed command records; these methods send nothing themselves. The second group serves the
 * device's own calls: it answers the initial handshake with a settings block, hands out queued
 * commands as newline-separated text, records command results, and writes pushed attendance
 * records, photos and user data through the same IAttendanceHandle. The constructor registers this
 * instance on the handle, so the handle can reach the downstream side.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VelraTro.Model;
using VelraTro.Security.Model;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using VelraTro.Security.Hardware.ZKT.Commands;
using VelraTro.Security.Hardware.ZKT.Models;

namespace VelraTro.Security.Hardware.ZKT
{
    /// <summary>
    /// Service for terminals speaking protocol version 2.4.0; the same version string is echoed
    /// back to the device as ServerVer and PushProtVer in InitSettingAsync.
    /// </summary>
    [HardwareVersion("2.4.0")]
    public class ZKT240AttendanceService : AttendanceServiceBase
    {
        /// <summary>
        /// Kept so the downstream methods can read settings and command queues and persist incoming
        /// data; it is the same handle given to the base class.
        /// </summary>
        private readonly IAttendanceHandle _handle;
        private readonly ILogger _logger;

        /// <summary>
        /// The handle is both a dependency and a back-reference target: after construction,
        /// handle.DownstreamService points at this instance.
        /// </summary>
        public ZKT240AttendanceService(IAttendanceHandle handle, IServiceProvider provider, ILoggerFactory loggerFactory)
            : base(handle, provider, loggerFactory)
        {
            _handle = handle;
            _logger = loggerFactory.CreateLogger<ZKT240AttendanceService>();

            // Assigned last, once _handle and _logger are set, so the handle only ever receives a
            // fully built service.
            handle.DownstreamService = this;
        }

        #region IAttendanceHandle

        /// <summary>
        /// Text for this device is encoded as GB2312.
        /// </summary>
        public override Encoding Encoding
        {
            get
            {
                // On .NET Core the GB2312 code page is only available after
                // CodePagesEncodingProvider is registered, so GetEncoding would throw without this
                // call; it runs on every read of the property.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                return Encoding.GetEncoding("GB2312");
            }
        }

        /// <summary>
        /// Builds a clear command with table name "DATA" and pin 0, so it targets no single
        /// employee; no support check is made, unlike the query and update methods.
        /// </summary>
        public override Task<CommandItem> ClearDataAsync(CancellationToken cancellationToken = default)
        {
            const DeviceSupportDataType type = DeviceSupportDataType.Employee;
            const string tableName = "DATA";

            return Task.FromResult(new SimpleCommand
            {
                CmdId = SnowflakeHelper.GetId(),
                Type = CommandType.Clear,
                Name = tableName,
            }.ToCommandItem(DeviceModel, type, 0L, tableName, "清除全部数据"));
        }

        /// <summary>
        /// Reboot carries an empty command Name; the "DATA" table name and Employee type are passed
        /// only to fill the CommandItem fields.
        /// </summary>
        public override Task<CommandItem> RebootAsync(CancellationToken cancellationToken = default)
        {
            const DeviceSupportDataType type = DeviceSupportDataType.Employee;
            const string tableName = "DATA";

            return Task.FromResult(new SimpleCommand
            {
                CmdId = SnowflakeHelper.GetId(),
                Type = CommandType.Reboot,
                Name = string.Empty,
            }.ToCommandItem(DeviceModel, type, 0L, tableName, "重新启动客户端"));
        }

        /// <summary>
        /// The command keys on a string pin while the CommandItem keys on the numeric query.Pin.
        /// </summary>
        public override Task<CommandItem> QueryUserAsync(QueryEmployeeInfo query, CancellationToken cancellationToken = default)
        {
            const DeviceSupportDataType type = DeviceSupportDataType.Employee;

            // When the device model does not list employee data, this returns a completed task
            // holding null.
            if (!DeviceModel.SupportDataType.Contains(type)) { return Task.FromResult<CommandItem>(null); }

            if (query.HasVal())
            {
                // Pin selection shared by every per-user method: the numeric Pin is used as text
                // unless EmployeePin has a value. Example: Pin 42 with EmployeePin "A042" gives
                // "A042"; with EmployeePin empty it gives "42".
                var pin = query.Pin.ToString();
                if (query.EmployeePin.HasVal())
                {
                    pin = query.EmployeePin;
                }

                const string tableName = "USERINFO";

                return Task.FromResult(new Command<QueryUserInfoCommand>
                {
                    CmdId = SnowflakeHelper.GetId(),
                    Type = CommandType.Query,
                    DataRecord = new QueryUserInfoCommand { Pin = pin }
                }.ToCommandItem(DeviceModel, type, query.Pin, tableName, "查询设备上的员工信息"));
            }

            // A null or empty query yields a completed task holding null, so callers must check
            // for null rather than expect an exception.
            return Task.FromResult<CommandItem>(null);
        }

        /// <summary>
        /// Fetches attendance records from the device for a time window; both ends of the range
        /// must have values.
        /// </summary>
        public override Task<CommandItem> QueryAttendLogAsync(DateTimeRange range, CancellationToken cancellationToken = default)
        {
            const DeviceSupportDataType type = DeviceSupportDataType.Employee;

            if (!DeviceModel.SupportDataType.Contains(type)) { return Task.FromResult<CommandItem>(null); }

            // A missing range or a missing Min or Max falls through to the null result below; the
            // order of Min and Max is not checked here.
            if (!(range is null) && range.Min.HasVal() && range.Max.HasVal())
            {
                const string tableName = "ATTLOG";

                return Task.FromResult(new Command<QueryAttendLogCommand>
                {
                    CmdId = SnowflakeHelper.GetId(),
                    Type = CommandType.Query,
                    DataRecord = new QueryAttendLogCommand { Min = range.Min, Max = range.Max }
                }.ToCommandItem(DeviceModel, type, 0L, tableName, "查询设备上的考勤记录"));
            }

            return Task.FromResult<CommandItem>(null);
        }

        /// <summary>
        /// Same shape as QueryAttendLogAsync but targets the attendance photo table, so both
        /// queries accept the same ranges.
        /// </summary>
        public override Task<CommandItem> QueryAttendPhotoAsync(DateTimeRange range, CancellationToken cancellationToken = default)
        {
            const DeviceSupportDataType type = DeviceSupportDataType.Employee;

            if (!DeviceModel.SupportDataType.Contains(type)) { return Task.FromResult<CommandItem>(null); }

            if (!(range is null) && range.Min.HasVal() && range.Max.HasVal())
            {
                const string tableName = "ATTPHOTO";

                return Task.FromResult(new Command<QueryAttendPhotoCommand>
                {
                    CmdId = SnowflakeHelper.GetId(),
                    Type = CommandType.Query,
                    DataRecord = new QueryAttendPhotoCommand { Min = range.Min, Max = range.Max }
                }.ToCommandItem(DeviceModel, type, 0L, tableName, "查询设备上的考勤照片"));
            }

            return Task.FromResult<CommandItem>(null);
        }

        /// <summary>
        /// Pushes an employee photo. It requires a positive Pin and a photo path; a zero or
        /// negative Pin returns null even when EmployeePin is set.
        /// </summary>
        public override Task<CommandItem> AddOrUpdateUserAsync(EmployeePhotoInfo item, CancellationToken cancellationToken = default)
        {
            const DeviceSupportDataType type = DeviceSupportDataType.Employee;

            if (!DeviceModel.SupportDataType.Contains(type)) { return Task.FromResult<CommandItem>(null); }

            if (item.HasVal() && item.Pin > 0 && item.PhotoPath.HasVal())
            {
                const string tableName = "USERPIC";

                var pin = item.Pin.ToString();
                if (item.EmployeePin.HasVal())
                {
                    pin = item.EmployeePin;
                }

                // Content holds the literal text "{FileBase64}", while the photo path and MD5 go
                // to ToCommandItem; the command record itself carries only the pin and file size.
                return Task.FromResult(new Command<UserPicCommand>
                {
                    CmdId = SnowflakeHelper.GetId(),
                    Type = CommandType.Update,
                    DataRecord = new UserPicCommand { Pin = pin, Size = item.FileSize, Content = "{FileBase64}" }
                }.ToCommandItem(DeviceModel, type, item.Pin, tableName, "更新或新增设备上的员工照片信息", item.PhotoPath, item.PhotoMd5));
            }

            return Task.FromResult<CommandItem>(null);
        }

        /// <summary>
        /// Pushes identity card details, and only for items whose IDCardType is IdCard and whose
        /// IDCard text is not blank; other card types return null.
        /// </summary>
        public override Task<CommandItem> AddOrUpdateUserAsync(EmployeeIDCardInfo item, CancellationToken cancellationToken = default)
        {
            const DeviceSupportDataType type = DeviceSupportDataType.IdCard;

            if (!DeviceModel.SupportDataType.Contains(type)) { return Task.FromResult<CommandItem>(null); }

            if (item.HasVal() && item.Pin > 0 && item.IDCardType == IDCardType.IdCard && !string.IsNullOrWhiteSpace(item.IDCard))
            {
                const string tableName = "IDCARD";

                var pin = item.Pin.ToString();
                if (item.EmployeePin.HasVal())
                {
                    pin = item.EmployeePin;
                }

                // Gender and Nation are sent as their enum integer values, Nation as text.
                // Birthday becomes eight digits in yyyyMMdd form, or an empty string when it has
                // no value.
                return Task.FromResult(new Command<IDCardCommand>
                {
                    CmdId = SnowflakeHelper.GetId(),
                    Type = CommandType.Update,
                    DataRecord = new IDCardCommand
                    {
                        Pin = pin,
                        IDNum = item.IDCard,
                        Name = item.Name,
                        Gender = (int)item.Gender,
                        Nation = ((int)item.Nation).ToString(),
                        Birthday = item.Birthday.HasVal() ? item.Birthday.ToString("yyyyMMdd") : string.Empty,
                        Address = item.Address,
                        Issuer = item.GrantOrg,
                    }
                }.ToCommandItem(DeviceModel, type, item.Pin, tableName, "更新或新增设备上的员工身份证信息"));
            }

            return Task.FromResult<CommandItem>(null);
        }

        /// <summary>
        /// The support check uses the data type derived from the biometric kind, so a device may
        /// accept one template kind and reject another; unsupported kinds give null.
        /// </summary>
        public override Task<CommandItem> AddOrUpdateUserAsync(EmployeeBioInfo item, CancellationToken cancellationToken = default)
        {
            var type = item.Type.ToSupportDataType();

            if (!DeviceModel.SupportDataType.Contains(type)) { return Task.FromResult<CommandItem>(null); }

            if (item.HasVal() && item.Pin > 0 && item.FilePath.HasVal())
            {
                const string tableName = "BIOPHOTO";

                var pin = item.Pin.ToString();
                if (item.EmployeePin.HasVal())
                {
                    pin = item.EmployeePin;
                }

                // Format is always "0" and Type passes the item's biometric kind through
                // unchanged; file content is handled as in the photo overload, with path and MD5
                // given to ToCommandItem.
                return Task.FromResult(new Command<BioPhotoCommand>
                {
                    CmdId = SnowflakeHelper.GetId(),
                    Type = CommandType.Update,
                    DataRecord = new BioPhotoCommand
                    {
                        Pin = pin,
                        Type = item.Type,
                        Size = item.FileSize,
                        Content = "{FileBase64}",
                        Format = "0",
                    }
                }.ToCommandItem(DeviceModel, type, item.Pin, tableName, "更新或新增设备上的员工生物特征信息", item.FilePath, item.FileMd5));
            }

            return Task.FromResult<CommandItem>(null);
        }

        /// <summary>
        /// Builds a delete for one user as key/value pairs, Table and PIN, instead of a typed
        /// record. There is no support check, and an empty query is not rejected.
        /// </summary>
        public override Task<CommandItem> DeleteUserAsync(QueryEmployeeInfo query, CancellationToken cancellationToken = default)
        {
            const DeviceSupportDataType type = DeviceSupportDataType.Employee;
            const string tableName = "USERINFO";

            var pin = query.Pin.ToString();
            if (query.EmployeePin.HasVal())
            {
                pin = query.EmployeePin;
            }

            return Task.FromResult(new Command<DictionaryCommand>
            {
                CmdId = SnowflakeHelper.GetId(),
                Type = CommandType.Delete,
                DataRecord = new DictionaryCommand
                {
                    { "Table", tableName },
                    { "PIN", pin }
                }
            }.ToCommandItem(DeviceModel, type, query.Pin, tableName, "删除设备上的员工信息"));
        }

        #endregion IAttendanceHandle

        #region DownstreamAttendanceService

        /// <summary>
        /// Answers the device's first contact. When the handle has no setting for this serial
        /// number the response is an empty string, and no settings block is sent.
        /// </summary>
        public async Task<string> InitSettingAsync(string sn, string options, string pushver, string language, string pushCommKey, CancellationToken cancellationToken = default)
        {
            var response = string.Empty;

            // 查询设备配置信息
            var setting = await _handle.GetSettingAsync(sn, cancellationToken);
            if (!(setting is null))
            {
                // The five stamp values are copied from the stored setting. They record how far
                // each data stream has already been received, so the device resumes from there
                // instead of resending everything.
                var configuration = new Setting
                {
                    AttLogStamp = setting.AttLogStamp,
                    OperLogStamp = setting.OperLogStamp,
                    AttPhotoStamp = setting.AttPhotoStamp,
                    BioDataStamp = setting.BioDataStamp,
                    IDCardStamp = setting.IDCardStamp,
                    ErrorDelay = 30,
                    Delay = 3,
                    TransTimes = new[] { "00:00", "14:00" },
                    TransInterval = 1,
                    TransFlag = new[] { "AttLog", "OpLog", "AttPhoto", "EnrollUser", "ChgUser", "EnrollFP", "ChgFP", "FPImag", "FACE", "UserPic", "WORKCODE", "BioPhoto" },
                    TimeZone = GetTimeZoneOffset(),
                    Realtime = 1,
                    Encrypt = 0,
                    ServerVer = new Version("2.4.0"),
                    PushProtVer = new Version("2.4.0"),
                    PushOptionsFlag = 1,
                    PushOptions = new[] { "FingerFunOn", "FaceFunOn" },
                    AttPhotoBase64 = 1,
                };

                // The reply body is produced by the Setting object itself, using the serial
                // number.
                response = configuration.ToString(sn);
            }

            return response;
        }

        /// <summary>
        /// Hands the device its pending commands for this serial number; only sn is used, not info.
        /// </summary>
        public async Task<string> GetRequest(string sn, string info, CancellationToken cancellationToken = default)
        {
            string response = string.Empty;

            // 根据 `SN` 查询队列指令
            var queue = await _handle.GetCommandItemListAsync(sn, cancellationToken);

            if (queue.HasVal())
            {
                // Each queued item goes in its string form, one per line; an empty or null queue
                // leaves the empty string, which means nothing to do.
                response = string.Join("\n", queue);
            }

            return response;
        }

        /// <summary>
        /// Reports each command result the device sends back to the handle, keyed by serial number,
        /// command Id and return code. The returned count is how many results the handle confirmed,
        /// not how many arrived: three results with one rejected gives 2.
        /// </summary>
        public async Task<int> DeviceCmdAsync(string sn, List<DeviceCmd> request, CancellationToken cancellationToken = default)
        {
            var result = 0;

            if (request.HasVal())
            {
                foreach (var item in request)
                {
                    if (await _handle.CheckCommandResultAsync(new CommandResult
                    {
                        Sn = sn,
                        Id = item.Id,
                        ReturnCode = item.Return,
                    }, cancellationToken))
                    {
                        result += 1;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Stores real-time punches and returns how many writes succeeded; stamp is not used.
        /// </summary>
        public async Task<int> AttLogAsync(string sn, string stamp, List<AttLog> logs, CancellationToken cancellationToken = default)
        {
            var result = 0;

            if (logs.HasVal())
            {
                AttendanceItem writeItem = null;

                foreach (var item in logs)
                {
                    // Records without a pin are skipped silently and do not count toward the
                    // result.
                    if (item.Pin.IsEmpty()) { continue; }

                    // Both Time and RecordTime take the device-reported punch time.
                    writeItem = new AttendanceItem
                    {
                        EmployeePin = item.Pin,
                        Status = item.Status,
                        Verify = item.Verify,
                        Workcode = item.Workcode,
                        Sn = sn,
                        Time = item.Time,
                        RecordTime = item.Time,
                        Type = AttendanceItemType.Real,
                    };
                    if (await _handle.WriteAsync(writeItem, cancellationToken))
                    {
                        result += 1;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The employee and time come from the photo's file name, not from separate fields. The
        /// name, minus its extension, is split on '-' with empty pieces dropped; the first piece
        /// must parse as yyyyMMddHHmmss and the second is the employee pin. Pieces after the second
        /// are ignored.
        /// </summary>
        public async Task<int> AttPhotoAsync(string sn, string stamp, AttPhoto photo, CancellationToken cancellationToken = default)
        {
            var parts = Path.GetFileNameWithoutExtension(photo.Pin).Split('-', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 1)
            {
                // Parsing uses a fixed culture, so the server's own locale cannot change how the
                // timestamp is read.
                var provider = new CultureInfo("zh-CN", true);

                if (DateTime.TryParseExact(parts[0], "yyyyMMddHHmmss", provider, DateTimeStyles.None, out DateTime time))
                {
                    var employeePin = parts[1];
                    // The time must be later than the earliest value SQL Server's datetime type
                    // can hold, and the pin must be non-empty; otherwise the photo is dropped and
                    // 0 is returned.
                    if (time > SqlDateTime.MinValue.Value && employeePin.HasVal())
                    {
                        var writeItem = new AttendanceItem
                        {
                            EmployeePin = employeePin,
                            Size = photo.Size,
                            FileData = photo.BinaryData,
                            FileName = photo.Pin,
                            Sn = sn,
                            Time = time,
                            RecordTime = time,
                            Type = AttendanceItemType.Photo,
                        };
                        if (await _handle.WriteAsync(writeItem, cancellationToken))
                        {
                            // One photo per call, so the result is 1 on a successful write and 0
                            // in every other case.
                            return 1;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Operation log entries are counted as received but not passed to the handle; a null list
        /// would throw on Count.
        /// </summary>
        public Task<int> OperLogAsync(string sn, string stamp, List<OperLog> opers) { return Task.FromResult(opers.Count()); }

        /// <summary>
        /// Stores user records pushed by the device and returns how many writes the handle
        /// accepted; users with an empty pin are skipped.
        /// </summary>
        public async Task<int> UserInfoAsync(string sn, string stamp, List<UserInfo> users, CancellationToken cancellationToken = default)
        {
            var result = 0;

            if (users.HasVal())
            {
                UpdateUserItemRequest createData = null;

                foreach (var item in users)
                {
                    if (item.Pin.IsEmpty()) { continue; }

                    // CardNo is converted to text; the serial number is attached so the write can
                    // be tied to the sending device.
                    createData = new UpdateUserItemRequest
                    {
                        EmployeePin = item.Pin,
                        Name = item.Name,
                        Privilege = item.Privilege,
                        Password = item.Password,
                        CardId = item.CardNo.ToString(),
                        Group = item.Group,
                        TZ = item.TZ,
                        Verify = item.Verify,
                        ViceCard = item.ViceCard,
                        Sn = sn,
                    };
                    if (await _handle.WriteAsync(createData, cancellationToken))
                    {
                        result += 1;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Like the lines below it, this reports every received entry as handled by returning the
        /// list count, without storing anything.
        /// </summary>
        public Task<int> FingerprintAsync(string sn, string stamp, List<Fingerprint> fingerprints, CancellationToken cancellationToken = default) { return Task.FromResult(fingerprints.Count()); }
        public Task<int> FaceInfoAsync(string sn, string stamp, List<Face> faces, CancellationToken cancellationToken = default) { return Task.FromResult(faces.Count()); }
        public Task<int> FingerVeinAsync(string sn, string stamp, List<FingerVein> infos, CancellationToken cancellationToken = default) { return Task.FromResult(infos.Count()); }
        public Task<int> UserPicInfoAsync(string sn, string stamp, List<UserPic> pics, CancellationToken cancellationToken = default) { return Task.FromResult(pics.Count()); }
        public Task<int> BioPhotoAsync(string sn, string stamp, List<BioPhoto> infos, CancellationToken cancellationToken = default) { return Task.FromResult(infos.Count()); }

        #endregion DownstreamAttendanceService
    }
}
