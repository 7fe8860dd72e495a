/*
 * Parses a tag-details reply for one lane transaction and picks the vehicle fields out of its
 * VehicleDetails list. When the gateway found the vehicle, it stores them with
 * usp_Fastag_TagDetails_IU and then calls clsCommon.GetTagDetails with the transaction number and
 * the tag id. A vehicle errCode other than 000, or a missing tag id, is logged as an error and
 * saves nothing. Head is optional, but a missing Txn or Resp throws. Every exception, including
 * one from a TxnID that is not a number, is logged to log type 8 with the TxnID.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using CalbeRa._5Service.Helper;

namespace CalbeRa._5Service.BL
{
    /// <summary>
    /// Reads the gateway's RespDetails reply, stores a found vehicle in FastagTagDeails and copies
    /// it onto the lane transaction.
    /// </summary>
    public class clsRespTagDetails
    {
        public static void SaveRespTagDetails(string result, string TxnID)
        {
            try
            {
                ResTagDetails clsRespTag = new ResTagDetails();
                XElement root = XElement.Parse(result);

                XElement head = root.Element("Head");
                clsRespTag.h_msgid = (string)head?.Attribute("msgId");
                clsRespTag.h_orgId = (string)head?.Attribute("orgId");
                clsRespTag.h_ts = (string)head?.Attribute("ts");

                XElement txn = root.Element("Txn");
                clsRespTag.t_id = (string)txn.Attribute("id");
                clsRespTag.t_ts = (string)txn.Attribute("ts");
                clsRespTag.t_type = (string)txn.Attribute("type");

                XElement resp = txn.Element("Resp");
                clsRespTag.r_msgNum = (string)resp.Attribute("msgNum");
                clsRespTag.r_respCode = (string)resp.Attribute("respCode");
                clsRespTag.r_result = (string)resp.Attribute("result");

                XElement vehicle = resp.Element("Vehicle");
                // A missing Vehicle element leaves errCode empty, which then fails the 000 check.
                clsRespTag.v_errCode = (string)vehicle?.Attribute("errCode") ?? "";
                if (vehicle != null && vehicle.Element("VehicleDetails") != null)
                {
                    foreach (XElement detail in vehicle.Element("VehicleDetails").Elements("Detail"))
                    {
                        string value = (string)detail.Attribute("value") ?? "";
                        // Names are matched after ToUpper, so tagId and TAGID fill the same field;
                        // unknown names are ignored, and a repeated name keeps its last value.
                        switch (((string)detail.Attribute("name") ?? "").ToUpper())
                        {
                            case "TAGID": clsRespTag.v_tagId = value; break;
                            case "TID": clsRespTag.v_TID = value; break;
                            case "REGNUMBER": clsRespTag.v_REGNUMBER = value; break;
                            case "VEHICLECLASS": clsRespTag.v_VEHICLECLASS = value; break;
                            case "TAGSTATUS": clsRespTag.v_TAGSTATUS = value; break;
                            case "EXCCODE": clsRespTag.v_EXCCode = value; break;
                            case "COMVEHICLE": clsRespTag.v_COMVEHICLE = value; break;
                        }
                    }
                }

                // Both conditions gate the save: errCode 000 with an empty tag id is still treated
                // as not found.
                if (!clsRespTag.v_errCode.Equals("000") || clsRespTag.v_tagId.Length == 0)
                {
                    Common.WriteLog("SaveRespTagDetails, vehicle not found. errCode=" + clsRespTag.v_errCode + ", TxnID=" + TxnID, false, 8);
                    return;
                }

                Dictionary<string, string> dValues = new Dictionary<string, string>();
                dValues.Add("TAGID", clsRespTag.v_tagId);
                dValues.Add("TID", clsRespTag.v_TID);
                dValues.Add("REGNUMBER", clsRespTag.v_REGNUMBER);
                dValues.Add("VEHICLECLASS", clsRespTag.v_VEHICLECLASS);
                dValues.Add("TAGSTATUS", clsRespTag.v_TAGSTATUS);
                dValues.Add("EXCCODE", clsRespTag.v_EXCCode);
                dValues.Add("COMVEHICLE", clsRespTag.v_COMVEHICLE);
                MySqlHelperDAL.ExecuteProcedure(dValues, "usp_Fastag_TagDetails_IU", 8);

                // The tag row is stored before this call, so a failure here still leaves the
                // stored details in place.
                clsCommon.GetTagDetails(clsSOLRIVIOGlobal.ServerConString, Convert.ToInt64(TxnID), 0, clsRespTag.v_tagId);
            }
            catch (Exception ex)
            {
                Common.WriteLog("SaveRespTagDetails() " + ex.Message + ", TxnID=" + TxnID, false, 8);
            }
        }
    }
}
