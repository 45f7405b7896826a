// Stand-in for the platform's storage behind the handles: the devices from configuration, a
// per-device command queue, the stored stamps and every write, all kept in memory and logged.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using VelraTro.Model;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware
{
    public class InMemoryPlatform : IDeviceHandle, IAttendanceHandle, IParkHandle
    {
        private readonly List<DeviceModel> _devices;
        private readonly ILogger _logger;
        private readonly ConcurrentDictionary<long, KeyValue<string, CommandItem>> _queue = new ConcurrentDictionary<long, KeyValue<string, CommandItem>>();
        private readonly ConcurrentDictionary<string, AttendanceSetting> _settings = new ConcurrentDictionary<string, AttendanceSetting>(StringComparer.OrdinalIgnoreCase);

        public InMemoryPlatform(IEnumerable<DeviceModel> devices, ILogger<InMemoryPlatform> logger)
        {
            _devices = devices?.ToList() ?? new List<DeviceModel>();
            _logger = logger;
        }

        public IDownstreamAttendanceService DownstreamService { get; set; }

        /// <summary>
        /// Everything the handles were asked to write, in order; a car event is kept with its
        /// serial number as a KeyValue.
        /// </summary>
        public ConcurrentQueue<object> Written { get; } = new ConcurrentQueue<object>();

        /// <summary>
        /// Queues a command for the terminal with this serial number, as the platform does.
        /// </summary>
        public void Enqueue(string sn, CommandItem item) => _queue[item.Id] = new KeyValue<string, CommandItem> { Key = sn, Value = item };

        public Task<DeviceModel> GetDeviceModelAsync(string sn, CancellationToken cancellationToken = default) =>
            Task.FromResult(_devices.FirstOrDefault(d => string.Equals(d.Id, sn, StringComparison.OrdinalIgnoreCase)));

        public async Task<AttendanceSetting> GetSettingAsync(string sn, CancellationToken cancellationToken = default) =>
            await GetDeviceModelAsync(sn, cancellationToken) == null ? null : _settings.GetOrAdd(sn, _ => new AttendanceSetting());

        /// <summary>
        /// The unconfirmed commands' texts, with {FileBase64} replaced by the Base64 of the file
        /// at FilePath.
        /// </summary>
        public Task<IEnumerable<string>> GetCommandItemListAsync(string sn, CancellationToken cancellationToken = default) =>
            Task.FromResult<IEnumerable<string>>(_queue.Values.Where(c => string.Equals(c.Key, sn, StringComparison.OrdinalIgnoreCase)).Select(c => c.Value).OrderBy(c => c.Id)
                .Select(c => c.FilePath.HasVal() ? c.Command.Replace("{FileBase64}", Convert.ToBase64String(File.ReadAllBytes(c.FilePath))) : c.Command).ToList());

        /// <summary>
        /// Confirms a command queued for this terminal, which then leaves the queue; an unknown id
        /// is refused.
        /// </summary>
        public Task<bool> CheckCommandResultAsync(CommandResult result, CancellationToken cancellationToken = default)
        {
            var known = _queue.TryGetValue(result.Id, out var queued) && string.Equals(queued.Key, result.Sn, StringComparison.OrdinalIgnoreCase) && _queue.TryRemove(result.Id, out _);
            _logger.LogInformation("{Sn} returned {ReturnCode} for command {Id}: {Outcome}", result.Sn, result.ReturnCode, result.Id, known ? "confirmed" : "unknown");
            return Task.FromResult(known);
        }

        /// <summary>
        /// Keeps the raw upload, and the terminal's stamp for its table (ATTLOG, OPERLOG, ...).
        /// </summary>
        public Task<bool> WriteAsync(UpdateItem item, CancellationToken cancellationToken = default)
        {
            var stamp = typeof(AttendanceSetting).GetProperty(item.Table + "Stamp", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (stamp != null && item.Sn.HasVal())
                stamp.SetValue(_settings.GetOrAdd(item.Sn, _ => new AttendanceSetting()), item.Time);
            return KeepAsync(item);
        }

        public Task<bool> WriteAsync(AttendanceItem item, CancellationToken cancellationToken = default) => KeepAsync(item);

        public Task<bool> WriteAsync(UpdateUserItemRequest item, CancellationToken cancellationToken = default) => KeepAsync(item);

        public Task<bool> WriteAsync(VehicleItem item, CancellationToken cancellationToken = default) => KeepAsync(item);

        public Task<bool> WriteAsync(string sn, CarEvent carEvent, CancellationToken cancellationToken = default) => KeepAsync(new KeyValue<string, CarEvent> { Key = sn, Value = carEvent });

        private Task<bool> KeepAsync(object item)
        {
            Written.Enqueue(item);
            _logger.LogInformation("Wrote {Type}: {Item}", item.GetType().Name, JsonConvert.SerializeObject(item));
            return Task.FromResult(true);
        }
    }
}
