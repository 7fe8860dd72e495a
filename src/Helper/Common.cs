using System;
using System.IO;

namespace CalbeRa._5Service.Helper
{
    /// <summary>
    /// Log files and folders. Each log type gets one file a day under Drive/BelroTo/Log, the folder
    /// that clsICDApi.DeleteLogFile cleans.
    /// </summary>
    public class Common
    {
        private static object logLock = new object();

        public static void WriteLog(string message, bool isSuccess, int type = 0)
        {
            try
            {
                string path = ConfigHelper.Config.Drive + "BelroTo" + ConfigHelper.Config.Seperator + "Log";
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + (isSuccess ? " " : " ERROR ") + message + Environment.NewLine;
                lock (logLock)
                {
                    CreateDirectory(path);
                    File.AppendAllText(Path.Combine(path, DateTime.Now.ToString("yyyy-MM-dd") + "_" + type + ".log"), line);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
