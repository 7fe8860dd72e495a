/*
 * Runs the service's background loops that move toll, manual-cash and cash transactions,
 * violations and scheduled list requests between the local database and a bank API. Most loop
 * methods repeat until a flag in clsSOLRIVIOGlobal clears, sleeping between passes. Each pass
 * pulls rows or request templates through clsCommon, stamps them with a timestamp request number
 * that replaces a placeholder, sends them through clsBankApi, and records the result through
 * clsCommon and Common.WriteLog. The loops share static state: the IsLog flag, per-feature minute
 * counters compared with thresholds in clsSOLRIVIOGlobal, the pending-retry lists in clsCommon and
 * one SFTP uploader. Violation sending first uploads the matching images, then posts the request
 * with the profiler placeholders filled or blanked.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Threading;
using CalbeRa._5Service.Helper;

#endregion

namespace CalbeRa._5Service.BL
{
    /// <summary>
    /// Has only static members, so every caller shares the counters, flags and uploader declared
    /// below. Each loop method blocks its caller until its while condition turns false, so each one
    /// needs its own thread.
    /// </summary>
    public class clsICDApi
    {


        #region Variable


        /// <summary>
        /// Shared by all loops. It starts true so the first passes log their progress. The first
        /// loop that receives a non-empty batch sets it to false, which silences the IsLog-guarded
        /// messages in every loop from then on. Nothing in this class sets it back to true.
        /// </summary>
        private static bool IsLog = true;
        /// <summary>
        /// Minute counters used by BlacklistRequestFromApi, CheckTransactionRequestFromApi and
        /// ViolationUploadToApi. Each pass adds one for an enabled feature, and the feature fires
        /// when its counter reaches the matching threshold in clsSOLRIVIOGlobal, after which the
        /// counter restarts at zero.
        /// </summary>
        public static int ReqPayApiTime = 0;
        /// <summary>
        /// ReqPayMTransactionToApi reads this as its pause between passes, in minutes, rather than
        /// as a counter. At zero that loop starts its next pass with no pause.
        /// </summary>
        public static int ReqPayMApiTime = 0;
        public static int ReqGetExceptionTime = 0;
        public static int ReqQueryExceptionTime = 0;
        public static int ReqExemptionTime = 0;
        public static int ReqDiscountTime = 0;
        public static int ReqSyncTimeTime = 0;
        public static int ReqChkTxnTime = 0;
        public static int ReqHBTime = 0;
        public static int ReqIssuerTime = 0;
        public static int ReqCashPayTime = 0;
        public static int ReqTagStatusTime = 0;
        public static int ReqViolationTime = 0;
        /// <summary>
        /// One SFTP uploader shared by MoveViolationImage and MoveViolationImageNH2. Every front,
        /// rear and profiler image goes through it to ftpDestinationpath.
        /// </summary>
        public static NeonSftp objSftpUpload = new NeonSftp();
        /// <summary>
        /// Remote folder for all violation images. RequestViolation writes the profiler location
        /// into the request as /AgencyCode/Inbound/Images/, which ends with this same folder.
        /// </summary>
        public static string ftpDestinationpath = "Inbound/Images";

        static DateTime dtimeReqQuery = DateTime.Now;

        /// <summary>
        /// Latch for ReqQueryException. It is set once a matching minute has been handled, so the
        /// one-second polling does not send a second time in that minute. It is cleared on the
        /// first poll that falls outside a matching minute.
        /// </summary>
        static bool IsReqProcess = false;

        #endregion

        #region Methods

        #region Belroto Project(Req Pay, Blacklist ,Violation)
        /// <summary>
        /// Upload loop for lane transactions, repeating every 2 seconds while IsThreadStart and
        /// ReqPayApiStatus are both true; the flags are read only at the top of each pass. New rows
        /// are uploaded. A failed upload of a wide row is queued in clsCommon.lstPendTransaction,
        /// and later passes resolve that entry by re-running its database update or by asking the
        /// bank whether the transaction arrived. An exception on any row skips the rest of that
        /// batch and the pruning step.
        /// </summary>
        public static void TransactionDetailsUploadToApi()
        {
            while (clsSOLRIVIOGlobal.IsThreadStart && clsSOLRIVIOGlobal.ReqPayApiStatus)
            {
                try
                {
                    if (IsLog)
                        Common.WriteLog("UploadTransactions, Going to Process", true, 1);
                    clsApiResponse objApi = new clsApiResponse();
                    objApi.PlazaID = clsSOLRIVIOGlobal.PlazaId;
                    objApi.OperationType = 1;
                    ReqCashPayTime = 0;
                    DataTable dtTransaction = new DataTable();
                    if (IsLog)
                        Common.WriteLog("UploadTransactions, Going to Get transaction", true, 1);
                    // With OperationType 1, GetAndUpdateTransaction returns the batch to upload. A
                    // null or empty table simply ends the pass.
                    dtTransaction = clsCommon.GetAndUpdateTransaction(clsSOLRIVIOGlobal.ServerConString, objApi);
                    if (dtTransaction != null && dtTransaction.Rows.Count > 0)
                    {
                        if (IsLog)
                            Common.WriteLog("UploadTransactions, Total transaction no. " + dtTransaction.Rows.Count.ToString(), true, 1);
                        // From here on the IsLog-guarded messages stop in all loops, not only this
                        // one.
                        IsLog = false;
                        foreach (DataRow dr in dtTransaction.Rows)
                        {
                            // Rows with more than three columns take the path that updates the row
                            // directly and queues failures for retry. Narrower rows are marked
                            // through a second GetAndUpdateTransaction call and are never queued.
                            bool ismanrow = dr.ItemArray.Count() > 3;

                            // The format "yyMMddHHmmssffffff" gives 18 digits: year, month, day,
                            // hour, minute and second in two digits each, then six
                            // fraction-of-second digits. The largest value, 991231235959999999,
                            // fits in Int64. When the year digits start with 0, the leading zero
                            // is lost and the number has 17 digits.
                            objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                            string strTxn = Convert.ToString(dr["TransactionDetails"]).Replace("$TollRequestNo", objApi.TollRequestNo.ToString());
                            // A payload of 50 characters or fewer is treated as missing request
                            // data. It is logged, and the row is skipped.
                            if (strTxn.Length > 50)
                            {
                                objApi.CCHTRANSACTIONID = Convert.ToString(dr["CCHTRANSACTIONID"]);

                                // Finds an earlier failed or half-finished attempt for the same
                                // CCHTRANSACTIONID. Only when there is none is a fresh upload
                                // made, which prevents sending the same transaction twice while a
                                // retry entry exists.
                                PendingTransaction pd = clsCommon.lstPendTransaction.Where(x => x.HTransactionNumber.Equals(objApi.CCHTRANSACTIONID)).FirstOrDefault();
                                if (pd == null)
                                {
                                    // The response fields are cleared before each call because
                                    // objApi is reused for every row of the batch. Without this, a
                                    // row could inherit the previous row's status.
                                    objApi.OperationType = 2;
                                    objApi.RequestTime = DateTime.Now;
                                    objApi.isUpload = false;
                                    objApi.RequestStatus = "";
                                    objApi.Result = "";
                                    objApi = clsBankApi.UploadTransactionDetailsUsigApi(objApi, strTxn);
                                    Common.WriteLog("UploadTransactions," + (objApi.isUpload ? "Uploaded successfully." : "Request Failled.") + " msgid=" + objApi.TollRequestNo.ToString() + "," + objApi.RequestStatus, objApi.isUpload, 1);

                                    if (objApi.isUpload)
                                    {
                                        // On success, wide rows are marked with the request
                                        // number, transaction ID and request time. Narrow rows are
                                        // marked by calling GetAndUpdateTransaction with the
                                        // response object; the table it returns is not used.
                                        if (ismanrow == true)
                                        {
                                            clsCommon.UpdateTransactionStatus(dr, objApi.TollRequestNo.ToString(), objApi.CCHTRANSACTIONID, objApi.RequestTime);
                                        }
                                        else
                                        {
                                            clsCommon.GetAndUpdateTransaction(clsSOLRIVIOGlobal.ServerConString, objApi);
                                        }

                                    }
                                    else
                                    {
                                        // Only wide rows are queued after a failure, with both
                                        // flags false. The DataRow is kept in the entry so that
                                        // the same row can be marked later, without another query,
                                        // once the bank confirms the transaction.
                                        if (ismanrow == true)
                                        {
                                            PendingTransaction pendingTransaction = new PendingTransaction();
                                            pendingTransaction.RequestNumber = objApi.TollRequestNo.ToString();
                                            pendingTransaction.HTransactionNumber = objApi.CCHTRANSACTIONID;
                                            pendingTransaction.FastagTxnNumber = Convert.ToString(dr["Txnid"]);
                                            pendingTransaction.RequestTime = objApi.RequestTime;
                                            pendingTransaction.IsRequested = false;
                                            pendingTransaction.IsDBUpdated = false;
                                            pendingTransaction.dr = dr;
                                            clsCommon.lstPendTransaction.Add(pendingTransaction);
                                            Common.WriteLog("Add failed request transaction for retry.. FastagTxnNumber = " + Convert.ToString(dr["Txnid"]) + ", HTransactionNumber=" + objApi.CCHTRANSACTIONID, true, 1);
                                        }
                                    }
                                }
                                else
                                {
                                    // Narrow rows with a retry entry are skipped silently. Entries
                                    // with both flags true match neither branch below and remain
                                    // until they age out.
                                    if (ismanrow == true)
                                    {
                                        Common.WriteLog("UploadTransactions (RequestNumber=" + objApi.TollRequestNo.ToString() + ", HTransactionNumber=" + objApi.CCHTRANSACTIONID + ") is skip. Previous Request Status(Request Status = " + (pd.IsRequested ? "Sucess" : "Failed") + ", Database Status = " + (pd.IsDBUpdated ? "Sucess" : "Failed") + ")", true, 1);
                                        // The request reached the bank but the database write
                                        // failed. The stored SqlStr is re-run, and the entry is
                                        // removed when the result is zero or more; otherwise it
                                        // stays for the next pass.
                                        if (pd.IsRequested.Equals(true))
                                        {
                                            if (pd.IsDBUpdated.Equals(false))
                                            {
                                                int ret = clsCommon.UpdatePendigTransactionStatus(pd.SqlStr);
                                                if (ret >= 0)
                                                {
                                                    Common.WriteLog("UpdateTransactionStatus (RequestNumber=" + pd.RequestNumber + ", HTransactionNumber=" + pd.HTransactionNumber + ") successfully bcz find db error while first attempt.", true, 1);
                                                    clsCommon.lstPendTransaction.Remove(pd);
                                                }
                                                else
                                                {
                                                    Common.WriteLog("UpdateTransactionStatus (RequestNumber=" + pd.RequestNumber + ", HTransactionNumber=" + pd.HTransactionNumber + ") failed again.", false, 1);
                                                }
                                            }
                                        }
                                        // The upload was not confirmed, so the bank is asked
                                        // directly, using a check-transaction request built from
                                        // the stored transaction number, instead of uploading
                                        // again. An empty template means no check is made, and the
                                        // entry waits for the next pass or for pruning.
                                        if (pd.IsRequested.Equals(false))
                                        {
                                            if (pd.IsDBUpdated.Equals(false))
                                            {
                                                string ReqData = clsCommon.GetBlacklistRequestData(clsSOLRIVIOGlobal.ServerConString, clsSOLRIVIOGlobal.ReqChkTxnOptType, pd.FastagTxnNumber);
                                                Common.WriteLog("Check Transaction on bank =,ReqChkTxnOptType=" + clsSOLRIVIOGlobal.ReqChkTxnOptType.ToString() + ",FastagTxnNumber=" + pd.FastagTxnNumber + ", ReqData.Length=" + ReqData.Length.ToString(), true, 1);
                                                if (ReqData.Length > 0)
                                                {
                                                    clsApiResponse objApiChk = new clsApiResponse();
                                                    objApiChk.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                                                    ReqData = ReqData.Replace("$RequestNo", objApiChk.TollRequestNo.ToString());
                                                    objApiChk.FastagReqFileID = clsSOLRIVIOGlobal.ReqChkTxnOptType;
                                                    objApiChk.RequestTime = DateTime.Now;
                                                    objApiChk.ReqFor = "ReqChkTxn";
                                                    objApiChk = clsBankApi.RequestUsigSynchApi(objApiChk, clsSOLRIVIOGlobal.ReqChkTxnApiPath, ReqData, 1);
                                                    Common.WriteLog("ReqChkTxn, " + (objApiChk.isUpload ? "Requested successfully." : "Request Failled.") + " msgid=" + objApiChk.TollRequestNo.ToString() + "," + objApiChk.RequestStatus, objApiChk.isUpload, 1);
                                                    if (objApiChk.isUpload)
                                                    {
                                                        // The raw response is saved under RespChkTxn, named
                                                        // by its request number, before it is parsed.
                                                        clsCommon.SaveFileToNotePad(clsSOLRIVIOGlobal.TransactionsPath + ConfigHelper.Config.Seperator + "RespChkTxn", objApiChk.TollRequestNo.ToString(), objApiChk.Result);

                                                        // When the bank reports failure, removing the entry
                                                        // lets the next batch upload this transaction again
                                                        // as if it were new.
                                                        if (clsCommon.ValdiateCheckTransactionStatus(objApiChk.Result).Equals(false))
                                                        {
                                                            Common.WriteLog("Received transaction status is failure from bank api FastagTxnNumber = " + pd.FastagTxnNumber + ", RequestNumber=" + pd.RequestNumber + ", HTransactionNumber=" + pd.HTransactionNumber + " remove from list for again upload to bank.", true, 1);
                                                            clsCommon.lstPendTransaction.Remove(pd);
                                                        }
                                                        else
                                                        {
                                                            Common.WriteLog("Received transaction status is success from bank api FastagTxnNumber = " + pd.FastagTxnNumber + ", RequestNumber=" + pd.RequestNumber + ", HTransactionNumber=" + pd.HTransactionNumber + ".", true, 1);
                                                            // When the bank reports success, the saved DataRow
                                                            // is marked with the original request number and
                                                            // time. The entry is removed, and the bank result is
                                                            // written against the transaction number, only if
                                                            // the row update affected more than zero rows;
                                                            // otherwise the check is repeated on a later pass.
                                                            int ret = clsCommon.UpdateTransactionStatus(pd.dr, pd.RequestNumber, pd.HTransactionNumber, pd.RequestTime);
                                                            if (ret > 0)
                                                            {
                                                                clsCommon.UpdateTransactionStatus(objApiChk.Result, pd.FastagTxnNumber);
                                                                clsCommon.lstPendTransaction.Remove(pd);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                            else
                            {
                                Common.WriteLog("UploadTransactions,Request data not found of TransactioniD= " + Convert.ToString(dr["CCHTRANSACTIONID"]) + " msgid=" + objApi.TollRequestNo.ToString(), false, 1);
                            }
                            // A half-second pause between rows spaces the API calls. This also
                            // keeps the timestamp request numbers of consecutive rows apart.
                            Thread.Sleep(500);
                        }
                        if (clsCommon.lstPendTransaction != null && clsCommon.lstPendTransaction.Count > 0)
                        {

                            // Entries whose RequestTime is more than 60 minutes old are dropped,
                            // so a transaction that never resolves stops blocking re-upload after
                            // an hour. Pruning only happens after a non-empty batch.
                            clsCommon.lstPendTransaction.RemoveAll(x => DateTime.Now.Subtract(x.RequestTime).TotalMinutes > 60);

                        }
                    }
                }

                catch (Exception ex)
                {
                    Common.WriteLog("TransactionDetailsUploadToApi() " + ex.Message, false, 1);
                }
                // A 2-second pause follows every pass, including one that ended in an exception.
                Thread.Sleep(TimeSpan.FromSeconds(2));
            }

        }
        /// <summary>
        /// Calls clsCommon.DataTransfer every 2 seconds for as long as the process runs. It checks
        /// no global flag, so nothing in this class stops it. Exceptions are logged, and the loop
        /// carries on.
        /// </summary>
        public static void TransactionTransferToUpload()
        {
            while (true)
            {
                try
                {
                    if (IsLog)
                        Common.WriteLog("UploadTransactions, Going to Process", true, 1);
                    clsCommon.DataTransfer();
                }

                catch (Exception ex)
                {
                    Common.WriteLog("TransactionTransferToUpload() " + ex.Message, false, 1);
                }
                Thread.Sleep(TimeSpan.FromSeconds(2));
            }

        }

        /// <summary>
        /// Upload loop for manual-cash transactions, repeating while IsThreadStart and
        /// ReqPayMApiStatus are true. Each pass first runs MCashDataTransfer, then fetches, uploads
        /// and marks rows. A failed upload is only logged here and is not queued. The pause between
        /// passes is ReqPayMApiTime minutes.
        /// </summary>
        public static void ReqPayMTransactionToApi()
        {
            while (clsSOLRIVIOGlobal.IsThreadStart && clsSOLRIVIOGlobal.ReqPayMApiStatus)
            {
                try
                {
                    if (IsLog)
                        Common.WriteLog("UploadManualTransactions, Going to Process", true, 11);
                    clsCommon.MCashDataTransfer();

                    clsApiResponse objApi = new clsApiResponse();
                    objApi.PlazaID = clsSOLRIVIOGlobal.PlazaId;
                    objApi.OperationType = 1;
                    DataTable dtTransaction = new DataTable();
                    if (IsLog)
                        Common.WriteLog("Upload Manual Transactions, Going to Get transaction", true, 11);
                    dtTransaction = clsCommon.GetMCashAndUpdateTransaction(clsSOLRIVIOGlobal.ServerConString, objApi);
                    if (dtTransaction != null && dtTransaction.Rows.Count > 0)
                    {
                        if (IsLog)
                            Common.WriteLog("Upload Manual Transactions, Total transaction no. " + dtTransaction.Rows.Count.ToString(), true, 11);
                        IsLog = false;
                        foreach (DataRow dr in dtTransaction.Rows)
                        {
                            // This value is computed but does not change what happens to the row
                            // in this loop.
                            bool ismanrow = dr.ItemArray.Count() > 3;

                            objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                            string strTxn = Convert.ToString(dr["TransactionDetails"]).Replace("$TollRequestNo", objApi.TollRequestNo.ToString());
                            if (strTxn.Length > 50)
                            {
                                objApi.CCHTRANSACTIONID = Convert.ToString(dr["CCHTRANSACTIONID"]);

                                // This loop only reads lstPendMCashTransaction. A row with a
                                // matching entry is left alone, and entries are never added here.
                                PendingTransaction pd = clsCommon.lstPendMCashTransaction.Where(x => x.HTransactionNumber.Equals(objApi.CCHTRANSACTIONID)).FirstOrDefault();
                                if (pd == null)
                                {
                                    objApi.OperationType = 2;
                                    objApi.RequestTime = DateTime.Now;
                                    objApi.isUpload = false;
                                    objApi.RequestStatus = "";
                                    objApi.Result = "";
                                    objApi = clsBankApi.UploadMCashTransactionDetailsUsigApi(objApi, strTxn);
                                    Common.WriteLog("UploadManualTransactions," + (objApi.isUpload ? "Uploaded successfully." : "Request Failled.") + " msgid=" + objApi.TollRequestNo.ToString() + "," + objApi.RequestStatus, objApi.isUpload, 11);

                                    if (objApi.isUpload)
                                    {
                                        // Only a successful upload marks the row. A failure is
                                        // logged above, and the row gets no update from this loop.
                                        clsCommon.UpdateMCashTransactionStatus(dr, objApi.TollRequestNo.ToString(), objApi.CCHTRANSACTIONID, objApi.RequestTime);
                                    }

                                }
                            }
                            else
                            {
                                Common.WriteLog("UploadTransactions,Request data not found of TransactioniD= " + Convert.ToString(dr["CCHTRANSACTIONID"]) + " msgid=" + objApi.TollRequestNo.ToString(), false, 1);
                            }

                            Thread.Sleep(TimeSpan.FromSeconds(1));

                        }
                        if (clsCommon.lstPendMCashTransaction != null && clsCommon.lstPendMCashTransaction.Count > 0)
                        {

                            // Entries older than 60 minutes are pruned, but only after a non-empty
                            // batch.
                            clsCommon.lstPendMCashTransaction.RemoveAll(x => DateTime.Now.Subtract(x.RequestTime).TotalMinutes > 60);

                        }
                    }
                }

                catch (Exception ex)
                {
                    Common.WriteLog("TransactionDetailsUploadToApi() " + ex.Message, false, 1);
                }
                // The pause is read anew on every pass, so a change to ReqPayMApiTime takes effect
                // after the current wait ends.
                Thread.Sleep(TimeSpan.FromMinutes(ReqPayMApiTime));
            }

        }

        /// <summary>
        /// Upload loop for cash transactions, repeating every 5 seconds while IsThreadStart and
        /// ReqCashPayStatus are true. Each pass runs CashDataTransfer first, then uploads each row
        /// whose payload is longer than 50 characters and has no entry in lstPendCashTransaction.
        /// Successful rows are marked; failed rows are logged.
        /// </summary>
        public static void CashTransactionUploadToApi()
        {
            while (clsSOLRIVIOGlobal.IsThreadStart && clsSOLRIVIOGlobal.ReqCashPayStatus)
            {
                try
                {
                    clsCommon.CashDataTransfer();

                    clsApiResponse objApi = new clsApiResponse();
                    objApi.PlazaID = clsSOLRIVIOGlobal.PlazaId;
                    objApi.OperationType = 1;
                    ReqPayApiTime = 0;
                    DataTable dtTransaction = new DataTable();
                    if (IsLog)
                        Common.WriteLog("Cash Transactions, Going to Get transaction", true, 9);
                    dtTransaction = clsCommon.GetCashAndUpdateTransaction(clsSOLRIVIOGlobal.ServerConString, objApi);
                    if (dtTransaction != null && dtTransaction.Rows.Count > 0)
                    {
                        if (IsLog)
                            Common.WriteLog("UploadTransactions, Total transaction no. " + dtTransaction.Rows.Count.ToString(), true, 9);
                        IsLog = false;
                        foreach (DataRow dr in dtTransaction.Rows)
                        {
                            bool ismanrow = dr.ItemArray.Count() > 3;

                            objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                            string strTxn = Convert.ToString(dr["TransactionDetails"]).Replace("$TollRequestNo", objApi.TollRequestNo.ToString());
                            if (strTxn.Length > 50)
                            {
                                objApi.CCHTRANSACTIONID = Convert.ToString(dr["CCHTRANSACTIONID"]);

                                PendingTransaction pd = clsCommon.lstPendCashTransaction.Where(x => x.HTransactionNumber.Equals(objApi.CCHTRANSACTIONID)).FirstOrDefault();
                                if (pd == null)
                                {
                                    objApi.OperationType = 2;
                                    objApi.RequestTime = DateTime.Now;
                                    objApi.isUpload = false;
                                    objApi.RequestStatus = "";
                                    objApi.Result = "";
                                    objApi = clsBankApi.UploadCashTransactionDetailsUsigApi(objApi, strTxn);
                                    Common.WriteLog("UploadTransactions," + (objApi.isUpload ? "Uploaded successfully." : "Request Failled.") + " msgid=" + objApi.TollRequestNo.ToString() + "," + objApi.RequestStatus, objApi.isUpload, 9);

                                    if (objApi.isUpload)
                                    {
                                        clsCommon.UpdateCashTransactionStatus(dr, objApi.TollRequestNo.ToString(), objApi.CCHTRANSACTIONID, objApi.RequestTime);
                                    }

                                }
                            }
                            else
                            {
                                Common.WriteLog("UploadTransactions,Request data not found of TransactioniD= " + Convert.ToString(dr["CCHTRANSACTIONID"]) + " msgid=" + objApi.TollRequestNo.ToString(), false, 9);
                            }

                            Thread.Sleep(500);

                        }
                        if (clsCommon.lstPendCashTransaction != null && clsCommon.lstPendCashTransaction.Count > 0)
                        {

                            // Cash retry entries expire after 10 minutes, compared with 60 in the
                            // other two upload loops.
                            clsCommon.lstPendCashTransaction.RemoveAll(x => DateTime.Now.Subtract(x.RequestTime).TotalMinutes > 10);

                        }
                    }
                }

                catch (Exception ex)
                {
                    Common.WriteLog("TransactionDetailsUploadToApi() " + ex.Message, false, 9);
                }
                Thread.Sleep(TimeSpan.FromSeconds(5));
            }
        }

        /// <summary>
        /// Scheduler for the periodic requests, making one pass per minute while IsThreadStart is
        /// true. The features are exception list, exemption, discount, time sync,
        /// check-transaction, heartbeat, tag status and issuer list. Each enabled feature except
        /// the exception list fires when its counter reaches its threshold. For example, with
        /// ReqHBTime set to 5, the counter reads 0 to 5 on the first six passes, so the heartbeat
        /// fires on the sixth pass and then on every fifth pass after that. A threshold of 0 fires
        /// on every pass.
        /// </summary>
        public static void BlacklistRequestFromApi()
        {
            while (clsSOLRIVIOGlobal.IsThreadStart)
            {
                try
                {
                    if (clsSOLRIVIOGlobal.ReqGetExceptionStatus.Equals(true))
                    {
                        // The exception-list request is tied to the clock rather than a counter.
                        // It fires on a pass that falls in the configured hour and minute. Since
                        // passes are more than a minute apart, this happens at most once per day.
                        if (DateTime.Now.Hour.Equals(clsSOLRIVIOGlobal.ReqGetExceptionExcDateTime.Hour))
                        {
                            if (DateTime.Now.Minute.Equals(clsSOLRIVIOGlobal.ReqGetExceptionExcDateTime.Minute))
                            {
                                ReqGetExceptionTime = 0;
                                // GetBlacklistRequestData returns a request template for the given
                                // operation type, with "0" in place of a transaction or tag
                                // number. An empty template skips the request.
                                string ReqData = clsCommon.GetBlacklistRequestData(clsSOLRIVIOGlobal.ServerConString, clsSOLRIVIOGlobal.ReqGetExceptionOptType, "0");
                                if (ReqData.Length > 0)
                                {

                                    clsApiResponse objApi = new clsApiResponse();

                                    objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                                    ReqData = ReqData.Replace("$RequestNo", objApi.TollRequestNo.ToString());
                                    objApi.FastagReqFileID = clsSOLRIVIOGlobal.ReqGetExceptionOptType;
                                    objApi.RequestTime = DateTime.Now;
                                    objApi.ReqFor = "ReqGetException";
                                    objApi = clsBankApi.RequestUsigApi(objApi, clsSOLRIVIOGlobal.ReqGetExceptionApiPath, ReqData);
                                    Common.WriteLog("ReqGetException, " + (objApi.isUpload ? "Requested successfully." : "Request Failled.") + " msgid=" + objApi.TollRequestNo.ToString() + "," + objApi.RequestStatus, objApi.isUpload, 2);
                                    // The request record is saved through GenerateRequest after
                                    // the call, whether or not the send succeeded, with the status
                                    // the call left in objApi.
                                    clsCommon.GenerateRequest(clsSOLRIVIOGlobal.ServerConString, objApi);

                                }
                            }
                        }
                    }
                    if (clsSOLRIVIOGlobal.ReqExemptStatus.Equals(true))
                    {
                        if (ReqExemptionTime >= clsSOLRIVIOGlobal.ReqExemptTime)
                        {
                            ReqExemptionTime = 0;
                            string ReqData = clsCommon.GetBlacklistRequestData(clsSOLRIVIOGlobal.ServerConString, clsSOLRIVIOGlobal.ReqExemptOptType, "0");
                            if (ReqData.Length > 0)
                            {

                                clsApiResponse objApi = new clsApiResponse();

                                objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                                ReqData = ReqData.Replace("$RequestNo", objApi.TollRequestNo.ToString());
                                objApi.FastagReqFileID = clsSOLRIVIOGlobal.ReqExemptOptType;
                                objApi.RequestTime = DateTime.Now;
                                objApi.ReqFor = "ReqExemption";
                                // Exemption and discount requests are both posted to
                                // ReqQueryExceptionListApiPath and differ only in the operation
                                // type used to build the template.
                                objApi = clsBankApi.RequestUsigApi(objApi, clsSOLRIVIOGlobal.ReqQueryExceptionListApiPath, ReqData);
                                Common.WriteLog("ReqExemption, " + (objApi.isUpload ? "Requested successfully." : "Request Failled.") + " msgid=" + objApi.TollRequestNo.ToString() + "," + objApi.RequestStatus, objApi.isUpload, 2);
                                clsCommon.GenerateRequest(clsSOLRIVIOGlobal.ServerConString, objApi);

                            }
                        }
                    }
                    if (clsSOLRIVIOGlobal.ReqDiscountStatus.Equals(true))
                    {
                        if (ReqDiscountTime >= clsSOLRIVIOGlobal.ReqDiscountsTime)
                        {
                            ReqDiscountTime = 0;
                            string ReqData = clsCommon.GetBlacklistRequestData(clsSOLRIVIOGlobal.ServerConString, clsSOLRIVIOGlobal.ReqDiscountsType, "0");
                            if (ReqData.Length > 0)
                            {

                                clsApiResponse objApi = new clsApiResponse();

                                objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                                ReqData = ReqData.Replace("$RequestNo", objApi.TollRequestNo.ToString());
                                objApi.FastagReqFileID = clsSOLRIVIOGlobal.ReqDiscountsType;
                                objApi.RequestTime = DateTime.Now;
                                objApi.ReqFor = "ReqDiscount";
                                objApi = clsBankApi.RequestUsigApi(objApi, clsSOLRIVIOGlobal.ReqQueryExceptionListApiPath, ReqData);
                                Common.WriteLog("ReqDiscount, " + (objApi.isUpload ? "Requested successfully." : "Request Failled.") + " msgid=" + objApi.TollRequestNo.ToString() + "," + objApi.RequestStatus, objApi.isUpload, 2);
                                clsCommon.GenerateRequest(clsSOLRIVIOGlobal.ServerConString, objApi);

                            }
                        }
                    }

                    if (clsSOLRIVIOGlobal.ReqSyncTimeStatus.Equals(true))
                    {
                        if (ReqSyncTimeTime >= clsSOLRIVIOGlobal.ReqSyncTimeTime)
                        {
                            ReqSyncTimeTime = 0;
                            string ReqData = clsCommon.GetBlacklistRequestData(clsSOLRIVIOGlobal.ServerConString, clsSOLRIVIOGlobal.ReqSyncTimeOptType, "0");
                            if (ReqData.Length > 0)
                            {

                                clsApiResponse objApi = new clsApiResponse();

                                objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                                ReqData = ReqData.Replace("$RequestNo", objApi.TollRequestNo.ToString());
                                objApi.FastagReqFileID = clsSOLRIVIOGlobal.ReqSyncTimeOptType;
                                objApi.RequestTime = DateTime.Now;
                                objApi.ReqFor = "ReqSyncTime";
                                // Time sync uses the synchronous call, and its answer is handled
                                // right away: it is saved under RespSyncTime and passed to
                                // clsRespSynchTime.RespSychTime. Unlike the other features, no
                                // GenerateRequest record is written.
                                objApi = clsBankApi.RequestUsigSynchApi(objApi, clsSOLRIVIOGlobal.ReqSyncTimeApiPath, ReqData, 0);
                                if (objApi.isUpload)
                                {
                                    clsCommon.SaveFileToNotePad(clsSOLRIVIOGlobal.TransactionsPath + ConfigHelper.Config.Seperator + "RespSyncTime", objApi.TollRequestNo.ToString(), objApi.Result);
                                    clsRespSynchTime.RespSychTime(objApi.Result);
                                }

                                Common.WriteLog("ReqSyncTime, " + (objApi.isUpload ? "Requested successfully." : "Request Failled.") + " msgid=" + objApi.TollRequestNo.ToString() + "," + objApi.RequestStatus, objApi.isUpload, 4);

                            }
                        }
                    }

                    if (clsSOLRIVIOGlobal.ReqChkTxnStatus.Equals(true))
                    {
                        if (ReqChkTxnTime >= clsSOLRIVIOGlobal.ReqChkTxnTime)
                        {
                            ReqChkTxnTime = 0;
                            string strFTxn = "";

                            // Selects transactions with an empty Result whose RequestTime lies
                            // between 24 hours and 120 seconds ago. The 120-second margin leaves
                            // recent uploads time to be answered before they are checked.
                            DataTable dt = MySqlHelperDAL.GetDataTableByQuery("select FastagTransactionNumber from fastagtollreconciliation where ifnull(Result,'')='' AND RequestTime between  '" + DateTime.Now.AddHours(-24).ToString("yyyy-MM-dd HH:mm:ss") + "' AND '" + DateTime.Now.AddSeconds(-120).ToString("yyyy-MM-dd HH:mm:ss") + "';", 7);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    strFTxn = Convert.ToString(dr["FastagTransactionNumber"]);
                                    string ReqData = "";
                                    // Transaction numbers of 10 characters or fewer leave ReqData
                                    // empty, so no check is sent for them.
                                    if (strFTxn.Length > 10)
                                    {
                                        ReqData = clsCommon.GetBlacklistRequestData(clsSOLRIVIOGlobal.ServerConString, clsSOLRIVIOGlobal.ReqChkTxnOptType, strFTxn);
                                    }
                                    if (ReqData.Length > 0)
                                    {
                                        clsApiResponse objApi = new clsApiResponse();

                                        objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                                        ReqData = ReqData.Replace("$RequestNo", objApi.TollRequestNo.ToString());
                                        objApi.FastagReqFileID = clsSOLRIVIOGlobal.ReqChkTxnOptType;
                                        objApi.RequestTime = DateTime.Now;
                                        objApi.ReqFor = "ReqChkTxn";
                                        objApi = clsBankApi.RequestUsigSynchApi(objApi, clsSOLRIVIOGlobal.ReqChkTxnApiPath, ReqData, 0);
                                        Common.WriteLog(" 1=ReqChkTxn, " + (objApi.isUpload ? "Requested successfully." : "Request Failled.") + " msgid=" + objApi.TollRequestNo.ToString() + "," + objApi.RequestStatus, objApi.isUpload, 7);
                                        if (objApi.isUpload)
                                        {
                                            clsCommon.SaveFileToNotePad(clsSOLRIVIOGlobal.TransactionsPath + ConfigHelper.Config.Seperator + "RespChkTxn", objApi.TollRequestNo.ToString(), objApi.Result);
                                            // The bank's answer is written against the transaction
                                            // number. A failed send still records the request
                                            // through GenerateRequest below.
                                            clsCommon.UpdateTransactionStatus(objApi.Result, strFTxn);
                                        }
                                        clsCommon.GenerateRequest(clsSOLRIVIOGlobal.ServerConString, objApi);
                                        Thread.Sleep(100);
                                    }
                                    // Each row costs at least a second, plus 100 ms after a sent
                                    // request, so a large backlog stretches this pass well past
                                    // one minute and delays every feature after it.
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                    }



                    if (clsSOLRIVIOGlobal.ReqHeartBeatStatus.Equals(true))
                    {
                        if (ReqHBTime >= clsSOLRIVIOGlobal.ReqHBTime)
                        {
                            ReqHBTime = 0;
                            // The heartbeat template comes from GetHHRequestData rather than
                            // GetBlacklistRequestData.
                            string ReqData = clsCommon.GetHHRequestData(clsSOLRIVIOGlobal.ServerConString, clsSOLRIVIOGlobal.ReqHBOptType, "0");
                            if (ReqData.Length > 0)
                            {

                                clsApiResponse objApi = new clsApiResponse();

                                objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                                ReqData = ReqData.Replace("$RequestNo", objApi.TollRequestNo.ToString());
                                objApi.FastagReqFileID = clsSOLRIVIOGlobal.ReqHBOptType;
                                objApi.RequestTime = DateTime.Now;
                                objApi.ReqFor = "ReqHB";
                                objApi = clsBankApi.RequestUsigApi(objApi, clsSOLRIVIOGlobal.ReqHBApiPath, ReqData);
                                Common.WriteLog("ReqHB, " + (objApi.isUpload ? "Requested successfully." : "Request Failled.") + " msgid=" + objApi.TollRequestNo.ToString() + "," + objApi.RequestStatus, objApi.isUpload, 3);
                                clsCommon.GenerateRequest(clsSOLRIVIOGlobal.ServerConString, objApi);

                            }
                        }
                    }

                    if (clsSOLRIVIOGlobal.ReqTagStatus.Equals(true))
                    {
                        if (ReqTagStatusTime >= clsSOLRIVIOGlobal.ReqTagStatusTime)
                        {
                            ReqTagStatusTime = 0;
                            // Tag status runs as a batch. GetTagID fetches the rows and sends one
                            // request per row, each handled by GetTagDetails.
                            GetTagID();
                        }
                    }


                    if (clsSOLRIVIOGlobal.ReqIssuerStatus.Equals(true))
                    {
                        if (ReqIssuerTime >= clsSOLRIVIOGlobal.ReqIssuerTime)
                        {
                            ReqIssuerTime = 0;
                            string ReqData = clsCommon.GetBlacklistRequestData(clsSOLRIVIOGlobal.ServerConString, clsSOLRIVIOGlobal.ReqIssuerOptType, "0");
                            if (ReqData.Length > 0)
                            {

                                clsApiResponse objApi = new clsApiResponse();

                                objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                                ReqData = ReqData.Replace("$RequestNo", objApi.TollRequestNo.ToString());
                                objApi.FastagReqFileID = clsSOLRIVIOGlobal.ReqIssuerOptType;
                                objApi.RequestTime = DateTime.Now;
                                objApi.ReqFor = "ReqIssuer";
                                // The issuer answer is saved under RespListParticipants and stored
                                // through clsRespListParticipant. The request is recorded through
                                // GenerateRequest whether or not the call succeeded.
                                objApi = clsBankApi.RequestUsigSynchApi(objApi, clsSOLRIVIOGlobal.ReqIssuerApiPath, ReqData, 0);
                                if (objApi.isUpload)
                                {
                                    clsCommon.SaveFileToNotePad(clsSOLRIVIOGlobal.TransactionsPath + ConfigHelper.Config.Seperator + "RespListParticipants", objApi.TollRequestNo.ToString(), objApi.Result);
                                    clsRespListParticipant objresplp = new clsRespListParticipant();
                                    objresplp.SaveRespListParticipant(objApi.Result);
                                }

                                Common.WriteLog("ReqIssuer, " + (objApi.isUpload ? "Requested successfully." : "Request Failled.") + " msgid=" + objApi.TollRequestNo.ToString() + "," + objApi.RequestStatus, objApi.isUpload, 10);
                                clsCommon.GenerateRequest(clsSOLRIVIOGlobal.ServerConString, objApi);

                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    Common.WriteLog("BlacklistRequestFromApi() " + ex.Message, false, 0);
                }
                // Counters advance after the try block, so a pass that threw still counts as a
                // minute. Disabled features keep their counter frozen and do not fire as soon as
                // they are enabled, unless the counter already meets the threshold.
                if (clsSOLRIVIOGlobal.ReqGetExceptionStatus.Equals(true))
                    ReqGetExceptionTime++;
                if (clsSOLRIVIOGlobal.ReqExemptStatus.Equals(true))
                    ReqExemptionTime++;
                if (clsSOLRIVIOGlobal.ReqDiscountStatus.Equals(true))
                    ReqDiscountTime++;
                if (clsSOLRIVIOGlobal.ReqSyncTimeStatus.Equals(true))
                    ReqSyncTimeTime++;
                if (clsSOLRIVIOGlobal.ReqHeartBeatStatus.Equals(true))
                    ReqHBTime++;
                if (clsSOLRIVIOGlobal.ReqTagStatus.Equals(true))
                    ReqTagStatusTime++;
                if (clsSOLRIVIOGlobal.ReqIssuerStatus.Equals(true))
                    ReqIssuerTime++;
                Thread.Sleep(TimeSpan.FromMinutes(1));
            }
        }

        /// <summary>
        /// Dedicated check-transaction loop, with the same selection as in BlacklistRequestFromApi.
        /// Exceptions are logged, and the counter still advances.
        /// </summary>
        public static void CheckTransactionRequestFromApi()
        {
            while (clsSOLRIVIOGlobal.IsThreadStart)
            {
                try
                {

                    if (clsSOLRIVIOGlobal.ReqChkTxnStatus.Equals(true))
                    {
                        // This shares ReqChkTxnTime with BlacklistRequestFromApi. If both loops
                        // run, each one advances and resets the same counter, so the check fires
                        // more often than the threshold alone would suggest.
                        if (ReqChkTxnTime >= clsSOLRIVIOGlobal.ReqChkTxnTime)
                        {
                            ReqChkTxnTime = 0;
                            string strFTxn = "";

                            DataTable dt = MySqlHelperDAL.GetDataTableByQuery("select FastagTransactionNumber from fastagtollreconciliation where ifnull(Result,'')='' AND RequestTime between  '" + DateTime.Now.AddHours(-24).ToString("yyyy-MM-dd HH:mm:ss") + "' AND '" + DateTime.Now.AddSeconds(-120).ToString("yyyy-MM-dd HH:mm:ss") + "';", 7);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                foreach (DataRow dr in dt.Rows)
                                {
                                    strFTxn = Convert.ToString(dr["FastagTransactionNumber"]);
                                    string ReqData = "";
                                    if (strFTxn.Length > 10)
                                    {
                                        ReqData = clsCommon.GetBlacklistRequestData(clsSOLRIVIOGlobal.ServerConString, clsSOLRIVIOGlobal.ReqChkTxnOptType, strFTxn);
                                    }
                                    if (ReqData.Length > 0)
                                    {
                                        clsApiResponse objApi = new clsApiResponse();

                                        objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                                        ReqData = ReqData.Replace("$RequestNo", objApi.TollRequestNo.ToString());
                                        objApi.FastagReqFileID = clsSOLRIVIOGlobal.ReqChkTxnOptType;
                                        objApi.RequestTime = DateTime.Now;
                                        objApi.ReqFor = "ReqChkTxn";
                                        objApi = clsBankApi.RequestUsigSynchApi(objApi, clsSOLRIVIOGlobal.ReqChkTxnApiPath, ReqData, 0);
                                        Common.WriteLog(" 1=ReqChkTxn, " + (objApi.isUpload ? "Requested successfully." : "Request Failled.") + " msgid=" + objApi.TollRequestNo.ToString() + "," + objApi.RequestStatus, objApi.isUpload, 7);
                                        if (objApi.isUpload)
                                        {
                                            clsCommon.SaveFileToNotePad(clsSOLRIVIOGlobal.TransactionsPath + ConfigHelper.Config.Seperator + "RespChkTxn", objApi.TollRequestNo.ToString(), objApi.Result);
                                            bool isUpdated = clsCommon.UpdateTransactionStatus(objApi.Result, strFTxn);
                                            // When writing the bank answer against the transaction
                                            // returns false, the original request data is passed
                                            // to UpdateTransactionStatusIsTagTfd as a second way
                                            // to record the outcome.
                                            if (isUpdated == false)
                                            {
                                                clsCommon.UpdateTransactionStatusIsTagTfd(ReqData, strFTxn);
                                            }
                                        }
                                        clsCommon.GenerateRequest(clsSOLRIVIOGlobal.ServerConString, objApi);
                                        Thread.Sleep(100);
                                    }
                                    Thread.Sleep(1000);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.WriteLog("CheckTransactionRequestFromApi() " + ex.Message, false, 7);
                }
                if (clsSOLRIVIOGlobal.ReqChkTxnStatus.Equals(true))
                    ReqChkTxnTime++;

                Thread.Sleep(TimeSpan.FromMinutes(1));
            }
        }

        /// <summary>
        /// Polls every second while IsThreadStart is true. When ReqQueryExceptionStatus is on and
        /// the current minute matches, it sends one query-exception request and may then run
        /// RequestViolation or GenerateViolation. IsReqProcess prevents repeats within the matching
        /// minute.
        /// </summary>
        public static void ReqQueryException()
        {
            while (clsSOLRIVIOGlobal.IsThreadStart)
            {

                try
                {
                    if (clsSOLRIVIOGlobal.ReqQueryExceptionStatus.Equals(true))
                    {
                        // The check fires when the minute leaves remainder 2. With
                        // ReqQueryExceptionTime at 15, that happens at minutes 2, 17, 32 and 47. A
                        // value of 2 or less never gives remainder 2. A value of 0 throws
                        // DivideByZeroException, which is caught and logged every second.
                        if ((DateTime.Now.Minute % clsSOLRIVIOGlobal.ReqQueryExceptionTime).Equals(2))
                        {
                            if (IsReqProcess.Equals(false))
                            {
                                // After the 5-second delay the latch is set. Every later poll in
                                // the same minute then skips this block, until a poll outside a
                                // matching minute clears the latch.
                                Thread.Sleep(TimeSpan.FromSeconds(5));
                                IsReqProcess = true;
                                string ReqData = clsCommon.GetBlacklistRequestData(clsSOLRIVIOGlobal.ServerConString, clsSOLRIVIOGlobal.ReqQueryExceptionOptType, "0");
                                if (ReqData.Length > 0)
                                {

                                    clsApiResponse objApi = new clsApiResponse();

                                    objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                                    ReqData = ReqData.Replace("$RequestNo", objApi.TollRequestNo.ToString());
                                    objApi.FastagReqFileID = clsSOLRIVIOGlobal.ReqQueryExceptionOptType;
                                    objApi.RequestTime = DateTime.Now;
                                    objApi.ReqFor = "ReqQueryException";
                                    // Here the request is recorded first, and the API is called
                                    // only if GenerateRequest reports that the record was saved,
                                    // the reverse of the order used in the other loops.
                                    bool IsSave = clsCommon.GenerateRequest(clsSOLRIVIOGlobal.ServerConString, objApi);
                                    if (IsSave)
                                    {
                                        objApi = clsBankApi.RequestUsigApi(objApi, clsSOLRIVIOGlobal.ReqQueryExceptionListApiPath, ReqData);
                                        Common.WriteLog("ReqQueryException, " + (objApi.isUpload ? "Requested successfully." : "Request Failled.") + " msgid=" + objApi.TollRequestNo.ToString() + "," + objApi.RequestStatus, objApi.isUpload, 2);
                                    }
                                }
                                // A setting of 2 ties violation sending and generation to this
                                // schedule. ViolationUploadToApi handles a GenerateViolation
                                // setting of 1 on its own minute loop.
                                if (ConfigHelper.Config.IsReqViolation.Equals(2))
                                {
                                    Common.WriteLog("Going Sent Violation.....", true, 5);
                                    RequestViolation();
                                }
                                if (ConfigHelper.Config.IsGenerateViolation.Equals(2))
                                {
                                    Common.WriteLog("Going generate Violation.....", true, 5);
                                    GenerateViolation();
                                }

                            }
                        }
                        else
                        {
                            IsReqProcess = false;
                        }

                    }

                }
                catch (Exception ex)
                {
                    Common.WriteLog("ReqQueryException()" + ex.Message, false, 0);
                }


                Thread.Sleep(1000);
            }

        }

        public static void SaveQueryExeption()
        {

        }

        /// <summary>
        /// Fetches rows with OperationType 4 and requests tag status for each row, 200 ms apart. An
        /// exception on one row, such as a DBNull in IsManualFastag that cannot be converted, ends
        /// the rest of the batch and is logged.
        /// </summary>
        public static void GetTagID()
        {
            try
            {
                clsApiResponse objApi = new clsApiResponse();
                objApi.PlazaID = clsSOLRIVIOGlobal.PlazaId;
                objApi.OperationType = 4;
                DataTable dtTransaction = new DataTable();
                dtTransaction = clsCommon.GetAndUpdateTransaction(clsSOLRIVIOGlobal.ServerConString, objApi);
                if (dtTransaction != null && dtTransaction.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtTransaction.Rows)
                    {
                        int isManualFastag = Convert.ToInt32(dr["IsManualFastag"]);
                        // A value of 1 in IsManualFastag makes VehicleNumber the lookup key; any
                        // other value uses CARDID.
                        string strTagID = isManualFastag.Equals(1) ? Convert.ToString(dr["VehicleNumber"]) : Convert.ToString(dr["CARDID"]);

                        GetTagDetails(dr["LaneTransactionNumber"].ToString(), strTagID);

                        Thread.Sleep(200);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetTagID()" + ex.Message, false, 8);
            }
        }

        /// <summary>
        /// Builds and sends one tag-status request for TagID and stores the answer against TxnID.
        /// The request is recorded through GenerateRequest whenever a template was found, whatever
        /// the outcome. An empty template is logged, and nothing is sent.
        /// </summary>
        public static void GetTagDetails(string TxnID, string TagID)
        {
            try
            {
                string ReqData = clsCommon.GetBlacklistRequestData(clsSOLRIVIOGlobal.ServerConString, clsSOLRIVIOGlobal.ReqTagStatusOptType, TagID);
                if (ReqData.Length > 0)
                {
                    clsApiResponse objApi = new clsApiResponse();

                    objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                    ReqData = ReqData.Replace("$RequestNo", objApi.TollRequestNo.ToString());
                    objApi.FastagReqFileID = clsSOLRIVIOGlobal.ReqTagStatusOptType;
                    objApi.RequestTime = DateTime.Now;
                    objApi.ReqFor = "ReqTagStatus";
                    objApi = clsBankApi.RequestUsigSynchApi(objApi, clsSOLRIVIOGlobal.ReqTagStatusApiPath, ReqData, 8);
                    if (objApi.isUpload)
                    {
                        // An answer of 100 characters or fewer is treated as containing no tag
                        // details. It is logged, not saved or parsed.
                        if (objApi.Result.Length > 100)
                        {
                            clsCommon.SaveFileToNotePad(clsSOLRIVIOGlobal.TransactionsPath + ConfigHelper.Config.Seperator + "RespTagDetails", objApi.TollRequestNo.ToString(), objApi.Result);
                            clsRespTagDetails.SaveRespTagDetails(objApi.Result, TxnID);
                        }
                        else
                        {
                            Common.WriteLog("ReqTagStatus, " + TagID + " Response not found. msgid=" + objApi.TollRequestNo.ToString() + "," + objApi.RequestStatus, objApi.isUpload, 8);
                        }
                    }
                    clsCommon.GenerateRequest(clsSOLRIVIOGlobal.ServerConString, objApi);

                }
                else
                {
                    Common.WriteLog("ReqTagStatus, Request Tag data not found. TxnID = " + TxnID, false, 8);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetTagDetails() " + ex.Message, false, 8);
            }
        }

        #endregion

        #region Violation
        /// <summary>
        /// Violation loop, making one pass per minute while IsVioThStart is true. It sends
        /// violations when ReqViolationTime reaches its threshold, generates violations when
        /// IsGenerateViolation is 1, and clears old log files on every pass. The outer catch
        /// discards any error silently; only the inner one logs.
        /// </summary>
        public static void ViolationUploadToApi()
        {
            while (clsSOLRIVIOGlobal.IsVioThStart)
            {
                try
                {
                    if (clsSOLRIVIOGlobal.ReqViolationStatus)
                    {
                        try
                        {
                            if (ReqViolationTime >= clsSOLRIVIOGlobal.ReqViolationTime)
                            {
                                ReqViolationTime = 0;
                                RequestViolation();
                            }

                        }
                        catch (Exception ex)
                        {
                            Common.WriteLog("ViolationUploadToApi " + ex.Message, false, 5);
                        }
                    }
                    if (ConfigHelper.Config.IsGenerateViolation.Equals(1))
                    {
                        GenerateViolation();
                    }

                    DeleteLogFile();
                }
                catch
                {
                }
                finally
                {
                    Common.WriteLog("Violation thread live...", true, 5);
                    // The counter advances in finally, so it counts every pass, including passes
                    // where ReqViolationStatus is off and passes that threw. Turning the status on
                    // can therefore fire immediately.
                    ReqViolationTime++;
                }
                Thread.Sleep(TimeSpan.FromMinutes(1));
            }
        }
        /// <summary>
        /// Fetches candidate rows with mode 1 and an empty key, then asks again with mode 2 and
        /// each row's FastagTransactionNumber, one second apart. Each result is only logged.
        /// </summary>
        private static void GenerateViolation()
        {
            try
            {
                DataTable dt = clsCommon.GetGenerateViolation(clsSOLRIVIOGlobal.ServerConString, 1, "");
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        Thread.Sleep(1000);
                        DataTable ret = clsCommon.GetGenerateViolation(clsSOLRIVIOGlobal.ServerConString, 2, Convert.ToString(dr["FastagTransactionNumber"]));
                        if (ret != null && ret.Rows.Count > 0)
                        {
                            // Success is judged only by whether the first cell of the returned
                            // table contains the text "done".
                            if (ret.Rows[0][0].ToString().Contains("done"))
                                Common.WriteLog("GenerateViolation() Violation Generated Successfully. " + Convert.ToString(dr["FastagTransactionNumber"]), true, 5);
                            else
                                Common.WriteLog("GenerateViolation() Violation Generated failled. " + Convert.ToString(dr["FastagTransactionNumber"]), false, 5);

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GenerateViolation() " + ex.Message, false, 5);
            }
        }

        /// <summary>
        /// Uploads a violation's front, rear and optional profiler images, which it finds under
        /// date, lane and shift folders worked out from the front image name. IsProfilerImage
        /// reports whether the last profiler upload attempt succeeded, which RequestViolation uses
        /// to fill or blank the profiler fields. Any exception, including one from a name too short
        /// to parse, is logged, and the upload for that transaction ends.
        /// </summary>
        public static void MoveViolationImageNH2(string FRImage, string RRImage, string ProfilerFrontImage, string ProfilerImagePath, out bool IsProfilerImage)
        {
            IsProfilerImage = false;
            string strShiftNo = string.Empty;
            string strLaneDate = string.Empty;
            string strLaneNo = string.Empty;
            string strFolderYear = string.Empty;
            string strFolderMonth = string.Empty;
            string strTransactionPath = string.Empty;
            try
            {
                // For 23-character names, positions 3-4 give the lane, position 5 the shift, and
                // positions 6-11 a ddMMyy date written out as 20yy-MM-dd. Other names use the same
                // layout one position earlier. For lane "07" and shift "2" the path ends in
                // /Lane07/Shift(2).
                if (FRImage.Length == 23)
                {
                    strShiftNo = FRImage.Substring(5, 1);
                    strLaneDate = "20" + FRImage.Substring(10, 2) + "-" + FRImage.Substring(8, 2) + "-" + FRImage.Substring(6, 2);
                    strLaneNo = FRImage.Substring(3, 2);
                    strFolderYear = "20" + FRImage.Substring(10, 2);
                    strFolderMonth = FRImage.Substring(8, 2);

                }
                else
                {
                    strShiftNo = FRImage.Substring(4, 1);
                    strLaneDate = "20" + FRImage.Substring(9, 2) + "-" + FRImage.Substring(7, 2) + "-" + FRImage.Substring(5, 2);
                    strLaneNo = FRImage.Substring(2, 2);
                    strFolderYear = "20" + FRImage.Substring(9, 2);
                    strFolderMonth = FRImage.Substring(7, 2);
                }
                strTransactionPath = ConfigHelper.Config.TransactionImagePath + clsSOLRIVIOGlobal.ProjectName + "/" + clsSOLRIVIOGlobal.PlazaName + "/" + ConfigHelper.Config.LPICImage + "/" + strFolderYear + "/" + strFolderMonth + "/" + strLaneDate + "/Lane" + strLaneNo + "/Shift(" + strShiftNo + ")";

                bool IsDone = false;

                // Only the front-image folder is checked before searching. If it is missing, the
                // method returns, and neither the rear nor the profiler image is attempted.
                if (!Directory.Exists(strTransactionPath))
                {
                    Common.WriteLog("Image directory not found of this location =" + strTransactionPath, true, 5);
                    return;
                }
                string[] fileEntriess = Directory.GetFiles(strTransactionPath, FRImage, SearchOption.AllDirectories);
                if (fileEntriess.Length > 0)
                {
                    IsDone = true;

                    foreach (string fileName in fileEntriess)
                    {
                        // Each matching file gets up to three upload attempts, with 2 seconds
                        // after each attempt. A file that fails all three is left without further
                        // logging.
                        for (int i = 0; i <= 2; i++) //3 Times File Send if failled
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
                            Common.WriteLog("Going to Upload Front Image = " + fi.Name, true, 5);
                            bool bSend = objSftpUpload.UploadFile(fi.FullName, ftpDestinationpath);
                            Thread.Sleep(TimeSpan.FromSeconds(2));
                            if (bSend)
                                break;
                        }
                    }
                }
                if (!IsDone)
                {
                    Common.WriteLog("SearchImage " + FRImage + " Image not found on this location =" + strTransactionPath, true, 5);
                }
                IsDone = false;

                strTransactionPath = ConfigHelper.Config.TransactionImagePath + clsSOLRIVIOGlobal.ProjectName + "/" + clsSOLRIVIOGlobal.PlazaName + "/" + ConfigHelper.Config.ICSImage + "/" + strFolderYear + "/" + strFolderMonth + "/" + strLaneDate + "/Lane" + strLaneNo + "/Shift(" + strShiftNo + ")";

                // The rear folder is not checked for existence. If it is missing, GetFiles throws,
                // the catch logs the error, and the profiler step is skipped.
                fileEntriess = Directory.GetFiles(strTransactionPath, RRImage, SearchOption.AllDirectories);
                if (fileEntriess.Length > 0)
                {
                    IsDone = true;
                    foreach (string fileName in fileEntriess)
                    {
                        for (int i = 0; i <= 2; i++) //3 Times File Send if failled
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
                            Common.WriteLog("Going to Upload Rear Image = " + fi.Name, true, 5);
                            bool bSend = objSftpUpload.UploadFile(fi.FullName, ftpDestinationpath);
                            Thread.Sleep(TimeSpan.FromSeconds(2));
                            if (bSend)
                                break;
                        }
                    }
                }
                if (!IsDone)
                {
                    Common.WriteLog("SearchImage " + RRImage + " Image not found on this location =" + strTransactionPath, true, 5);
                }
                // A configured ProfilerImagePath longer than 20 characters is what enables
                // profiler uploads. Shorter values leave IsProfilerImage false.
                if (ConfigHelper.Config.ProfilerImagePath.Length > 20)
                {

                    strTransactionPath = ConfigHelper.Config.TransactionImagePath + clsSOLRIVIOGlobal.ProjectName + "/" + clsSOLRIVIOGlobal.PlazaName + "/" + ConfigHelper.Config.ProfilerImage + "/" + strFolderYear + "/" + strFolderMonth + "/" + strLaneDate + "/Lane" + strLaneNo + "/Shift(" + strShiftNo + ")";
                    if (Directory.Exists(strTransactionPath))
                    {
                        fileEntriess = Directory.GetFiles(strTransactionPath, ProfilerFrontImage, SearchOption.AllDirectories);
                        if (fileEntriess.Length > 0)
                        {
                            foreach (string fileName in fileEntriess)
                            {
                                for (int i = 0; i <= 2; i++) //3 Times File Send if failled
                                {
                                    System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
                                    Common.WriteLog("Going to Upload Profiler Image = " + fi.Name, true, 5);
                                    // The flag takes the result of each attempt. With several
                                    // matching files it ends as the outcome for the last file.
                                    IsProfilerImage = objSftpUpload.UploadFile(fi.FullName, ftpDestinationpath);
                                    Thread.Sleep(TimeSpan.FromSeconds(2));
                                    if (IsProfilerImage)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            Common.WriteLog("Search Profiler Image " + ProfilerFrontImage + " not found. Loc=" + strTransactionPath, true, 5);
                        }
                    }
                    else
                    {
                        Common.WriteLog("Search Profiler Image: Directory not found. Loc=" + strTransactionPath, true, 5);
                    }
                }

            }
            catch (Exception ex)
            {
                Common.WriteLog("SearchImage, error=" + ex.ToString(), false, 5);
            }
        }

        /// <summary>
        /// Does the same uploads as MoveViolationImageNH2, but with a different folder layout. The
        /// front and rear images share one Snap folder, and the profiler image is searched under
        /// ProfilerImagePath plus the sub-path the caller supplies.
        /// </summary>
        public static void MoveViolationImage(string CCHTRANSACTIONID, string FRImage, string RRImage, string ProfilerFrontImage, string ProfilerImagePath, out bool IsProfilerImage)
        {
            string strLaneNo = "";
            string strLaneDate = "";
            string strShiftNo = "";
            IsProfilerImage = false;
            try
            {
                // The length of the transaction ID, not of the image name, chooses the parsing. An
                // 18-character ID reads the lane at 2-3, the shift at 4 and the date at 5-10; any
                // other length reads each field one position later.
                if (CCHTRANSACTIONID.Length == 18)
                {
                    strShiftNo = FRImage.Substring(4, 1);
                    strLaneDate = "20" + FRImage.Substring(9, 2) + "-" + FRImage.Substring(7, 2) + "-" + FRImage.Substring(5, 2);
                    strLaneNo = FRImage.Substring(2, 2);
                }
                else
                {
                    strShiftNo = FRImage.Substring(5, 1);
                    strLaneDate = "20" + FRImage.Substring(10, 2) + "-" + FRImage.Substring(8, 2) + "-" + FRImage.Substring(6, 2);
                    strLaneNo = FRImage.Substring(3, 2);
                }
                // Unlike the NH2 layout, this path has no year or month folders. It has the form
                // Snap/20yy-MM-dd/LaneNN/Shift(N)/.
                string strTransactionPath = ConfigHelper.Config.TransactionImagePath + clsSOLRIVIOGlobal.ProjectName + "/" + clsSOLRIVIOGlobal.PlazaName + "/Snap/" + strLaneDate + "/Lane" + strLaneNo + "/Shift(" + strShiftNo + ")/";

                bool IsDone = false;

                if (!Directory.Exists(strTransactionPath))
                {
                    Common.WriteLog("Image directory not found of this location =" + strTransactionPath, true, 5);
                    return;
                }
                string[] fileEntriess = Directory.GetFiles(strTransactionPath, FRImage, SearchOption.AllDirectories);
                if (fileEntriess.Length > 0)
                {
                    IsDone = true;

                    foreach (string fileName in fileEntriess)
                    {
                        for (int i = 0; i <= 2; i++) //3 Times File Send if failled
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
                            Common.WriteLog("Going to Upload Front Image = " + fi.Name, true, 5);
                            bool bSend = objSftpUpload.UploadFile(fi.FullName, ftpDestinationpath);
                            Thread.Sleep(TimeSpan.FromSeconds(2));
                            if (bSend)
                                break;
                        }
                    }
                }
                if (!IsDone)
                {
                    Common.WriteLog("SearchImage " + FRImage + " Image not found on this location =" + strTransactionPath, true, 5);
                }
                IsDone = false;

                fileEntriess = Directory.GetFiles(strTransactionPath, RRImage, SearchOption.AllDirectories);
                if (fileEntriess.Length > 0)
                {
                    IsDone = true;
                    foreach (string fileName in fileEntriess)
                    {
                        for (int i = 0; i <= 2; i++) //3 Times File Send if failled
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
                            Common.WriteLog("Going to Upload Rear Image = " + fi.Name, true, 5);
                            bool bSend = objSftpUpload.UploadFile(fi.FullName, ftpDestinationpath);
                            Thread.Sleep(TimeSpan.FromSeconds(2));
                            if (bSend)
                                break;
                        }
                    }
                }
                if (!IsDone)
                {
                    Common.WriteLog("SearchImage " + RRImage + " Image not found on this location =" + strTransactionPath, true, 5);
                }
                if (ConfigHelper.Config.ProfilerImagePath.Length > 20)
                {
                    // The caller's sub-path, a ddMMyyyy date and the lane ID, is appended directly
                    // to the configured profiler root.
                    string strProfilerFolder = ConfigHelper.Config.ProfilerImagePath + ProfilerImagePath;
                    if (Directory.Exists(strProfilerFolder))
                    {
                        fileEntriess = Directory.GetFiles(strProfilerFolder, ProfilerFrontImage, SearchOption.AllDirectories);
                        if (fileEntriess.Length > 0)
                        {
                            foreach (string fileName in fileEntriess)
                            {
                                for (int i = 0; i <= 2; i++) //3 Times File Send if failled
                                {
                                    System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
                                    Common.WriteLog("Going to Upload Profiler Image = " + fi.Name, true, 5);
                                    IsProfilerImage = objSftpUpload.UploadFile(fi.FullName, ftpDestinationpath);
                                    Thread.Sleep(TimeSpan.FromSeconds(2));
                                    if (IsProfilerImage)
                                        break;
                                }
                            }
                        }
                        else
                        {
                            Common.WriteLog("Search Profiler Image " + ProfilerFrontImage + " not found. Loc=" + strProfilerFolder, true, 5);
                        }
                    }
                    else
                    {
                        Common.WriteLog("Search Profiler Image: Directory not found. Loc=" + strProfilerFolder, true, 5);
                    }
                }

            }
            catch (Exception ex)
            {
                Common.WriteLog("SearchImage, error=" + ex.ToString(), false, 5);
            }
        }

        /// <summary>
        /// Fetches pending violations with OperationType 1. For each row it uploads the images,
        /// waits two minutes, fills the request placeholders and posts the violation. Only a
        /// successful post marks the row, through a second call with OperationType 2. An exception
        /// ends the rest of the batch and is logged.
        /// </summary>
        public static void RequestViolation()
        {
            try
            {
                clsApiResponse objApi = new clsApiResponse();
                objApi.PlazaID = clsSOLRIVIOGlobal.PlazaId;
                objApi.OperationType = 1;
                DataTable dtTransaction = new DataTable();
                dtTransaction = clsCommon.GetAndUpdateViolationTransaction(clsSOLRIVIOGlobal.ServerConString, objApi);
                if (dtTransaction != null && dtTransaction.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtTransaction.Rows)
                    {
                        bool IsProfileImage = false;
                        // The profiler sub-path is the transaction timestamp as ddMMyyyy, followed
                        // by "/" and the lane ID.
                        string strPath = Convert.ToDateTime(dr["Txnts"]).ToString("ddMMyyyy") + "/" + Convert.ToString(dr["LANEID"]);
                        // IsNH2 is compared as the string "1"; any other value uses the Snap
                        // layout.
                        if (ConfigHelper.Config.IsNH2.Equals("1"))
                        {
                            MoveViolationImageNH2(Convert.ToString(dr["FRIMAGENAME"]), Convert.ToString(dr["REARVIMAGENAME"]), Convert.ToString(dr["AVCTransactionNumber"]) + clsSOLRIVIOGlobal.ImageFormat, strPath, out IsProfileImage);
                        }
                        else
                        {
                            MoveViolationImage(Convert.ToString(dr["CCHTRANSACTIONID"]), Convert.ToString(dr["FRIMAGENAME"]), Convert.ToString(dr["REARVIMAGENAME"]), Convert.ToString(dr["AVCTransactionNumber"]) + clsSOLRIVIOGlobal.ImageFormat, strPath, out IsProfileImage);
                        }
                        // The two-minute wait sits between the image uploads and the request, so a
                        // batch of n rows takes at least 2n minutes.
                        Thread.Sleep(TimeSpan.FromMinutes(2));
                        objApi.TollRequestNo = Convert.ToInt64(DateTime.Now.ToString("yyMMddHHmmssffffff"));
                        string strTxn = Convert.ToString(dr["TransactionDetails"]).Replace("$TollRequestNo", objApi.TollRequestNo.ToString());
                        // The profiler placeholders are filled only when the profiler image was
                        // uploaded; otherwise both are replaced with empty text. This keeps the
                        // request from pointing at an image that is not on the server.
                        if (IsProfileImage)
                        {
                            string strProfilerPath = "/" + Convert.ToString(dr["AgencyCode"]) + "/Inbound/Images/";
                            strTxn = strTxn.Replace("$ProfilerImage", Convert.ToString(dr["AVCTransactionNumber"]) + clsSOLRIVIOGlobal.ImageFormat);
                            strTxn = strTxn.Replace("$ProfilerPath", strProfilerPath);
                        }
                        else
                        {
                            strTxn = strTxn.Replace("$ProfilerImage", "");
                            strTxn = strTxn.Replace("$ProfilerPath", "");
                        }

                        objApi.ReqFor = "ReqViolaation";
                        objApi.CCHTRANSACTIONID = Convert.ToString(dr["CCHTRANSACTIONID"]);
                        objApi.RequestTime = DateTime.Now;
                        Common.WriteLog("Going to generate Violation of CCHTRANSACTIONID=" + objApi.CCHTRANSACTIONID, true, 5);
                        clsApiResponse objApiResp = clsBankApi.RequestUsigApi(objApi, clsSOLRIVIOGlobal.ReqViolationApiPath, strTxn);
                        // This request's ID, time and request number are copied onto the response
                        // object, so the update below records this request's values whatever
                        // RequestUsigApi put in the object it returned.
                        objApiResp.CCHTRANSACTIONID = objApi.CCHTRANSACTIONID;
                        objApiResp.RequestTime = objApi.RequestTime;
                        objApiResp.TollRequestNo = objApi.TollRequestNo;
                        Common.WriteLog("UploadViolationTransactions, " + (objApiResp.isUpload ? "Requested successfully." : "Request Failled.") + " msgid=" + objApiResp.TollRequestNo.ToString() + "," + objApiResp.RequestStatus, objApiResp.isUpload, 5);

                        if (objApiResp.isUpload)
                        {
                            objApiResp.OperationType = 2;
                            clsCommon.GetAndUpdateViolationTransaction(clsSOLRIVIOGlobal.ServerConString, objApiResp);
                        }

                        Thread.Sleep(10);

                    }

                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("RequestViolation " + ex.Message, false, 5);
            }
        }



        #endregion

        #region Common Methods

        /// <summary>
        /// Deletes files last accessed more than LogDelTime days ago from three trees: the log
        /// folder, the transactions path and the blacklist path. With LogDelTime at 7, any file not
        /// accessed in the past 7 days is removed. Folders are kept. One try block covers all three
        /// trees, so an error in an earlier tree leaves the later ones uncleaned.
        /// </summary>
        public static void DeleteLogFile()
        {
            try
            {
                // The log root is the configured drive followed by BelroTo, the separator and Log.
                string dpath = ConfigHelper.Config.Drive + "BelroTo" + ConfigHelper.Config.Seperator + "Log";
                Directory.GetFiles(dpath, "*.*",
                   SearchOption.AllDirectories).Select(f => new FileInfo(f))
                                                .Where(f => f.LastAccessTime < DateTime.Now.AddDays(-ConfigHelper.Config.LogDelTime))
                                                .ToList().ForEach(f => f.Delete());
                dpath = clsSOLRIVIOGlobal.TransactionsPath;
                Directory.GetFiles(dpath, "*.*",
                       SearchOption.AllDirectories).Select(f => new FileInfo(f))
                                                    .Where(f => f.LastAccessTime < DateTime.Now.AddDays(-ConfigHelper.Config.LogDelTime))
                                                    .ToList().ForEach(f => f.Delete());
                dpath = clsSOLRIVIOGlobal.BlacklistPath;

                Directory.GetFiles(dpath, "*.*",
                     SearchOption.AllDirectories).Select(f => new FileInfo(f))
                                                  .Where(f => f.LastAccessTime < DateTime.Now.AddDays(-ConfigHelper.Config.LogDelTime))
                                                  .ToList().ForEach(f => f.Delete());

            }
            catch (Exception ex)
            {
                Common.WriteLog("DeleteLogFile " + ex.Message, false, 0);
            }
        }


        /// <summary>
        /// Blacklist merge loop, making one pass per minute while IsThreadStart is true and
        /// IsMergeBlk is 1. The setting is re-read each pass, so changing it stops the loop after
        /// the current pass. It makes sure the INIT and DIFF folders exist, handles DIFF files,
        /// then merges every generated request returned by GetGeneratedRequest.
        /// </summary>
        public static void MergeBlacklistFile()
        {


            while (clsSOLRIVIOGlobal.IsThreadStart && ConfigHelper.Config.IsMergeBlk.Equals(1))
            {
                try
                {
                    string strPath = clsSOLRIVIOGlobal.BlacklistPath + ConfigHelper.Config.Seperator + "INIT";

                    if (!Directory.Exists(strPath))
                        Common.CreateDirectory(strPath);
                    string[] fileEntriesINIT = Directory.GetFiles(strPath);
                    int ch = fileEntriesINIT.Count();
                    // Errors while listing or handling DIFF files are caught separately, so the
                    // merge step below still runs.
                    try
                    {
                        strPath = clsSOLRIVIOGlobal.BlacklistPath + ConfigHelper.Config.Seperator + "DIFF";

                        if (!Directory.Exists(strPath))
                            Common.CreateDirectory(strPath);


                        string[] fileEntriesDIFF = Directory.GetFiles(strPath);

                        if (fileEntriesDIFF.Count() > 0)
                        {
                            foreach (string fileName in fileEntriesDIFF)
                            {
                                bool IsDone = false;

                                System.IO.FileInfo fi = new System.IO.FileInfo(fileName);
                                Common.WriteLog("DIFF() " + (IsDone ? "DIFF successfully." : "DIFF Failled.") + " FileName=" + fi.Name, IsDone, 2);

                                if (IsDone)
                                {
                                    // The dated folder name comes from the "dd /MM/yyyy" format,
                                    // so the date text goes into the folder path.
                                    string strDIFF = clsSOLRIVIOGlobal.BlacklistDecyptFilePath + ConfigHelper.Config.Seperator + "DIFF" + ConfigHelper.Config.Seperator + DateTime.Now.ToString("dd /MM/yyyy");
                                    if (!Directory.Exists(strDIFF))
                                        Common.CreateDirectory(strDIFF);

                                    string strMoveDIFF = strDIFF + ConfigHelper.Config.Seperator + fi.Name;
                                    fi.MoveTo(strMoveDIFF);
                                    Common.WriteLog("DIFF() " + (IsDone ? "move successfully." : "move Failled.") + " FileName=" + fi.Name, IsDone, 2);
                                }
                                Thread.Sleep(500);
                            }
                        }

                    }
                    catch (Exception ex1)
                    {
                        Common.WriteLog("DIFF Section" + ex1.Message, false, 2);
                    }

                    DataTable dt = clsCommon.GetGeneratedRequest();
                    if (dt != null && dt.Rows.Count > 0)
                    {

                        foreach (DataRow dr in dt.Rows)
                        {

                            Int64 FasTagRHID = Convert.ToInt64(dr["FasTagRHID"]);
                            int excType = 3;
                            int excCode = Convert.ToInt32(dr["excCode"]);
                            string excDesc = dr["excDesc"].ToString();
                            // The first call merges the request's tags, with type 3 and the row's
                            // excCode. A result of zero or more counts as success, and the result
                            // is logged as the merged count.
                            int ret = clsCommon.MergeBlacklisteTag(clsSOLRIVIOGlobal.ServerConString, FasTagRHID, excType, excCode);
                            if (ret >= 0)
                            {


                                Common.WriteLog("Merge " + ret + " " + excDesc + " Tag Successfully. FasTagRHID=" + FasTagRHID.ToString() + ", excDesc=" + excDesc, true, 2);
                                // The second call repeats the merge call with code 3 in place of
                                // excCode; the logs report its result as the merge-time update. It
                                // is made only after the first call succeeds.
                                int ret1 = clsCommon.MergeBlacklisteTag(clsSOLRIVIOGlobal.ServerConString, FasTagRHID, excType, 3);
                                if (ret1 >= 0)
                                {
                                    Common.WriteLog("Update MergeTime(" + ret1 + ") Successfully. FasTagRHID=" + FasTagRHID.ToString() + ", excDesc=" + excDesc, true, 2);
                                }
                                else
                                {
                                    Common.WriteLog("Update MergeTime failled. FasTagRHID=" + FasTagRHID.ToString() + ", excDesc=" + excDesc, false, 2);
                                }
                            }
                            else
                            {
                                Common.WriteLog("Merge Blackliste Tag failled. FasTagRHID=" + FasTagRHID.ToString() + ", excDesc=" + excDesc, false, 2);
                            }
                            Thread.Sleep(1000);
                        }
                    }

                    Thread.Sleep(5000);

                }
                catch (Exception ex)
                {
                    Common.WriteLog("MergeBlacklistFile " + ex.Message, true, 2);
                }
                Thread.Sleep(TimeSpan.FromMinutes(1));
            }
        }


     

        /// <summary>
        /// Returns the digits found in TagReqDemo.txt for type 1 or ChkTxnDemo.txt for type 2 under
        /// the transactions path. It returns "0" when the file is absent, when it holds five digits
        /// or fewer, when it cannot be read, or when type is any other value, because the path then
        /// names the folder rather than a file.
        /// </summary>
        private static string ReadTransaction(int type)
        {
            string tid = "0";
            string path = "";
            try
            {
                if (type == 1)
                    path = "TagReqDemo.txt";
                if (type == 2)
                    path = "ChkTxnDemo.txt";

                string fpath = clsSOLRIVIOGlobal.TransactionsPath + ConfigHelper.Config.Seperator + path;
                if (File.Exists(fpath))
                {

                    using (StreamReader sr = new StreamReader(fpath))
                    {
                        string all = sr.ReadToEnd();
                        // Every digit in the file is joined, whatever lies between. For example,
                        // "TXN 12-34567" yields "1234567", which has seven digits and is returned.
                        string digits = new string(all.Where(char.IsDigit).ToArray());
                        if (digits.Length > 5)
                        {
                            tid = digits;
                        }
                    }
                }
            }
            catch
            { }

            return tid;
        }

        #endregion

        #endregion






    }
}
