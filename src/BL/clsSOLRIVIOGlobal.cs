/*
 * A process-wide settings store in which every member is static, so each value exists once and is
 * shared by all code that touches the class. Most members are auto-properties with no initializer,
 * so until something assigns them, strings read as null, ints as 0, bools as false and DateTime
 * values as DateTime.MinValue. The values fall into groups: directory paths, request endpoints
 * with paired int and bool settings, key material, and SFTP details. The class reads no
 * configuration itself, so every value here comes only from assignments made elsewhere.
 */
using System;

namespace CalbeRa._5Service.BL
{
    public class clsSOLRIVIOGlobal
    {
        /// <summary>
        /// IsThreadStart is an auto-property, while IsVioThStart below is a public field. They are
        /// independent flags and both start false.
        /// </summary>
        public static bool IsThreadStart { get; set; }

        public static bool IsVioThStart = false;

        /// <summary>
        /// IsSftpConnected starts false. SftpConnectedTime captures the local time once, when the
        /// type's static fields are initialized, not when a connection is made, so it holds that
        /// startup moment until code assigns it.
        /// </summary>
        public static bool IsSftpConnected = false;
        public static DateTime SftpConnectedTime = DateTime.Now;

        /// <summary>
        /// The server address, database name and connection string are stored as separate strings.
        /// Nothing here builds ServerConString from ServerIP and ServerDBName, so each one holds
        /// only what was assigned to it.
        /// </summary>
        public static string ServerIP { get; set; }
        public static string ServerDBName { get; set; }
        public static string ServerConString { get; set; }
        public static bool IsWriteLog { get; set; }
        public static string OriginatingAgency { get; set; }
        public static string DestinationAgency { get; set; }
        public static string CCHBankName { get; set; }

        /// <summary>
        /// These are path settings. The class does not create, check or combine these paths; it
        /// only keeps whatever strings are assigned.
        /// </summary>
        public static string globalDriveName { get; set; }
        public static string ImageEvidencePath { get; set; }
        public static string SnapsPath { get; set; }
        public static string SnapsPathUnProcess { get; set; }
        public static string SnapsPathProcess { get; set; }

        public static string TransactionsPath { get; set; }
        public static string TransactionsEncPath { get; set; }
        public static string TransactionsSentPath { get; set; }
        /// <summary>
        /// CCHBANKNAME is a different property from CCHBankName above because C# names are
        /// case-sensitive. Assigning one leaves the other unchanged, so readers and writers must
        /// use the same one.
        /// </summary>
        public static string CCHBANKNAME { get; set; }

        public static string BlacklistPath { get; set; }
        public static string BlacklistDecyptFilePath { get; set; }
        public static string BlacklistDecyptFinalFilePath { get; set; }

        public static string DiscountsPath { get; set; }
        public static string DiscountDecyptFilePath { get; set; }
        public static string DiscountDecyptFinalFilePath { get; set; }

        public static string ReconciliationPath { get; set; }
        public static string ReconciliationDecyptFilePath { get; set; }
        public static string ReconciliationDecyptFinalFilePath { get; set; }

        public static string VoilationReconciliationPath { get; set; }
        public static string VoilationReconciliationDecyptFilePath { get; set; }
        public static string VoilationReconciliationDecyptFinalFilePath { get; set; }

        public static string GeneralParametersPath { get; set; }
        public static int TransactionDefaultValue { get; set; }
        public static int TollReconciliationDefaultValue { get; set; }
        public static int BlacklistDefaultValue { get; set; }
        public static int ViolReconciliationDefaultValue { get; set; }
        public static int DiscountFileDefaultValue { get; set; }


        public static int PlazaId { get; set; }
      
        public static int Numberoftransaction { get; set; }
        public static string BalcklistDetailsPath { get; set; }
        public static string FileEncryptionPath { get; set; }
        public static string FileEncryptDicriptDirectory { get; set; }
        public static string FileDicryptionPath { get; set; }

        public static string EnDiKey { get; set; }
        public static string PassPhrase { get; set; }
        public static string FileExtenstion { get; set; }
        public static string TransactionProcessPath { get; set; }
        public static string BlacklistTransactionProcessPath { get; set; }
        /// <summary>
        /// The request settings are spread over several groups, linked only by name. For example,
        /// ReqPayApiPath pairs with ReqPayApiTime and ReqPayApiOptType below and with
        /// ReqPayApiStatus among the status flags.
        /// </summary>
        public static string ReqPayApiPath { get; set; }
        public static string ReqPayMApiPath { get; set; }
        public static string ReqSyncTimeApiPath { get; set; }
        public static string ReqChkTxnApiPath { get; set; }
        public static string ReqIssuerApiPath { get; set; }
        public static string ReqHBApiPath { get; set; }
        public static string ReqCashPayApiPath { get; set; }
        public static string ReqTagStatusApiPath { get; set; }
        public static string ReqDiscountApiPath { get; set; }
        public static string ReqExemptionApiPath { get; set; }
        public static string ReqGetExceptionApiPath { get; set; }
        public static string ReqQueryExceptionListApiPath { get; set; }

        /// <summary>
        /// Cash pay has two independent time values: ReqCashPayApiTime here and ReqCashPayTime
        /// below. Setting one does not change the other.
        /// </summary>
        public static int ReqCashPayApiTime { get; set; }
        public static int ReqCashPayApiOptType { get; set; }

        public static int ReqPayApiTime { get; set; }
        public static int ReqPayMApiTime { get; set; }
        public static int ReqCashPayTime { get; set; }
        public static int ReqPayApiOptType { get; set; }
        public static int ReqPayMApiOptType { get; set; }

        /// <summary>
        /// GetException keeps a moment both as a DateTime and as a string, and ReqGetExceptionTime
        /// further down is a separate int. Nothing here keeps these in step, so each reflects only
        /// its own last assignment.
        /// </summary>
        public static DateTime ReqGetExceptionExcDateTime { get; set; }
        public static string ReqGetExceptionExcTime { get; set; }
        public static int ReqGetExceptionOptType { get; set; }
     
        public static int ReqSyncTimeTime { get; set; }
        public static int ReqTagStatusTime { get; set; }
        public static int ReqIssuerTime { get; set; }
        public static int ReqChkTxnTime { get; set; }
        public static int ReqHBTime { get; set; }
        public static int ReqSyncTimeOptType { get; set; }
        public static int ReqChkTxnOptType { get; set; }
        public static int ReqHBOptType { get; set; }
        public static int ReqTagStatusOptType { get; set; }
        public static int ReqIssuerOptType { get; set; }

        public static int ReqExemptTime { get; set; }
        public static int ReqExemptOptType { get; set; }

        /// <summary>
        /// The discount group breaks the naming pattern. Its option value is ReqDiscountsType
        /// rather than an OptType name, and its flag is ReqDiscountStatus in the status block
        /// below.
        /// </summary>
        public static int ReqDiscountsTime { get; set; }
        public static int ReqDiscountsType { get; set; }

        public static int ReqQueryExceptionTime { get; set; }
        public static int ReqQueryExceptionOptType { get; set; }

        /// <summary>
        /// IsSignApply is an int, not a bool, and starts at 0. The violation settings that follow
        /// sit apart from the other request groups, with ReqViolationStatus placed next to its path
        /// rather than among the status flags.
        /// </summary>
        public static int IsSignApply { get; set; }
        public static string ReqViolationApiPath { get; set; }
        public static bool ReqViolationStatus { get; set; }
        public static int ReqViolationOptType { get; set; }
        public static int ReqViolationTime { get; set; }
        public static int ReqGetExceptionTime { get; set; }

        /// <summary>
        /// IsChangeServerTime is a public int field given an explicit 0, the same value an unset
        /// int would read.
        /// </summary>
        public static int IsChangeServerTime = 0;

        /// <summary>
        /// These are the status flags for the request groups, all false until assigned.
        /// </summary>
        public static bool ReqPayApiStatus { get; set; }
        public static bool ReqPayMApiStatus { get; set; }
        public static bool ReqSyncTimeStatus { get; set; }
        public static bool ReqChkTxnStatus { get; set; }
        public static bool ReqHeartBeatStatus { get; set; }
        public static bool ReqIssuerStatus { get; set; }
        public static bool ReqCashPayStatus { get; set; }
        public static bool ReqTagStatus { get; set; }
        public static bool ReqExemptStatus { get; set; }
        public static bool ReqDiscountStatus { get; set; }
        public static bool ReqQueryExceptionStatus { get; set; }
        public static bool ReqGetExceptionStatus { get; set; }

        /// <summary>
        /// The key values are held as plain strings, alongside a path to a private key file. The
        /// class does not load, parse or validate any key.
        /// </summary>
        public static string BankPublicKey { get; set; }
        public static string RallelorPublicKey { get; set; }
        public static string RallelorPrivateKey { get; set; }
        public static string PrivateKeyPath { get; set; }
        public static string PrivateKeyPassword = "<private-key-password>";
        public static string SSLCertificatePath { get; set; }
        public static string ClientSecret { get; set; }
        public static string ClientID { get; set; }
        /// <summary>
        /// The SFTP address, port and credentials are kept as separate values. PortNo reads 0 until
        /// assigned and is not range-checked here.
        /// </summary>
        public static string SftpAddress { get; set; }
        public static int PortNo { get; set; }
        public static string SftpUserName { get; set; }
        public static string SftpPwd { get; set; }
        public static string ProjectName { get; set; }
        public static string PlazaName { get; set; }
        public static string ImageFormat { get; set; }

    }
}
