using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Microsoft.Extensions.Configuration;
using MySqlConnector;
using CalbeRa._5Service.BL;
using CalbeRa._5Service.Helper;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CalbeRa._5Service.Tests
{
    /// <summary>
    /// Loads the settings the way Worker does and reads what the jobs leave in the database, the
    /// gateway stand-in's record and the files. The service keeps its state in statics, so tests
    /// run one at a time.
    /// </summary>
    static class TestEnv
    {
        public static readonly string RepoRoot = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        public static readonly string GatewayRecord = "/var/tmp/plaza/gateway/received.jsonl";

        /// <summary>Worker.SetVariableValue then clsCommon.SetGlobalValues, as ExecuteAsync runs them.</summary>
        public static void Start(Dictionary<string, string> settings = null)
        {
            ConfigHelper.Config.Configuration = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
                .AddInMemoryCollection(settings ?? new Dictionary<string, string>())
                .Build();
            typeof(Worker).GetMethod("SetVariableValue", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new Worker(), null);
            clsSOLRIVIOGlobal.IsThreadStart = clsCommon.SetGlobalValues();
        }

        /// <summary>Settings for tests that need no database: logs under a fresh folder.</summary>
        public static string TempDrive()
        {
            string drive = Path.Combine(Path.GetTempPath(), "plaza-test-" + Guid.NewGuid().ToString("N")) + "/";
            ConfigHelper.Config.Drive = drive;
            ConfigHelper.Config.Seperator = "/";
            return drive;
        }

        public static DataTable Query(string sql, params object[] values)
        {
            DataTable dt = new DataTable();
            using (var con = new MySqlConnection(ConfigHelper.Config.ServerConString))
            using (var cmd = Command(con, sql, values))
            using (var da = new MySqlDataAdapter(cmd))
            {
                da.Fill(dt);
            }
            return dt;
        }

        public static int Exec(string sql, params object[] values)
        {
            using (var con = new MySqlConnection(ConfigHelper.Config.ServerConString))
            using (var cmd = Command(con, sql, values))
            {
                con.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Values bind to @p0, @p1, ... in order.</summary>
        private static MySqlCommand Command(MySqlConnection con, string sql, object[] values)
        {
            var cmd = new MySqlCommand(sql, con);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd;
        }

        /// <summary>A number no earlier test run has used, for lane transaction numbers.</summary>
        public static long NewNumber()
        {
            Thread.Sleep(2);
            return long.Parse(DateTime.Now.ToString("yyMMddHHmmssfff"));
        }

        private static DateTime lastLaneTime;

        /// <summary>
        /// Inserts a lane transaction as the lane system does. Each gets its own second, so the
        /// gateway transaction id made from lane and time is new.
        /// </summary>
        public static long Lane(int paymentType, string cardId = "", string tid = "", string vehicle = "MH04AB1234", int manual = 0, int tagClass = 4)
        {
            DateTime now = DateTime.Now;
            DateTime time = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
            lastLaneTime = time > lastLaneTime ? time : lastLaneTime.AddSeconds(1);
            long number = NewNumber();
            Exec("insert into lanetransactions (LaneTransactionNumber, PlazaID, LaneID, TransactionDateTime, PaymentType, IsManualFastag, CARDID, TIDNo, VehicleNumber, TagClassID, Fare) values (@p0, 1, 1, @p1, @p2, @p3, @p4, @p5, @p6, @p7, 100)",
                number, lastLaneTime, paymentType, manual, cardId, tid, vehicle, tagClass);
            return number;
        }

        /// <summary>The queued row of a lane transaction in an upload table, or null.</summary>
        public static DataRow Queued(string table, long number)
        {
            DataTable dt = Query("select * from " + table + " where HTransactionNumber = @p0", number);
            return dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        public static long GatewayMark()
        {
            return File.Exists(GatewayRecord) ? new FileInfo(GatewayRecord).Length : 0;
        }

        /// <summary>What the gateway stand-in received since the mark.</summary>
        public static List<JsonElement> GatewaySince(long mark)
        {
            var list = new List<JsonElement>();
            if (!File.Exists(GatewayRecord))
                return list;
            using (var fs = new FileStream(GatewayRecord, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(mark, SeekOrigin.Begin);
                foreach (string line in new StreamReader(fs).ReadToEnd().Split('\n').Where(l => l.Trim().Length > 0))
                    list.Add(JsonDocument.Parse(line).RootElement);
            }
            return list;
        }

        public static List<JsonElement> Received(long mark, string message)
        {
            return GatewaySince(mark).Where(r => r.GetProperty("message").ToString() == message).ToList();
        }

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(500);
            }
            return condition();
        }

        /// <summary>Starts a job's loop on a background thread, as Worker does.</summary>
        public static Thread Run(ThreadStart job)
        {
            Thread thread = new Thread(job);
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }
    }
}
