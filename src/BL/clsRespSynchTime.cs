/*
 * Parses a time-sync reply and logs its result and server time. Only when IsChangeServerTime is 1
 * and the result is SUCCESS, in any letter case, does it run the system date command with that
 * time. The command's exit code decides whether the log line is a success or an error carrying its
 * error output. Any exception, including one from a reply without Resp or Time, is logged to log
 * type 4 and not thrown.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;
using CalbeRa._5Service.Helper;

namespace CalbeRa._5Service.BL
{
    /// <summary>
    /// Reads the gateway's RespSyncTime reply and, when IsChangeServerTime is 1, sets the machine
    /// clock to the gateway's time with the system's date command.
    /// </summary>
    public class clsRespSynchTime
    {
        public static void RespSychTime(string result)
        {
            try
            {
                XElement resp = XElement.Parse(result).Element("Resp");
                string respResult = (string)resp.Attribute("result");
                string serverTime = (string)resp.Element("Time").Attribute("serverTime");
                Common.WriteLog("RespSyncTime, result=" + respResult + ", respCode=" + (string)resp.Attribute("respCode") + ", serverTime=" + serverTime, true, 4);

                if (ConfigHelper.Config.IsChangeServerTime.Equals(1) && "SUCCESS".Equals(respResult, StringComparison.OrdinalIgnoreCase))
                {
                    // Reformats the server time for date -s; a serverTime ending in T10:11:12
                    // gives a string ending in a space and 10:11:12.
                    string time = DateTime.Parse(serverTime).ToString("yyyy-MM-dd HH:mm:ss");
                    ProcessStartInfo psi = new ProcessStartInfo("date");
                    // ArgumentList passes the time as a single argument even though it holds a
                    // space.
                    psi.ArgumentList.Add("-s");
                    psi.ArgumentList.Add(time);
                    psi.RedirectStandardOutput = true;
                    psi.RedirectStandardError = true;
                    using (Process process = Process.Start(psi))
                    {
                        // Stderr is read to the end and kept for the failure log; stdout is read
                        // only to drain it before WaitForExit.
                        string error = process.StandardError.ReadToEnd();
                        process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                        Common.WriteLog("RespSyncTime, set server time " + time + (process.ExitCode == 0 ? "" : " failed: " + error), process.ExitCode == 0, 4);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.WriteLog("RespSychTime() " + ex.Message, false, 4);
            }
        }
    }
}
