/*
 * Drives a 3.0.1 access panel through the shared test host and checks several things: the
 * registration and push answers, command polling with the panel's short command ids and its
 * one-time time rule, real-time and transaction uploads turned into attendance records, and the
 * command texts the service builds. Every test in the class shares one host and its in-memory
 * platform. Records written by other tests stay in the log, so each check picks its record by a
 * pin that no other test uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VelraTro.Security.Model;
using Xunit;

namespace VelraTro.Security.Hardware.ZKT.Tests
{
    /// <summary>
    /// The 3.0.1 access panel ACC3010001.
    /// </summary>
    public class Access301Tests : IClassFixture<TerminalHost>
    {
        private const string Sn = "ACC3010001";
        private readonly TerminalHost _host;

        public Access301Tests(TerminalHost host) => _host = host;

        /// <summary>
        /// Drops the "C:{Id}:" prefix that a built command starts with, so assertions compare only
        /// the text the panel runs; for Id 15 the prefix "C:15:" is five characters long.
        /// </summary>
        private static string WireText(CommandItem item) => item.Command.Substring($"C:{item.Id}:".Length);

        [Fact]
        public async Task RegistrationAnswersTheCodeTheSettingsAndTheRegistrationText()
        {
            // Registration with DeviceType=acc is answered with the serial number as the registry
            // code.
            Assert.Equal($"RegistryCode={Sn}\n", await _host.PostAsync($"/iclock/registry?SN={Sn}", "DeviceType=acc"));

            var push = await _host.GetAsync($"/iclock/push?SN={Sn}");
            Assert.StartsWith("ServerVersion=3.0.1\n", push);
            // Each push carries a 32-character lowercase hex session id, and a second push must
            // not repeat the first one's text.
            Assert.Matches("\nSessionID=[0-9a-f]{32}\n", push);
            Assert.NotEqual(push, await _host.GetAsync($"/iclock/push?SN={Sn}"));

            // After registration, the cdata reply opens with the registration lines ahead of the
            // server version.
            Assert.StartsWith($"registry=ok\nRegistryCode={Sn}\nServerVersion=3.0.1\n", await _host.GetAsync($"/iclock/cdata?SN={Sn}"));
        }

        [Fact]
        public async Task PollingSendsShortIdsAndTheTimeRuleOnceAndResultsConfirmTheQueuedIds()
        {
            // Builds two commands and queues them under their own long ids; the panel is expected
            // to see them under shorter ids.
            var service = _host.Service<ZKT301AttendanceService>(Sn);
            var reboot = await service.RebootAsync();
            var query = await service.QueryUserAsync(new QueryEmployeeInfo { Pin = 7 });
            _host.Platform.Enqueue(Sn, reboot);
            _host.Platform.Enqueue(Sn, query);

            // Commands in one poll are separated by a blank CRLF line, and the trailing newline is
            // trimmed off the last one. The first poll holds the time rule under id 1, ahead of
            // the two queued commands.
            var first = (await _host.GetAsync($"/iclock/getrequest?SN={Sn}")).TrimEnd('\n').Split("\r\n\r\n");
            Assert.Equal(3, first.Length);
            Assert.StartsWith("C:1:DATA UPDATE timezone TimezoneId=1\tSunTime1=2359\tSunTime2=0\tSunTime3=0\tMonTime1=2359", first[0]);
            Assert.Contains("\tThuTime1=2359\tThuTime2=0\tThuTime3=0\tFriTime1=2359", first[0]);
            // The reboot comes back under a short id that must differ from the queued item's long
            // id; the captured id is reused below to confirm it.
            var rebootShortId = Regex.Match(first[1], "^C:(\\d+):CONTROL DEVICE 03000000$").Groups[1].Value;
            Assert.NotEqual("", rebootShortId);
            Assert.NotEqual(reboot.Id.ToString(), rebootShortId);
            Assert.Matches("^C:\\d+:DATA QUERY tablename=user,fielddesc=\\*,filter=\\*$", first[2]);

            // A second poll leaves the time rule out but still sends both queued commands, since
            // neither has been confirmed yet.
            Assert.Equal(2, (await _host.GetAsync($"/iclock/getrequest?SN={Sn}")).Split("\r\n\r\n").Length);

            // Results for the time rule's id 1 and the reboot's short id are both accepted.
            // Afterwards only the user query is still polled.
            Assert.Equal("OK:2\n", await _host.PostAsync($"/iclock/devicecmd?SN={Sn}", $"ID=1&Return=0&CMD=DATA\nID={rebootShortId}&Return=0&CMD=CONTROL\n"));
            Assert.Matches("^C:\\d+:DATA QUERY tablename=user", await _host.GetAsync($"/iclock/getrequest?SN={Sn}"));
        }

        [Fact]
        public async Task RealTimeEventsWithAPersonBecomeRealRecords()
        {
            // Two real-time lines are posted, but the reply counts only one: the line naming
            // person 2001. The line with pin 0 and event 28 is not counted.
            var body = "time=2026-12-13 08:00:00\tpin=2001\tcardno=0\teventaddr=1\tevent=0\tinoutstatus=1\tverifytype=4\tindex=7\n"
                + "time=2026-12-13 08:00:05\tpin=0\tcardno=0\teventaddr=1\tevent=28\tinoutstatus=2\tverifytype=200\tindex=8\n";

            Assert.Equal("OK:1\n", await _host.PostAsync($"/iclock/cdata?SN={Sn}&table=rtlog", body));

            var log = Assert.Single(_host.Written<AttendanceItem>(), a => a.EmployeePin == "2001");
            // On the record, inoutstatus becomes Status and verifytype becomes Verify.
            Assert.Equal((Sn, new DateTime(2026, 12, 13, 8, 0, 0), 1, 4, AttendanceItemType.Real), (log.Sn, log.Time, log.Status, log.Verify, log.Type));
        }

        [Fact]
        public async Task TransactionsWithAPinBecomeRealRecords()
        {
            // time_second counts seconds: 86401 is one day plus one second, which matches the
            // 00:00:01 on the second day in the expected time. The line with pin 0 is not counted.
            var body = "transaction cardno=0\tpin=2002\tverified=1\tdoorid=1\teventtype=0\tinoutstatus=0\ttime_second=86401\n"
                + "transaction cardno=0\tpin=0\tverified=1\tdoorid=1\teventtype=0\tinoutstatus=0\ttime_second=86401\n";

            Assert.Equal("OK:1\n", await _host.PostAsync($"/iclock/querydata?SN={Sn}&type=transaction&table=transaction", body));

            var log = Assert.Single(_host.Written<AttendanceItem>(), a => a.EmployeePin == "2002");
            Assert.Equal((Sn, new DateTime(2000, 1, 2, 0, 0, 1), 1, AttendanceItemType.Real), (log.Sn, log.Time, log.Verify, log.Type));
        }

        [Fact]
        public async Task EmployeeSyncWritesNewerTemplatesAndFacesAndQueriesOlderOrMissingOnes()
        {
            var service = _host.Service<ZKT301AttendanceService>(Sn);
            var time = new DateTime(2026, 12, 1);
            // Pin and EmployeePin differ so the texts show which one each line uses: the user and
            // fingerprint lines carry 0009, while the face and query lines carry 9.
            var employee = new Employees { Pin = 9, EmployeePin = "0009", Name = "Ann", CardNo = 123, Password = "1", LastModifyTime = time };
            const string user = "DATA UPDATE user CardNo=123\tPin=0009\tPassword=1\tGroup=0\tStartTime=0\tEndTime=0\tName=Ann\tSuperAuthorize=0\tDisable=0";

            employee.FingerPrints = new List<EmployeeFingerPrint>
            {
                new EmployeeFingerPrint { FingerID = 1, Template = "T1", LastModifyTime = time.AddDays(2) },
                new EmployeeFingerPrint { FingerID = 2, Template = "T2", LastModifyTime = time.AddDays(3) },
            };
            employee.Faces = new List<EmployeeFace> { new EmployeeFace { Template = "F1", LastModifyTime = time.AddDays(1) } };
            // Both fingerprints and the face are newer than the employee. Even so, the expected
            // lines are only the user line, the template for FingerID 2 and the face.
            Assert.Equal(new[]
            {
                user,
                "DATA UPDATE templatev10 Pin=0009\tFingerID=2\tValid=1\tTemplate=T2",
                "DATA UPDATE BIOPHOTO Size=2\tValid=1\tPIN=9\tFID=0\tTMP=F1",
            }, (await service.AddOrUpdateUserAsync(employee)).Select(WireText));

            // The only fingerprint is now older than the employee and there are no faces. So the
            // texts after the user line become queries for both tables, filtered on Pin 9.
            employee.FingerPrints = new List<EmployeeFingerPrint> { new EmployeeFingerPrint { FingerID = 1, Template = "T1", LastModifyTime = time.AddDays(-1) } };
            employee.Faces = null;
            Assert.Equal(new[]
            {
                user,
                "DATA QUERY tablename=templatev10,fielddesc=*,filter=Pin=9",
                "DATA QUERY tablename=biophoto,fielddesc=*,filter=Pin=9",
            }, (await service.AddOrUpdateUserAsync(employee)).Select(WireText));
        }

        [Fact]
        public async Task BuildersGiveTheWireTexts()
        {
            var service = _host.Service<ZKT301AttendanceService>(Sn);

            // The user query asks for every user although Pin 7 is given, and the log query
            // carries no part of its date range.
            Assert.Equal(new[]
            {
                "DATA DELETE user Pin=E7",
                "DATA DELETE user Pin=*",
                "CONTROL DEVICE 03000000",
                "DATA QUERY tablename=user,fielddesc=*,filter=*",
                "DATA QUERY tablename=transaction,fielddesc=*,filter=*",
            }, new[]
            {
                await service.DeleteUserAsync(new QueryEmployeeInfo { Pin = 7, EmployeePin = "E7" }),
                await service.ClearDataAsync(),
                await service.RebootAsync(),
                await service.QueryUserAsync(new QueryEmployeeInfo { Pin = 7 }),
                await service.QueryAttendLogAsync(new DateTimeRange { Min = new DateTime(2026, 12, 1), Max = new DateTime(2026, 12, 2) }),
            }.Select(WireText));
        }
    }
}
