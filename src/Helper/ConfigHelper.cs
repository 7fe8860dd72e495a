/*
 * Holds process-wide settings as static members of a nested class, so any code can read them
 * without an instance. Worker.SetVariableValue fills most of them from configuration and the
 * database at startup, and every background thread then reads the same shared values.
 * DbConnectionType gives names to the integer database type code read from configuration.
 */
using Microsoft.Extensions.Configuration;

namespace CalbeRa._5Service.Helper
{
    public class ConfigHelper
    {
        /// <summary>
        /// Every member is static and shared by all threads with no locking, so a value should be
        /// written only during startup, before the worker threads begin.
        /// </summary>
        public class Config
        {
            public static IConfiguration Configuration { get; set; }
            public static string LocalConString { get; set; }

            public static string ServerConString { get; set; }
            /// <summary>
            /// Set by casting an integer from configuration, and an enum cast accepts any integer,
            /// so a code such as 9 is stored as-is rather than rejected.
            /// </summary>
            public static DbConnectionType ServerDbType { get; set; }

            public static string Seperator { get; set; }
            public static string Drive { get; set; }
            public static string ProfilerImagePath { get; set; }
            public static string TransactionImagePath { get; set; }

            public static int IsReqPay { get; set; }
            public static int IsReqPayM { get; set; }
            public static int IsReqCashPay { get; set; }
            public static int IsReqQueryException { get; set; }
            public static int IsMergeBlk { get; set; }
            public static int IsReqViolation { get; set; }
            public static int IsGenerateViolation { get; set; }
            public static int IsSignApply { get; set; }
            /// <summary>
            /// The initial value stays in effect if startup fails before this setting is read.
            /// </summary>
            public static int IsSftpMonitor = 0;
            public static string IsCloseToll = "0";
            public static string IsNH2 = "0";
            public static int LogDelTime { get; set; }
            public static int IsSftpDiscFocefully = 0;
            public static int IsChangeServerTime { get; set; }

            /// <summary>
            /// These defaults are kept unless a database row with the matching id replaces them in
            /// SetVariableValue.
            /// </summary>
            public static string LPICImage = "LPICImage";
            public static string ICSImage = "ICSImage";
            public static string ProfilerImage = "Profiler";
        }

        /// <summary>
        /// The numeric values matter because the "ServerDb:Type" setting is converted to int and
        /// cast straight to this enum.
        /// </summary>
        public enum DbConnectionType
        {
            None = 0,
            SqlServer = 1,
            MySql = 2,
            Oracle = 3,
            Postgres = 4,
            Other = 5
        }

    }
}
