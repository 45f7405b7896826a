/*
 * Covers a 3.2.0 park camera on two paths. One is the terminal protocol: option text, command
 * polling, plate and event uploads, and the list and control commands it builds. The other is the
 * plate API, which takes JSON alarm results and device info. Plate uploads become vehicle records,
 * and events become car events keyed by the serial number. An API result saves image files, and
 * its vehicle is expected to reach the park handle; the last test adds its own bus subscriber to a
 * derived host to catch what device info publishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DotNetCore.CAP;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using VelraTro.Model;
using VelraTro.Security.Model;
using Xunit;

namespace VelraTro.Security.Hardware.ZKT.Tests
{
    /// <summary>
    /// The 3.2.0 park camera LPR3200001 and the plate-camera API.
    /// </summary>
    public class Park320Tests : IClassFixture<TerminalHost>
    {
        private const string Sn = "LPR3200001";
        private readonly TerminalHost _host;

        public Park320Tests(TerminalHost host) => _host = host;

        /// <summary>
        /// Posts JSON to the result endpoint of the plate API and returns the reply body as text.
        /// </summary>
        private async Task<string> UploadResultAsync(string json) => await (await _host.CreateClient().PostAsync("/ZKT/Plate/UploadResult", new StringContent(json, Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync();

        [Fact]
        public async Task SettingsCarryTheRegistryLinesOnlyOnCdata()
        {
            // Only the cdata reply starts with the registry lines; the push reply starts straight
            // at the server version.
            Assert.StartsWith($"registry=OK\nRegistryCode={Sn}\nServerVersion=3.1.1\nServerName=ADMS\nPushVersion=3.2.0\n", await _host.GetAsync($"/iclock/cdata?SN={Sn}"));
            Assert.StartsWith("ServerVersion=3.1.1\nServerName=ADMS\nPushVersion=3.2.0\n", await _host.GetAsync($"/iclock/push?SN={Sn}"));
        }

        [Fact]
        public async Task QueuedCommandsArePolledAndConfirmedAtTheParkHandle()
        {
            // The list is sent as JSON under Data. In the expected string below, doubled braces
            // stand for literal ones.
            var item = await _host.Service<ZKT320ParkService>(Sn).UpdateBlackListAsync(new[] { new CarListItem { License = "POLL1" } });
            _host.Platform.Enqueue(Sn, item);

            Assert.Equal($"C:{item.Id}:DATA UPDATE blacklist {{\"Data\":[{{\"License\":\"POLL1\"}}]}}\n", await _host.GetAsync($"/iclock/getrequest?SN={Sn}"));
            Assert.Equal("OK:1\n", await _host.PostAsync($"/iclock/devicecmd?SN={Sn}", $"ID={item.Id}&Return=0&CMD=DATA\n"));
            Assert.Equal("OK\n", await _host.GetAsync($"/iclock/getrequest?SN={Sn}"));
        }

        [Fact]
        public async Task PlatePackageWritesThePlateWithTheMostLetters()
        {
            // Of the two plates, the one with six letters wins over the one with two. Its
            // PlateColor 20 is recorded as Color 5, and PlatesPhoto goes to VehicleHead.
            var json = "{\"Plates\":[{\"License\":\"A1\",\"PlateColor\":0,\"LetterCount\":2},{\"License\":\"LPR001\",\"PlateColor\":20,\"LetterCount\":6}],\"Time\":\"2026-12-13T08:00:00\",\"PlatesPhoto\":\"AQID\"}";

            Assert.Equal("OK:1\n", await _host.PostAsync($"/iclock/cdata?SN={Sn}&table=lpr_rtdata", json));

            var vehicle = Assert.Single(_host.Written<VehicleItem>(), v => v.License == "LPR001");
            Assert.Equal((Sn, 5, new DateTime(2026, 12, 13, 8, 0, 0), "AQID"), (vehicle.Sn, vehicle.Color, vehicle.LiftTime, vehicle.VehicleHead));

            // An empty plate list still yields a vehicle, with no license and Color 9.
            Assert.Equal("OK:1\n", await _host.PostAsync($"/iclock/cdata?SN={Sn}&table=lpr_rtdata", "{\"Plates\":[],\"Time\":\"2026-12-13T09:00:00\"}"));
            Assert.Contains(_host.Written<VehicleItem>(), v => v.License == null && v.Color == 9 && v.LiftTime == new DateTime(2026, 12, 13, 9, 0, 0));
        }

        [Fact]
        public async Task EventReachesTheParkHandleWithTheSerialNumber()
        {
            // On this camera an rtlog line becomes a car event rather than an attendance record.
            Assert.Equal("OK:1\n", await _host.PostAsync($"/iclock/cdata?SN={Sn}&table=rtlog", "time=2026-12-13 08:00:00\tpin=0\tcardno=0\teventaddr=1\tevent=5\tinoutstatus=1\tverifytype=0\tindex=3\n"));

            // Single needs no filter here because no other test in the class writes car events.
            // The platform keeps the serial number as the key.
            var written = Assert.Single(_host.Written<KeyValue<string, CarEvent>>());
            Assert.Equal((Sn, new DateTime(2026, 12, 13, 8, 0, 0), 5, 1, 3L), (written.Key, written.Value.Time, written.Value.Event, written.Value.InOutStatus, written.Value.Index));
        }

        [Fact]
        public async Task BuildersGiveTheWireTextsAndNoneWhereTheCameraLacksTheDataType()
        {
            var service = _host.Service<ZKT320ParkService>(Sn);
            var cars = new[] { new CarListItem { License = "AB123" } };
            var deletes = new[] { new CarDeleteItem { License = "AB123" } };
            // The command text and the table of each builder's result are checked together below.
            var items = new[]
            {
                await service.RemoteControlAsync(new DeviceAuth { UserName = "admin", Password = "1" }, RemoteControlCommandType.OpenGate, "1"),
                await service.UpdateBlackListAsync(cars),
                await service.UpdateWhiteListAsync(cars),
                await service.UpdateFixedListAsync(cars),
                await service.DeleteBlackListAsync(deletes),
                await service.DeleteWhiteListAsync(deletes),
                await service.DeleteFixedListAsync(deletes),
            };

            const string data = "{\"Data\":[{\"License\":\"AB123\"}]}";
            // Fixed-list commands go out under the whitelist table, and deletions also go out as
            // DATA UPDATE. Only Table keeps the fixed list apart from the white list.
            Assert.Equal(new[]
            {
                "CONTROL DEVICE DEVICE {\"Auth\":{\"UserName\":\"admin\",\"Password\":\"1\"},\"Cmd\":\"OpenGate\",\"Data\":\"1\"}",
                "DATA UPDATE blacklist " + data,
                "DATA UPDATE whitelist " + data,
                "DATA UPDATE whitelist " + data,
                "DATA UPDATE blacklist " + data,
                "DATA UPDATE whitelist " + data,
                "DATA UPDATE whitelist " + data,
            }, items.Select(i => i.Command.Substring($"C:{i.Id}:".Length)));
            Assert.Equal(new[] { "DEVICE", "BlackList", "WhiteList", "FixedList", "BlackList", "WhiteList", "FixedList" }, items.Select(i => i.Table));

            // With no supported data types listed for the camera, each builder returns null.
            var bare = _host.Service<ZKT320ParkService>(new DeviceModel { Id = Sn, ProducerCode = "ZKT", Version = "3.2.0" });
            Assert.Null(await bare.RemoteControlAsync(new DeviceAuth(), RemoteControlCommandType.OpenGate, "1"));
            Assert.Null(await bare.UpdateBlackListAsync(cars));
            Assert.Null(await bare.DeleteWhiteListAsync(deletes));
            Assert.Null(await bare.UpdateFixedListAsync(cars));
        }

        [Fact]
        public async Task UploadResultSavesTheImagesAndItsVehicleReachesTheParkHandleThroughTheBus()
        {
            // The time is built from separate fields for year down to second. imageFile goes to
            // the body image and imageFragmentFile to the head image.
            var json = "{\"AlarmInfoPlate\":{\"channel\":1,\"serialno\":\"LPR3200001\",\"result\":{\"PlateResult\":{\"license\":\"UP001\",\"colorType\":2,\"plateid\":77,"
                + "\"timeStamp\":{\"Timeval\":{\"decyear\":2026,\"decmon\":12,\"decday\":13,\"dechour\":8,\"decmin\":1,\"decsec\":2}},\"imageFile\":\"AQIDBA==\",\"imageFragmentFile\":\"BQYH\"}}}}";

            Assert.Equal("{}", await UploadResultAsync(json));

            var vehicle = Assert.Single(_host.Written<VehicleItem>(), v => v.License == "UP001");
            Assert.Equal((Sn, 2, new DateTime(2026, 12, 13, 8, 1, 2)), (vehicle.Sn, vehicle.Color, vehicle.LiftTime));
            // The body image is saved under images/vehicle/body/ and then the license, with a hash
            // as the file name; the file holds the decoded imageFile bytes.
            Assert.Equal(Path.Combine("images", "vehicle", "body", "UP001", "08d6c05a21512a79a1dfeb9d2a8f262f.jpg"), vehicle.VehicleBodyName);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(vehicle.VehicleBodyName));
            Assert.Equal(new byte[] { 5, 6, 7 }, File.ReadAllBytes(vehicle.VehicleHeadName));
        }

        [Fact]
        public async Task UploadResultRefusesAnEmptyRequestAndSavesNothingOutsideItsFolder()
        {
            // A request with no alarm gets an error reply with zeroed ids, while an accepted one
            // gets {}.
            Assert.Equal("{\"Response_AlarmInfoPlate\":{\"info\":\"error\",\"plateid\":0,\"channelNum\":0,\"is_pay\":\"false\"}}", await UploadResultAsync("{}"));

            // A license with a parent-folder step is still written, but it gets no image path, and
            // nothing appears at images/vehicle/x, where that step would lead.
            Assert.Equal("{}", await UploadResultAsync("{\"AlarmInfoPlate\":{\"serialno\":\"LPR3200001\",\"result\":{\"PlateResult\":{\"license\":\"../x\",\"imageFile\":\"CQkJ\"}}}}"));
            Assert.Equal("", Assert.Single(_host.Written<VehicleItem>(), v => v.License == "../x").VehicleBodyName);
            Assert.False(Directory.Exists(Path.Combine("images", "vehicle", "x")));
        }

        [Fact]
        public async Task DeviceInfoPublishesTheVehicleTimeOnTheBus()
        {
            var recorder = new VehicleTimeRecorder();
            // Registers an extra CAP subscriber on a derived host; the using disposes that host
            // when the test ends.
            using var host = _host.WithWebHostBuilder(builder => builder.ConfigureTestServices(services => services.AddSingleton<ICapSubscribe>(recorder)));

            // The device-info call is a form post that carries only the serial number.
            var response = await host.CreateClient().PostAsync("/ZKT/Plate/ReceiveDeviceInfo", new FormUrlEncodedContent(new Dictionary<string, string> { ["serialno"] = Sn }));

            response.EnsureSuccessStatusCode();
            var message = Assert.Single(recorder.Received);
            Assert.Equal(Sn, message.Key);
            // The published time is the current time at the server, so it must fall within the
            // last minute.
            Assert.InRange(message.Value, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        /// <summary>
        /// Collects every UpdateVehicleTime message that the bus delivers to this subscriber.
        /// </summary>
        public class VehicleTimeRecorder : ICapSubscribe
        {
            public List<KeyValue<string, DateTime>> Received { get; } = new List<KeyValue<string, DateTime>>();

            [CapSubscribe("UpdateVehicleTime")]
            public void Receive(KeyValue<string, DateTime> message) => Received.Add(message);
        }
    }
}
