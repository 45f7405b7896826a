// Stand-in for the maker's hardware framework (VelraTro.Security.Hardware): the service bases
// that dispatch a terminal request to a service method, and the platform's handle contracts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using VelraTro.Model;
using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware
{
    public interface IHardwareService : IDependency { }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class HardwareProducerAttribute : Attribute
    {
        public HardwareProducerAttribute(string code) => Code = code;

        public string Code { get; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class HardwareVersionAttribute : Attribute
    {
        public HardwareVersionAttribute(string version) => Version = version;

        public string Version { get; }
    }

    public abstract class HardwareServiceBase : IHardwareService
    {
        public HttpContext HttpContext { get; internal set; }

        public DeviceModel DeviceModel { get; internal set; }

        public virtual Encoding Encoding => Encoding.UTF8;

        protected abstract IModelBinderFactory GetModelBinderFactory();

        public virtual Task<object> ExecuteAsync(string dataType, CancellationToken cancellationToken = default) => ExecuteAsync(dataType, HttpContext.Request.Body, cancellationToken);

        /// <summary>
        /// Runs the public method named dataType or dataType + "Async" (ignoring case): the
        /// CancellationToken is passed on, simple parameters come from the query string by name,
        /// and a complex one is bound from the body. Gives the method's result, or null when there
        /// is no such method.
        /// </summary>
        public virtual async Task<object> ExecuteAsync(string dataType, Stream body, CancellationToken cancellationToken = default)
        {
            var method = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m =>
                m.Name.Equals(dataType, StringComparison.OrdinalIgnoreCase) || m.Name.Equals(dataType + "Async", StringComparison.OrdinalIgnoreCase));
            if (method == null)
                return null;

            var query = HttpContext.Request.Query;
            var args = new List<object>();
            foreach (var parameter in method.GetParameters())
            {
                var type = parameter.ParameterType;
                if (type == typeof(CancellationToken))
                    args.Add(cancellationToken);
                else if (type == typeof(string) || type.IsValueType)
                    args.Add(query.TryGetValue(parameter.Name, out var value) ? ObjectExtensions.ChangeType(value.ToString(), type) : parameter.HasDefaultValue ? parameter.DefaultValue : null);
                else
                    args.Add(await GetModelBinderFactory().GetComplexTypeModelBinder(parameter).BindModelAsync(body, Encoding, cancellationToken));
            }

            var result = method.Invoke(this, args.ToArray());
            if (result is Task task)
            {
                await task;
                return method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result").GetValue(task) : null;
            }
            return result;
        }
    }

    /// <summary>
    /// The base of attendance and access-control services; the builders give no command unless a
    /// service overrides them.
    /// </summary>
    public abstract class AttendanceServiceBase : HardwareServiceBase, IDownstreamAttendanceService
    {
        protected AttendanceServiceBase(IAttendanceHandle handle, ILoggerFactory loggerFactory) { }

        /// <summary>
        /// This server's offset from UTC in whole hours.
        /// </summary>
        protected int GetTimeZoneOffset() => (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours;

        public virtual Task<CommandItem> ClearDataAsync(CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<CommandItem> RebootAsync(CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<CommandItem> QueryUserAsync(QueryEmployeeInfo query, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<CommandItem> QueryAttendLogAsync(DateTimeRange range, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<CommandItem> QueryAttendPhotoAsync(DateTimeRange range, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<CommandItem> AddOrUpdateUserAsync(EmployeePhotoInfo item, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<CommandItem> AddOrUpdateUserAsync(EmployeeIDCardInfo item, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<CommandItem> AddOrUpdateUserAsync(EmployeeBioInfo item, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<IEnumerable<CommandItem>> AddOrUpdateUserAsync(Employees item, CancellationToken cancellationToken = default) => Task.FromResult(Enumerable.Empty<CommandItem>());

        public virtual Task<CommandItem> DeleteUserAsync(QueryEmployeeInfo query, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);
    }

    /// <summary>
    /// The base of car park services; the builders give no command unless a service overrides
    /// them.
    /// </summary>
    public abstract class ParkServiceBase : HardwareServiceBase
    {
        protected ParkServiceBase(IParkHandle handle, ILoggerFactory loggerFactory) { }

        public virtual Task<CommandItem> RemoteControlAsync<TData>(DeviceAuth auth, RemoteControlCommandType type, TData data, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<CommandItem> UpdateBlackListAsync(IEnumerable<CarListItem> items, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<CommandItem> UpdateWhiteListAsync(IEnumerable<CarListItem> items, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<CommandItem> UpdateFixedListAsync(IEnumerable<CarListItem> items, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<CommandItem> DeleteBlackListAsync(IEnumerable<CarDeleteItem> items, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<CommandItem> DeleteWhiteListAsync(IEnumerable<CarDeleteItem> items, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);

        public virtual Task<CommandItem> DeleteFixedListAsync(IEnumerable<CarDeleteItem> items, CancellationToken cancellationToken = default) => Task.FromResult<CommandItem>(null);
    }

    public interface IHandle<T>
    {
        T DownstreamService { get; set; }
    }

    public interface IDownstreamAttendanceService { }

    /// <summary>
    /// The platform's side of attendance and access-control terminals.
    /// </summary>
    public interface IAttendanceHandle : IHandle<IDownstreamAttendanceService>
    {
        Task<AttendanceSetting> GetSettingAsync(string sn, CancellationToken cancellationToken = default);

        Task<IEnumerable<string>> GetCommandItemListAsync(string sn, CancellationToken cancellationToken = default);

        Task<bool> CheckCommandResultAsync(CommandResult result, CancellationToken cancellationToken = default);

        Task<bool> WriteAsync(UpdateItem item, CancellationToken cancellationToken = default);

        Task<bool> WriteAsync(AttendanceItem item, CancellationToken cancellationToken = default);

        Task<bool> WriteAsync(UpdateUserItemRequest item, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// The platform's side of car park cameras.
    /// </summary>
    public interface IParkHandle
    {
        Task<IEnumerable<string>> GetCommandItemListAsync(string sn, CancellationToken cancellationToken = default);

        Task<bool> CheckCommandResultAsync(CommandResult result, CancellationToken cancellationToken = default);

        Task<bool> WriteAsync(VehicleItem item, CancellationToken cancellationToken = default);

        Task<bool> WriteAsync(string sn, CarEvent carEvent, CancellationToken cancellationToken = default);
    }

    public interface IDeviceHandle
    {
        /// <summary>
        /// The terminal with this serial number, or null when the platform does not know it.
        /// </summary>
        Task<DeviceModel> GetDeviceModelAsync(string sn, CancellationToken cancellationToken = default);
    }
}
