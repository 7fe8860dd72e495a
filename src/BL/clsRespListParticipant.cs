/*
 * Parses a participant-list reply and writes one row per Participant element through the
 * usp_Fastag_ListParticipant_IU procedure, then logs how many rows were saved. Everything runs
 * inside one try, so bad XML or a database error is logged to log type 10 and the method returns
 * without throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CalbeRa._5Service.Helper;

namespace CalbeRa._5Service.BL
{
    /// <summary>
    /// Reads the gateway's RespListParticipant reply and stores each issuer bank.
    /// </summary>
    public class clsRespListParticipant
    {
        public void SaveRespListParticipant(string result)
        {
            try
            {
                // Descendants finds the first Resp at any depth under the root; a reply without
                // one is logged as an error and nothing is saved.
                XElement resp = XElement.Parse(result).Descendants("Resp").FirstOrDefault();
                Common.WriteLog("RespListParticipant, result=" + (string)resp?.Attribute("result") + ", respCode=" + (string)resp?.Attribute("respCode"), resp != null, 10);
                if (resp == null)
                    return;

                int count = 0;
                foreach (XElement participant in resp.Elements("ParticipantList").Elements("Participant"))
                {
                    Dictionary<string, string> dValues = new Dictionary<string, string>();
                    foreach (string name in new[] { "name", "issuerIin", "shortCode", "bankCode", "errCode" })
                    {
                        // A missing attribute becomes an empty string, so every call gets all five
                        // keys.
                        dValues.Add(name, (string)participant.Attribute(name) ?? "");
                    }
                    // Only calls that return zero or more are counted; an exception here stops the
                    // loop and skips the summary line.
                    if (MySqlHelperDAL.ExecuteProcedure(dValues, "usp_Fastag_ListParticipant_IU", 10) >= 0)
                        count++;
                }
                Common.WriteLog("RespListParticipant, saved " + count + " participants.", true, 10);
            }
            catch (Exception ex)
            {
                Common.WriteLog("SaveRespListParticipant() " + ex.Message, false, 10);
            }
        }
    }
}
