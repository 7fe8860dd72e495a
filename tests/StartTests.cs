/*
 * Starts the built service as a separate dotnet process and reads its type 0 log to see that it
 * starts and launches nine threads. It then checks that TestEnv.Start fills the globals from
 * database rows; the rows it changes are restored in a finally before the asserts run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using CalbeRa._5Service.BL;
using CalbeRa._5Service.Helper;

namespace CalbeRa._5Service.Tests
{
    public class StartTests
    {
        [Fact]
        public void ServiceStartsEveryEnabledThread()
        {
            string log = "/var/tmp/plaza/BelroTo/Log/" + DateTime.Now.ToString("yyyy-MM-dd") + "_0.log";
            // Only text added after this offset is read, so lines from earlier runs on the same
            // day do not count.
            long mark = File.Exists(log) ? new FileInfo(log).Length : 0;
            var lines = new Func<string[]>(() =>
            {
                if (!File.Exists(log))
                    return new string[0];
                // FileShare.ReadWrite lets the log be read while the service still has it open for
                // writing.
                using (var fs = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fs.Seek(mark, SeekOrigin.Begin);
                    return new StreamReader(fs).ReadToEnd().Split('\n');
                }
            });

            using (Process service = Process.Start(new ProcessStartInfo("dotnet", "CalbeRa.5Service.dll") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true }))
            {
                bool started = TestEnv.WaitFor(() => lines().Any(l => l.Contains("OnStart, Service Started Successfully.")), 90);
                // Kill(true) ends the process tree before the assert, so a failed start does not
                // leave the service running.
                service.Kill(true);
                service.WaitForExit();
                Assert.True(started);
            }
            // Nine thread start lines must follow, one for each enabled thread.
            Assert.Equal(9, lines().Count(l => l.Contains("Thread Started Successfully.")));
        }

        [Fact]
        public void StartFillsTheGlobalsFromTheDatabase()
        {
            TestEnv.Start();
            TestEnv.Exec("update mbelrototabletype set ShortDesc = 'LPICTest' where TypeID = 39 and MTTTID = 1");
            // DefaultReqTime becomes the API id for rows 12 and 13, so the expected intervals
            // trace out as 12 for ReqIssuerTime on both classes and 13 for ReqPayMApiTime, while
            // the others keep 1.
            TestEnv.Exec("update fastagapi set DefaultReqTime = APIID where APIID in (12, 13)");
            try
            {
                TestEnv.Start();
            }
            finally
            {
                TestEnv.Exec("update mbelrototabletype set ShortDesc = 'LPICImage' where TypeID = 39 and MTTTID = 1");
                TestEnv.Exec("update fastagapi set DefaultReqTime = 1 where APIID in (12, 13)");
            }
            Assert.Equal("LPICTest", ConfigHelper.Config.LPICImage);
            // Each API row sets its own intervals: cash (11) and tag pay (1) keep theirs.
            Assert.Equal(new[] { 1, 1, 12, 12, 13 }, new[] { clsSOLRIVIOGlobal.ReqCashPayTime, clsSOLRIVIOGlobal.ReqPayApiTime, clsSOLRIVIOGlobal.ReqIssuerTime, clsICDApi.ReqIssuerTime, clsSOLRIVIOGlobal.ReqPayMApiTime });
            Assert.True(clsSOLRIVIOGlobal.IsThreadStart);
            Assert.Equal(1, clsSOLRIVIOGlobal.PlazaId);
            Assert.Equal("/var/tmp/plaza//Transactions", clsSOLRIVIOGlobal.TransactionsPath);
            Assert.Equal("http://127.0.0.1:18080/etc/ReqChkTxn", clsSOLRIVIOGlobal.ReqChkTxnApiPath);
            Assert.Equal(".jpg", clsSOLRIVIOGlobal.ImageFormat);
        }
    }
}
