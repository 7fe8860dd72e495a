/*
 * Runs one pass of clsICDApi.BlacklistRequestFromApi in a class fixture and lets each fact read
 * what it sent to the test gateway and left in the database and files. The fixture makes the
 * exception list due in the current minute. It also puts the repository's date command first on
 * PATH with PLAZA_CLOCK_FILE set, seeds three lane transactions, and takes a gateway mark so only
 * messages sent after it are counted. QueryExceptionTests drive ReqQueryException and
 * clsBankApi.RequestUsingAsyncApi on their own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;
using CalbeRa._5Service.BL;
using CalbeRa._5Service.Helper;

namespace CalbeRa._5Service.Tests
{
    /// <summary>
    /// One pass of BlacklistRequestFromApi as Worker starts it, with the exception list due this
    /// minute and the clock set through the clock stand-in; the facts below read what it left.
    /// </summary>
    public class ScheduledPass : IDisposable
    {
        public readonly long Mark;
        public readonly string ClockFile = Path.Combine(Path.GetTempPath(), "clock-" + Guid.NewGuid().ToString("N") + ".log");
        public readonly long Tagged, Manual, Unknown;
        private readonly string path = Environment.GetEnvironmentVariable("PATH");

        public ScheduledPass()
        {
            // After second 45 it sleeps to second 1 of the next minute, so at second 50 it sleeps
            // 11 seconds and the OperationTime set below is still the current minute when the
            // thread starts.
            if (DateTime.Now.Second > 45)
                Thread.Sleep((61 - DateTime.Now.Second) * 1000);
            TestEnv.Start();
            // API 2's OperationTime becomes this minute at second zero, so the exception list is
            // due now; Dispose puts back the fixed value.
            TestEnv.Exec("update fastagapi set OperationTime = @p0 where APIID = 2", DateTime.Now.ToString("HH:mm:00"));
            Environment.SetEnvironmentVariable("PLAZA_CLOCK_FILE", ClockFile);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(TestEnv.RepoRoot, "stubs") + ":" + path);
            // Start runs again so IsChangeServerTime 1 overrides the loaded setting.
            TestEnv.Start(new Dictionary<string, string> { { "IsChangeServerTime", "1" } });

            // Three lanes: a known tag, a manual lane with only a registration number, and a tag
            // the gateway returns no details for.
            Tagged = TestEnv.Lane(1, "34161FA82032D69802E3B6C1", "", "");
            Manual = TestEnv.Lane(3, "", "", "KA01EF4321", manual: 1, tagClass: 0);
            Unknown = TestEnv.Lane(1, "FFFFFFFFFFFFFFFFFFFFFFFF", "", "");
            Mark = TestEnv.GatewayMark();
            // One second early, so a request stamped in the starting second still passes the >=
            // check.
            DateTime started = DateTime.Now.AddSeconds(-1);

            Thread thread = TestEnv.Run(clsICDApi.BlacklistRequestFromApi);
            // Waits up to 240 seconds for a request with FastagReqFileID 12 after the start; the
            // flag is cleared either way, and Join waits for the pass to end.
            TestEnv.WaitFor(() => TestEnv.Query("select 1 from fastagrequest where FastagReqFileID = 12 and RequestTime >= @p0", started).Rows.Count > 0, 240);
            clsSOLRIVIOGlobal.IsThreadStart = false;
            thread.Join();
        }

        public void Dispose()
        {
            TestEnv.Exec("update fastagapi set OperationTime = '00:05:00' where APIID = 2");
            ConfigHelper.Config.IsChangeServerTime = 0;
            Environment.SetEnvironmentVariable("PATH", path);
        }

        public JsonElement Sent(string message)
        {
            // Exactly one message of that type since Mark, or the fact fails.
            return Assert.Single(TestEnv.Received(Mark, message));
        }

        public static string MsgId(JsonElement sent)
        {
            // Pulls the digits of msgId out of the sent body; a body without one gives an empty
            // string.
            return Regex.Match(sent.GetProperty("body").GetString(), "msgId=\"(\\d+)\"").Groups[1].Value;
        }

        public bool Recorded(JsonElement sent, int fileId)
        {
            // True when the request was recorded under its msgId with the expected file id.
            return TestEnv.Query("select 1 from fastagrequest where FasTagRHID = @p0 and FastagReqFileID = @p1", MsgId(sent), fileId).Rows.Count == 1;
        }
    }

    public class ScheduledRequestTests : IClassFixture<ScheduledPass>
    {
        private readonly ScheduledPass pass;

        public ScheduledRequestTests(ScheduledPass pass)
        {
            this.pass = pass;
        }

        [Fact]
        public void ExceptionListGoesAtItsOperationTimeAndIsRecorded()
        {
            JsonElement sent = pass.Sent("ReqGetException");
            Assert.Equal("/etc/ReqGetException", sent.GetProperty("path").GetString());
            // The exception list request is recorded under file id 2.
            Assert.True(pass.Recorded(sent, 2));
        }

        [Fact]
        public void ExemptionAndDiscountGoToTheQueryExceptionPathAndAreRecorded()
        {
            JsonElement exemption = pass.Sent("ReqExemption");
            JsonElement discount = pass.Sent("ReqDiscount");
            // Both go to the same query path, so only their file ids, 4 and 5, tell them apart in
            // the table.
            Assert.Equal("/etc/ReqQueryExceptionList", exemption.GetProperty("path").GetString());
            Assert.Equal("/etc/ReqQueryExceptionList", discount.GetProperty("path").GetString());
            Assert.True(pass.Recorded(exemption, 4));
            Assert.True(pass.Recorded(discount, 5));
        }

        [Fact]
        public void TimeSyncReplyIsSavedAndTheClockStandInGetsTheGatewayTime()
        {
            // The saved reply lives under RespSyncTime in today's folder, named by the request's
            // msgId; its serverTime, reformatted, must be the only line the date command wrote.
            string reply = File.ReadAllText(clsSOLRIVIOGlobal.TransactionsPath + "/RespSyncTime/" + DateTime.Now.ToString("dd-MM-yyyy") + "/" + ScheduledPass.MsgId(pass.Sent("ReqSyncTime")) + ".xml");
            string serverTime = (string)XElement.Parse(reply).Element("Resp").Element("Time").Attribute("serverTime");
            Assert.Equal(new[] { DateTime.Parse(serverTime).ToString("yyyy-MM-dd HH:mm:ss") }, File.ReadAllLines(pass.ClockFile));
        }

        [Fact]
        public void HeartbeatIsOneDocumentNamingEachLane()
        {
            JsonElement sent = pass.Sent("ReqHeartBeat");
            XElement doc = XElement.Parse(sent.GetProperty("body").GetString());
            var lanes = TestEnv.Query("select LaneID from fastaglane where PlazaID = 1 order by LaneID").Rows.Cast<DataRow>().Select(r => r[0].ToString());
            // Lane ids in the heartbeat must match the plaza's lanes in the same order, and the
            // heartbeat must be recorded under file id 10.
            Assert.Equal(lanes, doc.Descendants("Lane").Select(l => (string)l.Attribute("id")));
            Assert.True(pass.Recorded(sent, 10));
        }

        [Fact]
        public void TagDetailsAreCopiedOntoTheLaneTransactions()
        {
            string select = "select CARDID, TIDNo, VehicleNumber, TagClassID from lanetransactions where LaneTransactionNumber = @p0";
            // The known tag gets its TID, number and class 5; the manual lane is matched by its
            // number and gets the tag id and class 7.
            Assert.Equal(new object[] { "34161FA82032D69802E3B6C1", "E2801160600002084A7C1F22", "MH12CD5678", 5 }, TestEnv.Query(select, pass.Tagged).Rows[0].ItemArray);
            Assert.Equal(new object[] { "34161FA82032D69802E3B6C2", "E2801160600002084A7C1F23", "KA01EF4321", 7 }, TestEnv.Query(select, pass.Manual).Rows[0].ItemArray);
            // The unknown tag keeps its id and class 4 with an empty TID and number, and no
            // tag-details row is stored for it.
            Assert.Equal(new object[] { "FFFFFFFFFFFFFFFFFFFFFFFF", "", "", 4 }, TestEnv.Query(select, pass.Unknown).Rows[0].ItemArray);
            Assert.Equal(0, TestEnv.Query("select 1 from fastagtagdeails where TAGID = 'FFFFFFFFFFFFFFFFFFFFFFFF'").Rows.Count);
        }

        [Fact]
        public void IssuerListIsSavedFromTheReply()
        {
            JsonElement sent = pass.Sent("ReqListParticipant");
            // It goes on the first pass with the other scheduled requests: that pass sent one heartbeat.
            Assert.Single(TestEnv.Received(pass.Mark, "ReqHeartBeat"));
            Assert.True(File.Exists(clsSOLRIVIOGlobal.TransactionsPath + "/RespListParticipants/" + DateTime.Now.ToString("dd-MM-yyyy") + "/" + ScheduledPass.MsgId(sent) + ".xml"));
            // Each row of participants.csv after its header must appear exactly once in
            // fastagparticipant.
            foreach (string line in File.ReadAllLines(Path.Combine(TestEnv.RepoRoot, "stubs/participants.csv")).Skip(1))
            {
                string[] f = line.Split(',');
                Assert.Equal(1, TestEnv.Query("select 1 from fastagparticipant where name = @p0 and issuerIin = @p1 and shortCode = @p2 and bankCode = @p3", f[0], f[1], f[2], f[3]).Rows.Count);
            }
        }
    }

    public class QueryExceptionTests
    {
        [Fact]
        public void QueryExceptionListIsRecordedThenSentOnceInItsMinute()
        {
            TestEnv.Start();
            // Waits up to 180 seconds for minute 2 or minute 5 and later, before second 40, so the
            // 20-second wait and 3-second pause stay in the same minute.
            TestEnv.WaitFor(() => DateTime.Now.Second < 40 && (DateTime.Now.Minute == 2 || DateTime.Now.Minute >= 5), 180);
            // The interval for this minute is 60 at minute 2, otherwise the minute less 2, so
            // minute 7 gives 5; the wait skips minutes 3 and 4.
            clsSOLRIVIOGlobal.ReqQueryExceptionTime = DateTime.Now.Minute == 2 ? 60 : DateTime.Now.Minute - 2;
            long mark = TestEnv.GatewayMark();

            Thread thread = TestEnv.Run(clsICDApi.ReqQueryException);
            bool sent = TestEnv.WaitFor(() => TestEnv.Received(mark, "ReqQueryExceptionList").Count > 0, 20);
            // The extra three seconds give a second send time to show up before the single-send
            // check.
            Thread.Sleep(3000);
            clsSOLRIVIOGlobal.IsThreadStart = false;
            thread.Join();

            Assert.True(sent);
            JsonElement request = Assert.Single(TestEnv.Received(mark, "ReqQueryExceptionList"));
            Assert.Equal(1, TestEnv.Query("select 1 from fastagrequest where FasTagRHID = @p0 and FastagReqFileID = 3", ScheduledPass.MsgId(request)).Rows.Count);
        }

        [Fact]
        public async Task AsyncRequestIsUploadedOnlyOnA200Reply()
        {
            TestEnv.Start();
            string syncTime = clsCommon.GetBlacklistRequestData(clsSOLRIVIOGlobal.ServerConString, clsSOLRIVIOGlobal.ReqSyncTimeOptType).Replace("$RequestNo", "1");
            clsApiResponse reply = await clsBankApi.RequestUsingAsyncApi(new clsApiResponse { TollRequestNo = TestEnv.NewNumber(), ReqFor = "ReqSyncTime" }, clsSOLRIVIOGlobal.ReqSyncTimeApiPath, syncTime);
            Assert.True(reply.isUpload);
            // The time-sync request gets a reply holding RespSyncTime and is marked uploaded.
            Assert.Contains("<etc:RespSyncTime", reply.Result);

            string heartbeat = clsCommon.GetHHRequestData(clsSOLRIVIOGlobal.ServerConString, clsSOLRIVIOGlobal.ReqHBOptType).Replace("$RequestNo", "2");
            reply = await clsBankApi.RequestUsingAsyncApi(new clsApiResponse { TollRequestNo = TestEnv.NewNumber(), ReqFor = "ReqHB" }, clsSOLRIVIOGlobal.ReqHBApiPath, heartbeat);
            Assert.False(reply.isUpload);
            // The heartbeat gets 202 Accepted rather than 200, so it is not marked uploaded and
            // the status goes into RequestError.
            Assert.StartsWith("StatusCode=Accepted", reply.RequestError);
        }
    }
}
