/*
 * A flat container of string values grouped by name prefix, with no logic of its own. The first
 * nine members are auto-properties that start as null. The rest are public fields that start as
 * empty strings.
 */
namespace CalbeRa._5Service.BL
{
    public class ResTagDetails
    {
        public string h_msgid { get; set; }
        public string h_orgId { get; set; }
        public string h_ts { get; set; }
        public string t_id { get; set; }
        public string t_ts { get; set; }
        public string t_type { get; set; }
        public string r_msgNum { get; set; }
        public string r_respCode { get; set; }
        public string r_result { get; set; }
        /// <summary>
        /// From here down the members are fields, not properties, and each begins as an empty
        /// string. Calling string methods such as Trim or Length on one that was never assigned
        /// does not throw, unlike the properties above.
        /// </summary>
        public string v_errCode = "";
        public string v_EXCCode = "";
        public string v_TID = "";
        public string v_tagId = "";
        public string v_VEHICLECLASS = "";
        public string v_REGNUMBER = "";
        public string v_COMVEHICLE = "";
        public string v_TAGSTATUS = "";
        public string T_errCode = "";
        public string T_laneId = "";
        public string T_plazaId = "";
        public string T_result = "";
        public string T_settleDate = "";
        public string T_txnDate = "";
        public string T_txnID = "";
        public string T1_errCode = "";
        public string T1_txnReaderTime = "";
        public string T1_txnReceivedTime = "";
        public string T1_txnStatus = "";
        public string T1_txnType = "";
        public string T1_TollFare = "";
        public string T1_RegNumber = "";
        public string T1_VehicleClass = "";
    }
}
