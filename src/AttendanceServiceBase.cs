/*
 * Records every attendance terminal upload through the attendance handle, then dispatches it by
 * data type. The record holds the request method, URL, serial number, decoded timestamp and raw
 * body. OPERLOG requests are parsed into an operation-log object, each non-blank property is
 * replayed as its own data type, and the integer results are summed. Every other type goes to the
 * base service. Any exception is logged and rethrown.
 */
using VelraTro.Security.Hardware.ZKT.Abstractions;
using VelraTro.Security.Hardware.ZKT.Models;
using VelraTro.Security.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Security.Hardware.ZKT
{
    [HardwareProducer("ZKT")]
    public abstract class AttendanceServiceBase : VelraTro.Security.Hardware.AttendanceServiceBase
    {
        private readonly IAttendanceHandle _handle;
        private readonly IServiceProvider _provider;
        private readonly ILogger _logger;

        public AttendanceServiceBase(IAttendanceHandle handle, IServiceProvider provider, ILoggerFactory loggerFactory) : base(handle, loggerFactory)
        {
            _handle = handle;
            _provider = provider;
            _logger = loggerFactory.CreateLogger<AttendanceServiceBase>();
        }

        /// <summary>
        /// Resolved from the provider on each call; AddZKT registers the ZKT ModelBinderFactory
        /// under this interface, and that factory binds complex parameters through the content
        /// serializer.
        /// </summary>
        protected override IModelBinderFactory GetModelBinderFactory() => _provider.GetService<Abstractions.IModelBinderFactory>();

        public override async Task<object> ExecuteAsync(string dataType, CancellationToken cancellationToken = default)
        {
            try
            {
                // Logging runs before dispatch and reads the whole body, so the parsing that
                // follows depends on the rewind done in WriteLogAsync.
                await WriteLogAsync(dataType);

                if (dataType.Equals("OPERLOG", StringComparison.OrdinalIgnoreCase))
                {
                    var line = 0;
                    var o = await OperLogRequest.GetOperLogRequestAsync(HttpContext, Encoding);
                    if (o != null)
                    {
                        // Each property of the parsed object becomes a key/value pair, and its
                        // property name serves as the data type of the nested call.
                        var list = new Microsoft.AspNetCore.Routing.RouteValueDictionary(o);
                        foreach (var item in list)
                        {
                            var str = item.Value?.ToString()?.Trim();
                            if (string.IsNullOrWhiteSpace(str))
                                continue;

                            var obj = await ExecuteAsync(item.Key, new MemoryStream(Encoding.GetBytes(str)), cancellationToken);
                            // Only integer results add to the count; for example, sections
                            // returning 3 and 5 give 8, and any non-integer result is ignored.
                            if (obj is int l)
                            {
                                line += l;
                            }
                        }
                    }
                    return line;
                }
                else
                {
                    return await base.ExecuteAsync(dataType, cancellationToken);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                throw;
            }
        }

        private async Task WriteLogAsync(string dataType, CancellationToken cancellationToken = default)
        {
            var uri = HttpContext.Request.Url();
            // Stamp carries the terminal's packed time value, which Helper.ToDateTime decodes.
            var item = new UpdateItem
            {
                Mothed = HttpContext.Request.Method,
                Query = uri.Query,
                Table = dataType,
                Sn = HttpContext.Request.Query["sn"],
                Time = Helper.ToDateTime(HttpContext.Request.Query["Stamp"].ToInt()),
                Url = uri.AbsoluteUri,
            };

            using var stream = new MemoryStream();
            await HttpContext.Request.Body.CopyToAsync(stream);

            // Rewinding lets the later parsing read the same body from the start.
            if (HttpContext.Request.Body.CanSeek)
            {
                HttpContext.Request.Body.Seek(0, SeekOrigin.Begin);
            }

            item.Body = stream.ToArray();

            await _handle.WriteAsync(item, cancellationToken);
        }
    }
}
