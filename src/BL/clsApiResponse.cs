/*
 * Carries one outbound request and its reply. The caller sets the identifiers, and the upload
 * methods fill in the times, the status text, the reply body, any error text and the isUpload
 * flag.
 */
namespace CalbeRa._5Service.BL
{
    public class clsApiResponse
    {
        public int PlazaID;
        public long TollRequestNo;
        public string CCHTRANSACTIONID = "0";
        public string TollZoneID = "";
        public System.DateTime TransactionDateTime;
        public string Result = "";
        public string FareType = "";
        public string TollFare = "";
        public string ApprovalNum = "";
        public string SettCurrency = "";
        public string TagID = "";
        public string TID = "";
        public string TClassID = "";
        public string VRN = "";
        public string VehicleType = "";
        public int RespCode;
        public string RequestStatus = "";
        public string RequestError = "";
        public int ErrCode;
        public string ReqFor = "";
        public System.DateTime RequestTime;
        public System.DateTime ResponseTime;
        /// <summary>
        /// Becomes true only when the reply carries the status code that the calling method counts
        /// as success.
        /// </summary>
        public bool isUpload;
        public int OperationType;
        public int FastagReqFileID;
    }
}
