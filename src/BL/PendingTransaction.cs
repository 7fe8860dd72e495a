/*
 * A mutable holder of three number strings, a request time, a SQL string, two flags and a DataRow,
 * with no logic of its own.
 */
using System;

namespace CalbeRa._5Service.BL
{
    public class PendingTransaction
    {
        public string HTransactionNumber { get; set; }
        public string RequestNumber { get; set; }
        public string FastagTxnNumber { get; set; }
        public System.DateTime RequestTime { get; set; }
        public string SqlStr { get; set; }
        public bool IsRequested { get; set; }
        public bool IsDBUpdated { get; set; }
        public System.Data.DataRow dr { get; set; }
    }
}
