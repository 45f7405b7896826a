/*
 * Exercises a 2.4.0 attendance terminal through its cdata, getrequest and devicecmd paths, then
 * checks what reaches the written log of the in-memory platform. Uploads are posted with a table
 * name and sometimes a stamp; the platform stores that stamp, and later option text reads it back.
 * Queued commands are polled with any file placeholder filled in, and they leave the queue once a
 * matching result is posted. Every test shares one host, so each check picks its records by pin,
 * table, date or type.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VelraTro.Security.Model;
using Xunit;

namespace VelraTro.Security.Hardware.ZKT.Tests
{
    /// <summary>
    /// The 2.4.0 attendance terminal ATT2400001.
    /// </summary>
    public class Attendance240Tests : IClassFixture<TerminalHost>
    {
        /// <summary>
        /// Base path that every upload and poll in this class extends with its own query
        /// parameters.
        /// </summary>
        private const string Cdata = "/iclock/cdata?SN=ATT2400001";
        private readonly TerminalHost _host;

        public Attendance240Tests(TerminalHost host) => _host = host;

        [Fact]
        public async Task OptionTextCarriesTheStoredStampAndThisServersTimeZone()
        {
            // This upload stores 86401 as the terminal's OPERLOG stamp, because the platform sets
            // the setting named after the table plus Stamp.
            await _host.PostAsync(Cdata + "&table=OPERLOG&Stamp=86401", "OPLOG 4\t0\t2026-12-13 08:00:00\t0\t0\t0\t0\n");

            var text = await _host.GetAsync(Cdata);

            Assert.Contains("\nOPERLOGStamp=86401\n", text);
            // The int cast cuts the offset to whole hours, so a +5:30 zone shows TimeZone=5.
            Assert.Contains($"\nTimeZone={(int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours}\n", text);
            Assert.Contains("\nTransTimes=00:00;14:00\n", text);
        }

        [Fact]
        public async Task AttLogLinesBecomeRealRecordsAfterTheRawUploadIsKept()
        {
            // Three lines of pin, time, status and verify. The middle line has no pin, so the
            // reply counts two.
            var body = "1101\t2026-12-13 08:00:00\t0\t1\t0\t0\t0\n\t2026-12-13 08:01:00\t0\t1\t0\t0\t0\n1102\t2026-12-13 08:02:00\t1\t15\t0\t0\t0\n";

            Assert.Equal("OK:2\n", await _host.PostAsync(Cdata + "&table=ATTLOG&Stamp=1", body));

            // The raw body is kept unchanged as an ATTLOG update, alongside the records made from
            // its lines.
            Assert.Contains(_host.Written<UpdateItem>(), u => u.Table == "ATTLOG" && Encoding.UTF8.GetString(u.Body) == body);
            // Other tests in the class also write records, so only real ones for this terminal and
            // day are taken, in the order they were written.
            var logs = _host.Written<AttendanceItem>().Where(a => a.Sn == "ATT2400001" && a.Time.Date == new DateTime(2026, 12, 13) && a.Type == AttendanceItemType.Real).ToArray();
            Assert.Equal(new[] { "1101/0/1", "1102/1/15" }, logs.Select(a => $"{a.EmployeePin}/{a.Status}/{a.Verify}"));
            Assert.Equal(new DateTime(2026, 12, 13, 8, 2, 0), logs[1].Time);
        }

        [Fact]
        public async Task OperLogBodyReachesEachKindsMethodAndUsersReachTheHandle()
        {
            // One line of each kind that an OPERLOG upload can carry. Every line is counted, but
            // only the USER line is checked at the handle.
            var body = "OPLOG 4\t0\t2026-12-13 08:00:00\t0\t0\t0\t0\n"
                + "USER PIN=1201\tName=Ann\tPri=14\tPasswd=9\tCard=[3412000000]\tGrp=1\n"
                + "FP PIN=1201\tFID=6\tSize=4\tValid=1\tTMP=AAAA\n"
                + "FACE PIN=1201\tFID=0\tSize=4\tValid=1\tTMP=BBBB\n"
                + "FVEIN PIN=1201\tFID=1\tIndex=0\tSize=4\tValid=1\tTmp=CCCC\n"
                + "USERPIC PIN=1201\tFileName=1201.jpg\tSize=4\tContent=DDDD\n"
                + "BIOPHOTO PIN=1201\tFileName=1201.jpg\tType=9\tSize=4\tContent=EEEE\n";

            Assert.Equal("OK:7\n", await _host.PostAsync(Cdata + "&table=OPERLOG&Stamp=2", body));

            var user = Assert.Single(_host.Written<UpdateUserItemRequest>(), u => u.EmployeePin == "1201");
            // Pri, Passwd and Grp map to Privilege, Password and Group, and the bracketed card
            // text is expected to arrive as 4660.
            Assert.Equal(("Ann", 14, "9", "4660", "1"), (user.Name, user.Privilege, user.Password, user.CardId, user.Group));
        }

        [Fact]
        public async Task UserInfoLinesReachTheHandle()
        {
            Assert.Equal("OK:1\n", await _host.PostAsync(Cdata + "&table=USERINFO", "PIN=1301\tName=Bob\tCard=12345\n"));

            Assert.Contains(_host.Written<UpdateUserItemRequest>(), u => u.EmployeePin == "1301" && u.Name == "Bob" && u.CardId == "12345" && u.Sn == "ATT2400001");
        }

        [Fact]
        public async Task AttPhotoIsStoredWithItsDecodedBytesOnlyWhenItsNameHasATime()
        {
            // Builds a photo upload made of header lines, a NUL byte, then Base64 content that
            // decodes to the bytes 1 to 4.
            byte[] Upload(string name) => Encoding.ASCII.GetBytes($"PIN={name}\nSN=ATT2400001\nsize=4\nCMD=uploadphoto\0AQIDBA==");

            // A file name that starts with a time gives a counted upload; a bare name gets only
            // OK, with no count.
            Assert.Equal("OK:1\n", await _host.PostAsync(Cdata + "&table=ATTPHOTO", Upload("20261213080000-1401.jpg")));
            Assert.Equal("OK\n", await _host.PostAsync(Cdata + "&table=ATTPHOTO", Upload("1402.jpg")));

            // Only the timed upload yields a photo record. Its pin and time come from the file
            // name, and Size comes from the size header.
            var photo = Assert.Single(_host.Written<AttendanceItem>(), a => a.Type == AttendanceItemType.Photo);
            Assert.Equal(("1401", new DateTime(2026, 12, 13, 8, 0, 0), 4), (photo.EmployeePin, photo.Time, photo.Size));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, photo.FileData);
        }

        [Fact]
        public async Task BuildersGiveTheWireTextsAndNoneForAMissingDataType()
        {
            var service = _host.Service<ZKT240AttendanceService>("ATT2400001");
            var range = new DateTimeRange { Min = new DateTime(2026, 12, 1), Max = new DateTime(2026, 12, 2, 18, 0, 0) };
            // The range ends at 18:00 so the expected texts show that its time of day is kept.
            var items = new[]
            {
                await service.ClearDataAsync(),
                await service.RebootAsync(),
                await service.QueryUserAsync(new QueryEmployeeInfo { Pin = 1 }),
                await service.QueryAttendLogAsync(range),
                await service.QueryAttendPhotoAsync(range),
                await service.AddOrUpdateUserAsync(new EmployeePhotoInfo { Pin = 1, PhotoPath = "1.jpg", FileSize = 3 }),
                await service.AddOrUpdateUserAsync(new EmployeeIDCardInfo { Pin = 1, IDCard = "110101200001011234", Name = "Ann", Birthday = new DateTime(2000, 1, 1) }),
                await service.AddOrUpdateUserAsync(new EmployeeBioInfo { Pin = 1, EmployeePin = "A1", Type = BiometricType.Face, FilePath = "1.jpg", FileSize = 3 }),
                await service.DeleteUserAsync(new QueryEmployeeInfo { Pin = 1, EmployeePin = "A1" }),
            };

            // The photo and face commands keep the {FileBase64} placeholder; the platform puts in
            // the file's Base64 only when the command is polled. USERPIC uses Pin, while BIOPHOTO
            // and the delete use EmployeePin.
            Assert.Equal(new[]
            {
                "CLEAR DATA",
                "REBOOT",
                "DATA QUERY USERINFO PIN=1",
                "DATA QUERY ATTLOG StartTime=2026-12-01 00:00:00\tEndTime=2026-12-02 18:00:00",
                "DATA QUERY ATTPHOTO StartTime=2026-12-01 00:00:00\tEndTime=2026-12-02 18:00:00",
                "DATA UPDATE USERPIC Size=3\tContent={FileBase64}\tPIN=1",
                "DATA UPDATE IDCARD PIN=1\tIDNum=110101200001011234\tName=Ann\tGender=0\tNation=0\tBirthday=20000101",
                "DATA UPDATE BIOPHOTO Type=2\tFormat=0\tSize=3\tContent={FileBase64}\tPIN=A1",
                "DATA DELETE USERINFO PIN=A1",
            }, items.Select(i => i.Command.Substring($"C:{i.Id}:".Length)));
            // A finger-vein photo builds no command, and neither does a passport card.
            Assert.Null(await service.AddOrUpdateUserAsync(new EmployeeBioInfo { Pin = 1, Type = BiometricType.FingerVein, FilePath = "1.jpg" }));
            Assert.Null(await service.AddOrUpdateUserAsync(new EmployeeIDCardInfo { Pin = 1, IDCardType = IDCardType.Passport, IDCard = "E12345678" }));
            // A device that lists only the Employee data type still builds the photo command,
            // which is then tagged with DataType Employee.
            var noFinger = _host.Service<ZKT240AttendanceService>(new DeviceModel { Id = "ATT2400001", ProducerCode = "ZKT", Version = "2.4.0", SupportDataType = { DeviceSupportDataType.Employee } });
            Assert.Equal(DeviceSupportDataType.Employee, (await noFinger.AddOrUpdateUserAsync(new EmployeePhotoInfo { Pin = 1, PhotoPath = "1.jpg" })).DataType);
        }

        [Fact]
        public async Task QueuedCommandsArePolledWithTheirFileAndConfirmedByTheirResults()
        {
            // A temporary file holding the bytes 1, 2, 3 shows up in the polled text as AQID.
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            var item = await _host.Service<ZKT240AttendanceService>("ATT2400001").AddOrUpdateUserAsync(new EmployeePhotoInfo { Pin = 1501, PhotoPath = file, FileSize = 3 });
            _host.Platform.Enqueue("ATT2400001", item);

            Assert.Equal($"C:{item.Id}:DATA UPDATE USERPIC Size=3\tContent=AQID\tPIN=1501\n", await _host.GetAsync("/iclock/getrequest?SN=ATT2400001"));
            // Only the queued id is confirmed. Id 42 was never queued, so it is left out of the
            // count.
            Assert.Equal("OK:1\n", await _host.PostAsync("/iclock/devicecmd?SN=ATT2400001", $"ID={item.Id}&Return=0&CMD=DATA\nID=42&Return=0&CMD=DATA\n"));
            // The confirmed command has left the queue, so the next poll is a bare OK.
            Assert.Equal("OK\n", await _host.GetAsync("/iclock/getrequest?SN=ATT2400001"));
        }
    }
}
