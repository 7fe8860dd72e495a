/*
 * Runs two clsICDApi maintenance routines against a real database and file tree. DeleteLogFile
 * must remove files by last-access age from the log, ReqPay and blacklist INIT folders.
 * MergeBlacklistFile must turn stored exception-list replies into the plaza's blacklist. Each test
 * plants its own rows or files and removes them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using CalbeRa._5Service.BL;
using CalbeRa._5Service.Helper;

namespace CalbeRa._5Service.Tests
{
    public class MaintenanceTests
    {
        [Fact]
        public void DeleteLogFileDeletesFilesNotReadForLogDelTimeDaysAndKeepsTheOthers()
        {
            string drive = Path.Combine(Path.GetTempPath(), "plaza-test-" + Guid.NewGuid().ToString("N")) + "/";
            // Points Drive at a fresh temp folder, so the three folders hold only the files
            // planted here.
            TestEnv.Start(new Dictionary<string, string> { ["Drive"] = drive });
            int days = ConfigHelper.Config.LogDelTime;
            var folders = new[] { drive + "BelroTo/Log", clsSOLRIVIOGlobal.TransactionsPath + "/ReqPay", clsSOLRIVIOGlobal.BlacklistPath + "/INIT" };
            foreach (string folder in folders)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(folder + "/old.xml", "x");
                // The ages straddle LogDelTime: with 7 days, old.xml was last read 8 days ago and
                // recent.xml 6 days ago, so only old.xml is past the limit.
                File.SetLastAccessTime(folder + "/old.xml", DateTime.Now.AddDays(-days - 1));
                File.WriteAllText(folder + "/recent.xml", "x");
                File.SetLastAccessTime(folder + "/recent.xml", DateTime.Now.AddDays(-days + 1));
            }
            try
            {
                clsICDApi.DeleteLogFile();

                foreach (string folder in folders)
                {
                    Assert.False(File.Exists(folder + "/old.xml"), folder + "/old.xml kept");
                    Assert.True(File.Exists(folder + "/recent.xml"), folder + "/recent.xml deleted");
                }
            }
            finally
            {
                Directory.Delete(drive, true);
            }
        }

        [Fact]
        public void MergeLoopReplacesThePlazaListWithAnInitListAppliesADiffAndStampsTheMerge()
        {
            TestEnv.Start();
            // An 18-digit timestamp number fits in a long and differs on each run; diff is one
            // more than init.
            long init = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
            long diff = init + 1;
            string[] tags = { "34161FA82032D6A8000000A1", "34161FA82032D6A8000000A2", "34161FA82032D6A8000000A3", "34161FA82032D6A8000000A4" };
            TestEnv.Exec("INSERT IGNORE INTO fastagblacklist (PlazaID, TagID, ExcCode) VALUES (1, @p0, '01')", tags[0]);
            // FastagReqFileID 2 marks the full exception list and 3 the query list, the same ids
            // the scheduled tests record for ReqGetException and ReqQueryExceptionList.
            TestEnv.Exec("INSERT INTO fastagrequest (FasTagRHID, PlazaID, FastagReqFileID, RequestTime, IsAcknowledge) VALUES (@p0, 1, 2, NOW(), 1), (@p1, 1, 3, NOW(), 1)", init, diff);
            // As the program that takes the gateway's replies stores them.
            TestEnv.Exec("INSERT INTO fastagexceptiontag (FasTagRHID, TagID, ExcCode, IsAdd) VALUES (@p0, @p2, '01', 1), (@p0, @p3, '01', 1), (@p1, @p3, '01', 0), (@p1, @p4, '01', 1)",
                init, diff, tags[1], tags[2], tags[3]);
            Thread loop = TestEnv.Run(clsICDApi.MergeBlacklistFile);
            try
            {
                Assert.True(TestEnv.WaitFor(() => TestEnv.Query("SELECT 1 FROM fastagrequest WHERE FasTagRHID IN (@p0, @p1) AND MergeTime IS NOT NULL", init, diff).Rows.Count == 2, 30));

                var list = TestEnv.Query("SELECT TagID FROM fastagblacklist WHERE PlazaID = 1 ORDER BY TagID").Rows.Cast<DataRow>().Select(r => r[0].ToString());
                // Traced: the init list replaces tags[0] with tags[1] and tags[2]; the diff then
                // removes tags[2] (IsAdd 0) and adds tags[3].
                Assert.Equal(new[] { tags[1], tags[3] }, list);
                var pending = clsCommon.GetGeneratedRequest().Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["FasTagRHID"]));
                Assert.DoesNotContain(init, pending);
                // Once merged, neither request is returned by GetGeneratedRequest.
                Assert.DoesNotContain(diff, pending);
            }
            finally
            {
                // Clearing IsThreadStart ends the loop, so Join returns before the rows are
                // deleted.
                clsSOLRIVIOGlobal.IsThreadStart = false;
                loop.Join();
                TestEnv.Exec("DELETE FROM fastagexceptiontag WHERE FasTagRHID IN (@p0, @p1)", init, diff);
                TestEnv.Exec("DELETE FROM fastagrequest WHERE FasTagRHID IN (@p0, @p1)", init, diff);
                TestEnv.Exec("DELETE FROM fastagblacklist WHERE PlazaID = 1 AND TagID IN (@p0, @p1, @p2, @p3)", tags[0], tags[1], tags[2], tags[3]);
            }
        }
    }
}
