/*
 * Answers the device push protocol under the "iclock" route: each GET or POST is mapped by its
 * route segment and, for POST data uploads, by table name to a data-type string. The device model
 * is found by serial number, the hardware service for that model runs the data type, and its reply
 * becomes a text body in the service's encoding. Unmatched requests, unknown devices and failures
 * are all answered with "OK" so the device keeps going.
 */
using VelraTro.Swagger;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Security.Hardware.ZKT.Controllers
{
    [Hidden]
    [Route("iclock")]
    [ApiController]
    [AllowAnonymous]
    public class IClockController : ControllerBase
    {
        private readonly ILogger _logger;
        private readonly IDeviceHandle _deviceHandle;

        public IClockController(ILogger<IClockController> logger, IDeviceHandle deviceHandle)
        {
            _logger = logger;
            _deviceHandle = deviceHandle;
        }

        // POST iclock/cdata.aspx
        // POST iclock/registry.aspx
        // POST iclock/devicecmd.aspx
        // POST iclock/querydata.aspx?sn=BGS5213061227&type=rtlog&table=rtlog&cmdid=0
        // POST iclock/querydata.aspx?sn=BGI7215000240&type=transaction&table=transaction&cmdid=100
        [HttpPost("{method}")]
        public async Task<ActionResult> PostAsync(string method, string type, string table, string sn, CancellationToken cancellationToken = default)
        {
            // Some requests name the table in a "tablename" query key; it is used only when the
            // bound table value is missing or blank.
            if (string.IsNullOrWhiteSpace(table) && Request.Query.ContainsKey("tablename"))
            {
                table = Request.Query["tablename"];
            }

            // ToUpper makes the segment match case-insensitive; each case either returns at once
            // or breaks to the table dispatch below.
            switch (method.ToUpper())
            {
                // 设备状态或是命令回执
                // http://{ip}:8001/iclock/devicecmd.aspx?SN={SN}&ID={ID}&Return={Return}&CMD={CMD}
                case "DEVICECMD":
                    return await ExecuteAsync("DeviceCmd", sn, cancellationToken);

                // 发送考勤数据 UserInfo, Fingerprint, biophoto, AttPhoto, AttLog OpLog
                // http://{ip}:8001/iclock/cdata.aspx?SN={SN}&table={DATATYPE}&Stamp={LastTime}
                case "CDATA":

                    // 获取设备抓拍照片
                    if (table.Equals("AttPhoto", StringComparison.OrdinalIgnoreCase))
                    {
                        return await ExecuteAsync(table, sn, cancellationToken);
                    }

                    // Only CDATA uploads other than AttPhoto reach the table dispatch after the
                    // switch.
                    break;

                // 取新命令下发数据集
                // http://{ip}:8001/emp/iclock/getrequest?SN={SN}
                // http://{ip}:8001/iclock/querydata.aspx?SN={SN}&type=rtlog&table=rtlog&cmdid=0
                case "QUERYDATA":

                    // 获取设备考勤记录
                    if (table.Equals("transaction", StringComparison.OrdinalIgnoreCase))
                    {
                        // QUERYDATA handles just the transaction table; any other table, rtlog
                        // included, gets "OK" here and never reaches the table checks below.
                        return await ExecuteAsync("QueryAttLog", sn, cancellationToken);
                    }
                    return Content("OK");

                // 关于自动注册设备
                // http://{ip}:8001/iclock/registry.aspx?pushver=3.1.5-B20200425&deviceType=att&PushOptionsFlag=1&language=69&pushcommkey=ffffffff&ExtendFormat=1&encrypt=0&SN={SN}
                case "REGISTRY":
                    return await ExecuteAsync("Registry", sn, cancellationToken);

                default:
                    return Content("OK");
            }

            // Table dispatch for CDATA uploads: OperLog, AttLog and UserInfo pass the table name
            // itself as the data type, Options is acknowledged without work, and lpr_rtdata and
            // rtlog map to WritePlate and WriteEvent. These last two use case-sensitive Equals,
            // unlike the ordinal-ignore-case checks above.
            if (table.Equals("OperLog", StringComparison.OrdinalIgnoreCase))
            {
                // 设备的一些操作 这个是 开锁 或者 提醒门没关 的日志表
                return await ExecuteAsync(table, sn, cancellationToken);
            }
            else if (table.Equals("AttLog", StringComparison.OrdinalIgnoreCase))
            {
                // 考勤记录表
                return await ExecuteAsync(table, sn, cancellationToken);
            }
            else if (table.Equals("UserInfo", StringComparison.OrdinalIgnoreCase))
            {
                // 下发卡片权限
                return await ExecuteAsync(table, sn, cancellationToken);
            }
            else if (table.Equals("Options", StringComparison.OrdinalIgnoreCase))
            {
                // 这个是设备的配置的请求 一般开机会请求 有时会定期请求
                return Content("OK");
            }
            // 车辆识别
            else if (table.Equals("lpr_rtdata"))
            {
                // 这个是接收 车辆识别 的数据
                return await ExecuteAsync("WritePlate", sn, cancellationToken);
            }
            // 实时事件
            else if (table.Equals("rtlog"))
            {
                // 这个接收 实时事件 的数据
                return await ExecuteAsync("WriteEvent", sn, cancellationToken);
            }
            else
            {
                // 未知请求 返回 OK
                return Content("OK");
            }
        }

        // GET iclock/getrequest
        // GET iclock/push.aspx
        // GET iclock/cdata.aspx
        [HttpGet("{method}")]
        public Task<ActionResult> GetAsync(string method, string sn, CancellationToken cancellationToken = default)
        {
            // GET requests need no table: the segment alone selects polling for commands, initial
            // settings or configuration download.
            switch (method.ToUpper())
            {
                // 取新命令下发数据集
                // http://{ip}:8001/emp/iclock/getrequest?SN={SN}
                case "GETREQUEST":
                    return ExecuteAsync("GetRequest", sn, cancellationToken);

                // 初始化基本设置
                // http://{ip}:8001/iclock/cdata.aspx?SN={SN}&pushver=3.1.5-B20200425&deviceType=att&PushOptionsFlag=1&language=69&pushcommkey=ffffffff&ExtendFormat=1&encrypt=0
                case "CDATA":
                    return ExecuteAsync("InitSetting", sn, cancellationToken);

                // 获取下发的设备配置
                // http://{ip}:8001/iclock/push.aspx?pushver=3.1.5-B20200425&deviceType=att&PushOptionsFlag=1&language=69&pushcommkey=ffffffff&ExtendFormat=1&encrypt=0&SN={SN}
                case "PUSH":
                    return ExecuteAsync("DownloadConfig", sn, cancellationToken);

                default:
                    return Task.FromResult<ActionResult>(Content("OK"));
            }
        }

        /// <summary>
        /// Wraps the data-type name in a delegate so the shared executor below can resolve the
        /// device's service first and then run it.
        /// </summary>
        private Task<ActionResult> ExecuteAsync(string dataType, string sn, CancellationToken cancellationToken = default)
        {
            return ExecuteAsync(sn, new Func<HardwareServiceBase, Task<object>>((service) =>
            {
                return service.ExecuteAsync(dataType, cancellationToken);
            }), cancellationToken);
        }

        private async Task<ActionResult> ExecuteAsync(string sn, Func<HardwareServiceBase, Task<object>> funcAsync, CancellationToken cancellationToken = default)
        {
            var model = await _deviceHandle.GetDeviceModelAsync(sn, cancellationToken);

            // An unknown serial number skips the service entirely and falls to the GB2312 reply at
            // the end.
            if (model.HasVal())
            {
                var service = HttpContext.GetHardwareService(model);
                try
                {
                    var reply = await funcAsync(service);

                    // An integer reply becomes "OK:{n}" only when positive, e.g. 5 gives "OK:5\n";
                    // zero or negative gives "OK\n".
                    if (reply is int no)
                    {
                        if (no > 0)
                        {
                            return Content($"OK:{no}\n", "text/plain", service.Encoding);
                        }
                        else
                        {
                            return Content("OK\n", "text/plain", service.Encoding);
                        }
                    }

                    // Any other reply is sent as its string form, trimmed and newline-terminated;
                    // null or blank output becomes "OK".
                    var result = reply?.ToString();

                    if (string.IsNullOrWhiteSpace(result))
                    {
                        result = "OK";
                    }

                    return Content(result.Trim() + "\n", "text/plain", service.Encoding);
                }
                catch (Exception e)
                {
                    // Errors are logged but the device still receives "OK".
                    _logger.LogError(e, e.Message);
                    return Content("OK" + "\n", "text/plain", service.Encoding);
                }
            }

            // GB2312 is not available in .NET Core without the code-pages provider, so it is
            // registered before GetEncoding, which would otherwise throw.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            return Content("OK" + "\n", "text/plain", System.Text.Encoding.GetEncoding("GB2312"));
        }
    }
}
