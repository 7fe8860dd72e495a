/*
 * Checks pieces of clsCommon, Common and clsRespSynchTime on their own. They cover judging a
 * check-transaction reply, signing a request with a key file, writing one log file per day and log
 * type, and setting the clock from a time-sync reply only when asked and successful. Replies are
 * built from string pieces around a Status element, and the clock test puts a date command from
 * the repository's stubs folder first on PATH.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;
using CalbeRa._5Service.BL;
using CalbeRa._5Service.Helper;

namespace CalbeRa._5Service.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Opening part of a check-transaction reply; ChkTxn closes it after a Resp with the given
        /// respCode and Status content.
        /// </summary>
        const string Head = "<etc:RespChkTxn xmlns:etc=\"http://npci.org/etc/schema/\"><Head ver=\"1.0\" ts=\"2026-06-08T00:43:10\" orgId=\"GATE\" msgId=\"1\"/><Txn id=\"1\" ts=\"2026-06-08T00:43:10\" type=\"ChkTxn\">";

        static string ChkTxn(string respCode, string status)
        {
            return Head + "<Resp ts=\"2026-06-08T00:43:15\" result=\"SUCCESS\" respCode=\"" + respCode + "\"><TxnStatusReqList>" + status + "</TxnStatusReqList></Resp></Txn></etc:RespChkTxn>";
        }

        /// <summary>
        /// The txn errCode value ERR is a placeholder replaced for each case; Replace is
        /// case-sensitive, so the lowercase errCode attribute names are left as they are.
        /// </summary>
        const string Found = "<Status txnId=\"536743003080626003608\" txnDate=\"2026-06-08T00:36:08\" plazaId=\"536743\" laneId=\"3\" result=\"SUCCESS\" errCode=\"000\" settleDate=\"2026-06-08\">" +
            "<TxnList txnStatus=\"SUCCESS\" txnReaderTime=\"2026-06-08T00:36:08\" txnReceivedTime=\"2026-06-08T00:36:09\" txnType=\"DEBIT\" TollFare=\"100\" VehicleClass=\"VC4\" RegNumber=\"MH04AB1234\" errCode=\"ERR\"/></Status>";

        [Theory]
        [InlineData("000", "000", true)]
        [InlineData("9202", "000", false)]
        [InlineData("000", "305", false)]
        [InlineData("000", "306", false)]
        public void CheckTransactionStatusIsValidOnlyForASuccessWithoutError305Or306(string respCode, string txnErr, bool expected)
        {
            // A reply counts as valid only with respCode 000 and a txn errCode other than 305 or
            // 306.
            Assert.Equal(expected, clsCommon.ValdiateCheckTransactionStatus(ChkTxn(respCode, Found.Replace("ERR", txnErr))));
        }

        [Fact]
        public void CheckTransactionStatusWithoutTxnListOrXmlIsNotValid()
        {
            string notFound = "<Status txnId=\"1\" txnDate=\"2026-06-08T00:36:08\" plazaId=\"536743\" laneId=\"3\" result=\"FAILURE\" errCode=\"305\" settleDate=\"\"/>";
            // A Status without TxnList is not valid even with respCode 000, and input that is not
            // XML gives false rather than an exception.
            Assert.False(clsCommon.ValdiateCheckTransactionStatus(ChkTxn("000", notFound)));
            Assert.False(clsCommon.ValdiateCheckTransactionStatus("not xml"));
        }

        [Fact]
        public void SignXmlFileSignsWithTheKeyOrReportsFailure()
        {
            string drive = TestEnv.TempDrive();
            string text = "<etc:ReqPay xmlns:etc=\"http://npci.org/etc/schema/\"><Head msgId=\"1\"/><Txn id=\"2\"/></etc:ReqPay>";

            ConfigHelper.Config.IsSignApply = 0;
            // With IsSignApply 0 the text comes back unchanged and the out flag is still true, so
            // the flag reports success rather than that a signature was added.
            Assert.Equal(text, clsCommon.SignXmlFile(text, out bool unsigned));
            Assert.True(unsigned);

            ConfigHelper.Config.IsSignApply = 1;
            Directory.CreateDirectory(drive);
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=plaza-test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // A self-signed certificate valid from yesterday to tomorrow, exported with its
                // private key as a password-protected PFX, serves as the signing key file.
                using (X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
                    File.WriteAllBytes(drive + "key.pfx", cert.Export(X509ContentType.Pfx, "test-pw"));
            }
            clsSOLRIVIOGlobal.RallelorPrivateKey = drive + "key.pfx";
            clsSOLRIVIOGlobal.PrivateKeyPassword = "test-pw";
            string signed = clsCommon.SignXmlFile(text, out bool isSigned);
            Assert.True(isSigned);
            var doc = new XmlDocument();
            doc.LoadXml(signed);
            var signedXml = new SignedXml(doc);
            signedXml.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            // CheckSignature with no arguments uses the key in the signature's KeyInfo, so this
            // passes only when the signed document carries it.
            Assert.True(signedXml.CheckSignature());

            clsSOLRIVIOGlobal.RallelorPrivateKey = drive + "missing.pfx";
            clsCommon.SignXmlFile(text, out bool missingKey);
            // A key path that does not exist makes the out flag false.
            Assert.False(missingKey);
        }

        [Fact]
        public void WriteLogKeepsOneFileADayAndAType()
        {
            string drive = TestEnv.TempDrive();
            Common.WriteLog("first", true, 4);
            Common.WriteLog("second", false, 4);
            Common.WriteLog("other", true, 9);

            string[] files = Directory.GetFiles(drive + "BelroTo/Log").Select(Path.GetFileName).OrderBy(f => f).ToArray();
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // The log type picks the file: two calls with type 4 share one file named by date and
            // type, and type 9 gets its own.
            Assert.Equal(new[] { today + "_4.log", today + "_9.log" }, files);
            string[] lines = File.ReadAllLines(drive + "BelroTo/Log/" + today + "_4.log");
            Assert.Equal(2, lines.Length);
            Assert.DoesNotContain("ERROR", lines[0]);
            // A false success flag puts ERROR before the message; a true one does not.
            Assert.Contains("ERROR second", lines[1]);
        }

        [Fact]
        public void SyncTimeSetsTheClockThroughDateOnlyWhenAskedAndSuccessful()
        {
            TestEnv.TempDrive();
            string clock = Path.Combine(Path.GetTempPath(), "clock-" + Guid.NewGuid().ToString("N") + ".log");
            Environment.SetEnvironmentVariable("PLAZA_CLOCK_FILE", clock);
            string path = Environment.GetEnvironmentVariable("PATH");
            // A colon is the PATH separator on Unix, so this lookup order assumes a Unix-like
            // system.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(TestEnv.RepoRoot, "stubs") + ":" + path);
            try
            {
                string reply = "<etc:RespSyncTime xmlns:etc=\"http://npci.org/etc/schema/\"><Head msgId=\"1\"/><Resp ts=\"2026-12-15T10:00:00\" result=\"RESULT\" respCode=\"000\"><Time serverTime=\"2026-12-15T10:11:12\"/></Resp></etc:RespSyncTime>";
                ConfigHelper.Config.IsChangeServerTime = 0;
                clsRespSynchTime.RespSychTime(reply.Replace("RESULT", "SUCCESS"));
                ConfigHelper.Config.IsChangeServerTime = 1;
                clsRespSynchTime.RespSychTime(reply.Replace("RESULT", "FAILURE"));
                // Neither IsChangeServerTime 0 with SUCCESS nor 1 with FAILURE runs date, so the
                // clock file is never created.
                Assert.False(File.Exists(clock));

                clsRespSynchTime.RespSychTime(reply.Replace("RESULT", "SUCCESS"));
                // One line only: the server time in the yyyy-MM-dd HH:mm:ss form the command
                // receives.
                Assert.Equal(new[] { "2026-12-15 10:11:12" }, File.ReadAllLines(clock));
            }
            finally
            {
                ConfigHelper.Config.IsChangeServerTime = 0;
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
    }
}
