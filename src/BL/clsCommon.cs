/*
 * Static helpers that load plaza and API settings from the database into shared static fields,
 * check and store XML transaction responses, sign outgoing XML, and read or update transaction,
 * blacklist and violation records through MySqlHelperDAL. SetGlobalValues has to run first,
 * because most other methods send clsSOLRIVIOGlobal.PlazaId and SignXmlFile reads the certificate
 * path that SetGlobalValues fills. Stored procedures get their parameters as a string-to-string
 * dictionary, while a few methods build SQL text directly and pass string values through QuoteSql.
 * Every method except QuoteSql catches its own exceptions and turns them into a log entry plus a
 * default result such as false, -1, an empty string or an empty DataTable, so callers learn of
 * failure only from return values. When the prepaid reconciliation batch changes no rows, the row
 * is queued in lstPendTransaction together with its SQL text.
 */
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Timers;
using System.Xml;
using System.Xml.Linq;
using CalbeRa._5Service.Helper;

namespace CalbeRa._5Service.BL
{
    public class clsCommon
    {
        #region Variable

        /// <summary>
        /// Lock object used by GenerateRequest, so only one thread in this process runs the
        /// request-insert procedure at a time; it gives no protection across processes.
        /// </summary>
        private static object thisLock = new Object();
        public static string CCHConnetionString = string.Empty;

        /// <summary>
        /// Prepaid transactions whose reconciliation batch affected no rows. Each entry keeps the
        /// DataRow, the request details and the exact SQL batch, so the same text can be executed
        /// again later without rebuilding it.
        /// </summary>
        public static List<PendingTransaction> lstPendTransaction = new List<PendingTransaction>();
        /// <summary>
        /// Pending list for the cash flow, with the same element type as lstPendTransaction.
        /// </summary>
        public static List<PendingTransaction> lstPendCashTransaction = new List<PendingTransaction>();
        public static List<PendingTransaction> lstPendMCashTransaction = new List<PendingTransaction>();

        #endregion Variable

        #region Common_Function

        /// <summary>
        /// Appends data to FilePath, then a dd-MM-yyyy folder, then FileName plus .xml, and creates
        /// the dated folder and the file on first use. Each day gets its own folder, and repeated
        /// calls with the same name add to one file. Nothing is written between appends, so several
        /// calls leave concatenated fragments rather than one XML document. Any IO error is
        /// swallowed and the call just returns.
        /// </summary>
        public static void SaveFileToNotePad(string FilePath, string FileName, string data)
        {
            try
            {
                // The folder name comes from the local clock at call time, so writes on either
                // side of midnight go to different folders. Example: a separator of backslash and
                // FilePath D:\Logs give D:\Logs\ followed by the day in dd-MM-yyyy form.
                FilePath = FilePath + ConfigHelper.Config.Seperator + DateTime.Now.ToString("dd-MM-yyyy");
                // Common.CreateDirectory is called only when the dated folder does not exist yet.
                if (!Directory.Exists(FilePath))
                {
                    Common.CreateDirectory(FilePath);
                }

                string path = FilePath + ConfigHelper.Config.Seperator + FileName + ".xml";

                FileStream stream = null;
                // Creating the file and disposing the stream at once leaves an empty file in place
                // before the append-mode open below.
                if (!File.Exists(path))
                {
                    using (stream = File.Create(path))
                    {
                    }
                }

                // FileMode.Append positions the stream at the end, so earlier contents of the
                // day's file are kept.
                stream = File.Open(path, FileMode.Append);

                using StreamWriter writer = new StreamWriter(stream);

                writer.Write(data);

                // Closing the StreamWriter flushes it and also closes the underlying stream. The
                // using declaration disposes the writer again when the scope ends, which has no
                // further effect.
                writer.Close();
                stream.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true only when the XML has Head and Txn directly under the root, a Resp under
        /// Txn whose respCode converts to 0, a TxnStatusReqList under Resp whose errCode converts
        /// to 0, Status entries that leave the flag true, and a first TxnList whose errCode is
        /// neither 305 nor 306. Parsed values go into a local ResTagDetails that is dropped at the
        /// end, so only the bool reaches the caller. Malformed XML and missing required attributes
        /// end in false through the catch.
        /// </summary>
        public static bool ValdiateCheckTransactionStatus(string Result)
        {
            ResTagDetails clsRespTag = new ResTagDetails();
            bool isValid = true;
            bool isRespCodeZero = false;

            try
            {
                // The text is encoded as UTF-8 and parsed by XElement.Load. A string that is not
                // well-formed XML throws here and the method returns false.
                MemoryStream s = new MemoryStream(Encoding.UTF8.GetBytes(Result));

                XElement xmlPayloadDataElement = XElement.Load(s);

                // Head must be a direct child of the root. Its attributes are read with the string
                // cast, which gives null for a missing attribute instead of throwing, so only the
                // element itself is required.
                XElement head = xmlPayloadDataElement.Element("Head");
                if (head != null)
                {
                    clsRespTag.h_msgid = (string)head.Attribute("msgId");
                    clsRespTag.h_orgId = (string)head.Attribute("orgId");
                    clsRespTag.h_ts = (string)head.Attribute("ts");
                }
                else
                {
                    isValid = false;
                }

                if (isValid)
                {
                    // Each stage runs only while isValid is still true, so the first missing
                    // element skips every later lookup.
                    XElement txn = xmlPayloadDataElement.Element("Txn");
                    if (txn != null)
                    {
                        clsRespTag.t_id = (string)txn.Attribute("id");
                        clsRespTag.t_ts = (string)txn.Attribute("ts");
                        clsRespTag.t_type = (string)txn.Attribute("type");
                    }
                    else
                    {
                        isValid = false;
                    }
                }

                if (isValid)
                {
                    // Descendants accepts the first Resp at any depth below Txn. The later queries
                    // use Elements("Resp") and need Resp to be a direct child of Txn, so a deeper
                    // Resp passes this step but fails the next one.
                    XElement resp = (from xml in xmlPayloadDataElement.Elements("Txn").Descendants("Resp") select xml).FirstOrDefault();
                    if (resp != null)
                    {
                        clsRespTag.r_respCode = (string)resp.Attribute("respCode");
                        clsRespTag.r_result = (string)resp.Attribute("result");

                        // Convert.ToInt32 turns a missing respCode (null) into 0, so an absent
                        // code passes this check. Non-numeric text throws, and the catch returns
                        // false. isRespCodeZero is set only here, and the final check needs it.
                        if (Convert.ToInt32(clsRespTag.r_respCode).Equals(0))
                        {
                            isRespCodeZero = true;
                        }
                    }
                    else
                    {
                        isValid = false;
                    }
                }

                if (isValid && isRespCodeZero)
                {
                    // TxnStatusReqList may sit at any depth under Resp. Its errCode is kept for
                    // the numeric test below, and a missing list makes the result false.
                    XElement TxnStatusReqList = (from xml in xmlPayloadDataElement.Elements("Txn").Elements("Resp").Descendants("TxnStatusReqList") select xml).FirstOrDefault();
                    if (TxnStatusReqList != null && isValid)
                    {
                        clsRespTag.v_errCode = (string)TxnStatusReqList.Attribute("errCode");
                    }
                    else
                    {
                        isValid = false;
                    }
                }

                // This block runs even when isValid is already false. A missing TxnStatusReqList
                // leaves v_errCode null, which converts to 0, but the isValid test inside then
                // sends control to the else branch.
                if (isRespCodeZero)
                {
                    // Example: errCode "000" converts to 0 and enters the Status checks. A value
                    // such as "E01" throws FormatException, and the catch turns it into false. A
                    // non-zero numeric errCode skips the block and leaves isValid as it was.
                    if (Convert.ToInt32(clsRespTag.v_errCode).Equals(0))
                    {
                        var eleStatus = from xml in xmlPayloadDataElement.Elements("Txn").Elements("Resp").Descendants("TxnStatusReqList") select xml;
                        if (eleStatus != null && isValid)
                        {
                            // Each Status element can set isValid back to true when its result is
                            // SUCCESS in any letter case, and set it false when its errCode is 305
                            // or 306. The outcome therefore depends on the last Status that
                            // matches one of these rules, and a later SUCCESS can undo an earlier
                            // 305.
                            foreach (var item in eleStatus.Elements("Status"))
                            {
                                // Value on a missing result or errCode attribute throws
                                // NullReferenceException, so every Status must carry both
                                // attributes or the method returns false.
                                clsRespTag.T_result = item.Attribute("result").Value;

                                if (clsRespTag.T_result.ToUpper().Equals("SUCCESS"))
                                {
                                    isValid = true;
                                }

                                clsRespTag.v_errCode = item.Attribute("errCode").Value;

                                if (clsRespTag.v_errCode.Equals("305") || clsRespTag.v_errCode.Equals("306"))
                                {
                                    isValid = false;
                                }
                            }
                        }
                        else
                        {
                            isValid = false;
                        }
                    }
                }

                if (isValid && isRespCodeZero)
                {
                    // Only the first TxnList found below any Status is checked. Its errCode is
                    // read with the string cast, so a missing attribute gives null, the Equals
                    // call throws, and the catch returns false.
                    var txnEle = (from xml in xmlPayloadDataElement.Elements("Txn").Elements("Resp").Descendants("TxnStatusReqList").Descendants("Status").Descendants("TxnList") select xml).FirstOrDefault();

                    if (txnEle != null && isValid)
                    {
                        clsRespTag.v_errCode = (string)txnEle.Attribute("errCode");

                        if (clsRespTag.v_errCode.Equals("305") || clsRespTag.v_errCode.Equals("306"))
                        {
                            isValid = false;
                        }
                    }
                    else
                    {
                        isValid = false;
                    }
                }
            }
            catch (Exception)
            {
                isValid = false;
            }

            // Final gate: even if a SUCCESS status set isValid to true, the result is false unless
            // respCode converted to 0.
            if (!(isValid && isRespCodeZero))
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Loads configuration from USP_Fastag_Configuration_Get into static fields of
        /// clsSOLRIVIOGlobal and clsICDApi. It returns true only when the plaza table and the API
        /// table both have rows and every conversion succeeds. Table 0 gives plaza settings from
        /// its first row, table 1 has one row per API, and an optional table 2 gives the image
        /// format. Fields assigned before a failure keep their new values, so a false result can
        /// leave the globals partly updated.
        /// </summary>
        public static bool SetGlobalValues()
        {
            bool isValid = false;

            try
            {
                DataTable dtApiMaster = new DataTable();
                DataTable dtPlaza = new DataTable();

                Dictionary<string, string> dValues = new Dictionary<string, string>();

                // The empty dictionary calls the procedure with no parameters. With fewer than two
                // result tables, dtPlaza stays the empty table created above, and the method logs
                // that configuration was not found.
                DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, "USP_Fastag_Configuration_Get", 0);

                if (Ds != null && Ds.Tables.Count > 1)
                {
                    dtPlaza = Ds.Tables[0];
                    dtApiMaster = Ds.Tables[1];
                }

                if (dtPlaza != null && dtPlaza.Rows.Count > 0)
                {
                    // Convert.ToInt16 throws OverflowException for a PlazaID above 32767 and
                    // InvalidCastException for a DBNull value. Both go to the outer catch, which
                    // returns false before any path is set.
                    clsSOLRIVIOGlobal.PlazaId = Convert.ToInt16(dtPlaza.Rows[0]["PlazaID"]);
                    // Path columns are joined to globalDriveName with the configured separator.
                    // Example: drive D:, separator backslash and column Images\Raw give
                    // D:\Images\Raw. Convert.ToString turns DBNull into an empty string, so a null
                    // column gives a path that ends in the separator.
                    clsSOLRIVIOGlobal.SnapsPath = clsSOLRIVIOGlobal.globalDriveName + ConfigHelper.Config.Seperator + Convert.ToString(dtPlaza.Rows[0]["LaneImageUnprocessFilepath"]);
                    clsSOLRIVIOGlobal.SnapsPathProcess = clsSOLRIVIOGlobal.globalDriveName + ConfigHelper.Config.Seperator + Convert.ToString(dtPlaza.Rows[0]["LaneImageProcessFilePath"]);
                    clsSOLRIVIOGlobal.TransactionsPath = clsSOLRIVIOGlobal.globalDriveName + ConfigHelper.Config.Seperator + Convert.ToString(dtPlaza.Rows[0]["TranFilePath"]);
                    clsSOLRIVIOGlobal.BlacklistPath = clsSOLRIVIOGlobal.globalDriveName + ConfigHelper.Config.Seperator + Convert.ToString(dtPlaza.Rows[0]["BlacklistFilepath"]);
                    clsSOLRIVIOGlobal.BlacklistDecyptFilePath = clsSOLRIVIOGlobal.globalDriveName + ConfigHelper.Config.Seperator + Convert.ToString(dtPlaza.Rows[0]["DecryptBlacklistFilepath"]);
                    clsSOLRIVIOGlobal.RallelorPrivateKey = clsSOLRIVIOGlobal.globalDriveName + ConfigHelper.Config.Seperator + Convert.ToString(dtPlaza.Rows[0]["RallelorAPIPrivateKeyPath"]);
                    // The SFTP address, credentials, project and plaza names, client ID and secret
                    // are stored as read, without the drive prefix.
                    clsSOLRIVIOGlobal.SftpAddress = Convert.ToString(dtPlaza.Rows[0]["SftpAddress"]);
                    // PortNo must hold a value that converts to Int32. DBNull or text such as
                    // "abc" throws and makes the whole call return false.
                    clsSOLRIVIOGlobal.PortNo = Convert.ToInt32(dtPlaza.Rows[0]["PortNo"]);
                    clsSOLRIVIOGlobal.SftpUserName = Convert.ToString(dtPlaza.Rows[0]["SftpUserName"]);
                    clsSOLRIVIOGlobal.SftpPwd = Convert.ToString(dtPlaza.Rows[0]["SftpPwd"]);
                    clsSOLRIVIOGlobal.ProjectName = Convert.ToString(dtPlaza.Rows[0]["ProjectName"]);
                    clsSOLRIVIOGlobal.PlazaName = Convert.ToString(dtPlaza.Rows[0]["PlazaName"]);
                    clsSOLRIVIOGlobal.SSLCertificatePath = clsSOLRIVIOGlobal.globalDriveName + ConfigHelper.Config.Seperator + Convert.ToString(dtPlaza.Rows[0]["SSLCertificatePath"]);
                    clsSOLRIVIOGlobal.ClientID = Convert.ToString(dtPlaza.Rows[0]["ClientID"]);
                    clsSOLRIVIOGlobal.ClientSecret = Convert.ToString(dtPlaza.Rows[0]["ClientSecret"]);
                    clsSOLRIVIOGlobal.PrivateKeyPath = clsSOLRIVIOGlobal.globalDriveName + ConfigHelper.Config.Seperator + Convert.ToString(dtPlaza.Rows[0]["PrivateKeypath"]);

                    // An empty API table makes the call fail even though the plaza values above
                    // have already been stored.
                    if (dtApiMaster != null && dtApiMaster.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtApiMaster.Rows)
                        {
                            // The try around each row means one bad value, such as a DBNull
                            // DefaultReqTime or an OperationTime that is not a date, stops the
                            // loop and returns false. Rows handled before it stay applied, and the
                            // optional image format below is never read.
                            try
                            {
                                // APIID decides which settings a row fills. DefaultReqTime goes
                                // both to clsSOLRIVIOGlobal and to the matching clsICDApi field.
                                // Unknown IDs are ignored.
                                switch (Convert.ToInt32(dr["APIID"]))
                                {
                                    #region switch

                                    // Each case reads APIPath, DefaultReqTime, Active and
                                    // FastagReqFileID. Convert.ToBoolean maps numeric Active
                                    // values to true when they are non-zero, but text must be True
                                    // or False, so a string "1" throws.
                                    case 1:

                                        clsSOLRIVIOGlobal.ReqPayApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm1 = Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqPayApiTime = tm1;

                                        clsICDApi.ReqPayApiTime = tm1;
                                        clsSOLRIVIOGlobal.ReqPayApiStatus = Convert.ToBoolean(dr["Active"]);
                                        clsSOLRIVIOGlobal.ReqPayApiOptType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                    // Only this case also reads OperationTime as a DateTime. Its
                                    // timer goes to clsICDApi.ReqExemptionTime, the same field
                                    // case 4 writes, so when both rows exist the later row in
                                    // table order wins.
                                    case 2:

                                        clsSOLRIVIOGlobal.ReqGetExceptionApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm2= Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqGetExceptionTime = tm2;

                                        clsICDApi.ReqExemptionTime = tm2;
                                        clsSOLRIVIOGlobal.ReqGetExceptionStatus = Convert.ToBoolean(dr["Active"]);

                                        clsSOLRIVIOGlobal.ReqGetExceptionExcDateTime = Convert.ToDateTime(dr["OperationTime"]);
                                        clsSOLRIVIOGlobal.ReqGetExceptionOptType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                    case 3:

                                        clsSOLRIVIOGlobal.ReqQueryExceptionListApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm3 = Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqQueryExceptionTime = tm3;

                                        clsICDApi.ReqQueryExceptionTime = tm3;
                                        clsSOLRIVIOGlobal.ReqQueryExceptionStatus = Convert.ToBoolean(dr["Active"]);
                                        clsSOLRIVIOGlobal.ReqQueryExceptionOptType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                    // Writes clsICDApi.ReqExemptionTime like case 2 does, while
                                    // the clsSOLRIVIOGlobal timer here is the separate
                                    // ReqExemptTime.
                                    case 4:

                                        clsSOLRIVIOGlobal.ReqExemptionApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm4 = Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqExemptTime = tm4;

                                        clsICDApi.ReqExemptionTime = tm4;
                                        clsSOLRIVIOGlobal.ReqExemptStatus = Convert.ToBoolean(dr["Active"]);
                                        clsSOLRIVIOGlobal.ReqExemptOptType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                    case 5:

                                        clsSOLRIVIOGlobal.ReqDiscountApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm5 = Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqDiscountsTime = tm5;

                                        clsICDApi.ReqDiscountTime = tm5;
                                        clsSOLRIVIOGlobal.ReqDiscountStatus = Convert.ToBoolean(dr["Active"]);
                                        clsSOLRIVIOGlobal.ReqDiscountsType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                    case 6:

                                        clsSOLRIVIOGlobal.ReqSyncTimeApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm6 = Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqSyncTimeTime = tm6;

                                        clsICDApi.ReqSyncTimeTime = tm6;
                                        clsSOLRIVIOGlobal.ReqSyncTimeStatus = Convert.ToBoolean(dr["Active"]);
                                        clsSOLRIVIOGlobal.ReqSyncTimeOptType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                    case 7:

                                        clsSOLRIVIOGlobal.ReqViolationApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm7= Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqViolationTime = tm7;

                                        clsICDApi.ReqViolationTime = tm7;
                                        clsSOLRIVIOGlobal.ReqViolationStatus = Convert.ToBoolean(dr["Active"]);
                                        clsSOLRIVIOGlobal.ReqViolationOptType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                    case 8:

                                        clsSOLRIVIOGlobal.ReqTagStatusApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm8 = Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqTagStatusTime = tm8;

                                        clsICDApi.ReqTagStatusTime = tm8;
                                        clsSOLRIVIOGlobal.ReqTagStatus = Convert.ToBoolean(dr["Active"]);
                                        clsSOLRIVIOGlobal.ReqTagStatusOptType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                    case 9:

                                        clsSOLRIVIOGlobal.ReqChkTxnApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm9 = Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqChkTxnTime = tm9;

                                        clsICDApi.ReqChkTxnTime = tm9;
                                        clsSOLRIVIOGlobal.ReqChkTxnStatus = Convert.ToBoolean(dr["Active"]);
                                        clsSOLRIVIOGlobal.ReqChkTxnOptType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                    case 10:

                                        clsSOLRIVIOGlobal.ReqHBApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm10 = Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqHBTime = tm10;

                                        clsICDApi.ReqHBTime = tm10;
                                        clsSOLRIVIOGlobal.ReqHeartBeatStatus = Convert.ToBoolean(dr["Active"]);
                                        clsSOLRIVIOGlobal.ReqHBOptType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                    case 11:

                                        clsSOLRIVIOGlobal.ReqCashPayApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm11 = Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqCashPayTime = tm11;

                                        clsICDApi.ReqCashPayTime = tm11;
                                        clsSOLRIVIOGlobal.ReqCashPayStatus = Convert.ToBoolean(dr["Active"]);
                                        clsSOLRIVIOGlobal.ReqCashPayApiOptType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                    case 12:

                                        clsSOLRIVIOGlobal.ReqIssuerApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm12 = Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqIssuerTime = tm12;

                                        clsICDApi.ReqIssuerTime = tm12;
                                        clsSOLRIVIOGlobal.ReqIssuerStatus = Convert.ToBoolean(dr["Active"]);
                                        clsSOLRIVIOGlobal.ReqIssuerOptType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                    case 13:

                                        clsSOLRIVIOGlobal.ReqPayMApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm13 = Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqPayMApiTime = tm13;

                                        clsICDApi.ReqPayMApiTime = tm13;
                                        clsSOLRIVIOGlobal.ReqPayMApiStatus = Convert.ToBoolean(dr["Active"]);
                                        clsSOLRIVIOGlobal.ReqPayMApiOptType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                    // Writes exactly the same ReqTagStatus fields as case 8, so if
                                    // both API IDs are present the later row in table order
                                    // overwrites the other.
                                    case 14:

                                        clsSOLRIVIOGlobal.ReqTagStatusApiPath = Convert.ToString(dr["APIPath"]);
                                        int tm14 = Convert.ToInt32(dr["DefaultReqTime"]);
                                        clsSOLRIVIOGlobal.ReqTagStatusTime = tm14;

                                        clsICDApi.ReqTagStatusTime = tm14;
                                        clsSOLRIVIOGlobal.ReqTagStatus = Convert.ToBoolean(dr["Active"]);
                                        clsSOLRIVIOGlobal.ReqTagStatusOptType = Convert.ToInt32(dr["FastagReqFileID"]);

                                        break;

                                        #endregion switch
                                }
                            }
                            catch (Exception ex)
                            {
                                Common.WriteLog("SetGlobalValues, " + ex.Message, false, 0);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        Common.WriteLog("SetGlobalValues, Api Configuration not found", false, 0);
                        return false;
                    }


                    // Table 2 is optional. Its first DefaultValue is split on commas, and the
                    // third item becomes ImageFormat. Example: "a,b,.jpg" gives ".jpg". A value
                    // with fewer than three items throws IndexOutOfRangeException, and the outer
                    // catch returns false with ImageFormat left unchanged.
                    if (Ds.Tables.Count > 2)
                    {
                        if (Ds.Tables[2].Rows.Count > 0)
                        {
                            clsSOLRIVIOGlobal.ImageFormat = Convert.ToString(Ds.Tables[2].Rows[0]["DefaultValue"]).Split(",")[2];
                        }
                        else
                        {
                            // .bmp is the fallback when table 2 exists but has no rows, and,
                            // below, when the procedure returns only two tables.
                            clsSOLRIVIOGlobal.ImageFormat = ".bmp";
                        }
                    }
                    else
                    {
                        clsSOLRIVIOGlobal.ImageFormat = ".bmp";
                    }




                }
                else
                {
                    Common.WriteLog("SetGlobalValues, Configuration not found", false, 0);
                    return false;
                }

                // Reached only when the plaza row, every API row and the image format step all
                // succeeded.
                isValid = true;
            }
            catch (Exception ex)
            {
                // Logs the full exception text including the stack, unlike the per-row handler,
                // which logs only the message.
                Common.WriteLog("SetGlobalValues = " + ex.ToString(), false, 0);
            }

            return isValid;
        }

        /// <summary>
        /// Calls USP_Fastag_ApiTransaction_Get with the plaza ID and the request's TollRequestNo,
        /// CCHTRANSACTIONID, upload flag and OperationType, and returns the first result table.
        /// When the call fails or returns no tables, an empty DataTable comes back, so callers can
        /// test Rows.Count without a null check.
        /// </summary>
        public static DataTable GetAndUpdateTransaction(string connectionString, clsApiResponse clsResp)
        {
            DataTable dtResp = new DataTable();

            try
            {
                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("PlazaID", clsSOLRIVIOGlobal.PlazaId.ToString());
                dValues.Add("TollRequestNo", clsResp.TollRequestNo.ToString());
                dValues.Add("CCHTRANSACTIONID", clsResp.CCHTRANSACTIONID);
                // Every parameter travels as text, so the bool isUpload is sent as "0" or "1".
                dValues.Add("IsUpload", clsResp.isUpload == false ? "0" : "1");
                dValues.Add("OperationType", clsResp.OperationType.ToString());

                DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, "USP_Fastag_ApiTransaction_Get", 1);

                if (Ds != null && Ds.Tables.Count > 0)
                {
                    dtResp = Ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetAndUpdateTransaction (OperationType=" + clsResp.OperationType.ToString() + ")" + ex.Message, false, 1);
            }

            return dtResp;
        }

        /// <summary>
        /// Cash counterpart of GetAndUpdateTransaction. It sends the same five parameters to
        /// USP_Fastag_CashApiTransaction_Get and returns its first table, or an empty one on
        /// failure.
        /// </summary>
        public static DataTable GetCashAndUpdateTransaction(string connectionString, clsApiResponse clsResp)
        {
            DataTable dtResp = new DataTable();

            try
            {
                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("PlazaID", clsSOLRIVIOGlobal.PlazaId.ToString());
                dValues.Add("TollRequestNo", clsResp.TollRequestNo.ToString());
                dValues.Add("CCHTRANSACTIONID", clsResp.CCHTRANSACTIONID);
                dValues.Add("IsUpload", clsResp.isUpload == false ? "0" : "1");
                dValues.Add("OperationType", clsResp.OperationType.ToString());

                DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, "USP_Fastag_CashApiTransaction_Get", 1);

                if (Ds != null && Ds.Tables.Count > 0)
                {
                    dtResp = Ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetCashAndUpdateTransaction (OperationType=" + clsResp.OperationType.ToString() + ")" + ex.Message, false, 1);
            }

            return dtResp;
        }

        /// <summary>
        /// Manual-cash counterpart that sends the same parameters to
        /// USP_Fastag_MCashApiTransaction_Get and returns the first table, or an empty one on
        /// failure.
        /// </summary>
        public static DataTable GetMCashAndUpdateTransaction(string connectionString, clsApiResponse clsResp)
        {
            DataTable dtResp = new DataTable();

            try
            {
                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("PlazaID", clsSOLRIVIOGlobal.PlazaId.ToString());
                dValues.Add("TollRequestNo", clsResp.TollRequestNo.ToString());
                dValues.Add("CCHTRANSACTIONID", clsResp.CCHTRANSACTIONID);
                dValues.Add("IsUpload", clsResp.isUpload == false ? "0" : "1");
                dValues.Add("OperationType", clsResp.OperationType.ToString());

                DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, "USP_Fastag_MCashApiTransaction_Get", 1);

                if (Ds != null && Ds.Tables.Count > 0)
                {
                    dtResp = Ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetMCashAndUpdateTransaction (OperationType=" + clsResp.OperationType.ToString() + ")" + ex.Message, false, 1);
            }

            return dtResp;
        }

        /// <summary>
        /// Builds one SQL batch: an insert into FastagTollReconciliation from the row's ProjectID,
        /// PLAZAID, Txnid, PlazaCode, Txnts, VehicleTagID and VehicleTID columns, then an update
        /// that sets IsTagTfd = 1 in fasttagtransactionupload for the same HTransactionNumber.
        /// ExecuteIUQuery's count decides the outcome: above zero is logged as success, and zero or
        /// less queues a PendingTransaction. An exception, such as a missing column or a Txnts that
        /// is not a date, is logged and returns -1 without queuing anything.
        /// </summary>
        public static int UpdateTransactionStatus(DataRow dr, string RequestNumber, string HTransactionNumber, DateTime ReqTime)
        {
            int i = -1;

            try
            {
                // HTransactionNumber goes through QuoteSql, so a null value becomes an empty
                // string literal and matches only rows whose number is empty.
                string queryUpdatePrepaid = "UPDATE fasttagtransactionupload SET IsTagTfd = 1 WHERE HTransactionNumber  = " + QuoteSql(HTransactionNumber) + ";";

                // ON DUPLICATE KEY UPDATE makes an insert on an existing key update TagId instead
                // of failing, so running the same batch again does not stop on the key. Both
                // timestamps are written as yyyy-MM-dd HH:mm:ss.fff literals, so Txnts keeps
                // millisecond precision.
                string Query = "INSERT FastagTollReconciliation (ProjectID, PlazaID, TollRequestNo, FastagTransactionNumber, LaneTransactionNumber, TollZoneId, TransactionDateTime, TagId, TID, RequestTime" +
                              ")values(" + QuoteSql(Convert.ToString(dr["ProjectID"])) + ", " + QuoteSql(Convert.ToString(dr["PLAZAID"])) + ", " + QuoteSql(RequestNumber) + ", " + QuoteSql(Convert.ToString(dr["Txnid"])) + ", " + QuoteSql(HTransactionNumber) + ", " + QuoteSql(Convert.ToString(dr["PlazaCode"])) + ", '" + Convert.ToDateTime(dr["Txnts"]).ToString("yyyy-MM-dd HH:mm:ss.fff") + "', " + QuoteSql(Convert.ToString(dr["VehicleTagID"])) + ", " + QuoteSql(Convert.ToString(dr["VehicleTID"])) + ", '" + ReqTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "') ON DUPLICATE KEY UPDATE TagId=VALUES(TagId);" + queryUpdatePrepaid;

                i = MySqlHelperDAL.ExecuteIUQuery(Query, 1);

                if (i > 0)
                {
                    Common.WriteLog("UpdateTransactionStatus (RequestNumber=" + RequestNumber + ", HTransactionNumber=" + HTransactionNumber + ") successfully.", true, 1);
                }
                else
                {
                    // The queued entry keeps the exact batch in SqlStr along with the DataRow, so
                    // the same text can later be executed unchanged. IsRequested true and
                    // IsDBUpdated false record that the request was sent but the database write is
                    // still outstanding.
                    var clsPenTran = new PendingTransaction();

                    clsPenTran.RequestNumber = RequestNumber;
                    clsPenTran.HTransactionNumber = HTransactionNumber;
                    clsPenTran.FastagTxnNumber = Convert.ToString(dr["Txnid"]);
                    clsPenTran.RequestTime = ReqTime;
                    clsPenTran.SqlStr = Query;
                    clsPenTran.IsRequested = true;
                    clsPenTran.IsDBUpdated = false;
                    clsPenTran.dr = dr;

                    lstPendTransaction.Add(clsPenTran);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("UpdateTransactionStatus (RequestNumber=" + RequestNumber + ")" + ex.Message, false, 1);
            }

            return i;
        }

        /// <summary>
        /// Sets IsTagTfd back to 0 for rows in fasttagtransactionupload that match Txnid.
        /// UpdateTransactionStatus sets the flag by HTransactionNumber instead. RequestNumber
        /// appears only in the log text. The affected-row count is returned, or -1 if the call
        /// throws, and exceptions are not logged here.
        /// </summary>
        public static int UpdateTransactionStatusIsTagTfd(string RequestNumber, string Txnid)
        {
            int i = -1;

            try
            {
                string queryUpdatePrepaid = "UPDATE fasttagtransactionupload SET IsTagTfd = 0 WHERE Txnid  = " + QuoteSql(Txnid) + ";";

                i = MySqlHelperDAL.ExecuteIUQuery(queryUpdatePrepaid, 1);

                if (i > 0)
                {
                    Common.WriteLog("UpdateTransactionStatusIsTagTfd (RequestNumber=" + RequestNumber + ", Txnid=" + Txnid + ") successfully.", true, 1);
                }
                else
                {
                    Common.WriteLog("UpdateTransactionStatusIsTagTfd (RequestNumber=" + RequestNumber + ", Txnid=" + Txnid + ") Failed.", false, 1);
                }
            }
            catch (Exception)
            {
            }

            return i;
        }

        /// <summary>
        /// Sets IsTagTfd = 1 in fastagcashtransactionupload by HTransactionNumber and returns the
        /// affected-row count, or -1 on an exception. Unlike the prepaid version, it writes no
        /// reconciliation row and queues nothing when no row changes. Its log lines carry the
        /// UpdateTransactionStatus label.
        /// </summary>
        public static int UpdateCashTransactionStatus(DataRow dr, string RequestNumber, string HTransactionNumber, DateTime ReqTime)
        {
            int i = -1;

            try
            {
                string queryUpdatePrepaid = "UPDATE fastagcashtransactionupload SET IsTagTfd = 1 WHERE HTransactionNumber  = " + QuoteSql(HTransactionNumber) + ";";

                i = MySqlHelperDAL.ExecuteIUQuery(queryUpdatePrepaid, 1);

                if (i > 0)
                {
                    Common.WriteLog("UpdateTransactionStatus (RequestNumber=" + RequestNumber + ", HTransactionNumber=" + HTransactionNumber + ") successfully.", true, 1);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("UpdateTransactionStatus (RequestNumber=" + RequestNumber + ")" + ex.Message, false, 1);
            }

            return i;
        }


        /// <summary>
        /// Marks the row in fasttagmanualtransactionupload with IsTagTfd = 1 and stores
        /// RequestNumber on it. RequestTime is stamped with the local DateTime.Now at second
        /// precision, not taken from ReqTime. It returns the affected-row count, or -1 on an
        /// exception, and queues nothing when no row matches.
        /// </summary>
        public static int UpdateMCashTransactionStatus(DataRow dr, string RequestNumber, string HTransactionNumber, DateTime ReqTime)
        {
            int i = -1;

            try
            {
                string queryUpdatePrepaid = "UPDATE fasttagmanualtransactionupload SET IsTagTfd = 1,RequestNumber=" + QuoteSql(RequestNumber) + ",RequestTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' WHERE HTransactionNumber  = " + QuoteSql(HTransactionNumber) + ";";

                i = MySqlHelperDAL.ExecuteIUQuery(queryUpdatePrepaid, 1);

                if (i > 0)
                {
                    Common.WriteLog("UpdateTransactionStatus (RequestNumber=" + RequestNumber + ", HTransactionNumber=" + HTransactionNumber + ") successfully.", true, 11);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("UpdateTransactionStatus (RequestNumber=" + RequestNumber + ")" + ex.Message, false, 11);
            }

            return i;
        }

        /// <summary>
        /// Executes caller-supplied SQL text as it is, such as the SqlStr saved on a
        /// PendingTransaction, and returns the affected-row count, or -1 when it throws. No quoting
        /// or checking happens here, so the caller is responsible for the text being complete SQL.
        /// </summary>
        public static int UpdatePendigTransactionStatus(string sqlStr)
        {
            int i = -1;

            try
            {
                i = MySqlHelperDAL.ExecuteIUQuery(sqlStr, 1);
            }
            catch (Exception ex)
            {
                Common.WriteLog("UpdateTransactionStatus " + ex.Message, false, 1);
            }

            return i;
        }

        /// <summary>
        /// Wraps a value in single quotes for a MySQL string literal. Backslashes are doubled, each
        /// single quote is doubled, and null becomes an empty literal. Example: it's a\b becomes
        /// 'it''s a\\b'.
        /// </summary>
        private static string QuoteSql(string value)
        {
            return "'" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''") + "'";
        }

        /// <summary>
        /// Looks up FastagTagDeails with ReqType matched against either TAGID or REGNUMBER. When a
        /// row is found, it copies TAGID, TID, REGNUMBER and the numeric vehicle class into the
        /// lanetransactions row whose LaneTransactionNumber equals CHHTransactionID. It returns
        /// true when no matching row was found or the lookup itself threw. It returns false once a
        /// row was found, whether or not the update then changed anything.
        /// </summary>
        public static bool GetTagDetails(string connectionString, long CHHTransactionID = 0, int ReqTypeID = 0, string ReqType = "")
        {
            bool IsValid = true;
            DataTable dtResp = new DataTable();
            string Value = "";
            try
            {
                // With several matches, only the first row returned is used, and no ORDER BY fixes
                // which one that is.
                string cmd = "select * from FastagTagDeails where TAGID=" + QuoteSql(ReqType) + " or REGNUMBER=" + QuoteSql(ReqType);

                dtResp = MySqlHelperDAL.GetDataTableByQuery(cmd, 8);

                if (dtResp == null || dtResp.Rows.Count == 0)
                {
                    Common.WriteLog("GetTagDetails() Data not found for " + ReqType, true, 8);
                }
                else
                {
                    IsValid = false;

                    Value = dtResp.Rows[0][0].ToString();

                    // VEHICLECLASS becomes an integer by removing the text VC and trimming, so
                    // "VC4" becomes 4. Any other leftover text throws FormatException, which the
                    // catch below logs, leaving IsValid false and lanetransactions unchanged.
                    // CHHTransactionID is a long, so its digits are quoted directly.
                    cmd = "update lanetransactions set CARDID=" + QuoteSql(dtResp.Rows[0]["TAGID"].ToString()) + ", TIDNo=" + QuoteSql(dtResp.Rows[0]["TID"].ToString()) + ", VehicleNumber=" + QuoteSql(dtResp.Rows[0]["REGNUMBER"].ToString()) + ", TagClassID=" + Convert.ToInt32(dtResp.Rows[0]["VEHICLECLASS"].ToString().Replace("VC", "").Trim()).ToString() + " where LaneTransactionNumber='" + CHHTransactionID.ToString() + "'";

                    int i = MySqlHelperDAL.ExecuteIUQuery(cmd, 8);

                    if (i > 0)
                    {
                        IsValid = false;
                        Common.WriteLog("update tag data CARDID='" + dtResp.Rows[0]["TAGID"].ToString() + "', TIDNo='" + dtResp.Rows[0]["TID"].ToString() + "', PLATENUMBER='" + dtResp.Rows[0]["REGNUMBER"].ToString() + ", TagClassID=" + Convert.ToInt32(dtResp.Rows[0]["VEHICLECLASS"].ToString().Replace("VC", "").Trim()).ToString() + " on LaneTransactionNumber='" + CHHTransactionID.ToString(), true, 8);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetTagDetails Error = " + ex.Message, false, 8);
            }

            return IsValid;
        }


        /// <summary>
        /// Calls usp_Fastag_ViolationRequest_Get and returns its first table, or an empty one on
        /// failure. The plaza and lane-transaction parameters carry a leading underscore, and the
        /// response's RequestStatus and Result go in as ReqCode and ReqStatus. The dictionary keys
        /// have to match the procedure's parameter names exactly.
        /// </summary>
        public static DataTable GetAndUpdateViolationTransaction(string connectionString, clsApiResponse clsResp)
        {
            DataTable dtResp = new DataTable();

            try
            {
                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("_PlazaID", clsSOLRIVIOGlobal.PlazaId.ToString());
                dValues.Add("TollRequestNo", clsResp.TollRequestNo.ToString());
                dValues.Add("_LaneTransactionNumber", clsResp.CCHTRANSACTIONID);
                dValues.Add("IsUpload", clsResp.isUpload == false ? "0" : "1");
                dValues.Add("ReqCode", clsResp.RequestStatus);
                dValues.Add("ReqStatus", clsResp.Result);
                dValues.Add("OperationType", clsResp.OperationType.ToString());

                DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, "usp_Fastag_ViolationRequest_Get", 0);

                if (Ds != null && Ds.Tables.Count > 0)
                {
                    dtResp = Ds.Tables[0];
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetAndUpdateViolationTransaction (OperationType=" + clsResp.OperationType.ToString() + ")" + ex.Message, false, 0);
            }

            return dtResp;
        }

        /// <summary>
        /// Inserts a request record through usp_FasTag_RequestBlacklist_IU, with ProjectID fixed to
        /// 1 and OperationType 1. The toll request number, request time, FastagReqFileID and upload
        /// flag come from clsResp. It returns true when the procedure's first table has at least
        /// one row, and false on an empty result or an exception. The whole call runs inside
        /// thisLock.
        /// </summary>
        public static bool GenerateRequest(string connectionString, clsApiResponse clsResp)
        {
            bool IsValid = false;
            lock (thisLock)
            {
                try
                {
                    Dictionary<string, string> dValues = new Dictionary<string, string>();

                    dValues.Add("ProjectID", "1");
                    dValues.Add("PlazaID", clsSOLRIVIOGlobal.PlazaId.ToString());

                    dValues.Add("TollRequestNo", clsResp.TollRequestNo.ToString());
                    // RequestTime is sent without milliseconds, so two requests within the same
                    // second send the same time string.
                    dValues.Add("RequestTime", clsResp.RequestTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    dValues.Add("FastagReqFileID", clsResp.FastagReqFileID.ToString());
                    // The upload flag is sent under the name IsAcknowledge here, while the other
                    // calls use IsUpload.
                    dValues.Add("IsAcknowledge", clsResp.isUpload == false ? "0" : "1");
                    dValues.Add("OperationType", "1");

                    DataTable dtResp = new DataTable();

                    DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, "usp_FasTag_RequestBlacklist_IU", 0);

                    if (Ds != null && Ds.Tables.Count > 0)
                    {
                        dtResp = Ds.Tables[0];
                    }

                    if (dtResp != null && dtResp.Rows.Count > 0)
                    {
                        IsValid = true;
                    }
                }
                catch (Exception ex)
                {
                    Common.WriteLog("GenerateRequest (OperationType=1)" + ex.Message, false, 0);
                }
            }
            return IsValid;
        }

        /// <summary>
        /// Reads from usp_FasTag_RequestBlacklist_Get with OperationType 2 and zero file and
        /// transaction IDs. It returns the first table, or an empty one on failure, and an empty
        /// result comes back without a log entry.
        /// </summary>
        public static DataTable GetGeneratedRequest()
        {
            DataTable dtResp = new DataTable();

            try
            {
                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("ProjectID", "1");
                dValues.Add("PlazaID", clsSOLRIVIOGlobal.PlazaId.ToString());
                dValues.Add("FastagReq_FileID", "0");
                dValues.Add("CCHTRANSACTIONID", "0");
                dValues.Add("OperationType", "2");

                DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, "usp_FasTag_RequestBlacklist_Get", 0);

                if (Ds != null && Ds.Tables.Count > 0)
                {
                    dtResp = Ds.Tables[0];
                }

                if (dtResp == null || dtResp.Rows.Count == 0)
                {
                    if (dtResp == null)
                    {
                        Common.WriteLog("GetGeneratedRequest, Data not found for GeneratedRequest.", false, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetGeneratedRequest (OperationType=2)" + ex.Message, false, 0);
            }

            return dtResp;
        }

        /// <summary>
        /// Runs usp_FasTag_MergeBlacklist_IU with the request number, file ID and operation type,
        /// and returns ExecuteProcedure's integer result. If the call throws, the method logs the
        /// message and returns -1.
        /// </summary>
        public static int MergeBlacklisteTag(string connectionString, long RequestNo, int FastagReqFileID, int OperationType)
        {
            int iResult = -1;

            try
            {
                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("TollRequestNo", RequestNo.ToString());
                dValues.Add("FastagReqFileID", FastagReqFileID.ToString());
                dValues.Add("OperationType", OperationType.ToString());

                iResult = MySqlHelperDAL.ExecuteProcedure(dValues, "usp_FasTag_MergeBlacklist_IU", 2);
            }
            catch (Exception ex)
            {
                Common.WriteLog("MergeBlacklisteTag (OperationType=" + OperationType.ToString() + "). Error=" + ex.Message, false, 2);
            }

            return iResult;
        }

        /// <summary>
        /// Calls usp_FasTag_RequestBlacklist_Get with OperationType 1 for the given file and
        /// transaction, and returns column 0 of the first row as text. When no row comes back or
        /// the call fails, it logs and returns an empty string. CHHTransactionID defaults to "0".
        /// </summary>
        public static string GetBlacklistRequestData(string connectionString, int FastagReqFileID, string CHHTransactionID = "0")
        {
            DataTable dtResp = new DataTable();
            string strResp = "";

            try
            {
                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("ProjectID", "1");
                dValues.Add("PlazaID", clsSOLRIVIOGlobal.PlazaId.ToString());
                dValues.Add("FastagReq_FileID", FastagReqFileID.ToString());
                dValues.Add("CCHTRANSACTIONID", CHHTransactionID);
                dValues.Add("OperationType", "1");

                DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, "usp_FasTag_RequestBlacklist_Get", 0);

                if (Ds != null && Ds.Tables.Count > 0)
                {
                    dtResp = Ds.Tables[0];
                }
                if (dtResp == null || dtResp.Rows.Count == 0)
                {
                    Common.WriteLog("GetBlacklistRequestData, Data not found for FastagReqFileID = " + FastagReqFileID.ToString(), false, 0);
                }
                else
                {
                    strResp = dtResp.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetBlacklistRequestData" + ex.Message, false, 0);
            }

            return strResp;
        }

        /// <summary>
        /// Builds one text payload from the same procedure: column 0 of the first row, then column
        /// 0 of every row in the second table, then column 1 of the first row. Example:
        /// "&lt;A&gt;", the items "&lt;t1/&gt;" and "&lt;t2/&gt;", and "&lt;/A&gt;" give
        /// "&lt;A&gt;&lt;t1/&gt;&lt;t2/&gt;&lt;/A&gt;". It returns an empty string when the first
        /// table has no rows, when the call fails, or when only one table comes back, because
        /// indexing Tables[1] then throws.
        /// </summary>
        public static string GetHHRequestData(string connectionString, int FastagReqFileID, string CHHTransactionID = "0")
        {
            string strResp = "";

            try
            {
                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("ProjectID", "1");
                dValues.Add("PlazaID", clsSOLRIVIOGlobal.PlazaId.ToString());
                dValues.Add("FastagReq_FileID", FastagReqFileID.ToString());
                dValues.Add("CCHTRANSACTIONID", CHHTransactionID);
                dValues.Add("OperationType", "1");

                DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, "usp_FasTag_RequestBlacklist_Get", 0);

                if (Ds != null && Ds.Tables.Count > 0)
                {
                    bool isValid = false;

                    StringBuilder sbResp = new StringBuilder();

                    // isValid is set only once the first table has a row, so column 0 and column 1
                    // are both read from that row.
                    if(Ds.Tables[0].Rows.Count > 0)
                    {
                        sbResp.Append(Ds.Tables[0].Rows[0][0].ToString());
                        isValid = true;
                    }

                    DataTable dtBlacklistTags = Ds.Tables[1];

                    // When the second table is empty this block is skipped and isValid stays true,
                    // so the result is then only the first row's two columns with nothing between
                    // them.
                    if (dtBlacklistTags.Rows.Count > 0 && isValid)
                    {
                        isValid = false;
                        foreach (DataRow drResp in dtBlacklistTags.Rows)
                        {
                            sbResp.Append(drResp[0].ToString());
                            isValid = true;
                        }
                    }

                    if (Ds.Tables[0].Rows.Count > 0 && isValid)
                    {
                        sbResp.Append(Ds.Tables[0].Rows[0][1].ToString());
                    }

                    if (isValid)
                    {
                        strResp = sbResp.ToString();
                    }
                }
                else
                {
                    Common.WriteLog("GetBlacklistRequestData, Data not found for FastagReqFileID = " + FastagReqFileID.ToString(), false, 0);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetBlacklistRequestData" + ex.Message, false, 0);
            }

            return strResp;
        }

        /// <summary>
        /// Calls the same procedure with a caller-chosen OperationType, defaulting to 1, and a
        /// numeric CHHTransactionID. It returns the whole first table rather than one value, and
        /// logs when that table is empty or the call fails.
        /// </summary>
        public static DataTable GetViolationRequestData(string connectionString, int FastagReqFileID, int OperationType = 1, long CHHTransactionID = 0)
        {
            DataTable dtResp = new DataTable();

            try
            {
                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("ProjectID", "1");
                dValues.Add("PlazaID", clsSOLRIVIOGlobal.PlazaId.ToString());
                dValues.Add("FastagReq_FileID", FastagReqFileID.ToString());
                dValues.Add("CCHTRANSACTIONID", CHHTransactionID.ToString());
                dValues.Add("OperationType", OperationType.ToString());

                DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, "usp_FasTag_RequestBlacklist_Get", 0);

                if (Ds != null && Ds.Tables.Count > 0)
                {
                    dtResp = Ds.Tables[0];
                }

                if (dtResp == null || dtResp.Rows.Count == 0)
                {
                    Common.WriteLog("GetBlacklistRequestData, Data not found for FastagReqFileID= " + FastagReqFileID.ToString(), false, 5);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetBlacklistRequestData, " + ex.Message, false, 5);
            }

            return dtResp;
        }

        /// <summary>
        /// Sends only the transaction ID and OperationType to usp_Fastag_GenerateValidation and
        /// returns the first result table, or an empty one. Unlike the readers above, it writes no
        /// log entry for an empty table.
        /// </summary>
        public static DataTable GetGenerateViolation(string connectionString, int OperationType, string CHHTransactionID)
        {
            DataTable dtResp = new DataTable();

            try
            {
                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("CCHTRANSACTIONID", CHHTransactionID);
                dValues.Add("OperationType", OperationType.ToString());

                DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, "usp_Fastag_GenerateValidation", 0);

                if (Ds != null && Ds.Tables.Count > 0)
                {
                    dtResp = Ds.Tables[0];
                }

                if (dtResp == null)
                {
                    Common.WriteLog("GetGenerateViolation, Data not found", false, 5);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("GetGenerateViolation, " + ex.Message, false, 5);
            }

            return dtResp;
        }

        /// <summary>
        /// Runs a transfer procedure with TransactionNo fixed to "1". USP_Fastag_DataTransfer_IU is
        /// chosen when ConfigHelper.Config.IsCloseToll equals "0", and the _SI_ variant otherwise.
        /// Success means the first returned table has a row. The method returns nothing, so the
        /// outcome shows only in the log.
        /// </summary>
        public static void DataTransfer()
        {
            try
            {
                Common.WriteLog("Goint to data transfer.", true, 1);

                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("TransactionNo", "1");

                var procedureNm = ConfigHelper.Config.IsCloseToll.Equals("0") ? "USP_Fastag_DataTransfer_IU" : "USP_Fastag_DataTransfer_SI_IU";

                DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, procedureNm, 1);

                if (Ds != null && Ds.Tables.Count > 0 && Ds.Tables[0].Rows.Count > 0)
                {
                    Common.WriteLog("Data transfer successs.", true, 1);
                }
                else
                {
                    Common.WriteLog("Data transfer(). Error= procedure.", false, 1);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("DataTransfer(). Error=" + ex.ToString(), false, 1);
            }
        }

        /// <summary>
        /// Cash counterpart that picks between the CashDataTransfer procedures by the same
        /// IsCloseToll test. Its log lines use the same wording as DataTransfer.
        /// </summary>
        public static void CashDataTransfer()
        {
            try
            {
                Common.WriteLog("Goint to data transfer.", true, 1);

                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("TransactionNo", "1");

                var procedureNm = ConfigHelper.Config.IsCloseToll.Equals("0") ? "USP_Fastag_CashDataTransfer_IU" : "USP_Fastag_CashDataTransfer_SI_IU";

                DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, procedureNm, 1);

                if (Ds != null && Ds.Tables.Count > 0 && Ds.Tables[0].Rows.Count > 0)
                {
                    Common.WriteLog("Data transfer successs.", true, 1);
                }
                else
                {
                    Common.WriteLog("Data transfer(). Error= procedure.", false, 1);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("DataTransfer(). Error=" + ex.ToString(), false, 1);
            }
        }

        /// <summary>
        /// Manual-cash counterpart that picks between the MCashDataTransfer procedures by the
        /// IsCloseToll test, with log lines prefixed MCash.
        /// </summary>
        public static void MCashDataTransfer()
        {
            try
            {
                Common.WriteLog("Goint to data transfer.", true, 1);

                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("TransactionNo", "1");
                var procedureNm = ConfigHelper.Config.IsCloseToll.Equals("0") ? "USP_Fastag_MCashDataTransfer_IU" : "USP_Fastag_MCashDataTransfer_SI_IU";

                DataSet Ds = MySqlHelperDAL.GetDataTableByProcedure(dValues, procedureNm, 1);

                if (Ds != null && Ds.Tables.Count > 0 && Ds.Tables[0].Rows.Count > 0)
                {
                    Common.WriteLog("MCash Data transfer successs.", true, 1);
                }
                else
                {
                    Common.WriteLog("MCash DataTransfer(). Error= procedure.", false, 1);
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("MCashDataTransfer(). Error=" + ex.ToString(), false, 1);
            }
        }

        /// <summary>
        /// Returns textToSigning unchanged, with IsValid true, when ConfigHelper.Config.IsSignApply
        /// equals the integer 0. Otherwise it adds an enveloped XML digital signature over the
        /// whole document, with a SHA-256 digest and an RSA-SHA256 signature, using the certificate
        /// file at clsSOLRIVIOGlobal.RallelorPrivateKey and PrivateKeyPassword. On failure, IsValid
        /// is false and the returned string is the exception text rather than XML, so callers must
        /// check IsValid before using the result.
        /// </summary>
        public static string SignXmlFile(string textToSigning, out bool IsValid)
        {
            string SignedXml = "";

            try
            {
                if (ConfigHelper.Config.IsSignApply.Equals(0))
                {
                    IsValid = true;
                    return textToSigning;
                }

                var doc = new XmlDocument();
                // Whitespace is dropped on load, so the signature covers the document in the
                // compact form OuterXml writes. The returned string has to be passed on without
                // reformatting, or the digest will no longer match.
                doc.PreserveWhitespace = false;
                doc.LoadXml(textToSigning);

                SignedXml signedXml = new SignedXml(doc);
                Reference reference = new Reference();

                // The enveloped transform leaves the Signature element out of the digest, which
                // lets the signature sit inside the document it signs.
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                reference.DigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";

                // An empty reference Uri selects the whole containing document.
                reference.Uri = "";

                signedXml.AddReference(reference);

                KeyInfo keyInfo = new KeyInfo();

                // The certificate is loaded with its private key. Exportable is needed because the
                // next line exports that key to XML.
                var cert = new X509Certificate2(clsSOLRIVIOGlobal.RallelorPrivateKey, clsSOLRIVIOGlobal.PrivateKeyPassword, X509KeyStorageFlags.Exportable);

                string privateKeyXml = cert.PrivateKey.ToXmlString(true);

                // The exported key is imported into a new RSA provider with PersistKeyInCsp false,
                // so the key is not kept in a key container after the provider is released.
                // FromXmlString replaces the 2048-bit key generated by the constructor.
                RSACryptoServiceProvider key = new RSACryptoServiceProvider(2048);
                key.PersistKeyInCsp = false;

                key.FromXmlString(privateKeyXml);

                // The KeyInfo carries the certificate and its subject name, so a receiver can see
                // which certificate made the signature.
                KeyInfoX509Data keydata = new KeyInfoX509Data(cert);
                keydata.AddSubjectName(cert.Subject);

                keyInfo.AddClause(keydata);

                signedXml.KeyInfo = keyInfo;

                signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
                signedXml.SigningKey = key;
                signedXml.ComputeSignature();
                var sigItem = signedXml.GetXml();
                // The signature element is imported into the document and appended as the last
                // child of the root element.
                doc.DocumentElement.AppendChild(doc.ImportNode(sigItem, true));

                // Only a leading XML declaration is removed; other first nodes such as comments
                // stay in place.
                if (doc.FirstChild is XmlDeclaration)
                {
                    doc.RemoveChild(doc.FirstChild);
                }

                IsValid = true;

                SignedXml = doc.OuterXml;
            }
            catch (Exception ex)
            {
                Common.WriteLog("SignXmlFile() " + ex.ToString(), false, 0);
                SignedXml = ex.ToString();
                IsValid = false;
            }

            return SignedXml;
        }

        /// <summary>
        /// Parses a check-transaction response and, unless a step throws, passes what it collected
        /// to the private overload, which stores it against CHHTransactionID even when isValid
        /// ended false. It returns false when Head, Txn, Resp or TxnStatusReqList is missing, when
        /// a TxnList errCode is 305 or 306, or when the XML is malformed or a read attribute is
        /// missing. Unlike ValdiateCheckTransactionStatus, it does not test respCode or the list's
        /// errCode values.
        /// </summary>
        public static bool UpdateTransactionStatus(string Result, string CHHTransactionID)
        {
            ResTagDetails clsRespTag = new ResTagDetails();
            bool isValid = true;

            try
            {
                MemoryStream s = new MemoryStream(Encoding.UTF8.GetBytes(Result));

                XElement xmlPayloadDataElement = XElement.Load(s);

                XElement head = xmlPayloadDataElement.Element("Head");
                if (head != null)
                {
                    clsRespTag.h_msgid = (string)head.Attribute("msgId");
                    clsRespTag.h_orgId = (string)head.Attribute("orgId");
                    clsRespTag.h_ts = (string)head.Attribute("ts");
                }
                else
                {
                    isValid = false;
                }

                if (isValid)
                {
                    XElement txn = xmlPayloadDataElement.Element("Txn");
                    if (txn != null)
                    {
                        clsRespTag.t_id = (string)txn.Attribute("id");
                        clsRespTag.t_ts = (string)txn.Attribute("ts");
                        clsRespTag.t_type = (string)txn.Attribute("type");
                    }
                    else
                    {
                        isValid = false;
                    }
                }

                if (isValid)
                {
                    XElement resp = (from xml in xmlPayloadDataElement.Elements("Txn").Descendants("Resp") select xml).FirstOrDefault();
                    if (resp != null)
                    {
                        clsRespTag.r_respCode = (string)resp.Attribute("respCode");
                        clsRespTag.r_result = (string)resp.Attribute("result");
                    }
                    else
                    {
                        isValid = false;
                    }
                }

                if (isValid)
                {
                    // TxnStatusReqList may be at any depth under a Resp that is a direct child of
                    // Txn, and its errCode is only recorded here.
                    XElement TxnStatusReqList = (from xml in xmlPayloadDataElement.Elements("Txn").Elements("Resp").Descendants("TxnStatusReqList") select xml).FirstOrDefault();
                    if (TxnStatusReqList != null && isValid)
                    {
                        clsRespTag.v_errCode = (string)TxnStatusReqList.Attribute("errCode");
                    }
                    else
                    {
                        isValid = false;
                    }
                }

                if (isValid)
                {
                    // A LINQ query never yields null, so a missing list has already been caught by
                    // the stage above.
                    var eleStatus = from xml in xmlPayloadDataElement.Elements("Txn").Elements("Resp").Descendants("TxnStatusReqList") select xml;
                    if (eleStatus != null && isValid)
                    {
                        // Each Status element overwrites the same T_ fields, so only the last
                        // Status's values are stored. Every one of the seven attributes is read
                        // through Value, so one missing attribute throws and skips the database
                        // update entirely.
                        foreach (var item in eleStatus.Elements("Status"))
                        {
                            clsRespTag.T_errCode = item.Attribute("errCode").Value;
                            clsRespTag.T_laneId = item.Attribute("laneId").Value;
                            clsRespTag.T_plazaId = item.Attribute("plazaId").Value;
                            clsRespTag.T_result = item.Attribute("result").Value;
                            clsRespTag.T_settleDate = item.Attribute("settleDate").Value;
                            clsRespTag.T_txnDate = item.Attribute("txnDate").Value;
                            clsRespTag.T_txnID = item.Attribute("txnId").Value;
                        }

                        // Status is searched at any depth under Resp here, and TxnList entries are
                        // then taken from its direct children.
                        var eleTxnList1 = from xml in xmlPayloadDataElement.Elements("Txn").Elements("Resp").Descendants("Status") select xml;

                        foreach (var item in eleTxnList1.Elements("TxnList"))
                        {
                            clsRespTag.T1_errCode = item.Attribute("errCode").Value;

                            // A 305 or 306 stops the loop before that entry's other fields are
                            // read. Those fields keep the values the previous TxnList left, or
                            // null when it is the first entry.
                            if (clsRespTag.T1_errCode.Equals("305") || clsRespTag.T1_errCode.Equals("306"))
                            {
                                isValid = false;
                                break;
                            }

                            clsRespTag.T1_txnReaderTime = item.Attribute("txnReaderTime").Value;
                            clsRespTag.T1_txnReceivedTime = item.Attribute("txnReceivedTime").Value;
                            clsRespTag.T1_txnStatus = item.Attribute("txnStatus").Value;
                            clsRespTag.T1_txnType = item.Attribute("txnType").Value;
                            clsRespTag.T1_TollFare = item.Attribute("TollFare").Value;
                            clsRespTag.T1_VehicleClass = item.Attribute("VehicleClass").Value;
                            clsRespTag.T1_RegNumber = item.Attribute("RegNumber").Value;
                        }
                    }
                    else
                    {
                        isValid = false;
                    }
                }

                // Runs whatever isValid is. If no TxnList was read, T1_VehicleClass is null and
                // the Replace in the overload throws, which the overload only logs. In that case
                // nothing is stored, and this method still returns its own isValid.
                UpdateTransactionStatus(clsRespTag, CHHTransactionID);
            }
            catch (Exception)
            {
                isValid = false;
            }

            return isValid;
        }        

        /// <summary>
        /// Sends the parsed response fields to usp_Fastag_RespChkTransactionUpdate_IU with
        /// OperationType 2. Every occurrence of VC is removed from the vehicle class, so "VC4" is
        /// sent as "4". A result of 0 or more is logged as success. Exceptions are logged, and the
        /// caller is not told about them.
        /// </summary>
        private static void UpdateTransactionStatus(ResTagDetails clsRespTag, string CHHTransactionID)
        {
            try
            {
                Dictionary<string, string> dValues = new Dictionary<string, string>();

                dValues.Add("CCHTRANSACTIONID", CHHTransactionID);
                dValues.Add("TollZoneId", clsRespTag.T_plazaId);
                dValues.Add("RespCode", clsRespTag.r_respCode);
                dValues.Add("Result", clsRespTag.T_result);
                dValues.Add("FareType", clsRespTag.T1_txnType);
                dValues.Add("TollFare", clsRespTag.T1_TollFare);
                dValues.Add("ErrCode", clsRespTag.T_errCode);
                dValues.Add("TClassID", clsRespTag.T1_VehicleClass.Replace("VC", ""));
                dValues.Add("VRN", clsRespTag.T1_RegNumber);

                dValues.Add("OperationType", "2");

                int iRes = MySqlHelperDAL.ExecuteProcedure(dValues, "usp_Fastag_RespChkTransactionUpdate_IU", 7);

                if(iRes >= 0)
                {
                    Common.WriteLog("Transaction Updated on FastagtransactionNumber=" + CHHTransactionID, true, 7);
                }

            }
            catch (Exception ex)
            {
                Common.WriteLog("UpdateTransactionStatus" + ex.Message, false, 7);
            }
        }

        #endregion Common_Function
    }
}
