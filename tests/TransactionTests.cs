/*
 * Runs lane, cash and manual transactions through transfer, upload to the test gateway, the
 * check-transaction pass and the retry path. It asserts on the queued rows, the reconciliation
 * table, the saved request files and what the gateway received. Each test creates its own lane
 * transaction and takes a gateway mark, so only its own messages are counted. Worker threads are
 * stopped by clearing the status flag each loop reads, then joined.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;
using CalbeRa._5Service.BL;
using CalbeRa._5Service.Helper;

namespace CalbeRa._5Service.Tests
{
    /// <summary>Lane, cash and manual transactions to the gateway, their check, and the certificate branches.</summary>
    public class TransactionTests
    {
        const string Tag = "34161FA82032D69802E3B6C0";

        public TransactionTests()
        {
            // xUnit makes a new instance for each test, so every test starts from freshly loaded
            // globals, which also resets paths changed by an earlier test.
            TestEnv.Start();
        }

        [Fact]
        public void TransferQueuesTagTransactionsWithAPayRequestAndTheEntryForClosedToll()
        {
            long open = TestEnv.Lane(1, Tag, "E200341201");
            clsCommon.DataTransfer();
            DataRow row = TestEnv.Queued("fasttagtransactionupload", open);
            // IsTagTfd 0 marks a queued transaction not yet uploaded; the request keeps
            // $TollRequestNo as its msgId until upload fills in a number.
            Assert.Equal(0, Convert.ToInt32(row["IsTagTfd"]));
            Assert.StartsWith("<etc:ReqPay ", row["TransactionDetails"].ToString());
            Assert.Contains("msgId=\"$TollRequestNo\"", row["TransactionDetails"].ToString());
            // An open toll transaction has no EntryPlaza element.
            Assert.DoesNotContain("EntryPlaza", row["TransactionDetails"].ToString());

            long closed = TestEnv.Lane(1, Tag, "E200341201");
            TestEnv.Exec("update lanetransactions set EntryPlazaID = '536700', EntryTime = @p1 where LaneTransactionNumber = @p0", closed, DateTime.Now.AddHours(-1));
            // With IsCloseToll "1" and an entry plaza and time on the transaction, the request
            // carries EntryPlaza; the setting is reset in finally.
            ConfigHelper.Config.IsCloseToll = "1";
            try
            {
                clsCommon.DataTransfer();
            }
            finally
            {
                ConfigHelper.Config.IsCloseToll = "0";
            }
            Assert.Contains("<EntryPlaza id=\"536700\"", TestEnv.Queued("fasttagtransactionupload", closed)["TransactionDetails"].ToString());
        }

        [Fact]
        public void TagPaymentIsSignedPostedKeptAndRecorded()
        {
            long number = TestEnv.Lane(1, Tag, "E200341201");
            clsCommon.DataTransfer();
            string txnid = TestEnv.Queued("fasttagtransactionupload", number)["Txnid"].ToString();
            long mark = TestEnv.GatewayMark();

            Thread thread = TestEnv.Run(clsICDApi.TransactionDetailsUploadToApi);
            // Waits up to 60 seconds for IsTagTfd 1; clearing ReqPayApiStatus then ends the upload
            // loop.
            bool done = TestEnv.WaitFor(() => Convert.ToInt32(TestEnv.Queued("fasttagtransactionupload", number)["IsTagTfd"]) == 1, 60);
            clsSOLRIVIOGlobal.ReqPayApiStatus = false;
            thread.Join();

            Assert.True(done);
            DataTable recon = TestEnv.Query("select TollRequestNo, LaneTransactionNumber from fastagtollreconciliation where FastagTransactionNumber = @p0", txnid);
            Assert.Equal(number.ToString(), recon.Rows[0]["LaneTransactionNumber"].ToString());
            string requestNo = recon.Rows[0]["TollRequestNo"].ToString();
            var sent = TestEnv.Received(mark, "ReqPay").Single(r => r.GetProperty("body").GetString().Contains(txnid));
            // The gateway's recorded status for this post is 202.
            Assert.Equal(202, sent.GetProperty("status").GetInt32());
            Assert.Contains("msgId=\"" + requestNo + "\"", sent.GetProperty("body").GetString());
            // The body holds the request number as msgId and an XML signature, and the same
            // request is saved under ReqPay in today's folder.
            Assert.Contains("<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\">", sent.GetProperty("body").GetString());
            Assert.True(File.Exists(clsSOLRIVIOGlobal.TransactionsPath + "/ReqPay/" + DateTime.Now.ToString("dd-MM-yyyy") + "/" + requestNo + ".xml"));
        }

        [Fact]
        public void FailedUploadIsCheckedWithTheGatewayAndUploadedAgain()
        {
            long number = TestEnv.Lane(1, Tag, "E200341201");
            clsCommon.DataTransfer();
            string txnid = TestEnv.Queued("fasttagtransactionupload", number)["Txnid"].ToString();
            string path = clsSOLRIVIOGlobal.ReqPayApiPath;
            // An address where nothing answers makes the first post fail.
            clsSOLRIVIOGlobal.ReqPayApiPath = "http://127.0.0.1:9/etc/ReqPay";
            long mark = TestEnv.GatewayMark();

            Thread thread = TestEnv.Run(clsICDApi.TransactionDetailsUploadToApi);
            // Waits for the failed transaction to appear in lstPendTransaction, then restores the
            // path so the retry can reach the gateway.
            bool retried = TestEnv.WaitFor(() => Pending(number.ToString()), 60);
            clsSOLRIVIOGlobal.ReqPayApiPath = path;
            // The retry first sends a ReqChkTxn naming this transaction, then uploads it.
            bool checkedWithGateway = TestEnv.WaitFor(() => TestEnv.Received(mark, "ReqChkTxn").Any(r => r.GetProperty("body").GetString().Contains(txnid)), 60);
            bool uploaded = TestEnv.WaitFor(() => Convert.ToInt32(TestEnv.Queued("fasttagtransactionupload", number)["IsTagTfd"]) == 1, 60);
            clsSOLRIVIOGlobal.ReqPayApiStatus = false;
            thread.Join();

            Assert.True(retried);
            Assert.True(checkedWithGateway);
            Assert.True(uploaded);
            // Exactly one ReqPay for this transaction reached the gateway, and exactly one
            // reconciliation row exists.
            Assert.Single(TestEnv.Received(mark, "ReqPay"), r => r.GetProperty("body").GetString().Contains(txnid));
            Assert.Equal(1, TestEnv.Query("select 1 from fastagtollreconciliation where FastagTransactionNumber = @p0", txnid).Rows.Count);
        }

        static bool Pending(string number)
        {
            try
            {
                // ToArray copies the list while the upload thread may be changing it; a copy that
                // throws ArgumentException counts as not pending, and the next poll tries again.
                return clsCommon.lstPendTransaction.ToArray().Any(p => p.HTransactionNumber == number);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>An uploaded transaction as the tag payment upload leaves it, its request made five minutes ago.</summary>
        static string Uploaded(bool posted)
        {
            long number = TestEnv.Lane(1, Tag, "E200341201");
            clsCommon.DataTransfer();
            // GetAndUpdateTransaction is called with OperationType 1, and the row for this lane is
            // picked out by CCHTRANSACTIONID.
            clsApiResponse objApi = new clsApiResponse { OperationType = 1 };
            DataRow dr = clsCommon.GetAndUpdateTransaction(clsSOLRIVIOGlobal.ServerConString, objApi).Rows.Cast<DataRow>().Single(r => r["CCHTRANSACTIONID"].ToString() == number.ToString());
            objApi.TollRequestNo = TestEnv.NewNumber();
            // Only a posted transaction is known to the gateway; the other one is recorded without
            // ever being sent.
            if (posted)
                Assert.True(clsBankApi.UploadTransactionDetailsUsigApi(objApi, dr["TransactionDetails"].ToString().Replace("$TollRequestNo", objApi.TollRequestNo.ToString())).isUpload);
            // The status is recorded with a request time five minutes back.
            clsCommon.UpdateTransactionStatus(dr, objApi.TollRequestNo.ToString(), number.ToString(), DateTime.Now.AddMinutes(-5));
            return dr["Txnid"].ToString();
        }

        [Fact]
        public void CheckTransactionFillsTheReconciliationFromTheGatewayReply()
        {
            string known = Uploaded(true);
            string unknown = Uploaded(false);

            Thread thread = TestEnv.Run(clsICDApi.CheckTransactionRequestFromApi);
            bool done = TestEnv.WaitFor(() => TestEnv.Query("select 1 from fastagtollreconciliation where FastagTransactionNumber in (@p0, @p1) and Result is not null", known, unknown).Rows.Count == 2, 90);
            clsSOLRIVIOGlobal.IsThreadStart = false;
            thread.Join();

            Assert.True(done);
            DataRow row = TestEnv.Query("select Result, RespCode, TollFare, TClassID, VRN from fastagtollreconciliation where FastagTransactionNumber = @p0", known).Rows[0];
            // The gateway's reply fills the result, code, fare, class and registration for the
            // posted transaction.
            Assert.Equal(new object[] { "SUCCESS", "000", "100.00", "4", "MH04AB1234" }, row.ItemArray.Select(v => (object)v.ToString()).ToArray());
            // The transaction that was never posted gets FAILURE.
            Assert.Equal("FAILURE", TestEnv.Query("select Result from fastagtollreconciliation where FastagTransactionNumber = @p0", unknown).Rows[0][0]);
        }

        [Fact]
        public void CheckTransactionReplyThatCannotBeReadQueuesTheTransactionAgain()
        {
            string txnid = Uploaded(true);
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:18099/");
                listener.Start();
                System.Threading.Tasks.Task.Run(() =>
                {
                    // GetContext throws HttpListenerException once the listener stops at the end
                    // of the using block; the exception is swallowed, and the loop ends when
                    // IsListening turns false.
                    while (listener.IsListening)
                    {
                        try
                        {
                            HttpListenerContext context = listener.GetContext();
                            // Every request gets a plain-text body that is not XML.
                            byte[] body = Encoding.UTF8.GetBytes("gateway busy");
                            context.Response.OutputStream.Write(body, 0, body.Length);
                            context.Response.Close();
                        }
                        catch (HttpListenerException)
                        {
                        }
                    }
                });
                clsSOLRIVIOGlobal.ReqChkTxnApiPath = "http://127.0.0.1:18099/etc/ReqChkTxn";

                Thread thread = TestEnv.Run(clsICDApi.CheckTransactionRequestFromApi);
                // A reply that cannot be read puts IsTagTfd back to 0, so the transaction is
                // uploaded again.
                bool done = TestEnv.WaitFor(() => Convert.ToInt32(TestEnv.Query("select IsTagTfd from fasttagtransactionupload where Txnid = @p0", txnid).Rows[0][0]) == 0, 60);
                clsSOLRIVIOGlobal.IsThreadStart = false;
                thread.Join();
                Assert.True(done);
            }
        }

        [Fact]
        public void CashTransactionsAreTransferredAndUploaded()
        {
            long number = TestEnv.Lane(2);
            long mark = TestEnv.GatewayMark();

            Thread thread = TestEnv.Run(clsICDApi.CashTransactionUploadToApi);
            // The pattern match is false while Queued has no row yet, before the cash transaction
            // has been transferred.
            bool done = TestEnv.WaitFor(() => TestEnv.Queued("fastagcashtransactionupload", number) is DataRow row && Convert.ToInt32(row["IsTagTfd"]) == 1, 60);
            clsSOLRIVIOGlobal.ReqCashPayStatus = false;
            thread.Join();

            Assert.True(done);
            string txnid = TestEnv.Queued("fastagcashtransactionupload", number)["Txnid"].ToString();
            Assert.Single(TestEnv.Received(mark, "ReqCashPay"), r => r.GetProperty("body").GetString().Contains(txnid));
        }

        [Fact]
        public void ManualTransactionsAreTransferredUploadedAndStamped()
        {
            long number = TestEnv.Lane(3, Tag, "E200341201", manual: 1);
            long mark = TestEnv.GatewayMark();
            clsICDApi.ReqPayMApiTime = 0;

            Thread thread = TestEnv.Run(clsICDApi.ReqPayMTransactionToApi);
            bool done = TestEnv.WaitFor(() => TestEnv.Queued("fasttagmanualtransactionupload", number) is DataRow row && Convert.ToInt32(row["IsTagTfd"]) == 1, 60);
            clsSOLRIVIOGlobal.ReqPayMApiStatus = false;
            thread.Join();

            Assert.True(done);
            DataRow queued = TestEnv.Queued("fasttagmanualtransactionupload", number);
            var sent = TestEnv.Received(mark, "ReqPayM").Single(r => r.GetProperty("body").GetString().Contains(queued["Txnid"].ToString()));
            // The msgId is the RequestNumber stamped on the queued row, and RequestTime is filled.
            Assert.Contains("msgId=\"" + queued["RequestNumber"] + "\"", sent.GetProperty("body").GetString());
            Assert.NotEqual(DBNull.Value, queued["RequestTime"]);
        }

        [Fact]
        public void ClientIdOfTwoOrMoreCharactersSendsTheGatewayHeaders()
        {
            long number = TestEnv.Lane(1, Tag, "E200341201");
            clsCommon.DataTransfer();
            string details = TestEnv.Queued("fasttagtransactionupload", number)["TransactionDetails"].ToString();
            // A four-character ClientID meets the two-or-more rule, so client_id and client_secret
            // must reach the gateway.
            clsSOLRIVIOGlobal.ClientID = "PLZ1";
            clsSOLRIVIOGlobal.ClientSecret = "plaza-secret";
            long mark = TestEnv.GatewayMark();

            clsApiResponse objApi = new clsApiResponse { TollRequestNo = TestEnv.NewNumber() };
            objApi = clsBankApi.UploadTransactionDetailsUsigApi(objApi, details.Replace("$TollRequestNo", objApi.TollRequestNo.ToString()));

            Assert.True(objApi.isUpload);
            var sent = TestEnv.Received(mark, "ReqPay").Single();
            Assert.Equal("PLZ1", sent.GetProperty("client_id").GetString());
            Assert.Equal("plaza-secret", sent.GetProperty("client_secret").GetString());

            long cash = TestEnv.Lane(2);
            clsCommon.CashDataTransfer();
            string cashDetails = TestEnv.Queued("fastagcashtransactionupload", cash)["TransactionDetails"].ToString();
            objApi = new clsApiResponse { TollRequestNo = TestEnv.NewNumber() };
            // Cash details go through CashDataTransfer first and must reach the ReqCashPay path.
            objApi = clsBankApi.UploadCashTransactionDetailsUsigApi(objApi, cashDetails.Replace("$TollRequestNo", objApi.TollRequestNo.ToString()));
            Assert.True(objApi.isUpload);
            Assert.Equal("/etc/ReqCashPay", TestEnv.Received(mark, "ReqCashPay").Single().GetProperty("path").GetString());
        }
    }
}
