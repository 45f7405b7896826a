/*
 * Receives plate uploads delivered as CAP messages on the topic ReceiveUploadPlateResultByZKT,
 * converts each into a VehicleItem and writes it through IParkHandle. A failed write is turned
 * into a FailException, so the message handler does not finish normally.
 */
using DotNetCore.CAP;
using VelraTro.CAP;
using VelraTro.Security.Hardware.ZKT.Request;
using VelraTro.Security.Model;
using VelraTro.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Security.Hardware.ZKT.Subscriber
{
    public class PlateSubscriber : BaseSubscriberService, IPlateSubscriber
    {
        private readonly ILogger _logger;
        private readonly IServiceProvider _provider;
        private readonly VelraTro.CAP.ICapPublisher _capPublisher;
        private readonly IParkHandle _handle;

        public PlateSubscriber(
            ILogger<PlateSubscriber> logger,
            VelraTro.CAP.ICapPublisher capPublisher,
            IParkHandle handle,
            IServiceProvider provider)
            : base(provider)
        {
            _logger = logger;
            _provider = provider;
            _capPublisher = capPublisher;
            _handle = handle;
        }

        [CapSubscribe("ReceiveUploadPlateResultByZKT")]
        public async Task ReceiveUploadPlateResultAsync(PlateUploadResultRequest request, CancellationToken cancellationToken = default)
        {
            // Color keeps ColorType only in 1..5 and maps anything else to 9, so 3 stays 3 while 0
            // or 7 become 9. LiftTime uses the device TimeValue only when every link from request
            // down to TimeValue passes HasVal; otherwise the local current time is stored.
            // LiftType is fixed at 1, as in ZKT320ParkService.WritePlateAsync.
            VehicleItem vehicle = new VehicleItem()
            {
                Sn = request.AlarmInfoPlate.SerialNo,
                License = request.AlarmInfoPlate.Result.PlateResult.License,
                Color = request.AlarmInfoPlate.Result.PlateResult.ColorType > 0 && request.AlarmInfoPlate.Result.PlateResult.ColorType < 6 ? request.AlarmInfoPlate.Result.PlateResult.ColorType : 9,
                LiftTime = (request.HasVal() && request.AlarmInfoPlate.HasVal() && request.AlarmInfoPlate.Result.HasVal() && request.AlarmInfoPlate.Result.PlateResult.HasVal() && request.AlarmInfoPlate.Result.PlateResult.TimeStamp.HasVal() && request.AlarmInfoPlate.Result.PlateResult.TimeStamp.TimeValue.HasVal()) ? request.AlarmInfoPlate.Result.PlateResult.TimeStamp.TimeValue : DateTime.Now,
                LiftType = 1,
                VehicleBodyName = request.AlarmInfoPlate.Result.PlateResult.ImageFile,
                VehicleHeadName = request.AlarmInfoPlate.Result.PlateResult.ImageFragmentFile,
            };

            // A false result from WriteAsync surfaces as an exception to the CAP consumer instead
            // of a normal return.
            if (!await _handle.WriteAsync(vehicle, cancellationToken)) throw new FailException("记录车牌识别结果失败");
        }
    }
}
