/*
 * Builds commands for a ZKT attendance terminal and answers the terminal's push-protocol calls.
 * Each command builder wraps a request in a typed command with a new id and converts it with
 * ToCommandItem against DeviceModel. Most builders return null when the model lacks the Person
 * data type. GetRequest collects queued command strings from the handle, swaps each leading
 * "C:<id>:" for a random id stored in the cache, and puts a time-zone command first the first time
 * a serial is seen. DeviceCmdAsync maps the returned ids back through the same cache, and uploaded
 * events and transactions are written as Real attendance records.
 */
using VelraTro.Common;
using VelraTro.Model;
using VelraTro.Security.Hardware.ZKT.Commands;
using VelraTro.Security.Hardware.ZKT.Models;
using VelraTro.Security.Model;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Security.Hardware.ZKT
{
    [HardwareVersion("3.0.1")]
    public class ZKT301AttendanceService : AttendanceServiceBase
    {
        /// <summary>
        /// Static, so it is shared by every instance in the process, and its keys ignore case. It
        /// records serials that have already been sent the time-zone command, and nothing here
        /// removes entries, so each serial gets that command once per process lifetime.
        /// </summary>
        private static ConcurrentDictionary<string, bool> devices = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        private readonly IAttendanceHandle _handle = null;
        private readonly Microsoft.Extensions.Caching.ICache _cache = null;
        private readonly ILogger _logger = null;

        /// <summary>
        /// ctor
        /// </summary>
        public ZKT301AttendanceService(IAttendanceHandle handle, IServiceProvider provider, ILoggerFactory loggerFactory)
            : base(handle, provider, loggerFactory)
        {
            _handle = handle;
            // Holds the mapping from the short ids sent to devices back to the original command
            // ids; GetRequiredService throws if no ICache is registered.
            _cache = provider.GetRequiredService<Microsoft.Extensions.Caching.ICache>();
            _logger = loggerFactory.CreateLogger<ZKT301AttendanceService>();

            // Links the handle back to this instance, so the two reference each other.
            handle.DownstreamService = this;
        }

        public override Encoding Encoding
        {
            get
            {
                // On .NET Core, code-page encodings such as GB2312 are only available once
                // CodePagesEncodingProvider is registered; without this call GetEncoding throws.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                return Encoding.GetEncoding("GB2312");
            }
        }

        /// <summary>
        /// Always starts with the person update, then adds either an update or a query for
        /// fingerprints and for faces. For example, if the employee was modified at 10:00 and the
        /// newest fingerprint at 10:05, the template is sent; if the newest is 09:00, a query for
        /// the device's templates is sent instead. Builders that return null are skipped, so the
        /// list can be empty.
        /// </summary>
        public override async Task<IEnumerable<CommandItem>> AddOrUpdateUserAsync(Employees item, CancellationToken cancellationToken = default)
        {
            IList<CommandItem> commands = new List<CommandItem>();
            CommandItem commandItem = await AddOrUpdatePersonAsync(item);
            if (commandItem != null)
            { commands.Add(commandItem); }

            DateTime? fingerPrintLastModifyTime = null;
            bool queryFingerPrint = false;
            if (item.FingerPrints.HasVal())
            {
                fingerPrintLastModifyTime = item.FingerPrints.Select(x => x.LastModifyTime).Max();
                // When Max yields no value, the employee's own time is used, the comparison is
                // false, and a query is sent.
                if (fingerPrintLastModifyTime.GetValueOrDefault(item.LastModifyTime) > item.LastModifyTime)
                {
                    commandItem = await AddOrUpdatePersonTemplateAsync(item);
                    if (commandItem != null)
                    { commands.Add(commandItem); }
                    queryFingerPrint = false;
                }
                else
                {
                    queryFingerPrint = true;
                }
            }
            else
            {
                queryFingerPrint = true;
            }
            if (queryFingerPrint)
            {
                commandItem = await QueryPersonTemplateAsync(new QueryEmployeeInfo
                {
                    Pin = item.Pin
                });
                if (commandItem != null)
                { commands.Add(commandItem); }
            }

            DateTime? faceLastModifyTime = null;
            bool queryFace = false;
            if (item.Faces.HasVal())
            {
                faceLastModifyTime = item.Faces.Select(x => x.LastModifyTime).Max();
                // A null maximum makes this lifted comparison false, so the face query branch is
                // taken.
                if (faceLastModifyTime > item.LastModifyTime)
                {
                    commandItem = await AddOrUpdateFaceAsync(item);
                    if (commandItem != null)
                    { commands.Add(commandItem); }
                    queryFace = false;
                }
                else
                {
                    queryFace = true;
                }
            }
            else
            {
                queryFace = true;
            }
            if (queryFace)
            {
                commandItem = await QueryFaceAsync(new QueryEmployeeInfo
                {
                    Pin = item.Pin
                });
                if (commandItem != null)
                { commands.Add(commandItem); }
            }

            return commands;
        }

        /// <summary>
        /// Deletes one user row from the device. A non-empty EmployeePin replaces the numeric Pin
        /// in the command, the same rule GetDevicePin applies. Unlike the query builders, this does
        /// not check SupportDataType.
        /// </summary>
        public override Task<CommandItem> DeleteUserAsync(QueryEmployeeInfo query, CancellationToken cancellationToken = default)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.Person;
            string tableName = "user";
            string pin = query.Pin.ToString();
            if (query.EmployeePin.HasVal())
            {
                pin = query.EmployeePin;
            }

            CommandItem result = new Command<DictionaryCommand>
            {
                CmdId = GenerateId(),
                Type = CommandType.Delete,
                DataRecord = new DictionaryCommand
                {
                    { "Table", tableName },
                    { "Pin", pin }
                }
            }.ToCommandItem(DeviceModel, dataType, query.Pin, tableName, "删除设备上的员工信息", string.Empty, string.Empty);
            return Task.FromResult(result);
        }

        public override Task<CommandItem> ClearDataAsync(CancellationToken cancellationToken = default)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.Person;
            string tableName = "user";
            CommandItem result = new Command<DictionaryCommand>
            {
                CmdId = GenerateId(),
                Type = CommandType.Delete,
                DataRecord = new DictionaryCommand
                {
                    { "Table", tableName },
                    { "Pin", "*" }
                }
            }.ToCommandItem(DeviceModel, dataType, 0L, tableName, "清除全部数据", string.Empty, string.Empty);
            return Task.FromResult(result);
        }

        public override Task<CommandItem> RebootAsync(CancellationToken cancellationToken = default)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.Person;
            string tableName = "DEVICE";
            // A control command that carries only a fixed name and no data record. The data type
            // and table are passed only as labels to ToCommandItem.
            CommandItem result = new SimpleCommand
            {
                CmdId = GenerateId(),
                Type = CommandType.Control,
                Name = "03000000"
            }.ToCommandItem(DeviceModel, dataType, 0L, tableName, "重新启动客户端", string.Empty, string.Empty);
            return Task.FromResult(result);
        }

        public override Task<CommandItem> QueryUserAsync(QueryEmployeeInfo query, CancellationToken cancellationToken = default)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.Person;
            if (!DeviceModel.SupportDataType.Contains(dataType))
            { return Task.FromResult<CommandItem>(null); }

            if (query.HasVal())
            {
                string tableName = "user";
                // The QueryCommand names only the table and has no filter, so the pin reaches
                // ToCommandItem alone and the whole user table is requested.
                CommandItem result = new Command<QueryCommand>
                {
                    CmdId = GenerateId(),
                    Type = CommandType.Query,
                    DataRecord = new QueryCommand
                    {
                        Table = tableName
                    }
                }.ToCommandItem(DeviceModel, dataType, query.Pin, tableName, "查询设备上的员工信息", string.Empty, string.Empty);
                return Task.FromResult(result);
            }
            return Task.FromResult<CommandItem>(null);
        }

        public override Task<CommandItem> QueryAttendLogAsync(DateTimeRange range, CancellationToken cancellationToken = default)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.Person;
            if (!DeviceModel.SupportDataType.Contains(dataType))
            { return Task.FromResult<CommandItem>(null); }

            // Both bounds must be present, but they only decide whether a command is built. The
            // QueryCommand does not carry them, so the whole transaction table is requested.
            if (range != null && range.Min.HasVal() && range.Max.HasVal())
            {
                string tableName = "transaction";
                CommandItem result = new Command<QueryCommand>
                {
                    CmdId = GenerateId(),
                    Type = CommandType.Query,
                    DataRecord = new QueryCommand
                    {
                        Table = tableName
                    }
                }.ToCommandItem(DeviceModel, dataType, 0L, tableName, "查询设备上的门禁记录", string.Empty, string.Empty);
                return Task.FromResult(result);
            }
            return Task.FromResult<CommandItem>(null);
        }

        public async Task<string> RegistryAsync(string sn, CancellationToken cancellationToken = default)
        {
            string result = string.Empty;
            // The serial must be known to the handle. For an unknown serial the empty string is
            // returned.
            var info = await _handle.GetSettingAsync(sn, cancellationToken: cancellationToken);
            if (info != null)
            {
                result = $"RegistryCode={sn}";
            }
            return result;
        }

        public async Task<string> DownloadConfigAsync(string sn, CancellationToken cancellationToken = default)
        {
            string result = string.Empty;
            var info = await _handle.GetSettingAsync(sn, cancellationToken: cancellationToken);
            if (info != null)
            {
                // Each call creates a fresh session id: a Guid in "N" format, 32 hex digits with
                // no dashes.
                BaseSetting301 setting = new BaseSetting301
                {
                    Realtime = true,
                    SessionID = Guid.NewGuid().ToString("N"),
                };
                result = setting.ToString();
            }
            return result;
        }

        public async Task<string> InitSettingAsync(string sn, string options, string pushver, string language, string pushCommKey, CancellationToken cancellationToken = default)
        {
            string result = string.Empty;
            // Same gate as RegistryAsync: the setting text is produced only for a serial the
            // handle knows. Otherwise the result is the empty string.
            var info = await _handle.GetSettingAsync(sn, cancellationToken: cancellationToken);
            if (info != null)
            {
                Setting301 setting = new Setting301
                {
                    RegistryCode = sn,
                    Realtime = true,
                    SessionID = Guid.NewGuid().ToString("N"),
                };
                result = setting.ToString();
            }
            return result;
        }

        public async Task<string> GetRequest(string sn, string info, CancellationToken cancellationToken = default)
        {
            string result = string.Empty;
            IEnumerable<string> cmds = await _handle.GetCommandItemListAsync(sn, cancellationToken: cancellationToken);
            // The null-conditional ToList leaves commands null when the handle returns nothing,
            // and HasVal then leads to the empty-string result.
            List<string> commands = cmds?.ToList();
            if (commands.HasVal())
            {
                // Id rewriting runs before the time-zone command is inserted, so that command
                // keeps its fixed id 1.
                commands = commands.Select(cmd => CacheCmdId(sn, cmd)).ToList();

                // The time-zone command is only added on a poll that already has other commands.
                // The serial is recorded only when the command was built, so a null result is
                // retried on the next poll.
                if (!devices.ContainsKey(sn))
                {
                    string timezone = GetTimeZoneCommand();
                    if (timezone.HasVal())
                    {
                        commands.Insert(0, timezone);
                        devices.TryAdd(sn, true);
                    }
                }
            }
            if (commands.HasVal())
            {
                // Commands are separated by a blank line, i.e. two CRLF pairs. For example, two
                // commands A and B become "A\r\n\r\nB".
                result = string.Join("\r\n\r\n", commands);
            }
            return result;
        }

        public async Task<int> DeviceCmdAsync(string sn, List<DeviceCmd> request, CancellationToken cancellationToken = default)
        {
            // Counts the reported results that were accepted. An empty or null list gives 0.
            int result = 0;
            if (request.HasVal())
            {
                foreach (DeviceCmd cmd in request)
                {
                    // Id 1 is the fixed id of the time-zone command from GetTimeZoneCommand. It is
                    // counted as accepted without consulting the handle.
                    if (cmd.Id == 1) { result++; continue; }

                    // GetCommandResult first translates the device's short id back to the original
                    // command id.
                    if (await _handle.CheckCommandResultAsync(GetCommandResult(sn, cmd), cancellationToken: cancellationToken))
                    { result++; }
                }
            }
            return result;
        }

        /// <summary>
        /// Real-time events (table rtlog): each event that names a person is written as a Real
        /// attendance record. Returns how many were written.
        /// </summary>
        public async Task<int> WriteEventAsync(string sn, List<EventItem> events, CancellationToken cancellationToken = default)
        {
            int result = 0;
            if (events.HasVal())
            {
                foreach (EventItem item in events)
                {
                    // Events with no person, such as door alarms, carry pin 0 or none.
                    if (item.Pin.IsEmpty() || item.Pin.Trim() == "0") { continue; }

                    // The event's in/out status and verify type become the record's Status and
                    // Verify.
                    if (await WriteAttendanceAsync(sn, item.Pin, item.Time, item.InOutstatus, item.VerifyType, cancellationToken))
                    { result++; }
                }
            }
            return result;
        }

        /// <summary>
        /// Transactions the device sends back for a transaction query: each with a pin above 0 is
        /// written as a Real attendance record. Returns how many were written.
        /// </summary>
        public async Task<int> QueryAttLogAsync(string sn, List<TransactionItem> items, CancellationToken cancellationToken = default)
        {
            int result = 0;
            if (items.HasVal())
            {
                foreach (TransactionItem item in items)
                {
                    // The pin here is numeric, so 0 and negative values play the role that an
                    // empty or "0" pin plays for real-time events.
                    if (item.Pin <= 0) { continue; }

                    if (await WriteAttendanceAsync(sn, item.Pin.ToString(), item.Time, item.InOutstatus, item.VerifyType, cancellationToken))
                    { result++; }
                }
            }
            return result;
        }

        #region Private Methods
        private long GenerateId()
        {
            return SnowflakeHelper.GetId();
        }

        private Task<bool> WriteAttendanceAsync(string sn, string pin, DateTime time, int status, int verify, CancellationToken cancellationToken)
        {
            // Time and RecordTime both take the device's timestamp.
            return _handle.WriteAsync(new AttendanceItem
            {
                EmployeePin = pin,
                Status = status,
                Verify = verify,
                Sn = sn,
                Time = time,
                RecordTime = time,
                Type = AttendanceItemType.Real,
            }, cancellationToken);
        }

        /// <summary>
        /// EmployeePin, when present, is sent to the device instead of the numeric Pin.
        /// </summary>
        private static string GetDevicePin(long pin, string employeePin)
        {
            // For example, pin 42 with EmployeePin "E042" gives "E042", and pin 42 with an empty
            // EmployeePin gives "42".
            return employeePin.HasVal() ? employeePin : pin.ToString();
        }

        private Task<CommandItem> AddOrUpdatePersonAsync(Employees item)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.Person;
            if (!DeviceModel.SupportDataType.Contains(dataType))
            { return Task.FromResult<CommandItem>(null); }

            string tableName = "user";
            // The device receives GetDevicePin's value, while ToCommandItem is keyed by the
            // numeric Pin.
            CommandItem result = new Command<UserCommand>
            {
                CmdId = GenerateId(),
                Type = CommandType.Update,
                DataRecord = new UserCommand
                {
                    Pin = GetDevicePin(item.Pin, item.EmployeePin),
                    Name = item.Name,
                    CardNo = item.CardNo,
                    Password = item.Password,
                }
            }.ToCommandItem(DeviceModel, dataType, item.Pin, tableName, "更新或新增设备上的员工信息", string.Empty, string.Empty);
            return Task.FromResult(result);
        }

        /// <summary>
        /// Sends the newest fingerprint template.
        /// </summary>
        private Task<CommandItem> AddOrUpdatePersonTemplateAsync(Employees item)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.Person;
            if (!DeviceModel.SupportDataType.Contains(dataType))
            { return Task.FromResult<CommandItem>(null); }

            string tableName = "templatev10";
            // First relies on the caller having found entries in FingerPrints; an empty list would
            // make it throw InvalidOperationException.
            EmployeeFingerPrint fingerPrint = item.FingerPrints.OrderByDescending(x => x.LastModifyTime).First();
            CommandItem result = new Command<DictionaryCommand>
            {
                CmdId = GenerateId(),
                Type = CommandType.Update,
                DataRecord = new DictionaryCommand
                {
                    { "Table", tableName },
                    { "Pin", GetDevicePin(item.Pin, item.EmployeePin) },
                    { "FingerID", fingerPrint.FingerID },
                    { "Valid", 1 },
                    { "Template", fingerPrint.Template }
                }
            }.ToCommandItem(DeviceModel, dataType, item.Pin, tableName, "更新或新增设备上的员工指纹信息", string.Empty, string.Empty);
            return Task.FromResult(result);
        }

        /// <summary>
        /// Sends the newest face photo. Its PIN is numeric, so an EmployeePin that is not a number
        /// leaves the numeric Pin in place.
        /// </summary>
        private Task<CommandItem> AddOrUpdateFaceAsync(Employees item)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.Person;
            if (!DeviceModel.SupportDataType.Contains(dataType))
            { return Task.FromResult<CommandItem>(null); }

            string tableName = "BIOPHOTO";
            // For example, EmployeePin "1001" gives 1001, which is sent. When the converted value
            // is not above 0, item.Pin is sent instead.
            long pin = item.EmployeePin.ToLong();
            // Like the fingerprint builder, this depends on the caller having checked that Faces
            // has entries.
            EmployeeFace face = item.Faces.OrderByDescending(x => x.LastModifyTime).First();
            CommandItem result = new Command<FaceCommand>
            {
                CmdId = GenerateId(),
                Type = CommandType.Update,
                DataRecord = new FaceCommand
                {
                    Pin = pin > 0 ? pin : item.Pin,
                    Valid = 1,
                    Template = face.Template,
                }
            }.ToCommandItem(DeviceModel, dataType, item.Pin, tableName, "更新或新增设备上的员工人脸信息", string.Empty, string.Empty);
            return Task.FromResult(result);
        }

        private Task<CommandItem> QueryPersonTemplateAsync(QueryEmployeeInfo query)
        {
            return QueryByPinAsync("templatev10", query, "查询设备上的员工指纹信息");
        }

        private Task<CommandItem> QueryFaceAsync(QueryEmployeeInfo query)
        {
            return QueryByPinAsync("biophoto", query, "查询设备上的员工人脸信息");
        }

        /// <summary>
        /// Queries one person's rows of a table, filtered by Pin.
        /// </summary>
        private Task<CommandItem> QueryByPinAsync(string tableName, QueryEmployeeInfo query, string description)
        {
            DeviceSupportDataType dataType = DeviceSupportDataType.Person;
            if (!DeviceModel.SupportDataType.Contains(dataType))
            { return Task.FromResult<CommandItem>(null); }

            CommandItem result = new Command<QueryCommand>
            {
                CmdId = GenerateId(),
                Type = CommandType.Query,
                DataRecord = new QueryCommand
                {
                    Table = tableName,
                    Filters = new Dictionary<string, object> { { "Pin", GetDevicePin(query.Pin, query.EmployeePin) } }
                }
            }.ToCommandItem(DeviceModel, dataType, query.Pin, tableName, description, string.Empty, string.Empty);
            return Task.FromResult(result);
        }

        /// <summary>
        /// Cache命令 ID
        /// </summary>
        private string CacheCmdId(string sn, string command)
        {
            // The pattern is anchored at the start, so only a leading "C:<digits>:" prefix is
            // replaced, and a command without one comes back unchanged. For example,
            // "C:1234567890123:DATA ..." becomes "C:<random>:DATA ...", and the key
            // ZKT301CmdId_<sn>_<random> stores 1234567890123.
            return _regex.Replace(command, new MatchEvaluator(m =>
            {
                long commandId = m.Groups["id"].Value.ToLong();
                int id = RandomUtil.GetRandomNum(9).ToInt();
                string key = $"ZKT301CmdId_{sn}_{id}";
                // Draws again while the key exists, so a mapping that is still waiting for this
                // device's result is not overwritten.
                while (_cache.Exist(key))
                {
                    id = RandomUtil.GetRandomNum(9).ToInt();
                    key = $"ZKT301CmdId_{sn}_{id}";
                }
                _cache.Store(key, commandId);
                return $"C:{id}:";
            }));
        }

        /// <summary>
        /// 获取命令执行的结果
        /// </summary>
        private CommandResult GetCommandResult(string sn, DeviceCmd command)
        {
            string key = $"ZKT301CmdId_{sn}_{command.Id}";
            long id = _cache.Retrieve<long>(key);
            if (id > 0)
            {
                // The mapping is removed only for a return code of 0 or more. A negative code
                // keeps it, so a later report with the same id still resolves.
                if (command.Return >= 0)
                { _cache.Remove(key); }
                return new CommandResult
                {
                    Sn = sn,
                    Id = id,
                    ReturnCode = command.Return,
                };
            }
            return new CommandResult
            {
                Sn = sn,
                Id = command.Id,
                ReturnCode = command.Return
            };
        }

        private string GetTimeZoneCommand()
        {
            string tableName = "timezone";
            DeviceSupportDataType dataType = DeviceSupportDataType.Person;
            CommandItem timezoneCommand = new Command<TimeZoneCommand>
            {
                CmdId = 1L,
                Type = CommandType.Update,
                DataRecord = new TimeZoneCommand
                {
                    Id = 1
                }
            }.ToCommandItem(DeviceModel, dataType, 0L, tableName, "更新或新增设备时段规则", string.Empty, string.Empty);
            // Returns null when ToCommandItem gives no item, and GetRequest then leaves the serial
            // unrecorded.
            return timezoneCommand?.Command;
        }

        /// <summary>
        /// Static and compiled, so all instances share one instance. The named group "id" captures
        /// the digits that CacheCmdId stores.
        /// </summary>
        private static readonly Regex _regex = new Regex(@"^C:(?<id>\d+):", RegexOptions.Compiled);


        #endregion
    }
}
