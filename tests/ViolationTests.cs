/*
 * Integration tests for the violation loop. Each test seeds a failed tag transaction across three
 * tables, or only its image names, and places image files where the service looks for them. The
 * tests then run the loop on a thread, or call the NH2 image mover directly, and check the
 * database, the day's log, the SFTP inbound folder and what the gateway received. The static flag
 * clsSOLRIVIOGlobal.IsVioThStart is shared with the loop, so RunViolationLoop must clear it and
 * join the thread before the next test starts. Every test deletes its rows and files in a finally
 * block.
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
    public class ViolationTests
    {
        /// <summary>
        /// The lane is written three ways: "009" in Txnid, "09" in image names and the Lane09
        /// folder, and plain "9" in the profiler folder.
        /// </summary>
        const int Lane = 9;
        /// <summary>
        /// The tests expect uploaded images to appear in this folder.
        /// </summary>
        const string SftpImages = "/home/plazasftp/Inbound/Images/";

        /// <summary>A lane tag transaction the gateway did not know, as the transfer, upload and check transaction leave it.</summary>
        class Failed
        {
            /// <summary>
            /// A fresh number for each instance. It serves as the lane transaction number, the
            /// upload HTransactionNumber, and the base of the AVC and profiler names.
            /// </summary>
            public long Number = TestEnv.NewNumber();
            /// <summary>
            /// Today's date at the current time cut to whole seconds, so the stored time matches
            /// every formatted name. For example, 14:05:07.8 becomes 14:05:07, and Txnid ends in
            /// 140507, giving 6 + 3 + 12 = 21 characters.
            /// </summary>
            public DateTime Time = DateTime.Today.AddSeconds((int)DateTime.Now.TimeOfDay.TotalSeconds);
            public string Txnid => "536743" + Lane.ToString("000") + Time.ToString("ddMMyyHHmmss");
            // Lane at [3-4], shift at [5], date ddMMyy at [6-11]: the places read for a lane
            // transaction number that is not 18 characters long (NH2: for a 23-character name).
            public string Front => "FRI" + Lane.ToString("00") + "1" + Time.ToString("ddMMyyHHmmss") + "F.jpg";
            public string Rear => "RRI" + Lane.ToString("00") + "1" + Time.ToString("ddMMyyHHmmss") + "R.jpg";
            /// <summary>
            /// The same AVC number stored on the lane row, with .jpg added.
            /// </summary>
            public string Profiler => "AVC" + Number + ".jpg";

            /// <summary>
            /// With store false, only the names are built. The NH2 test needs files, not rows.
            /// </summary>
            public Failed(bool store = true)
            {
                if (!store)
                    return;
                TestEnv.Exec("INSERT INTO lanetransactions (LaneTransactionNumber, PlazaID, LaneID, TransactionDateTime, PaymentType, CARDID, TIDNo, VehicleNumber, TagClassID, Fare, FRIMAGENAME, REARVIMAGENAME, AVCTransactionNumber) " +
                    "VALUES (@p0, 1, @p1, @p2, 1, '34161FA82032D6A800000009', 'E2000019060C0209', 'MH04VT0009', 4, 100, @p3, @p4, @p5)", Number, Lane, Time, Front, Rear, "AVC" + Number);
                TestEnv.Exec("INSERT INTO fasttagtransactionupload (HTransactionNumber, Txnid, TransactionDetails, IsTagTfd) VALUES (@p0, @p1, '', 1)", Number, Txnid);
                // Result FAILURE marks the transaction as failed. Txnid goes into
                // FastagTransactionNumber, Number into both TollRequestNo and
                // LaneTransactionNumber, and Time into both time columns.
                TestEnv.Exec("INSERT INTO fastagtollreconciliation (FastagTransactionNumber, ProjectID, PlazaID, TollRequestNo, LaneTransactionNumber, TollZoneId, TransactionDateTime, TagId, TID, RequestTime, RespCode, Result, ErrCode) " +
                    "VALUES (@p0, 1, 1, @p1, @p1, '536743', @p2, '34161FA82032D6A800000009', 'E2000019060C0209', @p2, '000', 'FAILURE', '305')", Txnid, Number, Time);
            }

            /// <summary>
            /// Rows are removed with the violation first and the lane transaction last. Then the
            /// SFTP copies are deleted. For an unstored instance, the deletes match no rows.
            /// </summary>
            public void Delete()
            {
                TestEnv.Exec("DELETE FROM fastagviolation WHERE LaneTransactionNumber = @p0", Number);
                TestEnv.Exec("DELETE FROM fastagtollreconciliation WHERE FastagTransactionNumber = @p0", Txnid);
                TestEnv.Exec("DELETE FROM fasttagtransactionupload WHERE HTransactionNumber = @p0", Number);
                TestEnv.Exec("DELETE FROM lanetransactions WHERE LaneTransactionNumber = @p0", Number);
                foreach (string f in new[] { Front, Rear, Profiler })
                    File.Delete(SftpImages + f);
            }
        }

        /// <summary>
        /// Lane numbers of violations not yet sent. They bound the wait times and let a test find
        /// the violations it created.
        /// </summary>
        static HashSet<long> Unsent()
        {
            return TestEnv.Query("SELECT LaneTransactionNumber FROM fastagviolation WHERE IsUpload = 0").Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r[0])).ToHashSet();
        }

        /// <summary>
        /// Returns null until the violation exists, which makes it usable as a polling condition.
        /// </summary>
        static DataRow Violation(long number)
        {
            return TestEnv.Query("SELECT * FROM fastagviolation WHERE LaneTransactionNumber = @p0", number).Rows.Cast<DataRow>().FirstOrDefault();
        }

        /// <summary>
        /// Creates the folder if needed and writes placeholder content. It returns the full path so
        /// the test can delete the file afterwards.
        /// </summary>
        static string Write(string folder, string name)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), "image");
            return Path.Combine(folder, name);
        }

        static string Log(int type)
        {
            string path = ConfigHelper.Config.Drive + "BelroTo/Log/" + DateTime.Now.ToString("yyyy-MM-dd") + "_" + type + ".log";
            // ReadWrite sharing lets the log be opened while the service still holds it for
            // writing.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(fs).ReadToEnd();
        }

        /// <summary>Starts the violation loop as Worker does, and stops it after the check.</summary>
        static void RunViolationLoop(Action check)
        {
            // The flag is set before the thread starts. Clearing it in the finally block is what
            // ends the loop, even when the check fails. The Join then keeps the loop from running
            // into the next test.
            clsSOLRIVIOGlobal.IsVioThStart = true;
            Thread loop = TestEnv.Run(clsICDApi.ViolationUploadToApi);
            try
            {
                check();
            }
            finally
            {
                clsSOLRIVIOGlobal.IsVioThStart = false;
                loop.Join();
            }
        }

        [Fact]
        public void ViolationLoopGeneratesAViolationFromAFailedTransaction()
        {
            TestEnv.Start();
            HashSet<long> before = Unsent();
            var t = new Failed();
            try
            {
                // Any unsent violation already there is sent first, two minutes each.
                RunViolationLoop(() => Assert.True(TestEnv.WaitFor(() => Violation(t.Number) != null, 60 + 130 * before.Count)));

                DataRow v = Violation(t.Number);
                Assert.Equal(t.Txnid, v["FastagTransactionNumber"]);
                // IsUpload 0 means the violation was generated but not yet sent.
                Assert.Equal(0, Convert.ToInt32(v["IsUpload"]));
                string doc = Convert.ToString(v["TransactionDetails"]);
                Assert.Contains("<etc:ReqViolation", doc);
                Assert.Contains("<Txn id=\"" + t.Txnid + "\"", doc);
                // At generation, the front and rear names are filled in, while the profiler
                // attributes stay as placeholders.
                Assert.Contains("frontImage=\"" + t.Front + "\" rearImage=\"" + t.Rear + "\" profilerImage=\"$ProfilerImage\" profilerPath=\"$ProfilerPath\"", doc);
                Assert.Contains("Violation Generated Successfully. " + t.Txnid, Log(5));
            }
            finally
            {
                t.Delete();
                // Violations made from other failed transactions would be sent by the next run.
                foreach (long n in Unsent().Except(before))
                    TestEnv.Exec("DELETE FROM fastagviolation WHERE LaneTransactionNumber = @p0", n);
            }
        }

        [Fact]
        public void ViolationLoopUploadsTheImagesThenSendsTheViolationAndMarksItSent()
        {
            // Generation is off, so a violation is created only by the stored procedure below, and
            // the loop only sends.
            TestEnv.Start(new Dictionary<string, string> { ["IsGenerateViolation"] = "0" });
            int waiting = Unsent().Count;
            var t = new Failed();
            // The violation as GenerateViolation leaves it.
            TestEnv.Exec("CALL usp_Fastag_GenerateValidation(@p0, '2')", t.Txnid);
            // Snap folder for the transaction's day. The Shift(1) part matches the shift digit in
            // the image names.
            string snap = ConfigHelper.Config.TransactionImagePath + "Project/Plaza/Snap/" + t.Time.ToString("yyyy-MM-dd") + "/Lane09/Shift(1)/";
            var images = new[] { Write(snap, t.Front), Write(snap, t.Rear), Write(ConfigHelper.Config.ProfilerImagePath + t.Time.ToString("ddMMyyyy") + "/" + Lane, t.Profiler) };
            // Only gateway requests received after this mark are read.
            long mark = TestEnv.GatewayMark();
            try
            {
                // The limit allows one slot per waiting violation plus this one, plus 30. With two
                // waiting, that is 130 × 3 + 30 = 420.
                RunViolationLoop(() => Assert.True(TestEnv.WaitFor(() => Convert.ToInt32(Violation(t.Number)["IsUpload"]) == 1, 130 * (waiting + 1) + 30)));

                foreach (string f in new[] { t.Front, t.Rear, t.Profiler })
                    Assert.True(File.Exists(SftpImages + f), f + " not on the SFTP server");
                // Single fails if this violation was sent zero times or more than once.
                string body = TestEnv.Received(mark, "ReqViolation").Select(r => r.GetProperty("body").GetString()).Single(b => b.Contains(t.Txnid));
                // The profiler placeholders are replaced when the violation is sent.
                Assert.Contains("profilerImage=\"" + t.Profiler + "\" profilerPath=\"/PLZA/Inbound/Images/\"", body);
                // TollRequestNo is read again after sending and must equal the msgId in the sent
                // body.
                Assert.Contains("msgId=\"" + Violation(t.Number)["TollRequestNo"] + "\"", body);
            }
            finally
            {
                t.Delete();
                foreach (string f in images)
                    File.Delete(f);
            }
        }

        [Fact]
        public void Nh2ImagesAreTakenFromTheirYearMonthDateFolders()
        {
            TestEnv.Start();
            var t = new Failed(store: false);
            // NH2 layout: a yyyy/MM/yyyy-MM-dd day folder under separate LPICImage, ICSImage and
            // Profiler roots.
            string day = "/" + t.Time.ToString("yyyy/MM/yyyy-MM-dd") + "/Lane09/Shift(1)/";
            string root = ConfigHelper.Config.TransactionImagePath + "Project/Plaza/";
            var images = new[] { Write(root + "LPICImage" + day, t.Front), Write(root + "ICSImage" + day, t.Rear), Write(root + "Profiler" + day, t.Profiler) };
            try
            {
                // The out flag is asserted true once the profiler image has been found and moved.
                clsICDApi.MoveViolationImageNH2(t.Front, t.Rear, t.Profiler, "", out bool profiler);
                Assert.True(profiler);
                foreach (string f in new[] { t.Front, t.Rear, t.Profiler })
                    Assert.True(File.Exists(SftpImages + f), f + " not on the SFTP server");
            }
            finally
            {
                t.Delete();
                foreach (string f in images)
                    File.Delete(f);
            }
        }
    }
}
