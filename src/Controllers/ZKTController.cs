/*
 * Takes HTTP uploads from plate-recognition cameras. A plate result has its Base64 images written
 * under images/vehicle and replaced by relative file paths, then is published on the
 * "ReceiveUploadPlateResultByZKT" topic; a device info post publishes its serial number with the
 * current time on "UpdateVehicleTime". Both replies are built here rather than left to the
 * framework.
 */
using DotNetCore.CAP;
using VelraTro.Model;
using VelraTro.Security.Hardware.ZKT.Request;
using VelraTro.Security.Hardware.ZKT.Response;
using VelraTro.Swagger;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Security.Hardware.ZKT.Controllers
{
    [Hidden]
    [Route("ZKT")]
    [ApiController]
    [AllowAnonymous]
    public class ZKTController : ControllerBase
    {
        /// <summary>
        /// Both publish calls cast this to DotNetCore.CAP's ICapPublisher; an instance that does
        /// not implement that interface makes the cast throw.
        /// </summary>
        private readonly VelraTro.CAP.ICapPublisher _capPublisher;
        private readonly ILogger _logger;
        private readonly IDeviceHandle _deviceHandle;

        public ZKTController(VelraTro.CAP.ICapPublisher capPublisher, IDeviceHandle deviceHandle, ILogger<ZKTController> logger)
        {
            _capPublisher = capPublisher;
            _deviceHandle = deviceHandle;
            _logger = logger;
        }

        [HttpPost("Plate/UploadResult")]
        public async Task<ActionResult> UploadResultAsync(PlateUploadResultRequest request, CancellationToken cancellationToken = default)
        {
            // Id and channel are read defensively so a failure response can still be built from a
            // partial request; missing parts give 0.
            var id = request.HasVal() && request.AlarmInfoPlate.HasVal() && request.AlarmInfoPlate.Result.HasVal() && request.AlarmInfoPlate.Result.PlateResult.HasVal() ? request.AlarmInfoPlate.Result.PlateResult.PlateId : 0;

            var channel = request.HasVal() && request.AlarmInfoPlate.HasVal() ? request.AlarmInfoPlate.Channel : 0;

            // Built before the try block and returned whenever anything inside it throws.
            var response = PlateUploadResultResponse.Fail(id, channel, false);

            try
            {
                if (request.HasVal() && request.AlarmInfoPlate.HasVal() && request.AlarmInfoPlate.Result.HasVal() && request.AlarmInfoPlate.Result.PlateResult.HasVal())
                {
                    // Images are saved before publishing so subscribers get file paths instead of
                    // the Base64 payload.
                    await SetNetImageAsync(request, cancellationToken);

                    await ((ICapPublisher)_capPublisher).PublishAsync("ReceiveUploadPlateResultByZKT", request, cancellationToken: cancellationToken);

                    return Content(JsonConvert.SerializeObject(new { }), "application/json", Encoding.UTF8);
                }
                else
                {
                    // Throwing sends the missing-data case through the same log-and-fail response
                    // path.
                    throw new FailException("请求数据不能为空");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
            }

            return Content(JsonConvert.SerializeObject(response), "application/json", Encoding.UTF8);
        }

        [HttpPost("Plate/ReceiveDeviceInfo")]
        public async Task<ActionResult> ReceiveDeviceInfoAsync([FromForm] string serialno, CancellationToken cancellationToken = default)
        {
            // Local server time, not a time sent by the device.
            var time = DateTime.Now;

            await ((ICapPublisher)_capPublisher).PublishAsync("UpdateVehicleTime", new KeyValue<string, DateTime>
            {
                Key = serialno,
                Value = time,
            }, cancellationToken: cancellationToken);

            return Ok();
        }

        /// <summary>
        /// Mutates the PlateResult in place: each image field is replaced only when it is non-empty
        /// and passes IsBase64String; if saving fails, the field becomes an empty string.
        /// </summary>
        private async Task SetNetImageAsync(PlateUploadResultRequest request, CancellationToken cancellationToken = default)
        {
            if (request.HasVal() && request.AlarmInfoPlate.HasVal() && request.AlarmInfoPlate.Result.HasVal() && request.AlarmInfoPlate.Result.PlateResult.HasVal())
            {
                if (request.AlarmInfoPlate.Result.PlateResult.ImageFile.HasVal() && request.AlarmInfoPlate.Result.PlateResult.ImageFile.IsBase64String())
                {
                    var bytes = Convert.FromBase64String(request.AlarmInfoPlate.Result.PlateResult.ImageFile);
                    var vehicle = request.AlarmInfoPlate.Result.PlateResult;
                    vehicle.ImageFile = await SaveImageAsync("body", request.AlarmInfoPlate.Result.PlateResult.License, bytes, cancellationToken);
                }

                if (request.AlarmInfoPlate.Result.PlateResult.ImageFragmentFile.HasVal() && request.AlarmInfoPlate.Result.PlateResult.ImageFragmentFile.IsBase64String())
                {
                    var bytes = Convert.FromBase64String(request.AlarmInfoPlate.Result.PlateResult.ImageFragmentFile);
                    var vehicle = request.AlarmInfoPlate.Result.PlateResult;
                    vehicle.ImageFragmentFile = await SaveImageAsync("head", request.AlarmInfoPlate.Result.PlateResult.License, bytes, cancellationToken);
                }
            }
        }

        private async Task<string> SaveImageAsync(string type, string license, byte[] bytes, CancellationToken cancellationToken = default)
        {
            string filePath = string.Empty;

            try
            {
                // Naming the file by its content hash makes identical images share one file, and
                // an existing file is not written again.
                var md5 = bytes.GetFileMD5Hash();

                var relativePath = Path.Combine("images", "vehicle", type, license, md5 + ".jpg");
                // Guards against a license that escapes the type folder: "../bodyX" turns
                // images/vehicle/body/../bodyX/h.jpg into images/vehicle/bodyX/h.jpg, which fails
                // the prefix test. The trailing separator stops a sibling folder such as bodyX
                // from matching the prefix "body".
                var baseDirectory = Path.GetFullPath(Path.Combine(Environment.CurrentDirectory, "images", "vehicle", type));
                if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDirectory += Path.DirectorySeparatorChar;
                }
                var fullPath = Path.GetFullPath(Path.Combine(Environment.CurrentDirectory, relativePath));
                if (!fullPath.StartsWith(baseDirectory, StringComparison.Ordinal))
                {
                    throw new ArgumentException("车牌号码不是有效的目录名称", nameof(license));
                }
                var fileInfo = new FileInfo(fullPath);
                if (!fileInfo.Exists)
                {
                    if (!fileInfo.Directory.Exists)
                    {
                        fileInfo.Directory.Create();
                    }
                    await System.IO.File.WriteAllBytesAsync(fileInfo.FullName, bytes, cancellationToken);
                }

                // The relative path is returned only after the file exists; any exception,
                // including one from Path.Combine on a null license, leaves the empty string.
                filePath = relativePath;
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
            }

            return filePath;
        }
    }
}
